/*
 * Runs a device scan on a PowerPackPro master over Modbus RTU and lets the user connect to up to
 * four of the devices it finds. A scan starts from StartTab when exactly one master is registered,
 * or from the scan command. Either way the four PPP4Device slots are reset and the master is
 * polled in getInfo, which copies each device-info snapshot into the slots and mirrors them into
 * flat per-slot bound properties through PPP4DevicesUpdate2UI. The isopenGet flag is shared by the
 * polling loop and the abort and continue commands. Connecting a slot publishes a discovery
 * message for its address and waits for a master at that address to appear.
 */
using System;
using System.Windows.Input;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using ReactiveUI;
using torsaTix.Modbus;
using torsaTix.Model;
using MessageDeviceSource = torsaTix.Shared.Message.DeviceSource;
using torsaTix.Shared.Message;

namespace torsaTix.Core.ViewModels
{
    [MvvmCross.Preserve(AllMembers = true)]
    public class PowerPackProSettingViewModel : ModbusDeviceTabViewModel
    {

        /// <summary>
        /// Reinterprets the base class master so the scan calls below are available; the explicit
        /// cast throws InvalidCastException if the base holds a different master type.
        /// </summary>
        public PowerPackPro4ModbusRtuMaster ModbusRtuMaster
        {
            get { return (PowerPackPro4ModbusRtuMaster)base.ModbusRtuMaster; }
        }

        /// <summary>
        /// Kept so connect and start logic can count the device's masters and look them up by
        /// Modbus address, beyond the single master handed to the base class.
        /// </summary>
        public ModbusRtuDevice G_ModbusRtuDevice;

        /// <summary>
        /// The base receives ble.ModbusRtuMaster, which the ModbusRtuMaster property later casts;
        /// the three ReactiveCommands wrap DeepScanDevice, AbortScanDevice and ContinueScanDevice
        /// for binding.
        /// </summary>
        public PowerPackProSettingViewModel(ModbusRtuDevice ble, DevicePageParameter param) : base(ble.ModbusRtuMaster, param)
        {
            G_ModbusRtuDevice = ble;
            Header = Resources.Resources.ProbeSettingViewModel_Header;
            ScanDeviceCommand = ReactiveUI.ReactiveCommand.CreateFromTask(() => DeepScanDevice());
            AbortScanCommand = ReactiveUI.ReactiveCommand.CreateFromTask(() => AbortScanDevice());
            ContinueScanCommand = ReactiveUI.ReactiveCommand.CreateFromTask(() => ContinueScanDevice());
        }

        /// <summary>
        /// getInfo sets this to the scanning text when polling starts, to ready on completion and
        /// to error on timeout or repeated failed reads.
        /// </summary>
        String _WorkStatus = "";
        public string WorkStatus
        {
            get { return _WorkStatus; }
            set
            {
                if (string.Equals(_WorkStatus, value, StringComparison.Ordinal))
                {
                    return;
                }
                _WorkStatus = value;
                RaisePropertyChanged(() => WorkStatus);
            }
        }

        String _FoundDeviceInfoString = "";
        public string FoundDeviceInfoString
        {
            get { return _FoundDeviceInfoString; }
            set
            {
                if (string.Equals(_FoundDeviceInfoString, value, StringComparison.Ordinal))
                {
                    return;
                }
                _FoundDeviceInfoString = value;
                RaisePropertyChanged(() => FoundDeviceInfoString);
            }
        }

        /// <summary>
        /// Written right after ScanProgressValue in getInfo; for example a progress of 42 becomes
        /// "42%".
        /// </summary>
        String _ScanProgressString = "0%";
        public string ScanProgressString
        {
            get { return _ScanProgressString; }
            set
            {
                if (string.Equals(_ScanProgressString, value, StringComparison.Ordinal))
                {
                    return;
                }
                _ScanProgressString = value;
                RaisePropertyChanged(() => ScanProgressString);
            }
        }

        int _ScanProgressValue;
        public int ScanProgressValue
        {
            get { return _ScanProgressValue; }
            set
            {
                if (_ScanProgressValue == value)
                {
                    return;
                }
                _ScanProgressValue = value;
                RaisePropertyChanged(() => ScanProgressValue);
            }
        }

        /// <summary>
        /// Four fixed slots, each starting offline with product id -1 and address 0, so
        /// IsVaildProduct is false and DevicesName is empty until a scan fills them.
        /// PPP4DevicesUpdate2UI and the scan loops index 0 to 3 directly, so any array assigned
        /// here needs at least four elements.
        /// </summary>
        PPP4Device[] _PPP4Devices = new PPP4Device[4] { new PPP4Device(false, unchecked((ProductId)(-1)), 0), new PPP4Device(false, unchecked((ProductId)(-1)), 0), new PPP4Device(false, unchecked((ProductId)(-1)), 0), new PPP4Device(false, unchecked((ProductId)(-1)), 0) };
        public PPP4Device[] PPP4Devices
        {
            get { return _PPP4Devices; }
            set
            {

                // Static Equals on arrays compares references, so a different array with identical
                // contents still raises the change notification.
                if (Equals(PPP4Devices, value))
                {
                    return;
                }
                _PPP4Devices = value;
                RaisePropertyChanged(() => PPP4Devices);

            }
        }
        //PPP4Device 0
        bool _PPP4Device0_IsOnline = false;
        /// <summary>
        /// The per-slot properties below exist because PPP4Device raises no change notifications.
        /// PPP4DevicesUpdate2UI copies each slot's values into them, and the equality check in
        /// every setter keeps unchanged values from re-notifying the view.
        /// </summary>
        public bool PPP4Device0_IsOnline
        {
            get { return _PPP4Device0_IsOnline; }
            set
            {
                if (_PPP4Device0_IsOnline == value)
                {
                    return;
                }
                _PPP4Device0_IsOnline = value;
                RaisePropertyChanged(() => PPP4Device0_IsOnline);
            }
        }

        String _PPP4Device0_DeviceName = "";
        public string PPP4Device0_DeviceName
        {
            get { return _PPP4Device0_DeviceName; }
            set
            {
                if (string.Equals(_PPP4Device0_DeviceName, value, StringComparison.Ordinal))
                {
                    return;
                }
                _PPP4Device0_DeviceName = value;
                RaisePropertyChanged(() => PPP4Device0_DeviceName);
            }
        }

        String _PPP4Device0_AddrString = "";
        public string PPP4Device0_AddrString
        {
            get { return _PPP4Device0_AddrString; }
            set
            {
                if (string.Equals(_PPP4Device0_AddrString, value, StringComparison.Ordinal))
                {
                    return;
                }
                _PPP4Device0_AddrString = value;
                RaisePropertyChanged(() => PPP4Device0_AddrString);
            }
        }

        bool _PPP4Device0_IsVaildProduct = false;
        public bool PPP4Device0_IsVaildProduct
        {
            get { return _PPP4Device0_IsVaildProduct; }
            set
            {
                if (_PPP4Device0_IsVaildProduct == value)
                {
                    return;
                }
                _PPP4Device0_IsVaildProduct = value;
                RaisePropertyChanged(() => PPP4Device0_IsVaildProduct);
            }
        }

        /// <summary>
        /// Starts as the connect text; PPP4DevicesUpdate2UI does not touch the button captions of
        /// any slot.
        /// </summary>
        String _PPP4Device0_BtnString = Resources.Resources.G_ConnectDevice;
        public string PPP4Device0_BtnString
        {
            get { return _PPP4Device0_BtnString; }
            set
            {
                if (string.Equals(_PPP4Device0_BtnString, value, StringComparison.Ordinal))
                {
                    return;
                }
                _PPP4Device0_BtnString = value;
                RaisePropertyChanged(() => PPP4Device0_BtnString);
            }
        }

        //PPP4Device 1
        bool _PPP4Device1_IsOnline = false;
        public bool PPP4Device1_IsOnline
        {
            get { return _PPP4Device1_IsOnline; }
            set
            {
                if (_PPP4Device1_IsOnline == value)
                {
                    return;
                }
                _PPP4Device1_IsOnline = value;
                RaisePropertyChanged(() => PPP4Device1_IsOnline);
            }
        }

        String _PPP4Device1_DeviceName = "";
        public string PPP4Device1_DeviceName
        {
            get { return _PPP4Device1_DeviceName; }
            set
            {
                if (string.Equals(_PPP4Device1_DeviceName, value, StringComparison.Ordinal))
                {
                    return;
                }
                _PPP4Device1_DeviceName = value;
                RaisePropertyChanged(() => PPP4Device1_DeviceName);
            }
        }

        String _PPP4Device1_AddrString = "";
        public string PPP4Device1_AddrString
        {
            get { return _PPP4Device1_AddrString; }
            set
            {
                if (string.Equals(_PPP4Device1_AddrString, value, StringComparison.Ordinal))
                {
                    return;
                }
                _PPP4Device1_AddrString = value;
                RaisePropertyChanged(() => PPP4Device1_AddrString);
            }
        }

        bool _PPP4Device1_IsVaildProduct = false;
        public bool PPP4Device1_IsVaildProduct
        {
            get { return _PPP4Device1_IsVaildProduct; }
            set
            {
                if (_PPP4Device1_IsVaildProduct == value)
                {
                    return;
                }
                _PPP4Device1_IsVaildProduct = value;
                RaisePropertyChanged(() => PPP4Device1_IsVaildProduct);
            }
        }

        String _PPP4Device1_BtnString = Resources.Resources.G_ConnectDevice;
        public string PPP4Device1_BtnString
        {
            get { return _PPP4Device1_BtnString; }
            set
            {
                if (string.Equals(_PPP4Device1_BtnString, value, StringComparison.Ordinal))
                {
                    return;
                }
                _PPP4Device1_BtnString = value;
                RaisePropertyChanged(() => PPP4Device1_BtnString);
            }
        }

        //PPP4Device 2
        bool _PPP4Device2_IsOnline = false;
        public bool PPP4Device2_IsOnline
        {
            get { return _PPP4Device2_IsOnline; }
            set
            {
                if (_PPP4Device2_IsOnline == value)
                {
                    return;
                }
                _PPP4Device2_IsOnline = value;
                RaisePropertyChanged(() => PPP4Device2_IsOnline);
            }
        }

        String _PPP4Device2_DeviceName = "";
        public string PPP4Device2_DeviceName
        {
            get { return _PPP4Device2_DeviceName; }
            set
            {
                if (string.Equals(_PPP4Device2_DeviceName, value, StringComparison.Ordinal))
                {
                    return;
                }
                _PPP4Device2_DeviceName = value;
                RaisePropertyChanged(() => PPP4Device2_DeviceName);
            }
        }

        String _PPP4Device2_AddrString = "";
        public string PPP4Device2_AddrString
        {
            get { return _PPP4Device2_AddrString; }
            set
            {
                if (string.Equals(_PPP4Device2_AddrString, value, StringComparison.Ordinal))
                {
                    return;
                }
                _PPP4Device2_AddrString = value;
                RaisePropertyChanged(() => PPP4Device2_AddrString);
            }
        }

        bool _PPP4Device2_IsVaildProduct = false;
        public bool PPP4Device2_IsVaildProduct
        {
            get { return _PPP4Device2_IsVaildProduct; }
            set
            {
                if (_PPP4Device2_IsVaildProduct == value)
                {
                    return;
                }
                _PPP4Device2_IsVaildProduct = value;
                RaisePropertyChanged(() => PPP4Device2_IsVaildProduct);
            }
        }

        String _PPP4Device2_BtnString = Resources.Resources.G_ConnectDevice;
        public string PPP4Device2_BtnString
        {
            get { return _PPP4Device2_BtnString; }
            set
            {
                if (string.Equals(_PPP4Device2_BtnString, value, StringComparison.Ordinal))
                {
                    return;
                }
                _PPP4Device2_BtnString = value;
                RaisePropertyChanged(() => PPP4Device2_BtnString);
            }
        }

        //PPP4Device 3
        bool _PPP4Device3_IsOnline = false;
        public bool PPP4Device3_IsOnline
        {
            get { return _PPP4Device3_IsOnline; }
            set
            {
                if (_PPP4Device3_IsOnline == value)
                {
                    return;
                }
                _PPP4Device3_IsOnline = value;
                RaisePropertyChanged(() => PPP4Device3_IsOnline);
            }
        }

        String _PPP4Device3_DeviceName = "";
        public string PPP4Device3_DeviceName
        {
            get { return _PPP4Device3_DeviceName; }
            set
            {
                if (string.Equals(_PPP4Device3_DeviceName, value, StringComparison.Ordinal))
                {
                    return;
                }
                _PPP4Device3_DeviceName = value;
                RaisePropertyChanged(() => PPP4Device3_DeviceName);
            }
        }

        String _PPP4Device3_AddrString = "";
        public string PPP4Device3_AddrString
        {
            get { return _PPP4Device3_AddrString; }
            set
            {
                if (string.Equals(_PPP4Device3_AddrString, value, StringComparison.Ordinal))
                {
                    return;
                }
                _PPP4Device3_AddrString = value;
                RaisePropertyChanged(() => PPP4Device3_AddrString);
            }
        }

        bool _PPP4Device3_IsVaildProduct = false;
        public bool PPP4Device3_IsVaildProduct
        {
            get { return _PPP4Device3_IsVaildProduct; }
            set
            {
                if (_PPP4Device3_IsVaildProduct == value)
                {
                    return;
                }
                _PPP4Device3_IsVaildProduct = value;
                RaisePropertyChanged(() => PPP4Device3_IsVaildProduct);
            }
        }

        String _PPP4Device3_BtnString = Resources.Resources.G_ConnectDevice;
        public string PPP4Device3_BtnString
        {
            get { return _PPP4Device3_BtnString; }
            set
            {
                if (string.Equals(_PPP4Device3_BtnString, value, StringComparison.Ordinal))
                {
                    return;
                }
                _PPP4Device3_BtnString = value;
                RaisePropertyChanged(() => PPP4Device3_BtnString);
            }
        }

        /// <summary>
        /// StartTab enables this on its path with exactly one master and disables it on the other
        /// path.
        /// </summary>
        bool _ScanDeviceEnabled = false;
        public bool ScanDeviceEnabled
        {
            get { return _ScanDeviceEnabled; }
            set
            {
                if (_ScanDeviceEnabled == value)
                {
                    return;
                }
                _ScanDeviceEnabled = value;
                RaisePropertyChanged(() => ScanDeviceEnabled);
            }
        }

        /// <summary>
        /// Shown together with the status text on StartTab's offline path, and hidden when scanning
        /// is possible.
        /// </summary>
        bool _WorkStatusInfoVisible = false;
        public bool WorkStatusInfoVisible
        {
            get { return _WorkStatusInfoVisible; }
            set
            {
                if (_WorkStatusInfoVisible == value)
                {
                    return;
                }
                _WorkStatusInfoVisible = value;
                RaisePropertyChanged(() => WorkStatusInfoVisible);
            }
        }

        String _WorkStatusInfoStr = Resources.Resources.G_Settings;
        public string WorkStatusInfoStr
        {
            get { return _WorkStatusInfoStr; }
            set
            {
                if (string.Equals(_WorkStatusInfoStr, value, StringComparison.Ordinal))
                {
                    return;
                }
                _WorkStatusInfoStr = value;
                RaisePropertyChanged(() => WorkStatusInfoStr);
            }
        }

        /// <summary>
        /// Pushes each slot's online flag, name, address text and validity into the flat bound
        /// properties. It must run after every change to PPP4Devices, because the slot objects
        /// notify nothing. Slots marked offline keep their last product id and address, so their
        /// address text and validity still reflect the earlier scan while their name becomes empty.
        /// </summary>
        void PPP4DevicesUpdate2UI()
        {
            PPP4Device0_IsOnline = PPP4Devices[0].IsOnline;
            PPP4Device0_DeviceName = PPP4Devices[0].DevicesName;
            PPP4Device0_AddrString = PPP4Devices[0].AddrString;
            PPP4Device0_IsVaildProduct = PPP4Devices[0].IsVaildProduct;

            PPP4Device1_IsOnline = PPP4Devices[1].IsOnline;
            PPP4Device1_DeviceName = PPP4Devices[1].DevicesName;
            PPP4Device1_AddrString = PPP4Devices[1].AddrString;
            PPP4Device1_IsVaildProduct = PPP4Devices[1].IsVaildProduct;

            PPP4Device2_IsOnline = PPP4Devices[2].IsOnline;
            PPP4Device2_DeviceName = PPP4Devices[2].DevicesName;
            PPP4Device2_AddrString = PPP4Devices[2].AddrString;
            PPP4Device2_IsVaildProduct = PPP4Devices[2].IsVaildProduct;

            PPP4Device3_IsOnline = PPP4Devices[3].IsOnline;
            PPP4Device3_DeviceName = PPP4Devices[3].DevicesName;
            PPP4Device3_AddrString = PPP4Devices[3].AddrString;
            PPP4Device3_IsVaildProduct = PPP4Devices[3].IsVaildProduct;
        }

        #region ReactiveCommand
        ReactiveUI.ReactiveCommand _ScanDeviceCommand;
        public ReactiveUI.ReactiveCommand ScanDeviceCommand
        {
            get { return _ScanDeviceCommand; }
            set
            {
                if (Equals(_ScanDeviceCommand, value))
                {
                    return;
                }
                _ScanDeviceCommand = value;
                RaisePropertyChanged(() => ScanDeviceCommand);
            }
        }

        ReactiveUI.ReactiveCommand _AbortScanCommand;
        public ReactiveUI.ReactiveCommand AbortScanCommand
        {
            get { return _AbortScanCommand; }
            set
            {
                if (Equals(_AbortScanCommand, value))
                {
                    return;
                }
                _AbortScanCommand = value;
                RaisePropertyChanged(() => AbortScanCommand);
            }
        }

        ReactiveUI.ReactiveCommand _ContinueScanCommand;
        public ReactiveUI.ReactiveCommand ContinueScanCommand
        {
            get { return _ContinueScanCommand; }
            set
            {
                if (Equals(_ContinueScanCommand, value))
                {
                    return;
                }
                _ContinueScanCommand = value;
                RaisePropertyChanged(() => ContinueScanCommand);
            }
        }

        #endregion

        #region private

        /// <summary>
        /// Each access builds a new MvxCommand whose int parameter is the slot index 0 to 3. An
        /// index outside that range makes the PPP4Devices lookup throw IndexOutOfRangeException
        /// during the connect.
        /// </summary>
        public ICommand ConnectCommand
        {
            get => new MvxCommand<int>((index) => ConnectToDeviceAsync(index));

        }

        /// <summary>
        /// If a master already exists for the slot's address, it alerts and stops. Otherwise it
        /// flags the shared device, publishes a discovery message carrying the slot's address,
        /// product id and PPP4 source, and waits behind a loading dialog until GetModbusRtuMaster
        /// returns a master for that address.
        /// </summary>
        async Task UpdateDeviceToMainThread(int index)
        {
            var dialog = Mvx.IoCProvider.Resolve<IUserDialogs>();
            if (G_ModbusRtuDevice.GetModbusRtuMaster(PPP4Devices[index].Addr) != null)
            {
                await dialog.AlertAsync(string.Format(Resources.Resources.BleBoxItemViewModel_Dialog_ConnectDev, PPP4Devices[index].Addr), Resources.Resources.BleBoxItemViewModel_Dialog_ConnectDevHeader);
                return;
            }
            //中途创建modbusRtuMaster
            var messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            // Set before publishing, so the flag is in place by the time the message is delivered.
            G_ModbusRtuDevice.IsPPP4 = true;
            messenger.Publish(new DeviceDiscoveriedMessage(this) { Device = G_ModbusRtuDevice, ModbusAddress = PPP4Devices[index].Addr, ProductId= PPP4Devices[index].Pid, Source = MessageDeviceSource.PPP4 });

            using (var loading = dialog.Loading(Resources.Resources.BLE_Connecting_device))
            {
                // Checks once per second up to five times and leaves as soon as the master
                // appears; if it shows up at the second check, the wait is about two seconds. If
                // it never appears, no message is shown and the loading dialog simply closes with
                // the using block.
                int loop = 5;//延时5s检查
                while (loop > 0)
                {
                    await Task.Delay(1000);
                    if (G_ModbusRtuDevice.GetModbusRtuMaster(PPP4Devices[index].Addr) != null)
                    {
                        break;
                    }
                    loop--;
                }
            }
        }

        /// <summary>
        /// Returns void, so ConnectCommand cannot await it; an exception from the connect flow is
        /// raised on the calling context rather than returned to the command.
        /// </summary>
        public async void ConnectToDeviceAsync(int index)
        {
            await UpdateDeviceToMainThread(index);
        }

        #endregion

        #region Start

        /// <summary>
        /// Runs the base start first, then branches on how many masters the shared device holds.
        /// Exactly one enables scanning and awaits ScanDevice, so StartTab does not finish until
        /// polling ends. Any other count, including zero, marks all slots offline, disables
        /// scanning, shows and alerts the status text, then closes this view model through the
        /// navigation service.
        /// </summary>
        public override async Task StartTab()
        {
            await base.StartTab();
            if (G_ModbusRtuDevice.GetModbusRtuMastersCount() == 1)
            { //主机在线
                ScanDeviceEnabled = true;
                WorkStatusInfoVisible = false;
                WorkStatusInfoStr = Resources.Resources.G_Settings;
                await ScanDevice();
            }
            else
            {//主机离线
                for (int i = 0; i < 4; i++)
                {
                    PPP4Devices[i].IsOnline = false; 
                }
                PPP4DevicesUpdate2UI();
                ScanDeviceEnabled = false;
                WorkStatusInfoVisible = true;
                WorkStatusInfoStr = Resources.Resources.PowerPackProSettingViewModel_StatusInfo;
                var userDialogs = Mvx.IoCProvider.Resolve<IUserDialogs>();
                await userDialogs.AlertAsync(Resources.Resources.PowerPackProSettingViewModel_StatusInfo);

                var navigation= Mvx.IoCProvider.Resolve<IMvxNavigationService>();

                await navigation.Close(this);
            }


        }


        #endregion
        #region

        /// <summary>
        /// Outcome of getInfo's polling; only Completed leads to the final device-info refresh
        /// after the loop.
        /// </summary>
        enum ScanStatus
        {
            Completed,
            Error,
            Timeout,
        }

        /// <summary>
        /// Asks the master for a deep scan, then runs the normal ScanDevice reset and polling, so
        /// the slots are cleared before new progress is read.
        /// </summary>
        public async Task DeepScanDevice()
        {
            await ModbusRtuMaster.DeepSacnDevice();
            await ScanDevice();
        }

        /// <summary>
        /// Clears the flag before sending the abort, so a running getInfo loop exits at its next
        /// check, without an alert and without the final refresh. The flag stays false until
        /// ScanDevice or a successful ContinueScanDevice sets it again.
        /// </summary>
        public async Task AbortScanDevice()
        {
            isopenGet = false;
            PPP4StatusResult result = await ModbusRtuMaster.AbortScan();
            var userDialogs = Mvx.IoCProvider.Resolve<IUserDialogs>();
            if (result == PPP4StatusResult.Ack)
            {

                await userDialogs.AlertAsync(Resources.Resources.G_AbortScanDeviceSuccess);
            }
            else
            {
                await userDialogs.AlertAsync(Resources.Resources.G_AbortScanDeviceFail);
            }
        }

        /// <summary>
        /// On Ack it turns polling back on and awaits getInfo, so the success alert appears only
        /// after polling ends, after any timeout or error alert from getInfo. On any other result
        /// polling stays off.
        /// </summary>
        public async Task ContinueScanDevice()
        {
            PPP4StatusResult result = await ModbusRtuMaster.ContinueScan();
            var userDialogs = Mvx.IoCProvider.Resolve<IUserDialogs>();
            if (result == PPP4StatusResult.Ack)
            {
                isopenGet = true;
                await getInfo();
                await userDialogs.AlertAsync(Resources.Resources.G_ContinueScanDeviceSuccess);
            }
            else
            {
                await userDialogs.AlertAsync(Resources.Resources.G_ContinueScanDeviceFail);
            }
        }

        /// <summary>
        /// ScanDevice and a successful ContinueScanDevice set this flag and AbortScanDevice clears
        /// it; getInfo checks it on every loop pass and before handling each progress reading below
        /// 100.
        /// </summary>
        bool isopenGet = true;
        /// <summary>
        /// Re-enables polling, clears the found-device text and shows every slot as offline before
        /// getInfo runs, so results from an earlier scan are not shown as current. It does not
        /// itself ask the master to start scanning.
        /// </summary>
        public async Task ScanDevice()
        {
            isopenGet = true;
            FoundDeviceInfoString = "";
            for (int i = 0; i < 4; i++)
            {
                PPP4Devices[i].IsOnline = false;
            }
            PPP4DevicesUpdate2UI();
            await getInfo();
        }

        /// <summary>
        /// Polls the master's scan progress until it reaches 100 or more, the stop flag is cleared,
        /// five reads in a row fail, or the loop counter runs out. While progress is below 100, it
        /// waits a second after each reading and refreshes the slots from the master's device list.
        /// </summary>
        public async Task getInfo()
        {
            ScanStatus scanStatus = ScanStatus.Timeout;
            // A negative progress reading counts as a failed read, and five in a row end polling
            // as an error; any good reading below 100 resets the count. Failed reads are not
            // followed by a delay, so the retries run back to back.
            int Retries = 5;
            int retries = Retries;

            // The pre-decrement in the loop condition allows at most 299 passes: the first check
            // sees 299, and the pass that would reach 0 exits instead. So a value of 0 after the
            // loop means the counter ran out, and the error path sets -1 explicitly so the two
            // cases can be told apart.
            int loop = 300;
            WorkStatus = Resources.Resources.BLE_scanning;
            //查询扫描进度
            while (--loop > 0 && isopenGet)
            {
                int progress = await ModbusRtuMaster.GetScanProgress();
                if (progress >= 0)
                {
                    if (progress < 100 && isopenGet)
                    {
                        retries = Retries;
                        ScanProgressValue = progress;
                        ScanProgressString = ScanProgressValue.ToString() + "%";
                        await Task.Delay(1000);
                        //更新扫描结果
                        if (await ModbusRtuMaster.GetDeviceInfo() == PPP4StatusResult.Ack)
                        {
                            // Copies the master's device list into the slots by position. With two
                            // devices found, slots 0 and 1 take their product id and address and
                            // go online, while slots 2 and 3 go offline. Devices beyond the fourth
                            // are not shown, though the found-device text reports the full count.
                            // A failed device-info read leaves the slots as they were.
                            for (int i = 0; i < 4; i++)
                            {
                                if (i < ModbusRtuMaster.PowerPackPro4Devices.Count)
                                {
                                    PPP4Devices[i].Pid= ModbusRtuMaster.PowerPackPro4Devices[i].ProductId;
                                    PPP4Devices[i].Addr = ModbusRtuMaster.PowerPackPro4Devices[i].ModbusAddr;
                                    PPP4Devices[i].IsOnline = true;
                                }
                                else
                                {
                                    PPP4Devices[i].IsOnline = false;
                                }
                            }

                            FoundDeviceInfoString = string.Format(Resources.Resources.PowerPackProSettingViewModel_DevicesFound, ModbusRtuMaster.PowerPackPro4Devices.Count);
               
                        }
                        //界面更新
                        PPP4DevicesUpdate2UI();
                    }
                    else
                    {
                        // Progress of 100 or more ends polling as completed; the refresh after the
                        // loop then picks up the final device list.
                        ScanProgressValue = progress;
                        ScanProgressString = ScanProgressValue.ToString() + "%";
                        scanStatus = ScanStatus.Completed;
                        //扫描完成
                        WorkStatus = Resources.Resources.G_Ready;
                        break;
                    }
                }
                else
                {
                    // Setting -1 marks the communication-error case for the checks after the loop.
                    if (--retries == 0)
                    {
                        loop = -1;
                        break;
                    }
                }

            }

            // Leaving the loop because the stop flag was cleared keeps the counter above 0 and the
            // status at Timeout, so neither alert below is shown and the final refresh is skipped.
            var userDialogs = Mvx.IoCProvider.Resolve<IUserDialogs>();
            //超时
            if (loop == 0)
            {
                scanStatus = ScanStatus.Timeout;
                WorkStatus = Resources.Resources.G_Error;
                await userDialogs.AlertAsync(Resources.Resources.G_GetDeviceListTimeout);
            }
            else if (loop == -1)
            {
                scanStatus = ScanStatus.Error;
                WorkStatus = Resources.Resources.G_Error;
                await userDialogs.AlertAsync(Resources.Resources.G_Comm_Error);
            }

            //最终结果
            if (scanStatus == ScanStatus.Completed)
            {
                //更新扫描结果
                if (await ModbusRtuMaster.GetDeviceInfo() == PPP4StatusResult.Ack)
                {
                    // Same slot update as inside the loop, run once more after completion so
                    // devices reported in the last scan step appear.
                    for (int i = 0; i < 4; i++)
                    {
                        if (i < ModbusRtuMaster.PowerPackPro4Devices.Count)
                        {
                            PPP4Devices[i].Pid = ModbusRtuMaster.PowerPackPro4Devices[i].ProductId;
                            PPP4Devices[i].Addr = ModbusRtuMaster.PowerPackPro4Devices[i].ModbusAddr;
                            PPP4Devices[i].IsOnline = true;
                        }
                        else
                        {
                            PPP4Devices[i].IsOnline = false;
                        }
                    }

                    FoundDeviceInfoString = string.Format(Resources.Resources.PowerPackProSettingViewModel_DevicesFound, ModbusRtuMaster.PowerPackPro4Devices.Count);

                }

                //界面更新
                PPP4DevicesUpdate2UI();
            }
        }


        #endregion



    }
}
