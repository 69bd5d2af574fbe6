/*
 * Backs a factory-settings tab for a BTA100 device. It turns user commands into calls on a BTA100
 * Modbus RTU master and mirrors the replies into bindable properties. The constructor casts the
 * tab's Modbus master and wires each ReactiveCommand to one async method. Read methods fill
 * properties from the device and cut fixed-length char arrays at the first NUL. Write methods send
 * property values back and report the outcome by appending a line to Message. SetParameters needs
 * its four text properties to be non-null, so in practice a successful parameter read comes before
 * a write.
 */
using System;
using System.Threading.Tasks;
using System.Timers;

using Modbus.Utility;
using ReactiveUI;

using torsaTix.Core;
using torsaTix.Model;
using torsaTix.Modbus;

namespace torsaTix.PC.ViewModels
{
    /// <summary>
    /// BTA100 factory settings
    /// </summary>
    public class BTA100FactoryViewModel : ModbusDeviceTabViewModel
    {
        #region Fields
        /// <summary>
        /// Set once in the constructor by an as-cast. It is null when the base class's master is
        /// some other type, and the work-status and read methods then return without doing
        /// anything.
        /// </summary>
        private BTA100ModbusRtuMaster _sfcMaster;
        /// <summary>
        /// Running log for the user: every operation appends a new line after Environment.NewLine
        /// rather than replacing the text, so earlier results stay visible.
        /// </summary>
        private string _message;

        private ReactiveCommand _rebootBTLECommand;

        /// <summary>
        /// Holds either the raw reply from GetWorkStatus or one of the two fixed phrases set by
        /// SetWorkStatus after an "OK!" reply.
        /// </summary>
        private string _workStatus;  //工作模式
        private ReactiveCommand _setWorkStatusCommand;
        private ReactiveCommand _getWorkStatusCommand;

        private ReactiveCommand _sysSetSerialCommand;
        private ReactiveCommand _sysSetHardVersionCommand;

        private ReactiveCommand _sysReadCommand;
        /// <summary>
        /// Status words from the last successful system read. These are plain public fields, so
        /// assigning them raises no property-change notification, unlike the properties below.
        /// </summary>
        public ushort SysRunStatus;
        public ushort SysCommStatus;
        public ushort SysCalibStatus;
        public ushort SysConfigStatus;
        private uint _sysProductNumber;   //产品号
        private string _sysDeviceName;  //设备名称
        private string _sysSerial;     //设备序列号
        private string _sysHardVersion;     //硬件版本号
        private string _sysSoftVersion;     //软件版本号
        public ushort SysIsBrarelia;
        /// <summary>
        /// Fixed at seven entries. GetSystemParameters copies into this same array element by
        /// element instead of replacing it.
        /// </summary>
        public ushort[] SysRsv = new ushort[7];

        private ReactiveCommand _readParaCommand;

        private ReactiveCommand _writeParaCommand;

        /// <summary>
        /// Filled by GetParameters with NUL-trimmed text and null until the first successful read;
        /// SetParameters refuses to write while this or the other text properties are null.
        /// </summary>
        private string _btleMac;

        private string _btleVersion;

        private string _deviceMac;
        /// <summary>
        /// Raw 16-bit DAC values, read from the device and written back unchanged; this class
        /// applies no scaling to them.
        /// </summary>
        private ushort _dac4mA;
        private ushort _dac20mA;
        private byte _btleWorkMode;

        private int _btleModeIndex;
        private int _deviceIndex;
        #endregion

        #region Constructors

        public BTA100FactoryViewModel(ModbusRtuDevice modbusDevice, ProductId id)
            : base("Factory", modbusDevice, id)
        {
            // The as-cast yields null instead of throwing when the master is not a
            // BTA100ModbusRtuMaster.
            this._sfcMaster = this.ModbusRtuMaster as BTA100ModbusRtuMaster;

            // The command parameter is the selection string, so the bound view decides which work
            // status is requested.
            SetWorkStatusCommand = ReactiveCommand.CreateFromTask<string>(SetWorkStatus);
            GetWorkStatusCommand = ReactiveCommand.CreateFromTask(GetWorkStatus);

            // Each command created with CreateFromTask reports itself as unable to execute while
            // its task is running, so a second click waits for the first request to finish.
            SysSetSerialCommand = ReactiveCommand.CreateFromTask(SetSystemSerial);
            SysSetHardVersionCommand = ReactiveCommand.CreateFromTask(SetSystemHardversion);
            SysReadCommand = ReactiveCommand.CreateFromTask(GetSystemParameters);

            ReadParaCommand = ReactiveCommand.CreateFromTask(GetParameters);
            WriteParaCommand = ReactiveCommand.CreateFromTask(SetParameters);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Asks the device to switch work status and logs the reply. WorkStatus changes only when
        /// the device answers exactly "OK!"; any other reply is logged and the previous WorkStatus
        /// stays.
        /// </summary>
        public async Task SetWorkStatus(string selection)
        {
            if (_sfcMaster == null)
            {
                return;
            }
            string resp = await _sfcMaster.SetWorkStatus(selection);
            Message += Environment.NewLine + "Set " + selection + "work status " + resp;
            if(resp=="OK!")
            {
                // Only the exact text "factory" maps to the factory phrase. Every other accepted
                // selection is shown as the user work status.
                if(selection== "factory")
                {
                    this.WorkStatus = "Factory work status!";
                }else
                {
                    this.WorkStatus = "User work status!";
                }
            }
        }

        /// <summary>
        /// Shows the device's reply as it comes back, with no mapping to the fixed phrases used by
        /// SetWorkStatus.
        /// </summary>
        public async Task GetWorkStatus()
        {
            if (_sfcMaster != null)
            {
                string resp = await _sfcMaster.GetWorkStatus();
                this.WorkStatus = resp;
                Message += Environment.NewLine + "Work status: " + resp + "!";
            }
        }

        /// <summary>
        /// Sends whatever SysSerial currently holds, whether read from the device or edited by the
        /// user. The boolean result is only logged; nothing is re-read afterwards.
        /// </summary>
        public async Task SetSystemSerial()
        {
            if (await this._sfcMaster.SysSetSerial(SysSerial))
            {
                Message += Environment.NewLine + "Set serial success!";
            }
            else
            {
                Message += Environment.NewLine + "Set serial failed!";
            }
        }

        /// <summary>
        /// Works like SetSystemSerial, but sends SysHardVersion.
        /// </summary>
        public async Task SetSystemHardversion()
        {
            if (await this._sfcMaster.SysSetHardversion(SysHardVersion))
            {
                Message += Environment.NewLine + "Set hardversion success!";
            }
            else
            {
                Message += Environment.NewLine + "Set hardversion failed!";
            }
        }

        /// <summary>
        /// Reads the system parameter block and spreads it over the status fields, the product
        /// number, the text properties and SysRsv.
        /// </summary>
        public async Task GetSystemParameters()
        {
            if (_sfcMaster == null)
            {
                return;
            }
            SysParameter ret = await this._sfcMaster.GetSystemParametersAsync();
            // A null reply counts as failure, and every Sys property keeps its previous value.
            if (ret == null)
            {
                Message += Environment.NewLine + "Read system parameter failed!";
            }
            else
            {
                Message += Environment.NewLine + "Read system parameter success!";

                this.SysRunStatus = ret.RunStatus;
                this.SysCommStatus = ret.CommStatus;
                this.SysCalibStatus = ret.CalibStatus;
                this.SysConfigStatus = ret.ConfigStatus;

                this.SysProductNumber = ret.ProductNumber;

                // The char array becomes a string and is cut at the first NUL. For example,
                // {'B','T','A','\0','\0'} gives "BTA", and an array without a NUL keeps its full
                // length.
                this.SysDeviceName = new string(ret.DeviceName);
                int i = this.SysDeviceName.IndexOf('\0');
                if (i != -1)
                {
                    this.SysDeviceName = this.SysDeviceName.Substring(0, i);
                }

                this.SysSerial = new string(ret.Serial);
                i = this.SysSerial.IndexOf('\0');
                if (i != -1)
                {
                    this.SysSerial = this.SysSerial.Substring(0, i);
                }

                this.SysHardVersion = new string(ret.HardVersion);
                i = this.SysHardVersion.IndexOf('\0');
                if (i != -1)
                {
                    this.SysHardVersion = this.SysHardVersion.Substring(0, i);
                }

                this.SysSoftVersion = new string(ret.SoftVersion);
                i = this.SysSoftVersion.IndexOf('\0');
                if (i != -1)
                {
                    this.SysSoftVersion = this.SysSoftVersion.Substring(0, i);
                }
                this.SysIsBrarelia = ret.IsBrarelia;
                // The loop is bounded by the reply's Rsv length and copies into the existing
                // SysRsv array.
                for(int j = 0; j < ret.Rsv.Length; j++)
                {
                    this.SysRsv[j] = ret.Rsv[j];
                }
            }
        }

        /// <summary>
        /// Reads the device parameter block; on success it fills the text properties, the DAC
        /// values and BTLEWorkMode.
        /// </summary>
        public async Task GetParameters()
        {
            if (_sfcMaster == null)
            {
                return;
            }

            global::torsaTix.Model.BTA100 btleDevice = await this._sfcMaster.GetPara();

            // On a null reply the properties keep their old values, so text properties that were
            // never read stay null and SetParameters stays blocked.
            if (btleDevice == null)
            {
                Message += Environment.NewLine + "Read device parameter failed!";
            }
            else
            {
                Message += Environment.NewLine + "Read device parameter success!";

                // Same NUL cut as in GetSystemParameters, applied to each of the four text fields.
                this.BTLEMac = new string(btleDevice.BTLEMac);
                int i = this.BTLEMac.IndexOf('\0');
                if (i != -1)
                {
                    this.BTLEMac = this.BTLEMac.Substring(0, i);
                }

                this.BTLEVersion = new string(btleDevice.BTLEVersion);
                i = this.BTLEVersion.IndexOf('\0');
                if (i != -1)
                {
                    this.BTLEVersion = this.BTLEVersion.Substring(0, i);
                }

                this.DeviceMac = new string(btleDevice.DeviceMac);
                i = this.DeviceMac.IndexOf('\0');
                if (i != -1)
                {
                    this.DeviceMac = this.DeviceMac.Substring(0, i);
                }

                this.DeviceName = new string(btleDevice.DeviceName);
                i = DeviceName.IndexOf('\0');
                if (i != -1)
                {
                    this.DeviceName = this.DeviceName.Substring(0, i);
                }
                // Numeric fields are copied as-is, with no range check.
                this.DAC4mA = btleDevice.DAC4mA;
                this.DAC20mA = btleDevice.DAC20mA;
                this.BTLEWorkMode = btleDevice.BTLEWorkMode;
            }
        }

        /// <summary>
        /// Builds a fresh BTA100 model from the current property values and sends it in one SetPara
        /// call.
        /// </summary>
        public async Task SetParameters()
        {
            // A new model is used, so any array slot not overwritten below keeps whatever the new
            // model holds.
            global::torsaTix.Model.BTA100 btleDevice = new global::torsaTix.Model.BTA100();

            // ConvertStringToChar is called with the property's own length, so nothing is sent
            // while any text property is still null.
            if (this.BTLEMac == null || this.BTLEVersion == null || this.DeviceMac == null || this.DeviceName == null)
            {
                Message += Environment.NewLine + "Set device parameterfailed! Read device parameter first.";
                return;
            }
            // Copying stops at the shorter of the field and the converted text. A 20-char text
            // into a 16-slot field sends only the first 16 characters, and an 8-char text leaves
            // slots 8 onward as the model built them.
            char[] chars = ModbusUtility.ConvertStringToChar(this.BTLEMac, this.BTLEMac.Length);
            for (int i = 0; i < btleDevice.BTLEMac.Length && i < chars.Length; i++)
            {
                btleDevice.BTLEMac[i] = chars[i];
            }

            chars = ModbusUtility.ConvertStringToChar(this.BTLEVersion, this.BTLEVersion.Length);
            for (int i = 0; i < btleDevice.BTLEVersion.Length && i < chars.Length; i++)
            {
                btleDevice.BTLEVersion[i] = chars[i];
            }

            chars = ModbusUtility.ConvertStringToChar(this.DeviceMac, this.DeviceMac.Length);
            for (int i = 0; i < btleDevice.DeviceMac.Length && i < chars.Length; i++)
            {
                btleDevice.DeviceMac[i] = chars[i];
            }

            chars = ModbusUtility.ConvertStringToChar(this.DeviceName, this.DeviceName.Length);
            for (int i = 0; i < btleDevice.DeviceName.Length && i < chars.Length; i++)
            {
                btleDevice.DeviceName[i] = chars[i];
            }

            // The numeric values are copied last and are not validated here.
            btleDevice.DAC4mA = this.DAC4mA;
            btleDevice.DAC20mA = this.DAC20mA;
            btleDevice.BTLEWorkMode = this.BTLEWorkMode;

            // The boolean result is only logged; properties are not refreshed from the device
            // after the write.
            if (await this._sfcMaster.SetPara(btleDevice))
            {
                Message += Environment.NewLine + "Set device parametersuccess!";
            }
            else
            {
                Message += Environment.NewLine + "Set device parameterfailed!";
            }
        }

        #endregion
        public string Message
        {
            get
            {
                return this._message;
            }
            set
            {
                // RaiseAndSetIfChanged stores the value and raises PropertyChanged only when the
                // new string differs, so appending always notifies.
                this.RaiseAndSetIfChanged(ref this._message, value);
            }
        }

        public ReactiveCommand RebootBTLECommand
        {
            get { return this._rebootBTLECommand; }
            set
            {
                this.RaiseAndSetIfChanged(ref this._rebootBTLECommand, value);
            }
        }

        public string WorkStatus
        {
            get
            {
                return this._workStatus;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this._workStatus, value);
            }
        }

        public ReactiveCommand SetWorkStatusCommand
        {
            get { return this._setWorkStatusCommand; }
            set
            {
                this.RaiseAndSetIfChanged(ref this._setWorkStatusCommand, value);
            }
        }
        public ReactiveCommand GetWorkStatusCommand
        {
            get { return this._getWorkStatusCommand; }
            set
            {
                this.RaiseAndSetIfChanged(ref this._getWorkStatusCommand, value);
            }
        }

        public ReactiveCommand SysSetSerialCommand
        {
            get { return this._sysSetSerialCommand; }
            set
            {
                this.RaiseAndSetIfChanged(ref this._sysSetSerialCommand, value);
            }
        }
        public ReactiveCommand SysSetHardVersionCommand
        {
            get { return this._sysSetHardVersionCommand; }
            set
            {
                this.RaiseAndSetIfChanged(ref this._sysSetHardVersionCommand, value);
            }
        }

        public ReactiveCommand SysReadCommand
        {
            get { return this._sysReadCommand; }
            set
            {
                this.RaiseAndSetIfChanged(ref this._sysReadCommand, value);
            }
        }

        public uint SysProductNumber
        {
            get
            {
                return this._sysProductNumber;
            }
            set
            {
                // Equal values return early and raise no notification.
                if (this._sysProductNumber == value)
                {
                    return;
                }
                this.RaiseAndSetIfChanged(ref this._sysProductNumber, value);
            }
        }
        public string SysDeviceName
        {
            get
            {
                return this._sysDeviceName;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this._sysDeviceName, value);
            }
        }

        public string SysSerial
        {
            get
            {
                return this._sysSerial;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this._sysSerial, value);
            }
        }
        public string SysHardVersion
        {
            get
            {
                return this._sysHardVersion;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this._sysHardVersion, value);
            }
        }
        public string SysSoftVersion
        {
            get
            {
                return this._sysSoftVersion;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this._sysSoftVersion, value);
            }
        }

        // Data
        public ReactiveCommand ReadParaCommand
        {
            get { return this._readParaCommand; }
            set
            {
                this.RaiseAndSetIfChanged(ref this._readParaCommand, value);
            }
        }

        public ReactiveCommand WriteParaCommand
        {
            get { return this._writeParaCommand; }
            set
            {
                this.RaiseAndSetIfChanged(ref this._writeParaCommand, value);
            }
        }

        public string BTLEMac
        {
            get
            {
                return this._btleMac;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this._btleMac, value);
            }
        }

        public string BTLEVersion
        {
            get
            {
                return this._btleVersion;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this._btleVersion, value);
            }
        }

        public string DeviceMac
        {
            get
            {
                return this._deviceMac;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this._deviceMac, value);
            }
        }

        public ushort DAC4mA
        {
            get
            {
                return this._dac4mA;
            }
            set
            {
                // Both DAC setters skip equal values, so re-reading an unchanged device value does
                // not notify bindings.
                if (this._dac4mA == value)
                {
                    return;
                }
                this.RaiseAndSetIfChanged(ref this._dac4mA, value);
            }
        }

        public ushort DAC20mA
        {
            get
            {
                return this._dac20mA;
            }
            set
            {
                if (this._dac20mA == value)
                {
                    return;
                }
                this.RaiseAndSetIfChanged(ref this._dac20mA, value);
            }
        }

        public byte BTLEWorkMode
        {
            get
            {
                return this._btleWorkMode;
            }
            set
            {
                if (this._btleWorkMode == value)
                {
                    return;
                }
                this.RaiseAndSetIfChanged(ref this._btleWorkMode, value);
            }
        }

        public int BTLEModeIndex
        {
            get
            {
                return this._btleModeIndex;
            }
            set
            {
                if (this._btleModeIndex == value)
                {
                    return;
                }
                this.RaiseAndSetIfChanged(ref this._btleModeIndex, value);
            }
        }
        public int DeviceIndex
        {
            get
            {
                return this._deviceIndex;
            }
            set
            {
                if (this._deviceIndex == value)
                {
                    return;
                }
                this.RaiseAndSetIfChanged(ref this._deviceIndex, value);
            }
        }
    }
}
