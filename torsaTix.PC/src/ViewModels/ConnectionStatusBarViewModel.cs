/*
 * Drives the serial Bluetooth LE adapters behind the status bar: it finds and configures them on
 * the serial ports, scans for devices, lets the user pick one and connects to it. Each stage runs
 * inside a ProgressDialog. The stage's action reports progress and sets ErrorCode and
 * ResultObject, and the calling method turns those into message boxes. ConfigProgressAction fills
 * adapters, ScanProgressAction reopens them and keeps one in _rn4020Adapter, and
 * ConnectProgressAsync uses that adapter with _selectedScanResult, so configure must run before
 * scan and scan before connect. A successful connect is published on the MessageBus as a
 * SerialDeviceMessage.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using System.Windows;
using Acr.UserDialogs;
using MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using MvvmDialogs;
using ReactiveUI;
using Splat;
using torsaTix.PC.Helpers;
using torsaTix.PC.Messages;
using torsaTix.PC.WpfUserDialog;
using torsaTix.Rn4020;
using torsaTix.Shared.Helpers;
using static torsaTix.PC.Helpers.TranslateHelper;
using SerialPort = torsaTix.Rn4020.SerialPort;

namespace torsaTix.PC.ViewModels
{
    public class ConnectionStatusBarViewModel : MvxViewModel
    {
        /// <summary>
        /// The one adapter whose scan results were used. ScanProgressAction sets it,
        /// ConnectProgressAsync uses it, and it is closed before each new configure or scan.
        /// </summary>
        private BLEAdapter _rn4020Adapter;
        /// <summary>
        /// Looked up once when the instance is created; later status updates reuse these strings.
        /// </summary>
        private string _found = GetString("G_Ble_Found");
        private string _connected = GetString("G_Ble_Connected");
        /// <summary>
        /// Every adapter whose port opened during the last configure. It is cleared at the start of
        /// ConfigProgressAction and reopened port by port in ScanProgressAction.
        /// </summary>
        private List<BLEAdapter> adapters = new List<BLEAdapter>();
        private MainViewModel _mainVm;
        /// <summary>
        /// The device the user picked. It is held in a field because a progress action receives
        /// only its ProgressViewModel.
        /// </summary>
        private ScanResult _selectedScanResult;

        public ConnectionStatusBarViewModel(MainViewModel mainVm)
        {
            _mainVm = mainVm;
            BleAdapterStatus = " ";
            ConnectBleCommand =
                ReactiveCommand.CreateFromTask(ConnectBle);
            ConfigureBleAdapter =
                ReactiveCommand.CreateFromTask(ConfigureBle);
        }


        private string _bleAdapterStatus;

        public string BleAdapterStatus
        {
            get => _bleAdapterStatus;
            set
            {
                if (string.Equals(_bleAdapterStatus, value, StringComparison.CurrentCulture)) return;
                _bleAdapterStatus = value;
                RaisePropertyChanged(() => BleAdapterStatus);
            }
        }

        private ReactiveCommand _connectBleCommand;

        public ReactiveCommand ConnectBleCommand
        {
            get => _connectBleCommand;
            set
            {
                if (Equals(_connectBleCommand, value)) return;
                _connectBleCommand = value;
                RaisePropertyChanged(() => ConnectBleCommand);
            }
        }

        private ReactiveCommand _configureBleAdapter;

        public ReactiveCommand ConfigureBleAdapter
        {
            get => _configureBleAdapter;
            set
            {
                if (Equals(_configureBleAdapter, value)) return;
                _configureBleAdapter = value;
                RaisePropertyChanged(() => ConfigureBleAdapter);
            }
        }

        internal async void OnActivated()
        {
            await Task.Delay(2000);
        }   

        /// <summary>
        /// Configures the adapters and reports every outcome in a message box, success included.
        /// Unlike ConfigBleAdapter it returns no code.
        /// </summary>
        public async Task ConfigureBle()
        {
            IDialogService dialogServide = Locator.Current.GetService<IDialogService>();
            // Closes the adapter kept from the last scan so its serial port is free for the
            // configure pass to open.
            _rn4020Adapter?.Close();
            var errorCode = 0;
            var ports = System.IO.Ports.SerialPort.GetPortNames();
            if (!ports.Any())
            {
                errorCode = 1;
            }
            else
            {
                // The returned result carries the ErrorCode and ResultObject set by
                // ConfigProgressAction.
                var result = ProgressDialog.Show(ConfigProgressAction, GetString("G_Ble_Config"), "", autoCompleteLine: "Hidden");
                switch (result.ErrorCode)
                {
                    case 2: //scan failed
                        dialogServide.ShowMessageBox(
                            _mainVm,
                            GetString("G_BluetoothAdapter_connected"),
                            GetString("G_BluetoothAdapter"),
                            MessageBoxButton.OK,
                            MessageBoxImage.Error,
                            MessageBoxResult.OK);
                        break;
                    case 3: //device not starter
                        dialogServide.ShowMessageBox(
                            _mainVm,
                            GetString("G_BluetoothAdapter_device_not_find"),
                            GetString("G_BluetoothAdapter"),
                            MessageBoxButton.OK,
                            MessageBoxImage.Error,
                            MessageBoxResult.OK);
                        break;
                    case 4: //port open failed
                        dialogServide.ShowMessageBox(
                            _mainVm,
                            GetString("G_BluetoothAdapter_port_open_failed"),
                            GetString("G_BluetoothAdapter"),
                            MessageBoxButton.OK,
                            MessageBoxImage.Error,
                            MessageBoxResult.OK);
                        break;
                    // Any code not matched above lands here when ResultObject is not true. For
                    // example, a true first reset with BLE mode results [false, false] gives false
                    // and shows this error; only a true result reaches the success box.
                    case int _ when !(result.ResultObject is bool configured && configured):
                        dialogServide.ShowMessageBox(
                            _mainVm,
                            GetString("G_BluetoothAdapter_device_not_find"),
                            GetString("G_BluetoothAdapter"),
                            MessageBoxButton.OK,
                            MessageBoxImage.Error,
                            MessageBoxResult.OK);
                        break;
                    default:
                        dialogServide.ShowMessageBox(
                            _mainVm,
                            GetString("G_BluetoothAdapter_configured"),
                            GetString("G_BluetoothAdapter"),
                            MessageBoxButton.OK,
                            MessageBoxImage.Information,
                            MessageBoxResult.OK);
                        break;
                }
            }
            // errorCode is only ever set to 1 in this method, so this box appears only when no
            // serial port exists.
            if (errorCode == 1)
            {
                dialogServide.ShowMessageBox(
                    _mainVm,
                    GetString("G_BluetoothAdapter_not_find"),
                    GetString("G_BluetoothAdapter"),
                    MessageBoxButton.OK,
                    MessageBoxImage.Error,
                    MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Opens every serial port as an adapter, resets the opened ones to factory settings, then
        /// switches them to BLE mode. Each batch has a 10-second limit, and adapters whose port did
        /// not open are dropped.
        /// </summary>
        public async Task ConfigProgressAction(ProgressViewModel viewModel)
        {
            adapters.Clear();
            var ports = System.IO.Ports.SerialPort.GetPortNames();
            viewModel.PercentComplete = 10;
            foreach (var port in ports)
            {
                var rn4020 = new BLEAdapter();
                viewModel.Status = string.Format(GetString("BLE_Open_Serial_port"), port);
                await rn4020.CheckAdapter(port, 115200, 0, true);
                // Open, not CheckAdapter, decides whether this port is kept in adapters.
                if (rn4020.Open(port, 115200, 0, true))
                {
                    viewModel.Status = string.Format(GetString("BLE_serial_opened"), port);
                    adapters.Add(rn4020);
                }
                else
                {
                    viewModel.Status = string.Format(GetString("BLE_serial_open_failed"), port);
                }

                viewModel.PercentComplete = 20;
            }

            viewModel.PercentComplete = 30;

            // With no opened port the stage stops with code 4. For example, ports COM3 and COM5
            // both failing give a status that lists "COM3, COM5".
            if (adapters.Count == 0)
            {
                viewModel.Status = string.Format(GetString("BLE_serials_open_failed"),
                    string.Join(", ", ports).TrimEnd(new []{' '}));
                viewModel.ErrorCode = 4;
                return;
            }

            viewModel.Status = GetString("BLE_RESET");
            viewModel.PercentComplete = 40;
            var result = false;
            // All resets are started before any is awaited, so the adapters reset in parallel.
            var hsart = new List<Task<bool>>();
            foreach (var adapter in adapters)
            {
                hsart.Add(adapter.ResetToFactoryAsync());
            }

            viewModel.PercentComplete = 50;
            // If the helper yields no entries, the loop below never runs and result stays false.
            var resetToFactoryResult = await TaskWhenAllTimeout.WhenAll(hsart, TimeSpan.FromSeconds(10));
            viewModel.PercentComplete = 60;
            // Only the first reset result is used for ResultObject. Results from the other adapters
            // are ignored.
            foreach (var b in resetToFactoryResult)
            {
                result = b;
                break;
            }

            viewModel.PercentComplete = 80;

            hsart = new List<Task<bool>>();
            foreach (var adapter in adapters)
            {
                hsart.Add(adapter.SetBleModeAsync());
            }
            viewModel.PercentComplete = 90;
            // Every serial port that opened is in adapters, so one adapter taking BLE mode is
            // enough. The adapters are closed afterwards whatever it returned.
            var bleModeResult = await TaskWhenAllTimeout.WhenAll(hsart, TimeSpan.FromSeconds(10));
            // For example, a first reset of true with BLE mode results [false, true] gives true. A
            // first reset of false gives false whatever BLE mode returned.
            result = result && bleModeResult.Any(b => b);
            viewModel.PercentComplete = 100;

            viewModel.ResultObject = result;
            // The adapters are closed but stay in the list, and ScanProgressAction reopens them by
            // PortName.
            foreach (var adapter in adapters)
            {
                adapter.Close();
            }
        }

        /// <summary>
        /// Runs the same configure dialog as ConfigureBle but returns a code so ConnectBle can stop
        /// early. ResultObject is not checked here, so only the ErrorCode decides whether the
        /// caller goes on.
        /// </summary>
        public int ConfigBleAdapter()
        {
            IDialogService dialogServide = Locator.Current.GetService<IDialogService>();
            _rn4020Adapter?.Close();
            var errorCode = 0;
            var ports = System.IO.Ports.SerialPort.GetPortNames();
            if (!ports.Any())
            {
                errorCode = 1;
            }
            else
            {
                var result = ProgressDialog.Show(ConfigProgressAction, GetString("G_Ble_Config"), "", autoCompleteLine: "Hidden");
                // Copied before the switch so the caller gets the dialog's code, for example 4
                // when no port opened. The no-port case still returns 1 from the branch above.
                errorCode = result.ErrorCode;
                switch (result.ErrorCode)
                {
                    case 2: //scan failed
                        dialogServide.ShowMessageBox(
                            _mainVm,
                            GetString("G_BluetoothAdapter_connected"),
                            GetString("G_BluetoothAdapter"),
                            MessageBoxButton.OK,
                            MessageBoxImage.Error,
                            MessageBoxResult.OK);
                        break;
                    case 3: //device not starter
                        dialogServide.ShowMessageBox(
                            _mainVm,
                            GetString("G_BluetoothAdapter_device_not_find"),
                            GetString("G_BluetoothAdapter"),
                            MessageBoxButton.OK,
                            MessageBoxImage.Error,
                            MessageBoxResult.OK);
                        break;
                    case 4: //port open failed
                        dialogServide.ShowMessageBox(
                            _mainVm,
                            GetString("G_BluetoothAdapter_port_open_failed"),
                            GetString("G_BluetoothAdapter"),
                            MessageBoxButton.OK,
                            MessageBoxImage.Error,
                            MessageBoxResult.OK);
                        break;
                }
            }

            if (errorCode == 1)
            {
                dialogServide.ShowMessageBox(
                    _mainVm,
                    GetString("G_BluetoothAdapter_not_find"),
                    GetString("G_BluetoothAdapter"),
                    MessageBoxButton.OK,
                    MessageBoxImage.Error,
                    MessageBoxResult.OK);
            }
            return errorCode;
        }

        /// <summary>
        /// Full flow: configure, scan in a progress dialog, let the user pick a device in
        /// ConnectBleViewModel, then connect. Any non-zero configure code ends the flow before the
        /// scan.
        /// </summary>
        public async Task ConnectBle()
        {
            if (ConfigBleAdapter() != 0)
            {
                return;
            }
            IDialogService dialogServide = Locator.Current.GetService<IDialogService>();
            // Closes the adapter kept from an earlier scan; the scan below reopens the ports in
            // adapters and picks a new one.
            _rn4020Adapter?.Close();
            var errorCode = 0;
            var ports = System.IO.Ports.SerialPort.GetPortNames();
            if (!ports.Any())
            {
                errorCode = 1;
            }
            else
            {
                // Scan codes 2 to 4 show their message and end the flow with return, whereas
                // ConfigureBle only breaks out of its switch.
                var result = ProgressDialog.Show(ScanProgressAction, GetString("BLE_Connecting"), "", autoCompleteLine: "Hidden");
                switch (result.ErrorCode)
                {
                    case 2: //scan failed
                        dialogServide.ShowMessageBox(
                            _mainVm,
                            GetString("G_BluetoothAdapter_connected"),
                            GetString("G_BluetoothAdapter"),
                            MessageBoxButton.OK,
                            MessageBoxImage.Error,
                            MessageBoxResult.OK);
                        return;
                    case 3: //device not starter
                        dialogServide.ShowMessageBox(
                            _mainVm,
                            GetString("G_BluetoothAdapter_device_not_find"),
                            GetString("G_BluetoothAdapter"),
                            MessageBoxButton.OK,
                            MessageBoxImage.Error,
                            MessageBoxResult.OK);
                        return;
                    case 4: //port open failed
                        dialogServide.ShowMessageBox(
                            _mainVm,
                            GetString("G_BluetoothAdapter_port_open_failed"),
                            GetString("G_BluetoothAdapter"),
                            MessageBoxButton.OK,
                            MessageBoxImage.Error,
                            MessageBoxResult.OK);
                        return;
                }

                var mldpMacs = result.ResultObject as ScanResult[];
                if (mldpMacs == null)
                {
                    return;
                }

                // ScanProgressAction sets ResultObject only for a non-empty array, so when
                // mldpMacs is present it has at least one entry. For example, with three devices
                // found, the first one is shown.
                BleAdapterStatus = mldpMacs[0].ToDisplay();
                if (mldpMacs.Length != 0)
                {
                    var connectBleWindow = new ConnectBleViewModel(mldpMacs);
                    // The pick is used only when navigation succeeded and the dialog's own
                    // DialogResult is true; otherwise the flow ends without connecting.
                    var navState = await Mvx.IoCProvider.Resolve<IMvxNavigationService>().Navigate(connectBleWindow);
                    int selectBleIndex;
                    if (navState && connectBleWindow.DialogResult)
                        selectBleIndex = connectBleWindow.SelectedBleIndex;
                    else
                        return;
                    // Stored in the field so ConnectProgressAsync can read the chosen device.
                    _selectedScanResult = mldpMacs[selectBleIndex];

                    ConnectDevice(_selectedScanResult);
                }
            }

            if (errorCode == 1)
            {
                dialogServide.ShowMessageBox(
                    _mainVm,
                    GetString("G_BluetoothAdapter_not_find"),
                    GetString("G_BluetoothAdapter"),
                    MessageBoxButton.OK,
                    MessageBoxImage.Error,
                    MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Runs the connect progress dialog. On code 1 it asks whether to reconnect and, if the
        /// user confirms, starts the same connect again with the same device, repeating for as long
        /// as the user keeps confirming.
        /// </summary>
        private async Task ConnectDevice(ScanResult _selectedScanResult)
        {
            var result3 = ProgressDialog.Show(ConnectProgressAsync, string.Format(GetString("G_Connecting"), _selectedScanResult.DeviceName), "", autoCompleteLine: "Hidden");
            if (result3.ErrorCode == 1)
            {
                var confirmResult = await Mvx.Resolve<IUserDialogs>().ConfirmAsync(
                    GetString("BLE_reconnect"),
                    GetString("Connect_Error"));
                if (confirmResult)
                {
                    ConnectDevice(_selectedScanResult);
                }
            }
        }

        /// <summary>
        /// Reopens every configured adapter and scans on all of them in parallel, with a 20-second
        /// limit. Code 2 means no adapter returned results, and code 3 means the results were
        /// empty.
        /// </summary>
        public async Task ScanProgressAction(ProgressViewModel viewModel)
        {
            viewModel.PercentComplete = 10;
            foreach (var adapter in adapters)
            {
                viewModel.Status = string.Format(GetString("BLE_Open_Serial_port"), adapter.PortName);
                // A port that fails to reopen only changes the status text; its adapter stays in
                // the list and is still asked to scan.
                if (adapter.Open(adapter.PortName, 115200, 0, true))
                {
                    viewModel.Status = string.Format(GetString("BLE_serial_opened"), adapter.PortName);
                }
                else
                {
                    viewModel.Status = string.Format(GetString("BLE_serial_open_failed"), adapter.PortName);
                }

                viewModel.PercentComplete = 20;
            }

            viewModel.PercentComplete = 30;
            // The status bar shows the found text from this point on, even if the scan then fails.
            BleAdapterStatus = _found;
            ScanResult[] mldpMacs = null;
            viewModel.Status = GetString("BLE_scanning");
            var hsart = new List<Task<ScanResult[]>>();
            foreach (var adapter in adapters)
            {
                hsart.Add(adapter.ScanAsync());

            }
            // The first non-null array wins even when it is empty. For example, results [null, [A,
            // B]] pick [A, B], while [[], [A]] pick the empty array and end with code 3.
            foreach (var scanResults in await TaskWhenAllTimeout.WhenAll(hsart, TimeSpan.FromSeconds(20)))
            {
                if (scanResults != null)
                {
                    mldpMacs = scanResults;
                    break;
                }
            }

            if (mldpMacs == null)
            {
                // On failure every adapter is closed, so none is left holding its port.
                adapters.ForEach(adapter=>adapter.Close());
                viewModel.ErrorCode = 2;
                return;
            }

            if (!mldpMacs.Any())
            {
                viewModel.ErrorCode = 3;
                foreach (var adapter in adapters)
                {
                    adapter.Close();
                }
                return;
            }

            viewModel.ResultObject = mldpMacs;
            // Picks the adapter that produced the results by the port of the first entry. Every
            // entry in one array is assumed to share that port. The other adapters are closed.
            _rn4020Adapter = adapters.First(adapter => adapter.PortName == mldpMacs[0].PortName);
            foreach (var other in adapters.Where(a => a != _rn4020Adapter))
            {
                other.Close();
            }
        }

        /// <summary>
        /// 连接服务
        /// </summary>
        /// <returns></returns>
        protected async Task ConnectProgressAsync(ProgressViewModel viewModel)
        {
            // Connects the kept adapter to the chosen MAC address. A failure sets code 1, which
            // makes ConnectDevice offer a reconnect. On success it sets the send-delay flags and
            // publishes the device message.
            viewModel.PercentComplete = 50;
            viewModel.Status = GetString("BLE_Connecting_device");
            if (!await _rn4020Adapter.ConnectAsync(_selectedScanResult.MacAddress))
            {
                viewModel.ErrorCode = 1;
                return;
            }
            viewModel.PercentComplete = 80;
            viewModel.Status = GetString("BLE_Connected_device");
            BleAdapterStatus = _connected + @"(" + _selectedScanResult.DeviceName + @")";
            // The model check sits inside the name check, so a device without a name never sets
            // IsEnableByteSendDelay4MC17. Both static flags are only ever set here, so they stay
            // on after this call.
            if (_selectedScanResult.DeviceName != null)
            {
                if (_selectedScanResult.DeviceName.Contains("BOX5-") ||
                    _selectedScanResult.DeviceName.Contains("pH/ORP_"))
                {
                    SerialPort.IsEnableByteSendDelay = true;
                }
                if (_rn4020Adapter.CurrentModel == ModelType.MC17)
                {
                    SerialPort.IsEnableByteSendDelay4MC17 = true;
                }
            }
            // Receivers get the adapter's Guid and serial port, the device name, the MAC address
            // and the ModelType.MC17 delay flag, all wrapped in a SerialModbusRtuDevice.
            MessageBus.Current.SendMessage(new SerialDeviceMessage
            {
                Guid = _rn4020Adapter.Guid,
                SerialModbusRtuDevice = new SerialModbusRtuDevice(true, _rn4020Adapter.SerialPort,
                    _selectedScanResult.DeviceName, _rn4020Adapter.Guid, SerialPort.IsEnableByteSendDelay4MC17),
                macAddress = _selectedScanResult.MacAddress
            });
        }
    }
}
