/*
 * Drives a factory setup tab for a Modbus level sensor. Each UI command created in the constructor
 * calls one method of this class, which talks to the device through _sfcMaster (or DatalogMaster
 * for stored logs), copies the reply into change-notifying properties and appends a result line to
 * Message. System identity and timing, sensor parameters and unit, the height-to-volume table,
 * live measurements and stored logs each have a read path, and writable groups have a write path
 * fed from the same properties. Volume rows are edited locally in VolumeList and reach the device
 * only through SetVolumeList. Logs are read in blocks of up to five, published over the messenger
 * and kept for CSV export.
 */
using MvvmCross.IoC;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using ReactiveUI;
using ReactiveUI.Legacy;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using torsaTix.Modbus;
using torsaTix.Model;
using torsaTix.Shared.Message;

namespace torsaTix.PC.ViewModels
{
    public class PressLevelSensorFactoryViewModel : ModebusDeviceTabCsvViewModel
    {
        /// <summary>
        /// Only wires commands and builds the log reader. No device traffic happens here; the first
        /// reads run in OnLoaded.
        /// </summary>
        public PressLevelSensorFactoryViewModel(ModbusRtuDevice modbusDevice, ProductId id) : base("Factory", modbusDevice, id)
        {
            // The as-cast yields null instead of throwing when the base's master is some other
            // type, and that null is kept for the life of the view model.
            _sfcMaster = ModbusRtuMaster as LevelModbusBleMaster;
            // Commands created with CreateFromTask<bool> expose the method's bool result as their
            // output, while the others complete with no value.
            SysReadCommand = ReactiveCommand.CreateFromTask<bool>(() => GetSystemParameters());
            SysSetSerialCommand = ReactiveCommand.CreateFromTask(SetSystemSerial);

            SysSetDeviceNameCommand = ReactiveCommand.CreateFromTask<bool>(() => SetSystemDeviceName());
            SysSetScreenOffTimeCommand = ReactiveCommand.CreateFromTask(() => SetSysScreenOffTime());
            SysSetPowerOffTimeCommand = ReactiveCommand.CreateFromTask(() => SetSysPowerOffTime());

            SysSetmACommand = ReactiveCommand.CreateFromTask(() => SetmA());
            SysCancelmACommand = ReactiveCommand.CreateFromTask(() => CancelmA());
            SetTimeCommand = ReactiveCommand.CreateFromTask(() => SetSysTime());

            SysRestoreFactoryCommand = ReactiveCommand.CreateFromTask(() => SysRestorFactoryPara());
            SysSetFactoryParaCommand = ReactiveCommand.CreateFromTask(() => SysSetFactoryPara());

            SysSetPNLSP100Command = ReactiveCommand.CreateFromTask<bool>(() => SetLSP100PN());
            SysSetPNLSP200Command = ReactiveCommand.CreateFromTask<bool>(() => SetLSP200PN());
            SysSetPNLSP300Command = ReactiveCommand.CreateFromTask<bool>(() => SetLSP300PN());
            SysSetPNLSP101Command = ReactiveCommand.CreateFromTask<bool>(() => SetLSP101PN());
            SysSetPNLSP201Command = ReactiveCommand.CreateFromTask<bool>(() => SetLSP201PN());
            SysSetPNLSP301Command = ReactiveCommand.CreateFromTask<bool>(() => SetLSP301PN());

            // Built with Create rather than CreateFromTask, so the command's own result is the
            // Task<bool> returned by SaveParaAsCsv.
            ParaSaveAsCsvCommand = ReactiveCommand.Create(() => { return SaveParaAsCsv(); });

            // GetSensorParameters already returns Task. The as-cast only changes the static type,
            // so the command still waits for the whole read.
            ReadCommand = ReactiveCommand.CreateFromTask(() => { return GetSensorParameters() as Task; });
            WriteCommand = ReactiveCommand.CreateFromTask(() => SetSensorParameters());
            SetUnitCommand = ReactiveCommand.CreateFromTask(() => SetUnitFlag());

            PVClearCommand = ReactiveCommand.CreateFromTask<bool>(() => PVClear());

            ReadVolumeInfoCommand = ReactiveCommand.CreateFromTask<bool>(() => GetVolumeListinfo());
            ReadVolumeListCommand = ReactiveCommand.CreateFromTask<bool>(() => GetVolumeList());
            WriteVolumeListCommand = ReactiveCommand.CreateFromTask<bool>(() => SetVolumeList());
            EnableVolumeListCommand = ReactiveCommand.CreateFromTask(() => SetVolumeListEnableFlag());
            // VolumeList starts empty rather than null, so VolumeListAddOne and SetVolumeList can
            // run before any read; GetVolumeList clears and refills this same instance.
            VolumeList = new ReactiveList<VolumeListItem>();

            ReadMeasureInfoCommand = ReactiveCommand.CreateFromTask(() => GetMeasureInfo());

            // Built from the device's own master rather than from _sfcMaster, so the log commands
            // do not depend on the cast above succeeding.
            DatalogMaster = new CorrosionLevelDatalogMaster(modbusDevice.ModbusRtuMaster, id);
            ReadDatalogInfoCommand = ReactiveCommand.CreateFromTask(() => ReadDatalogInfo());
            ReadAllLogCommand = ReactiveCommand.CreateFromTask(() => ReadAllDatalog());
            ReadPartLogCommand = ReactiveCommand.CreateFromTask(() => ReadPartDatalog());
            // SaveDatalogCsvFile is synchronous, so the export runs to the end when the command
            // executes.
            SaveDataLogCommand = ReactiveCommand.Create(() => SaveDatalogCsvFile());
        }

        /// <summary>
        /// Runs the start-up reads once per instance: system parameters, then sensor parameters,
        /// then the clock is pushed to the device. Being async void, it cannot be awaited, and an
        /// exception from any step does not reach the caller.
        /// </summary>
        public async void OnLoaded()
        {
            if (!_loaded)
            {
                // Set before the first await, so a second call while the reads are still pending
                // returns at once instead of starting a second round.
                _loaded = true;
                await GetSystemParameters();
                await GetSensorParameters();
                await SetSysTime();
            }
        }

        /// <summary>
        /// Sends SysDeviceName as it currently stands and returns the device's success flag. The
        /// SetLSPxxxPN methods assign SysDeviceName first and use this result to decide whether to
        /// reread.
        /// </summary>
        public async Task<bool> SetSystemDeviceName()
        {
            bool r = await _sfcMaster.SysSetDeviceName(SysDeviceName);
            if (r)
            {
                Message += System.Environment.NewLine + ("Set device name success!");
            }
            else
            {
                Message += System.Environment.NewLine + ("Set device name failed!");
            }
            return r;
        }

        /// <summary>
        /// Writes SysSerial, whether last read or typed in; the outcome is only reported in Message
        /// and nothing is reread.
        /// </summary>
        public async Task SetSystemSerial()
        {
            if (await _sfcMaster.SysSetSerial(SysSerial))
            {
                Message += System.Environment.NewLine + ("Set serial success!");
            }
            else
            {
                Message += System.Environment.NewLine + ("Set serial failed!");
            }
        }

        public async Task SetSystemHardversion()
        {
            if (await _sfcMaster.SysSetHardversion(SysHardVersion))
            {
                Message += System.Environment.NewLine + ("Set hardversion success!");
            }
            else
            {
                Message += System.Environment.NewLine + ("Set hardversion failed!");
            }
        }

        /// <summary>
        /// No time value is passed from here, so the date and time sent are chosen inside the
        /// master's SetSystemDateTime.
        /// </summary>
        public async Task SetSysTime()
        {
            if (await _sfcMaster.SetSystemDateTime())
            {
                Message += System.Environment.NewLine + ("Set Date&Time success!");
            }
            else
            {
                Message += System.Environment.NewLine + ("Set Date&Time failed!");
            }
        }

        /// <summary>
        /// Only reports the result. Neither this nor SysRestorFactoryPara rereads system or sensor
        /// values, so the displayed values stay as last read until a read command runs.
        /// </summary>
        public async Task SysSetFactoryPara()
        {
            if (await _sfcMaster.SysSetFactoryPara())
            {
                Message += System.Environment.NewLine + ("Set Parameter as factory success!");
            }
            else
            {
                Message += System.Environment.NewLine + ("Set Parameter as factory failed!");
            }
        }

        /// <summary>
        /// The device may change its values, but the properties here keep their old contents until
        /// GetSystemParameters or GetSensorParameters runs again.
        /// </summary>
        public async Task SysRestorFactoryPara()
        {
            if (await _sfcMaster.SysRestoryFactoryPara())
            {
                Message += System.Environment.NewLine + ("Restore factory parameter success!");
            }
            else
            {
                Message += System.Environment.NewLine + ("Restore factory parameter failed!");
            }
        }

        /// <summary>
        /// DACmA is sent as typed, with no range check in this method, so any limit is left to the
        /// master and the device.
        /// </summary>
        public async Task SetmA()
        {
            if (await _sfcMaster.SetmAAsync(DACmA))
            {
                Message += System.Environment.NewLine + ("Set 4~20mA success!");
            }
            else
            {
                Message += System.Environment.NewLine + ("Set 4~20mA failed!");
            }
        }

        public async Task CancelmA()
        {
            if (await _sfcMaster.CancelmAAsync())
            {
                Message += System.Environment.NewLine + ("Cancel 4~20mA success!");
            }
            else
            {
                Message += System.Environment.NewLine + ("Cancel 4~20mA failed!");
            }
        }

        /// <summary>
        /// Writes the product number and, on success only, rereads the system block, so
        /// SysProductNumber and the series visibility follow the device. On failure the displayed
        /// values are left unchanged.
        /// </summary>
        public async Task<bool> SetPNNumber(uint PN)
        {
            if (await _sfcMaster.SysSetProductNumber(PN))
            {
                Message += System.Environment.NewLine + ("Set PN success!");
                await GetSystemParameters();
                return true;
            }
            else
            {
                Message += System.Environment.NewLine + ("Set PN failed!");
                return false;
            }
        }

        /// <summary>
        /// Asks for confirmation, then writes a fixed product number followed by the matching
        /// device name. It returns false only when the user answers No; once confirmed it returns
        /// true whatever the writes gave, so the outcome shows only in Message.
        /// </summary>
        public async Task<bool> SetLSP100PN()
        {
            uint PN = 0;
            var confirm = System.Windows.MessageBox.Show("Set device as LSP-100?", "Confirm Message", MessageBoxButton.YesNo);
            if (confirm == MessageBoxResult.No)
            {
                return false;
            }
            PN = 0x000D2F5;
            bool r = await SetPNNumber(PN);
            if (r)
            {
                SysDeviceName = "LSP-100";
                // Runs only after the PN write succeeded, so a failed PN write leaves both the
                // device name and SysDeviceName untouched.
                r = await SetSystemDeviceName();
            }
            if (r)
            {
                // On full success this is the second system reread, after the one inside
                // SetPNNumber.
                await GetSystemParameters();
            }
            return true;
        }

        /// <summary>
        /// Same flow as SetLSP100PN, differing only in the product number constant and the device
        /// name string.
        /// </summary>
        public async Task<bool> SetLSP200PN()
        {
            uint PN = 0;
            var confirm = System.Windows.MessageBox.Show("Set device as LSP-200?", "Confirm Message", MessageBoxButton.YesNo);
            if (confirm == MessageBoxResult.No)
            {
                return false;
            }
            PN = 0x000D2F9;
            bool r = await SetPNNumber(PN);
            if (r)
            {
                SysDeviceName = "LSP-200";
                r = await SetSystemDeviceName();
            }
            if (r)
            {
                await GetSystemParameters();
            }
            return true;
        }

        /// <summary>
        /// Same flow as SetLSP100PN, differing only in the product number constant and the device
        /// name string.
        /// </summary>
        public async Task<bool> SetLSP300PN()
        {
            uint PN = 0;
            var confirm = System.Windows.MessageBox.Show("Set device as LSP-300?", "Confirm Message", MessageBoxButton.YesNo);
            if (confirm == MessageBoxResult.No)
            {
                return false;
            }
            PN = 0x000D2FA;
            bool r = await SetPNNumber(PN);
            if (r)
            {
                SysDeviceName = "LSP-300";
                r = await SetSystemDeviceName();
            }
            if (r)
            {
                await GetSystemParameters();
            }
            return true;
        }

        /// <summary>
        /// Same flow as SetLSP100PN, differing only in the product number constant and the device
        /// name string.
        /// </summary>
        public async Task<bool> SetLSP101PN()
        {
            uint PN = 0;
            var confirm = System.Windows.MessageBox.Show("Set device as LSP-101?", "Confirm Message", MessageBoxButton.YesNo);
            if (confirm == MessageBoxResult.No)
            {
                return false;
            }
            PN = 0x000D2FC;
            bool r = await SetPNNumber(PN);
            if (r)
            {
                SysDeviceName = "LSP-101";
                r = await SetSystemDeviceName();
            }
            if (r)
            {
                await GetSystemParameters();
            }
            return true;
        }

        /// <summary>
        /// Same flow as SetLSP100PN, differing only in the product number constant and the device
        /// name string.
        /// </summary>
        public async Task<bool> SetLSP201PN()
        {
            uint PN = 0;
            var confirm = System.Windows.MessageBox.Show("Set device as LSP-201?", "Confirm Message", MessageBoxButton.YesNo);
            if (confirm == MessageBoxResult.No)
            {
                return false;
            }
            PN = 0x000D2FD;
            bool r = await SetPNNumber(PN);
            if (r)
            {
                SysDeviceName = "LSP-201";
                r = await SetSystemDeviceName();
            }
            if (r)
            {
                await GetSystemParameters();
            }
            return true;
        }

        /// <summary>
        /// Same flow as SetLSP100PN, differing only in the product number constant and the device
        /// name string.
        /// </summary>
        public async Task<bool> SetLSP301PN()
        {
            uint PN = 0;
            var confirm = System.Windows.MessageBox.Show("Set device as LSP-301?", "Confirm Message", MessageBoxButton.YesNo);
            if (confirm == MessageBoxResult.No)
            {
                return false;
            }
            PN = 0x000D2FE;
            bool r = await SetPNNumber(PN);
            if (r)
            {
                SysDeviceName = "LSP-301";
                r = await SetSystemDeviceName();
            }
            if (r)
            {
                await GetSystemParameters();
            }
            return true;
        }

        /// <summary>
        /// Reads the system block, then the two timing values, into properties. It returns false
        /// only when the master is missing or the system block read fails; failed timing reads are
        /// reported in Message but still return true, which SaveParaAsCsv treats as success.
        /// </summary>
        public async Task<bool> GetSystemParameters()
        {
            if (_sfcMaster == null)
            {
                return false;
            }

            SysParameter p = await _sfcMaster.GetSystemParametersAsync();
            if (p == null)
            {
                Message += System.Environment.NewLine + ("Read system parameter failed!");
                return false;
            }
            else
            {
                Message += System.Environment.NewLine + ("Read system parameter success!");

                SysRunStatus = p.RunStatus;
                SysCommStatus = p.CommStatus;
                SysCalibStatus = p.CalibStatus;
                SysConfigStatus = p.ConfigStatus;
                SysProductNumber = p.ProductNumber;
                // The raw number is cast to ProductId to choose the visible control group: a
                // 100-series match shows only IsLSP100Series, a 101-series match shows only
                // IsLSP101Series, and a number matching neither test hides both.
                ProductId prodID = ProductId.Error;
                prodID = (ProductId)(p.ProductNumber);
                if (prodID.IsLSP100Series())
                {
                    IsLSP100Series = Visibility.Visible;
                    IsLSP101Series = Visibility.Hidden;
                }
                else if (prodID.IsLSP101Series())
                {
                    IsLSP100Series = Visibility.Hidden;
                    IsLSP101Series = Visibility.Visible;
                }
                else
                {
                    IsLSP100Series = Visibility.Hidden;
                    IsLSP101Series = Visibility.Hidden;
                }

                // The device strings come as fixed char arrays that may carry trailing NULs, so
                // each is cut at its first '\0'. For example, {'A','B','\0','\0'} gives "AB", and
                // an array without a NUL is kept whole.
                SysDeviceName = new string(p.DeviceName);
                int pIndex = SysDeviceName.IndexOf('\0');
                if (pIndex != -1)
                {
                    SysDeviceName = SysDeviceName.Substring(0, pIndex);
                }
                SysSerial = new string(p.Serial);
                pIndex = SysSerial.IndexOf('\0');
                if (pIndex != -1)
                {
                    SysSerial = SysSerial.Substring(0, pIndex);
                }
                SysHardVersion = new string(p.HardVersion);
                pIndex = SysHardVersion.IndexOf('\0');
                if (pIndex != -1)
                {
                    SysHardVersion = SysHardVersion.Substring(0, pIndex);
                }
                SysSoftVersion = new string(p.SoftVersion);
                pIndex = SysSoftVersion.IndexOf('\0');
                if (pIndex != -1)
                {
                    SysSoftVersion = SysSoftVersion.Substring(0, pIndex);
                }
                SysIsBrarelia = p.IsBrarelia;

                // Copies element by element into the existing 7-slot SysRsv array, so the array
                // instance held by SysRsv never changes.
                for (int i = 0; i < p.Rsv.Length; i++)
                {
                    SysRsv[i] = p.Rsv[i];
                }
            }

            // A timing value of 0 is taken as a failed read, and the property keeps its old value.
            // The screen-off time is read only after a nonzero power-off time.
            ushort timeTemp = await _sfcMaster.GetPowerOffTimeAsync();
            if (timeTemp != 0)
            {
                SysPowerOffTime = timeTemp;
                Message += System.Environment.NewLine + ("Read power off time success!");
                timeTemp = await _sfcMaster.GetScreenOffTimeAsync();
                if (timeTemp != 0)
                {
                    SysScreenOffTime = timeTemp;
                    Message += System.Environment.NewLine + ("Read screen off time success!");
                    timeTemp = await _sfcMaster.GetScreenOffTimeAsync();
                }
            }
            else
            {
                Message += System.Environment.NewLine + ("Read power off time failed!");
            }
            // Reached after any successful system block read, whatever the two timing reads
            // returned.
            return true;
        }

        /// <summary>
        /// Sends SysScreenOffTime. Whatever string the master returns is placed between the message
        /// prefix and the closing '!'.
        /// </summary>
        public async Task SetSysScreenOffTime()
        {
            if (_sfcMaster == null)
            {
                return;
            }
            string str = await _sfcMaster.SetScreenOffTimeAsync(SysScreenOffTime);
            Message += System.Environment.NewLine + ("Set screen off time " + str + "!");
        }

        public async Task SetSysPowerOffTime()
        {
            if (_sfcMaster == null)
            {
                return;
            }
            string str = await _sfcMaster.SetPowerOffTimeAsync(SysPowerOffTime);
            Message += System.Environment.NewLine + ("Set power off time " + str + "!");
        }

        /// <summary>
        /// Builds one CSV record from fresh reads. The system block is reread first, and the sensor
        /// block is read straight from the device into para without updating this view model's
        /// properties. The method returns whatever CsvLSP100ParaSave returns.
        /// </summary>
        public async Task<bool> SaveParaAsCsv()
        {
            bool sysPara = await GetSystemParameters();
            if (sysPara == false)
            {
                Message += System.Environment.NewLine + ("Get system parameters failed!");
                return false;
            }
            PressLevelSensorParameters para = await _sfcMaster.GetPressParameters();
            if (para == null)
            {
                Message += System.Environment.NewLine + ("Get device parameters failed!");
                return false;
            }
            CsvLSP100Para csvPara = new CsvLSP100Para();
            csvPara.PN = SysProductNumber;
            csvPara.SN = SysSerial;
            csvPara.MAC = _sfcMaster.macAddress;
            // Local time, in yyyy-MM-dd HH:mm:ss form, marks when the export was made rather than
            // any device time.
            csvPara.time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            csvPara.SysDeviceName = SysDeviceName;
            csvPara.SysHardVersion = SysHardVersion;
            csvPara.SysSoftVersion = SysSoftVersion;
            // These two come from the view model as last set by GetSensorParameters, not from the
            // fresh para read just above.
            csvPara.PowerOffTime = PowerOffTime;
            csvPara.ScreenOffTime = ScreenOffTime;
            csvPara.Para = para;
            bool rst = CsvLSP100ParaSave(csvPara);
            if (rst == false)
            {
                Message += System.Environment.NewLine + ("Parameters save failed!");
            }
            else
            {
                Message += System.Environment.NewLine + ("Parameters save success!");
            }
            return rst;
        }

        /// <summary>
        /// Copies the sensor block into properties. A null reply only adds a failure line and
        /// leaves every property unchanged. With no return value, callers such as OnLoaded and
        /// ReadCommand cannot tell a failure apart from success.
        /// </summary>
        public async Task GetSensorParameters()
        {
            if (_sfcMaster == null)
            {
                return;
            }
            PressLevelSensorParameters p = await _sfcMaster.GetPressParameters();
            if (p == null)
            {
                Message += System.Environment.NewLine + ("Read sensor parameters failed!");
            }
            else
            {
                Message += System.Environment.NewLine + ("Read sensor parameters success!");
                Height = p.Height;
                SectionalArea = p.SectionalArea;
                BucketMaxHeight = p.BucketMaxHeight;
                BucketMinHeight = p.BucketMinHeight;
                Temperature = p.Temperature;
                Density = p.Density;
                Hex4mA = p.Hex4mA;
                Hex20mA = p.Hex20mA;
                MeasurePeriod = p.MeasurePeriod;
                BTLEMac = new string(p.BTLEMac);
                int pIndex = BTLEMac.IndexOf('\0');
                if (pIndex != -1)
                {
                    BTLEMac = BTLEMac.Substring(0, pIndex);
                }
                BTLEVersion = new string(p.BTLEVersion);
                pIndex = BTLEVersion.IndexOf('\0');
                if (pIndex != -1)
                {
                    BTLEVersion = BTLEVersion.Substring(0, pIndex);
                }
                BTLEWorkMode = p.GetBTLEWorkMode();
                bBTLEWorkMode = p.BTLEWorkMode;
                // Maps the raw flag to the selector: Unit_Flag_m_L gives 1, Unit_Flag_cm_L gives
                // 2, and anything else, Unit_Flag_Inch_Gal included, gives 0. An unknown flag
                // therefore shows as index 0, and a later SetUnitFlag would send
                // Unit_Flag_Inch_Gal.
                UnitFlag = p.UnitFlag;
                if (UnitFlag == Unit_Flag_m_L)
                {
                    UnitFlagIndex = 1;
                }
                else if (UnitFlag == Unit_Flag_cm_L)
                {
                    UnitFlagIndex = 2;
                }
                else
                {
                    UnitFlagIndex = 0;
                }
                LogPeriod = p.LogPeriod;
                ScreenOffTime = p.ScreenOffTime;
                PowerOffTime = p.PowerOffTime;
            }
        }

        /// <summary>
        /// Builds a parameter block from the edited properties and sends it whole. The BLE fields
        /// and UnitFlag are not part of the block.
        /// </summary>
        public async Task SetSensorParameters()
        {
            PressLevelSensorParameters para = new PressLevelSensorParameters();
            para.Height = Height;
            para.Temperature = Temperature;
            para.SectionalArea = SectionalArea;
            para.BucketMaxHeight = BucketMaxHeight;
            para.BucketMinHeight = BucketMinHeight;
            para.Density = Density;
            para.Hex4mA = Hex4mA;
            para.Hex20mA = Hex20mA;
            para.MeasurePeriod = MeasurePeriod;
            para.LogPeriod = LogPeriod;
            para.ScreenOffTime = ScreenOffTime;
            para.PowerOffTime = PowerOffTime;

            bool ret = await _sfcMaster.SetPressParameters(para);
            if (ret)
            {
                Message += System.Environment.NewLine + ("Set sensor parameters success!");
                // The unit goes in a separate write only after the block write succeeds, so a
                // failed block write also skips the unit.
                await SetUnitFlag();
            }
            else
            {
                Message += System.Environment.NewLine + ("Set sensor parameters failed!");
            }
        }

        /// <summary>
        /// Maps the selector back to a flag (0 to Unit_Flag_Inch_Gal, 1 to Unit_Flag_m_L, 2 to
        /// Unit_Flag_cm_L) and sends it. An index outside 0 to 2 leaves UnitFlag as last read or
        /// set, and that value is sent.
        /// </summary>
        public async Task SetUnitFlag()
        {
            if (UnitFlagIndex == 0)
            {
                UnitFlag = Unit_Flag_Inch_Gal;
            }
            else if (UnitFlagIndex == 1)
            {
                UnitFlag = Unit_Flag_m_L;
            }
            else if (UnitFlagIndex == 2)
            {
                UnitFlag = Unit_Flag_cm_L;
            }

            if (await _sfcMaster.PressSetUnitFlag(UnitFlag))
            {
                Message += System.Environment.NewLine + ("Set Unit success!");
            }
            else
            {
                Message += System.Environment.NewLine + ("Set Unit failed!");
            }
        }

        /// <summary>
        /// Returns the master's result. Nothing is reread afterwards, so the Measure properties
        /// keep their last values until GetMeasureInfo runs.
        /// </summary>
        public async Task<bool> PVClear()
        {
            bool ret = await _sfcMaster.LSP100PressSensorPVClear();
            if (ret == false)
            {
                Message += System.Environment.NewLine + ("PV clear failed!");
                return false;
            }
            Message += System.Environment.NewLine + ("PV clear success!");
            return true;
        }

        /// <summary>
        /// Only this exact value read from the device counts as enabled; any other value, 0
        /// included, is shown as Disable. SetVolumeListEnableFlag toggles between this value and 0.
        /// </summary>
        public const ushort VolumeEnableFlag = 0x5AA5;
        /// <summary>
        /// Local copy of the enable word. GetVolumeListinfo sets it from the device, and
        /// SetVolumeListEnableFlag changes it before each write.
        /// </summary>
        public ushort VolumeListEnable;

        string _SVolumeEnable;
        /// <summary>
        /// Like every property here, the setter returns early on an equal value, so PropertyChanged
        /// fires only on a real change.
        /// </summary>
        public string SVolumeEnable
        {
            get { return _SVolumeEnable; }
            set { if (String.Equals(_SVolumeEnable, value)) return;  _SVolumeEnable = value; this.RaisePropertyChanged(nameof(SVolumeEnable)); }
        }

        /// <summary>
        /// Always set to the opposite of SVolumeEnable, naming the action a click would take.
        /// </summary>
        string _SEnableVolumeButtontContent = "Enable";
        public string SEnableVolumeButtontContent
        {
            get { return _SEnableVolumeButtontContent; }
            set { if (String.Equals(_SEnableVolumeButtontContent, value)) return; _SEnableVolumeButtontContent = value; this.RaisePropertyChanged(nameof(SEnableVolumeButtontContent)); }
        }

        ushort _VolumeListItemNum;
        public ushort VolumeListItemNum
        { get { return _VolumeListItemNum; } set { if (_VolumeListItemNum == value) return; _VolumeListItemNum = value; this.RaisePropertyChanged(nameof(VolumeListItemNum)); } }

        /// <summary>
        /// Rows shown in the grid, numbered from 1 in No. Each edit method rebuilds the list from
        /// VolumeListTable, so the numbering stays contiguous.
        /// </summary>
        ReactiveList<VolumeListItem> _VolumeList;
        public ReactiveList<VolumeListItem> VolumeList
        { get { return _VolumeList; } set { if (Object.Equals(VolumeList, value)) return; _VolumeList = value; this.RaisePropertyChanged(nameof(VolumeList)); } }

        /// <summary>
        /// Array form of the rows, used for device writes. Edits replace the whole array rather
        /// than resizing it, and deleting the last row sets it to null.
        /// </summary>
        public LeveleSensorVolumeListItem[] VolumeListTable;//In memory
        ReactiveCommand _ReadVolumeInfoCommand;
        public ReactiveCommand ReadVolumeInfoCommand
        {
            get { return _ReadVolumeInfoCommand; }
            set { if (Object.Equals(_ReadVolumeInfoCommand, value)) return;  _ReadVolumeInfoCommand = value; this.RaisePropertyChanged(nameof(ReadVolumeInfoCommand)); }
        }
        ReactiveCommand _EnableVolumeListCommand;
        public ReactiveCommand EnableVolumeListCommand
        {
            get { return _EnableVolumeListCommand; }
            set { if (Object.Equals(_EnableVolumeListCommand, value)) return;  _EnableVolumeListCommand = value; this.RaisePropertyChanged(nameof(EnableVolumeListCommand)); }
        }

        ReactiveList<VolumeListItem> _ColorimetryDefaultMethodList;
        public ReactiveList<VolumeListItem> ColorimetryDefaultMethodList
        {
            get { return _ColorimetryDefaultMethodList; }
            set { if (Object.Equals(ColorimetryDefaultMethodList, value)) return; _ColorimetryDefaultMethodList = value; this.RaisePropertyChanged(nameof(ColorimetryDefaultMethodList)); }
        }

        ReactiveCommand _ReadVolumeListCommand;
        public ReactiveCommand ReadVolumeListCommand
        {
            get { return _ReadVolumeListCommand; }
            set { if (Object.Equals(_ReadVolumeListCommand, value)) return; _ReadVolumeListCommand = value; this.RaisePropertyChanged(nameof(ReadVolumeListCommand)); }
        }

        ReactiveCommand _WriteVolumeListCommand;
        public ReactiveCommand WriteVolumeListCommand
        {
            get { return _WriteVolumeListCommand; }
            set { if (Object.Equals(_WriteVolumeListCommand, value)) return; _WriteVolumeListCommand = value; this.RaisePropertyChanged(nameof(WriteVolumeListCommand)); }
        }

        ReactiveCommand _VolumeListAddOneCommand;
        public ReactiveCommand VolumeListAddOneCommand
        {
            get { return _VolumeListAddOneCommand; }
            set { if (Object.Equals(_VolumeListAddOneCommand, value)) return; _VolumeListAddOneCommand = value; this.RaisePropertyChanged(nameof(VolumeListAddOneCommand)); }
        }
        ReactiveCommand _VolumeListDeleteOneCommand;
        public ReactiveCommand VolumeListDeleteOneCommand
        {
            get { return _VolumeListDeleteOneCommand; }
            set { if (Object.Equals(_VolumeListDeleteOneCommand, value)) return; _VolumeListDeleteOneCommand = value; this.RaisePropertyChanged(nameof(VolumeListDeleteOneCommand)); }
        }

        /// <summary>
        /// Toggles the enable word and writes it. VolumeListEnable changes before the write, so it
        /// holds the new value even when the write fails; only a successful write is followed by
        /// GetVolumeListinfo, which reloads the flag and both texts.
        /// </summary>
        public async Task SetVolumeListEnableFlag()
        {
            string str;
            if (VolumeListEnable == VolumeEnableFlag)
            {
                VolumeListEnable = 0;
                str = "Disable";
            }
            else
            {
                VolumeListEnable = VolumeEnableFlag;
                str = "Enable";
            }
            bool ret = await _sfcMaster.SetVolumeListEnableFlag(VolumeListEnable);
            if (ret)
            {
                Message += System.Environment.NewLine + (str + "volume list success!");
                await GetVolumeListinfo();
            }
            else
            {
                Message += System.Environment.NewLine + (str + "volume list failed!");
            }
        }

        public async Task<bool> GetVolumeListinfo()
        {
            // Element 0 of the reply is the enable word and element 1 is the row count. A null
            // reply leaves all four related properties unchanged.
            ushort[] temp = await _sfcMaster.GetVolumeListInfo();
            if (temp != null)
            {
                VolumeListEnable = temp[0];
                if (VolumeListEnable == VolumeEnableFlag)
                {
                    SVolumeEnable = "Enable";
                    SEnableVolumeButtontContent = "Disable";
                }
                else
                {
                    SVolumeEnable = "Disable";
                    SEnableVolumeButtontContent = "Enable";
                }
                VolumeListItemNum = temp[1];
                Message += System.Environment.NewLine + ("Get volume list information success!");
                return true;
            }
            else
            {
                Message += System.Environment.NewLine + ("Get volume list information failed!");
                return false;
            }
        }

        /// <summary>
        /// Refreshes the row count, then fetches one row per request from index 0 upward; for
        /// example, a count of 3 makes the requests (0,1), (1,1) and (2,1). Both collections are
        /// reset before the loop, so an early failure leaves only the rows fetched so far.
        /// </summary>
        public async Task<bool> GetVolumeList()
        {
            if (false == await GetVolumeListinfo())
            {
                return false;
            }
            // Sized from the count just read. With a count of 0 the loop is skipped, both
            // collections end empty, and the method returns true.
            VolumeListTable = new LeveleSensorVolumeListItem[VolumeListItemNum];
            VolumeList.Clear();
            for (int i = 0; i < VolumeListItemNum; i++)
            {
                LeveleSensorVolumeListItem[] temp = await _sfcMaster.GetVolumeList(i, 1);
                if (temp == null)
                {
                    Message += System.Environment.NewLine + ("Read volume list failed!");
                    return false;
                }
                VolumeListTable[i] = new LeveleSensorVolumeListItem();
                // Only the first element of each reply is kept, replacing the placeholder object
                // made on the line above.
                VolumeListTable[i] = temp[0];

                VolumeListItem item1 = new VolumeListItem();
                {
                    item1.No = i + 1;
                    item1.Height = VolumeListTable[i].Height;
                    item1.Volume = VolumeListTable[i].Volume;
                }
                VolumeList.Add(item1);
            }
            Message += System.Environment.NewLine + ("Read volume list success!");
            return true;
        }

        /// <summary>
        /// Sends the local rows to the device. With no rows it only writes a count of 0.
        /// </summary>
        public async Task<bool> SetVolumeList()
        {
            if (VolumeList.Count <= 0)
            {
                VolumeListItemNum = 0;
                if (false == await _sfcMaster.SetVolumeListItemNum(VolumeListItemNum))
                {
                    Message += System.Environment.NewLine + ("Write volume list number failed!");
                    return false;
                }
                Message += System.Environment.NewLine + ("Write volume list number success!");
                return true;
            }
            // The count is zeroed before the rows are written, and the real count is written only
            // after the row write succeeds. If the row write fails, the count last sent stays 0
            // and VolumeListItemNum shows 0.
            VolumeListItemNum = 0;
            if (!await _sfcMaster.SetVolumeListItemNum(VolumeListItemNum))
            {
                Message += System.Environment.NewLine + ("Write volume list number failed!");
                return false;
            }

            // Rows are copied fresh from VolumeList, so edits made in the grid reach the device
            // even when VolumeListTable was built earlier.
            VolumeListTable = new LeveleSensorVolumeListItem[VolumeList.Count];

            for (int i = 0; i < VolumeList.Count; i++)
            {
                VolumeListTable[i] = new LeveleSensorVolumeListItem();
                VolumeListTable[i].Height = VolumeList[i].Height;
                VolumeListTable[i].Volume = VolumeList[i].Volume;
            }

            bool retVL = await _sfcMaster.WriteVolumeList(0, VolumeListTable);
            if (!retVL)
            {
                Message += System.Environment.NewLine + ("Write volume list failed!");
                return false;
            }
            // The cast to ushort wraps when there are more than 65535 rows.
            VolumeListItemNum = (ushort)VolumeList.Count;
            if (!await _sfcMaster.SetVolumeListItemNum(VolumeListItemNum))
            {
                Message += System.Environment.NewLine + ("Write volume list number failed!");
                return false;
            }
            Message += System.Environment.NewLine + ("Write volume list number success!");
            return true;
        }

        /// <summary>
        /// Removes the row at a zero-based index and renumbers. An empty list or an index outside 0
        /// to Count-1 changes nothing. For example, with 4 rows and index 1, old rows 0, 2 and 3
        /// become rows numbered 1 to 3.
        /// </summary>
        public void VolumeListDeleteOne(int index)
        {
            if (VolumeList.Count == 0)
            {
                return;
            }
            if ((index >= VolumeList.Count) || (index < 0))
            {
                return;
            }
            // Deleting the only row clears the grid and sets VolumeListTable to null instead of
            // making an empty array.
            if (VolumeList.Count == 1)
            {
                VolumeList.Clear();
                VolumeListTable = null;
                return;
            }
            LeveleSensorVolumeListItem[] voltablelist = new LeveleSensorVolumeListItem[VolumeList.Count - 1];
            // Rows before index keep their positions, and the second loop shifts each row after it
            // down by one.
            for (int i = 0; i < index; i++)
            {
                voltablelist[i] = new LeveleSensorVolumeListItem();
                voltablelist[i].Height = VolumeList[i].Height;
                voltablelist[i].Volume = VolumeList[i].Volume;
            }
            for (int i = index + 1; i < VolumeList.Count; i++)
            {
                voltablelist[i - 1] = new LeveleSensorVolumeListItem();
                voltablelist[i - 1].Height = VolumeList[i].Height;
                voltablelist[i - 1].Volume = VolumeList[i].Volume;
            }

            VolumeListTable = new LeveleSensorVolumeListItem[voltablelist.Length];
            for (int i = 0; i < voltablelist.Length; i++)
            {
                VolumeListTable[i] = new LeveleSensorVolumeListItem();
                VolumeListTable[i] = voltablelist[i];
            }

            VolumeList.Clear();
            for (int i = 0; i < VolumeListTable.Length; i++)
            {
                VolumeListItem item1 = new VolumeListItem();
                {
                    item1.No = i + 1;
                    item1.Height = VolumeListTable[i].Height;
                    item1.Volume = VolumeListTable[i].Volume;
                }
                VolumeList.Add(item1);
            }
        }

        /// <summary>
        /// Inserts a row right after the zero-based index, starting with the height and volume of
        /// the row at index. An empty list gets one row of height 1.0 and volume 1.0 whatever the
        /// index is. For example, with 3 rows and index 1, the new order is row 0, row 1, a copy of
        /// row 1, then row 2.
        /// </summary>
        public void VolumeListAddOne(int index)
        {
            if (VolumeList.Count == 0)
            {
                VolumeListTable = new LeveleSensorVolumeListItem[1];
                VolumeListTable[0] = new LeveleSensorVolumeListItem();
                VolumeListTable[0].Height = 1.0f;
                VolumeListTable[0].Volume = 1.0f;
                VolumeListItem item1 = new VolumeListItem();
                {
                    item1.No = 1;
                    item1.Height = VolumeListTable[0].Height;
                    item1.Volume = VolumeListTable[0].Volume;
                }
                VolumeList.Add(item1);
            }
            else
            {
                if (index < 0)
                {
                    // The rows are copied from VolumeList, so its count bounds the index, also
                    // after a GetVolumeList that stopped part way.
                    index = VolumeList.Count - 1;
                }
                // An index at or past Count returns without any change; the second test is always
                // true here because the empty case was handled above.
                if ((VolumeList.Count <= index) && (VolumeList.Count != 0))
                {
                    return;
                }
                LeveleSensorVolumeListItem[] voltablelist = new LeveleSensorVolumeListItem[VolumeList.Count + 1];
                for (int i = 0; i <= index; i++)
                {
                    voltablelist[i] = new LeveleSensorVolumeListItem();
                    voltablelist[i].Height = VolumeList[i].Height;
                    voltablelist[i].Volume = VolumeList[i].Volume;
                }
                // Slot index+1 takes the same object as slot index. The grid still gets separate
                // items, because the rebuild below copies Height and Volume into new
                // VolumeListItem objects.
                voltablelist[index + 1] = new LeveleSensorVolumeListItem();
                voltablelist[index + 1] = voltablelist[index];
                for (int i = index + 1; i < VolumeList.Count; i++)
                {
                    voltablelist[i + 1] = new LeveleSensorVolumeListItem();
                    voltablelist[i + 1].Height = VolumeList[i].Height;
                    voltablelist[i + 1].Volume = VolumeList[i].Volume;
                }

                VolumeListTable = new LeveleSensorVolumeListItem[voltablelist.Length];
                for (int i = 0; i < voltablelist.Length; i++)
                {
                    VolumeListTable[i] = new LeveleSensorVolumeListItem();
                    VolumeListTable[i] = voltablelist[i];
                }
            }

            // Shared by both branches: the grid is rebuilt from VolumeListTable, so No runs from 1
            // to Count.
            VolumeList.Clear();
            for (int i = 0; i < VolumeListTable.Length; i++)
            {
                VolumeListItem item1 = new VolumeListItem();
                {
                    item1.No = i + 1;
                    item1.Height = VolumeListTable[i].Height;
                    item1.Volume = VolumeListTable[i].Volume;
                }
                VolumeList.Add(item1);
            }
        }

        /// <summary>
        /// Raw unit flags read and sent for the sensor. GetSensorParameters and SetUnitFlag map
        /// them to and from UnitFlagIndex 0, 1 and 2.
        /// </summary>
        public const byte Unit_Flag_Inch_Gal = 0x10;
        public const byte Unit_Flag_m_L = 0x11;
        public const byte Unit_Flag_cm_L = 0x12;
        float _MeasureDis = 0;
        ReactiveCommand _ReadMeasureInfoCommand;
        public ReactiveCommand ReadMeasureInfoCommand
        {
            get { return _ReadMeasureInfoCommand; }
            set { if (Object.Equals(_ReadMeasureInfoCommand, value)) return; _ReadMeasureInfoCommand = value; this.RaisePropertyChanged(nameof(ReadMeasureInfoCommand)); }
        }

        public float MeasureDis
        {
            get { return _MeasureDis; }
            set { if (_MeasureDis == value) return; _MeasureDis = value; this.RaisePropertyChanged(nameof(MeasureDis)); }
        }
        float _MeasureLevel = 0;
        public float MeasureLevel
        {
            get { return _MeasureLevel; }
            set { if (_MeasureLevel == value) return; _MeasureLevel = value; this.RaisePropertyChanged(nameof(MeasureLevel)); }
        }
        float _MeasureVolume = 0;
        public float MeasureVolume
        {
            get { return _MeasureVolume; }
            set { if (_MeasureVolume == value) return; _MeasureVolume = value; this.RaisePropertyChanged(nameof(MeasureVolume)); }
        }
        float _MeasureUsageVolume = 0;
        public float MeasureUsageVolume
        {
            get { return _MeasureUsageVolume; }
            set { if (_MeasureUsageVolume == value) return; _MeasureUsageVolume = value; this.RaisePropertyChanged(nameof(MeasureUsageVolume)); }
        }

        float _MeasureCurrentHex = 0;
        public float MeasureCurrentHex
        {
            get { return _MeasureCurrentHex; }
            set { if (_MeasureCurrentHex == value) return; _MeasureCurrentHex = value; this.RaisePropertyChanged(nameof(MeasureCurrentHex)); }
        }

        float _MeasureCurrentmA = 0;
        public float MeasureCurrentmA
        {
            get { return _MeasureCurrentmA; }
            set { if (_MeasureCurrentmA == value) return; _MeasureCurrentmA = value; this.RaisePropertyChanged(nameof(MeasureCurrentmA)); }
        }



        /// <summary>
        /// Reads one live measurement snapshot. On failure every Measure property keeps its old
        /// value.
        /// </summary>
        public async Task<bool> GetMeasureInfo()
        {
            LevelSensorMeasureInfo info = await _sfcMaster.GetMeasureInfo();
            if (info == null)
            {
                Message += System.Environment.NewLine + ("Read measure datas failed!");
                return false;
            }

            MeasureDis = info.Distance;
            MeasureLevel = info.Level;
            MeasureVolume = info.Volume;
            MeasureUsageVolume = info.UsageVolume;
            MeasureCurrentHex = info.CurrentHex;
            MeasureCurrentmA = info.CurrentmA;
            Message += System.Environment.NewLine + ("Read measure datas success!");

            return true;
        }

        /// <summary>
        /// Works as an append-only status log: each operation adds a newline and one line of text,
        /// and nothing here trims it. Because _Message starts null, the first append leaves a
        /// leading newline.
        /// </summary>
        string _Message;
        public string Message
        {
            get { return _Message; }
            set { if (String.Equals(_Message, value)) return; _Message = value; this.RaisePropertyChanged(nameof(Message)); }
        }

        /// <summary>
        /// Fills the log count and item length that both log readers use. DatalogNums starts at 0,
        /// so the reads fetch nothing until this has run. A null reply leaves the previous values.
        /// </summary>
        private async Task ReadDatalogInfo()
        {
            var info = await DatalogMaster.ReadLevelLogInfor();
            if (info != null)
            {
                DatalogNums = info.Count;
                LogItemLength = info.ItemLength;
            }
        }

        int _DatalogNums;
        public int DatalogNums
        {
            get { return _DatalogNums; }
            set { if (_DatalogNums == value) return; _DatalogNums = value; this.RaisePropertyChanged(nameof(DatalogNums)); }
        }
        /// <summary>
        /// Passed unchanged, together with DatalogNums, to every ReadLevelLogs call.
        /// </summary>
        int _LogItemLength;
        public int LogItemLength
        {
            get { return _LogItemLength; }
            set { if (_LogItemLength == value) return; _LogItemLength = value; this.RaisePropertyChanged(nameof(LogItemLength)); }
        }
        ReactiveCommand _ReadAllLogCommand;
        public ReactiveCommand ReadAllLogCommand
        {
            get { return _ReadAllLogCommand; }
            set { if (Object.Equals(_ReadAllLogCommand, value)) return; _ReadAllLogCommand = value; this.RaisePropertyChanged(nameof(ReadAllLogCommand)); }
        }

        ReactiveCommand _ClearAllLogCommand;
        public ReactiveCommand ClearAllLogCommand
        {
            get { return _ClearAllLogCommand; }
            set { if (Object.Equals(_ClearAllLogCommand, value)) return; _ClearAllLogCommand = value; this.RaisePropertyChanged(nameof(ClearAllLogCommand)); }
        }

        /// <summary>
        /// ReadPartDatalog turns offset i into the request start DatalogNums - i, so offset 0 maps
        /// to the highest start number.
        /// </summary>
        int _LogStartIndex;
        public int LogStartIndex
        {
            get { return _LogStartIndex; }
            set { if (_LogStartIndex == value) return; _LogStartIndex = value; this.RaisePropertyChanged(nameof(LogStartIndex)); }
        }
        /// <summary>
        /// Defaults to 10 logs per partial read; ReadPartDatalog clamps the end of the range at
        /// DatalogNums.
        /// </summary>
        int _LogReadCount = 10;
        public int LogReadCount
        {
            get { return _LogReadCount; }
            set { if (_LogReadCount == value) return; _LogReadCount = value; this.RaisePropertyChanged(nameof(LogReadCount)); }
        }
        ReactiveCommand _ReadPartLogCommand;
        public ReactiveCommand ReadPartLogCommand
        {
            get { return _ReadPartLogCommand; }
            set { if (Object.Equals(_ReadPartLogCommand, value)) return; _ReadPartLogCommand = value; this.RaisePropertyChanged(nameof(ReadPartLogCommand)); }
        }

        /// <summary>
        /// Null until the first log read creates it. SaveDatalogCsvFile refuses to export while it
        /// is null, but it does export an empty list.
        /// </summary>
        ReactiveList<LSP100MeasureDataLog> _FileLogRecordList;
        public ReactiveList<LSP100MeasureDataLog> FileLogRecordList
        {
            get { return _FileLogRecordList; }
            set { if (Object.Equals(FileLogRecordList, value)) return; _FileLogRecordList = value; this.RaisePropertyChanged(nameof(FileLogRecordList)); }
        }

        /// <summary>
        /// Reads every stored log in blocks of up to five, with start numbers counting down from
        /// DatalogNums; for example, DatalogNums 12 gives (start 12, 5), (7, 5) and (2, 2).
        /// Subscribers first get a Clear message, then one message per log, while FileLogRecordList
        /// is refilled with display records. A failed block ends the read but keeps the blocks
        /// already added.
        /// </summary>
        public async Task ReadAllDatalog()
        {
            IMvxMessenger messenger = MvvmCross.Mvx.Resolve<IMvxMessenger>();
            messenger.Publish(new LevelLogMessage(this) { Clear = true });
            if (FileLogRecordList == null)
            {
                FileLogRecordList = new ReactiveList<LSP100MeasureDataLog>();
            }
            FileLogRecordList.Clear();
            // Because i stays below DatalogNums, startIndex is at least 1 inside the loop, so the
            // test below always passes.
            for (int i = 0; i < DatalogNums; i = i + 5)
            {
                int startIndex = DatalogNums - i;
                if (startIndex > 0)
                {
                    int nums = 5;
                    // The last block is shortened to what remains, for example to 2 when
                    // startIndex is 2.
                    if (startIndex < 5)
                    {
                        nums = startIndex;
                    }
                    Message += System.Environment.NewLine + ("Read logs: Start = " + startIndex.ToString() + " , Nums = " + nums.ToString());
                    List<CorrosionLevelLog> logs = await DatalogMaster.ReadLevelLogs(startIndex, nums, LogItemLength, DatalogNums);
                    if (logs == null)
                    {
                        Message += System.Environment.NewLine + ("Read logs failed!");
                        return;
                    }
                    foreach (CorrosionLevelLog log in logs)
                    {
                        messenger.Publish(new LevelLogMessage(this) { LogMeasure = log });
                    }

                    for (int x = 0; x < logs.Count; x++)
                    {
                        LSP100Log logTemp = new LSP100Log();
                        // The cast requires each entry to be an LSP100Log; any other subtype
                        // throws InvalidCastException and ends the command.
                        logTemp = (LSP100Log)logs[x];
                        LSP100MeasureDataLog l = new LSP100MeasureDataLog((uint)logTemp.Index);
                        l.Index = (uint)logTemp.Index;
                        // TimeStamp is read as seconds since the Unix epoch, with no time zone
                        // conversion. For example, 3600 gives 01:00 on the epoch day, shown to the
                        // minute.
                        DateTime startTime = new DateTime(1970, 1, 1);
                        startTime = startTime.Add(TimeSpan.FromSeconds(logTemp.TimeStamp));
                        l.Time = startTime.ToString("MM/dd/yyyy HH:mm");
                        l.Level = logTemp.Level;
                        // Battery10 is stored in tenths, so a raw 37 becomes 3.7.
                        l.Battery = logTemp.Battery10;
                        l.Battery /= 10.0f;
                        FileLogRecordList.Add(l);
                    }
                }
            }
            Message += System.Environment.NewLine + ("Read logs finished!");
        }

        /// <summary>
        /// Publishes Clear before the device is asked, so subscribers are emptied even if the clear
        /// fails. On success DatalogNums drops to 0 without a reread, and FileLogRecordList is left
        /// as it was.
        /// </summary>
        public async Task<bool> ClearAllDatalog()
        {
            IMvxMessenger messenger = MvvmCross.Mvx.Resolve<IMvxMessenger>();
            messenger.Publish(new LevelLogMessage(this) { Clear = true });
            bool ret = await DatalogMaster.ClearDatalog();
            if (ret)
            {
                DatalogNums = 0;
                Message += System.Environment.NewLine + ("Clear all datalogs success!");
            }
            else
            {
                Message += System.Environment.NewLine + ("Clear all datalogs failed!");
            }
            return ret;
        }

        /// <summary>
        /// Reads LogReadCount logs from offset LogStartIndex, with the end clamped at DatalogNums,
        /// in blocks of up to five. For example, DatalogNums 30, offset 0 and count 10 give (start
        /// 30, 5) and (25, 5), while DatalogNums 8, offset 3 and count 10 clamp the end to 8 and
        /// give one request (start 5, 5).
        /// </summary>
        public async Task ReadPartDatalog()
        {
            IMvxMessenger messenger = MvvmCross.Mvx.Resolve<IMvxMessenger>();
            messenger.Publish(new LevelLogMessage(this) { Clear = true });
            if (FileLogRecordList == null)
            {
                FileLogRecordList = new ReactiveList<LSP100MeasureDataLog>();
            }
            FileLogRecordList.Clear();
            int endIndex = LogStartIndex + LogReadCount;
            if (endIndex > DatalogNums)
            {
                endIndex = DatalogNums;
            }
            for (int i = LogStartIndex; i < endIndex; i = i + 5)
            {
                int startIndex = DatalogNums - i;
                if (startIndex > 0)
                {
                    int nums = 5;
                    // The block size is bounded by the clamped end rather than by startIndex as in
                    // ReadAllDatalog, so a partial read never goes past endIndex.
                    if ((endIndex - i) < 5)
                    {
                        nums = endIndex - i;
                    }
                    Message += System.Environment.NewLine + ("Read logs: Start = " + startIndex.ToString() + " , Nums = " + nums.ToString());
                    List<CorrosionLevelLog> logs = await DatalogMaster.ReadLevelLogs(startIndex, nums, LogItemLength, DatalogNums);
                    if (logs == null)
                    {
                        Message += System.Environment.NewLine + ("Read logs failed!");
                        return;
                    }
                    foreach (CorrosionLevelLog log in logs)
                    {
                        messenger.Publish(new LevelLogMessage(this) { LogMeasure = log });
                    }

                    for (int x = 0; x < logs.Count; x++)
                    {
                        LSP100Log logTemp = new LSP100Log();
                        logTemp = (LSP100Log)logs[x];
                        LSP100MeasureDataLog l = new LSP100MeasureDataLog((uint)logTemp.Index);
                        l.Index = (uint)logTemp.Index;
                        DateTime startTime = new DateTime(1970, 1, 1);
                        startTime = startTime.Add(TimeSpan.FromSeconds(logTemp.TimeStamp));
                        l.Time = startTime.ToString("MM/dd/yyyy HH:mm");
                        l.Level = logTemp.Level;
                        l.Battery = logTemp.Battery10;
                        l.Battery /= 10.0f;
                        FileLogRecordList.Add(l);
                    }
                }
            }
            Message += System.Environment.NewLine + ("Read logs finished!");
        }

        ReactiveCommand _SaveDataLogCommand;
        public ReactiveCommand SaveDataLogCommand
        {
            get { return _SaveDataLogCommand; }
            set { if (Object.Equals(_SaveDataLogCommand, value)) return; _SaveDataLogCommand = value; this.RaisePropertyChanged(nameof(SaveDataLogCommand)); }
        }

        /// <summary>
        /// Exports FileLogRecordList as it is, with identity taken from the last system and sensor
        /// reads. The list must already be filled by one of the log reads; otherwise nothing is
        /// saved and an error message is shown.
        /// </summary>
        public void SaveDatalogCsvFile()
        {
            Message += System.Environment.NewLine + ("Please wait...");
            if (FileLogRecordList == null)
            {
                Message += System.Environment.NewLine + ("No datalogs to save, read logs first!");
                return;
            }
            Task.Delay(100);
            LSP100Datalogs logs = new LSP100Datalogs();
            logs.PN = SysProductNumber;
            logs.SN = SysSerial;
            logs.MAC = _sfcMaster.macAddress;
            logs.time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            logs.SysDeviceName = SysDeviceName;
            logs.SysHardVersion = SysHardVersion;
            logs.SysSoftVersion = SysSoftVersion;
            logs.PowerOffTime = PowerOffTime;
            logs.ScreenOffTime = ScreenOffTime;
            if (logs.LogList == null)
            {
                logs.LogList = new ReactiveList<LSP100MeasureDataLog>();
            }
            logs.LogList.Clear();
            // Each row is copied into a new record for the export. Index is then copied from the
            // read record after construction, so the saved rows keep the numbering from the read.
            for (int i = 0; i < FileLogRecordList.Count; ++i)
            {
                LSP100MeasureDataLog m = new LSP100MeasureDataLog((uint)i);
                m.Index = FileLogRecordList[i].Index;
                m.Time = FileLogRecordList[i].Time;
                m.Level = FileLogRecordList[i].Level;
                m.Battery = FileLogRecordList[i].Battery;
                logs.LogList.Add(m);
            }

            bool rst = CsvLSP100DatalogSave(logs);
            if (rst == false)
            {
                Message += System.Environment.NewLine + ("Parameters save failed!");
                return;
            }
            Message += System.Environment.NewLine + ("Parameters save success!");
        }

        /// <summary>
        /// Master for every device call except the log calls. Only GetSystemParameters,
        /// GetSensorParameters and the two timing setters check it for null; every other method
        /// needs it non-null.
        /// </summary>
        private LevelModbusBleMaster _sfcMaster;
        /// <summary>
        /// Makes OnLoaded run its start-up reads only once per instance.
        /// </summary>
        private bool _loaded = false;
        ReactiveCommand _SysSetSerialCommand;
        public ReactiveCommand SysSetSerialCommand { get { return _SysSetSerialCommand; } set {
                if (object.Equals(_SysSetSerialCommand, value)) return;
                _SysSetSerialCommand = value; this.RaisePropertyChanged(nameof(SysSetSerialCommand)); } }
        ReactiveCommand _SysSetDeviceNameCommand;
        public ReactiveCommand SysSetDeviceNameCommand { get { return _SysSetDeviceNameCommand; } set {
                if (object.Equals(_SysSetDeviceNameCommand, value)) return;
                _SysSetDeviceNameCommand = value; this.RaisePropertyChanged(nameof(SysSetDeviceNameCommand)); } }
        ReactiveCommand _SysReadCommand;
        public ReactiveCommand SysReadCommand { get { return _SysReadCommand; } set {
                if (object.Equals(_SysReadCommand, value)) return;
                _SysReadCommand = value; this.RaisePropertyChanged(nameof(SysReadCommand)); } }
        ReactiveCommand _SysSetScreenOffTimeCommand;
        public ReactiveCommand SysSetScreenOffTimeCommand { get { return _SysSetScreenOffTimeCommand; } set {
                if (object.Equals(_SysSetScreenOffTimeCommand, value)) return;
                _SysSetScreenOffTimeCommand = value; this.RaisePropertyChanged(nameof(SysSetScreenOffTimeCommand)); } }
        ReactiveCommand _SysSetPowerOffTimeCommand;
        public ReactiveCommand SysSetPowerOffTimeCommand { get { return _SysSetPowerOffTimeCommand; } set {
                if (object.Equals(_SysSetPowerOffTimeCommand, value)) return;
                _SysSetPowerOffTimeCommand = value; this.RaisePropertyChanged(nameof(SysSetPowerOffTimeCommand)); } }
        ReactiveCommand _SysSetmACommand;
        public ReactiveCommand SysSetmACommand { get { return _SysSetmACommand; } set {
                if (object.Equals(_SysSetmACommand, value)) return;
                _SysSetmACommand = value; this.RaisePropertyChanged(nameof(SysSetmACommand)); } }
        ReactiveCommand _SysCancelmACommand;
        public ReactiveCommand SysCancelmACommand { get { return _SysCancelmACommand; } set {
                if (object.Equals(_SysCancelmACommand, value)) return;
                _SysCancelmACommand = value; this.RaisePropertyChanged(nameof(SysCancelmACommand)); } }
        ReactiveCommand _SysRestoreFactoryCommand;
        public ReactiveCommand SysRestoreFactoryCommand { get { return _SysRestoreFactoryCommand; } set {
                if (object.Equals(_SysRestoreFactoryCommand, value)) return;
                _SysRestoreFactoryCommand = value; this.RaisePropertyChanged(nameof(SysRestoreFactoryCommand)); } }
        ReactiveCommand _SysSetFactoryParaCommand;
        public ReactiveCommand SysSetFactoryParaCommand { get { return _SysSetFactoryParaCommand; } set {
                if (object.Equals(_SysSetFactoryParaCommand, value)) return;
                _SysSetFactoryParaCommand = value; this.RaisePropertyChanged(nameof(SysSetFactoryParaCommand)); } }
        ReactiveCommand _ParaSaveAsCsvCommand;
        public ReactiveCommand ParaSaveAsCsvCommand { get { return _ParaSaveAsCsvCommand; } set {
                if (object.Equals(_ParaSaveAsCsvCommand, value)) return; _ParaSaveAsCsvCommand = value; this.RaisePropertyChanged(nameof(ParaSaveAsCsvCommand)); } }        
        ReactiveCommand _SysSetPNLSP100Command;
        public ReactiveCommand SysSetPNLSP100Command { get { return _SysSetPNLSP100Command; } set { if (object.Equals(_SysSetPNLSP100Command, value)) return; _SysSetPNLSP100Command = value; this.RaisePropertyChanged(nameof(SysSetPNLSP100Command)); } }
        ReactiveCommand _SysSetPNLSP200Command;
        public ReactiveCommand SysSetPNLSP200Command { get { return _SysSetPNLSP200Command; } set { if (object.Equals(_SysSetPNLSP200Command, value)) return; _SysSetPNLSP200Command = value; this.RaisePropertyChanged(nameof(SysSetPNLSP200Command)); } }
        ReactiveCommand _SysSetPNLSP300Command;
        public ReactiveCommand SysSetPNLSP300Command { get { return _SysSetPNLSP300Command; } set { if (object.Equals(_SysSetPNLSP300Command, value)) return; _SysSetPNLSP300Command = value; this.RaisePropertyChanged(nameof(SysSetPNLSP300Command)); } }
        /// <summary>
        /// Set together with IsLSP101Series by GetSystemParameters, so at most one of the two is
        /// Visible.
        /// </summary>
        Visibility _IsLSP100Series;
        public Visibility IsLSP100Series
        {
            get { return _IsLSP100Series; }
            set { if (_IsLSP100Series == value) return; _IsLSP100Series = value; this.RaisePropertyChanged(nameof(IsLSP100Series)); }
        }

        ReactiveCommand _SysSetPNLSP101Command;
        public ReactiveCommand SysSetPNLSP101Command
        {
            get { return _SysSetPNLSP101Command; }
            set { if (object.Equals(_SysSetPNLSP101Command, value)) return; _SysSetPNLSP101Command = value; this.RaisePropertyChanged(nameof(SysSetPNLSP101Command)); }
        }
        ReactiveCommand _SysSetPNLSP201Command;
        public ReactiveCommand SysSetPNLSP201Command
        {
            get { return _SysSetPNLSP201Command; }
            set { if (object.Equals(_SysSetPNLSP201Command, value)) return; _SysSetPNLSP201Command = value; this.RaisePropertyChanged(nameof(SysSetPNLSP201Command)); }
        }
        ReactiveCommand _SysSetPNLSP301Command;
        public ReactiveCommand SysSetPNLSP301Command
        {
            get { return _SysSetPNLSP301Command; }
            set { if (object.Equals(_SysSetPNLSP301Command, value)) return; _SysSetPNLSP301Command = value; this.RaisePropertyChanged(nameof(SysSetPNLSP301Command)); }
        }
        Visibility _IsLSP101Series;
        public Visibility IsLSP101Series
        {
            get { return _IsLSP101Series; }
            set { if (_IsLSP101Series == value) return; _IsLSP101Series = value; this.RaisePropertyChanged(nameof(IsLSP101Series)); }
        }

        /// <summary>
        /// Plain fields without change notification, written only by GetSystemParameters.
        /// </summary>
        public ushort SysRunStatus;
        public ushort SysCommStatus;
        public ushort SysCalibStatus;
        public ushort SysConfigStatus;

        uint _SysProductNumber;
        /// <summary>
        /// Raw product number as read. It is also written as PN into both CSV exports.
        /// </summary>
        public uint SysProductNumber { get { return _SysProductNumber; } set { if (_SysProductNumber == value) return; _SysProductNumber = value; this.RaisePropertyChanged(nameof(SysProductNumber)); } }
        string _SysDeviceName;
        public string SysDeviceName { get { return _SysDeviceName; } set { if (String.Equals(_SysDeviceName, value)) return; _SysDeviceName = value; this.RaisePropertyChanged(nameof(SysDeviceName)); } }
        string _SysSerial;
        public string SysSerial { get { return _SysSerial; } set { if (String.Equals(_SysSerial, value)) return; _SysSerial = value; this.RaisePropertyChanged(nameof(SysSerial)); } }
        string _SysHardVersion;
        public string SysHardVersion { get { return _SysHardVersion; } set { if (String.Equals(_SysHardVersion, value)) return; _SysHardVersion = value; this.RaisePropertyChanged(nameof(SysHardVersion)); } }
        string _SysSoftVersion;
        public string SysSoftVersion { get { return _SysSoftVersion; } set { if (String.Equals(_SysSoftVersion, value)) return; _SysSoftVersion = value; this.RaisePropertyChanged(nameof(SysSoftVersion)); } }
        public ushort SysIsBrarelia;
        /// <summary>
        /// Fixed at 7 slots; GetSystemParameters fills it from p.Rsv.
        /// </summary>
        public ushort[] SysRsv = new ushort[7];
        /// <summary>
        /// Filled by the dedicated timing reads and sent by the timing setters. These are kept
        /// apart from PowerOffTime and ScreenOffTime, which come from the sensor block.
        /// </summary>
        ushort _SysPowerOffTime;
        public ushort SysPowerOffTime { get { return _SysPowerOffTime; } set { if (_SysPowerOffTime == value) return; _SysPowerOffTime = value; this.RaisePropertyChanged(nameof(SysPowerOffTime)); } }
        ushort _SysScreenOffTime;
        public ushort SysScreenOffTime { get { return _SysScreenOffTime; } set { if (_SysScreenOffTime == value) return; _SysScreenOffTime = value; this.RaisePropertyChanged(nameof(SysScreenOffTime)); } }

        float _DACmA;
        public float DACmA { get { return _DACmA; } set { if (_DACmA == value) return; _DACmA = value; this.RaisePropertyChanged(nameof(DACmA)); } }
        float _Height;
        public float Height { get { return _Height; } set { if (_Height == value) return; _Height = value; this.RaisePropertyChanged(nameof(Height)); } }
        float _SectionalArea;
        public float SectionalArea { get { return _SectionalArea; } set { if (_SectionalArea == value) return; _SectionalArea = value; this.RaisePropertyChanged(nameof(SectionalArea)); } }
        float _BucketMaxHeight;
        public float BucketMaxHeight { get { return _BucketMaxHeight; } set { if (_BucketMaxHeight == value) return; _BucketMaxHeight = value; this.RaisePropertyChanged(nameof(BucketMaxHeight)); } }
        float _BucketMinHeight;
        public float BucketMinHeight { get { return _BucketMinHeight; } set { if (_BucketMinHeight == value) return; _BucketMinHeight = value; this.RaisePropertyChanged(nameof(BucketMinHeight)); } }
        float _Temperature;
        public float Temperature { get { return _Temperature; } set { if (_Temperature == value) return; _Temperature = value; this.RaisePropertyChanged(nameof(Temperature)); } }
        float _Density;
        public float Density { get { return _Density; } set { if (_Density == value) return; _Density = value; this.RaisePropertyChanged(nameof(Density)); } }
        ushort _Hex4mA;
        public ushort Hex4mA { get { return _Hex4mA; } set { if (_Hex4mA == value) return; _Hex4mA = value; this.RaisePropertyChanged(nameof(Hex4mA)); } }
        ushort _Hex20mA;
        public ushort Hex20mA { get { return _Hex20mA; } set { if (_Hex20mA == value) return; _Hex20mA = value; this.RaisePropertyChanged(nameof(Hex20mA)); } }
        ushort _MeasurePeriod;
        public ushort MeasurePeriod { get { return _MeasurePeriod; } set { if (_MeasurePeriod == value) return; _MeasurePeriod = value; this.RaisePropertyChanged(nameof(MeasurePeriod)); } }
        string _BTLEMac;
        public string BTLEMac { get { return _BTLEMac; } set { if (String.Equals(_BTLEMac, value)) return; _BTLEMac = value; this.RaisePropertyChanged(nameof(BTLEMac)); } }
        string _BTLEVersion;
        public string BTLEVersion { get { return _BTLEVersion; } set { if (String.Equals(_BTLEVersion, value)) return; _BTLEVersion = value; this.RaisePropertyChanged(nameof(BTLEVersion)); } }
        string _BTLEWorkMode;
        public string BTLEWorkMode { get { return _BTLEWorkMode; } set { if (String.Equals(_BTLEWorkMode, value)) return; _BTLEWorkMode = value; this.RaisePropertyChanged(nameof(BTLEWorkMode)); } }
        ushort _bBTLEWorkMode;
        public ushort bBTLEWorkMode { get { return _bBTLEWorkMode; } set { if (_bBTLEWorkMode == value) return; _bBTLEWorkMode = value; this.RaisePropertyChanged(nameof(bBTLEWorkMode)); } }
        ushort _UnitFlag;
        /// <summary>
        /// Raw unit flag from the device. UnitFlagIndex is its selector form, and the two are kept
        /// in step only by GetSensorParameters and SetUnitFlag.
        /// </summary>
        public ushort UnitFlag { get { return _UnitFlag; } set { if (_UnitFlag == value) return; _UnitFlag = value; this.RaisePropertyChanged(nameof(UnitFlag)); } }

        int _UnitFlagIndex;
        public int UnitFlagIndex { get { return _UnitFlagIndex; } set { if (_UnitFlagIndex == value) return; _UnitFlagIndex = value; this.RaisePropertyChanged(nameof(UnitFlagIndex)); } }

        ushort _LogPeriod;
        public ushort LogPeriod { get { return _LogPeriod; } set { if (_LogPeriod == value) return; _LogPeriod = value; this.RaisePropertyChanged(nameof(LogPeriod)); } }
        /// <summary>
        /// Sensor-block timing values. They are sent with SetSensorParameters and written into both
        /// CSV exports.
        /// </summary>
        ushort _ScreenOffTime;
        public ushort ScreenOffTime { get { return _ScreenOffTime; } set { if (_ScreenOffTime == value) return; _ScreenOffTime = value; this.RaisePropertyChanged(nameof(ScreenOffTime)); } }
        ushort _PowerOffTime;
        public ushort PowerOffTime { get { return _PowerOffTime; } set { if (_PowerOffTime == value) return; _PowerOffTime = value; this.RaisePropertyChanged(nameof(PowerOffTime)); } }

        //param
        ReactiveCommand _ReadCommand;
        public ReactiveCommand ReadCommand { get { return _ReadCommand; } set {
                if (object.Equals(_ReadCommand, value)) return;
                _ReadCommand = value; this.RaisePropertyChanged(nameof(ReadCommand)); } }
        ReactiveCommand _WriteCommand;
        public ReactiveCommand WriteCommand { get { return _WriteCommand; } set
            {
                if (object.Equals(_WriteCommand, value)) return;
                _WriteCommand = value; this.RaisePropertyChanged(nameof(WriteCommand));
            }
        }
        ReactiveCommand _PVClearCommand;
        public ReactiveCommand PVClearCommand { get { return _PVClearCommand; } set {
                if (object.Equals(_PVClearCommand, value)) return;
                _PVClearCommand = value; this.RaisePropertyChanged(nameof(PVClearCommand)); } }
        ReactiveCommand _SetTimeCommand;
        public ReactiveCommand SetTimeCommand { get { return _SetTimeCommand; } set {
                if (object.Equals(_SetTimeCommand, value)) return;
                _SetTimeCommand = value; this.RaisePropertyChanged(nameof(SetTimeCommand)); } }
        ReactiveCommand _WriteCalFirstPonitCommand;
        public ReactiveCommand WriteCalFirstPonitCommand { get { return _WriteCalFirstPonitCommand; } set {
                if (object.Equals(_WriteCalFirstPonitCommand, value)) return;
                _WriteCalFirstPonitCommand = value; this.RaisePropertyChanged(nameof(WriteCalFirstPonitCommand)); } }
        ReactiveCommand _WriteCalSecondPonitCommand;
        public ReactiveCommand WriteCalSecondPonitCommand { get { return _WriteCalSecondPonitCommand; } set {
                if (object.Equals(_WriteCalSecondPonitCommand, value)) return;
                _WriteCalSecondPonitCommand = value; this.RaisePropertyChanged(nameof(WriteCalSecondPonitCommand)); } }
        ReactiveCommand _WriteCalThirdPonitCommand;
        public ReactiveCommand WriteCalThirdPonitCommand { get { return _WriteCalThirdPonitCommand; } set {
                if (object.Equals(_WriteCalThirdPonitCommand, value)) return;
                _WriteCalThirdPonitCommand = value; this.RaisePropertyChanged(nameof(WriteCalThirdPonitCommand)); } }
        ReactiveCommand _ReadCalRealPonitCommand;
        public ReactiveCommand ReadCalRealPonitCommand { get { return _ReadCalRealPonitCommand; } set {
                if (object.Equals(_ReadCalRealPonitCommand, value)) return;
                _ReadCalRealPonitCommand = value; this.RaisePropertyChanged(nameof(ReadCalRealPonitCommand)); } }
        ReactiveCommand _SetUnitCommand;
        public ReactiveCommand SetUnitCommand { get { return _SetUnitCommand; } set
            {
                if (Object.Equals(_SetUnitCommand, value)) return;
                _SetUnitCommand = value;
                this.RaisePropertyChanged(nameof(SetUnitCommand));
            } 
        }


        ReactiveCommand _ReadDatalogInfoCommand;
        public ReactiveCommand ReadDatalogInfoCommand { get { return _ReadDatalogInfoCommand; } set { if (Object.Equals(_ReadDatalogInfoCommand, value)) return; _ReadDatalogInfoCommand = value; this.RaisePropertyChanged(nameof(ReadDatalogInfoCommand));  } }

        /// <summary>
        /// Log reader used by ReadDatalogInfo, both log reads and ClearAllDatalog; it is assigned
        /// once in the constructor.
        /// </summary>
        public CorrosionLevelDatalogMaster DatalogMaster;
    }
}
