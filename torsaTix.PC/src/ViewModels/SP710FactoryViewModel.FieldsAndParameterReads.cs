/*
 * Backing fields, constructor and parameter reads of the SP710 factory tab. The constructor takes
 * the base's Modbus master as an SP700ModbusRtuMaster and binds each command to a read or write
 * task. Every read then asks that master for one parameter block. Most reads add a success or
 * failure line to Message, and on success they copy the block into properties whose setters raise
 * a change notice only when the value differs. With no master of that type, every read returns
 * false without touching the device.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using ReactiveUI;
using ReactiveUI.Legacy;
using torsaTix.Model;
using torsaTix.Modbus;

namespace torsaTix.PC.ViewModels
{
    // The backing fields, the constructor and the parameter reads.
    partial class SP710FactoryViewModel
    {
        /// <summary>
        /// Text state of the tab; null until a read assigns it.
        /// </summary>
        private string sysSerial;
        private string sysHardVersion;
        private string sysSoftVersion;
        private string fluoresceinStatus;
        private string ptsaProductName;
        private string _pHORPSerial;
        private string wirelessBaundMac;
        private string _pHModuleSysDeviceName;
        private string _pHModuleSysSerial;
        private string _pHModuleSysHardVersion;
        private string _pHModuleSysSoftVersion;
        private string fluoresceinName;
        /// <summary>
        /// Register-sized values as the device sends them.
        /// </summary>
        private ushort powerOffTime;
        private ushort screenOffTime;
        private ushort ptsaAdvCalNum;
        private ushort ptsaRereadNum;
        private ushort ptsat365d;
        private ushort ptsas365d;
        private ushort ptsat420d;
        private ushort ptsas420d;
        private ushort ptsaT365Di;
        private ushort ptsaS365Di;
        private ushort ptsaT420Di;
        private ushort ptsaS420Di;
        private ushort ptsacT365;
        private ushort ptsacS365;
        private ushort ptsacT420;
        private ushort ptsacS420;
        private ushort ptsaSolution;
        private ushort ptsaCalResult;
        private ushort ptsaS365SwitchGate;
        private ushort ptsaGateHys;
        private ushort temperatureUnit;
        private ushort orpCalibSolution;
        private ushort _pHModuleBTLEConfigFlag;
        private ushort _pHModuleBatteryLowVoltage10;
        private ushort _pHModuleBatteryVoltage;
        private ushort fluoresceins470Di0;
        private ushort fluoresceins470Di1;
        private ushort fluoresceins470Di2;
        /// <summary>
        /// Switches of the tab; false until set.
        /// </summary>
        private bool isSP700Enable;
        private bool isSP700BEnable;
        private bool ptsaAdvWriteEnable;
        private bool isOldCal;
        private int pnIndex;
        /// <summary>
        /// Commands bound by the view; those assigned in the constructor route to the task methods
        /// of this class.
        /// </summary>
        private ReactiveCommand parametersSaveCommand;
        private ReactiveCommand ptsaT1AutoSetCommand;
        private ReactiveCommand ptsaReadCommand;
        private ReactiveCommand ptsaWriteCommand;
        private ReactiveCommand ptsaAutoCurrentCommand;
        private ReactiveCommand ptsaReadAdCommand;
        private ReactiveCommand ptsaAdvCalCommand;
        private ReactiveCommand ptsaAdvCalReadCommand;
        private ReactiveCommand ptsaAdvCaculateCommand;
        private ReactiveCommand ptsaAdvCaculateNewCommand;
        private ReactiveCommand ptsaAdvCalWriteCommand;
        private ReactiveCommand ptsaRereadCommand;
        private ReactiveCommand ptsaShowRereadValueCommand;
        private ReactiveCommand ptsa2ReadCommand;
        private ReactiveCommand ptsa2WriteCommand;
        private ReactiveCommand ptsaMeasureCommand;
        private ReactiveCommand ptsaCalZeroCommand;
        private ReactiveCommand ptsaSetCalSolutionCommand;
        private ReactiveCommand ptsaReadCalSolutionCommand;
        private ReactiveCommand ptsaParaSaveCommand;
        private ReactiveCommand temperatureWriteCommand;
        private ReactiveCommand temperatureCalCommand;
        private ReactiveCommand temperatureCalCaculateCommand;
        private ReactiveCommand temperatureCalResultWriteCommand;
        private ReactiveCommand temperatureCalSaveInfoCommand;
        private ReactiveCommand _pHORPReadCommand;
        private ReactiveCommand _pHORPWriteCommand;
        private ReactiveCommand _pHORPRestoreParaCommand;
        private ReactiveCommand _pHORPReadTestDataCommand;
        private ReactiveCommand _pHORPWritePNCommand;
        private ReactiveCommand calibratepHCommand;
        private ReactiveCommand measurepHCommand;
        private ReactiveCommand setOrpCalSolutionCommand;
        private ReactiveCommand calibrateORPCommand;
        private ReactiveCommand measureORPCommand;
        private ReactiveCommand _pHModuleSysReadCommand;
        private ReactiveCommand _pHModuleParaReadCommand;
        private ReactiveCommand fluoresceinReadCommand;
        private ReactiveCommand fluoresceinWriteCommand;
        private ReactiveCommand fluoresceinReadAdCommand;
        private ReactiveCommand fluoresceinAutoCurrentCommand;
        private ReactiveCommand flouoresceinReadSampleCommand;
        /// <summary>
        /// Calibration and measurement values, held as single-precision floats as the device
        /// delivers them.
        /// </summary>
        private float ptsat1Start;
        private float ptsat1Step;
        private float ptsat1Max;
        private float ptsat1Min;
        private float ptsaEndPointMax;
        private float ptsaEndPointMin;
        private float ptsaSlope;
        private float ptsaT1;
        private float ptsaT2;
        private float ptsaMinValue;
        private float ptsaMaxValue;
        private float ptsaColorThreshold;
        private float ptsaTurbThreshold;
        private float ptsaProductFactor;
        /// <summary>
        /// Eight-entry groups, indexed 0 to 7.
        /// </summary>
        private float _originScmp0;
        private float _originScmp1;
        private float _originScmp2;
        private float _originScmp3;
        private float _originScmp4;
        private float _originScmp5;
        private float _originScmp6;
        private float _originScmp7;
        private float _gainIndexV0;
        private float _gainIndexV1;
        private float _gainIndexV2;
        private float _gainIndexV3;
        private float _gainIndexV4;
        private float _gainIndexV5;
        private float _gainIndexV6;
        private float _gainIndexV7;
        private float ptsaCalSolution;
        private float temperatureTempK;
        private float temperatureTempB;
        private float temperatureRx;
        private float temperatureR0;
        private float temperatureRtda;
        private float temperatureFactor;
        private float temperatureCalR0;
        private float temperatureCalR1;
        private float temperatureCalRtda;
        private float temperatureCalT1;
        private float _pHAcidSlope;
        private float _pHAcidIntercept;
        private float _pHBaseSlope;
        private float _pHBaseIntercept;
        private float orpSlope;
        private float orpSolution;
        private float _pH7Voltage;
        private float _pHStableLimit;
        private float _pHModulepHAcidSlope;
        private float _pHModulepHAcidIntercept;
        private float _pHModulepHBaseSlope;
        private float _pHModulepHBaseIntercept;
        private float _pHModuleOrpSlope;
        private float _pHModuleOrpSolution;
        private float _pHModulepH7Voltage;
        private float _pHModulepH7CalibVoltage;
        private float _pHModulepH4CalibVoltage;
        private float _pHModulepH10CalibVoltage;
        private float _pHModuleTempRtdCurrent;
        private float _pHModuleTempR0;
        private float _pHModuleTempRtda;
        private float _pHModuleBattery;
        private float fluoresceinRatio;
        private float fluoresceinSlope0;
        private float fluoresceinSlope1;
        private float fluoresceinSlope2;
        private float fluoresceinOffset0;
        private float fluoresceinOffset1;
        private float fluoresceinOffset2;
        /// <summary>
        /// Product numbers and run time, as unsigned 32-bit values.
        /// </summary>
        private uint _pHORModelPN;
        private uint _pHModuleSysProductNumber;
        private uint _pHModuleRunTimeSec;
        private bool _loaded = false;
        /// <summary>
        /// Fields of the properties defined below.
        /// </summary>
        private string message;
        private string workStatus;
        private string sysDeviceName;
        private string ptsaCalInfo;
        private uint sysProductNumber;
        private ushort sysRunStatus;
        private ushort sysCommStatus;
        private ushort sysCalibStatus;
        private ushort sysConfigStatus;
        private ushort sysIsBrarelia;
        /// <summary>
        /// Result of the advanced fit, kept as a double.
        /// </summary>
        private double ptsaAdvCalRsd;
        private float ptsaAdvT1;
        private float ptsaAdvT2;
        private float ptsaAdvSlope;
        /// <summary>
        /// Fixed-size public buffers: 7, 1 and 40 words, allocated once per instance.
        /// </summary>
        public ushort[] SysRsv = new ushort[7];
        public ushort[] PtsaRsv = new ushort[1];
        public ushort[] PtsaAdvCalData = new ushort[40];

        /// <summary>
        /// "Factory" is passed to the base; the commands are created here, so they exist before the
        /// view binds to them.
        /// </summary>
        public SP710FactoryViewModel(ModbusRtuDevice modbusDevice, ProductId id) : base("Factory", modbusDevice, id)
        {
            // The as-cast leaves _sfcMaster null for any other master type; each read checks for
            // that.
            _sfcMaster = ModbusRtuMaster as SP700ModbusRtuMaster;
            PtsaReadCommand = ReactiveCommand.CreateFromTask(GetPtsaParameters);
            PtsaWriteCommand = ReactiveCommand.CreateFromTask(SetPtsaParameters);
            Ptsa2ReadCommand = ReactiveCommand.CreateFromTask(GetPtsaParameters2);
            Ptsa2WriteCommand = ReactiveCommand.CreateFromTask(SetPtsaParameters2);
            PtsaAutoCurrentCommand = ReactiveCommand.CreateFromTask(PtsaAutoCurrent);
            PtsaReadAdCommand = ReactiveCommand.CreateFromTask(PtsaReadAD);
            PtsaMeasureCommand = ReactiveCommand.CreateFromTask(PtsaReadValue);
            PtsaAdvCalCommand = ReactiveCommand.CreateFromTask(PtsaAdvCal);
            PtsaAdvCalReadCommand = ReactiveCommand.CreateFromTask(PtsaReadAdvCalResult);
            PtsaAdvCaculateCommand = ReactiveCommand.CreateFromTask(PtsaAdvCalCaculate);
            PtsaAdvCaculateNewCommand = ReactiveCommand.CreateFromTask(PtsaAdvCalCaculateNew);
            PtsaAdvCalWriteCommand = ReactiveCommand.CreateFromTask(PtsaAdvCalWrite);
            // Conductivity, temperature, pH/ORP, pH-module and fluorescein reads go to the task
            // methods that follow.
            CondReadCommand = ReactiveCommand.CreateFromTask(GetCondParameters);
            TemperatureReadCommand = ReactiveCommand.CreateFromTask(GetTemperatureParameters);
            pHORPReadCommand = ReactiveCommand.CreateFromTask(GetpHORPParameters);
            pHModuleSysReadCommand = ReactiveCommand.CreateFromTask(pHModuleGetSystemParameters);
            pHModuleParaReadCommand = ReactiveCommand.CreateFromTask(pHModuleGetParameters);
            FluoresceinReadCommand = ReactiveCommand.CreateFromTask(GetFluoresceinParameters);
            // Colorimetry method, file list and data-log commands.
            ReadMethodCommad = ReactiveCommand.CreateFromTask(GetColorimetryMethod);
            ReadFileListCommand = ReactiveCommand.CreateFromTask(ReadFileList);
            ClearDataLogCommand = ReactiveCommand.CreateFromTask(ClearAllDataLog);
        }

        /// <summary>
        /// Running log of the tab; each read appends one line after a line break.
        /// </summary>
        public string Message
        {
            get { return message; }
            set
            {
                // Ordinal comparison: any change in characters raises a notice. Appending always
                // changes the text, so each appended line notifies.
                if (String.Equals(message, value, StringComparison.Ordinal)) return;
                message = value;
                RaisePropertyChanged(() => Message);
            }
        }

        public string WorkStatus
        {
            get { return workStatus; }
            set
            {
                if (String.Equals(workStatus, value, StringComparison.Ordinal)) return;
                workStatus = value;
                RaisePropertyChanged(() => WorkStatus);
            }
        }

        public string SysDeviceName
        {
            get { return sysDeviceName; }
            set
            {
                if (String.Equals(sysDeviceName, value, StringComparison.Ordinal)) return;
                sysDeviceName = value;
                RaisePropertyChanged(() => SysDeviceName);
            }
        }

        /// <summary>
        /// Number properties compare with ==, so setting the same value again raises nothing.
        /// </summary>
        public uint SysProductNumber
        {
            get { return sysProductNumber; }
            set
            {
                if (sysProductNumber == value) return;
                sysProductNumber = value;
                RaisePropertyChanged(() => SysProductNumber);
            }
        }

        public ushort SysRunStatus
        {
            get { return sysRunStatus; }
            set
            {
                if (sysRunStatus == value) return;
                sysRunStatus = value;
                RaisePropertyChanged(() => SysRunStatus);
            }
        }

        public ushort SysCommStatus
        {
            get { return sysCommStatus; }
            set
            {
                if (sysCommStatus == value) return;
                sysCommStatus = value;
                RaisePropertyChanged(() => SysCommStatus);
            }
        }

        public ushort SysCalibStatus
        {
            get { return sysCalibStatus; }
            set
            {
                if (sysCalibStatus == value) return;
                sysCalibStatus = value;
                RaisePropertyChanged(() => SysCalibStatus);
            }
        }

        public ushort SysConfigStatus
        {
            get { return sysConfigStatus; }
            set
            {
                if (sysConfigStatus == value) return;
                sysConfigStatus = value;
                RaisePropertyChanged(() => SysConfigStatus);
            }
        }

        /// <summary>
        /// Same pattern as the status words above.
        /// </summary>
        public ushort SysIsBrarelia
        {
            get { return sysIsBrarelia; }
            set
            {
                if (sysIsBrarelia == value) return;
                sysIsBrarelia = value;
                RaisePropertyChanged(() => SysIsBrarelia);
            }
        }

        public string PtsaCalInfo
        {
            get { return ptsaCalInfo; }
            set
            {
                if (String.Equals(ptsaCalInfo, value, StringComparison.Ordinal)) return;
                ptsaCalInfo = value;
                RaisePropertyChanged(() => PtsaCalInfo);
            }
        }

        /// <summary>
        /// Comparing with == means a NaN never equals itself, so each assignment of NaN raises a
        /// notice again.
        /// </summary>
        public double PtsaAdvCalRsd
        {
            get { return ptsaAdvCalRsd; }
            set
            {
                if (ptsaAdvCalRsd == value) return;
                ptsaAdvCalRsd = value;
                RaisePropertyChanged(() => PtsaAdvCalRsd);
            }
        }

        /// <summary>
        /// Fit results shown on the tab.
        /// </summary>
        public float PtsaAdvT1
        {
            get { return ptsaAdvT1; }
            set
            {
                if (ptsaAdvT1 == value) return;
                ptsaAdvT1 = value;
                RaisePropertyChanged(() => PtsaAdvT1);
            }
        }

        public float PtsaAdvT2
        {
            get { return ptsaAdvT2; }
            set
            {
                if (ptsaAdvT2 == value) return;
                ptsaAdvT2 = value;
                RaisePropertyChanged(() => PtsaAdvT2);
            }
        }

        public float PtsaAdvSlope
        {
            get { return ptsaAdvSlope; }
            set
            {
                if (ptsaAdvSlope == value) return;
                ptsaAdvSlope = value;
                RaisePropertyChanged(() => PtsaAdvSlope);
            }
        }

        /// <summary>
        /// Reads the conductivity block and spreads its four-element arrays into numbered
        /// properties.
        /// </summary>
        public async Task<bool> GetCondParameters()
        {
            // Without a master the result is null, handled like a failed read.
            var p = _sfcMaster == null ? null : await _sfcMaster.GetCondParameters();
            Message += Environment.NewLine + "Read conductivity parameter " + (p == null ? "failed!" : "success!");
            // On failure no property changes, so earlier values stay on screen.
            if (p == null) return false;
            // Rg and SampleRX are read at indexes 0 to 3, so each must hold at least four entries.
            CondRg0 = p.Rg[0];
            CondRg1 = p.Rg[1];
            CondRg2 = p.Rg[2];
            CondRg3 = p.Rg[3];
            CondSampleRx0 = p.SampleRX[0];
            CondSampleRx1 = p.SampleRX[1];
            CondSampleRx2 = p.SampleRX[2];
            CondSampleRx3 = p.SampleRX[3];
            CondTempCp = p.TempCp;
            CondCondK = p.CondK;
            CondIntercept = p.Intercept;
            CondPowFactor = p.PowFactor;
            CondRmeasure = p.Rmeasure;
            CondForm = p.Form;
            CondTdsFactor = p.TdsFactor;
            CondSolution = p.CondSolution;
            CondUserDefineCond = p.UserDefineCond;
            return true;
        }

        /// <summary>
        /// Reads the temperature calibration block into the temperature properties.
        /// </summary>
        public async Task<bool> GetTemperatureParameters()
        {
            var p = _sfcMaster == null ? null : await _sfcMaster.GetTemperatureParameters();
            Message += Environment.NewLine + "Read temperature parameter " + (p == null ? "failed!" : "success!");
            if (p == null) return false;
            TemperatureTempK = p.TempK;
            TemperatureTempB = p.TempB;
            TemperatureRx = p.TempRx;
            TemperatureR0 = p.R0;
            TemperatureRtda = p.RtdA;
            // The device unit is one-based and the view index zero-based.
            TemperatureUnit = (ushort)(p.Unit - 1);
            TemperatureFactor = p.Factor;
            return true;
        }

        /// <summary>
        /// Needs two blocks: the 710 pH/ORP block and the model block.
        /// </summary>
        public async Task<bool> GetpHORPParameters()
        {
            // Unlike the other reads, a missing master returns before any Message line is written.
            if (_sfcMaster == null) return false;
            // Both reads run, one after the other, before either result is checked.
            var p = await _sfcMaster.Get710pHORPParameters();
            var m = await _sfcMaster.GetpHORPModelParameters();
            // One line covers both reads; if either fails, it says failed.
            Message += Environment.NewLine + "Read pH/ORP parameter " + (p == null || m == null ? "failed!" : "success!");
            // Nothing is assigned unless both arrived, so the tab never mixes new and old values.
            if (p == null || m == null) return false;
            // The serial and stable limit come from the first block; the rest come from the model
            // block.
            pHORPSerial = p.SSerail;
            pHStableLimit = p.StableLimitmV;
            pHORModelPN = m.ProductNumber;
            pHAcidSlope = m.pHGainAcid;
            pHAcidIntercept = m.pHInterceptAcid;
            pHBaseSlope = m.pHGainBase;
            pHBaseIntercept = m.pHInterceptBase;
            OrpSlope = m.orpSlope;
            OrpSolution = m.orpSolution;
            pH7Voltage = m.pH7Voltage;
            return true;
        }

        /// <summary>
        /// Reads the fluorescein block; its three-entry arrays fill the numbered, Low, Mid and High
        /// properties.
        /// </summary>
        public async Task<bool> GetFluoresceinParameters()
        {
            var p = _sfcMaster == null ? null : await _sfcMaster.Get710FluoresceinParameters();
            Message += Environment.NewLine + "Read fluorescein parameter " + (p == null ? "failed!" : "success!");
            if (p == null) return false;
            FluoresceinName = p.SName;
            FluoresceinRatio = p.Ratio;
            FluoresceinSlope0 = p.Slope[0];
            FluoresceinSlope1 = p.Slope[1];
            FluoresceinSlope2 = p.Slope[2];
            FluoresceinOffset0 = p.Offset[0];
            FluoresceinOffset1 = p.Offset[1];
            FluoresceinOffset2 = p.Offset[2];
            // Index 0, 1 and 2 become Low, Mid and High in the names below.
            Fluoresceins470Di0 = p.s470Di[0];
            Fluoresceins470Di1 = p.s470Di[1];
            Fluoresceins470Di2 = p.s470Di[2];
            FluoresceincS470Low = p.cS470[0];
            FluoresceincS470Mid = p.cS470[1];
            FluoresceincS470High = p.cS470[2];
            FluoresceinLowAutoMin = p.LowAutoCurrentMin;
            FluoresceinLowAutoMax = p.LowAutoCurrentMax;
            FluoresceinMidAutoMin = p.MidAutoCurrentMin;
            FluoresceinMidAutoMax = p.MidAutoCurrentMax;
            FluoresceinHighAutoMin = p.HighAutoCurrentMin;
            FluoresceinHighAutoMax = p.HighAutoCurrentMax;
            FluoresceinChangeLimitLow = p.ChangeLimit[0];
            FluoresceinChangeLimitMid = p.ChangeLimit[1];
            FluoresceinChangeLimitHigh = p.ChangeLimit[2];
            return true;
        }

        /// <summary>Reads the method table (47000 up to 49065, one method per GetColorParameters
        /// slot) until a slot can't be read.</summary>
        public async Task<bool> GetColorimetryMethod()
        {
            // Without a master the method list is left as it is.
            if (_sfcMaster == null) return false;
            // Built apart and assigned once, so the bound list changes in one step.
            var list = new ReactiveList<Sp700ColorMethod>();
            // At most 62 slots, from 0 to 61.
            for (ushort i = 0; i < 62; i++)
            {
                var p = await _sfcMaster.GetColorParameters(i);
                // The first unreadable slot ends the list: if slot 5 fails, slots 0 to 4 are kept
                // and later slots aren't tried.
                if (p == null) break;
                list.Add(new Sp700ColorMethod { Index = i, Name = p.SName, AdChannel = p.AdChannel.ToString(), TimeSec1 = p.Time[0], TimeSec2 = p.Time[1], TimeSec3 = p.Time[2],
                    ZeroValue = p.ZeroValue, SampleValue = p.SampleValue, Max = p.Max, Slope = p.Slope, Intercept = p.Intercept, DefSlope = p.DefSlope,
                    DefIntercept = p.DefIntercept, Absb = p.Absb, UnitId = p.UnitId });
            }
            // Assigned even when empty, so a failed read clears the list shown.
            ColorimetryMethodList = list;
            // Success means at least one method was read.
            Message += Environment.NewLine + "Read colorimetry method " + (list.Count == 0 ? "failed!" : "success!");
            return list.Count > 0;
        }

        /// <summary>
        /// Reads the pH module's calibration, battery and temperature values.
        /// </summary>
        public async Task<bool> pHModuleGetParameters()
        {
            var p = _sfcMaster == null ? null : await _sfcMaster.GetSp710pHORPModelParameters();
            Message += Environment.NewLine + "Read pH module parameter " + (p == null ? "failed!" : "success!");
            if (p == null) return false;
            pHModulepHAcidSlope = p.pHGainAcid;
            pHModulepHAcidIntercept = p.pHInterceptAcid;
            pHModulepHBaseSlope = p.pHGainBase;
            pHModulepHBaseIntercept = p.pHInterceptBase;
            pHModuleOrpSlope = p.orpSlope;
            pHModuleOrpSolution = p.orpSolution;
            pHModulepH7CalibVoltage = p.pH7CalibVoltage;
            pHModulepH4CalibVoltage = p.pH4CalibVoltage;
            pHModulepH10CalibVoltage = p.pH10CalibVoltage;
            pHModuleBTLEConfigFlag = p.BTLEConfigFlag;
            pHModuleBatteryLowVoltage10 = p.BatteryLowVoltage10;
            pHModuleTempRtdCurrent = p.TempRtdCurrent;
            pHModuleTempR0 = p.TempR0;
            pHModuleTempRtda = p.TempRtda;
            pHModuleBatteryVoltage = p.BatteryVoltage;
            // Run time is held as a 32-bit count of seconds.
            pHModuleRunTimeSec = p.RunTime;
            return true;
        }

        /// <summary>
        /// Reads the pH module's number, name, serial and versions.
        /// </summary>
        public async Task<bool> pHModuleGetSystemParameters()
        {
            var p = _sfcMaster == null ? null : await _sfcMaster.GetSp710pHORPModelSysParameters();
            Message += Environment.NewLine + "Read pH module system parameter " + (p == null ? "failed!" : "success!");
            if (p == null) return false;
            pHModuleSysProductNumber = p.ProductNumber;
            // Each char array is cut at its first NUL: "SP710\0\0" gives "SP710", an array without
            // a NUL is kept whole, and an empty one gives "".
            pHModuleSysDeviceName = new string(p.DeviceName).Split('\0')[0];
            pHModuleSysSerial = new string(p.Serial).Split('\0')[0];
            pHModuleSysHardVersion = new string(p.HardVersion).Split('\0')[0];
            pHModuleSysSoftVersion = new string(p.SoftVersion).Split('\0')[0];
            return true;
        }
    }
}
