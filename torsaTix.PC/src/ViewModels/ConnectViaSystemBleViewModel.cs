/*
 * Scans for Bluetooth LE devices through the Windows Bluetooth APIs, lets the user pick one, and
 * sets up a data characteristic on it. ConnectBle checks for a Bluetooth adapter and Windows 10.
 * It then creates a BleCore, subscribes to its events and runs ScanProgressAction inside a
 * progress dialog, while DeviceWatcherChanged fills Devicelist. The index chosen in the selection
 * dialog is stored in TargetBlueDeviceIndex, and ConnectDevice runs ConnectProgressAsync. That
 * method stops the watcher, starts matching, gathers characteristics through CharacteristicAdded
 * and chooses one to use. On success, a SystemBleDeviceMessage wrapping the BleCore is published
 * on the ReactiveUI message bus.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using torsaTix.PC.Helpers;
using torsaTix.Rn4020;
using torsaTix.PC.WpfUserDialog;
using System.Net.NetworkInformation;
using Splat;
using MvvmCross;
using MvvmDialogs;
using ReactiveUI;
using MvvmCross.ViewModels;
using Acr.UserDialogs;
using torsaTix.Model;
using torsaTix.PC.Messages;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.Advertisement;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Storage.Streams;
namespace torsaTix.PC.ViewModels
{
    public class ConnectViaSystemBleViewModel : MvxViewModel
    {

        /// <summary>
        /// Filled by the CharacteristicAdded callbacks while BleCore.FindService runs, and cleared
        /// at the start of each connection attempt so only the current device's characteristics are
        /// searched.
        /// </summary>
        private List<GattCharacteristic> characteristics = new List<GattCharacteristic>();
        private MainViewModel _mainVm;
        private ReactiveCommand _connectBleCommand;
        public ReactiveCommand ConnectBleCommand
        {
            get { return _connectBleCommand; }
            set
            {
                if (Equals(_connectBleCommand, value)) return;
                _connectBleCommand = value;
                RaisePropertyChanged(() => ConnectBleCommand);
            }
        }
        private ReactiveCommand _disConnectBleCommand;
        public ReactiveCommand DisConnectBleCommand
        {
            get { return _disConnectBleCommand; }
            set
            {
                if (Equals(_disConnectBleCommand, value)) return;
                _disConnectBleCommand = value;
                RaisePropertyChanged(() => DisConnectBleCommand);
            }
        }
        /// <summary>
        /// Devices accepted during the current scan, in arrival order. The selection dialog is
        /// built from this list in the same order, so its selected index is used directly as an
        /// index here. Add only appends, so indexes handed out after a scan stay valid if more
        /// devices arrive before the watcher is stopped.
        /// </summary>
        private List<BluetoothLEDevice> Devicelist = new List<BluetoothLEDevice>();
        /// <summary>
        /// The first three GUIDs are compared against each advertisement's service UUIDs in
        /// DeviceWatcherChanged. RN4870UUID is also the Guid sent with the connection message.
        /// </summary>
        private Guid RN4870UUID = new Guid("00eeddcc-bbaa-9988-7766-5544332211ff");
        private Guid RN4020UUID = new Guid("00035b03-58e6-07dd-021a-08123a000300");
        private Guid RN4870Level = new Guid("00112233-4455-6677-8899-aabbccddeeff");
        private Guid MC17UUID = new Guid("49535343-fe7d-4ae5-8fa9-9fafd205e455");

        /// <summary>
        /// 目标蓝牙设备的Index.
        /// </summary>
        private int TargetBlueDeviceIndex;

        /// <summary>
        /// Static, so the flag is shared by every instance of this view model rather than kept per
        /// connection.
        /// </summary>
        private static bool isCharacteristicFinish;

        public ConnectViaSystemBleViewModel(MainViewModel mainVm)
        {
            _mainVm = mainVm;
            // CreateFromTask lets the command await the whole scan-and-select flow.
            ConnectBleCommand = ReactiveCommand.CreateFromTask(ConnectBle);
            DisConnectBleCommand = ReactiveCommand.Create(DisConnectBle);
            
        }



        /// <summary>
        /// Determines whether [is bluetooth enable].
        /// </summary>
        /// <returns></returns>
        private bool IsBluetoothEnable()
        {
            // Returns true as soon as any interface description contains "Bluetooth". The check is
            // an ordinal, case-sensitive match, so a differently cased description is not counted,
            // and an empty interface list gives false.
            var networks = NetworkInterface.GetAllNetworkInterfaces();
            bool isEnable = false;
            foreach (var network in networks)
            {
                if (network.Description.Contains("Bluetooth"))
                {
                    isEnable = true;
                    break;
                }
            }
            return isEnable;
        }
        /// <summary>
        /// Connects the BLE.
        /// </summary>
        /// <returns></returns>
        public async Task ConnectBle()
        {
            var _dialogService = Locator.Current.GetService<IDialogService>();
            #region IsBluetoothEnable
            var isFlag = IsBluetoothEnable();
            if (!isFlag)
            {
                _dialogService.ShowMessageBox(_mainVm, TranslateHelper.GetString("G_Error_openBle"),
                    TranslateHelper.GetString("G_BluetoothAdapter"),
                    MessageBoxButton.OK,
                    MessageBoxImage.Error, MessageBoxResult.None);
                return;
            }
            #endregion
            // Major version 10 is the lowest accepted, because the Windows.Devices.Bluetooth APIs
            // used below are Windows 10 APIs.
            var osVersion = Environment.OSVersion.Version;
            if (osVersion.Major < 10)
            {
                _dialogService.ShowMessageBox(_mainVm, TranslateHelper.GetString("G_Error_Lower_than_Win10"),
                    TranslateHelper.GetString("G_BluetoothAdapter"),
                    MessageBoxButton.OK,
                    MessageBoxImage.Error, MessageBoxResult.None);
                return;
            }
            // A fresh BleCore is created on each call, with its events wired before the scan
            // starts. ScanProgressAction and ConnectProgressAsync both use this field, so it must
            // be assigned before either one runs.
            bleCore = new BleCore();
            bleCore.DeviceWatcherChanged += new BleCore.DeviceWatcherChangedEvent(DeviceWatcherChanged);
            bleCore.CharacteristicAdded += new BleCore.CharacteristicAddedEvent(CharacteristicAdded);
            bleCore.CharacteristicFinish += new BleCore.CharacteristicFinishEvent(CharacteristicFinish);

            #region Scan and show dialog
            // The scan runs inside the modal progress dialog, and the returned view model carries
            // the ErrorCode and ResultObject set by ScanProgressAction. Code 0 and any code
            // without a case fall through to the result check.
            ProgressViewModel notify = ProgressDialog.Show(ScanProgressAction, TranslateHelper.GetString("BLE_Connecting"), "", null, "Hidden");
            switch (notify.ErrorCode)
            {
                case 0:
                    break;
                case 2:
                    _dialogService.ShowMessageBox(_mainVm, TranslateHelper.GetString("G_BluetoothAdapter_connected"),
                    TranslateHelper.GetString("G_BluetoothAdapter"),
                    MessageBoxButton.OK,
                    MessageBoxImage.Error, MessageBoxResult.None);
                    return;
                case 3:
                    _dialogService.ShowMessageBox(_mainVm, TranslateHelper.GetString("G_BluetoothAdapter_device_not_find"),
                     TranslateHelper.GetString("G_BluetoothAdapter"),
                     MessageBoxButton.OK,
                     MessageBoxImage.Error, MessageBoxResult.None);
                    return;
                case 4:
                    _dialogService.ShowMessageBox(_mainVm, TranslateHelper.GetString("G_BluetoothAdapter_port_open_failed"),
                     TranslateHelper.GetString("G_BluetoothAdapter"),
                     MessageBoxButton.OK,
                     MessageBoxImage.Error, MessageBoxResult.None);
                    return;
                default:
                    break;
            }
            //The search is cancelled.
            var scanResultMacList = notify.ResultObject as torsaTix.Rn4020.ScanResult[];
            // A null result means the dialog produced no scan array, for example when the search
            // is cancelled, so nothing is shown.
            if (scanResultMacList == null)
            {
                return;
            }
            int selectIndex = 0;
            if (scanResultMacList.Length > 0)
            {
                var connectBleWindow = new ConnectBleViewModel(scanResultMacList);
                bool dialogResult = await Mvx.IoCProvider.Resolve<MvvmCross.Navigation.IMvxNavigationService>().Navigate(connectBleWindow);

                // Both the navigation result and the dialog's own DialogResult must be true. If
                // either one is false, the user declined, and the method returns without
                // connecting.
                if (dialogResult && connectBleWindow.DialogResult)
                {
                    selectIndex = connectBleWindow.SelectedBleIndex;
                }
                else
                {
                    return;
                }
                // Stored in a field because ConnectProgressAsync runs as a dialog callback and
                // reads the device from Devicelist through this index.
                TargetBlueDeviceIndex = selectIndex;
                #endregion
                // 6.2.确定最终需要建立会话的蓝牙设备
                //当前的设备相关信息，从Device list 里取
                this.ConnectDevice(Devicelist[selectIndex]);
            }

        }


        public void DisConnectBle()
        {
            // The null-conditional call makes this a no-op before the first ConnectBle. The field
            // keeps its reference after disposal.
            bleCore?.Dispose();

        }




        #region MC27x Protcol

        BleCore bleCore = null;

        /// <summary>
        /// The RN4870 data private char
        /// </summary>
        private Guid RN4870_DATA_PRIVATE_CHAR = Guid.Parse("49535343-1E4D-4BD9-BA61-23C647249616");
        /// <summary>
        /// The mldp data private char
        /// </summary>
        private Guid MLDP_DATA_PRIVATE_CHAR = Guid.Parse("00035b03-58e6-07dd-021a-08123a000301");
        /// <summary>
        /// MC17_NOTIFY_CHAR holds the same GUID value as RN4870_DATA_PRIVATE_CHAR, because Guid
        /// comparison ignores letter case. A characteristic with that UUID can therefore be chosen
        /// both as the write characteristic and as the notify characteristic in
        /// ConnectProgressAsync.
        /// </summary>
        private Guid MC17_WRITE_CHAR = Guid.Parse("49535343-8841-43f4-a8d4-ecbe34729bb3");
        private Guid MC17_NOTIFY_CHAR = Guid.Parse("49535343-1e4d-4bd9-ba61-23c647249616");

        #endregion


        /// <summary>
        /// Logs each characteristic's handle as four hex digits, with its properties and UUID, then
        /// appends the whole batch to the list searched after FindService.
        /// </summary>
        private void CharacteristicAdded(GattCharacteristic[] gatt)
        {
            foreach (GattCharacteristic chara in gatt)
            {
                LogUtil.Info("handle:[0x{0}]  char properties:[{1}]  UUID:[{2}]", chara.AttributeHandle.ToString("X4"), chara.CharacteristicProperties, chara.Uuid);
            }
            //characteristic服务列表
            characteristics.AddRange(gatt);
        }

        /// <summary>
        /// Characteristics the finish.
        /// </summary>
        /// <param name="size">The size.</param>
        private void CharacteristicFinish(int size)
        {
            // Set even when size is zero or negative, so it only records that discovery ended, not
            // that it found anything.
            isCharacteristicFinish = true;
            if (size <= 0)
            {
                LogUtil.Info("\u8bbe\u5907\u672a\u8fde\u4e0a", new object[0]);
                return;
            }
        }

        /// <summary>
        /// 监听回调函数,蓝牙的广播(通知设备列表更新)
        /// </summary>
        /// <param name="currentDevice"></param>
        /// <param name="args"></param>
        private void DeviceWatcherChanged(BluetoothLEDevice currentDevice, BluetoothLEAdvertisementReceivedEventArgs args)
        {
            bool rn4870based = false;
            // Formatted without leading zeros. The "4CE1" prefix test below therefore compares
            // against the address's highest non-zero hex digits.
            string address = args.BluetoothAddress.ToString("X");
            //比较UUIDS，选择需要搜索的设备
            foreach (Guid adviceHave in args.Advertisement.ServiceUuids)
            {
                if (RN4870UUID.Equals(adviceHave))
                    rn4870based = true;
                if (RN4020UUID.Equals(adviceHave))
                    rn4870based = true;
                if (RN4870Level.Equals(adviceHave))
                    rn4870based = true;
            }
            // An address with this prefix is accepted even when it advertises none of the three
            // UUIDs.
            if (address.StartsWith("4CE1"))
            {
                rn4870based = true;
            }

            if (rn4870based)
            {
                // BluetoothAddress is a 64-bit value whose top two bytes are zero for a 48-bit
                // address. Reversing GetBytes' little-endian output puts the bytes in
                // most-significant-first order, and skipping two bytes keeps the six address
                // bytes. For example, 0x0000A1B2C3D4E5F6 is logged as "a1:b2:c3:d4:e5:f6".
                byte[] arrAddress = BitConverter.GetBytes(currentDevice.BluetoothAddress);
                Array.Reverse(arrAddress);
                string strAddress = BitConverter.ToString(arrAddress, 2, 6).Replace('-', ':').ToLower();
                LogUtil.Info("设备:" + Devicelist.Count + " <" + currentDevice.Name + ">  address:<" + strAddress + ">设备UUID:<" + (args.Advertisement.ServiceUuids.Count > 0 ? args.Advertisement.ServiceUuids[0].ToString() : "") + ">");
                Devicelist.Add(currentDevice);
            }
        }

        /// <summary>
        /// Single-characteristic counterpart of the array overload: logs the same fields and
        /// appends one entry.
        /// </summary>
        private void CharacteristicAdded(GattCharacteristic gatt)
        {
            LogUtil.Info("handle:[0x{0}]  char properties:[{1}]  UUID:[{2}]", gatt.AttributeHandle.ToString("X4"), gatt.CharacteristicProperties, gatt.Uuid);
            characteristics.Add(gatt);
        }
        public async Task ScanProgressAction(ProgressViewModel viewModel)
        {
            #region stop_scan
            // Runs on the progress dialog. The results go back through viewModel.ErrorCode and
            // viewModel.ResultObject rather than through a return value.
            viewModel.PercentComplete = 0;
            torsaTix.Rn4020.ScanResult[] mldpMacs = null;
            viewModel.Status = TranslateHelper.GetString("BLE_scanning");
            // Cleared before the watcher starts, so indexes from an earlier scan cannot mix with
            // this one.
            Devicelist.Clear();
            LogUtil.Info("开始扫描", new object[0]);
            bleCore.StartBleDeviceWatcher(8000);
            // Ten one-second steps of 10 percent each, so the bar reaches 100 after about ten
            // seconds. The watcher is not stopped here and keeps running until
            // ConnectProgressAsync stops it.
            for (int i = 0; i < 10; i++)
            {
                viewModel.PercentComplete += 10;
                await Task.Delay(1000);
            }
            LogUtil.Info("扫描结束", new object[0]);
            if (Devicelist.Count > 0)
            {
                List<torsaTix.Rn4020.ScanResult> scanResults = new List<torsaTix.Rn4020.ScanResult>();
                foreach (BluetoothLEDevice device in Devicelist)
                {
                    // Same address formatting as in DeviceWatcherChanged, but kept upper case, for
                    // example "A1:B2:C3:D4:E5:F6". Entries are added in Devicelist order so that
                    // dialog indexes match list indexes.
                    byte[] arrAddress = BitConverter.GetBytes(device.BluetoothAddress);
                    Array.Reverse(arrAddress);
                    string strAddress = BitConverter.ToString(arrAddress, 2, 6).Replace('-', ':');
                    scanResults.Add(new torsaTix.Rn4020.ScanResult(null, strAddress, device.Name));
                }
                mldpMacs = scanResults.ToArray();
            }
            // ErrorCode 2 when no device was accepted during the scan. ConnectBle shows an error
            // for it and stops.
            if (mldpMacs == null)
            {
                viewModel.ErrorCode = 2;
                return;
            }
            if (!mldpMacs.Any())
            {
                viewModel.ErrorCode = 3;
                return;
            }
            viewModel.ResultObject = mldpMacs;
            #endregion

        }
        /// <summary>
        /// 通知选择连接项，开始匹配
        /// </summary>
        /// <param name="_selectedScanResult">The selected scan result.</param>
        private async Task ConnectDevice(BluetoothLEDevice _selectedScanResult)
        {
            ProgressViewModel viewModelResult = ProgressDialog.Show(ConnectProgressAsync, string.Format(TranslateHelper.GetString("G_Connecting"), _selectedScanResult.Name), "", null, "Hidden");
            int connectResult = viewModelResult.ErrorCode;
            // ErrorCode 1 is set by ConnectProgressAsync when no usable data characteristic was
            // found.
            if (connectResult == 1)
            {
                await Mvx.Resolve<IUserDialogs>().AlertAsync("连接目标蓝牙失败");
            }
        }
        protected async Task ConnectProgressAsync(ProgressViewModel viewModel)
        {
            viewModel.PercentComplete = 50;
            viewModel.Status = TranslateHelper.GetString("BLE_Connecting_device");
            // Cleared before FindService so that the callbacks fill the list only with this
            // device's characteristics.
            characteristics.Clear();
            //2.搜索结束，停止查找广播
            bleCore.StopBleDeviceWatcher();
            // Reads the device at the index chosen in the dialog. TargetBlueDeviceIndex must
            // already be set, which ConnectBle does before calling ConnectDevice.
            bleCore.CurrentDeviceAdName = Devicelist[TargetBlueDeviceIndex].Name;

            bleCore.StartMatching(Devicelist[TargetBlueDeviceIndex]);
            // A half-second pause after StartMatching, before service discovery begins.
            await Task.Delay(500);
            //3.发现该设备的服务
            await bleCore.FindService();
            LogUtil.Info("服务获取完成", new object[0]);
            GattCharacteristic bwChar = null;
            // An MLDP data characteristic wins at once and ends the loop. Otherwise the last
            // RN4870 or MC17 write match in list order is kept. For example, with [RN4870 data,
            // MC17 write], bwChar ends up as the MC17 write characteristic.
            for (int _i = 0; _i < characteristics.Count; _i++)
            {
                if (characteristics[_i].Uuid.Equals(MLDP_DATA_PRIVATE_CHAR))
                {
                    bwChar = characteristics[_i];
                    break;
                }
                else if (characteristics[_i].Uuid.Equals(RN4870_DATA_PRIVATE_CHAR))
                {
                    bwChar = characteristics[_i];
                }
                else if (characteristics[_i].Uuid.Equals(MC17_WRITE_CHAR))
                {
                    bwChar = characteristics[_i];
                }
            }
            // Find returns null when no notify characteristic exists, in which case null is passed
            // to SetOpteron.
            GattCharacteristic cChar = characteristics.Find(x => x.Uuid.Equals(MC17_NOTIFY_CHAR));
            if (bwChar != null)
            {
                if (bwChar.Uuid.Equals(MLDP_DATA_PRIVATE_CHAR))
                {
                    // The longer read timeout is set only when the MLDP data characteristic was
                    // chosen.
                    bleCore.Readtimeout = 5000;
                }
                await bleCore.SetOpteron(bwChar, cChar);
                // After the channel is set up, the ASCII bytes of "Test" are sent through
                // WriteReadAsync, followed by a one-second wait before the device is announced.
                await bleCore.WriteReadAsync(Encoding.ASCII.GetBytes("Test"));
                await Task.Delay(1000);
            }
            else
            {
                LogUtil.Info("未发现目标服务", new object[0]);
                viewModel.ErrorCode = 1;
                return;
            }

            // Reached only when a data characteristic was found. The message is tagged with
            // RN4870UUID whichever characteristic type was chosen, and it hands the connected
            // BleCore to the SystemBleModbusRtuDevice it creates.
            MessageBus.Current.SendMessage(new SystemBleDeviceMessage
            {
                Guid = RN4870UUID,
                SystemBleModbusRtuDevice = new SystemBleModbusRtuDevice(bleCore, RN4870UUID),
                macAddress = bleCore.GetCurrentDeviceMacAddr()
            });
        }

    }

}
