/*
 * Shows diagnostic values read from an LT736 probe as bindable strings for a page.
 * LoadDiagnosisAsync is the only code here that writes the properties. It makes a fixed sequence
 * of Modbus reads through the typed ModbusRtuMaster, formats each float or register with ToString,
 * and assigns the result to a property. Each setter ignores a value that is ordinally equal to the
 * current one; otherwise it stores the value and raises PropertyChanged, so a reload that returns
 * the same numbers causes no UI updates. Construction and tab start are passed straight to
 * ProbeDiagnosisViewModel.
 */
using System;
using torsaTix.Model;
using System.Threading.Tasks;
using torsaTix.Modbus;

namespace torsaTix.Core.ViewModels
{
    /// <summary>
    /// Page for showing when LT736 is online
    /// </summary>
    [MvvmCross.Preserve(AllMembers = true)]
    public class LT736DiagnosisViewModel : ProbeDiagnosisViewModel
    {
        /// <summary>
        /// Like every backing field below, this stays null until LoadDiagnosisAsync assigns a
        /// formatted value, so a view bound before the first load sees null.
        /// </summary>
        private string _MainReading;
        public string MainReading
        {
            get
            {
                return _MainReading;
            }

            set
            {
                // Ordinal comparison treats "1.50" and "1.5" as different, so both raise a
                // notification; two nulls count as equal, so setting null on a property that is
                // already null raises nothing.
                if (string.Equals(_MainReading, value, StringComparison.Ordinal))
                {
                    return;
                }
                // The value is stored before notifying, so a handler that reads MainReading during
                // PropertyChanged sees the new value.
                _MainReading = value;
                // The lambda gives MvvmCross the property name for the notification; it must keep
                // naming this property, or bindings on MainReading will not refresh.
                RaisePropertyChanged(() => MainReading);
                
            }
        }
        /// <summary>
        /// Filled from the second float at 46000 with two decimals, e.g. 12.3456 becomes "12.35".
        /// </summary>
        private string _MainReading4_20mA;
        public string MainReading4_20mA
        {
            get
            {
                return _MainReading4_20mA;
            }

            set
            {
                if (string.Equals(_MainReading4_20mA, value, StringComparison.Ordinal))
                {
                    return;
                }
                _MainReading4_20mA = value;
                RaisePropertyChanged(() => MainReading4_20mA);
            }
        }
        /// <summary>
        /// LowSlope, MidSlope, HighSlope and InterceptLow take the four consecutive floats starting
        /// at 48001, in that order, each with four decimals.
        /// </summary>
        private string _LowSlope;
        public string LowSlope
        {
            get {
                return _LowSlope;
            }
            set
            {
                if (string.Equals(_LowSlope, value, StringComparison.Ordinal))
                {
                    return;
                }
                _LowSlope = value;
                RaisePropertyChanged(() => LowSlope);
            }
        }
        private string _MidSlope;
        public string MidSlope
        {
            get
            {
                return _MidSlope;
            }
            set
            {
                if (string.Equals(_MidSlope, value, StringComparison.Ordinal))
                {
                    return;
                }
                _MidSlope = value;
                RaisePropertyChanged(() => MidSlope);
            }
        }
        private string _HighSlope;
        public string HighSlope
        {
            get
            {
                return _HighSlope;
            }
            set
            {
                if (string.Equals(_HighSlope, value, StringComparison.Ordinal))
                {
                    return;
                }
                _HighSlope = value;
                RaisePropertyChanged(() => HighSlope);
            }
        }
        private string _InterceptLow;
        public string InterceptLow
        {
            get
            {
                return _InterceptLow;
            }
            set
            {
                if (string.Equals(_InterceptLow, value, StringComparison.Ordinal))
                {
                    return;
                }
                _InterceptLow = value;
                RaisePropertyChanged(() => InterceptLow);
            }
        }
        private string _LowS365DI;
        public string LowS365DI
        {
            get
            {
                return _LowS365DI;
            }
            set
            {
                if (string.Equals(_LowS365DI, value, StringComparison.Ordinal))
                {
                    return;
                }
                _LowS365DI = value;
                RaisePropertyChanged(() => LowS365DI);
            }
        }
        private string _MidS365DI;
        public string MidS365DI
        {
            get
            {
                return _MidS365DI;
            }
            set
            {
                if (string.Equals(_MidS365DI, value, StringComparison.Ordinal))
                {
                    return;
                }
                _MidS365DI = value;
                RaisePropertyChanged(() => MidS365DI);
            }
        }
        private string _HighS365DI;
        public string HighS365DI
        {
            get
            {
                return _HighS365DI;
            }
            set
            {
                if (string.Equals(_HighS365DI, value, StringComparison.Ordinal))
                {
                    return;
                }
                _HighS365DI = value;
                RaisePropertyChanged(() => HighS365DI);
            }
        }
        /// <summary>
        /// InterceptMid and InterceptHigh take the two floats at 48030.
        /// </summary>
        private string _InterceptMid;
        public string InterceptMid
        {
            get
            {
                return _InterceptMid;
            }
            set
            {
                if (string.Equals(_InterceptMid, value, StringComparison.Ordinal))
                {
                    return;
                }
                _InterceptMid = value;
                RaisePropertyChanged(() => InterceptMid);
            }
        }
        private string _InterceptHigh;
        public string InterceptHigh
        {
            get
            {
                return _InterceptHigh;
            }
            set
            {
                if (string.Equals(_InterceptHigh, value, StringComparison.Ordinal))
                {
                    return;
                }
                _InterceptHigh = value;
                RaisePropertyChanged(() => InterceptHigh);
            }
        }
        /// <summary>
        /// ct365 and cs365Low are positions 0 and 1 of the 20-register block at 48010, converted
        /// with plain ToString and no format string.
        /// </summary>
        private string _ct365;
        public string ct365
        {
            get
            {
                return _ct365;
            }
            set
            {
                if (string.Equals(_ct365, value, StringComparison.Ordinal))
                {
                    return;
                }
                _ct365 = value;
                RaisePropertyChanged(() => ct365);
            }
        }
        private string _cs365Low;
        public string cs365Low
        {
            get
            {
                return _cs365Low;
            }
            set
            {
                if (string.Equals(_cs365Low, value, StringComparison.Ordinal))
                {
                    return;
                }
                _cs365Low = value;
                RaisePropertyChanged(() => cs365Low);
            }
        }

        /// <summary>
        /// t365Gain, s365Gain_LOW, t365, s365_LOW, t365Dark and s365Dark_LOW take positions 2, 3,
        /// 6, 7, 8 and 9 of the 48010 block.
        /// </summary>
        private string _t365Gain;
        public string t365Gain
        {
            get
            {
                return _t365Gain;
            }
            set
            {
                if (string.Equals(_t365Gain, value, StringComparison.Ordinal))
                {
                    return;
                }
                _t365Gain = value;
                RaisePropertyChanged(() => t365Gain);
            }
        }
        private string _s365Gain_LOW;
        public string s365Gain_LOW
        {
            get
            {
                return _s365Gain_LOW;
            }
            set
            {
                if (string.Equals(_s365Gain_LOW, value, StringComparison.Ordinal))
                {
                    return;
                }
                _s365Gain_LOW = value;
                RaisePropertyChanged(() => s365Gain_LOW);
            }
        }
        /// <summary>
        /// Set last in LoadDiagnosisAsync, from a single float at 48014 with four decimals.
        /// </summary>
        private string _offset;
        public string offset
        {
            get
            {
                return _offset;
            }
            set
            {
                if (string.Equals(_offset, value, StringComparison.Ordinal))
                {
                    return;
                }
                _offset = value;
                RaisePropertyChanged(() => offset);
            }
        }
        private string _t365;
        public string t365
        {
            get
            {
                return _t365;
            }
            set
            {
                if (string.Equals(_t365, value, StringComparison.Ordinal))
                {
                    return;
                }
                _t365 = value;
                RaisePropertyChanged(() => t365);
            }
        }
        private string _s365_LOW;
        public string s365_LOW
        {
            get
            {
                return _s365_LOW;
            }
            set
            {
                if (string.Equals(_s365_LOW, value, StringComparison.Ordinal))
                {
                    return;
                }
                _s365_LOW = value;
                RaisePropertyChanged(() => s365_LOW);
            }
        }

        private string _t365Dark;
        public string t365Dark
        {
            get
            {
                return _t365Dark;
            }
            set
            {
                if (string.Equals(_t365Dark, value, StringComparison.Ordinal))
                {
                    return;
                }
                _t365Dark = value;
                RaisePropertyChanged(() => t365Dark);
            }
        }
        private string _s365Dark_LOW;
        public string s365Dark_LOW
        {
            get
            {
                return _s365Dark_LOW;
            }
            set
            {
                if (string.Equals(_s365Dark_LOW, value, StringComparison.Ordinal))
                {
                    return;
                }
                _s365Dark_LOW = value;
                RaisePropertyChanged(() => s365Dark_LOW);
            }
        }

        /// <summary>
        /// cs365Mid and cs365High take positions 10 and 11 of the 48010 block; the position in
        /// LoadDiagnosisAsync is the only link between such a property and its register.
        /// </summary>
        private string _cs365Mid;
        public string cs365Mid
        {
            get
            {
                return _cs365Mid;
            }
            set
            {
                if (string.Equals(_cs365Mid, value, StringComparison.Ordinal))
                {
                    return;
                }
                _cs365Mid = value;
                RaisePropertyChanged(() => cs365Mid);
            }
        }
        private string _cs365High;
        public string cs365High
        {
            get
            {
                return _cs365High;
            }
            set
            {
                if (string.Equals(_cs365High, value, StringComparison.Ordinal))
                {
                    return;
                }
                _cs365High = value;
                RaisePropertyChanged(() => cs365High);
            }
        }

        /// <summary>
        /// s365Gain_MID and s365Gain_HIGH take positions 12 and 14, not adjacent positions.
        /// </summary>
        private string _s365Gain_MID;
        public string s365Gain_MID
        {
            get
            {
                return _s365Gain_MID;
            }
            set
            {
                if (string.Equals(_s365Gain_MID, value, StringComparison.Ordinal))
                {
                    return;
                }
                _s365Gain_MID = value;
                RaisePropertyChanged(() => s365Gain_MID);
            }
        }

        private string _s365Gain_HIGH;
        public string s365Gain_HIGH
        {
            get
            {
                return _s365Gain_HIGH;
            }
            set
            {
                if (string.Equals(_s365Gain_HIGH, value, StringComparison.Ordinal))
                {
                    return;
                }
                _s365Gain_HIGH = value;
                RaisePropertyChanged(() => s365Gain_HIGH);
            }
        }
        /// <summary>
        /// s365_MID and s365_HIGH take positions 16 and 17 of the 48010 block.
        /// </summary>
        private string _s365_MID;
        public string s365_MID
        {
            get
            {
                return _s365_MID;
            }
            set
            {
                if (string.Equals(_s365_MID, value, StringComparison.Ordinal))
                {
                    return;
                }
                _s365_MID = value;
                RaisePropertyChanged(() => s365_MID);
            }
        }

        private string _s365_HIGH;
        public string s365_HIGH
        {
            get
            {
                return _s365_HIGH;
            }
            set
            {
                if (string.Equals(_s365_HIGH, value, StringComparison.Ordinal))
                {
                    return;
                }
                _s365_HIGH = value;
                RaisePropertyChanged(() => s365_HIGH);
            }
        }

        /// <summary>
        /// s365Dark_MID and s365Dark_HIGH take positions 18 and 19, the last two of the 20
        /// registers.
        /// </summary>
        private string _s365Dark_MID;
        public string s365Dark_MID
        {
            get
            {
                return _s365Dark_MID;
            }
            set
            {
                if (string.Equals(_s365Dark_MID, value, StringComparison.Ordinal))
                {
                    return;
                }
                _s365Dark_MID = value;
                RaisePropertyChanged(() => s365Dark_MID);
            }
        }
        private string _s365Dark_HIGH;
        public string s365Dark_HIGH
        {
            get
            {
                return _s365Dark_HIGH;
            }
            set
            {
                if (string.Equals(_s365Dark_HIGH, value, StringComparison.Ordinal))
                {
                    return;
                }
                _s365Dark_HIGH = value;
                RaisePropertyChanged(() => s365Dark_HIGH);
            }
        }
        #region ViewModel lifecycle
        /// <summary>
        /// Hands the connection and page parameter straight to ProbeDiagnosisViewModel; this class
        /// adds no setup of its own, so every property starts null.
        /// </summary>
        public LT736DiagnosisViewModel(ProbeModbusMaster ble, DevicePageParameter name) : base(ble, name)
        {
        }
        /// <summary>
        /// Narrows the base master to LT736ModbusRtuMaster for the reads in LoadDiagnosisAsync; the
        /// cast throws InvalidCastException if the base holds a master of another type.
        /// </summary>
        public LT736ModbusRtuMaster ModbusRtuMaster
        {
            get
            {
                return (LT736ModbusRtuMaster)base.ModbusRtuMaster;
            }
        }
        ST500 _st736;
        protected override Model.Probe Probe => _st736;
        /// <summary>
        /// Forwards to the base StartTab; no LT736-specific step runs here.
        /// </summary>
        public override async Task StartTab()
        {
            await base.StartTab();
        }
        #endregion

        #region StartService
        /// <summary>
        /// Each read is awaited before the next one starts. If any read throws, the properties set
        /// by earlier reads keep their new values and the later ones keep their old values.
        /// </summary>
        public async override Task LoadDiagnosisAsync()
        {
            // Reads four floats from 48001: low, mid and high slope, then the low intercept.
            float[] data = await ModbusRtuMaster.ReadMultipleFloats(48001, 4);
            // "F4" keeps four decimals and follows the current culture, e.g. 0.123456 becomes
            // "0.1235", or "0,1235" where a comma is the decimal separator.
            LowSlope = data[0].ToString("F4");
            MidSlope = data[1].ToString("F4");
            HighSlope = data[2].ToString("F4");
            InterceptLow = data[3].ToString("F4");
            
            // The second float block holds only the mid and high intercepts.
            data = await ModbusRtuMaster.ReadMultipleFloats(48030, 2);
            
            InterceptMid = data[0].ToString("F4");
            InterceptHigh = data[1].ToString("F4");

            // The main reading and its 4–20 mA value are shown with two decimals instead of four.
            data = await ModbusRtuMaster.ReadMultipleFloats(46000, 2);
            MainReading = data[0].ToString("F2");
            MainReading4_20mA = data[1].ToString("F2");


            // Reads twenty registers from 48010 in one request and copies result[i] by position,
            // so changing the start address or the count shifts every assignment below.
            var result = await ModbusRtuMaster.ReadMultipleRegisters(48010, 20);
            ct365 = result[0].ToString();
            cs365Low = result[1].ToString();
            t365Gain = result[2].ToString();
            s365Gain_LOW = result[3].ToString();
            t365 = result[6].ToString();
            s365_LOW = result[7].ToString();
            t365Dark = result[8].ToString();
            s365Dark_LOW = result[9].ToString();
            // The low, mid and high variants do not follow one fixed stride: cs365 uses positions
            // 1, 10 and 11; s365Gain uses 3, 12 and 14; s365 uses 7, 16 and 17; s365Dark uses 9,
            // 18 and 19.
            cs365Mid = result[10].ToString();
            cs365High = result[11].ToString();
            s365Gain_MID = result[12].ToString();
            s365Gain_HIGH = result[14].ToString();
            s365_MID = result[16].ToString();
            s365_HIGH = result[17].ToString();
            s365Dark_MID = result[18].ToString();
            s365Dark_HIGH = result[19].ToString();

            // If the block above maps address 48010 + i to result[i], then 48014 is position 4 of
            // that block; here it is read again, this time as a float.
            data = await ModbusRtuMaster.ReadMultipleFloats(48014, 1);
            offset = data[0].ToString("F4");
        }

        #endregion StartService
    }
}
