/*
 * Code-behind for the main window. On load it merges product configurations from JSON files beside
 * the executable into the shared configuration table. When its data context is set, it hands child
 * view models to the scan view and the status bar and activates them. Menu handlers connect to a
 * USB-RS485 device at a prompted address or at fixed addresses through
 * DeviceScanViewModel.ConnectUsbRS485, open a modal boot window, or change and store the UI
 * language.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using torsaTix.PC.ViewModels;
using Acr.UserDialogs;
using MvvmCross;
using MvvmCross.Platforms.Wpf.Views;
using MvvmCross.ViewModels;
using torsaTix.Core.Services;
using torsaTix.Model;
using torsaTix.PC.Properties;

namespace torsaTix.PC.Views
{
    [MvxViewFor(typeof(MainViewModel))]
    public partial class MainView : MvxWpfView
    {
        protected MainViewModel ViewModel => DataContext as MainViewModel;

        public MainView()
        {
            InitializeComponent();

            Loaded += OnLoaded;
        }

        private async void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
	        // Yielding once lets the Loaded handler return before the file scan runs in the rest
	        // of this method.
	        await Task.Delay(1);
			var pcs = ProductConfig.ProductConfigs;
            var BleDeviceService = Mvx.IoCProvider.Resolve<IBleDeviceService>();
            // Files come from a Firmware folder next to the entry assembly, so an executable in
            // folder X reads X\Firmware\.
            var path = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\Firmware\\";
            try
            {
	            foreach (var file in Directory.EnumerateFiles(path, "*.json", SearchOption.TopDirectoryOnly))
	            {
		            var pc = ProductConfig.FromJson(File.ReadAllText(file));
		            // Entries are keyed by the file's PN cast to ProductId, so a file replaces any
		            // existing entry or earlier file with the same PN. If any file fails to
		            // enumerate, read or parse, loading stops there and entries already stored
		            // stay.
		            pcs[(ProductId)pc.PN] = pc;
	            }

            }
            catch (Exception)
            {
            }

        }

        // load MainViewModel DeviceScanViewModel to DeviceScanView
        // and ConnectionStatusBarViewModel to ConnectionStatusBar
        private void MainView_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.DeviceScanView.DataContext = ViewModel.DeviceScanViewModel;
            ViewModel.DeviceScanViewModel.OnActivated();
            ConnectionStatusBar.DataContext = ViewModel.ConnectionStatusBarViewModel;
            ViewModel.ConnectionStatusBarViewModel.OnActivated();
        }

        // Connect a device using its USB-RS485 address
        private async void ConnectRs485Address_OnClick(object sender, RoutedEventArgs e)
        {
			var result = await Mvx.IoCProvider.Resolve<IUserDialogs> ().PromptAsync(new PromptConfig {
				IsCancellable = true,
				OkText = Properties.Resources.MainView_Str_75_0_0,
				InputType = InputType.DecimalNumber,
				Title = Properties.Resources.MainView_Str_77_0_1,
				Message = Properties.Resources.MainView_Str_78_0_2,
				MaxLength = 3,
				OnTextChanged = (arg) =>
				{
					if(arg.Value != null)
					{
						try
						{
							byte a;
							// Marks the entry valid only for whole numbers 1 to 240; for example
							// 240 passes, while 0, 241 and 300 do not.
							if (byte.TryParse(arg.Value, out a) && a > 0 && a < 241)
							{
								arg.IsValid = true;
							}
						}
						catch(System.FormatException)
						{

							arg.IsValid = false;
						}
					}
					else
					{
						arg.IsValid = false;
					}
				}
			});

			if (result.Ok)
			{
				var s = result.Value;

				// The submitted text is parsed and range-checked again with the same 1 to 240
				// rule, and a failure shows an error box instead of connecting.
				if (byte.TryParse(s, out var address) && address > 0 && address < 241)
				{
					await ViewModel.DeviceScanViewModel.ConnectUsbRS485(address);
				}
				else
				{
					MessageBox.Show(Properties.Resources.MainView_Str_93_0_3, Properties.Resources.MainView_Str_77_0_1, MessageBoxButton.OK, MessageBoxImage.Error);
				}
			}
        }

        /// <summary>
        /// These handlers skip the prompt and connect at fixed addresses 10 through 15, one per
        /// menu item.
        /// </summary>
        private async void ST500_10_OnClick(object sender, RoutedEventArgs e)
        {
            await ViewModel.DeviceScanViewModel.ConnectUsbRS485(10);
        }

        private async void ST710_11_OnClick(object sender, RoutedEventArgs e)
        {
            await ViewModel.DeviceScanViewModel.ConnectUsbRS485(11);
        }

        private async void ST711_12_OnClick(object sender, RoutedEventArgs e)
        {
            await ViewModel.DeviceScanViewModel.ConnectUsbRS485(12);
        }

        private async void ST712_13_OnClick(object sender, RoutedEventArgs e)
        {
            await ViewModel.DeviceScanViewModel.ConnectUsbRS485(13);
        }

        private async void ST720_14_OnClick(object sender, RoutedEventArgs e)
        {
            await ViewModel.DeviceScanViewModel.ConnectUsbRS485(14);
        }

        private async void ST730_15_OnClick(object sender, RoutedEventArgs e)
        {
            await ViewModel.DeviceScanViewModel.ConnectUsbRS485(15);
        }

        private void ST71XBoot_Click(object sender, RoutedEventArgs e)
        {
            // ShowDialog blocks until the boot window closes, and owning it by the main window
            // keeps it in front of that window.
            new ST71XBootWindow {Owner = Application.Current.MainWindow}.ShowDialog();
        }

        private void LanguageSwitch_Click(object sender, RoutedEventArgs e)
        {
            // The menu item's Tag holds the culture name; it is applied as both formatting and UI
            // culture on the current thread and saved in the locale setting.
            Thread.CurrentThread.CurrentCulture = new CultureInfo((sender as System.Windows.Controls.MenuItem).Tag.ToString());
            Thread.CurrentThread.CurrentUICulture = new CultureInfo((sender as System.Windows.Controls.MenuItem).Tag.ToString());
            Settings.Default.locale = (sender as System.Windows.Controls.MenuItem).Tag.ToString();
            Settings.Default.Save();
            MessageBox.Show(Properties.Resources.Main_window_close_information, Properties.Resources.Main_window_change_language, MessageBoxButton.OK, MessageBoxImage.Information);
        }
        
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            
        }
    }
}
