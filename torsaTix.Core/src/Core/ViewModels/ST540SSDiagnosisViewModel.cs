/*
 * Reads an ST540SS probe's diagnostic values and exposes them as text for display.
 * LoadDiagnosisAsync pauses live reading, reads two float blocks and one register block through
 * ST540SSModbusRtuMaster, and writes each value into a string property. Every setter raises
 * PropertyChanged only when the text actually changes. If a read fails partway, properties already
 * set keep their new text and the rest keep their old text, and live reading is turned back on
 * either way.
 */
namespace torsaTix.Core.ViewModels
{
    using MvvmCross;
    using System;
    using System.Threading.Tasks;
    using torsaTix.Model;
    using torsaTix.Modbus;

    /// <summary>
    /// Preserve keeps every property through linking so that bindings can still reach them.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class ST540SSDiagnosisViewModel : ProbeDiagnosisViewModel
    {
        /// <summary>
        /// Backing text for the first float read at 46000, with two decimals.
        /// </summary>
        private string ndsa;

        /// <summary>
        /// Backing text for the second float read at 46000.
        /// </summary>
        private string ndsaMa;

        /// <summary>
        /// Backing text for the first float of the block at 48001.
        /// </summary>
        private string slope;

        /// <summary>
        /// Backing text for the float at index 2 of the block at 48001.
        /// </summary>
        private string t1;

        /// <summary>
        /// Backing text for the float at index 3 of the block at 48001.
        /// </summary>
        private string t2;

        /// <summary>
        /// This field and the next three hold indices 0 to 3 of the register block at 48010.
        /// </summary>
        private string ct420;

        private string cs420;

        private string ct365;

        private string cs365;

        /// <summary>
        /// This field and the next three hold indices 4 to 7 of the register block at 48010.
        /// </summary>
        private string t420Gain;

        private string s420Gain;

        private string t365Gain;

        private string s365Gain;

        /// <summary>
        /// This field and the next three hold indices 8 to 11 of the register block at 48010.
        /// </summary>
        private string t420Di;

        private string s420Di;

        private string t365Di;

        private string s365Di;

        /// <summary>
        /// This field and the next three hold indices 12 to 15 of the register block at 48010.
        /// </summary>
        private string t420;

        private string s420;

        private string t365;

        private string s365;

        /// <summary>
        /// This field and the next three hold indices 16 to 19 of the register block at 48010.
        /// </summary>
        private string t420Dark;

        private string s420Dark;

        private string t365Dark;

        private string s365Dark;

        /// <summary>
        /// Returned by the Probe override below.
        /// </summary>
        private ST500 _ST540SS;

        /// <summary>
        /// Every property here follows the same pattern. The ordinal comparison returns early on
        /// equal text, including two nulls, so reloading an unchanged value such as "12.50" raises
        /// no event.
        /// </summary>
        public string NDSA
        {
            get
            {
                return this.ndsa;
            }

            set
            {
                if (string.Equals(this.ndsa, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.ndsa = value;
                this.RaisePropertyChanged(() => this.NDSA);
            }
        }

        /// <summary>
        /// Shows the second float at 46000 with two decimals.
        /// </summary>
        public string NDSA_mA
        {
            get
            {
                return this.ndsaMa;
            }

            set
            {
                if (string.Equals(this.ndsaMa, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.ndsaMa = value;
                this.RaisePropertyChanged(() => this.NDSA_mA);
            }
        }

        /// <summary>
        /// Shows the first float at 48001. The float at index 1 of that block is read but shown
        /// nowhere.
        /// </summary>
        public string Slope
        {
            get
            {
                return this.slope;
            }

            set
            {
                if (string.Equals(this.slope, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.slope = value;
                this.RaisePropertyChanged(() => this.Slope);
            }
        }

        /// <summary>
        /// Shows the float at index 2 of the block at 48001.
        /// </summary>
        public string T1
        {
            get
            {
                return this.t1;
            }

            set
            {
                if (string.Equals(this.t1, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.t1 = value;
                this.RaisePropertyChanged(() => this.T1);
            }
        }

        /// <summary>
        /// Shows the float at index 3 of the block at 48001.
        /// </summary>
        public string T2
        {
            get
            {
                return this.t2;
            }

            set
            {
                if (string.Equals(this.t2, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.t2 = value;
                this.RaisePropertyChanged(() => this.T2);
            }
        }

        /// <summary>
        /// Shows register 48010 index 0 as a plain unsigned integer.
        /// </summary>
        public string CT420
        {
            get
            {
                return this.ct420;
            }

            set
            {
                if (string.Equals(this.ct420, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.ct420 = value;
                this.RaisePropertyChanged(() => this.CT420);
            }
        }

        /// <summary>
        /// Shows register block index 1.
        /// </summary>
        public string CS420
        {
            get
            {
                return this.cs420;
            }

            set
            {
                if (string.Equals(this.cs420, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.cs420 = value;
                this.RaisePropertyChanged(() => this.CS420);
            }
        }

        /// <summary>
        /// Shows register block index 2.
        /// </summary>
        public string CT365
        {
            get
            {
                return this.ct365;
            }

            set
            {
                if (string.Equals(this.ct365, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.ct365 = value;
                this.RaisePropertyChanged(() => this.CT365);
            }
        }

        /// <summary>
        /// Shows register block index 3.
        /// </summary>
        public string CS365
        {
            get
            {
                return this.cs365;
            }

            set
            {
                if (string.Equals(this.cs365, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.cs365 = value;
                this.RaisePropertyChanged(() => this.CS365);
            }
        }

        /// <summary>
        /// Shows register block index 4.
        /// </summary>
        public string T420_Gain
        {
            get
            {
                return this.t420Gain;
            }

            set
            {
                if (string.Equals(this.t420Gain, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.t420Gain = value;
                this.RaisePropertyChanged(() => this.T420_Gain);
            }
        }

        /// <summary>
        /// Shows register block index 5.
        /// </summary>
        public string S420_Gain
        {
            get
            {
                return this.s420Gain;
            }

            set
            {
                if (string.Equals(this.s420Gain, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.s420Gain = value;
                this.RaisePropertyChanged(() => this.S420_Gain);
            }
        }

        /// <summary>
        /// Shows register block index 6.
        /// </summary>
        public string T365_Gain
        {
            get
            {
                return this.t365Gain;
            }

            set
            {
                if (string.Equals(this.t365Gain, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.t365Gain = value;
                this.RaisePropertyChanged(() => this.T365_Gain);
            }
        }

        /// <summary>
        /// Shows register block index 7.
        /// </summary>
        public string S365_Gain
        {
            get
            {
                return this.s365Gain;
            }

            set
            {
                if (string.Equals(this.s365Gain, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.s365Gain = value;
                this.RaisePropertyChanged(() => this.S365_Gain);
            }
        }

        /// <summary>
        /// Shows register block index 8.
        /// </summary>
        public string T420DI
        {
            get
            {
                return this.t420Di;
            }

            set
            {
                if (string.Equals(this.t420Di, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.t420Di = value;
                this.RaisePropertyChanged(() => this.T420DI);
            }
        }

        /// <summary>
        /// Shows register block index 9.
        /// </summary>
        public string S420DI
        {
            get
            {
                return this.s420Di;
            }

            set
            {
                if (string.Equals(this.s420Di, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.s420Di = value;
                this.RaisePropertyChanged(() => this.S420DI);
            }
        }

        /// <summary>
        /// Shows register block index 10.
        /// </summary>
        public string T365DI
        {
            get
            {
                return this.t365Di;
            }

            set
            {
                if (string.Equals(this.t365Di, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.t365Di = value;
                this.RaisePropertyChanged(() => this.T365DI);
            }
        }

        /// <summary>
        /// Shows register block index 11.
        /// </summary>
        public string S365DI
        {
            get
            {
                return this.s365Di;
            }

            set
            {
                if (string.Equals(this.s365Di, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.s365Di = value;
                this.RaisePropertyChanged(() => this.S365DI);
            }
        }

        /// <summary>
        /// Shows register block index 12.
        /// </summary>
        public string T420
        {
            get
            {
                return this.t420;
            }

            set
            {
                if (string.Equals(this.t420, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.t420 = value;
                this.RaisePropertyChanged(() => this.T420);
            }
        }

        /// <summary>
        /// Shows register block index 13.
        /// </summary>
        public string S420
        {
            get
            {
                return this.s420;
            }

            set
            {
                if (string.Equals(this.s420, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.s420 = value;
                this.RaisePropertyChanged(() => this.S420);
            }
        }

        /// <summary>
        /// Shows register block index 14.
        /// </summary>
        public string T365
        {
            get
            {
                return this.t365;
            }

            set
            {
                if (string.Equals(this.t365, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.t365 = value;
                this.RaisePropertyChanged(() => this.T365);
            }
        }

        /// <summary>
        /// Shows register block index 15.
        /// </summary>
        public string S365
        {
            get
            {
                return this.s365;
            }

            set
            {
                if (string.Equals(this.s365, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.s365 = value;
                this.RaisePropertyChanged(() => this.S365);
            }
        }

        /// <summary>
        /// Shows register block index 16.
        /// </summary>
        public string T420Dark
        {
            get
            {
                return this.t420Dark;
            }

            set
            {
                if (string.Equals(this.t420Dark, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.t420Dark = value;
                this.RaisePropertyChanged(() => this.T420Dark);
            }
        }

        /// <summary>
        /// Shows register block index 17.
        /// </summary>
        public string S420Dark
        {
            get
            {
                return this.s420Dark;
            }

            set
            {
                if (string.Equals(this.s420Dark, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.s420Dark = value;
                this.RaisePropertyChanged(() => this.S420Dark);
            }
        }

        /// <summary>
        /// Shows register block index 18.
        /// </summary>
        public string T365Dark
        {
            get
            {
                return this.t365Dark;
            }

            set
            {
                if (string.Equals(this.t365Dark, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.t365Dark = value;
                this.RaisePropertyChanged(() => this.T365Dark);
            }
        }

        /// <summary>
        /// Shows register block index 19, the last of the 24 registers that is displayed.
        /// </summary>
        public string S365Dark
        {
            get
            {
                return this.s365Dark;
            }

            set
            {
                if (string.Equals(this.s365Dark, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.s365Dark = value;
                this.RaisePropertyChanged(() => this.S365Dark);
            }
        }

        /// <summary>
        /// The master is typed as ProbeModbusMaster, but the ModbusRtuMaster property casts the
        /// base master to ST540SSModbusRtuMaster. That cast throws InvalidCastException for any
        /// other master type.
        /// </summary>
        public ST540SSDiagnosisViewModel(ProbeModbusMaster ble, DevicePageParameter name)
            : base(ble, name)
        {
        }

        /// <summary>
        /// Hides the base property with the ST540SS-specific type, which provides
        /// ReadMultipleFloats and ReadMultipleRegisters.
        /// </summary>
        public new ST540SSModbusRtuMaster ModbusRtuMaster => (ST540SSModbusRtuMaster)base.ModbusRtuMaster;

        /// <summary>
        /// Supplies _ST540SS to the base class as its probe.
        /// </summary>
        protected override Model.Probe Probe => this._ST540SS;

        /// <summary>
        /// Adds nothing beyond awaiting the base implementation.
        /// </summary>
        public override async Task StartTab()
        {
            await base.StartTab();
        }

        /// <summary>
        /// Loads all diagnostic values in a fixed order: two floats, then four floats, then 24
        /// registers. Each value is written to its property as soon as its block arrives.
        /// </summary>
        public override async Task LoadDiagnosisAsync()
        {
            // Live reading is paused before the reads begin and resumed at the end of the method.
            this.ToggleDeviceValueReading(false);
            // Waits 500 ms after pausing before the first read is sent.
            await Task.Delay(500);
            try
            {
                // Two floats from 46000 go into NDSA and NDSA_mA, each formatted with two
                // decimals.
                float[] par = await this.ModbusRtuMaster.ReadMultipleFloats(46000, 2);
                this.NDSA = par[0].ToString("F2");
                this.NDSA_mA = par[1].ToString("F2");
                // Four floats from 48001, of which indices 0, 2 and 3 are used. The 500 ms delay
                // that follows separates this read from the register read.
                par = await this.ModbusRtuMaster.ReadMultipleFloats(48001, 4);
                await Task.Delay(500);
                this.Slope = par[0].ToString("F2");
                this.T1 = par[2].ToString("F2");
                this.T2 = par[3].ToString("F2");
                // Reads 24 registers from 48010. Indices 0 to 19 fill five groups of four
                // properties, and indices 20 to 23 are not used.
                ushort[] value = await this.ModbusRtuMaster.ReadMultipleRegisters(48010, 24);
                // Register values are unsigned 16-bit numbers shown as plain integers with no
                // scaling.
                this.CT420 = value[0].ToString();
                this.CS420 = value[1].ToString();
                this.CT365 = value[2].ToString();
                this.CS365 = value[3].ToString();
                this.T420_Gain = value[4].ToString();
                this.S420_Gain = value[5].ToString();
                this.T365_Gain = value[6].ToString();
                this.S365_Gain = value[7].ToString();
                this.T420DI = value[8].ToString();
                this.S420DI = value[9].ToString();
                this.T365DI = value[10].ToString();
                this.S365DI = value[11].ToString();
                this.T420 = value[12].ToString();
                this.S420 = value[13].ToString();
                this.T365 = value[14].ToString();
                this.S365 = value[15].ToString();
                this.T420Dark = value[16].ToString();
                this.S420Dark = value[17].ToString();
                this.T365Dark = value[18].ToString();
                this.S365Dark = value[19].ToString();
            }
            catch (Exception)
            {
            }

            // Reached after the try completes or after its catch swallows any exception, so live
            // reading resumes in both cases.
            this.ToggleDeviceValueReading(true);
        }
    }
}
