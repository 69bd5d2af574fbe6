using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MvvmCross.IoC;
using Newtonsoft.Json;
using torsaTix.Modbus;
using torsaTix.Model;
using ReactiveUI;
using ReactiveUI.Legacy;
using System.Timers;

#if __ANDROID__
using torsaTix.Android.AppServices;
#elif __IOS__
using torsaTix.IOS.AppServices;
#elif NETFX_XAML
using torsaTix.PC.AppServices;
using System.IO;
using System.IO.Compression;
using Microsoft.Win32;
#elif USE_XAML
using torsaTix.WP.AppServices;
#endif

namespace torsaTix.PC.ViewModels
{
    internal class SP308FactoryViewModel : ModebusDeviceTabCsvViewModel
    {

        //#SP910 parameter
        private SP910ModbusRtuMaster _sfcMaster;
        public ModbusRtuDevice SP308ModbusDevice;
        public ProductId SP308ID;
        private bool _loaded;

        #region Viewmodels

        private string _message;
        private string _workStatus;

        private ReactiveCommand _setWorkStatusCommand;
        private ReactiveCommand _getWorkStatusCommand;
        private ReactiveCommand _sysSetSerialCommand;
        private ReactiveCommand _sysSetHardVersionCommand;
        private ReactiveCommand _sysSetDeviceNameCommand;
        private ReactiveCommand _sysSetBrareliaFlagCommand;
        private ReactiveCommand _sysSetScreenOffTimeCommand;
        private ReactiveCommand _sysSetPowerOffTimeCommand;
        private ReactiveCommand _sysSetPNCommand;
        private ReactiveCommand _sysReadCommand;
        private ReactiveCommand _sysFactoryDefaultCommand;

        public static ReactiveList<string> LedList { get; set; }
        /* 系统设置-系统参数  */
        public ushort SysRunStatus;
        public ushort SysCommStatus;
        public ushort SysCalibStatus;
        public ushort SysConfigStatus;
        public ushort[] SysRsv = new ushort[7];
        private uint _sysProductNumber;
        private string _sysDeviceName;
        private string _sysSerial;
        private string _sysHardVersion;
        private string _sysSoftVersion;
        public ushort SysIsBrarelia;
        private ushort _sysDeviceType;
        private int _sysDeviceTypeIndex;
        private string _sysParaVersion;
        private ushort _SysScreenOffTime;
        private ushort _SysPowerOffTime;
        public const ushort SysDeviceType_PiaoShui = 0x1111;

        /* SP308   */
        private ushort _ledNum;
        private ReactiveCommand _measureCommand;
        private ReactiveCommand _saveDataCommand;

        /* SP308 DataList*/
        public List<SP308Data> DataList;
        #endregion

        #region constructor

        public SP308FactoryViewModel(ModbusRtuDevice modbusDevice, ProductId id):base("Factory",modbusDevice,id)
        {
            this._sfcMaster = (this.ModbusRtuMaster as SP910ModbusRtuMaster);
            this.SetWorkStatusCommand = ReactiveCommand.CreateFromTask<string>(SetWorkStatus);
            this.GetWorkStatusCommand = ReactiveCommand.CreateFromTask(GetWorkStatus);
            this.SysSetDeviceNameCommand = ReactiveCommand.CreateFromTask(SetSystemDeviceName);
            this.SysSetSerialCommand = ReactiveCommand.CreateFromTask(SetSystemSerial);
            this.SysSetHardVersionCommand = ReactiveCommand.CreateFromTask(SetSystemHardversion);
            this.SysSetPNCommand = ReactiveCommand.CreateFromTask(SetDevicePN);
            this.SysReadCommand = ReactiveCommand.CreateFromTask(GetSystemParameters);
            this.SysFactoryDefaultCommand = ReactiveCommand.CreateFromTask(SetFactoryDefault);
            this.MeasureCommand = ReactiveCommand.CreateFromTask<bool>(Measure);
            this.SaveDataCommand = ReactiveCommand.Create<bool>(SaveDaraAsCsv);
        }

        #endregion




        public async void OnLoaded()
        {
            if (_loaded) return;

            this._loaded = true;
        }


        private int _GetNumFromVersion(string Version, int Index)
        {
            int count = 0;
            int i;

            int nums = 0;
            int b_str = 0;

            for (i = 0; i < Version.Length; i++)
            {
                if ('0' <= Version[i] && Version[i] <= '9')
                {
                    if (count == Index)
                    {
                        nums = nums * 10;
                        nums = nums + Version[i] - '0';
                    }
                    b_str = 1;
                }
                else
                {
                    if (b_str == 1)
                    {
                        if (count == Index)
                        {
                            return nums;
                        }
                        count++;
                    }
                    nums = 0;
                    b_str = 0;
                }
            }
            if ((b_str == 1) && (count == Index)) return nums;
            return -1;
        }
        private int CompareVersions(string Version1, string Version2)
        {
            int Version1NumberAtIndex;
            int Version2NumberAtIndex;
            bool Version1HasMore;
            bool Version2HasMore;
            int ver_index = 0;

            if (Version1 == null) return -1;
            while (true)
            {
                Version1NumberAtIndex = this._GetNumFromVersion(Version1, ver_index);
                if (Version1NumberAtIndex < 0)
                {
                    Version1HasMore = false;
                    Version1NumberAtIndex = 0;
                }
                else
                {
                    Version1HasMore = true;
                }

                Version2NumberAtIndex = this._GetNumFromVersion(Version2, ver_index);
                if (Version2NumberAtIndex < 0)
                {
                    Version2HasMore = false;
                    Version2NumberAtIndex = 0;
                }
                else
                {
                    Version2HasMore = true;
                }
                if (Version1NumberAtIndex > Version2NumberAtIndex)
                {
                    return 1;
                }
                else if (Version1NumberAtIndex < Version2NumberAtIndex)
                {
                    return -1;
                }
                else if ((Version1HasMore == false) && (Version2HasMore == false))
                {
                    return 0;
                }
                ver_index++;
            }
        }

        public async Task RebootBTLEModel()
        {
            if (this._sfcMaster == null) return;
            var res = await _sfcMaster.RebootBTLE();
            if (res)
            {
                Message += Environment.NewLine + "Reboot bluetooth model success!";
                Message += Environment.NewLine + "Please wait for 3~5 seconds!";
            }
            else
            {
                Message += Environment.NewLine + "Reboot bluetooth model failed!";
            }
        }

        public async Task SetWorkStatus(string selection)
        {
            if (this._sfcMaster == null) return;
            var res = await this._sfcMaster.SetWorkStatus(selection);
            Message += Environment.NewLine + "Set " + selection + "work status " + res;
            if (res == "OK!")
            {
                if (selection == "factory")
                {
                    WorkStatus = "Factory work status!";
                }
                else
                {
                    WorkStatus = "User work status!";

                }
            }
        }
        public async Task GetWorkStatus()
        {
            if (this._sfcMaster == null) return;
            var res = await this._sfcMaster.GetWorkStatus();
            WorkStatus = res;
            Message += Environment.NewLine + "Work status: " + res + "!";
        }
        public async Task SetFactoryDefault()
        {
            var res = await _sfcMaster.ParamLoadFactoryDefault();
            Message += Environment.NewLine + "Factory Default " + res + "!";
            if (res == "success")
            {
                await GetWorkStatus();
                await GetSystemParameters();
            }
        }
        public async Task SetDevicePN()
        {
            var pn = this.SysProductNumber;
            var res = await this._sfcMaster.SysSetProductNumber(pn);
            if (res == false)
            {
                Message += Environment.NewLine + "Set device Product Number failed!";
            }
            else
            {
                Message += Environment.NewLine + "Set device Product Number sucess!";
            }
            await GetSystemParameters();
        }

        public async Task SetSystemDeviceName()
        {
            var res= await this._sfcMaster.SysSetDeviceName(this.SysDeviceName);
            if (res)
            {
                Message += Environment.NewLine + "Set device name success!";
            }
            else
            {
                Message += Environment.NewLine + "Set device name failed!";
            }
        }
        public async Task SetSystemSerial()
        {
            var res = await this._sfcMaster.SysSetSerial(this.SysSerial);
            if (res)
            {
                Message += Environment.NewLine + "Set serial success!";
            }
            else
            {
                Message += Environment.NewLine + "Set serial failed!";
            }
        }
        public async Task SetSystemHardversion()
        {
            var res = await this._sfcMaster.SysSetHardversion(this.SysHardVersion);
            if (res)
            {
                Message += Environment.NewLine + "Set hardversion success!";
            }
            else
            {
                Message += Environment.NewLine + "Set hardversion failed!";
            }
        }
        public async Task SetSysScreenOffTime()
        {
            var res = await this._sfcMaster.SetScreenOffTimeAsync(this.SysScreenOffTime);
            Message += Environment.NewLine + "Set screen off time " + res+"!";
        }
        public async Task SetSysPowerOffTime()
        {
            var res = await this._sfcMaster.SetPowerOffTimeAsync(this.SysPowerOffTime);
            Message += Environment.NewLine + "Set power off time " + res + "!";
        }

        public async Task SetSysBrareliaFlag(string isBrarelia)
        {
            bool IsBrareliaBool = false;
            if (isBrarelia == "true") IsBrareliaBool = true;

            var res = await _sfcMaster.SysSetCtFlag(IsBrareliaBool);
            if (IsBrareliaBool)
            {

                if (res)
                    Message += Environment.NewLine + "Set Brarelia flag success!";
                else Message += Environment.NewLine + "Set Brarelia flag failed!";
            }
            else
            {
                if (res)
                    Message += Environment.NewLine + "Clear Brarelia flag success!";
                else Message += Environment.NewLine + "Clear Brarelia flag failed!";
            }
        }
        public async Task<bool> SetSysDeviceType()
        {
            if (this.SysDeviceTypeIndex == 0)
                this.SysDeviceType = 0x0000;
            else if (this.SysDeviceTypeIndex == 1)
                this.SysDeviceType = SysDeviceType_PiaoShui;
            else
                return false;

            var res = await _sfcMaster.SysSP800SetDeviceType(this.SysDeviceType);
            if (res)
                Message += Environment.NewLine + "Set device type success!";
            else Message += Environment.NewLine + "Set device type failed!";
            return res;
        }

        public async Task GetSystemParameters()
        {
            if (_sfcMaster == null) return;
            SysParameter p = await _sfcMaster.GetSystemParametersAsync();

            if (p == null)
                Message += Environment.NewLine + "Read system parameter failed!";
            else
            {
                Message += Environment.NewLine + "Read system parameter success!";
                SysRunStatus = p.RunStatus;
                SysCommStatus = p.CommStatus;
                SysCalibStatus = p.CalibStatus;
                SysConfigStatus = p.ConfigStatus;
                this.SysProductNumber = p.ProductNumber;
                this.SysDeviceName = new string(p.DeviceName);
                int index = this.SysDeviceName.IndexOf('\0');
                if (index != -1) this.SysDeviceName = this.SysDeviceName.Substring(0, index);
                this.SysSerial = new string(p.Serial);
                index = this.SysSerial.IndexOf('\0');
                if (index != -1) this.SysSerial = this.SysSerial.Substring(0, index);
                this.SysHardVersion = new string(p.HardVersion);
                index = this.SysHardVersion.IndexOf('\0');
                if (index != -1) this.SysHardVersion = this.SysHardVersion.Substring(0, index);
                this.SysSoftVersion = new string(p.SoftVersion);
                index = this.SysSoftVersion.IndexOf('\0');
                if (index != -1) this.SysSoftVersion = this.SysSoftVersion.Substring(0, index);
                this.SysIsBrarelia = p.IsBrarelia;
                for (int i = 0; i < p.Rsv.Length; i++)
                {
                    this.SysRsv[i] = p.Rsv[i];
                }
                this.SysDeviceType = this.SysRsv[1];
                if (SysDeviceType == SysDeviceType_PiaoShui)
                    SysDeviceTypeIndex = 1;
                else
                    SysDeviceTypeIndex = 0;

                this.SysParaVersion = this.SysRsv[2].ToString("X4");
            }
            SysScreenOffTime = await _sfcMaster.GetScreenOffTimeAsync();
            SysPowerOffTime = await _sfcMaster.GetPowerOffTimeAsync();

        }

        public async Task<bool> Measure()
        {
            if (this.LedNum > 7)
            {
                this.LedNum = 7;
            }
            var res = await this._sfcMaster.SP308SetLedNum(this.LedNum);
            if (!res)
            {
                Message += Environment.NewLine + "Set Led Num ("+this.LedNum+") failed!";
                return false;
            }
            Message += Environment.NewLine + "Set Led Num (" + this.LedNum + ") success!";
            var resn = await this._sfcMaster.SP308Measure();
            if (!resn)
            {
                Message += Environment.NewLine + "Measure failed!";
                return false;
            }
            Message += Environment.NewLine + "Measure success!";
            await Task.Delay(200);
            var data = await this._sfcMaster.SP308ReadData();
            if (data == null)
            {
                Message += Environment.NewLine + "Read data failed, try again!";
                data = await this._sfcMaster.SP308ReadData();
                if (data == null)
                {
                    Message += Environment.NewLine + "Read data failed!";
                    return false;
                }
            }
            Message += Environment.NewLine + "Read data success!";
            if (this.DataList == null) this.DataList = new List<SP308Data>();
            SP308Data sp308data = new SP308Data();
            sp308data.LedNum = this.LedNum;

            for (int i = 0; i < data.Length; i++)
            {
                if (sp308data.Data == null) sp308data.Data = new ushort[SP308Data.DataNum];
                sp308data.Data[i] = data[i];
            }
            this.DataList.Add(sp308data);
            return true;
        }
        public bool SaveDaraAsCsv()
        {
            Message += Environment.NewLine + "Please wait...";
            Task.Delay(100);
            
            CsvSP308Data csvSp308Data = new CsvSP308Data();
            csvSp308Data.PN = this.SysProductNumber;
            csvSp308Data.SN = this.SysSerial;
            csvSp308Data.MAC = this._sfcMaster.macAddress;
            csvSp308Data.time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

            csvSp308Data.SysDeviceName = SysDeviceName;
            csvSp308Data.SysHardVersion = SysHardVersion;
            csvSp308Data.SysSoftVersion = SysSoftVersion;

            csvSp308Data.PowerOffTime = SysPowerOffTime;
            csvSp308Data.ScreenOffTime = SysScreenOffTime;

            csvSp308Data.DataList = new List<SP308Data>();
            csvSp308Data.DataList = this.DataList;

            var res = CsvSP308DataSave(csvSp308Data);
            if (!res)
            {
                Message += Environment.NewLine + "Data save failed!";
                return res;
            }

            Message += Environment.NewLine + "Data save success!";

            return res;
        }

        #region Data Binding
        public string Message
        {
            get
            {
                return _message;
            }
            set
            {
                if (string.Equals(_message, value, StringComparison.Ordinal))
                    return;
                _message = value;
                this.RaisePropertyChanged(nameof(Message));
            }
        }
        public string WorkStatus
        {
            get
            {
                return _workStatus;
            }
            set
            {
                if (string.Equals(_workStatus, value, StringComparison.Ordinal))
                    return;
                _workStatus = value;
                this.RaisePropertyChanged(nameof(WorkStatus));
            }
        }

        public ReactiveCommand SetWorkStatusCommand
        {
            get
            {
                return _setWorkStatusCommand;
            }
            set
            {
                if (object.Equals(_setWorkStatusCommand, value))
                    return;

                _setWorkStatusCommand = value;
                this.RaisePropertyChanged(nameof(SetWorkStatusCommand));
            }
        }
        public ReactiveCommand GetWorkStatusCommand
        {
            get
            {
                return _getWorkStatusCommand;
            }
            set
            {
                if (object.Equals(_getWorkStatusCommand, value))
                    return;

                _getWorkStatusCommand = value;
                this.RaisePropertyChanged(nameof(GetWorkStatusCommand));
            }
        }

        public ReactiveCommand SysSetSerialCommand
        {
            get
            {
                return _sysSetSerialCommand;
            }
            set
            {
                if (object.Equals(_sysSetSerialCommand, value))
                    return;

                _sysSetSerialCommand = value;
                this.RaisePropertyChanged(nameof(SysSetSerialCommand));
            }
        }

        public ReactiveCommand SysSetHardVersionCommand
        {
            get
            {
                return _sysSetHardVersionCommand;
            }
            set
            {
                if (object.Equals(_sysSetHardVersionCommand, value))
                    return;

                _sysSetHardVersionCommand = value;
                this.RaisePropertyChanged(nameof(SysSetHardVersionCommand));
            }
        }

        public ReactiveCommand SysSetDeviceNameCommand
        {
            get
            {
                return _sysSetDeviceNameCommand;
            }
            set
            {
                if (object.Equals(_sysSetDeviceNameCommand, value))
                    return;

                _sysSetDeviceNameCommand = value;
                this.RaisePropertyChanged(nameof(SysSetDeviceNameCommand));
            }
        }

        public ReactiveCommand SysSetBrareliaFlagCommand
        {
            get
            {
                return _sysSetBrareliaFlagCommand;
            }
            set
            {
                if (object.Equals(_sysSetBrareliaFlagCommand, value))
                    return;

                _sysSetBrareliaFlagCommand = value;
                this.RaisePropertyChanged(nameof(SysSetBrareliaFlagCommand));
            }
        }
        public ReactiveCommand SysSetScreenOffTimeCommand
        {
            get
            {
                return _sysSetScreenOffTimeCommand;
            }
            set
            {
                if (object.Equals(_sysSetScreenOffTimeCommand, value))
                    return;

                _sysSetScreenOffTimeCommand = value;
                this.RaisePropertyChanged(nameof(SysSetScreenOffTimeCommand));
            }
        }
        public ReactiveCommand SysSetPowerOffTimeCommand
        {
            get
            {
                return _sysSetPowerOffTimeCommand;
            }
            set
            {
                if (object.Equals(_sysSetPowerOffTimeCommand, value))
                    return;

                _sysSetPowerOffTimeCommand = value;
                this.RaisePropertyChanged(nameof(SysSetPowerOffTimeCommand));
            }
        }

        public ReactiveCommand SysSetPNCommand
        {
            get
            {
                return _sysSetPNCommand;
            }
            set
            {
                if (object.Equals(_sysSetPNCommand, value))
                    return;

                _sysSetPNCommand = value;
                this.RaisePropertyChanged(nameof(SysSetPNCommand));
            }
        }

        public ReactiveCommand SysReadCommand
        {
            get
            {
                return _sysReadCommand;
            }
            set
            {
                if (object.Equals(_sysReadCommand, value))
                    return;

                _sysReadCommand = value;
                this.RaisePropertyChanged(nameof(SysReadCommand));
            }
        }
        public ReactiveCommand SysFactoryDefaultCommand
        {
            get
            {
                return _sysFactoryDefaultCommand;
            }
            set
            {
                if (object.Equals(_sysFactoryDefaultCommand, value))
                    return;

                _sysFactoryDefaultCommand = value;
                this.RaisePropertyChanged(nameof(SysFactoryDefaultCommand));
            }
        }

        public uint SysProductNumber
        {
            get
            {
                return _sysProductNumber;
            }
            set
            {
                if (_sysProductNumber == value)
                    return;
                _sysProductNumber = value;
                this.RaisePropertyChanged(nameof(SysProductNumber));
            }
        }
        public string SysDeviceName
        {
            get
            {
                return _sysDeviceName;
            }
            set
            {
                if (string.Equals(_sysDeviceName, value, StringComparison.Ordinal))
                    return;
                _sysDeviceName = value;
                this.RaisePropertyChanged(nameof(SysDeviceName));
            }
        }

        public string SysSerial
        {
            get
            {
                return _sysSerial;
            }
            set
            {
                if (string.Equals(_sysSerial, value, StringComparison.Ordinal))
                    return;
                _sysSerial = value;
                this.RaisePropertyChanged(nameof(SysSerial));
            }
        }

        public string SysHardVersion
        {
            get
            {
                return _sysHardVersion;
            }
            set
            {
                if (string.Equals(_sysHardVersion, value, StringComparison.Ordinal))
                    return;
                _sysHardVersion = value;
                this.RaisePropertyChanged(nameof(SysHardVersion));
            }
        }
        public string SysSoftVersion
        {
            get
            {
                return _sysSoftVersion;
            }
            set
            {
                if (string.Equals(_sysSoftVersion, value, StringComparison.Ordinal))
                    return;
                _sysSoftVersion = value;
                this.RaisePropertyChanged(nameof(SysSoftVersion));
            }
        }

        public ushort SysDeviceType
        {
            get
            {
                return _sysDeviceType;
            }
            set
            {
                if (_sysDeviceType == value)
                    return;
                _sysDeviceType = value;
                this.RaisePropertyChanged(nameof(SysDeviceType));
            }
        }

        public int SysDeviceTypeIndex
        {
            get
            {
                return _sysDeviceTypeIndex;
            }
            set
            {
                if (_sysDeviceTypeIndex == value)
                    return;
                _sysDeviceTypeIndex = value;
                this.RaisePropertyChanged(nameof(SysDeviceTypeIndex));
            }
        }
        public string SysParaVersion
        {
            get
            {
                return _sysParaVersion;
            }
            set
            {
                if (string.Equals(_sysParaVersion, value, StringComparison.Ordinal))
                    return;
                _sysParaVersion = value;
                this.RaisePropertyChanged(nameof(SysParaVersion));
            }
        }
        public ushort SysScreenOffTime
        {
            get
            {
                return _SysScreenOffTime;
            }
            set
            {
                if (_SysScreenOffTime == value)
                    return;
                _SysScreenOffTime = value;
                this.RaisePropertyChanged(nameof(SysScreenOffTime));
            }
        }
        public ushort SysPowerOffTime
        {
            get
            {
                return _SysPowerOffTime;
            }
            set
            {
                if (_SysPowerOffTime == value)
                    return;
                _SysPowerOffTime = value;
                this.RaisePropertyChanged(nameof(SysPowerOffTime));
            }
        }

        public ushort LedNum
        {
            get
            {
                return this._ledNum;
            }
            set
            {
                if (this._ledNum == value)
                    return;
                this._ledNum = value;
                this.RaisePropertyChanged(nameof(LedNum));
            }
        }
        /* SP308*/
        public ReactiveCommand MeasureCommand
        {
            get
            {
                return _measureCommand;
            }
            set
            {
                if (object.Equals(_measureCommand, value))
                    return;

                _measureCommand = value;
                this.RaisePropertyChanged(nameof(MeasureCommand));
            }
        }
        public ReactiveCommand SaveDataCommand
        {
            get
            {
                return _saveDataCommand;
            }
            set
            {
                if (object.Equals(_saveDataCommand, value))
                    return;

                _saveDataCommand = value;
                this.RaisePropertyChanged(nameof(SaveDataCommand));
            }
        }
        #endregion


        
    }
    public class SP308Data
    {
        public static int DataNum = 1296;
        public ushort LedNum;
        public ushort[] Data = new ushort[SP308Data.DataNum];
    }
}
