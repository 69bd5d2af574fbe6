/*
 * Provides a factory-settings tab that talks to one Modbus RTU device through a BTAX00 master. It
 * reads the device's system parameters and writes its serial and hardware-version strings, then
 * scans the devices the master reports as online. The constructor wires the commands, and OnLoaded
 * runs one read sequence in order: parameters, device count, then each device. GetOnlineDevice
 * fills the shared Online array and DeviceSelectionChanged reads it, while DeviceIndex decides
 * which cached entry feeds PN, SN, MAC, DeviceType and at most one of three visible detail panels.
 * Every operation reports its outcome by appending a line to Message.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Win32;
using MvvmCross.Plugin.Messenger;
using ReactiveUI;
using torsaTix.Core;
using torsaTix.Model;
using torsaTix.Modbus;
using torsaTix.PC.Views.Factory;


namespace torsaTix.PC.ViewModels
{
    /// <summary>
    /// Passes the tab title "Factory" to ModbusDeviceTabViewModel and takes the Modbus master from
    /// that base class; the rest of the class is bindable state plus the calls that fill it.
    /// </summary>
    public class BTAX00FactoryViewModel : ModbusDeviceTabViewModel
    {
        /// <summary>
        /// These eight values are compared with dev.Head.PN to choose a panel and a label. 51006
        /// selects the CR200 panel. The four LS202 values select the LS202 panel, where 54011 is
        /// labelled "LS200". The three PRS values select the LSP100 panel, labelled LSP100, LSP200
        /// or LSP300.
        /// </summary>
        private const uint PN_LWCR200 = 51006;
        private const uint PN_LWLS202A = 54002;
        private const uint PN_LWLS202A2 = 54001;
        private const uint PN_LWLS202C1 = 54011;
        private const uint PN_LWLS202D = 54007;
        private const uint PN_LWPRS1Bx = 54005;
        private const uint PN_LWPRS2Bx = 54009;
        private const uint PN_LWPRS3Bx = 54010;

        /// <summary>
        /// Holds the result of an `as` cast, so it is null when the base master is another type.
        /// GetSystemParameters checks for null before using it; the other methods call it directly.
        /// </summary>
        private BTAX00ModbusRtuMaster _sfcMaster;
        /// <summary>
        /// Lets the read sequence in OnLoaded run only once per instance, even if the view raises
        /// its load event again.
        /// </summary>
        private bool _loaded = false;

        /// <summary>
        /// Backs Message, which grows by one line per reported operation and is never cleared here.
        /// </summary>
        private string _message;

        /// <summary>
        /// These fields are filled only by a successful GetSystemParameters and keep their default
        /// of 0 until then.
        /// </summary>
        public ushort SysRunStatus;
        public ushort SysCommStatus;
        public ushort SysCalibStatus;
        public ushort SysConfigStatus;
        public ushort SysIsBrarelia;

        /// <summary>
        /// Each command comes from ReactiveCommand.CreateFromTask, so it runs the async method and
        /// cannot execute again while its Task is still pending.
        /// </summary>
        public BTAX00FactoryViewModel(ModbusRtuDevice modbusDevice, ProductId id) : base("Factory", modbusDevice, id)
        {
            _sfcMaster        = ModbusRtuMaster as BTAX00ModbusRtuMaster;
            SysSetSerialCommand     = ReactiveCommand.CreateFromTask(SetSystemSerial);
            SysSetHardVersionCommand    = ReactiveCommand.CreateFromTask(SetSystemHardversion);
            SysReadCommand          = ReactiveCommand.CreateFromTask(GetSystemParameters);
            // Runs ReadDeivce, which refreshes the count first and scans the devices only if the
            // count read succeeds.
            ReadOnlineDeiveCommand  = ReactiveCommand.CreateFromTask(ReadDeivce);
        }

        /// <summary>
        /// Declared async void so a view event handler can call it without awaiting. The three
        /// reads must stay in this order, because GetOnlineDevice loops up to the DeviceNum that
        /// GetOnlineDeviceNum sets.
        /// </summary>
        public async void OnLoaded()
        {
            if (!_loaded)
            {
                // The flag is set before the first await, so a second call that arrives while the
                // first sequence is still awaiting does not start another sequence.
                _loaded = true;

                // Starts with the first cached slot selected and all three detail panels hidden,
                // until a device with a known PN has been read.
                DeviceIndex = 0;
                CR200Visibility = Visibility.Hidden;
                LS202Visibility = Visibility.Hidden;
                LSP100Visibility = Visibility.Hidden;
                
                // The results are not checked. A failure only appends a message and the next step
                // still runs.
                await GetSystemParameters();

                await GetOnlineDeviceNum();

                // If the count read failed on first load, DeviceNum is still 0, so this loop runs
                // zero times and returns true with nothing cached.
                await GetOnlineDevice();
            }
             
        }

        /// <summary>
        /// Sends whatever text SysSerial holds now and reports only success or failure. The
        /// displayed value is not read back from the device until SysReadCommand runs.
        /// </summary>
        public async Task SetSystemSerial()
        {
            if (await _sfcMaster.SysSetSerial(SysSerial) == true)
            {
                Message = Message + Environment.NewLine + "Set serial success!";
            }
            else
            {
                Message = Message + Environment.NewLine + "Set serial failed!";
            }
        }

        /// <summary>
        /// Works the same way as SetSystemSerial, but sends SysHardVersion through
        /// SysSetHardversion.
        /// </summary>
        public async Task SetSystemHardversion()
        {
            if (await _sfcMaster.SysSetHardversion(SysHardVersion) == true)
            {
                Message = Message + Environment.NewLine + "Set hardversion success!";
            }
            else
            {
                Message = Message + Environment.NewLine + "Set hardversion failed!";
            }
        }

        /// <summary>
        /// Returns without any message when there is no BTAX00 master. A null result from the
        /// master counts as a failed read and leaves every Sys value as it was.
        /// </summary>
        public async Task GetSystemParameters()
        {
            if (_sfcMaster == null)
                return;
            
            SysParameter sysParameter = await _sfcMaster.GetSystemParametersAsync();

            if (sysParameter == null)
            {
                Message = Message + Environment.NewLine + "Read system parameter failed!";
            }
            else
            {
                Message = Message + Environment.NewLine + "Read system parameter success!";

                // These status words and SysIsBrarelia are plain fields with no change
                // notification. Bindings to them will not update after this assignment.
                SysRunStatus        = sysParameter.RunStatus;
                SysCommStatus       = sysParameter.CommStatus;
                SysCalibStatus      = sysParameter.CalibStatus;
                SysConfigStatus     = sysParameter.ConfigStatus;
                // Unlike the status fields above, SysProductNumber is a notifying property, so
                // bound views pick up the new value.
                SysProductNumber    = sysParameter.ProductNumber;

                // The device name arrives as a fixed-length char array. Everything from the first
                // '\0' onward is dropped, so {'A','B','\0','\0'} becomes "AB". If there is no
                // '\0', the whole array is kept. Serial, hardware version and software version
                // below are trimmed the same way.
                SysDeviceName = new string(sysParameter.DeviceName);
                int index = SysDeviceName.IndexOf('\0');

                if (index != -1)
                {
                    SysDeviceName = SysDeviceName.Substring(0, index);
                }

                SysSerial = new string(sysParameter.Serial);
                index = SysSerial.IndexOf('\0');

                if (index != -1)
                {
                    SysSerial = SysSerial.Substring(0, index);
                }

                SysHardVersion = new string(sysParameter.HardVersion);
                index = SysHardVersion.IndexOf('\0');

                if (index != -1)
                {
                    SysHardVersion = SysHardVersion.Substring(0, index);
                }

                SysSoftVersion = new string(sysParameter.SoftVersion);
                index = SysSoftVersion.IndexOf('\0');

                if (index != -1)
                {
                    SysSoftVersion = SysSoftVersion.Substring(0, index);
                }

                SysIsBrarelia = sysParameter.IsBrarelia;

                // Copies element by element into the existing SysRsv array, so anything holding
                // that array sees the new values. The loop bound is the source length, while
                // SysRsv has 7 slots.
                for (int i=0;i<sysParameter.Rsv.Length;i++)
                {
                    SysRsv[i] = sysParameter.Rsv[i];
                }
            }
        }

        /// <summary>
        /// The master returns a ushort array, or null on failure. Only element 0 is used, as the
        /// number of online devices. On failure DeviceNum keeps its previous value and the method
        /// returns false.
        /// </summary>
        public async Task<bool> GetOnlineDeviceNum()
        {
            ushort[] num = await _sfcMaster.GetOnlineDeviceNum();

            if (num != null)
            {
                DeviceNum = num[0];

                // Fills a newly created BTAX00ParaControl's DeviceIndex list with 1-based labels,
                // so a count of 3 gives "1", "2", "3". Device addresses in GetOnlineDevice start
                // at 0.
                BTAX00ParaControl paraControl = new BTAX00ParaControl();
                paraControl.DeviceIndex.Items.Clear();

                for(int i=1; i<= DeviceNum; i++)
                {
                    string item = i.ToString();

                    paraControl.DeviceIndex.Items.Add(item);
                }

                Message = Message + Environment.NewLine + "Get online device number success!";
                Message = Message + Environment.NewLine + num[0].ToString() + "device online.";

                return true;
            }
            else
            {
                Message = Message + Environment.NewLine + "Get online device number failed!";
                return false;
            }
        }

        /// <summary>
        /// Scans devices only after a successful count read. It returns false from whichever step
        /// failed, and true only when both succeed.
        /// </summary>
        public async Task<bool> ReadDeivce()
        {
            bool ret = true;
            ret = await GetOnlineDeviceNum();

            if (ret == true)
            {
                ret = await GetOnlineDevice();
            }

            return ret;
        }
        /// <summary>
        /// First clears every cached slot and the displayed fields, so nothing from an earlier scan
        /// survives. It then queries addresses 0 to DeviceNum-1 one at a time, awaiting each reply.
        /// Every reply is cached, but only the address equal to DeviceIndex refreshes the displayed
        /// fields.
        /// </summary>
        public async Task<bool> GetOnlineDevice()
        {
            //clear online device
            for(int i=0;i<Online.Length;i++)
            {
                Online[i] = null;
            }
            //clear view model
            PN = 0;
            SN = 0;
            MAC = "";
            DeviceType = "";
            CR200Visibility = Visibility.Hidden;
            LS202Visibility = Visibility.Hidden;
            LSP100Visibility = Visibility.Hidden;

            // The address doubles as the index into Online, which has 15 slots, so the scanned
            // range is 0 to 14.
            for (ushort address=0; address<DeviceNum; address++)
            {
                BTAX00_DEVICE dev;
                Online[address] = await _sfcMaster.GetOneDevice(address);

     
                //refresh data
                if(Online[address]!=null)
                {
                    // Only the selected address updates PN, SN, MAC, DeviceType and the panels.
                    // Other replies are just cached for DeviceSelectionChanged to show later.
                    if (address == DeviceIndex)
                    {
                        CR200Visibility = Visibility.Hidden;
                        LS202Visibility = Visibility.Hidden;
                        LSP100Visibility = Visibility.Hidden;

                        dev = Online[address];


                        PN = 0;
                        SN = 0;
                        MAC = "";
                        DeviceType = "";
                        //common
                        PN = dev.Head.PN;
                        SN = dev.Head.SN;
                        // The MAC is turned into a string by ModbusUtility.ConvertCharToString
                        // from the device head's char array; no further formatting is done here.
                        MAC = global::Modbus.Utility.ModbusUtility.ConvertCharToString(dev.Head.Mac);

                        //dynamic
                        if (dev.Head.PN == PN_LWCR200)
                        {
                            DeviceType = "CR200";
                            CR200Visibility = Visibility.Visible;

                            CR200General = dev.CR200.General;
                            CR200Localized100 = dev.CR200.Localized100;
                            CR200Temperature100 = dev.CR200.Temperature100;
                            CR200Current100 = dev.CR200.Current100;
                            CR200Battery = dev.CR200.Battery;
                            CR200ErrorCode = dev.CR200.ErrorCode;

                        }
                        else if (dev.Head.PN == PN_LWLS202A ||
                                 dev.Head.PN == PN_LWLS202A2 ||
                                 dev.Head.PN == PN_LWLS202C1 ||
                                 dev.Head.PN == PN_LWLS202D)
                        {
                            // 54011 gets its own label but shares the LS202 panel and its fields
                            // with the other three LS202 values.
                            if (dev.Head.PN == PN_LWLS202C1)
                            {
                                DeviceType = "LS200";
                            }
                            else
                                DeviceType = "LS202";
                            
                            LS202Visibility = Visibility.Visible;

                            LS202Distance = dev.LS202.MeasureResult;
                            LS202SectionArea = dev.LS202.SectionalArea;
                            LS202BucketMaxH = dev.LS202.BucketMaxHeight;
                            LS202BucketMinH = dev.LS202.BucketMinHeight;
                            LS202Battery = dev.LS202.BatteryVoltage;
                            LS202UnitFlag = dev.LS202.UnitFlag;
                            LS202ErrorCode = dev.LS202.ErrorCode;
                        }
                        else if (dev.Head.PN == PN_LWPRS1Bx
                              || dev.Head.PN == PN_LWPRS2Bx
                              ||dev.Head.PN == PN_LWPRS3Bx)
                        {
                            // All three PRS values fill the same LSP100 fields. Only the
                            // DeviceType label tells them apart.
                            if(dev.Head.PN == PN_LWPRS1Bx)
                            {
                                DeviceType = "LSP100";
                            }
                            else if(dev.Head.PN == PN_LWPRS2Bx)
                            {
                                DeviceType = "LSP200";
                            }
                            else if(dev.Head.PN == PN_LWPRS3Bx)
                            {
                                DeviceType = "LSP300";
                            }
                            LSP100Visibility = Visibility.Visible;

                            LSP100Height = dev.LSP100.Height;
                            LSP100Temperature = dev.LSP100.Temperature;
                            LSP100Volume = dev.LSP100.Volume;
                            LSP100Usage = dev.LSP100.Usage;
                            LSP100UnitFlag = dev.LSP100.UnitFlag;
                            LSP100ErrorCode = dev.LSP100.ErrorCode;
                            LSP100Current = dev.LSP100.Current;

                        }
                    }

                    // The scan stops at the first address that returns null. With DeviceNum 3 and
                    // address 1 failing, the log reads "0 success" then "1 failed", the method
                    // returns false, and Online[2] stays null from the clearing step.
                    Message = Message + Environment.NewLine + "Get online device " + address.ToString() + " success!";
                }
                else
                {
                    Message = Message + Environment.NewLine + "Get online device " + address.ToString() + " failed!";
                    return false;
                }

            }

            return true;
        }

        /// <summary>
        /// Rebuilds the displayed fields from the Online cache without any bus traffic. It uses the
        /// same PN-to-panel mapping as GetOnlineDevice, so the two must change together. It returns
        /// false when the selected slot is null, which means not yet read or a failed read, and
        /// leaves all fields cleared.
        /// </summary>
        public bool DeviceSelectionChanged()
        {
            BTAX00_DEVICE dev = new BTAX00_DEVICE();
            dev = Online[DeviceIndex];
            // Hides all panels and blanks the common fields first, so an empty slot or an unknown
            // PN never leaves the previous device's data on screen.
            CR200Visibility = Visibility.Hidden;
            LS202Visibility = Visibility.Hidden;
            LSP100Visibility = Visibility.Hidden;

                    PN = 0;
                    SN = 0;
                    MAC = "";
                    DeviceType = "";
            // Returns true for any cached device, even one whose PN matches no panel.
            if (dev != null)
            {
                //common
                PN = dev.Head.PN;
                SN = dev.Head.SN;
                MAC = global::Modbus.Utility.ModbusUtility.ConvertCharToString(dev.Head.Mac);

                //dynamic
                if (dev.Head.PN == PN_LWCR200)
                {
                    DeviceType = "CR200";
                    CR200Visibility = Visibility.Visible;

                    CR200General = dev.CR200.General;
                    CR200Localized100 = dev.CR200.Localized100;
                    CR200Temperature100 = dev.CR200.Temperature100;
                    CR200Current100 = dev.CR200.Current100;
                    CR200Battery = dev.CR200.Battery;
                    CR200ErrorCode = dev.CR200.ErrorCode;

                }
                else if (dev.Head.PN == PN_LWLS202A ||
                         dev.Head.PN == PN_LWLS202A2 ||
                         dev.Head.PN == PN_LWLS202C1 ||
                         dev.Head.PN == PN_LWLS202D)
                {
                    if (dev.Head.PN == PN_LWLS202C1)
                        DeviceType = "LS200";
                    else
                        DeviceType = "LS202";

                    LS202Visibility = Visibility.Visible;

                    LS202Distance = dev.LS202.MeasureResult;
                    LS202SectionArea = dev.LS202.SectionalArea;
                    LS202BucketMaxH = dev.LS202.BucketMaxHeight;
                    LS202BucketMinH = dev.LS202.BucketMinHeight;
                    LS202Battery = dev.LS202.BatteryVoltage;
                    LS202UnitFlag = dev.LS202.UnitFlag;
                    LS202ErrorCode = dev.LS202.ErrorCode;
                        }
                else if (dev.Head.PN == PN_LWPRS1Bx
                      || dev.Head.PN == PN_LWPRS2Bx
                      || dev.Head.PN == PN_LWPRS3Bx)
                {
                    if (dev.Head.PN == PN_LWPRS1Bx)
                    {
                        DeviceType = "LSP100";
                    }
                    else if (dev.Head.PN == PN_LWPRS2Bx)
                    {
                        DeviceType = "LSP200";
                    }
                    else if (dev.Head.PN == PN_LWPRS3Bx)
                    {
                        DeviceType = "LSP300";
                    }
                    LSP100Visibility = Visibility.Visible;

                    LSP100Height = dev.LSP100.Height;
                    LSP100Temperature = dev.LSP100.Temperature;
                    LSP100Volume = dev.LSP100.Volume;
                    LSP100Usage = dev.LSP100.Usage;
                    LSP100UnitFlag = dev.LSP100.UnitFlag;
                    LSP100ErrorCode = dev.LSP100.ErrorCode;
                    LSP100Current = dev.LSP100.Current;
                }

                return true;
            }


            return false;
        }

        #region Properties
        /// <summary>
        /// Every status report reassigns the whole string with a new line added. Because null
        /// concatenates as empty, the first report starts with a line break. The equality check
        /// only suppresses a change notification when the string is identical.
        /// </summary>
        public string Message
        {
            get => _message;
            set
            {
                if (string.Equals(_message, value))
                    return;

                _message = value;
                RaisePropertyChanged(nameof(Message));
            }
        }

        /// <summary>
        /// This field backs SysSetSerialCommand.
        /// </summary>
        private ReactiveCommand _sysSetSerialCommand;

        /// <summary>
        /// The command properties are assigned once in the constructor. Their setters only raise
        /// change notification if a different instance is assigned later.
        /// </summary>
        public ReactiveCommand SysSetSerialCommand
        {
            get => _sysSetSerialCommand;
            set
            {
                if (Equals(_sysSetSerialCommand, value))
                    return;
                _sysSetSerialCommand = value;

                RaisePropertyChanged(nameof(SysSetSerialCommand));
            }
        }

        private ReactiveCommand _sysSetHardVersionCommand;

        public ReactiveCommand SysSetHardVersionCommand
        {
            get => _sysSetHardVersionCommand;
            set
            {
                if (Equals(_sysSetHardVersionCommand, value))
                    return;
                _sysSetHardVersionCommand = value;

                RaisePropertyChanged(nameof(SysSetHardVersionCommand));
            }
        }

        private ReactiveCommand _readCommand;

        public ReactiveCommand SysReadCommand
        {
            get => _readCommand;
            set
            {
                if (Equals(_readCommand, value))
                    return;
                _readCommand = value;

                RaisePropertyChanged(nameof(SysReadCommand));
            }
        }

        private uint _SysProductNumber;
        /// <summary>
        /// This is the only value from the system parameter block that is both numeric and
        /// notifying.
        /// </summary>
        public uint SysProductNumber
        {
            get => _SysProductNumber;
            set
            {
                if (_SysProductNumber == value) return;
                _SysProductNumber = value;;
                RaisePropertyChanged(nameof(SysProductNumber));
            }
        }

        private string _SysDeviceName;
        public string SysDeviceName
        {
            get => _SysDeviceName;
            set
            {
                if (string.Equals(_SysDeviceName, value))
                    return;

                _SysDeviceName = value;
                RaisePropertyChanged(nameof(SysDeviceName));
            }
        }

        private string _sys_serial;
        /// <summary>
        /// This value is both shown from the last read and sent by SetSystemSerial, so edits made
        /// in the view are what gets written.
        /// </summary>
        public string SysSerial
        {
            get => _sys_serial;
            set
            {
                if (string.Equals(_sys_serial, value))
                    return;

                _sys_serial = value;
                RaisePropertyChanged(nameof(SysSerial));
            }
        }

        private string _SysHardVersion;
        /// <summary>
        /// Written to the device by SetSystemHardversion and refreshed from the device by
        /// GetSystemParameters.
        /// </summary>
        public string SysHardVersion
        {
            get => _SysHardVersion;
            set
            {
                if (string.Equals(_SysHardVersion, value))
                    return;

                _SysHardVersion = value;
                RaisePropertyChanged(nameof(SysHardVersion));
            }
        }

        private string _SysSoftVersion;
        /// <summary>
        /// Only read from the device, since no command here writes it.
        /// </summary>
        public string SysSoftVersion
        {
            get => _SysSoftVersion;
            set
            {
                if (string.Equals(_SysSoftVersion, value))
                    return;

                _SysSoftVersion = value;
                RaisePropertyChanged(nameof(SysSoftVersion));
            }
        }

        private ReactiveCommand _ReadOnlineDeiveCommand;

        public ReactiveCommand ReadOnlineDeiveCommand
        {
            get => _ReadOnlineDeiveCommand;
            set
            {
                if (Equals(_ReadOnlineDeiveCommand, value))
                    return;
                _ReadOnlineDeiveCommand = value;
                RaisePropertyChanged(nameof(ReadOnlineDeiveCommand));
            }
        }

        /// <summary>
        /// Receives the Rsv words from each successful parameter read. Its seven zeros are what the
        /// view sees before any read succeeds.
        /// </summary>
        public ushort[] SysRsv = new ushort[7] { 0, 0, 0, 0, 0, 0, 0 };

        /// <summary>
        /// The cache of the last scan, indexed by device address. A slot is null when it has not
        /// been read since the last clear or its read failed. GetOnlineDevice writes it and
        /// DeviceSelectionChanged reads it.
        /// </summary>
        public BTAX00_DEVICE[] Online = new BTAX00_DEVICE[15];

        private ushort _DeviceNum;
        /// <summary>
        /// Set only from element 0 of a successful count read. GetOnlineDevice uses it as the
        /// exclusive upper bound of the address loop.
        /// </summary>
        public ushort DeviceNum
        {
            get => _DeviceNum;
            set
            {
                if (_DeviceNum == value)
                {
                    return;
                }
                _DeviceNum = value;
                RaisePropertyChanged(nameof(DeviceNum));
            }
        }

        private int _DeviceIndex;
        /// <summary>
        /// A 0-based index into Online. Setting it only raises change notification; the displayed
        /// device changes only when DeviceSelectionChanged or a new scan runs.
        /// </summary>
        public int DeviceIndex
        {
            get => _DeviceIndex;
            set
            {
                if (_DeviceIndex == value)
                {
                    return;
                }
                _DeviceIndex = value;
                RaisePropertyChanged(nameof(DeviceIndex));
            }
        }

        private uint _PN;
        /// <summary>
        /// PN 0 together with empty MAC and DeviceType is the cleared state shown before a device
        /// is read, or when the selected slot is empty.
        /// </summary>
        public uint PN
        {
            get => _PN;
            set
            {
                if (_PN == value)
                    return;

                _PN = value;
                RaisePropertyChanged(nameof(PN));
            }
        }

        /// <summary>
        /// Copied unchanged from the device head, just like PN.
        /// </summary>
        private uint _SN;
        public uint SN
        {
            get => _SN;
            set
            {
                if (_SN == value)
                    return;

                _SN = value;
                RaisePropertyChanged(nameof(SN));
            }
        }

        private string _mac;
        public string MAC
        {
            get => _mac;
            set
            {
                if (string.Equals(_mac, value))
                    return;

                _mac = value;
                RaisePropertyChanged(nameof(MAC));
            }
        }

        private string _DeviceType;
        /// <summary>
        /// Holds one of the labels set in GetOnlineDevice and DeviceSelectionChanged, or "" when
        /// the PN is unknown or nothing is selected.
        /// </summary>
        public string DeviceType
        {
            get => _DeviceType;
            set
            {
                if (string.Equals(_DeviceType, value))
                    return;

                _DeviceType = value;
                RaisePropertyChanged(nameof(DeviceType));
            }
        }

        private float _CR200General;
        /// <summary>
        /// The CR200 values are copied from dev.CR200 without any conversion. The float setters
        /// compare exactly, so a NaN value never equals itself and raises a change notification on
        /// every assignment.
        /// </summary>
        public float CR200General
        {
            get => _CR200General;
            set
            {
                if (_CR200General == value) return;
                _CR200General = value;
                RaisePropertyChanged(nameof(CR200General));
            }
        }

        private ushort _CR200Localized100;
        public ushort CR200Localized100
        {
            get => _CR200Localized100;
            set
            {
                if (_CR200Localized100 == value) return;
                _CR200Localized100 = value;
                RaisePropertyChanged(nameof(CR200Localized100));
            }
        }

        private ushort _CR200Temperature100;
        public ushort CR200Temperature100
        {
            get => _CR200Temperature100;
            set
            {
                if (_CR200Temperature100 == value) return;
                _CR200Temperature100 = value;
                RaisePropertyChanged(nameof(CR200Temperature100));
            }
        }

        private ushort _CR200Current100;
        public ushort CR200Current100
        {
            get => _CR200Current100;
            set
            {
                if (_CR200Current100 == value) return;
                _CR200Current100 = value;
                RaisePropertyChanged(nameof(CR200Current100));
            }
        }

        private ushort _CR200Battery;
        public ushort CR200Battery
        {
            get => _CR200Battery;
            set
            {
                if (_CR200Battery == value) return;
                _CR200Battery = value;
                RaisePropertyChanged(nameof(CR200Battery));
            }
        }

        private ushort _CR200ErrorCode;
        public ushort CR200ErrorCode
        {
            get => _CR200ErrorCode;
            set
            {
                if (_CR200ErrorCode == value) return;
                _CR200ErrorCode = value;
                RaisePropertyChanged(nameof(CR200ErrorCode));
            }
        }

        private ushort _LS202Distance;
        /// <summary>
        /// LS202Distance takes the device's MeasureResult value. The other LS202 properties take
        /// the like-named fields of dev.LS202.
        /// </summary>
        public ushort LS202Distance
        {
            get => _LS202Distance;
            set
            {
                if (_LS202Distance == value) return;
                _LS202Distance = value;
                RaisePropertyChanged(nameof(LS202Distance));
            }
        }

        private float _LS202SectionArea;
        public float LS202SectionArea
        {
            get => _LS202SectionArea;
            set
            {
                if (_LS202SectionArea == value) return;
                _LS202SectionArea = value;
                RaisePropertyChanged(nameof(LS202SectionArea));
            }
        }

        private float _LS202BucketMaxH;
        public float LS202BucketMaxH
        {
            get => _LS202BucketMaxH;
            set
            {
                if (_LS202BucketMaxH == value) return;
                _LS202BucketMaxH = value;
                RaisePropertyChanged(nameof(LS202BucketMaxH));
            }
        }

        private float _LS202BucketMinH;
        public float LS202BucketMinH
        {
            get => _LS202BucketMinH;
            set
            {
                if (_LS202BucketMinH == value) return;
                _LS202BucketMinH = value;
                RaisePropertyChanged(nameof(LS202BucketMinH));
            }
        }

        private ushort _LS202Battery;
        public ushort LS202Battery
        {
            get => _LS202Battery;
            set
            {
                if (_LS202Battery == value) return;
                _LS202Battery = value;
                RaisePropertyChanged(nameof(LS202Battery));
            }
        }

        private ushort _LS202ErrorCode;
        public ushort LS202ErrorCode
        {
            get => _LS202ErrorCode;
            set
            {
                if (_LS202ErrorCode == value) return;
                _LS202ErrorCode = value;
                RaisePropertyChanged(nameof(LS202ErrorCode));
            }
        }

        private ushort _LS202UnitFlag;
        /// <summary>
        /// Copied as a raw word. No unit conversion is applied to the LS202 values here.
        /// </summary>
        public ushort LS202UnitFlag
        {
            get => _LS202UnitFlag;
            set
            {
                if (_LS202UnitFlag == value) return;
                _LS202UnitFlag = value;
                RaisePropertyChanged(nameof(LS202UnitFlag));
            }
        }

        //LSP100
        private float _LSP100Height;
        /// <summary>
        /// These values are displayed for all three PRS product numbers, not only the one labelled
        /// LSP100.
        /// </summary>
        public float LSP100Height
        {
            get => _LSP100Height;
            set
            {
                if (_LSP100Height == value) return;
                _LSP100Height = value;
                RaisePropertyChanged(nameof(LSP100Height));
            }
        }

        private float _LSP100Current;
        public float LSP100Current
        {
            get => _LSP100Current;
            set
            {
                if (_LSP100Current == value) return;
                _LSP100Current = value;
                RaisePropertyChanged(nameof(LSP100Current));
            }
        }

        private float _LSP100Volume;
        public float LSP100Volume
        {
            get => _LSP100Volume;
            set
            {
                if (_LSP100Volume == value) return;
                _LSP100Volume = value;
                RaisePropertyChanged(nameof(LSP100Volume));
            }
        }

        private float _LSP100Usage;
        public float LSP100Usage
        {
            get => _LSP100Usage;
            set
            {
                if (_LSP100Usage == value) return;
                _LSP100Usage = value;
                RaisePropertyChanged(nameof(LSP100Usage));
            }
        }

        private ushort _LSP100UnitFlag;
        /// <summary>
        /// Copied as a raw word, just like LS202UnitFlag.
        /// </summary>
        public ushort LSP100UnitFlag
        {
            get => _LSP100UnitFlag;
            set
            {
                if (_LSP100UnitFlag == value) return;
                _LSP100UnitFlag = value;
                RaisePropertyChanged(nameof(LSP100UnitFlag));
            }
        }

        private ushort _LSP100ErrorCode;
        public ushort LSP100ErrorCode
        {
            get => _LSP100ErrorCode;
            set
            {
                if (_LSP100ErrorCode == value) return;
                _LSP100ErrorCode = value;
                RaisePropertyChanged(nameof(LSP100ErrorCode));
            }
        }

        private float _LSP100Temperature;
        public float LSP100Temperature
        {
            get => _LSP100Temperature;
            set
            {
                if (_LSP100Temperature == value) return;
                _LSP100Temperature = value;
                RaisePropertyChanged(nameof(LSP100Temperature));
            }
        }

        #region CR200 Test
        private Visibility _CR200Visibility;
        /// <summary>
        /// Hidden, unlike Collapsed, keeps the panel's layout space in WPF. Each refresh hides all
        /// three panels and then shows at most one, so no two panels are visible at once.
        /// </summary>
        public Visibility CR200Visibility
        {
            get => _CR200Visibility;
            set
            {
                if (_CR200Visibility == value)
                {
                    return;
                }
                _CR200Visibility = value;
                RaisePropertyChanged(nameof(CR200Visibility));
            }
        }
        #endregion

        #region LS202Test
        private Visibility _LS202Visibility;
        /// <summary>
        /// The LS202 panel is also used for the device labelled LS200.
        /// </summary>
        public Visibility LS202Visibility
        {
            get => _LS202Visibility;
            set
            {
                if (_LS202Visibility == value)
                {
                    return;
                }
                _LS202Visibility = value;
                RaisePropertyChanged(nameof(LS202Visibility));
            }
        }
        #endregion

        #region LSP100Test
        private Visibility _LSP100Visibility;
        /// <summary>
        /// The LSP100 panel is also used for the devices labelled LSP200 and LSP300.
        /// </summary>
        public Visibility LSP100Visibility
        {
            get => _LSP100Visibility;
            set
            {
                if (_LSP100Visibility == value)
                {
                    return;
                }
                _LSP100Visibility = value;
                RaisePropertyChanged(nameof(LSP100Visibility));
            }
        }
        #endregion


        #endregion
    }
}
