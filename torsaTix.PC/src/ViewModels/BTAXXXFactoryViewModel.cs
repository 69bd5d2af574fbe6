/*
 * Backs a factory tab for one Modbus RTU device. It reads the device's system and parameter blocks
 * through a device-specific master, mirrors them in bindable properties, and writes edited values
 * back when ReactiveUI commands fire. Every read and write appends a success or failure line to
 * Message, so that text works as a running log for the view. OnLoaded runs the first full read
 * once, and after that each command reads or writes only its own area. Online-device records
 * fetched from the device are cached in a four-slot array, so changing DeviceIndex can show a slot
 * again through DeviceSelectionChanged without another bus request.
 */
using System;
using ReactiveUI;
using torsaTix.Model;
using torsaTix.Core;
using Acr.UserDialogs;
using MvvmCross.ViewModels;
using torsaTix.Modbus;
using Modbus.Utility;
using MvvmCross.Logging;
using System.Threading.Tasks;

namespace torsaTix.PC.ViewModels
{
    /// <summary>
    /// Passes the tab title "Factory" and the device and product identity to
    /// ModbusDeviceTabViewModel. All device traffic goes through the master the base class exposes,
    /// narrowed here to the BTAXXX master type.
    /// </summary>
    public class BTAXXXFactoryViewModel : ModbusDeviceTabViewModel
    {
        /// <summary>
        /// Typed view of the base class's ModbusRtuMaster. It is assigned once in the constructor
        /// and then used by every read and write in this class.
        /// </summary>
        BTAXXXModbusRtuMaster _sfcMaster;
        public BTAXXXFactoryViewModel(ModbusRtuDevice modbusDevice, ProductId id) : base("Factory", modbusDevice, id)
        {
            // Because the cast uses as, a base master of another type gives null here rather than
            // an exception. GetSystemParameters checks for that case and returns without reading.
            _sfcMaster = ModbusRtuMaster as BTAXXXModbusRtuMaster;

            // Each command wraps one async method, so the methods below are the command bodies and
            // ReactiveUI runs them when the view invokes the command. The system-area commands
            // take no parameter and return no value.
            SysSetModebusAddrCommand = ReactiveCommand.CreateFromTask(SetModbusAddr);
            SysSetSerialCommand = ReactiveCommand.CreateFromTask(SetSystemSerial);
            SysSetHardVersionCommand = ReactiveCommand.CreateFromTask(SetSystemHardversion);
            SysReadCommand = ReactiveCommand.CreateFromTask(GetSystemParameters);

            ReadParaCommand = ReactiveCommand.CreateFromTask(GetParameters);
            // The bool type argument is the command's result, taken from the Task<bool> that
            // SetBTLEWorkMode returns. This lets the view observe whether the mode write
            // succeeded.
            SetBTLEWorkModeCommand = ReactiveCommand.CreateFromTask<bool>(SetBTLEWorkMode);
            // The string type argument is the command parameter. The view passes text here, and
            // SetDACOutput, SetBoundMac and SetBoundName parse that text with int.Parse.
            SetDACOutputCommand = ReactiveCommand.CreateFromTask<string>(SetDACOutput);
            SetBoundMACCommand = ReactiveCommand.CreateFromTask<string>(SetBoundMac);
            SetBoundNameCommand = ReactiveCommand.CreateFromTask<string>(SetBoundName);
            SetBoundCRLocalizdMaxCommand = ReactiveCommand.CreateFromTask(SetBoundCRLocalizdMax);
            StartScanCommand = ReactiveCommand.CreateFromTask<bool>(StartScan);

            // The command reads whichever slot DeviceIndex selects at the moment it runs, and its
            // bool result reports whether that read succeeded.
            ReadOnlineDeviceNumCommand = ReactiveCommand.CreateFromTask<bool>(GetOnlineDevice);
        }

        /// <summary>
        /// Guards OnLoaded so the initial read sequence runs only on the first call. Nothing in
        /// this class resets it.
        /// </summary>
        bool _loaded = false;

        /// <summary>
        /// Being async void, this can be fired straight from a view load event. Callers cannot
        /// await it, so the reads finish in the background while the view is already on screen.
        /// </summary>
        public async void OnLoaded()
        {
            if (!_loaded)
            {
                // The flag is set before the first await. A second OnLoaded call that arrives
                // while these reads are still pending therefore returns at once instead of
                // starting a second sequence on the same bus.
                _loaded = true;

                // System parameters are read both before and after the parameter block. The second
                // read refreshes the Sys properties and the Modbus address again.
                await GetSystemParameters();
                await GetParameters();
                await GetSystemParameters();
                // Each GetOnlineDevice call fills Online[DeviceIndex] and overwrites the shared
                // display properties. Walking from slot 3 down to slot 0 caches all four slots and
                // leaves slot 0 both selected and shown. If slot 0's read fails, the display keeps
                // the last slot that succeeded while DeviceIndex is still 0.
                DeviceIndex = 3;
                await GetOnlineDevice();
                DeviceIndex = 2;
                await GetOnlineDevice();
                DeviceIndex = 1;
                await GetOnlineDevice();
                DeviceIndex = 0;
                await GetOnlineDevice();
            }
        }

        #region Message

        /// <summary>
        /// Log text shown by the view. Every method appends Environment.NewLine plus one status
        /// line with +=, so the text only grows and begins with a newline. The ordinal comparison
        /// in the setter skips change notification when the text is unchanged.
        /// </summary>
        string _message;
        public string Message
        {
            get { return _message; }
            set
            {
                if (string.Equals(_message, value, StringComparison.Ordinal))
                    return;
                _message = value;
                RaisePropertyChanged(() => Message);
            }
        }

        #endregion

        #region Factory

        #region Serial Parameter

        /// <summary>
        /// Sends SysSerial exactly as currently bound, so a serial typed into the view goes out as
        /// entered. The bool the master returns only chooses which log line is written, and nothing
        /// is re-read afterwards.
        /// </summary>
        public async Task SetSystemSerial()
        {
            if (await _sfcMaster.SysSetSerial(SysSerial))
            {
                Message += Environment.NewLine + "Set serial success!";
            }
            else
            {
                Message += Environment.NewLine + "Set serial failed!";
            }
        }

        /// <summary>
        /// Sends SysHardVersion as currently bound. A success is not confirmed by a read, so the
        /// value from the device only reappears after the next GetSystemParameters.
        /// </summary>
        public async Task SetSystemHardversion()
        {
            if (await _sfcMaster.SysSetHardversion(SysHardVersion))
            {
                Message += Environment.NewLine + "Set hardversion success!";
            }
            else
            {
                Message += Environment.NewLine + "Set hardversion failed!";
            }
        }

        /// <summary>
        /// Sends SysModbusAddr. GetSystemParameters later fills the same property from the first
        /// word that GetModbusAddr returns, and that is where the value set here shows up again.
        /// </summary>
        public async Task SetModbusAddr()
        {
            if (await _sfcMaster.SetModbusAddr(SysModbusAddr))
            {
                Message += Environment.NewLine + "Set modbus address success!";
            }
            else
            {
                Message += Environment.NewLine + "Set modbus address failed!";
            }
        }

        #endregion

        /// <summary>
        /// Status words copied from the last successful system read. They are plain fields rather
        /// than notifying properties, so a view bound to them is not told when GetSystemParameters
        /// changes them.
        /// </summary>
        public ushort SysRunStatus = 0;
        public ushort SysCommStatus = 0;
        public ushort SysCalibStatus = 0;
        public ushort SysConfigStatus = 0;

        /// <summary>
        /// Receives the reserved words of the last system read, copied element by element in the
        /// same order.
        /// </summary>
        public ushort[] SysRsv = new ushort[7];

        /// <summary>
        /// Reads the system block, copies it into the Sys members, and then reads the Modbus
        /// address as a second request. The address is requested only after the system block
        /// succeeds. A null block logs one failure line and leaves every Sys value as it was.
        /// </summary>
        public async Task GetSystemParameters()
        {
            // Null when the constructor's cast failed. Returning here skips the read and writes no
            // log line.
            if (_sfcMaster == null)
            {
                return;
            }

            SysParameter para = await _sfcMaster.GetSystemParametersAsync();

            if (para == null)
            {
                Message += Environment.NewLine + "Read system parameter failed!";
            }
            else
            {
                Message += Environment.NewLine + "Read system parameter success!";
                {
                    SysRunStatus = para.RunStatus;
                    SysCommStatus = para.CommStatus;
                    SysCalibStatus = para.CalibStatus;
                    SysConfigStatus = para.ConfigStatus;

                    SysProductNumber = para.ProductNumber;
                    // The text fields arrive as fixed-length char arrays padded with NUL, and each
                    // one is cut at its first '\0'. For example, an array 'T','1','\0','\0'
                    // becomes "T1". An array with no NUL is kept whole.
                    SysDeviceName = new string(para.DeviceName);
                    int index = SysDeviceName.IndexOf('\0');
                    if (index != -1)
                    {
                        SysDeviceName = SysDeviceName.Substring(0, index);
                    }
                    // Assigning SysSerial here also replaces any unsent edit in the view, because
                    // the same property feeds SetSystemSerial.
                    SysSerial = new string(para.Serial);
                    index = SysSerial.IndexOf('\0');
                    if (index != -1)
                    {
                        SysSerial = SysSerial.Substring(0, index);
                    }
                    // As with the serial, this overwrites whatever the view holds for
                    // SetSystemHardversion to send.
                    SysHardVersion = new string(para.HardVersion);
                    index = SysHardVersion.IndexOf('\0');
                    if (index != -1)
                    {
                        SysHardVersion = SysHardVersion.Substring(0, index);
                    }
                    SysSoftVersion = new string(para.SoftVersion);
                    index = SysSoftVersion.IndexOf('\0');
                    if (index != -1)
                    {
                        SysSoftVersion = SysSoftVersion.Substring(0, index);
                    }

                    // SysIsBrarelia is a plain field like the status words and raises no change
                    // notification.
                    SysIsBrarelia = para.IsBrarelia;


                    for (int i = 0; i < para.Rsv.Length; i++)
                    {
                        SysRsv[i] = para.Rsv[i];
                    }

                    // Only the first word of the returned array is used as the address. A null
                    // array logs a failure and keeps the earlier SysModbusAddr.
                    ushort[] ids = await _sfcMaster.GetModbusAddr();
                    if (ids != null)
                    {
                        SysModbusAddr = ids[0];
                        Message += Environment.NewLine + "Read modbus address success!";
                    }
                    else
                    {
                        Message += Environment.NewLine + "Read modbus address failed!";
                    }
                }
            }
        }

        uint _SysProductNumber;
        /// <summary>
        /// Every bindable property below follows the same pattern: the setter returns early when
        /// the new value equals the stored one, so PropertyChanged fires only on a real change.
        /// </summary>
        public uint SysProductNumber
        {
            get { return _SysProductNumber; }
            set
            {
                if (_SysProductNumber == value)
                    return;
                _SysProductNumber = value;
                RaisePropertyChanged(() => SysProductNumber);
            }
        }

        /// <summary>
        /// SysDeviceName and SysSoftVersion are only ever filled from the device. No method here
        /// sends them back.
        /// </summary>
        string _SysDeviceName;
        public string SysDeviceName
        {
            get { return _SysDeviceName; }
            set
            {
                if (string.Equals(_SysDeviceName, value, StringComparison.Ordinal))
                    return;
                _SysDeviceName = value;
                RaisePropertyChanged(() => SysDeviceName);
            }
        }

        string _SysSerial;
        public string SysSerial
        {
            get { return _SysSerial; }
            set
            {
                if (string.Equals(_SysSerial, value, StringComparison.Ordinal))
                    return;
                _SysSerial = value;
                RaisePropertyChanged(() => SysSerial);
            }
        }

        string _SysHardVersion;
        public string SysHardVersion
        {
            get { return _SysHardVersion; }
            set
            {
                if (string.Equals(_SysHardVersion, value, StringComparison.Ordinal))
                    return;
                _SysHardVersion = value;
                RaisePropertyChanged(() => SysHardVersion);
            }
        }

        string _SysSoftVersion;
        public string SysSoftVersion
        {
            get { return _SysSoftVersion; }
            set
            {
                if (string.Equals(_SysSoftVersion, value, StringComparison.Ordinal))
                    return;
                _SysSoftVersion = value;
                RaisePropertyChanged(() => SysSoftVersion);
            }
        }
        public ushort SysIsBrarelia = 0;

        ushort _SysModbusAddr;
        /// <summary>
        /// Works in both directions: the edited value is what SetModbusAddr sends, and
        /// GetSystemParameters refreshes it from the device.
        /// </summary>
        public ushort SysModbusAddr
        {
            get { return _SysModbusAddr; }
            set
            {
                if (_SysModbusAddr == value)
                    return;
                _SysModbusAddr = value;
                RaisePropertyChanged(() => SysModbusAddr);
            }
        }

        /// <summary>
        /// The command properties have notifying setters, but in this class the commands are
        /// assigned only in the constructor.
        /// </summary>
        ReactiveCommand _SysSetModebusAddrCommand;
        public ReactiveCommand SysSetModebusAddrCommand
        {
            get { return _SysSetModebusAddrCommand; }
            set
            {
                if (Equals(_SysSetModebusAddrCommand, value))
                    return;
                _SysSetModebusAddrCommand = value;
                RaisePropertyChanged(() => SysSetModebusAddrCommand);
            }
        }

        ReactiveCommand _SysSetSerialCommand;
        public ReactiveCommand SysSetSerialCommand
        {
            get { return _SysSetSerialCommand; }
            set
            {
                if (Equals(_SysSetSerialCommand, value))
                    return;
                _SysSetSerialCommand = value;
                RaisePropertyChanged(() => SysSetSerialCommand);
            }
        }

        ReactiveCommand _SysSetHardVersionCommand;
        public ReactiveCommand SysSetHardVersionCommand
        {
            get { return _SysSetHardVersionCommand; }
            set
            {
                if (Equals(_SysSetHardVersionCommand, value))
                    return;
                _SysSetHardVersionCommand = value;
                RaisePropertyChanged(() => SysSetHardVersionCommand);
            }
        }

        ReactiveCommand _SysReadCommand;
        public ReactiveCommand SysReadCommand
        {
            get { return _SysReadCommand; }
            set
            {
                if (Equals(_SysReadCommand, value))
                    return;
                _SysReadCommand = value;
                RaisePropertyChanged(() => SysReadCommand);
            }
        }

        #endregion

        #region Para

        ReactiveCommand _ReadParaCommand;
        public ReactiveCommand ReadParaCommand
        {
            get { return _ReadParaCommand; }
            set
            {
                if (Equals(_ReadParaCommand, value))
                    return;
                _ReadParaCommand = value;
                RaisePropertyChanged(() => ReadParaCommand);
            }
        }

        ReactiveCommand _StartScanCommand;
        public ReactiveCommand StartScanCommand
        {
            get { return _StartScanCommand; }
            set
            {
                if (Equals(_StartScanCommand, value))
                    return;
                _StartScanCommand = value;
                RaisePropertyChanged(() => StartScanCommand);
            }
        }

        ReactiveCommand _SetBoundMACCommand;
        public ReactiveCommand SetBoundMACCommand
        {
            get { return _SetBoundMACCommand; }
            set
            {
                if (Equals(_SetBoundMACCommand, value))
                    return;
                _SetBoundMACCommand = value;
                RaisePropertyChanged(() => SetBoundMACCommand);
            }
        }

        ReactiveCommand _SetBoundNameCommand;
        public ReactiveCommand SetBoundNameCommand
        {
            get { return _SetBoundNameCommand; }
            set
            {
                if (Equals(_SetBoundNameCommand, value))
                    return;
                _SetBoundNameCommand = value;
                RaisePropertyChanged(() => SetBoundNameCommand);
            }
        }

        ReactiveCommand _SetBoundCRLocalizdMaxCommand;
        public ReactiveCommand SetBoundCRLocalizdMaxCommand
        {
            get { return _SetBoundCRLocalizdMaxCommand; }
            set
            {
                if (Equals(_SetBoundCRLocalizdMaxCommand, value))
                    return;
                _SetBoundCRLocalizdMaxCommand = value;
                RaisePropertyChanged(() => SetBoundCRLocalizdMaxCommand);
            }
        }

        ReactiveCommand _SetBTLEWorkModeCommand;
        public ReactiveCommand SetBTLEWorkModeCommand
        {
            get { return _SetBTLEWorkModeCommand; }
            set
            {
                if (Equals(_SetBTLEWorkModeCommand, value))
                    return;
                _SetBTLEWorkModeCommand = value;
                RaisePropertyChanged(() => SetBTLEWorkModeCommand);
            }
        }

        ReactiveCommand _SetDACOutputCommand;
        public ReactiveCommand SetDACOutputCommand
        {
            get { return _SetDACOutputCommand; }
            set
            {
                if (Equals(_SetDACOutputCommand, value))
                    return;
                _SetDACOutputCommand = value;
                RaisePropertyChanged(() => SetDACOutputCommand);
            }
        }

        /// <summary>
        /// Reads the parameter block in a single request and spreads it over the bindable
        /// properties. On null it only logs a failure and leaves them untouched. On success every
        /// assignment replaces unsent edits in the matching field, because the same properties feed
        /// the write methods below.
        /// </summary>
        public async Task GetParameters()
        {
            BTAXXX_Para para = await _sfcMaster.GetPara();
            if (para != null)
            {
                BTLEMac = ModbusUtility.ConvertCharToString(para.BTLEMac);
                BTLEVersion = ModbusUtility.ConvertCharToString(para.BTLEVersion);

                // Only the observer constant maps to index 0. Any other mode value, including one
                // that matches neither constant, shows as index 1. SetBTLEWorkMode applies the
                // reverse mapping and sends BTLE_Perphral for index 1.
                if (para.BTLEWorkMode == _sfcMaster.BTLE_Observer)
                {
                    BTLEModeIndex = 0;
                }
                else
                {
                    BTLEModeIndex = 1;
                }
                // DAC4mA and DAC20mA are display values only. SetDACOutput sends DACOutputmA
                // rather than either of them.
                DAC4mA = para.DAC4mA;
                DAC20mA = para.DAC20mA;

                BoundMac1 = ModbusUtility.ConvertCharToString(para.BoundMac1);
                BoundMac2 = ModbusUtility.ConvertCharToString(para.BoundMac2);
                BoundMac3 = ModbusUtility.ConvertCharToString(para.BoundMac3);
                BoundMac4 = ModbusUtility.ConvertCharToString(para.BoundMac4);

                BoundName1 = ModbusUtility.ConvertCharToString(para.BoundName1);
                BoundName2 = ModbusUtility.ConvertCharToString(para.BoundName2);
                BoundName3 = ModbusUtility.ConvertCharToString(para.BoundName3);
                BoundName4 = ModbusUtility.ConvertCharToString(para.BoundName4);

                // BoundCRLocalizdMax holds one value per bound slot in index order 0 to 3. This
                // matches the Max1 to Max4 properties and the array that SetBoundCRLocalizdMax
                // sends back.
                BoundCRLocalizdMax1 = para.BoundCRLocalizdMax[0];
                BoundCRLocalizdMax2 = para.BoundCRLocalizdMax[1];
                BoundCRLocalizdMax3 = para.BoundCRLocalizdMax[2];
                BoundCRLocalizdMax4 = para.BoundCRLocalizdMax[3];

                // BoundCRFlag packs one bit per bound slot: bit value 1 for slot 1, 2 for slot 2,
                // 4 for slot 3 and 8 for slot 4. Each flag property becomes 1 when its bit is set
                // and 0 otherwise. For example, a flag of 5 (binary 0101) sets BoundCRFlag1 and
                // BoundCRFlag3. Higher bits are ignored.
                ushort flag = para.BoundCRFlag;
                BoundCRFlag1 = 0;
                if ((flag & 1) != 0)
                {
                    BoundCRFlag1 = 1;
                }
                BoundCRFlag2 = 0;
                if ((flag & 2) != 0)
                {
                    BoundCRFlag2 = 1;
                }
                BoundCRFlag3 = 0;
                if ((flag & 4) != 0)
                {
                    BoundCRFlag3 = 1;
                }
                BoundCRFlag4 = 0;
                if ((flag & 8) != 0)
                {
                    BoundCRFlag4 = 1;
                }

                Message += Environment.NewLine + "Read parameter success!";
            }
            else
            {
                Message += Environment.NewLine + "Read parameter failed!";
            }
        }

        string _BTLEMac;
        public string BTLEMac
        {
            get { return _BTLEMac; }
            set
            {
                if (string.Equals(_BTLEMac, value, StringComparison.Ordinal))
                    return;
                _BTLEMac = value;
                RaisePropertyChanged(() => BTLEMac);
            }
        }

        string _BTLEVersion;
        public string BTLEVersion
        {
            get { return _BTLEVersion; }
            set
            {
                if (string.Equals(_BTLEVersion, value, StringComparison.Ordinal))
                    return;
                _BTLEVersion = value;
                RaisePropertyChanged(() => BTLEVersion);
            }
        }

        /// <summary>
        /// Mode selector. Index 0 selects the observer constant and any other value selects the
        /// peripheral one. StartScan forces it to 0 before scanning.
        /// </summary>
        int _BTLEModeIndex;
        public int BTLEModeIndex
        {
            get { return _BTLEModeIndex; }
            set
            {
                if (_BTLEModeIndex == value)
                    return;
                _BTLEModeIndex = value;
                RaisePropertyChanged(() => BTLEModeIndex);
            }
        }

        /// <summary>
        /// Channel index used by SetDACOutput. Only values below 4 reach the device.
        /// </summary>
        int _DACOutputIndex;
        public int DACOutputIndex
        {
            get { return _DACOutputIndex; }
            set
            {
                if (_DACOutputIndex == value)
                    return;
                _DACOutputIndex = value;
                RaisePropertyChanged(() => DACOutputIndex);
            }
        }

        /// <summary>
        /// Passed unchanged as the third argument of the DAC output write.
        /// </summary>
        float _DACOutputmA;
        public float DACOutputmA
        {
            get { return _DACOutputmA; }
            set
            {
                if (_DACOutputmA == value)
                    return;
                _DACOutputmA = value;
                RaisePropertyChanged(() => DACOutputmA);
            }
        }

        ushort _DAC4mA;
        public ushort DAC4mA
        {
            get { return _DAC4mA; }
            set
            {
                if (_DAC4mA == value)
                    return;
                _DAC4mA = value;
                RaisePropertyChanged(() => DAC4mA);
            }
        }

        ushort _DAC20mA;
        public ushort DAC20mA
        {
            get { return _DAC20mA; }
            set
            {
                if (_DAC20mA == value)
                    return;
                _DAC20mA = value;
                RaisePropertyChanged(() => DAC20mA);
            }
        }

        /// <summary>
        /// The four BoundMac properties are the editable copies of the bound slots. SetBoundMac
        /// picks one of them by its one-based selection number.
        /// </summary>
        string _BoundMac1;
        public string BoundMac1
        {
            get { return _BoundMac1; }
            set
            {
                if (string.Equals(_BoundMac1, value, StringComparison.Ordinal))
                    return;
                _BoundMac1 = value;
                RaisePropertyChanged(() => BoundMac1);
            }
        }

        string _BoundMac2;
        public string BoundMac2
        {
            get { return _BoundMac2; }
            set
            {
                if (string.Equals(_BoundMac2, value, StringComparison.Ordinal))
                    return;
                _BoundMac2 = value;
                RaisePropertyChanged(() => BoundMac2);
            }
        }

        string _BoundMac3;
        public string BoundMac3
        {
            get { return _BoundMac3; }
            set
            {
                if (string.Equals(_BoundMac3, value, StringComparison.Ordinal))
                    return;
                _BoundMac3 = value;
                RaisePropertyChanged(() => BoundMac3);
            }
        }

        string _BoundMac4;
        public string BoundMac4
        {
            get { return _BoundMac4; }
            set
            {
                if (string.Equals(_BoundMac4, value, StringComparison.Ordinal))
                    return;
                _BoundMac4 = value;
                RaisePropertyChanged(() => BoundMac4);
            }
        }

        /// <summary>
        /// The four BoundName properties are the editable copies of the bound names. SetBoundName
        /// sends one of them, chosen by selection number, together with the full flag mask.
        /// </summary>
        string _BoundName1;
        public string BoundName1
        {
            get { return _BoundName1; }
            set
            {
                if (string.Equals(_BoundName1, value, StringComparison.Ordinal))
                    return;
                _BoundName1 = value;
                RaisePropertyChanged(() => BoundName1);
            }
        }

        string _BoundName2;
        public string BoundName2
        {
            get { return _BoundName2; }
            set
            {
                if (string.Equals(_BoundName2, value, StringComparison.Ordinal))
                    return;
                _BoundName2 = value;
                RaisePropertyChanged(() => BoundName2);
            }
        }

        string _BoundName3;
        public string BoundName3
        {
            get { return _BoundName3; }
            set
            {
                if (string.Equals(_BoundName3, value, StringComparison.Ordinal))
                    return;
                _BoundName3 = value;
                RaisePropertyChanged(() => BoundName3);
            }
        }

        string _BoundName4;
        public string BoundName4
        {
            get { return _BoundName4; }
            set
            {
                if (string.Equals(_BoundName4, value, StringComparison.Ordinal))
                    return;
                _BoundName4 = value;
                RaisePropertyChanged(() => BoundName4);
            }
        }

        /// <summary>
        /// These four values are always written together as one array by SetBoundCRLocalizdMax.
        /// </summary>
        ushort _BoundCRLocalizdMax1;
        public ushort BoundCRLocalizdMax1
        {
            get { return _BoundCRLocalizdMax1; }
            set
            {
                if (_BoundCRLocalizdMax1 == value)
                    return;
                _BoundCRLocalizdMax1 = value;
                RaisePropertyChanged(() => BoundCRLocalizdMax1);
            }
        }

        ushort _BoundCRLocalizdMax2;
        public ushort BoundCRLocalizdMax2
        {
            get { return _BoundCRLocalizdMax2; }
            set
            {
                if (_BoundCRLocalizdMax2 == value)
                    return;
                _BoundCRLocalizdMax2 = value;
                RaisePropertyChanged(() => BoundCRLocalizdMax2);
            }
        }

        ushort _BoundCRLocalizdMax3;
        public ushort BoundCRLocalizdMax3
        {
            get { return _BoundCRLocalizdMax3; }
            set
            {
                if (_BoundCRLocalizdMax3 == value)
                    return;
                _BoundCRLocalizdMax3 = value;
                RaisePropertyChanged(() => BoundCRLocalizdMax3);
            }
        }

        ushort _BoundCRLocalizdMax4;
        public ushort BoundCRLocalizdMax4
        {
            get { return _BoundCRLocalizdMax4; }
            set
            {
                if (_BoundCRLocalizdMax4 == value)
                    return;
                _BoundCRLocalizdMax4 = value;
                RaisePropertyChanged(() => BoundCRLocalizdMax4);
            }
        }

        /// <summary>
        /// Holds 0 or 1 after a read. When SetBoundName rebuilds the mask, any nonzero value counts
        /// as set.
        /// </summary>
        ushort _BoundCRFlag1;
        public ushort BoundCRFlag1
        {
            get { return _BoundCRFlag1; }
            set
            {
                if (_BoundCRFlag1 == value)
                    return;
                _BoundCRFlag1 = value;
                RaisePropertyChanged(() => BoundCRFlag1);
            }
        }

        ushort _BoundCRFlag2;
        public ushort BoundCRFlag2
        {
            get { return _BoundCRFlag2; }
            set
            {
                if (_BoundCRFlag2 == value)
                    return;
                _BoundCRFlag2 = value;
                RaisePropertyChanged(() => BoundCRFlag2);
            }
        }

        ushort _BoundCRFlag3;
        public ushort BoundCRFlag3
        {
            get { return _BoundCRFlag3; }
            set
            {
                if (_BoundCRFlag3 == value)
                    return;
                _BoundCRFlag3 = value;
                RaisePropertyChanged(() => BoundCRFlag3);
            }
        }

        ushort _BoundCRFlag4;
        public ushort BoundCRFlag4
        {
            get { return _BoundCRFlag4; }
            set
            {
                if (_BoundCRFlag4 == value)
                    return;
                _BoundCRFlag4 = value;
                RaisePropertyChanged(() => BoundCRFlag4);
            }
        }

        /// <summary>
        /// Maps BTLEModeIndex to one of the master's two mode constants and writes it. The bool
        /// result is returned so that StartScan can stop when the mode change fails.
        /// </summary>
        public async Task<bool> SetBTLEWorkMode()
        {
            ushort mode;
            if (BTLEModeIndex == 0)
            {
                mode = _sfcMaster.BTLE_Observer;
            }
            else
            {
                mode = _sfcMaster.BTLE_Perphral;
            }
            bool res= await _sfcMaster.SetBTLEWorkMode(mode);
            if (res)
            {
                Message += Environment.NewLine + "Set buluetooth work mode success!";
            }
            else
            {
                Message += Environment.NewLine + "Set buluetooth work mode failed!";
            }
            return res;
        }

        /// <summary>
        /// Writes an on or off output request for channel DACOutputIndex, using the DACOutputmA
        /// value. The string parameter only chooses on or off: any decimal integer other than 0
        /// means on, so "1" and "-2" both send true and "0" sends false. Text that is not an
        /// integer makes int.Parse throw before anything is sent.
        /// </summary>
        public async Task<bool> SetDACOutput(string str)
        {
            // An index of 4 or more returns false with no request and no log line.
            if (DACOutputIndex >= 4)
            {
                return false;
            }
            bool value;
            if (int.Parse(str) != 0)
            {
                value = true;
            }
            else
            {
                value = false;
            }

            bool res= await _sfcMaster.SetDACOutput(value, DACOutputIndex, DACOutputmA);
            if (res)
            {
                Message += Environment.NewLine + "Set current success!";
            }
            else
            {
                Message += Environment.NewLine + "Set current failed!";
            }
            return res;
        }

        /// <summary>
        /// selection is the one-based slot number as text, "1" to "4". The device call takes the
        /// zero-based index, so "3" sends BoundMac3 to slot 2.
        /// </summary>
        public async Task SetBoundMac(string selection)
        {
            int sel= int.Parse(selection);

            // Out-of-range numbers return silently with no log line. Non-numeric text has already
            // thrown from int.Parse before this check.
            if (sel <= 0 || sel > 4)
            {
                return;
            }

            string mac="";
            
            if (sel == 1)
            {
                mac = BoundMac1;
            }
            else if (sel == 2)
            {
                mac = BoundMac2;
            }
            else if (sel == 3)
            {
                mac = BoundMac3;
            }
            else if (sel == 4)
            {
                mac = BoundMac4;
            }

            if (await _sfcMaster.SetBoundMac(sel - 1, mac))
            {
                Message += Environment.NewLine + "Set bound mac " + sel.ToString() + " success!";
            }
            else
            {
                Message += Environment.NewLine + "Set bound mac " + sel.ToString() + " failed!";
            }
        }

        /// <summary>
        /// Writes one bound name, then always writes the whole CR flag mask built from all four
        /// flag properties, even when the name write failed. Each of the two requests logs its own
        /// line.
        /// </summary>
        public async Task SetBoundName(string selection)
        {
            int sel = int.Parse(selection);
            if (sel <= 0 || sel > 4)
            {
                return;
            }

            string name = "";

            if (sel == 1)
            {
                name = BoundName1;
            }
            else if (sel == 2)
            {
                name = BoundName2;
            }
            else if (sel == 3)
            {
                name = BoundName3;
            }
            else if (sel == 4)
            {
                name = BoundName4;
            }

            if (await _sfcMaster.SetBoundName(sel - 1, name))
            {
                Message += Environment.NewLine + "Set bound name " + sel.ToString() + " success!";
            }
            else
            {
                Message += Environment.NewLine + "Set bound name " + sel.ToString() + " failed!";
            }

            // Reverses the decoding in GetParameters: slot 1 adds 1, slot 2 adds 2, slot 3 adds 4
            // and slot 4 adds 8. With BoundCRFlag1 and BoundCRFlag4 set, the mask is 1 + 8 = 9.
            ushort flag = 0;
            if (BoundCRFlag1 != 0)
            {
                flag |= 1;
            }
            if (BoundCRFlag2 != 0)
            {
                flag |= 2;
            }
            if (BoundCRFlag3 != 0)
            {
                flag |= 4;
            }
            if (BoundCRFlag4 != 0)
            {
                flag |= 8;
            }
            if (await _sfcMaster.SetBoundCRFlag(flag))
            {
                Message += Environment.NewLine + "Set bound CR flag success!";
            }
            else
            {
                Message += Environment.NewLine + "Set bound CR flag failed!";
            }
        }

        /// <summary>
        /// Sends all four values in one request, in slot order. Changing one slot therefore
        /// rewrites the other three with whatever the view currently holds.
        /// </summary>
        public async Task SetBoundCRLocalizdMax()
        {
            ushort[] sensitivity = new ushort[4];
            sensitivity[0] = BoundCRLocalizdMax1;
            sensitivity[1] = BoundCRLocalizdMax2;
            sensitivity[2] = BoundCRLocalizdMax3;
            sensitivity[3] = BoundCRLocalizdMax4;

            if (await _sfcMaster.SetBoundCRLocalizdMax(sensitivity))
            {
                Message += Environment.NewLine + "Set bound CR-200 Localized Max success!";
            }
            else
            {
                Message += Environment.NewLine + "Set bound CR-200 Localized Max failed!";
            }
        }

        /// <summary>
        /// Switches the device to observer mode if needed, starts a scan, waits, and then lists
        /// each device found in Message. The return value is the result of the start request. A
        /// later failure to read the count or an entry does not change it.
        /// </summary>
        public async Task<bool> StartScan()
        {
            bool set = true;
            // Index 0 maps to the observer constant in SetBTLEWorkMode. When the index is already
            // 0, no mode write is sent and the scan relies on the mode shown in the view.
            if (BTLEModeIndex != 0)
            {
                BTLEModeIndex = 0;
                if (!await SetBTLEWorkMode())
                {
                    set = false;
                }
            }
            // A failed mode write returns false before the scan starts. SetBTLEWorkMode has
            // already logged that failure.
            if (!set)
            {
                return false;
            }

            bool res = await _sfcMaster.StartScan();

            if (res)
            {
                Message += Environment.NewLine + "Start scan device success!";
                Message += Environment.NewLine + "Wait...";

                // Fixed 10 000 ms pause before the results are read. The task stays pending for
                // that whole time, so the ReactiveCommand reports itself as executing.
                await Task.Delay(10000);
                // Only the first word of the returned array is the device count.
                ushort[] Num=await _sfcMaster.GetScanDeviceNum();
                if (Num != null)
                {
                    Message += Environment.NewLine + "Num: " + Num[0].ToString();
                    // Reads entries 0 to count − 1 with one request each. A null entry ends the
                    // loop, and the remaining entries are skipped, but "Finished!" is still
                    // logged.
                    for (int i = 0; i < Num[0]; i++)
                    {
                        ushort[] str = await _sfcMaster.GetScanDevice(i);
                        if (str == null)
                        {
                            break;
                        }
                        string mac, name;
                        // Each entry is a register array. Words 0 to 7 give the MAC text, words 8
                        // to 15 give the name, and words 16 and 17 give the serial number. The
                        // copy loops take 16 bytes from each 8-word conversion and widen every
                        // byte to a char.
                        byte[] value = ModbusUtility.GetAsciiBytes(str, 0, 8);
                        // The same 16-char buffer is reused for the name. All 16 positions are
                        // overwritten, so no MAC characters carry over.
                        char[] valueChar = new char[16];
                        for (int j = 0; j < 16; j++)
                        {
                            valueChar[j] = (char)value[j];
                        }
                        mac = ModbusUtility.ConvertCharToString(valueChar);
                        value = ModbusUtility.GetAsciiBytes(str, 8, 8);
                        for (int j = 0; j < 16; j++)
                        {
                            valueChar[j] = (char)value[j];
                        }
                        name = ModbusUtility.ConvertCharToString(valueChar);
                        // Words 16 and 17 are combined into one 32-bit serial number through
                        // GetUInt32, with word 17 passed as the first argument.
                        uint sn = ModbusUtility.GetUInt32(str[17], str[16]);
                        Message += Environment.NewLine + i.ToString() + ": \t" + sn.ToString() + ", " + mac + ", " + name;
                    }
                    Message += Environment.NewLine + "Finished!";
                }
                else
                {
                    Message += Environment.NewLine + "Get device number failed!";
                }                
            }
            else
            {
                Message += Environment.NewLine + "Start scan device failed!";
            }

            return res;
        }
        #endregion

        #region Device

        ReactiveCommand _ReadOnlineDeviceNumCommand;
        public ReactiveCommand ReadOnlineDeviceNumCommand
        {
            get { return _ReadOnlineDeviceNumCommand; }
            set
            {
                if (Equals(_ReadOnlineDeviceNumCommand, value))
                    return;
                _ReadOnlineDeviceNumCommand = value;
                RaisePropertyChanged(() => ReadOnlineDeviceNumCommand);
            }
        }

        /// <summary>
        /// Cache of the four online-device slots, filled by GetOnlineDevice and read by
        /// DeviceSelectionChanged. A slot stays null until its first successful read and is
        /// replaced on later successful reads. A failed read keeps the previous record.
        /// </summary>
        public BTAXXX_OnlinDevice[] Online = new BTAXXX_OnlinDevice[4];

        /// <summary>
        /// Zero-based slot selector shared by GetOnlineDevice and DeviceSelectionChanged. Log lines
        /// show it plus one. A value of 4 or more makes both methods return false at once.
        /// </summary>
        int _DeviceIndex;
        public int DeviceIndex
        {
            get { return _DeviceIndex; }
            set
            {
                if (_DeviceIndex == value)
                    return;
                _DeviceIndex = value;
                RaisePropertyChanged(() => DeviceIndex);
            }
        }

        /// <summary>
        /// Fetches slot DeviceIndex from the device, caches it in Online and copies it into the
        /// display properties. It returns whether the fetch succeeded, and it logs either way.
        /// </summary>
        public async Task<bool> GetOnlineDevice()
        {
            if (DeviceIndex >= 4)
            {
                return false;
            }
            BTAXXX_OnlinDevice deviceInf = await _sfcMaster.GetOnlineDevice(DeviceIndex);
            if (deviceInf != null)
            {
                // The record is stored before the display fields are set, so
                // DeviceSelectionChanged can show it again later without a request.
                Online[DeviceIndex] = deviceInf;

                PN = deviceInf.PN;
                // Product numbers 54002, 54001 and 54007 share one type label, while 54011 and
                // 51006 each have their own. Any other number leaves DeviceType showing the
                // previous record's label.
                if (PN == 54002u || PN == 54001u || PN == 54007u)
                {
                    DeviceType = "LS-202";
                }
                else if (PN == 54011u)
                {
                    DeviceType = "LS-200";
                }
                else if (PN == 51006u)
                {
                    DeviceType = "CR-200";
                }
                SN = deviceInf.SN;
                // A status of 0 shows offline, and every other value shows online.
                if (deviceInf.Status == 0)
                {
                    DeviceStatus = "OFF LINE";
                }
                else
                {
                    DeviceStatus = "ON LINE";
                }

                // Both the LS202 and the CR200 sub-records are copied whatever the product number,
                // so both groups of display fields change on every fetch.
                MeasureResult = deviceInf.LS202.MeasureResult;
                SectionalArea = deviceInf.LS202.SectionalArea;
                BucketMaxHeight = deviceInf.LS202.BucketMaxHeight;
                BucketMinHeight = deviceInf.LS202.BucketMinHeight;
                BatteryVoltage = deviceInf.LS202.BatteryVoltage;
                ErrorCode = deviceInf.LS202.ErrorCode;

                Dst = deviceInf.LS202.Dst;
                Level = deviceInf.LS202.Level;
                Volume = deviceInf.LS202.Volume;
                Dosage = deviceInf.LS202.Dosage;
                Remain = deviceInf.LS202.Remain;
                LSCurrent = deviceInf.LS202.Current;
                LSDACCurrent = deviceInf.LS202.DACCurrent;

                General = deviceInf.CR200.General;
                Localized = deviceInf.CR200.Localized;
                Temperature = deviceInf.CR200.Temperature;
                Battery = deviceInf.CR200.Battery;
                // ErrorCode2 carries the CR200 error code, kept apart from ErrorCode, which comes
                // from the LS202 sub-record.
                ErrorCode2 = deviceInf.CR200.ErrorCode;
                CRCurrent = deviceInf.CR200.Current;
                CRDACCurrent = deviceInf.CR200.DACCurrent;

                // Log text numbers slots from 1, so DeviceIndex 0 appears as device 1.
                Message += Environment.NewLine + "Get online device " + (DeviceIndex + 1).ToString() + " success!";
                return true;
            }
            else
            {
                Message += Environment.NewLine + "Get online device " + (DeviceIndex + 1).ToString() + " failed!";
                return false;
            }
        }

        /// <summary>
        /// Shows a cached slot again after the view changes DeviceIndex, without a bus request. It
        /// returns false with no log line when the index is 4 or more or when the slot has not been
        /// read yet, and the previous device then stays on screen.
        /// </summary>
        public bool DeviceSelectionChanged()
        {
            if (DeviceIndex >= 4)
            {
                return false;
            }
            BTAXXX_OnlinDevice deviceInf = new BTAXXX_OnlinDevice();

            // The record comes from the cache, so what is shown can be older than the device's
            // current state until ReadOnlineDeviceNumCommand fetches the slot again.
            deviceInf = Online[DeviceIndex];
            if (deviceInf != null)
            {
                PN = deviceInf.PN;
                // Uses the same product-number mapping and field copy as GetOnlineDevice. A change
                // to one of them has to be made in both.
                if (PN == 54002u || PN == 54001u || PN == 54007u)
                {
                    DeviceType = "LS-202";
                }
                else if (PN == 54011u)
                {
                    DeviceType = "LS-200";
                }
                else if (PN == 51006u)
                {
                    DeviceType = "CR-200";
                }
                SN = deviceInf.SN;
                if (deviceInf.Status == 0)
                {
                    DeviceStatus = "OFF LINE";
                }
                else
                {
                    DeviceStatus = "ON LINE";
                }

                MeasureResult = deviceInf.LS202.MeasureResult;
                SectionalArea = deviceInf.LS202.SectionalArea;
                BucketMaxHeight = deviceInf.LS202.BucketMaxHeight;
                BucketMinHeight = deviceInf.LS202.BucketMinHeight;
                BatteryVoltage = deviceInf.LS202.BatteryVoltage;
                ErrorCode = deviceInf.LS202.ErrorCode;

                Dst = deviceInf.LS202.Dst;
                Level = deviceInf.LS202.Level;
                Volume = deviceInf.LS202.Volume;
                Dosage = deviceInf.LS202.Dosage;
                Remain = deviceInf.LS202.Remain;
                LSCurrent = deviceInf.LS202.Current;
                LSDACCurrent = deviceInf.LS202.DACCurrent;

                General = deviceInf.CR200.General;
                Localized = deviceInf.CR200.Localized;
                Temperature = deviceInf.CR200.Temperature;
                Battery = deviceInf.CR200.Battery;
                ErrorCode2 = deviceInf.CR200.ErrorCode;
                CRCurrent = deviceInf.CR200.Current;
                CRDACCurrent = deviceInf.CR200.DACCurrent;

                Message += Environment.NewLine + "Change to online device " + (DeviceIndex + 1).ToString() + "!";
                return true;
            }
            return false;
        }

        /// <summary>
        /// The display properties from PN down to CRDACCurrent always describe one online-device
        /// record at a time: the one most recently fetched or selected.
        /// </summary>
        uint _PN;
        public uint PN
        {
            get { return _PN; }
            set
            {
                if (_PN == value)
                    return;
                _PN = value;
                RaisePropertyChanged(() => PN);
            }
        }

        string _DeviceType;
        public string DeviceType
        {
            get { return _DeviceType; }
            set
            {
                if (string.Equals(_DeviceType, value, StringComparison.Ordinal))
                    return;
                _DeviceType = value;
                RaisePropertyChanged(() => DeviceType);
            }
        }

        uint _SN;
        public uint SN
        {
            get { return _SN; }
            set
            {
                if (_SN == value)
                    return;
                _SN = value;
                RaisePropertyChanged(() => SN);
            }
        }

        string _DeviceStatus;
        public string DeviceStatus
        {
            get { return _DeviceStatus; }
            set
            {
                if (string.Equals(_DeviceStatus, value, StringComparison.Ordinal))
                    return;
                _DeviceStatus = value;
                RaisePropertyChanged(() => DeviceStatus);
            }
        }

        ushort _MeasureResult;
        public ushort MeasureResult
        {
            get { return _MeasureResult; }
            set
            {
                if (_MeasureResult == value)
                    return;
                _MeasureResult = value;
                RaisePropertyChanged(() => MeasureResult);
            }
        }

        float _SectionalArea;
        public float SectionalArea
        {
            get { return _SectionalArea; }
            set
            {
                if (_SectionalArea == value)
                    return;
                _SectionalArea = value;
                RaisePropertyChanged(() => SectionalArea);
            }
        }

        float _BucketMaxHeight;
        public float BucketMaxHeight
        {
            get { return _BucketMaxHeight; }
            set
            {
                if (_BucketMaxHeight == value)
                    return;
                _BucketMaxHeight = value;
                RaisePropertyChanged(() => BucketMaxHeight);
            }
        }

        float _BucketMinHeight;
        float BucketMinHeight
        {
            get { return _BucketMinHeight; }
            set
            {
                if (_BucketMinHeight == value)
                    return;
                _BucketMinHeight = value;
                RaisePropertyChanged(() => BucketMinHeight);
            }
        }

        ushort _BatteryVoltage;
        public ushort BatteryVoltage
        {
            get { return _BatteryVoltage; }
            set
            {
                if (_BatteryVoltage == value)
                    return;
                _BatteryVoltage = value;
                RaisePropertyChanged(() => BatteryVoltage);
            }
        }

        ushort _ErrorCode;
        public ushort ErrorCode
        {
            get { return _ErrorCode; }
            set
            {
                if (_ErrorCode == value)
                    return;
                _ErrorCode = value;
                RaisePropertyChanged(() => ErrorCode);
            }
        }

        float _Dst;
        public float Dst
        {
            get { return _Dst; }
            set
            {
                if (_Dst == value)
                    return;
                _Dst = value;
                RaisePropertyChanged(() => Dst);
            }
        }

        float _Level;
        public float Level
        {
            get { return _Level; }
            set
            {
                if (_Level == value)
                    return;
                _Level = value;
                RaisePropertyChanged(() => Level);
            }
        }

        float _Volume;
        public float Volume
        {
            get { return _Volume; }
            set
            {
                if (_Volume == value)
                    return;
                _Volume = value;
                RaisePropertyChanged(() => Volume);
            }
        }

        float _Dosage;
        public float Dosage
        {
            get { return _Dosage; }
            set
            {
                if (_Dosage == value)
                    return;
                _Dosage = value;
                RaisePropertyChanged(() => Dosage);
            }
        }

        float _Remain;
        public float Remain
        {
            get { return _Remain; }
            set
            {
                if (_Remain == value)
                    return;
                _Remain = value;
                RaisePropertyChanged(() => Remain);
            }
        }

        float _LSCurrent;
        public float LSCurrent
        {
            get { return _LSCurrent; }
            set
            {
                if (_LSCurrent == value)
                    return;
                _LSCurrent = value;
                RaisePropertyChanged(() => LSCurrent);
            }
        }

        ushort _LSDACCurrent;
        public ushort LSDACCurrent
        {
            get { return _LSDACCurrent; }
            set
            {
                if (_LSDACCurrent == value)
                    return;
                _LSDACCurrent = value;
                RaisePropertyChanged(() => LSDACCurrent);
            }
        }

        float _General;
        public float General
        {
            get { return _General; }
            set
            {
                if (_General == value)
                    return;
                _General = value;
                RaisePropertyChanged(() => General);
            }
        }

        float _Localized;
        public float Localized
        {
            get { return _Localized; }
            set
            {
                if (_Localized == value)
                    return;
                _Localized = value;
                RaisePropertyChanged(() => Localized);
            }
        }

        float _Temperature;
        public float Temperature
        {
            get { return _Temperature; }
            set
            {
                if (_Temperature == value)
                    return;
                _Temperature = value;
                RaisePropertyChanged(() => Temperature);
            }
        }

        ushort _Battery;
        public ushort Battery
        {
            get { return _Battery; }
            set
            {
                if (_Battery == value)
                    return;
                _Battery = value;
                RaisePropertyChanged(() => Battery);
            }
        }

        ushort _ErrorCode2;
        public ushort ErrorCode2
        {
            get { return _ErrorCode2; }
            set
            {
                if (_ErrorCode2 == value)
                    return;
                _ErrorCode2 = value;
                RaisePropertyChanged(() => ErrorCode2);
            }
        }

        float _CRCurrent;
        public float CRCurrent
        {
            get { return _CRCurrent; }
            set
            {
                if (_CRCurrent == value)
                    return;
                _CRCurrent = value;
                RaisePropertyChanged(() => CRCurrent);
            }
        }

        ushort _CRDACCurrent;
        public ushort CRDACCurrent
        {
            get { return _CRDACCurrent; }
            set
            {
                if (_CRDACCurrent == value)
                    return;
                _CRDACCurrent = value;
                RaisePropertyChanged(() => CRDACCurrent);
            }
        }

        #endregion
    }
}
