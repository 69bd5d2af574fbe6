/*
 * Code-behind for a level datalog tab. Its read buttons run the view model's overview, recent or
 * full datalog read inside a progress dialog, and the clear button asks the user before clearing.
 * Export writes the view model's CSV text through the MvvmCross file store to a path the user
 * picks. When a new DataContext arrives, the stored password is read and the password flag is then
 * reset.
 */
using System;
using System.Windows;
using MvvmCross;
using MvvmCross.Plugin.File;
using torsaTix.PC.ViewModels;
using torsaTix.PC.WpfUserDialog;
using torsaTix.Shared.ViewModels.Level;

namespace torsaTix.PC.Views
{
    /// <summary>
    /// LevelDatalogTab.xaml 的互動邏輯
    /// </summary>
    public partial class LevelDatalogTab : ProbeChartTab
    {
        public LevelDatalogTab()
        {
            this.InitializeComponent();
        }

        protected LevelDatalogViewModel ViewModel => DataContext as LevelDatalogViewModel;
        private void ButtonOverview_OnClick(object sender, RoutedEventArgs e)
        {
            _ = ProgressDialog.Show(ViewModel.ReadOverviewDatalog, Properties.Resources.LevelDatalogTab_Str_33_0_0, Properties.Resources.LevelDatalogTab_Str_33_1_1, null, "Hidden").PercentComplete;
        }

        private void ButtonRecent_OnClick(object sender, RoutedEventArgs e)
        {
            _ = ProgressDialog.Show(ViewModel.ReadRecentDatalog, Properties.Resources.LevelDatalogTab_Str_33_0_0, Properties.Resources.LevelDatalogTab_Str_33_1_1, null, "Hidden").PercentComplete;
        }

        private async void ButtonClearAll_OnClick(object sender, RoutedEventArgs e)
        {
            // No is the default button, so only an explicit Yes starts ClearDatalog.
            if (MessageBox.Show(Properties.Resources.LevelDatalogTab_Str_53_0_4, Properties.Resources.LevelDatalogTab_Str_33_0_0, System.Windows.MessageBoxButton.YesNo, MessageBoxImage.Warning, System.Windows.MessageBoxResult.No) == MessageBoxResult.Yes)
            {
                await ViewModel.ClearDatalog();
            }
        }

        private void ButtonReadAll_OnClick(object sender, RoutedEventArgs e)
        {
            ProgressDialog.Show(ViewModel.ReadAllDatalog, Properties.Resources.LevelDatalogTab_Str_33_0_0, Properties.Resources.LevelDatalogTab_Str_33_1_1, null, "Hidden");
        }
        private void ButtonExport_OnClick(object sender, RoutedEventArgs e)
        {
            // With a count of zero or below, the handler returns before any dialog opens, so no
            // empty CSV file is created.
            if (ViewModel.TotalLog <= 0)
                return;
            var sfd = new Microsoft.Win32.SaveFileDialog();
            sfd.FileName = string.Format("{0}-{1}.csv", ViewModel.ProductId, ViewModel.SerialNum).Replace(':', '-');
            sfd.DefaultExt = ".csv";
            sfd.Filter = "CSV (.csv)|*.csv";
            if (sfd.ShowDialog() == true)
            {
                var filename = sfd.FileName;
                var fileStore = Mvx.IoCProvider.Resolve<IMvxFileStore>();
                // The folder name here is relative, while WriteFile receives the full path chosen
                // in the dialog.
                fileStore.EnsureFolderExists("torsaTix");
                var csvstring = ViewModel.GetCsvString();

                fileStore.WriteFile(filename, csvstring);
            }
        }

        /// <summary>
        /// After the await, ViewModel is read again because the DataContext may have changed while
        /// the password read was pending. HasPassword is then set to false whatever the read
        /// returned.
        /// </summary>
        private async void ProbeChartTab_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (ViewModel != null)
            {
                await ViewModel.PasswordVM.ReadPassword();
                if (ViewModel != null && ViewModel.PasswordVM != null)
                    ViewModel.PasswordVM.HasPassword = false;
            }
        }
    }
}
