/*
 * Reads calibration, optical, brush and temperature values from a probe over Modbus and shows them
 * as bindable text for a diagnosis screen. The constructor uses the product id and firmware
 * version to set two flags. LoadDiagnosisAsync then reads register blocks in a fixed order through
 * the LT635-typed master. It formats floats to two or four decimals and integer registers as plain
 * numbers. Each property setter raises a change notification only when the stored value changes.
 * The high-range intercept and the low-range coefficients are read only when the firmware flag set
 * at construction holds.
 */
namespace torsaTix.Core.ViewModels
{
    using System.Threading.Tasks;
    using MvvmCross;
    using MvvmCross.Commands;
    using torsaTix.Model;
    using torsaTix.Modbus;

    /// <summary>
    /// Marks every member of the class for preservation, so the properties and the command reached
    /// through data binding are kept when the app is linked.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class LT635DiagnosisViewModel : ProbeDiagnosisViewModel
    {
        /// <summary>
        /// The localized clean message text is read once, when the instance is created, and is not
        /// refreshed afterwards.
        /// </summary>
        private readonly string cleanMessage = Resources.Resources.ST5XXDiagnosisViewModel_CleanMessage;
        /// <summary>
        /// These two are plain public fields, not notifying properties. Both start true, and a
        /// later change raises no PropertyChanged event, so a view bound to them is not told about
        /// it.
        /// </summary>
        public bool IsDiagnosisConditionVisible = true;
        public bool IsCleanlinessCheckVisible = true;

        /// <summary>
        /// Backing flag for isLastVer. It is set once in the constructor and later gates the extra
        /// reads at the end of LoadDiagnosisAsync.
        /// </summary>
        private bool isLastVersion;
        /// <summary>
        /// Backing flag for isLT635. It is true only when the product id is LT635B.
        /// </summary>
        private bool isLt635;

        /// <summary>
        /// The string fields hold values that LoadDiagnosisAsync has already formatted, so the view
        /// binds text and does no number formatting of its own.
        /// </summary>
        private string slopelow;
        private string interceptlow;

        private string slopemid;
        private string interceptmid;

        private string slopehigh;
        private string intercepthigh;

        private string s365lowGain;
        private string s365midGain;

        private string s365low;
        private string s365mid;

        private string s365diLow;
        private string s365diMid;

        private string operation_mode;
        private string s365DataOffset;

        private string range_low;
        private string smoothingfactor;

        /// <summary>
        /// This field starts null and is filled only by the conditional branch at the end of
        /// LoadDiagnosisAsync.
        /// </summary>
        private string highMapIntercept;


        private string cS850Low;
        private string s850low;


        private string brushenable;
        private string brushtimes;
        private string brushcycle;

        private string brusherror;
        private string brusherrorT;


        private string currenttemp;

        /// <summary>
        /// lowa, lowb and lowc are filled from one three-float read, and only on the same
        /// conditional branch as highMapIntercept.
        /// </summary>
        private string lowa;
        private string lowb;
        private string lowc;

        private string cS365Low;
        private string s365darkLow;

        private MvxCommand cleanlinessCheckCommand;

        private bool isClean;

        private bool isWarning;
        private bool pleaseClean;

        private bool diagMessageVisible;

        /// <summary>
        /// This is the probe instance that the Probe override hands to the base class.
        /// </summary>
        private ST500 _lt635;


        /// <summary>
        /// Computed in the constructor from product id and firmware version. LoadDiagnosisAsync
        /// checks it together with the product id before reading the high-range intercept and the
        /// low-range coefficients.
        /// </summary>
        public bool isLastVer
        {
            get => this.isLastVersion;
            set
            {
                // Assigning an equal value returns early, so repeating an assignment raises no
                // notification.
                if (this.isLastVersion == value)
                {
                    return;
                }

                this.isLastVersion = value;
                this.RaisePropertyChanged(() => this.isLastVer);
            }
        }


        public bool isLT635
        {
            get => this.isLt635;
            set
            {
                if (this.isLt635 == value)
                {
                    return;
                }

                this.isLt635 = value;
                this.RaisePropertyChanged(() => this.isLT635);
            }
        }

        /// <summary>
        /// Every string property below follows one pattern. An ordinal, case-sensitive comparison
        /// skips the update when the text is unchanged, and two nulls count as equal. Otherwise the
        /// field is stored and PropertyChanged is raised for the property named in the lambda.
        /// </summary>
        public string Slopelow
        {
            get => this.slopelow;
            set
            {
                // With an ordinal comparison, "1.5000" and "1.5" count as different text, so
                // reformatting the same number would still notify.
                if (string.Equals(this.slopelow, value,  System.StringComparison.Ordinal))
                {
                    return;
                }

                this.slopelow = value;
                this.RaisePropertyChanged(() => this.Slopelow);
            }
        }

        public string interceptLow
        {
            get => this.interceptlow;
            set
            {
                if (string.Equals(this.interceptlow, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                this.interceptlow = value;
                this.RaisePropertyChanged(() => this.interceptLow);
            }
        }

        public string Slopemid
        {
            get => this.slopemid;
            set
            {
                if (string.Equals(this.slopemid, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                this.slopemid = value;
                this.RaisePropertyChanged(() => this.Slopemid);
            }
        }

        public string Interceptmid
        {
            get => this.interceptmid;
            set
            {
                if (string.Equals(this.interceptmid, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                this.interceptmid = value;
                this.RaisePropertyChanged(() => this.Interceptmid);
            }
        }

        public string slopeHigh
        {
            get => this.slopehigh;
            set
            {
                if (string.Equals(this.slopehigh, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                this.slopehigh = value;
                this.RaisePropertyChanged(() => this.slopeHigh);
            }
        }

        public string interceptHigh
        {
            get => this.intercepthigh;
            set
            {
                if (string.Equals(this.intercepthigh, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                this.intercepthigh = value;
                this.RaisePropertyChanged(() => this.interceptHigh);
            }
        }

        public string s365LowGain
        {
            get => this.s365lowGain;
            set
            {
                if (string.Equals(this.s365lowGain, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                this.s365lowGain = value;
                this.RaisePropertyChanged(() => this.s365LowGain);
            }
        }

        public string s365MidGain
        {
            get => this.s365midGain;
            set
            {
                if (string.Equals(this.s365midGain, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                this.s365midGain = value;
                this.RaisePropertyChanged(() => this.s365MidGain);
            }
        }

        public string s365Low
        {
            get => this.s365low;
            set
            {
                if (string.Equals(this.s365low, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                this.s365low = value;
                this.RaisePropertyChanged(() => this.s365Low);
            }
        }

        public string s365Mid
        {
            get => this.s365mid;
            set
            {
                if (string.Equals(this.s365mid, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                this.s365mid = value;
                this.RaisePropertyChanged(() => this.s365Mid);
            }
        }

        public string s365DiLow
        {
            get => this.s365diLow;
            set
            {
                if (string.Equals(this.s365diLow, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                this.s365diLow = value;
                this.RaisePropertyChanged(() => this.s365DiLow);
            }
        }

        public string s365DiMid
        {
            get => this.s365diMid;
            set
            {
                if (string.Equals(this.s365diMid, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                this.s365diMid = value;
                this.RaisePropertyChanged(() => this.s365DiMid);
            }
        }

        public string Operation_mode
        {
            get => this.operation_mode;
            set
            {
                if (string.Equals(this.operation_mode, value,  System.StringComparison.Ordinal))
                {
                    return;
                }

                this.operation_mode = value;
                this.RaisePropertyChanged(() => this.Operation_mode);
            }
        }

        public string s365dataoffset
        {
            get => this.s365DataOffset;
            set
            {
                if (string.Equals(this.s365DataOffset, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                this.s365DataOffset = value;
                this.RaisePropertyChanged(() => this.s365dataoffset);
            }
        }

        public string Range_low
        {
            get => this.range_low;
            set
            {
                if (string.Equals(this.range_low, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                this.range_low = value;
                this.RaisePropertyChanged(() => this.Range_low);
            }
        }

        public string Smoothingfactor
        {
            get => this.smoothingfactor;
            set
            {
                if (string.Equals(this.smoothingfactor, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                this.smoothingfactor = value;
                this.RaisePropertyChanged(() => this.Smoothingfactor);
            }
        }

        /// <summary>
        /// Stays null unless the product is LT635 and isLastVer holds when LoadDiagnosisAsync runs.
        /// </summary>
        public string highMaplntercept
        {
            get => this.highMapIntercept;
            set
            {
                if (string.Equals(this.highMapIntercept, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                this.highMapIntercept = value;
                this.RaisePropertyChanged(() => this.highMaplntercept);
            }
        }

        public string CS850Low
        {
            get => this.cS850Low;
            set
            {
                if (string.Equals(this.cS850Low, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                this.cS850Low = value;
                this.RaisePropertyChanged(() => this.CS850Low);
            }
        }


        public string s850Low
        {
            get => this.s850low;
            set
            {
                if (string.Equals(this.s850low, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                this.s850low = value;
                this.RaisePropertyChanged(() => this.s850Low);
            }
        }
        public string brushEnable
        {
            get => this.brushenable;
            set
            {
                if (string.Equals(this.brushenable, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                this.brushenable = value;
                this.RaisePropertyChanged(() => this.brushEnable);
            }
        }
        public string brushTimes
        {
            get => this.brushtimes;
            set
            {
                if (string.Equals(this.brushtimes, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                this.brushtimes = value;
                this.RaisePropertyChanged(() => this.brushTimes);
            }
        }
        public string brushCycle
        {
            get => this.brushcycle;
            set
            {
                if (string.Equals(this.brushcycle, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                this.brushcycle = value;
                this.RaisePropertyChanged(() => this.brushCycle);
            }
        }
        public string brushError
        {
            get => this.brusherror;
            set
            {
                if (string.Equals(this.brusherror, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                this.brusherror = value;
                this.RaisePropertyChanged(() => this.brushError);
            }
        }
        public string brushErrorT
        {
            get => this.brusherrorT;
            set
            {
                if (string.Equals(this.brusherrorT, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                this.brusherrorT = value;
                this.RaisePropertyChanged(() => this.brushErrorT);
            }
        }

        public string currentTemp
        {
            get => this.currenttemp;
            set
            {
                if (string.Equals(this.currenttemp, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                this.currenttemp = value;
                this.RaisePropertyChanged(() => this.currentTemp);
            }
        }

        /// <summary>
        /// lowA, lowB and lowC stay null on other products or older firmware, because only the
        /// gated branch of LoadDiagnosisAsync assigns them.
        /// </summary>
        public string lowA
        {
            get => this.lowa;
            set
            {
                if (string.Equals(this.lowa, value,  System.StringComparison.Ordinal))
                {
                    return;
                }

                this.lowa = value;
                this.RaisePropertyChanged(() => this.lowA);
            }
        }
        public string lowB
        {
            get => this.lowb;
            set
            {
                if (string.Equals(this.lowb, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                this.lowb = value;
                this.RaisePropertyChanged(() => this.lowB);
            }
        }
        public string lowC
        {
            get => this.lowc;
            set
            {
                if (string.Equals(this.lowc, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                this.lowc = value;
                this.RaisePropertyChanged(() => this.lowC);
            }
        }

        public string cs365Low
        {
            get => this.cS365Low;
            set
            {
                if (string.Equals(this.cS365Low, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                this.cS365Low = value;
                this.RaisePropertyChanged(() => this.cs365Low);
            }
        }

        public string s365DarkLow
        {
            get => this.s365darkLow;
            set
            {
                if (string.Equals(this.s365darkLow, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                this.s365darkLow = value;
                this.RaisePropertyChanged(() => this.s365DarkLow);
            }
        }

        /// <summary>
        /// The comparison uses object.Equals, so assigning the same command instance again raises
        /// nothing.
        /// </summary>
        public MvxCommand CleanlinessCheckCommand
        {
            get => this.cleanlinessCheckCommand;
            set
            {
                if (Equals(this.cleanlinessCheckCommand, value))
                {
                    return;
                }

                this.cleanlinessCheckCommand = value;
                this.RaisePropertyChanged(() => this.CleanlinessCheckCommand);
            }
        }

        /// <summary>
        /// IsClean, IsWarning and PleaseClean each notify on their own. Setting one of them does
        /// not change the others.
        /// </summary>
        public bool IsClean
        {
            get => this.isClean;
            set
            {
                if (this.isClean == value)
                {
                    return;
                }

                this.isClean = value;
                this.RaisePropertyChanged(() => this.IsClean);
            }
        }

        public bool IsWarning
        {
            get => this.isWarning;
            set
            {
                if (this.isWarning == value)
                {
                    return;
                }

                this.isWarning = value;
                this.RaisePropertyChanged(() => this.IsWarning);
            }
        }

        public bool PleaseClean
        {
            get => this.pleaseClean;
            set
            {
                if (this.pleaseClean == value)
                {
                    return;
                }

                this.pleaseClean = value;
                this.RaisePropertyChanged(() => this.PleaseClean);
            }
        }


        /// <summary>
        /// Same early-return pattern as the other flags: only a real change from true to false, or
        /// back, reaches the view.
        /// </summary>
        public bool DiagMessageVisible
        {
            get => this.diagMessageVisible;
            set
            {
                if (this.diagMessageVisible == value)
                {
                    return;
                }

                this.diagMessageVisible = value;
                this.RaisePropertyChanged(() => this.DiagMessageVisible);
            }
        }

        /// <summary>
        /// Hands the master and the page parameter to the base constructor first. It then sets both
        /// product flags through their properties, so the flags raise change notifications.
        /// </summary>
        public LT635DiagnosisViewModel(
            ProbeModbusMaster ble,
            DevicePageParameter name) : base(ble, name)
        {
            // True only for product LT635 with a firmware version that VersionNum rates greater
            // than or equal to "1.0r57". Because && short-circuits, FwVersion is not parsed at all
            // for other products.
            isLastVer = (ProductId == ProductId.LT635) && new VersionNum(name.FwVersion).GreaterOrEqual("1.0r57");
            // This is set from a different product id, LT635B. Since isLastVer requires LT635, for
            // any one device at most one of the two flags is true.
            isLT635 = (ProductId == ProductId.LT635B);
        }

        /// <summary>
        /// Hides the base property with a typed view of the same master. The cast throws
        /// InvalidCastException if the base holds a master of another type, and every read in
        /// LoadDiagnosisAsync goes through this property.
        /// </summary>
        public new LT635ModbusRtuMaster ModbusRtuMaster  
        {
            get { return (LT635ModbusRtuMaster)base.ModbusRtuMaster; }
        }

        /// <summary>
        /// Gives the base class the probe held in _lt635 rather than one of its own.
        /// </summary>
        protected override Model.Probe Probe
        {
            get { return this._lt635; }
        }

        /// <summary>
        /// Defers wholly to the base tab start-up. No registers are read in this override.
        /// </summary>
        public override async Task StartTab()
        {
            
            await base.StartTab();

        }

        /// <summary>
        /// Each read is awaited before the next starts, so the properties fill in the order
        /// written. If a read throws, the method stops there: properties set earlier keep their new
        /// values and later ones keep their old ones.
        /// </summary>
        public override async Task LoadDiagnosisAsync()
        {
            //Slope(low),Intercept(low)
            var lowmidSlopeOfInter = await this.ModbusRtuMaster.ReadMultipleFloats(48001, 3);
            // F4 rounds to four decimals, so 1.23456 shows as "1.2346". The text uses the current
            // culture, so the decimal separator may be a comma. Only the first two of the three
            // floats read are used.
            this.Slopelow = lowmidSlopeOfInter[0].ToString("F4");
            this.interceptLow = lowmidSlopeOfInter[1].ToString("F4");
            //Slope(mid),Intercept(mid),Slope(high),Intercept(high)
            var midhighSlopeOfInter = await this.ModbusRtuMaster.ReadMultipleFloats(48005, 4);
            // The four floats map in order to slope and intercept for mid, then slope and
            // intercept for high.
            this.Slopemid = midhighSlopeOfInter[0].ToString("F4");
            this.Interceptmid = midhighSlopeOfInter[1].ToString("F4");
            this.slopeHigh = midhighSlopeOfInter[2].ToString("F4");
            this.interceptHigh = midhighSlopeOfInter[3].ToString("F4");
            // A single block of 16 registers. Only entries 0, 1, 3, 4, 6, 9 and 10 are shown, and
            // each becomes plain integer text with no scaling.
            var eeprom = await this.ModbusRtuMaster.ReadMultipleRegisters(48017, 16);
            this.s365LowGain = eeprom[0].ToString();
            this.s365MidGain = eeprom[1].ToString();
            this.s365Low = eeprom[3].ToString();
            this.s365Mid = eeprom[4].ToString();
            this.s365DarkLow = eeprom[6].ToString();
            this.s365DiLow = eeprom[9].ToString();
            this.s365DiMid = eeprom[10].ToString();
            // This one register is read on its own rather than as part of the 16-register block
            // above.
            var cs365Low = await this.ModbusRtuMaster.ReadMultipleRegisters(48014, 1);
            this.cs365Low = cs365Low[0].ToString();
            // The operation mode is shown as its raw number. No mapping to a name happens here.
            var operationModeRegs = await this.ModbusRtuMaster.ReadMultipleRegisters(43032, 1);
            this.Operation_mode = operationModeRegs[0].ToString();
            // F2 keeps two decimals, so 3.14159 shows as "3.14". Smoothing factor and low range
            // below use the same format.
            var s365DataOffsetRegs = await this.ModbusRtuMaster.ReadMultipleFloats(43033, 1);
            this.s365dataoffset = s365DataOffsetRegs[0].ToString("F2");
            var smoothingFactorRegs = await this.ModbusRtuMaster.ReadMultipleFloats(43003, 1);
            this.Smoothingfactor = smoothingFactorRegs[0].ToString("F2");
            var rangeLowRegs = await this.ModbusRtuMaster.ReadMultipleFloats(43006, 1);
            this.Range_low = rangeLowRegs[0].ToString("F2");
            // A block of 15 registers. Entries 0 to 2, 8 to 10 and 14 feed the brush, error and
            // 850 values, and entry 14 is the last one in the block.
            var brushRegister = await this.ModbusRtuMaster.ReadMultipleRegisters(48032, 15);
            this.brushEnable = brushRegister[0].ToString();
            this.brushTimes = brushRegister[1].ToString();
            this.brushCycle = brushRegister[2].ToString();
            this.brushError = brushRegister[8].ToString();
            this.brushErrorT = brushRegister[9].ToString();
            this.CS850Low = brushRegister[10].ToString();
            this.s850Low = brushRegister[14].ToString();
            // The temperature register is shown as raw integer text. No unit conversion or scaling
            // is applied here.
            var currentTemp = await this.ModbusRtuMaster.ReadMultipleRegisters(49031, 1);
            this.currentTemp = currentTemp[0].ToString();
            // The product check repeats part of the test made in the constructor, so both
            // conditions must hold. Otherwise highMaplntercept and lowA to lowC keep whatever they
            // held before.
            if ((this.ProductId == ProductId.LT635) && this.isLastVer)
            {                
                // One float, shown with four decimals like the slopes and intercepts above.
                var Mi = await this.ModbusRtuMaster.ReadMultipleFloats(48050, 1);
                this.highMaplntercept = Mi[0].ToString("F4");
                // Three consecutive floats, shown in order as lowA, lowB and lowC with two
                // decimals each.
                var Abc = await this.ModbusRtuMaster.ReadMultipleFloats(48026, 3);
                this.lowA = Abc[0].ToString("F2");
                this.lowB = Abc[1].ToString("F2");
                this.lowC = Abc[2].ToString("F2");
            }
        }
    }
}
