/*
 * Code-behind for a level diagnosis tab whose button exports the typed view model's CSV text to a
 * file. The default name is the product id and serial number joined by a dash, with colons turned
 * into dashes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using OxyPlot.Wpf;
using torsaTix.Core.ViewModels;
using torsaTix.Core.ViewModels.Level;

namespace torsaTix.PC.Views
{
    /// <summary>
    /// LevelDiagnosisTab.xaml 的互動邏輯
    /// </summary>
    public partial class LevelDiagnosisTab : UserControl
    {
        public LevelDiagnosisTab()
        {
            InitializeComponent();
        }

        protected LevelDiagnosisViewModel ViewModel => this.DataContext as LevelDiagnosisViewModel;


        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var sfd = new Microsoft.Win32.SaveFileDialog();
            sfd.FileName = string.Format("{0}-{1}.csv", ViewModel.ProductId, ViewModel.SerialNum).Replace(':', '-');
            sfd.DefaultExt = ".csv";
            sfd.Filter = "CSV (.csv)|*.csv";
            // ShowDialog returns a nullable bool, so a cancel (false) or no result (null) skips
            // the write and the message.
            var result = sfd.ShowDialog();
            if (result == true)
            {
                System.IO.File.WriteAllText(sfd.FileName, ViewModel.GetCsvString());
                MessageBox.Show("Save Done");
            }
        }
    }
}
