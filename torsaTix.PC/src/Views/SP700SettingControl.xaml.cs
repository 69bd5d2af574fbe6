/*
 * Code-behind for the SP700 settings panel. Each setter runs a view-model task in a ProgressDialog
 * without an owner window. It then reports success through WpfUserDialogs.ShowResult. The
 * conductivity setter first range-checks two text boxes and stops with an error message before any
 * device call. Changing the curve selection asks the view model to reload the current curve.
 */
using System.Windows;
using System.Windows.Controls;
using torsaTix.Core.ViewModels.SP7X9X4X;

using torsaTix.Model;
using torsaTix.PC.ViewModels;
using torsaTix.PC.WpfUserDialog;
using torsaTix.PC.Properties;

namespace torsaTix.PC.Views
{
    /// <summary>
    /// Interaction logic for SP700SettingControl.xaml
    /// </summary>
    public partial class SP700SettingControl : UserControl
    {
        /// <summary>
        /// Null when DataContext is unset or of another type. Only the selection handler guards
        /// against that.
        /// </summary>
        protected SP700SettingViewModel ViewModel => DataContext as SP700SettingViewModel;
        public SP700SettingControl()
        {
            InitializeComponent();
        }

        private void ButtonSetPtsa_OnClick(object sender, RoutedEventArgs e)
        {
            var result = ProgressDialog.Show(ViewModel.SetPtsaTaskCore,
                ViewModel.ProductId.ToText(), Properties.Resources.G_Setting_PTSA, null, WindowStartupLocation.CenterScreen);

            // The success flag is true only when PercentComplete reaches 100.
            WpfUserDialogs.ShowResult(result.PercentComplete == 100, Properties.Resources.G_Setting_PTSA_Msg_Tittle);
        }

        private void ButtonSetTempUnit_OnClick(object sender, RoutedEventArgs e)
        {
            var result = ProgressDialog.Show(ViewModel.SetTemperatureUnitTaskCore,
                ViewModel.ProductId.ToText(), Properties.Resources.G_Setting_Unit, null, WindowStartupLocation.CenterScreen);

            WpfUserDialogs.ShowResult(result.PercentComplete == 100, Properties.Resources.G_Setting_Unit_Msg_Tittle);
        }

        private void CurveIndex_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (null != ViewModel)
            {
                // Skipped while DataContext is not an SP700SettingViewModel, so the handler
                // tolerates firing before binding.
                ViewModel._LoadCurCurve();
            }
        }

        private void ButtonSetConductivity_OnClick(object sender, RoutedEventArgs e)
        {
            // The parse result is ignored. Unparsable text leaves tds at 0, which then fails the
            // range check below.
            float.TryParse(TdsFacotrTextBox.Text, out var tds);
            var isParseCond = float.TryParse(CondTempCompTextBox.Text, out var cond);

            // Only the temperature-compensation parse decides this branch. If it fails, a generic
            // failure result is shown with no range message.
            if (isParseCond)
            {                
                //無3位數的設定，不用#.###判斷,避免出現12.05不可儲存的狀況
                if (!(tds > 0.124) || !(tds < 5.1))
                {
                    WpfUserDialogs.ShowResult(false, Properties.Resources.G_Setting_Conductivity_Msg_Tittle, null, Properties.Resources.G_Setting_Conductivity_Msg_Range_Err);
                    return;
                }

                // Both bounds are exclusive. TDS must lie strictly between 0.124 and 5.1, so 0.125
                // passes and 5.1 is rejected. Compensation must lie strictly between -0.1 and
                // 10.0. Writing the tests as negated comparisons also rejects NaN, since every
                // comparison with NaN is false.
                if (!(cond > -0.1) || !(cond < 10.0))
                {
                    WpfUserDialogs.ShowResult(false, Properties.Resources.G_Setting_Conductivity_Msg_Tittle, null, Properties.Resources.G_Setting_Conductivity_Msg_Range_Err1);
                    return;
                }


                // Reached only when both values are in range. The set is judged successful only at
                // PercentComplete 100.
                var result = ProgressDialog.Show(ViewModel.SetCondUnitTaskCore, ViewModel.ProductId.ToText(), Properties.Resources.G_Setting_Conductivity, null, WindowStartupLocation.CenterScreen);

                WpfUserDialogs.ShowResult(result.PercentComplete == 100, Properties.Resources.G_Setting_Conductivity_Msg_Tittle);
            }
            else
            {
                WpfUserDialogs.ShowResult(false, Properties.Resources.G_Setting_Conductivity_Msg_Tittle);
            }
        }
    }

}
