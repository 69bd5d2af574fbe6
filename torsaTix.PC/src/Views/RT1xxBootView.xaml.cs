/*
 * Code-behind for a boot view that lets the user pick a firmware .bin file and stores its full
 * path in the view model's BinFilePath.
 */
using System.Windows;
using System.Windows.Controls;
using torsaTix.PC.ViewModels;

namespace torsaTix.PC.Views
{
    /// <summary>
    /// RT1xxBootView.xaml 的互動邏輯
    /// </summary>
    public partial class RT1xxBootView : UserControl
    {
        public RT1xxBootView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// This is a hard cast, so reading it throws InvalidCastException if the DataContext has
        /// another type.
        /// </summary>
        private FileBootViewModel ViewModel => (FileBootViewModel) this.DataContext;
        private void SelectBinFileButton_Click(object sender, RoutedEventArgs e)
        {
            var op = new Microsoft.Win32.OpenFileDialog();
            op.Filter = "Firmware Upgrade File(*.bin) | *.bin";
            // Passing the main window as owner makes the dialog modal over it.
            var result = op.ShowDialog(Application.Current.MainWindow);
            if (result == true)
            {
                ViewModel.BinFilePath = op.FileName;
            }
        }
    }
}
