/*
 * Code-behind for the probe settings panel. Each button runs one view-model operation inside a
 * modal ProgressDialog. The handler then reads the returned PercentComplete, together with the
 * product family, to choose which message box to show. The Bluetooth button first asks for
 * confirmation when the Modbus transport is an RN4020 adapter. It can then broadcast a disconnect
 * request on the ReactiveUI message bus.
 */
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using torsaTix.Core.ViewModels.Probe;
using torsaTix.Model;
using torsaTix.PC.ViewModels;
using torsaTix.PC.WpfUserDialog;
using torsaTix.PC.Properties;
using torsaTix.Shared.Messages;

namespace torsaTix.PC.Views
{
    /// <summary>
    /// Interaction logic for ProbeSettingControl.xaml
    /// </summary>
    public partial class ProbeSettingControl : UserControl
    {
        public ProbeSettingControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The `as` cast yields null when DataContext is any other type. The click handlers use
        /// ViewModel without a null check, so they assume this view model is bound.
        /// </summary>
        protected Core.ViewModels.Probe.ProbeSettingViewModel ViewModel =>
            DataContext as Core.ViewModels.Probe.ProbeSettingViewModel;

        private void ButtonWriteModebus_OnClick(object sender, RoutedEventArgs e)
        {
            // ProgressDialog.Show runs SetModbusTask with this control as owner. The handler
            // inspects the returned PercentComplete afterwards.
            var result = ProgressDialog.Show(ViewModel.SetModbusTask, Properties.Resources.ProbeSettingControl_Str_38_0_0, "",
                this, WindowStartupLocation.CenterScreen);

            // `&&` binds tighter than `||`, so this reads (St71X and PercentComplete <= 99) or
            // ST500xx. An ST500xx always gets ResetMessage. An St71X gets it only at 99 or below.
            // At 100 an St71X gets EffectMessage, as does every other product.
            if (ViewModel.ProductId.IsSt71X() && result.PercentComplete <= 99 || ViewModel.ProductId.IsST500xx())
            {
                MessageBox.Show(ViewModel.ResetMessage, Properties.Resources.LevelDatalogTab_Str_33_0_0, MessageBoxButton.OK,
                    MessageBoxImage.Information);
            }
            else
            {
                MessageBox.Show(ViewModel.EffectMessage, Properties.Resources.LevelDatalogTab_Str_33_0_0, MessageBoxButton.OK,
                    MessageBoxImage.Information);
            }
        }

        private void ButtonBluetooth_OnClick(object sender, RoutedEventArgs e)
        {
            var messageBox = MessageBoxResult.Yes;
            var isRn4020 = false;
            // Pattern match on the transport's stream resource. Any other transport type leaves
            // isRn4020 false and messageBox at Yes, so the toggle runs without a prompt.
            if (ViewModel.ModbusRtuMaster.Transport.StreamResource is Rn4020.ModbusRtuSerialAdapter adapter)
            {
                isRn4020 = adapter.IsRn4020;
                if (isRn4020)
                {
                    // Warning prompt built from three concatenated resource strings. Its default
                    // button is No, so only an explicit Yes continues.
                    messageBox =
                        MessageBox.Show(Properties.Resources.ProbeSettingControl_Str_65_0_3 +
                                        Properties.Resources.ProbeSettingControl_Str_66_0_4 +
                                        Properties.Resources.ProbeSettingControl_Str_67_0_5,
                            Properties.Resources.ProbeSettingControl_Str_68_0_6, MessageBoxButton.YesNo,
                            MessageBoxImage.Warning, MessageBoxResult.No);
                }
            }

            if (messageBox == MessageBoxResult.Yes)
            {
                var result = ProgressDialog.Show(ViewModel.ToogleBluetooth, Properties.Resources.ProbeSettingControl_Str_68_0_6,
                    Properties.Resources.ProbeSettingControl_Str_74_1_8,
                    this, WindowStartupLocation.CenterScreen);

                // Only for an RN4020 link whose toggle ended at 99 or below, a
                // DisconnectDeviceMessage carrying the product id and serial number goes to
                // MessageBus.Current.
                if (result.PercentComplete <= 99 && isRn4020)
                {
                    MessageBus.Current.SendMessage(
                        new DisconnectDeviceMessage(ViewModel.ProductId, ViewModel.SerialNum));
                }
            }
        }

        private void ButtonBrushSetting_OnClick(object sender, RoutedEventArgs e)
        {
            var result = ProgressDialog.Show(ViewModel.SetBrush, Properties.Resources.ProbeSettingControl_BrushSetting, "", this,
                WindowStartupLocation.CenterScreen);
            // Three outcomes from PercentComplete. Exactly 0 shows the error message. 99 or more
            // counts as success. Anything from 1 to 98 (for example 50) shows the fail message.
            if (result.PercentComplete == 0)
            {
                MessageBox.Show(ViewModel.BrushMessage_Error, Properties.Resources.LevelDatalogTab_Str_33_0_0, MessageBoxButton.OK,
                    MessageBoxImage.Information);
            }
            else if (result.PercentComplete >= 99)
            {
                MessageBox.Show(ViewModel.BrushMessage_Success, Properties.Resources.LevelDatalogTab_Str_33_0_0,
                    MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                MessageBox.Show(ViewModel.BrushMessage_Fail, Properties.Resources.LevelDatalogTab_Str_33_0_0, MessageBoxButton.OK,
                    MessageBoxImage.Information);
            }
        }
    }
}
