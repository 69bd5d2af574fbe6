/*
 * Backs a probe settings tab that reads a Modbus device's configuration into bindable properties
 * and writes changes back when its commands run. StartTab picks which registers to read from the
 * product id: software version, clock, extension probe, measurement range, brush, serial and
 * Bluetooth values. It then probes whether the device answers a 0x67 request, which sets
 * Is588Platform, and finally loads stored names from the database. The brush and address writers
 * pause device value reading, write registers in a fixed order and report progress, then resume
 * reading. Their callers treat a final progress of exactly 100 as success and any lower value as
 * failure, so SetModbusTask relies on StartTab having set Is588Platform first.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MvvmCross;
using Modbus.Utility;
using ReactiveUI;
using torsaTix.Core.Resources;
using torsaTix.Model;
using torsaTix.Modbus;

namespace torsaTix.Core.ViewModels.Probe
{
    /// <summary>
    /// The class keeps two masters. Master holds the constructor argument and carries the comm
    /// parameter read, the serial write and the 0x67 probe. The register reads and writes go
    /// through the base class's ModbusRtuMaster property. The Preserve attribute keeps all members
    /// through linking so that data binding can still reach them.
    /// </summary>
    [MvvmCross.Preserve(AllMembers = true)]
    public class ProbeSettingViewModel : ModbusDeviceTabViewModel
    {
        /// <summary>
        /// Set after the first full StartTab. It only decides whether StartTab yields before its
        /// reads; it does not skip them.
        /// </summary>
        private bool _dataLoaded;
        /// <summary>
        /// Supplies the product id and serial number that serve as the database key in StartTab and
        /// SetAsync.
        /// </summary>
        private DevicePageParameter _param;

        /// <summary>
        /// Reset message.
        /// </summary>
        public string ResetMessage
        {
            get => _resetMessage;
            protected set
            {
                // An ordinal comparison returns early for unchanged text, so setting the same
                // value raises no change notification. The other string properties in this class
                // use the same guard, and the bool properties use ==.
                if (String.Equals(_resetMessage, value, StringComparison.Ordinal))
                {
                    return;
                }

                _resetMessage = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Effect Message.
        /// </summary>
        public string EffectMessage
        {
            get => _effectMessage;
            protected set
            {
                if (String.Equals(_effectMessage, value, StringComparison.Ordinal))
                {
                    return;
                }

                _effectMessage = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Brush command setting successfully message.
        /// </summary>
        public string BrushMessage_Success
        {
            get => _brushMessage_Success;
            protected set
            {
                if (String.Equals(_brushMessage_Success, value, StringComparison.Ordinal))
                {
                    return;
                }

                _brushMessage_Success = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Brush command setting error message.
        /// </summary>
        public string BrushMessage_Error
        {
            get => _brushMessage_Error;
            protected set
            {
                if (String.Equals(_brushMessage_Error, value, StringComparison.Ordinal))
                {
                    return;
                }

                _brushMessage_Error = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Brush command setting failure message.
        /// </summary>
        public string BrushMessage_Fail
        {
            get => _brushMessage_Fail;
            protected set
            {
                if (String.Equals(_brushMessage_Fail, value, StringComparison.Ordinal))
                {
                    return;
                }

                _brushMessage_Fail = value;
                RaisePropertyChanged();
            }
        }


        /// <summary>
        /// reset message.
        /// </summary>
        private string _resetMessage = Resources.Resources.ProbeSettingViewModel_ResetMessage;

        /// <summary>
        ///  effect message.
        /// </summary>
        private string _effectMessage = Resources.Resources.ProbeSettingViewModel_EffeectMessage;

        /// <summary>
        /// Brush command setting successfully message.
        /// </summary>
        private string _brushMessage_Success =
            Resources.Resources.ProbeSettingViewModel_BrushMessage_Success;

        /// <summary>
        /// Brush command setting error message.
        /// </summary>
        private string _brushMessage_Error = Resources.Resources.ProbeSettingViewModel_BrushMessage_error;

        /// <summary>
        /// Brush command setting failure message.
        /// </summary>
        private string _brushMessage_Fail = Resources.Resources.ProbeSettingViewModel_BrushMessage_Failed;

        /// <summary>
        /// Is 588 platform
        /// </summary>
        public bool Is588Platform;

        /// <summary>
        /// The brush settings button is visible or invisible.
        /// </summary>
        private bool _enableBrushSettingVisible;

        /// <summary>
        /// Control whether the brush is enable or disable. true means brush enable, false means brush is disable.
        /// </summary>
        private bool _enableBrush=true;

         /// <summary>
        /// Modbus master
        /// </summary>
        protected ModbusRtuMaster Master;

        /// <summary>
        /// Serial parameter setting is visible.
        /// </summary>
        private bool _setParity_Baud_Visible;

        /// <summary>
        /// Parity, baud rate and data bits hold the device's values as text. They are filled only
        /// by a successful GetCommParameters read and stay null until then.
        /// </summary>
        private string _modbusCommParity;

        private string _modbusCommBaudrate;

        private string _modbusCommDataBits;

        /// <summary>
        /// Stop bits start as "1". GetCommParameters does not update them, so the value shown stays
        /// at this default.
        /// </summary>
        private string _modbusCommStopBits = "1";

        /// <summary>
        /// Parity choices shown to the user. GetCommParameters selects an entry only when the
        /// device's parity text equals one of these strings exactly.
        /// </summary>
        private ObservableCollection<string> _parityList = new ObservableCollection<string>()
        {
            Resources.Resources.ParityList_1,
            Resources.Resources.ParityList_2,
            Resources.Resources.ParityList_3
        };

        /// <summary>
        /// Baud choices, matched against the device's baud rate rendered as decimal text. A rate
        /// missing from this list leaves SelectedBaudString unchanged.
        /// </summary>
        private ObservableCollection<string> _BaudList = new ObservableCollection<string>()
        {
            Resources.Resources.Baud_1,
            Resources.Resources.Baud_6,
            Resources.Resources.Baud_7
        };

        /// <summary>
        /// With a null master, the address shown falls back to "14". Otherwise it is the master's
        /// current slave address, which SetModbusTask later changes by calling SetSlaveAddress.
        /// </summary>
        public ProbeSettingViewModel(ModbusRtuMaster master, DevicePageParameter param) : base(master, param)
        {
            Master = master;
            _param = param;
            Header = Resources.Resources.ProbeSettingViewModel_Header;
            ModbusAddress = master == null ? "14" : master.GetSlaveAddress().ToString();
            // ChangeModbusCommand prompts for a new address and then reuses SetModbusMobileTask.
            // SetModbusCommand writes whatever text ModbusAddress already holds.
            SetCommand = ReactiveCommand.CreateFromTask(SetAsync);
            SetBrushCommand = ReactiveCommand.CreateFromTask(SetBrushTask);
            SetBrushOnceCommand = ReactiveCommand.CreateFromTask(setBrushOnce);
            ChangeModbusCommand = ReactiveCommand.CreateFromTask(ChangeModbusTask);
            SetModbusCommand = ReactiveCommand.CreateFromTask(SetModbusMobileTask);
            SetSerialCommand = ReactiveCommand.CreateFromTask(setSerialTask);


            // Corrosion products get no device name field; every other product shows it.
            HasDeviceName = !ProductId.IsCorrosion();
            // Only when this flag is true does StartTab call GetCommParameters. The flag is set
            // for products matching IsPh_Orp and for id 53101.
            SetParity_Baud_Visible = ProductId.IsPh_Orp() || (int)ProductId == 53101;
            // Each product listed here has a matching write branch in SetModbusTask. The
            // Is500TO588Platform branch there is the exception: it is not tied to this flag.
            IsModbusAddressEnabled = ProductId.IsSt71X() || ProductId.IsST72x() || ProductId.IsCorrosion() ||
                                     ProductId.IsSt77x() || ProductId.IsSt588x() || ProductId.IsST500xx() ||
                                     ProductId.IsRt1xx() || ProductId.IsSt60x() || ProductId.IsSt60xT() ||
                                     ProductId.IsSt540() || ProductId.IsSt525X() || ProductId.IsST76x() || (int)ProductId == 50709 ||
                                     (int)ProductId == 53251 || (int) ProductId == 53250 || (int) ProductId == 100000010;
            // Bluetooth starts disabled and can only be enabled by the 50709 check below.
            IsBluetoothEnabled = false;
            // The brush controls use the same two product ids for which StartTab reads the brush
            // register block.
            EnableBrushSettingVisible = ((int)ProductId == 53251 || (int) ProductId == 53250);
            // For id 50709, Bluetooth is enabled only when the master's transport stream is a
            // ModbusStreamAdapter that is not an RN4020. Any other stream type leaves it false.
            if ((int) ProductId == 50709)
            {
                var stream = ModbusRtuMaster.Transport.StreamResource as ModbusStreamAdapter;
                if (stream != null) IsBluetoothEnabled = !stream.IsRn4020;
            }

            // Remains false unless StartTab finds an extension probe on an ST590 product.
            isExtensionProbeEnable = false;
        }

        #region Device Name

        private bool _hasDeviceName;

        public bool HasDeviceName
        {
            get => _hasDeviceName;
            set
            {
                if (_hasDeviceName == value)
                {
                    return;
                }

                _hasDeviceName = value;
                RaisePropertyChanged();
            }
        }

        #endregion

        #region Modbus Address

        /// <summary>
        /// Set Modbus address enabled.
        /// </summary>
        private bool _isModbusAddressEnabled;

        /// <summary>
        /// Set Modbus address enabled.
        /// </summary>
        public bool IsModbusAddressEnabled
        {
            get => _isModbusAddressEnabled;
            set
            {
                if (_isModbusAddressEnabled == value)
                {
                    return;
                }

                _isModbusAddressEnabled = value;
                RaisePropertyChanged();
            }
        }

        #endregion

        #region Bluetooth

        private bool _isBluetoothEnabled;

        public bool IsBluetoothEnabled
        {
            get => _isBluetoothEnabled;
            set
            {
                if (_isBluetoothEnabled == value)
                {
                    return;
                }

                _isBluetoothEnabled = value;
                RaisePropertyChanged();
            }
        }

        private string _bluetoothStatus;

        public string BluetoothStatus
        {
            get => _bluetoothStatus;
            set
            {
                if (String.Equals(_bluetoothStatus, value, StringComparison.Ordinal))
                {
                    return;
                }

                _bluetoothStatus = value;
                RaisePropertyChanged();
            }
        }

        #endregion

        #region Probe Extension


        private bool _isExtensionProbeEnable;

        /// <summary>
        /// Written only by StartTab for ST590 products. When it is false, the serial number and
        /// version below keep whatever they held before.
        /// </summary>
        public bool isExtensionProbeEnable
        {
            get => _isExtensionProbeEnable;
            set
            {
                if (_isExtensionProbeEnable == value)
                {
                    return;
                }

                _isExtensionProbeEnable = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Filled from the extension probe response only when that response reports a probe
        /// present.
        /// </summary>
        private string _ExtensionProbeSN;

        public string ExtensionProbeSn
        {
            get => _ExtensionProbeSN;
            set
            {
                if (String.Equals(_ExtensionProbeSN, value, StringComparison.Ordinal))
                {
                    return;
                }

                _ExtensionProbeSN = value;
                RaisePropertyChanged();
            }
        }

        private string _ExtensionProbeVer;

        public string ExtensionProbeVer
        {
            get => _ExtensionProbeVer;
            set
            {
                if (String.Equals(_ExtensionProbeVer, value, StringComparison.Ordinal))
                {
                    return;
                }

                _ExtensionProbeVer = value;
                RaisePropertyChanged();
            }
        }

        //HM1500 areo probe measurement range
        private string _ProbeMeasurementRange;

        /// <summary>
        /// Holds the raw value of register 1015 as decimal text, with no scaling applied.
        /// </summary>
        public string ProbeMeasurementRange
        {
            get => _ProbeMeasurementRange;
            set
            {
                if (String.Equals(_ProbeMeasurementRange, value, StringComparison.Ordinal))
                {
                    return;
                }

                _ProbeMeasurementRange = value;
                RaisePropertyChanged();
            }
        }

        #endregion

        #region Brush


        /// <summary>
        /// Brush starting angle.
        /// </summary>
        private string _brushStartingAngle;

        /// <summary>
        /// Float text. SetBrush writes it as a float starting at 48036, and StartTab reads it back
        /// from the block's fourth and fifth words (indices 4 and 5).
        /// </summary>
        public string BrushStartingAngle
        {
            get => _brushStartingAngle;
            set
            {
                if (String.Equals(_brushStartingAngle, value, StringComparison.Ordinal))
                {
                    return;
                }

                _brushStartingAngle = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Brush times.
        /// </summary>
        private string _brushTimes;

        /// <summary>
        /// SetBrush writes this count to 48033 only when it parses as a ushort of at least 1. Other
        /// text skips that write without failing the sequence.
        /// </summary>
        public string BrushTimes
        {
            get => _brushTimes;
            set
            {
                if (String.Equals(_brushTimes, value, StringComparison.Ordinal))
                {
                    return;
                }

                _brushTimes = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Brush period.
        /// </summary>
        private string _brushCycle;

        /// <summary>
        /// Expressed in seconds. The device stores tenths of a second, so StartTab divides by 10
        /// with integer division (605 becomes 60), and SetBrush multiplies by 10 again.
        /// </summary>
        public string BrushCycle
        {
            get => _brushCycle;
            set
            {
                if (String.Equals(_brushCycle, value, StringComparison.Ordinal))
                {
                    return;
                }

                _brushCycle = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Brush visual angle.
        /// </summary>
        private string _brushAngle;

        /// <summary>
        /// Float text. SetBrush writes it starting at 48038, and StartTab reads it from block
        /// indices 6 and 7.
        /// </summary>
        public string BrushAngle
        {
            get => _brushAngle;
            set
            {
                if (String.Equals(_brushAngle, value, StringComparison.Ordinal))
                {
                    return;
                }

                _brushAngle = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Brush rotation time.
        /// </summary>
        private string _brushInterval; // 刷子旋转一周的间隔周期（s）

        /// <summary>
        /// Brush rotation time.
        /// </summary>
        public string BrushInterval
        {
            get => _brushInterval;
            set
            {
                if (String.Equals(_brushInterval, value, StringComparison.Ordinal))
                {
                    return;
                }

                _brushInterval = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// True maps to 1 and false to 0 in register 48032, both when StartTab reads it and when
        /// SetBrush writes it. It starts as true until the first read.
        /// </summary>
        public bool EnableBrush
        {
            get => _enableBrush;
            set
            {
                if (_enableBrush == value)
                {
                    return;
                }

                _enableBrush = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// StartTab sets this to true for HM1500 products, and nothing in this class sets it back
        /// to false.
        /// </summary>
        public bool IsShowMeasurementRange
        {
            get => _isShowMeasurementRange;
            set
            {
                if (_isShowMeasurementRange == value)
                {
                    return;
                }

                _isShowMeasurementRange = value;
                RaisePropertyChanged();
            }
        }

        private bool _isShowMeasurementRange;

        public bool EnableBrushSettingVisible
        {
            get => _enableBrushSettingVisible;
            set
            {
                if (_enableBrushSettingVisible == value)
                {
                    return;
                }

                _enableBrushSettingVisible = value;
                RaisePropertyChanged();
            }
        }

        #endregion

        #region Serial Parameter

        /// <summary>
        /// Serial parameter setting is visible.
        /// </summary>
        public bool SetParity_Baud_Visible
        {
            get => _setParity_Baud_Visible;
            set
            {
                if (_setParity_Baud_Visible == value)
                {
                    return;
                }

                _setParity_Baud_Visible = value;
                RaisePropertyChanged();
            }
        }

        public string ModbusCommParity
        {
            get => _modbusCommParity;
            set
            {
                if (String.Equals(_modbusCommParity, value, StringComparison.Ordinal))
                {
                    return;
                }

                _modbusCommParity = value;
                RaisePropertyChanged();
            }
        }

        public string ModbusCommBaudrate
        {
            get => _modbusCommBaudrate;
            set
            {
                if (String.Equals(_modbusCommBaudrate, value, StringComparison.Ordinal))
                {
                    return;
                }

                _modbusCommBaudrate = value;
                RaisePropertyChanged();
            }
        }

        public string ModbusCommDataBits
        {
            get => _modbusCommDataBits;
            set
            {
                if (String.Equals(_modbusCommDataBits, value, StringComparison.Ordinal))
                {
                    return;
                }

                _modbusCommDataBits = value;
                RaisePropertyChanged();
            }
        }

        public string ModbusCommStopBits
        {
            get => _modbusCommStopBits;
            set
            {
                if (String.Equals(_modbusCommStopBits, value, StringComparison.Ordinal))
                {
                    return;
                }

                _modbusCommStopBits = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Serial setting parity list.
        /// </summary>
        public ObservableCollection<string> ParityList
        {
            // Equals compares the collection references, so assigning the same instance again
            // raises nothing.
            get => _parityList;
            set
            {
                if (Equals(ParityList, value))
                {
                    return;
                }

                _parityList = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Serial selected parity.
        /// </summary>
        private string _selectedParityString;

        /// <summary>
        /// Serial selected parity.
        /// </summary>
        public string SelectedParityString
        {
            // Passed as text to Set_Parity_Baud together with SelectedBaudString. It stays null
            // until GetCommParameters finds a match or the user picks a value.
            get => _selectedParityString;
            set
            {
                if (String.Equals(_selectedParityString, value, StringComparison.Ordinal))
                {
                    return;
                }

                _selectedParityString = value;
                RaisePropertyChanged();
            }
        }

        public ObservableCollection<string> BaudList
        {
            get => _BaudList;
            set
            {
                if (Equals(BaudList, value))
                {
                    return;
                }

                _BaudList = value;
                RaisePropertyChanged();
            }
        }

        private string _selectedBaudString;

        /// <summary>
        /// Serial selected baud.
        /// </summary>
        public string SelectedBaudString
        {
            get => _selectedBaudString;
            set
            {
                if (String.Equals(_selectedBaudString, value, StringComparison.Ordinal))
                {
                    return;
                }

                _selectedBaudString = value;
                RaisePropertyChanged();
            }
        }

        #endregion

        /// <summary>
        /// The device reads run inside one try, so the first read that throws skips all the later
        /// ones, including the Bluetooth status. The exception is only logged. The platform probe
        /// and the database read run after that try regardless.
        /// </summary>
        public override async Task StartTab()
        {
            var dialog = Mvx.Resolve<IUserDialogs>();
            using (dialog.Loading(Resources.Resources.SP400SettingViewModel_Dialog_StartTabLoadingText))
            {
                // On a repeat call the method yields once before reading. The reads below still
                // run every time, so the values are refreshed on each visit.
                if (_dataLoaded)
                {
                    await Task.Yield();
                }
                try
                {
                    if (ModbusRtuMaster != null)
                    {
                        // A null reply leaves SwVersion at its previous value.
                        var systemParm = await ModbusRtuMaster.RequestSystemAsync();
                        if (systemParm != null)
                        {
                            SwVersion = systemParm.SoftVersion;
                        }

                        // Only corrosion support get datetime
                        if (ModbusRtuMaster is CorrosionModbusRtuMaster correction)
                        {
                            var result = await correction.GetSystemDateTime();
                            DateTime = result.ToString();
                        }
                        
                        if (ProductId.IsST590())
                        {
                            // A null reply leaves the extension fields untouched. A reply without
                            // a probe clears only the enable flag.
                            var st590 = await ModbusRtuMaster.RequestExternsionProbeParmAsync();
                            if (st590 != null)
                            {
                                isExtensionProbeEnable = st590.ISHasExtensionProbe;
                                if (isExtensionProbeEnable)
                                {
                                    ExtensionProbeSn = st590.ExternsionProbeSN;
                                    ExtensionProbeVer = st590.ExternsionProbeSw;
                                }
                            }
                        }

                        // HM1500 area probe measurement range
                        if (ProductId.IsHM1500())
                        {
                            IsShowMeasurementRange = true;
                            ushort temp = await ModbusRtuMaster.ReadSingleRegister(1015);
                            ProbeMeasurementRange = temp.ToString();
                        }

                        // Brush
                        if ((int) ProductId == 53251 || (int) ProductId == 53250)
                        {
                            // Reads ten words starting at 48032. Words 0 to 7 are mapped: 0 is the
                            // enable flag, 1 is the count, 2 and 3 hold the cycle in tenths, and
                            // 4–5 and 6–7 hold two floats.
                            var ret = await ModbusRtuMaster.ReadMultipleRegisters(48032, 10);
                            EnableBrush = ret[0] == 1;
                            BrushTimes = ret[1].ToString();
                            // ModbusUtility.GetUInt32 takes the high word first, so ret[3] is high
                            // and ret[2] is low. SetBrush follows the same order when it writes
                            // the low word to 48034. For example, words 600 and 0 give 600, which
                            // shows as "60".
                            BrushCycle = (ModbusUtility.GetUInt32(ret[3], ret[2]) / 10).ToString();
                            // GetSingle also takes the high word first, so each float is rebuilt
                            // from the pair in the reverse of its register order.
                            BrushStartingAngle = ModbusUtility.GetSingle(ret[5], ret[4]).ToString();
                            BrushAngle = ModbusUtility.GetSingle(ret[7], ret[6]).ToString();
                        }

                        // Parity and Baud
                        if (SetParity_Baud_Visible)
                        {
                            await GetCommParameters();
                        }

                        // BLE staus
                        await GetBluetoothStatus();
                    }
                }
                catch (Exception e)
                {
                    LogUtil.Info(e);
                }

                try
                {
                    // A non-null reply marks the device as not on the 588 platform, and any
                    // exception marks it as on it. A null reply leaves Is588Platform as it was,
                    // which is false on first use.
                    var res = await Master.SendDataAsync(0x67, 0x00, 0x00, null);
                    if (res != null) Is588Platform = false;
                }
                catch (Exception)
                {
                    Is588Platform = true;
                }

                // Runs outside any try, so a database exception leaves _dataLoaded false and
                // reaches StartTab's caller.
                await ReadDbAsync(_param.ProductId, _param.SerialNum);
                _dataLoaded = true;
            }
        }

        /// <summary>
        /// Makes up to five attempts, waiting 200 ms before each, and stops at the first non-null
        /// reply. If every reply is null, about one second passes and nothing changes. An exception
        /// from the read is not caught here.
        /// </summary>
        public async Task GetCommParameters()
        {
            if (Master == null) return;
            for (var timeOut = 0; timeOut < 5; timeOut++)
            {
                await Task.Delay(200);
                var parameters = await Master.ReadCommParameters();
                if (parameters != null)
                {
                    ModbusCommDataBits = parameters.DataBits.ToString();
                    ModbusCommParity = parameters.SParity;
                    // The stored parity text is set even when no list entry matches; only
                    // SelectedParityString depends on a match.
                    for (var i = 0; i < ParityList.Count; i++)
                    {
                        if (ParityList[i] == ModbusCommParity)
                        {
                            SelectedParityString = ParityList[i];
                            break;
                        }
                    }

                    ModbusCommBaudrate = parameters.Baudrate.ToString();
                    for (var i = 0; i < BaudList.Count; i++)
                    {
                        if (BaudList[i] == ModbusCommBaudrate)
                        {
                            SelectedBaudString = BaudList[i];
                            break;
                        }
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// Leaving the tab stops nothing. Value reading is paused and resumed inside each write
        /// method instead.
        /// </summary>
        public override async void StopTab()
        {
        }

        /// <summary>
        /// Updates the displayed item before saving the device and product names under the product
        /// id and serial number from _param.
        /// </summary>
        public async Task SetAsync()
        {
            var dialog = Mvx.Resolve<IUserDialogs>();
            using (dialog.Loading(Resources.Resources.G_Saving))
            {
                UpdateItemDisplay(_param.ProductId, _param.SerialNum);
                await UpdateDbAsync(_param.ProductId, _param.SerialNum, DeviceName, ProductName);
            }
        }

        /// <summary>
        /// The command properties below are assigned once in the constructor. Each one runs a
        /// single async method of this class.
        /// </summary>
        public ReactiveCommand SetCommand
        {
            get => _setCommand;
            protected set
            {
                if (Equals(_setCommand, value))
                {
                    return;
                }

                _setCommand = value;
                RaisePropertyChanged();
            }
        }

        private ReactiveCommand _setCommand;

        public ReactiveCommand SetSerialCommand
        {
            get => _setSerialCommand;
            protected set
            {
                if (Equals(_setSerialCommand, value))
                {
                    return;
                }

                _setSerialCommand = value;
                RaisePropertyChanged();
            }
        }

        private ReactiveCommand _setSerialCommand;

        public ReactiveCommand SetBrushCommand
        {
            get => _setBrushCommand;
            protected set
            {
                if (Equals(_setBrushCommand, value))
                {
                    return;
                }

                _setBrushCommand = value;
                RaisePropertyChanged();
            }
        }

        private ReactiveCommand _setBrushCommand;

        public ReactiveCommand SetBrushOnceCommand
        {
            get => _setBrushOnceCommand;
            protected set
            {
                if (Equals(_setBrushOnceCommand, value))
                {
                    return;
                }

                _setBrushOnceCommand = value;
                RaisePropertyChanged();
            }
        }

        private ReactiveCommand _setBrushOnceCommand;

        #region Basic setting

        private string _swVersion;

        public string SwVersion
        {
            get => _swVersion;
            set
            {
                if (String.Equals(_swVersion, value, StringComparison.Ordinal))
                {
                    return;
                }

                _swVersion = value;
                RaisePropertyChanged();
            }
        }

        private string _modbusAddress;

        /// <summary>
        /// Kept as text for binding. SetModbusTask parses it as a byte and quietly does nothing if
        /// it does not parse.
        /// </summary>
        public string ModbusAddress
        {
            get => _modbusAddress;
            set
            {
                if (String.Equals(_modbusAddress, value, StringComparison.Ordinal))
                {
                    return;
                }

                _modbusAddress = value;
                RaisePropertyChanged();
            }
        }

        private ReactiveCommand _setModbusCommand;

        public ReactiveCommand SetModbusCommand
        {
            get => _setModbusCommand;
            set
            {
                if (Equals(_setModbusCommand, value))
                {
                    return;
                }

                _setModbusCommand = value;
                RaisePropertyChanged();
            }
        }

    #endregion

        private string _dateTime;

        public string DateTime
        {
            get => _dateTime;
            set
            {
                if (String.Equals(_dateTime, value, StringComparison.Ordinal))
                {
                    return;
                }

                _dateTime = value;
                RaisePropertyChanged();
            }
        }

        #region Commands

        private ReactiveCommand _changeModbusCommand;

        public ReactiveCommand ChangeModbusCommand
        {
            get => _changeModbusCommand;
            set
            {
                if (Equals(_changeModbusCommand, value))
                {
                    return;
                }

                _changeModbusCommand = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Prompts for a new slave address and, after OK, stores it and runs SetModbusMobileTask.
        /// Cancelling changes nothing.
        /// </summary>
        public async Task ChangeModbusTask()
        {
            var result = await Mvx.Resolve<IUserDialogs>().PromptAsync(new PromptConfig()
            {
                IsCancellable = true,
                InputType = InputType.Number,
                Title = Resources.Resources.ProbeSettingViewModel_Dialog_ChangeModbusTitle,
                Message = Resources.Resources.ProbeSettingViewModel_Dialog_ChangeModbusMessage,
                OnTextChanged = arg =>
                {
                    // The OK button is valid only for text that parses as a byte from 1 to 247.
                    // "0" and "248" parse but are rejected, while "256" and "-1" fail the parse
                    // itself.
                    if (arg.Value != null)
                    {
                        byte temp = 0;
                        var ret = Byte.TryParse(arg.Value, out temp);
                        arg.IsValid = ret && temp > 0 && temp <= 247;
                    }
                    else
                    {
                        arg.IsValid = false;
                    }
                }
            });
            if (result.Ok)
            {
                byte temp = 0;
                // Only the byte parse is repeated here; the 1 to 247 range relies on the prompt's
                // validator.
                if (Byte.TryParse(result.Text, out temp))
                {
                    ModbusAddress = temp.ToString();
                    await SetModbusMobileTask();
                }
            }
        }

        /// <summary>
        /// Checks the cycle first and shows the error alert for values under 60 s. Unparsable text
        /// counts as 0 and is rejected the same way. Otherwise it runs SetBrush inside a progress
        /// dialog and reports success only if progress reached exactly 100.
        /// </summary>
        public async Task SetBrushTask()
        {
            var userDialogs = Mvx.Resolve<IUserDialogs>();
            ushort var;
            ushort.TryParse(BrushCycle, out var);
            if (var < 60)
            {
                await userDialogs.AlertAsync(Resources.Resources.ProbeSettingViewModel_BrushMessage_error,
                    Resources.Resources.G_Error);
                return;
            }

            bool effect = false;
            using (var dlg = userDialogs.Progress(Resources.Resources.ProbeSettingViewModel_Dialog_SettingBrush))
            {
                await SetBrush(dlg);
                // SetBrush sets 100 only after its last write, so an exception or an early return
                // ends below 100 and shows the failure alert.
                if (dlg.PercentComplete <= 99)
                {
                    effect = false;
                }
                else if (dlg.PercentComplete == 100)
                {
                    effect = true;
                }
            }

            if (effect)
            {
                await userDialogs.AlertAsync(Resources.Resources.ProbeSettingViewModel_BrushMessage_Success,
                    Resources.Resources.ProbeSettingViewModel_BrushMessage);
            }
            else
            {
                await userDialogs.AlertAsync(Resources.Resources.ProbeSettingViewModel_BrushMessage_Failed,
                    Resources.Resources.ProbeSettingViewModel_BrushMessage);
            }
        }

        /// <summary>
        ///  Set brush command once.
        /// </summary>
        public async Task setBrushOnce()
        {
            // Writes 0x0020 to register 43005 once, with value reading paused around the write. A
            // failed write shows the failure alert instead of the success alert.
            ToggleDeviceValueReading(false);
            var userDialogs = Mvx.Resolve<IUserDialogs>();
            try
            {
                await ModbusRtuMaster.WritSingleRegister(43000 + 5, 0x0020);
                await userDialogs.AlertAsync(Resources.Resources.ProbeSettingViewModel_BrushMessage_Success,
                    Resources.Resources.ProbeSettingViewModel_BrushMessage);
            }
            catch (Exception)
            {
                await userDialogs.AlertAsync(Resources.Resources.ProbeSettingViewModel_BrushMessage_Failed,
                    Resources.Resources.ProbeSettingViewModel_BrushMessage);
                // On failure polling is resumed; the alert above is the command's result.
                ToggleDeviceValueReading(true);
                return;
            }

            ToggleDeviceValueReading(true);
        }

        /// <summary>
        ///  Set brush
        /// </summary>
        public async Task SetBrush(IProgressDialog vm)
        {
            // Writes the brush settings in a fixed order and raises the dialog's progress after
            // each stage: 10, 20, 40, 60, then 100. An exception in any write is caught here,
            // which leaves progress at the last stage reached. The finally block resumes value
            // reading on every path.
            ToggleDeviceValueReading(false);
            try
            {
                ushort cycle;
                var retCycle = ushort.TryParse(BrushCycle, out cycle);
                // A cycle under 60 seconds, or text that does not parse, leaves the method before
                // any write. Polling is then resumed and progress stays at 0, which the caller
                // reports as a failure.
                if (cycle < 60) return;
                // The enable flag is written whether it changed or not, and it is always the first
                // write.
                if (EnableBrush)
                {
                    await ModbusRtuMaster.WritSingleRegister(48032,
                        0x0001);
                    // A one-second pause follows each write in this method. A run therefore waits
                    // between three seconds (enable plus the two cycle words) and six seconds (all
                    // six writes).
                    await Task.Delay(1000);
                }
                else
                {
                    await ModbusRtuMaster.WritSingleRegister(48032,
                        0x0000);
                    await Task.Delay(1000);
                }


                vm.PercentComplete = 10;
                ushort temp;
                if (ushort.TryParse(BrushTimes, out temp) && temp >= 1)
                {
                    await ModbusRtuMaster.WritSingleRegister(48033, temp);
                    await Task.Delay(1000);
                }

                vm.PercentComplete = 20;
                if (retCycle && cycle >= 60)
                {
                    // Converts seconds into the device's tenths-of-a-second unit, so 60 s becomes
                    // 600. The value is written as a 32-bit pair, low word at 48034 and high word
                    // at 48035.
                    uint cycleTenths = cycle * 10u; // 0.1s
                    await ModbusRtuMaster.WritSingleRegister(48034, (ushort) (cycleTenths & 0xFFFF));
                    await Task.Delay(1000);
                    // The high word matters only for cycles of 6554 s or more. For example, 7000 s
                    // gives 70000 tenths, which is 0x11170: the low word is 0x1170 (4464) and the
                    // high word is 1.
                    await ModbusRtuMaster.WritSingleRegister(48035, (ushort) (cycleTenths >> 16));
                    await Task.Delay(1000);
                }

                vm.PercentComplete = 40;
                float angle;
                // An angle that does not parse as a float skips its write, yet progress still
                // advances.
                if (float.TryParse(BrushStartingAngle, out angle))
                {
                    await ModbusRtuMaster.WriteMultipleRegisters(48036, angle);
                    await Task.Delay(1000);
                }

                vm.PercentComplete = 60;
                float visualAngle;
                if (float.TryParse(BrushAngle, out visualAngle))
                {
                    await ModbusRtuMaster.WriteMultipleRegisters(48038, visualAngle);
                    await Task.Delay(1000);
                }

                vm.PercentComplete = 80;
                // The 80 step is set and then replaced at once. 100 is what callers test for.
                vm.PercentComplete = 100;
            }
            catch (Exception)
            {

            }
            finally
            {
                ToggleDeviceValueReading(true);
            }
        }

        /// <summary>
        /// Runs SetModbusTask inside a progress dialog. EffectMessage is shown when progress ends
        /// at exactly 100, and ResetMessage for any lower value.
        /// </summary>
        public async Task SetModbusMobileTask()
        {
            var userDialogs = Mvx.Resolve<IUserDialogs>();
            bool effect = false;
            using (var dlg = userDialogs.Progress(Resources.Resources.ProbeSettingViewModel_Dialog_ChangeModbusTitle))
            {
                try
                {
                    await SetModbusTask(dlg);
                }
                catch (Exception)
                {
                    // A thrown write skips SetModbusTask's own resume step, so value reading is
                    // resumed here. The exception is not rethrown.
                    ToggleDeviceValueReading(true);
                }
                // Several SetModbusTask branches stop at 99 even when their writes succeed, so
                // those products get ResetMessage rather than EffectMessage.
                if (dlg.PercentComplete <= 99)
                {
                    effect = false;
                }
                else if (dlg.PercentComplete == 100)
                {
                    effect = true;
                }
            }

            if (!effect)
            {
                await userDialogs.AlertAsync(ResetMessage,
                    Resources.Resources.ProbeSettingViewModel_Dialog_ChangeModbusTitle);
            }
            else
            {
                await userDialogs.AlertAsync(EffectMessage,
                    Resources.Resources.ProbeSettingViewModel_Dialog_ChangeModbusTitle);
            }
        }
        #endregion

        /// <summary>
        /// Asks for confirmation, then sends the selected parity and baud strings through Master. A
        /// failure shows an alert and is rethrown, so the command's execution ends with that
        /// exception.
        /// </summary>
        public async Task setSerialTask()
        {
            var userDialog = Mvx.Resolve<IUserDialogs>();
            var ok = await userDialog.ConfirmAsync(Resources.Resources.SetSerial_Message, "Serial Settings");
            if (ok)
            {
                using (userDialog.Progress("Serial Settings"))
                {
                    try
                    {
                        await Master.Set_Parity_Baud(SelectedParityString, SelectedBaudString);
                        await userDialog.AlertAsync(Resources.Resources.SetSerial_SuccessTip, "Serial Settings");
                    }
                    catch (Exception)
                    {
                        await userDialog.AlertAsync("Setting Failed.", "Serial Settings");
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// An address that does not parse as a byte returns before value reading is paused, with
        /// progress untouched. The caller then sees a value below 100.
        /// </summary>
        public async Task SetModbusTask(IProgressDialog vm)
        {
            byte address;
            if (!Byte.TryParse(ModbusAddress, out address))
            {
                return;
            }

            ToggleDeviceValueReading(false);
            vm.PercentComplete = 30;
            // This check and the group check below are separate ifs, and so is the ST76x check. A
            // product matching more than one of them runs each matching sequence in turn. The last
            // matching branch decides the final progress.
            if (ProductId.Is500TO588Platform() && Is588Platform)
            {
                vm.PercentComplete = 33;
                await ModbusRtuMaster.WritSingleRegister(1036, (ushort) address);
                vm.PercentComplete = 66;
                await ModbusRtuMaster.WritSingleRegister(1043, 2);
                vm.PercentComplete = 99;
            }

            // For this group the new address goes to 42000. The master then switches to the new
            // address, so any later request targets it.
            if (ProductId.IsSt71X() || ProductId.IsST72x() || ProductId.IsCorrosion() ||
                ProductId.IsSt77x() || ProductId.IsSt588x() ||
                ProductId.IsSt60x() || ProductId.IsSt60xT() || ProductId.IsSt540() || (int) ProductId == 53250 ||
                (int) ProductId == 53251 || ProductId.IsSt525X() || (int) ProductId == 100000010)
            {
                vm.PercentComplete = 50;
                await ModbusRtuMaster.WritSingleRegister(42000,
                    (ushort) address);
                // ST77x products also get a 5 written to 43005, still at the old address because
                // SetSlaveAddress has not yet run.
                if (ProductId.IsSt77x())
                {
                    await ModbusRtuMaster.WritSingleRegister(43005,
                        5);
                }

                ModbusRtuMaster.SetSlaveAddress(address);
                // ST71X products are read back at the new address to confirm the change. A
                // successful read gives 100, and a thrown read is caught and gives 99. The other
                // products in the group get 100 without a read-back.
                if (ProductId.IsSt71X())
                {
                    try
                    {
                        vm.PercentComplete = 75;
                        var ret = await ModbusRtuMaster.ReadSingleRegister(42000);
                        vm.PercentComplete = 100;
                    }
                    catch (Exception)
                    {
                        vm.PercentComplete = 99;
                    }
                }
                else
                {
                    vm.PercentComplete = 100;
                }
            }

            // The second write, 5 to 43035, goes to the old address before the master switches.
            // The branch ends at 99.
            if (ProductId.IsST76x())
            {
                vm.PercentComplete = 50;
                await ModbusRtuMaster.WritSingleRegister(42000,
                    (ushort) address);
                vm.PercentComplete = 75;
                await ModbusRtuMaster.WritSingleRegister(43035,
                    5);

                ModbusRtuMaster.SetSlaveAddress(address);
                vm.PercentComplete = 99;
            }


            // Like the ST76x branch, but it writes 7 to 43000 before switching the master's
            // address. The branch ends at 99.
            if (ProductId.IsRt1xx())
            {
                vm.PercentComplete = 50;
                await ModbusRtuMaster.WritSingleRegister(42000,
                    (ushort) address);
                vm.PercentComplete = 75;
                await ModbusRtuMaster.WritSingleRegister(43000,
                    7);

                ModbusRtuMaster.SetSlaveAddress(address);
                vm.PercentComplete = 99;
            }
            else if ((int) ProductId == 50709)
            {
                // Only the address is written, and the master keeps its old slave address
                // afterwards.
                vm.PercentComplete = 50;
                await ModbusRtuMaster.WritSingleRegister(42000,
                    (ushort) address);
                vm.PercentComplete = 99;
            }
            else if (ProductId.IsST500xx() && Is588Platform == false)
            {
                // Runs only when the 0x67 probe did not mark the 588 platform. It writes the
                // address to 1036 and 2 to 1043 without switching the master's address.
                vm.PercentComplete = 33;
                await ModbusRtuMaster.WritSingleRegister(1036, (ushort) address);
                vm.PercentComplete = 66;
                await ModbusRtuMaster.WritSingleRegister(1043, 2);
                vm.PercentComplete = 99;
            }

            // Polling is resumed here only when every write succeeds. A thrown write passes to
            // the caller, which resumes it.
            ToggleDeviceValueReading(true);
        }

        /// <summary>
        /// modify the data time of device
        /// </summary>
        public async Task SyncDateTime(IProgressDialog progress)
        {
            // Only a CorrosionModbusRtuMaster can set the clock, and only that path reaches 100.
            // Other masters log a message and stay at 50.
            progress.PercentComplete = 50;
            if (ModbusRtuMaster is CorrosionModbusRtuMaster modbus)
            {
                await modbus.SetSystemDateTime();
                progress.PercentComplete = 100;
            }
            else
            {
                LogUtil.Info(Resources.Resources.ProbeSettingViewModel_Debug_SyncDateTime);
            }
        }

        /// <summary>
        /// open or close bluetooth
        /// </summary>
        public async Task ToogleBluetooth(IProgressDialog progress)
        {
            // Reads the current state, writes its inverse to 41041 and reports 100 if Bluetooth
            // ends up on, or 99 if it ends up off. A failed first read is not caught. A failed
            // write is caught, so the method goes on to the next step.
            progress.PercentComplete = 33;
            var status = await GetBluetoothStatus();
            status = !status;
            progress.PercentComplete = 66;
            try
            {
                await ModbusRtuMaster.WritSingleRegister(41041, (ushort) (status ? 1 : 0));
            }
            catch (Exception)
            {
                // SP40x mobile may throw exception
            }

            // Only a ModbusStreamAdapter that is not an RN4020 gets a confirming re-read.
            // Switching on first waits two seconds. For other streams the reported state is the
            // value that was written, not a value read back.
            var stream = ModbusRtuMaster.Transport.StreamResource as ModbusStreamAdapter;
            if (stream != null && stream.IsRn4020 == false)
            {
                if (status) await Task.Delay(2000);
                status = await GetBluetoothStatus();
            }

            progress.PercentComplete = status ? 100 : 99;
        }

        /// <summary>
        /// Get bluetooth status
        /// </summary>
        public async Task<bool> GetBluetoothStatus()
        {
            // Register 41042 equal to 1 means on; any other value shows "OFF" and returns false. A
            // failed read throws to the caller without changing BluetoothStatus.
            var ret = await ModbusRtuMaster.ReadSingleRegister(41042);
            BluetoothStatus = ret == 1 ? "ON" : "OFF";
            return ret == 1;
        }
    }
}
