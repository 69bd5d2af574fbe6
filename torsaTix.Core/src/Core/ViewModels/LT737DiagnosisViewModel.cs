/*
 * Shows diagnostic values read from an LT737 probe as bindable strings for a page. The constructor
 * decides from the firmware version whether one extra register is read. LoadDiagnosisAsync then
 * reads floats and registers at fixed addresses through ST500ModbusBleMaster, formats each value,
 * and assigns it to a property. Each setter ignores a value equal to the current one and otherwise
 * raises PropertyChanged.
 */
using System;
using torsaTix.Model;
using System.Threading.Tasks;
using torsaTix.Modbus;

namespace torsaTix.Core.ViewModels
{
    /// <summary>
    /// Page for showing when LT737 is online
    /// </summary>
    [MvvmCross.Preserve(AllMembers = true)]
    public class LT737DiagnosisViewModel : ProbeDiagnosisViewModel
    {
        

        /// <summary>
        /// Set once in the constructor from the firmware version; LoadDiagnosisAsync reads register
        /// 1016 only when this is true.
        /// </summary>
        private bool _isLastVer;
        public bool isLastVer
        {
            get {
                return _isLastVer;
            }
            set
            {
                // The field starts false, so a constructor result of false raises no notification
                // and only true does.
                if (_isLastVer == value)
                {
                    return;
                }
                _isLastVer = value;
                RaisePropertyChanged(() => isLastVer);
            }
        }
        private string _MainReading;
        public string MainReading
        {
            get
            {
                return _MainReading;
            }

            set
            {
                if (string.Equals(_MainReading, value, StringComparison.Ordinal))
                {
                    return;
                }
                _MainReading = value;
                RaisePropertyChanged(() => MainReading);
                
            }
        }
        /// <summary>
        /// Filled from the eighth float of the block at 999, with two decimals.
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
        /// LowSlope, HighSlope and InterceptHigh take positions 0, 1 and 2 of the eight-float block
        /// at 999, with four decimals.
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
        /// <summary>
        /// Comes from a separate float at 1055 and, unlike the slopes, keeps three decimals, e.g.
        /// 0.12345 becomes "0.123".
        /// </summary>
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
        /// cs365Low and cs365High take positions 8 and 10 of the eleven-register block at 1019.
        /// </summary>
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
        /// darkS365 is read on its own from register 1042.
        /// </summary>
        private string _darkS365;
        public string darkS365
        {
            get
            {
                return _darkS365;
            }
            set
            {
                if (string.Equals(_darkS365, value, StringComparison.Ordinal))
                {
                    return;
                }
                _darkS365 = value;
                RaisePropertyChanged(() => darkS365);
            }
        }
        /// <summary>
        /// s365Low and s365High take positions 2 and 4 of the 1019 block.
        /// </summary>
        private string _s365Low;
        public string s365Low
        {
            get
            {
                return _s365Low;
            }
            set
            {
                if (string.Equals(_s365Low, value, StringComparison.Ordinal))
                {
                    return;
                }
                _s365Low = value;
                RaisePropertyChanged(() => s365Low);
            }
        }
        private string _s365High;
        public string s365High
        {
            get
            {
                return _s365High;
            }
            set
            {
                if (string.Equals(_s365High, value, StringComparison.Ordinal))
                {
                    return;
                }
                _s365High = value;
                RaisePropertyChanged(() => s365High);
            }
        }

        /// <summary>
        /// sampleLow, sampleMid and sampleHigh take positions 4, 5 and 6 of the float block at 999.
        /// </summary>
        private string _sampleLow;
        public string sampleLow
        {
            get
            {
                return _sampleLow;
            }
            set
            {
                if (string.Equals(_sampleLow, value, StringComparison.Ordinal))
                {
                    return;
                }
                _sampleLow = value;
                RaisePropertyChanged(() => sampleLow);
            }
        }
        private string _sampleMid;
        public string sampleMid
        {
            get
            {
                return _sampleMid;
            }
            set
            {
                if (string.Equals(_sampleMid, value, StringComparison.Ordinal))
                {
                    return;
                }
                _sampleMid = value;
                RaisePropertyChanged(() => sampleMid);
            }
        }
        private string _sampleHigh;
        public string sampleHigh
        {
            get
            {
                return _sampleHigh;
            }
            set
            {
                if (string.Equals(_sampleHigh, value, StringComparison.Ordinal))
                {
                    return;
                }
                _sampleHigh = value;
                RaisePropertyChanged(() => sampleHigh);
            }
        }


        /// <summary>
        /// s365LowCalib comes from register 1051 and s365HighCalib from 1052. s365MidLowCalib and
        /// s365MidHighCalib take positions 0 and 3 of the 1019 block.
        /// </summary>
        private string _s365LowCalib;
        public string s365LowCalib
        {
            get
            {
                return _s365LowCalib;
            }
            set
            {
                if (string.Equals(_s365LowCalib, value, StringComparison.Ordinal))
                {
                    return;
                }
                _s365LowCalib = value;
                RaisePropertyChanged(() => s365LowCalib);
            }
        }
        private string _s365MidLowCalib;
        public string s365MidLowCalib
        {
            get
            {
                return _s365MidLowCalib;
            }
            set
            {
                if (string.Equals(_s365MidLowCalib, value, StringComparison.Ordinal))
                {
                    return;
                }
                _s365MidLowCalib = value;
                RaisePropertyChanged(() => s365MidLowCalib);
            }
        }

        private string _s365MidHighCalib;
        public string s365MidHighCalib
        {
            get
            {
                return _s365MidHighCalib;
            }
            set
            {
                if (string.Equals(_s365MidHighCalib, value, StringComparison.Ordinal))
                {
                    return;
                }
                _s365MidHighCalib = value;
                RaisePropertyChanged(() => s365MidHighCalib);
            }
        }

        private string _s365HighCalib;
        public string s365HighCalib
        {
            get
            {
                return _s365HighCalib;
            }
            set
            {
                if (string.Equals(_s365HighCalib, value, StringComparison.Ordinal))
                {
                    return;
                }
                _s365HighCalib = value;
                RaisePropertyChanged(() => s365HighCalib);
            }
        }
        /// <summary>
        /// Filled from a single float at 1057 with four decimals.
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

        /// <summary>
        /// Holds the raw value of register 1054 as text, with no decoding.
        /// </summary>
        private string _error;
        public string error
        {
            get
            {
                return _error;
            }
            set
            {
                if (string.Equals(_error, value, StringComparison.Ordinal))
                {
                    return;
                }
                _error = value;
                RaisePropertyChanged(() => error);
            }
        }

        /// <summary>
        /// Filled only when isLastVer is true; on older firmware it keeps whatever it held, which
        /// is null unless it was set earlier.
        /// </summary>
        private string _t365Di;
        public string t365Di
        {
            get
            {
                return _t365Di;
            }
            set
            {
                if (string.Equals(_t365Di, value, StringComparison.Ordinal))
                {
                    return;
                }
                _t365Di = value;
                RaisePropertyChanged(() => t365Di);
            }
        }
        /// <summary>
        /// t365 takes position 1 of the 1019 block.
        /// </summary>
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

        #region ViewModel lifecycle
        /// <summary>
        /// FwVersion must parse as an integer: "125" gives true and "124" gives false. Text that is
        /// not a number throws FormatException and null throws ArgumentNullException, so the
        /// constructor fails.
        /// </summary>
        public LT737DiagnosisViewModel(ProbeModbusMaster ble, DevicePageParameter name) : base(ble, name)
        {
            isLastVer = int.Parse(name.FwVersion) > 124;
        }
        /// <summary>
        /// Casts the base master to ST500ModbusBleMaster for the reads below; the cast throws
        /// InvalidCastException if the base holds another master type.
        /// </summary>
        public torsaTix.Modbus.ST500ModbusBleMaster ModbusRtuMaster
        {
            get
            {
                return (ST500ModbusBleMaster)base.ModbusRtuMaster;
            }
        }
        ST500 _st500;
        protected override Model.Probe Probe => _st500;
        /// <summary>
        /// Forwards to the base StartTab with no LT737-specific step.
        /// </summary>
        public override async Task StartTab()
        {
            await base.StartTab();
        }
        #endregion

        #region StartService
        /// <summary>
        /// Each read is awaited in turn. A failure partway through leaves the earlier properties
        /// updated and the later ones unchanged.
        /// </summary>
        public async override Task LoadDiagnosisAsync()
        {
            // Reads eight floats from 999 and assigns them by position, so changing the start
            // address or the count shifts every assignment below.
            float[] data = await ModbusRtuMaster.ReadMultipleFloats(999, 8);
            LowSlope = data[0].ToString("F4");
            HighSlope = data[1].ToString("F4");
            InterceptHigh = data[2].ToString("F4");
            sampleLow = data[4].ToString("F4");
            sampleMid = data[5].ToString("F4");
            sampleHigh = data[6].ToString("F4");
            MainReading4_20mA = data[7].ToString("F2");
            data = await ModbusRtuMaster.ReadMultipleFloats(1055, 1);
            InterceptLow = data[0].ToString("F3");

            // Reads eleven registers from 1019; result[i] is copied by position and converted with
            // plain ToString.
            var result = await ModbusRtuMaster.ReadMultipleRegisters(1019, 11);
            s365MidLowCalib = result[0].ToString();
            t365 = result[1].ToString();
            s365Low = result[2].ToString();
            s365MidHighCalib = result[3].ToString();
            s365High = result[4].ToString();
            cs365Low = result[8].ToString();
            cs365High = result[10].ToString();

            // Reads four single registers at separate addresses, each as its own request awaited
            // before the next.
            result = await ModbusRtuMaster.ReadMultipleRegisters(1042, 1);
            darkS365 = result[0].ToString();
            result = await ModbusRtuMaster.ReadMultipleRegisters(1051, 1);
            s365LowCalib = result[0].ToString();
            result = await ModbusRtuMaster.ReadMultipleRegisters(1052, 1);
            s365HighCalib = result[0].ToString();
            result = await ModbusRtuMaster.ReadMultipleRegisters(1054, 1);
            error = result[0].ToString();


            data = await ModbusRtuMaster.ReadMultipleFloats(1057, 1);
            offset = data[0].ToString("F4");
            // Register 1016 is requested only when the firmware version is above 124.
            if (isLastVer)
            {
                result = await ModbusRtuMaster.ReadMultipleRegisters(1016, 1);
                t365Di = result[0].ToString();
            }
        }

        #endregion StartService
    }
}
