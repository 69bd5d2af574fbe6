/*
 * Code-behind for a diagnosis tab whose button saves the view model's CSV text to a file. The
 * handler proposes the product id and serial number joined by a dash as the name, shows a save
 * dialog and writes only if the user confirms.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using torsaTix.Core.ViewModels;

namespace torsaTix.PC.Views
{
    /// <summary>
    /// LS202DiagnosisTab.xaml 的互動邏輯
    /// </summary>
    public partial class LS202DiagnosisTab : UserControl
    {
        public LS202DiagnosisTab()
        {
            this.InitializeComponent();
        }

        protected LS202DiagnosisViewModel ViewModel => this.DataContext as LS202DiagnosisViewModel;
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var sfd = new Microsoft.Win32.SaveFileDialog();
            // Colons are replaced so the name is valid on disk, e.g. product "A:1" and serial "7"
            // give "A-1-7.csv".
            sfd.FileName = string.Format("{0}-{1}.csv", ViewModel.ProductId, ViewModel.SerialNum).Replace(':', '-');
            sfd.DefaultExt = ".csv";
            sfd.Filter = "CSV (.csv)|*.csv";
            var result = sfd.ShowDialog();
            if (result == true)
            {
                System.IO.File.WriteAllText(sfd.FileName, ViewModel.GetCsvString());
                MessageBox.Show("Save Done");
            }
        }
    }
}
