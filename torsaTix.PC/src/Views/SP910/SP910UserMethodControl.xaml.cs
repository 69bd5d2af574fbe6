using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using torsaTix.PC.ViewModels;
using torsaTix.PC.WpfUserDialog;

namespace torsaTix.PC.Views.SP910
{
    /// <summary>
    /// User method tab of the SP910: reads the default and user colorimetry methods, edits the user ones and writes them
    /// back, or keeps them in a CSV file.
    /// </summary>
    public partial class SP910UserMethodControl : UserControl
    {
        protected SP910UserMethodViewModel ViewModel => DataContext as SP910UserMethodViewModel;

        public SP910UserMethodControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The LED and enable choice lists of a row are not columns.
        /// </summary>
        private void DataGrid_OnAutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            e.Cancel = e.PropertyType != typeof(string) && !e.PropertyType.IsValueType;
        }

        private async void ButtonReadDefault_OnClick(object sender, RoutedEventArgs e)
        {
            await ViewModel.GetColorimetryDefaultMethod();
        }

        private async void ButtonReadUser_OnClick(object sender, RoutedEventArgs e)
        {
            await ViewModel.GetColorimetryUserMethod();
        }

        private void ButtonWrite_OnClick(object sender, RoutedEventArgs e)
        {
            ProgressDialog.Show(ViewModel.WriteColorimetryUserMethod, "User Method", "", this);
        }

        private void ButtonImport_OnClick(object sender, RoutedEventArgs e)
        {
            var ofd = new OpenFileDialog { Title = Properties.Resources.CTVP_LoadCSV, Filter = "CSV (.csv)|*.csv" };
            if (ofd.ShowDialog() == true && !ViewModel.ReadCsvFile(ofd.FileName))
                MessageBox.Show(ofd.FileName, Properties.Resources.CTVP_LoadCSV, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        private void ButtonExport_OnClick(object sender, RoutedEventArgs e)
        {
            var sfd = new SaveFileDialog { Title = Properties.Resources.CTVP_SaveCSV, Filter = "CSV (.csv)|*.csv", DefaultExt = ".csv" };
            if (sfd.ShowDialog() == true)
                ViewModel.WriteCsvFile(sfd.FileName);
        }
    }
}
