/*
 * Code-behind for the firmware boot view. It lets the user pick an upgrade file and stores the
 * chosen path in the bound FileBootViewModel.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using torsaTix.Core.ViewModels;

namespace torsaTix.PC.Views
{
    /// <summary>
    ///     SpXXXBootView.xaml 的互動邏輯
    /// </summary>
    public partial class SpXXXBootView : UserControl
    {
        public SpXXXBootView()
        {
            InitializeComponent();
        }

        private ViewModels.FileBootViewModel ViewModel
        {
            // A direct cast: it throws InvalidCastException when DataContext is another type, and
            // returns null when DataContext is null.
            get { return (ViewModels.FileBootViewModel)DataContext; }
        }

        private void SelectBinFileButton_Click(object sender, RoutedEventArgs e)
        {
            // A single filter entry that accepts .json, .bin and .zip files together.
            var openFileDialog = new OpenFileDialog
            {
                Filter = "Firmware Upgrade File(*.json, *.bin, *.zip) | *.json; *.bin; *.zip"
            };
            // The dialog is owned by the application's main window. BinFilePath is set only when
            // the user confirms a file.
            if (openFileDialog.ShowDialog(Application.Current.MainWindow) == true)
                ViewModel.BinFilePath = openFileDialog.FileName;
        }
    }
}
