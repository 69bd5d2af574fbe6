using MvvmCross.ViewModels;
using System;
using System.Reactive;
using torsaTix.PC.Helpers;
using System.Reactive.Subjects;
using torsaTix.Rn4020;
using MvvmCross.Plugin.File;
using torsaTix.Modbus;
using System.Timers;
using ReactiveUI;

namespace torsaTix.PC.ViewModels
{
    partial class SP710FactoryViewModel : ModebusDeviceTabCsvViewModel
    {
        #region Temperature Calibration

        /// <summary>
        /// Every property in this part of the class follows one pattern. The setter returns early
        /// when the value has not changed, so bound views only see a notification for a real
        /// change. Otherwise it stores the value and raises PropertyChanged with the name taken
        /// from the lambda. That name follows a rename, which a string literal would not.
        /// </summary>
        public ReactiveCommand TemperatureWriteCommand
        {
            get { return this.hlp; }
            set
            {
                // Object.Equals compares the old and new command by reference unless the command
                // type overrides Equals. Assigning the same instance again is a no-op, and
                // assigning null over null raises nothing.
                if (Object.Equals(this.hlp, value))
                    return;
                this.hlp = value;
                // The lambda must name this same property. Pointing it at another member would
                // notify the wrong binding and leave this one stale.
                this.RaisePropertyChanged(()=>this.TemperatureWriteCommand);
            }
        }

        /// <summary>
        /// Commands are settable so they can be created after construction. Bindings pick up the
        /// new instance through the notification below.
        /// </summary>
        public ReactiveCommand TemperatureCalCommand
        {
            get { return this.hlq; }
            set
            {
                if (Object.Equals(this.hlq, value))
                    return;
                this.hlq = value;
                this.RaisePropertyChanged(()=>this.TemperatureCalCommand);
            }
        }

        public ReactiveCommand TemperatureCalCaculateCommand
        {
            get { return this.hlr; }
            set
            {
                if (Object.Equals(this.hlr, value))
                    return;
                this.hlr = value;
                this.RaisePropertyChanged(()=>this.TemperatureCalCaculateCommand);
            }
        }

        public ReactiveCommand TemperatureCalResultWriteCommand
        {
            get { return this.hls; }
            set
            {
                if (Object.Equals(this.hls, value))
                    return;
                this.hls = value;
                this.RaisePropertyChanged(()=>this.TemperatureCalResultWriteCommand);
            }
        }

        public ReactiveCommand TemperatureCalSaveInfoCommand
        {
            get { return this.hlt; }
            set
            {
                if (Object.Equals(this.hlt, value))
                    return;
                this.hlt = value;
                this.RaisePropertyChanged(()=>this.TemperatureCalSaveInfoCommand);
            }
        }

        /// <summary>
        /// For float properties the guard uses ==. NaN never equals itself, so writing NaN raises a
        /// notification on every assignment. 0.0f and -0.0f compare equal, so switching between
        /// them raises nothing.
        /// </summary>
        public float TemperatureTempK
        {
            get { return this.hlu; }
            set
            {
                // This is an exact comparison with no tolerance. 1.0f and 1.0000001f count as
                // different and notify, so values read back from the device with rounding noise
                // refresh the view each time.
                if (this.hlu == value)
                    return;
                this.hlu = value;
                this.RaisePropertyChanged(()=>this.TemperatureTempK);
            }
        }

        public float TemperatureTempB
        {
            get { return this.hlv; }
            set
            {
                if (this.hlv == value)
                    return;
                this.hlv = value;
                this.RaisePropertyChanged(()=>this.TemperatureTempB);
            }
        }

        public float TemperatureRx
        {
            get { return this.hlw; }
            set
            {
                if (this.hlw == value)
                    return;
                this.hlw = value;
                this.RaisePropertyChanged(()=>this.TemperatureRx);
            }
        }

        public float TemperatureR0
        {
            get { return this.hlx; }
            set
            {
                if (this.hlx == value)
                    return;
                this.hlx = value;
                this.RaisePropertyChanged(()=>this.TemperatureR0);
            }
        }

        public float TemperatureRtda
        {
            get { return this.hly; }
            set
            {
                if (this.hly == value)
                    return;
                this.hly = value;
                this.RaisePropertyChanged(()=>this.TemperatureRtda);
            }
        }

        /// <summary>
        /// Unsigned 16-bit value in the range 0 to 65535. A binding that pushes a negative or
        /// larger number fails conversion before reaching this setter.
        /// </summary>
        public ushort TemperatureUnit
        {
            get { return this.hlz; }
            set
            {
                if (this.hlz == value)
                    return;
                this.hlz = value;
                this.RaisePropertyChanged(()=>this.TemperatureUnit);
            }
        }

        public float TemperatureFactor
        {
            get { return this.hma; }
            set
            {
                if (this.hma == value)
                    return;
                this.hma = value;
                this.RaisePropertyChanged(()=>this.TemperatureFactor);
            }
        }

        public float TemperatureCalR0
        {
            get { return this.hmb; }
            set
            {
                if (this.hmb == value)
                    return;
                this.hmb = value;
                this.RaisePropertyChanged(()=>this.TemperatureCalR0);
            }
        }

        public float TemperatureCalR1
        {
            get { return this.hmc; }
            set
            {
                if (this.hmc == value)
                    return;
                this.hmc = value;
                this.RaisePropertyChanged(()=>this.TemperatureCalR1);
            }
        }

        public float TemperatureCalRtda
        {
            get { return this.hmd; }
            set
            {
                if (this.hmd == value)
                    return;
                this.hmd = value;
                this.RaisePropertyChanged(()=>this.TemperatureCalRtda);
            }
        }

        public float TemperatureCalT1
        {
            get { return this.hme; }
            set
            {
                if (this.hme == value)
                    return;
                this.hme = value;
                this.RaisePropertyChanged(()=>this.TemperatureCalT1);
            }
        }
        #endregion

        #region 指标数据校准

        /// <summary>
        /// Commands for reading, writing and restoring pH/ORP parameters. Each uses the same
        /// guarded setter pattern as the temperature commands.
        /// </summary>
        public ReactiveCommand pHORPReadCommand
        {
            get { return this.hmf; }
            set
            {
                if (Object.Equals(this.hmf, value))
                    return;
                this.hmf = value;
                this.RaisePropertyChanged(()=>this.pHORPReadCommand);
            }
        }

        public ReactiveCommand pHORPWriteCommand
        {
            get { return this.hmg; }
            set
            {
                if (Object.Equals(this.hmg, value))
                    return;
                this.hmg = value;
                this.RaisePropertyChanged(()=>this.pHORPWriteCommand);
            }
        }

        public ReactiveCommand pHORPRestoreParaCommand
        {
            get { return this.hmh; }
            set
            {
                if (Object.Equals(this.hmh, value))
                    return;
                this.hmh = value;
                this.RaisePropertyChanged(()=>this.pHORPRestoreParaCommand);
            }
        }

        public ReactiveCommand pHORPReadTestDataCommand
        {
            get { return this.hmi; }
            set
            {
                if (Object.Equals(this.hmi, value))
                    return;
                this.hmi = value;
                this.RaisePropertyChanged(()=>this.pHORPReadTestDataCommand);
            }
        }

        public ReactiveCommand pHORPWritePNCommand
        {
            get { return this.hmj; }
            set
            {
                if (Object.Equals(this.hmj, value))
                    return;
                this.hmj = value;
                this.RaisePropertyChanged(()=>this.pHORPWritePNCommand);
            }
        }

        /// <summary>
        /// Unsigned 32-bit value; the guard compares it exactly.
        /// </summary>
        public uint pHORModelPN
        {
            get { return this.hmk; }
            set
            {
                if (this.hmk == value)
                    return;
                this.hmk = value;
                this.RaisePropertyChanged(()=>this.pHORModelPN);
            }
        }

        public float pHAcidSlope
        {
            get { return this.hml; }
            set
            {
                if (this.hml == value)
                    return;
                this.hml = value;
                this.RaisePropertyChanged(()=>this.pHAcidSlope);
            }
        }

        public float pHAcidIntercept
        {
            get { return this.hmm; }
            set
            {
                if (this.hmm == value)
                    return;
                this.hmm = value;
                this.RaisePropertyChanged(()=>this.pHAcidIntercept);
            }
        }

        public float pHBaseSlope
        {
            get { return this.hmn; }
            set
            {
                if (this.hmn == value)
                    return;
                this.hmn = value;
                this.RaisePropertyChanged(()=>this.pHBaseSlope);
            }
        }

        public float pHBaseIntercept
        {
            get { return this.hmo; }
            set
            {
                if (this.hmo == value)
                    return;
                this.hmo = value;
                this.RaisePropertyChanged(()=>this.pHBaseIntercept);
            }
        }

        public float OrpSlope
        {
            get { return this.hmp; }
            set
            {
                if (this.hmp == value)
                    return;
                this.hmp = value;
                this.RaisePropertyChanged(()=>this.OrpSlope);
            }
        }

        public float OrpSolution
        {
            get { return this.hmq; }
            set
            {
                if (this.hmq == value)
                    return;
                this.hmq = value;
                this.RaisePropertyChanged(()=>this.OrpSolution);
            }
        }

        public float pH7Voltage
        {
            get { return this.hmr; }
            set
            {
                if (this.hmr == value)
                    return;
                this.hmr = value;
                this.RaisePropertyChanged(()=>this.pH7Voltage);
            }
        }

        /// <summary>
        /// String properties compare ordinally. "abc" and "ABC" count as different and notify. null
        /// and "" also differ, so clearing a field from null to empty raises a notification.
        /// </summary>
        public string pHORPSerial
        {
            get { return this.hms; }
            set
            {
                // string.Equals with StringComparison.Ordinal accepts null on either side, so this
                // guard does not throw when the field is still unset.
                if (string.Equals(this.hms, value, StringComparison.Ordinal))
                    return;
                this.hms = value;
                this.RaisePropertyChanged(()=>this.pHORPSerial);
            }
        }

        /// <summary>
        /// The ordinal guard means any character difference notifies, including case or separators.
        /// </summary>
        public string WirelessBaundMac
        {
            get { return this.hmt; }
            set
            {
                if (string.Equals(this.hmt, value, StringComparison.Ordinal))
                    return;
                this.hmt = value;
                this.RaisePropertyChanged(()=>this.WirelessBaundMac);
            }
        }

        /// <summary>
        /// Same exact-float guard as above; NaN written here notifies on every assignment.
        /// </summary>
        public float pHStableLimit
        {
            get { return this.hmu; }
            set
            {
                if (this.hmu == value)
                    return;
                this.hmu = value;
                this.RaisePropertyChanged(()=>this.pHStableLimit);
            }
        }

        public ReactiveCommand CalibratepHCommand
        {
            get { return this.hmv; }
            set
            {
                if (Object.Equals(this.hmv, value))
                    return;
                this.hmv = value;
                this.RaisePropertyChanged(()=>this.CalibratepHCommand);
            }
        }

        public ReactiveCommand MeasurepHCommand
        {
            get { return this.hmw; }
            set
            {
                if (Object.Equals(this.hmw, value))
                    return;
                this.hmw = value;
                this.RaisePropertyChanged(()=>this.MeasurepHCommand);
            }
        }

        /// <summary>
        /// Unsigned 16-bit value, so a negative entry cannot be stored.
        /// </summary>
        public ushort OrpCalibSolution
        {
            get { return this.hmx; }
            set
            {
                if (this.hmx == value)
                    return;
                this.hmx = value;
                this.RaisePropertyChanged(()=>this.OrpCalibSolution);
            }
        }

        public ReactiveCommand SetOrpCalSolutionCommand
        {
            get { return this.hmy; }
            set
            {
                if (Object.Equals(this.hmy, value))
                    return;
                this.hmy = value;
                this.RaisePropertyChanged(()=>this.SetOrpCalSolutionCommand);
            }
        }

        public ReactiveCommand CalibrateORPCommand
        {
            get { return this.hmz; }
            set
            {
                if (Object.Equals(this.hmz, value))
                    return;
                this.hmz = value;
                this.RaisePropertyChanged(()=>this.CalibrateORPCommand);
            }
        }

        public ReactiveCommand MeasureORPCommand
        {
            get { return this.hna; }
            set
            {
                if (Object.Equals(this.hna, value))
                    return;
                this.hna = value;
                this.RaisePropertyChanged(()=>this.MeasureORPCommand);
            }
        }

        /// <summary>
        /// Unsigned 32-bit product number, compared exactly.
        /// </summary>
        public uint pHModuleSysProductNumber
        {
            get { return this.hnb; }
            set
            {
                if (this.hnb == value)
                    return;
                this.hnb = value;
                this.RaisePropertyChanged(()=>this.pHModuleSysProductNumber);
            }
        }

        /// <summary>
        /// Module identity strings compare ordinally like the other string fields. A value that
        /// differs only in case still counts as a change.
        /// </summary>
        public string pHModuleSysDeviceName
        {
            get { return this.hnc; }
            set
            {
                if (string.Equals(this.hnc, value, StringComparison.Ordinal))
                    return;
                this.hnc = value;
                this.RaisePropertyChanged(()=>this.pHModuleSysDeviceName);
            }
        }

        public string pHModuleSysSerial
        {
            get { return this.hnd; }
            set
            {
                if (string.Equals(this.hnd, value, StringComparison.Ordinal))
                    return;
                this.hnd = value;
                this.RaisePropertyChanged(()=>this.pHModuleSysSerial);
            }
        }

        public string pHModuleSysHardVersion
        {
            get { return this.hne; }
            set
            {
                if (string.Equals(this.hne, value, StringComparison.Ordinal))
                    return;
                this.hne = value;
                this.RaisePropertyChanged(()=>this.pHModuleSysHardVersion);
            }
        }

        public string pHModuleSysSoftVersion
        {
            get { return this.hnf; }
            set
            {
                if (string.Equals(this.hnf, value, StringComparison.Ordinal))
                    return;
                this.hnf = value;
                this.RaisePropertyChanged(()=>this.pHModuleSysSoftVersion);
            }
        }

        public float pHModulepHAcidSlope
        {
            get { return this.hng; }
            set
            {
                if (this.hng == value)
                    return;
                this.hng = value;
                this.RaisePropertyChanged(()=>this.pHModulepHAcidSlope);
            }
        }

        public float pHModulepHAcidIntercept
        {
            get { return this.hnh; }
            set
            {
                if (this.hnh == value)
                    return;
                this.hnh = value;
                this.RaisePropertyChanged(()=>this.pHModulepHAcidIntercept);
            }
        }

        public float pHModulepHBaseSlope
        {
            get { return this.hni; }
            set
            {
                if (this.hni == value)
                    return;
                this.hni = value;
                this.RaisePropertyChanged(()=>this.pHModulepHBaseSlope);
            }
        }

        public float pHModulepHBaseIntercept
        {
            get { return this.hnj; }
            set
            {
                if (this.hnj == value)
                    return;
                this.hnj = value;
                this.RaisePropertyChanged(()=>this.pHModulepHBaseIntercept);
            }
        }

        public float pHModuleOrpSlope
        {
            get { return this.hnk; }
            set
            {
                if (this.hnk == value)
                    return;
                this.hnk = value;
                this.RaisePropertyChanged(()=>this.pHModuleOrpSlope);
            }
        }

        public float pHModuleOrpSolution
        {
            get { return this.hnl; }
            set
            {
                if (this.hnl == value)
                    return;
                this.hnl = value;
                this.RaisePropertyChanged(()=>this.pHModuleOrpSolution);
            }
        }

        public float pHModulepH7Voltage
        {
            get { return this.hnm; }
            set
            {
                if (this.hnm == value)
                    return;
                this.hnm = value;
                this.RaisePropertyChanged(()=>this.pHModulepH7Voltage);
            }
        }

        public float pHModulepH7CalibVoltage
        {
            get { return this.hnn; }
            set
            {
                if (this.hnn == value)
                    return;
                this.hnn = value;
                this.RaisePropertyChanged(()=>this.pHModulepH7CalibVoltage);
            }
        }

        public float pHModulepH4CalibVoltage
        {
            get { return this.hno; }
            set
            {
                if (this.hno == value)
                    return;
                this.hno = value;
                this.RaisePropertyChanged(()=>this.pHModulepH4CalibVoltage);
            }
        }

        public float pHModulepH10CalibVoltage
        {
            get { return this.hnp; }
            set
            {
                if (this.hnp == value)
                    return;
                this.hnp = value;
                this.RaisePropertyChanged(()=>this.pHModulepH10CalibVoltage);
            }
        }

        /// <summary>
        /// Unsigned 16-bit flag word, compared as a whole. A change in any bit raises a
        /// notification.
        /// </summary>
        public ushort pHModuleBTLEConfigFlag
        {
            get { return this.hnq; }
            set
            {
                if (this.hnq == value)
                    return;
                this.hnq = value;
                this.RaisePropertyChanged(()=>this.pHModuleBTLEConfigFlag);
            }
        }

        /// <summary>
        /// Unsigned 16-bit value, so it holds only 0 to 65535.
        /// </summary>
        public ushort pHModuleBatteryLowVoltage10
        {
            get { return this.hnr; }
            set
            {
                if (this.hnr == value)
                    return;
                this.hnr = value;
                this.RaisePropertyChanged(()=>this.pHModuleBatteryLowVoltage10);
            }
        }

        public float pHModuleTempRtdCurrent
        {
            get { return this.hns; }
            set
            {
                if (this.hns == value)
                    return;
                this.hns = value;
                this.RaisePropertyChanged(()=>this.pHModuleTempRtdCurrent);
            }
        }

        public float pHModuleTempR0
        {
            get { return this.hnt; }
            set
            {
                if (this.hnt == value)
                    return;
                this.hnt = value;
                this.RaisePropertyChanged(()=>this.pHModuleTempR0);
            }
        }

        public float pHModuleTempRtda
        {
            get { return this.hnu; }
            set
            {
                if (this.hnu == value)
                    return;
                this.hnu = value;
                this.RaisePropertyChanged(()=>this.pHModuleTempRtda);
            }
        }
        
        /// <summary>
        /// Unsigned 16-bit value, compared exactly.
        /// </summary>
        public ushort pHModuleBatteryVoltage
        {
            get { return this.hnv; }
            set
            {
                if (this.hnv == value)
                    return;
                this.hnv = value;
                this.RaisePropertyChanged(()=>this.pHModuleBatteryVoltage);
            }
        }

        /// <summary>
        /// Unsigned 32-bit seconds counter. It can hold up to 4294967295 seconds, about 136 years,
        /// before it would wrap.
        /// </summary>
        public uint pHModuleRunTimeSec
        {
            get { return this.hnw; }
            set
            {
                if (this.hnw == value)
                    return;
                this.hnw = value;
                this.RaisePropertyChanged(()=>this.pHModuleRunTimeSec);
            }
        }

        /// <summary>
        /// Float value; the exact-equality guard applies, including the NaN behaviour noted above.
        /// </summary>
        public float pHModuleBattery
        {
            get { return this.hnx; }
            set
            {
                if (this.hnx == value)
                    return;
                this.hnx = value;
                this.RaisePropertyChanged(()=>this.pHModuleBattery);
            }
        }

        public ReactiveCommand pHModuleSysReadCommand
        {
            get { return this.hny; }
            set
            {
                if (Object.Equals(this.hny, value))
                    return;
                this.hny = value;
                this.RaisePropertyChanged(()=>this.pHModuleSysReadCommand);
            }
        }

        public ReactiveCommand pHModuleParaReadCommand
        {
            get { return this.hnz; }
            set
            {
                if (Object.Equals(this.hnz, value))
                    return;
                this.hnz = value;
                this.RaisePropertyChanged(()=>this.pHModuleParaReadCommand);
            }
        }

        #endregion

        #region Fluorescein calibrate

        /// <summary>
        /// Fluorescence commands follow the same guarded setter pattern. Replacing one with a new
        /// instance notifies its binding.
        /// </summary>
        public ReactiveCommand FluoresceinReadCommand
        {
            get { return this.hoa; }
            set
            {
                if (Object.Equals(this.hoa, value))
                    return;
                this.hoa = value;
                this.RaisePropertyChanged(()=>this.FluoresceinReadCommand);
            }
        }

        public ReactiveCommand FluoresceinWriteCommand
        {
            get { return this.hob; }
            set
            {
                if (Object.Equals(this.hob, value))
                    return;
                this.hob = value;
                this.RaisePropertyChanged(()=>this.FluoresceinWriteCommand);
            }
        }

        public ReactiveCommand FluoresceinReadAdCommand
        {
            get { return this.hoc; }
            set
            {
                if (Object.Equals(this.hoc, value))
                    return;
                this.hoc = value;
                this.RaisePropertyChanged(()=>this.FluoresceinReadAdCommand);
            }
        }

        public ReactiveCommand FluoresceinAutoCurrentCommand
        {
            get { return this.hod; }
            set
            {
                if (Object.Equals(this.hod, value))
                    return;
                this.hod = value;
                this.RaisePropertyChanged(()=>this.FluoresceinAutoCurrentCommand);
            }
        }

        public ReactiveCommand FlouoresceinReadSampleCommand
        {
            get { return this.hoe; }
            set
            {
                if (Object.Equals(this.hoe, value))
                    return;
                this.hoe = value;
                this.RaisePropertyChanged(()=>this.FlouoresceinReadSampleCommand);
            }
        }

        /// <summary>
        /// The ordinal comparison makes case-only edits count as changes. null and "" are distinct.
        /// </summary>
        public string FluoresceinName
        {
            get { return this.hof; }
            set
            {
                if (string.Equals(this.hof, value, StringComparison.Ordinal))
                    return;
                this.hof = value;
                this.RaisePropertyChanged(() => this.FluoresceinName);
            }
        }

        /// <summary>
        /// Exact float comparison; see the NaN and signed-zero notes above.
        /// </summary>
        public float FluoresceinRatio
        {
            get { return this.hog; }
            set
            {
                if (this.hog == value)
                    return;
                this.hog = value;
                this.RaisePropertyChanged(() => this.FluoresceinRatio);
            }
        }

        /// <summary>
        /// Slope and offset fields come in indexed triples 0, 1 and 2. Each one notifies
        /// independently, so updating a set of three raises up to three notifications.
        /// </summary>
        public float FluoresceinSlope0
        {
            get { return this.hoh; }
            set
            {
                if (this.hoh == value)
                    return;
                this.hoh = value;
                this.RaisePropertyChanged(() => this.FluoresceinSlope0);
            }
        }

        public float FluoresceinSlope1
        {
            get { return this.hoi; }
            set
            {
                if (this.hoi == value)
                    return;
                this.hoi = value;
                this.RaisePropertyChanged(() => this.FluoresceinSlope1);
            }
        }

        public float FluoresceinSlope2
        {
            get { return this.hoj; }
            set
            {
                if (this.hoj == value)
                    return;
                this.hoj = value;
                this.RaisePropertyChanged(() => this.FluoresceinSlope2);
            }
        }

        public float FluoresceinOffset0
        {
            get { return this.hok; }
            set
            {
                if (this.hok == value)
                    return;
                this.hok = value;
                this.RaisePropertyChanged(() => this.FluoresceinOffset0);
            }
        }

        public float FluoresceinOffset1
        {
            get { return this.hol; }
            set
            {
                if (this.hol == value)
                    return;
                this.hol = value;
                this.RaisePropertyChanged(() => this.FluoresceinOffset1);
            }
        }

        public float FluoresceinOffset2
        {
            get { return this.hom; }
            set
            {
                if (this.hom == value)
                    return;
                this.hom = value;
                this.RaisePropertyChanged(() => this.FluoresceinOffset2);
            }
        }

        /// <summary>
        /// Unsigned 16-bit values in the range 0 to 65535, one per index matching the slope and
        /// offset triples.
        /// </summary>
        public ushort Fluoresceins470Di0
        {
            get { return this.hon; }
            set
            {
                if (this.hon == value)
                    return;
                this.hon = value;
                this.RaisePropertyChanged(() => this.Fluoresceins470Di0);
            }
        }

        public ushort Fluoresceins470Di1
        {
            get { return this.hoo; }
            set
            {
                if (this.hoo == value)
                    return;
                this.hoo = value;
                this.RaisePropertyChanged(() => this.Fluoresceins470Di1);
            }
        }

        public ushort Fluoresceins470Di2
        {
            get { return this.hop; }
            set
            {
                if (this.hop == value)
                    return;
                this.hop = value;
                this.RaisePropertyChanged(() => this.Fluoresceins470Di2);
            }
        }

        #endregion
    }
}
