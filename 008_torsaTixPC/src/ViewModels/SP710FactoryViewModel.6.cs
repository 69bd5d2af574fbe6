using System;
using System.Threading.Tasks;
using System.Windows;
using ReactiveUI;
using ReactiveUI.Legacy;
using torsaTix.Model;
using torsaTix.Modbus;

namespace torsaTix.PC.ViewModels
{
    // The backing fields, constructor and members no other piece of this class holds.
    partial class SP710FactoryViewModel
    {
        private string hfl;
        private string hfm;
        private string hfn;
        private string hfs;
        private string hhm;
        private string hms;
        private string hmt;
        private string hnc;
        private string hnd;
        private string hne;
        private string hnf;
        private string hof;
        private ushort hfo;
        private ushort hfp;
        private ushort hgp;
        private ushort hgr;
        private ushort hgv;
        private ushort hgw;
        private ushort hgx;
        private ushort hgy;
        private ushort hgz;
        private ushort hha;
        private ushort hhb;
        private ushort hhc;
        private ushort hhd;
        private ushort hhe;
        private ushort hhf;
        private ushort hhg;
        private ushort hhh;
        private ushort hho;
        private ushort hhp;
        private ushort hhq;
        private ushort hlz;
        private ushort hmx;
        private ushort hnq;
        private ushort hnr;
        private ushort hnv;
        private ushort hon;
        private ushort hoo;
        private ushort hop;
        private bool hfq;
        private bool hfr;
        private bool hgq;
        private bool hin;
        private int hft;
        private ReactiveCommand hfu;
        private ReactiveCommand hgb;
        private ReactiveCommand hgc;
        private ReactiveCommand hgd;
        private ReactiveCommand hge;
        private ReactiveCommand hgf;
        private ReactiveCommand hgg;
        private ReactiveCommand hgh;
        private ReactiveCommand hgi;
        private ReactiveCommand hgj;
        private ReactiveCommand hgk;
        private ReactiveCommand hgl;
        private ReactiveCommand hgm;
        private ReactiveCommand hgn;
        private ReactiveCommand hgo;
        private ReactiveCommand hih;
        private ReactiveCommand hii;
        private ReactiveCommand hij;
        private ReactiveCommand hik;
        private ReactiveCommand hil;
        private ReactiveCommand hlp;
        private ReactiveCommand hlq;
        private ReactiveCommand hlr;
        private ReactiveCommand hls;
        private ReactiveCommand hlt;
        private ReactiveCommand hmf;
        private ReactiveCommand hmg;
        private ReactiveCommand hmh;
        private ReactiveCommand hmi;
        private ReactiveCommand hmj;
        private ReactiveCommand hmv;
        private ReactiveCommand hmw;
        private ReactiveCommand hmy;
        private ReactiveCommand hmz;
        private ReactiveCommand hna;
        private ReactiveCommand hny;
        private ReactiveCommand hnz;
        private ReactiveCommand hoa;
        private ReactiveCommand hob;
        private ReactiveCommand hoc;
        private ReactiveCommand hod;
        private ReactiveCommand hoe;
        private float hfv;
        private float hfw;
        private float hfx;
        private float hfy;
        private float hfz;
        private float hga;
        private float hgs;
        private float hgt;
        private float hgu;
        private float hhi;
        private float hhj;
        private float hhk;
        private float hhl;
        private float hhn;
        private float hhr;
        private float hhs;
        private float hht;
        private float hhu;
        private float hhv;
        private float hhw;
        private float hhx;
        private float hhy;
        private float hhz;
        private float hia;
        private float hib;
        private float hic;
        private float hid;
        private float hie;
        private float hif;
        private float hig;
        private float him;
        private float hlu;
        private float hlv;
        private float hlw;
        private float hlx;
        private float hly;
        private float hma;
        private float hmb;
        private float hmc;
        private float hmd;
        private float hme;
        private float hml;
        private float hmm;
        private float hmn;
        private float hmo;
        private float hmp;
        private float hmq;
        private float hmr;
        private float hmu;
        private float hng;
        private float hnh;
        private float hni;
        private float hnj;
        private float hnk;
        private float hnl;
        private float hnm;
        private float hnn;
        private float hno;
        private float hnp;
        private float hns;
        private float hnt;
        private float hnu;
        private float hnx;
        private float hog;
        private float hoh;
        private float hoi;
        private float hoj;
        private float hok;
        private float hol;
        private float hom;
        private uint hmk;
        private uint hnb;
        private uint hnw;
        private bool _loaded = false;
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
        private double ptsaAdvCalRsd;
        private float ptsaAdvT1;
        private float ptsaAdvT2;
        private float ptsaAdvSlope;
        public ushort[] SysRsv = new ushort[7];
        public ushort[] PtsaRsv = new ushort[1];
        public ushort[] PtsaAdvCalData = new ushort[40];

        public SP710FactoryViewModel(ModbusRtuDevice modbusDevice, ProductId id) : base("Factory", modbusDevice, id)
        {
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
            CondReadCommand = ReactiveCommand.CreateFromTask(GetCondParameters);
            TemperatureReadCommand = ReactiveCommand.CreateFromTask(GetTemperatureParameters);
            pHORPReadCommand = ReactiveCommand.CreateFromTask(GetpHORPParameters);
            pHModuleSysReadCommand = ReactiveCommand.CreateFromTask(pHModuleGetSystemParameters);
            pHModuleParaReadCommand = ReactiveCommand.CreateFromTask(pHModuleGetParameters);
            FluoresceinReadCommand = ReactiveCommand.CreateFromTask(GetFluoresceinParameters);
            ReadMethodCommad = ReactiveCommand.CreateFromTask(GetColorimetryMethod);
            ReadFileListCommand = ReactiveCommand.CreateFromTask(ReadFileList);
            ClearDataLogCommand = ReactiveCommand.CreateFromTask(ClearAllDataLog);
        }

        public string Message
        {
            get { return message; }
            set
            {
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

        public async Task<bool> GetCondParameters()
        {
            var p = _sfcMaster == null ? null : await _sfcMaster.GetCondParameters();
            Message += Environment.NewLine + "Read conductivity parameter " + (p == null ? "failed!" : "success!");
            if (p == null) return false;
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

        public async Task<bool> GetpHORPParameters()
        {
            if (_sfcMaster == null) return false;
            var p = await _sfcMaster.Get710pHORPParameters();
            var m = await _sfcMaster.GetpHORPModelParameters();
            Message += Environment.NewLine + "Read pH/ORP parameter " + (p == null || m == null ? "failed!" : "success!");
            if (p == null || m == null) return false;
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
            if (_sfcMaster == null) return false;
            var list = new ReactiveList<Sp700ColorMethod>();
            for (ushort i = 0; i < 62; i++)
            {
                var p = await _sfcMaster.GetColorParameters(i);
                if (p == null) break;
                list.Add(new Sp700ColorMethod { Index = i, Name = p.SName, AdChannel = p.AdChannel.ToString(), TimeSec1 = p.Time[0], TimeSec2 = p.Time[1], TimeSec3 = p.Time[2],
                    ZeroValue = p.ZeroValue, SampleValue = p.SampleValue, Max = p.Max, Slope = p.Slope, Intercept = p.Intercept, DefSlope = p.DefSlope,
                    DefIntercept = p.DefIntercept, Absb = p.Absb, UnitId = p.UnitId });
            }
            ColorimetryMethodList = list;
            Message += Environment.NewLine + "Read colorimetry method " + (list.Count == 0 ? "failed!" : "success!");
            return list.Count > 0;
        }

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
            pHModuleRunTimeSec = p.RunTime;
            return true;
        }

        public async Task<bool> pHModuleGetSystemParameters()
        {
            var p = _sfcMaster == null ? null : await _sfcMaster.GetSp710pHORPModelSysParameters();
            Message += Environment.NewLine + "Read pH module system parameter " + (p == null ? "failed!" : "success!");
            if (p == null) return false;
            pHModuleSysProductNumber = p.ProductNumber;
            pHModuleSysDeviceName = new string(p.DeviceName).Split('\0')[0];
            pHModuleSysSerial = new string(p.Serial).Split('\0')[0];
            pHModuleSysHardVersion = new string(p.HardVersion).Split('\0')[0];
            pHModuleSysSoftVersion = new string(p.SoftVersion).Split('\0')[0];
            return true;
        }
    }
}
