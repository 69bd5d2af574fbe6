using System;
using System.Windows;
using torsaTix.Modbus;
using torsaTix.PC.ViewModels.Probe;

namespace torsaTix.PC.Views
{
    /// <summary>
    /// Firmware upgrade of an ST71X over a serial port by YModem (ST71XBootViewModel). Opened from the menu, or for a
    /// device that did not answer (then that device's port is released before the transfer). Closes with true after a
    /// finished transfer.
    /// </summary>
    public partial class ST71XBootWindow : Window
    {
        readonly ModbusRtuDevice _device;

        protected ST71XBootViewModel ViewModel => (ST71XBootViewModel)DataContext;

        public ST71XBootWindow()
        {
            InitializeComponent();
            DataContext = new ST71XBootViewModel();
        }

        public ST71XBootWindow(ModbusRtuDevice device) : this()
        {
            _device = device;
            Owner = Application.Current.MainWindow;
        }

        private void SelectFile_Click(object sender, RoutedEventArgs e)
        {
            var op = new Microsoft.Win32.OpenFileDialog { Filter = "Firmware Upgrade File(*.bin) | *.bin" };
            if (op.ShowDialog(this) == true)
                ViewModel.BinFilePath = op.FileName;
        }

        private async void Start_Click(object sender, RoutedEventArgs e)
        {
            StartButton.IsEnabled = false;
            try
            {
                if (_device != null)
                    await _device.DisconnectAsyc(0, true);
                var error = await ViewModel.StartBootAsync();
                if (error == 0)
                {
                    MessageBox.Show(this, Properties.Resources.ST71XBootWindow_Str_62_1_2, Properties.Resources.ST71XBootWindow_info, MessageBoxButton.OK, MessageBoxImage.Information);
                    DialogResult = true;
                    return;
                }
                MessageBox.Show(this, error.ToString(), Properties.Resources.ST71XBootWindow_error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, Properties.Resources.ST71XBootWindow_error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            StartButton.IsEnabled = true;
        }
    }
}
