/*
 * Calibration chart tab that exports internal parameters to a CSV file. The user first picks a
 * file name. The view model's DoExportData then runs under a progress dialog, and only when that
 * dialog reports 100 percent does WriteCsvFile build the text that the MvvmCross file store writes
 * to the chosen path. Cancelling the save dialog or an incomplete fetch leaves no file.
 */
using System.Windows;
using MvvmCross;
using Microsoft.Win32;
using torsaTix.Core.Helpers;
using torsaTix.Core.ViewModels;
using torsaTix.PC.Helpers;
using torsaTix.PC.ViewModels;
using MvvmCross.Plugin.File;
using torsaTix.PC.WpfUserDialog;

namespace torsaTix.PC.Views
{
    public partial class ST76xCalibrationControl : ProbeChartTab
    {
        protected ST76xCalibration ViewModel => DataContext as ST76xCalibration;

        public ST76xCalibrationControl()
        {
            InitializeComponent();
        }

        private async void ButtonExport_OnClickAsync(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dialog = new SaveFileDialog();
            // The default name is ProductId plus a fixed suffix, for example "X1" gives
            // "X1-Internal Parameters.csv"; unlike the corrosion log, no characters are replaced.
            dialog.FileName = $"{ViewModel.ProductId}-Internal Parameters.csv";
            dialog.DefaultExt = ".csv";
            dialog.Filter = "CSV (.csv)|*.csv";

            bool? result = dialog.ShowDialog();
            if (result == true)
            {
                string filename = dialog.FileName;
                var filestore = Mvx.IoCProvider.Resolve<IMvxFileStore>();
                // Makes sure the store's torsaTix folder exists; the CSV itself is written to the
                // full path the dialog returned.
                filestore.EnsureFolderExists("torsaTix");

                ProgressViewModel Vm = ProgressDialog.Show(
                                    ViewModel.DoExportData,
                                        string.Format(TranslateHelper.GetString("G_GetData")), "", null, "Hidden");
                // A cancelled or failed fetch leaves the progress below 100 and writes no file.
                if (Vm.PercentComplete < 100)
                {
                    return;
                }
                var csv = ViewModel.WriteCsvFile();

                // The CSV text is built only after the progress check passes, so it reflects data
                // from a completed fetch.
                filestore.WriteFile(filename, csv);
            }
        }
    }
}
