/*
 * Code-behind for a settings page that exports the view model's data as CSV and loads a firmware
 * image for an upgrade. A picked .bin file is read whole into FirmBytes, and its name is stored in
 * FileName. Only after that is the upgrade button enabled.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using torsaTix.Core.ViewModels;
using torsaTix.PC.ViewModels;
using torsaTix.PC.WpfUserDialog;

namespace torsaTix.PC.Views
{
    /// <summary>
    /// MADBSettingPageControl.xaml 的互動邏輯
    /// </summary>
    public partial class MADBSettingPageControl : UserControl
    {
        protected Ma485dbSettingViewModel ViewModel => this.DataContext as Ma485dbSettingViewModel;

        public MADBSettingPageControl()
        {
            this.InitializeComponent();
            // The button stays disabled until a file has been loaded, so it cannot be pressed
            // before FirmBytes is set. A cancelled open dialog leaves it unchanged.
            this.UpgradeButton.IsEnabled = false;
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var sfd = new Microsoft.Win32.SaveFileDialog();
            sfd.FileName = string.Format("{0}-{1}.csv", ViewModel.ProductId, ViewModel.SerialNum).Replace(':', '-');
            sfd.DefaultExt = ".csv";
            sfd.Filter = "CSV (.csv)|*.csv";
            var result = sfd.ShowDialog();
            if (result == true)
            {
                System.IO.File.WriteAllText(sfd.FileName, ViewModel.GetCsvString());
            }
        }

        private void LoadFileButton_Click(object sender, RoutedEventArgs e)
        {
            var fd = new Microsoft.Win32.OpenFileDialog();
            fd.DefaultExt = ".bin";
            fd.Filter = "BIN (.bin)|*.bin";
            var result = fd.ShowDialog();
            if (result == true)
            {
                FileNameTextBox.Text = fd.FileName;
                ViewModel.FirmBytes = File.ReadAllBytes(FileNameTextBox.Text);
                var file = new FileInfo(FileNameTextBox.Text);
                // FileInfo.Name drops the directory, e.g. "C:\fw\app.bin" gives "app.bin", while
                // the text box keeps the full path.
                ViewModel.FileName = file.Name;
                this.UpgradeButton.IsEnabled = true;
            }
        }
    }
}
