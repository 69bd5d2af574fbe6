/*
 * Code-behind for an SP400 settings view whose buttons each run one setting task from the bound
 * view model under a progress dialog and then report success or failure. Each call passes the
 * product id's text and a per-setting resource string to the dialog. Success means the returned
 * PercentComplete reached 100.
 */
using System.Windows;
using System.Windows.Controls;

using torsaTix.Core.ViewModels.SP7X9X4X;
using torsaTix.Model;
using torsaTix.PC.WpfUserDialog;

namespace torsaTix.PC.Views
{
    public partial class SP400SettingControl
    {
        /// <summary>
        /// Null when DataContext is not an SP400SettingViewModel, and each handler dereferences it.
        /// </summary>
        protected SP400SettingViewModel ViewModel => DataContext as SP400SettingViewModel;

        public SP400SettingControl()
        {
            this.InitializeComponent();
        }

        private void ButtonSetPtsa_OnClick(object sender, RoutedEventArgs e)
        {
            var p = ProgressDialog.Show(ViewModel.SetPtsaTaskCore, EnumExtension.ToText(ViewModel.ProductId), Properties.Resources.G_Setting_PTSA, null, "Hidden");

            // A PercentComplete of 100 or more counts as success; ShowResult receives that outcome
            // together with a setting-specific resource message.
            WpfUserDialogs.ShowResult(p.PercentComplete >= 100, Properties.Resources.SP400SettingControl_Str_35_0_1, null, null);
        }

        private void ButtonSetTempUnit_OnClick(object sender, RoutedEventArgs e)
        {
            var p = ProgressDialog.Show(ViewModel.SetTemperatureUnitTaskCore, EnumExtension.ToText(ViewModel.ProductId), Properties.Resources.SP400SettingControl_Str_40_0_2, null, "Hidden");

            WpfUserDialogs.ShowResult(p.PercentComplete >= 100, Properties.Resources.SP400SettingControl_Str_42_0_3, null, null);
        }

        private void ButtonSetConductivity_OnClick(object sender, RoutedEventArgs e)
        {
        }

        private void ButtonSetFluorescein_OnClick(object sender, RoutedEventArgs e)
        {
            var p = ProgressDialog.Show(ViewModel.SetFluoresceinTaskCore, EnumExtension.ToText(ViewModel.ProductId), Properties.Resources.SP400SettingControl_Str_54_0_6, null, "Hidden");

            WpfUserDialogs.ShowResult(p.PercentComplete >= 100, Properties.Resources.SP400SettingControl_Str_56_0_7, null, null);
        }
    }
}
