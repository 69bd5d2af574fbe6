/*
 * Backs the diagnosis page of an ST711 probe. LoadDiagnosisAsync reads pH calibration parameters
 * through the base master, cast to ST720ModbusBleMaster, and copies them into bindable properties
 * and the ST711 model. For two sub-products it also loads ORP parameters.
 * ProbeCleanlinessCheckAsync, run by CleanlinessCheckCommand, makes no device call: it grades the
 * Adc_Vol value left by the last load into clean, warning or please-clean flags and a message.
 * Every property setter returns early on an unchanged value and otherwise raises PropertyChanged.
 */
using Acr.UserDialogs;
using System;
using System.Threading.Tasks;
using MvvmCross;
using torsaTix.Core.Resources;
using torsaTix.Core.Services;
using torsaTix.Model;
using torsaTix.Modbus;
using MvvmCross.Commands;

namespace torsaTix.Core.ViewModels
{
    [MvvmCross.PreserveAttribute(AllMembers = true)]
    public class ST711DiagnosisViewModel : ProbeDiagnosisViewModel
    {
        /// <summary>
        /// Probe model for this page, built in the constructor from the product name and id.
        /// LoadDiagnosisAsync stores the loaded parameters on it, and the Probe override exposes it
        /// to the base class.
        /// </summary>
        private readonly ST711 _st711;
        //#清洗检查 Renewal
        private MvxCommand _cleanlinessCheckCommand;
        /// <summary>
        /// Each cleanliness check sets exactly one of IsClean, IsWarning and PleaseClean to true
        /// and the other two to false.
        /// </summary>
        private bool _isClean;
        private bool _isWarning;
        private bool _pleaseClean;
        private bool _diagMessageVisible;
        private bool _cleanlinessCheckVisible;

        public MvxCommand CleanlinessCheckCommand { get => _cleanlinessCheckCommand; set { if (Object.Equals(_cleanlinessCheckCommand, value)) return; _cleanlinessCheckCommand = value; RaisePropertyChanged(() => CleanlinessCheckCommand); } }
        public bool IsClean { get => _isClean; set { if (_isClean == value) return; _isClean = value; RaisePropertyChanged(() => IsClean); } }
        public bool IsWarning { get => _isWarning; set { if (_isWarning == value) return; _isWarning = value; RaisePropertyChanged(() => IsWarning); } }
        public bool PleaseClean { get => _pleaseClean; set { if (_pleaseClean == value) return; _pleaseClean = value; RaisePropertyChanged(() => PleaseClean); } }
        public bool DiagMessageVisible { get => _diagMessageVisible; set { if (_diagMessageVisible == value) return; _diagMessageVisible = value; RaisePropertyChanged(() => DiagMessageVisible); } }
        public bool IsCleanlinessCheckVisible { get => _cleanlinessCheckVisible; set { if (_cleanlinessCheckVisible == value) return; _cleanlinessCheckVisible = value; RaisePropertyChanged(() => IsCleanlinessCheckVisible); } }

        private string _diagMessage;
        public string DiagMessage
        {
            get { return _diagMessage; }
            set
            {
                if (string.Equals(_diagMessage, value, StringComparison.Ordinal))
                {
                    return;
                }
                _diagMessage = value;
                RaisePropertyChanged(() => DiagMessage);
            }
        }

        /// <summary>
        /// Messages for the please-clean and becoming-fouled grades; the clean grade keeps the
        /// generic diagnosis message set at the start of the check.
        /// </summary>
        private readonly string cleanMessage = Resources.Resources.ST5XXDiagnosisViewModel_CleanMessage;
        private readonly string BecomingfouledMessage = Resources.Resources.ST5XXDiagnosisViewModel_CleanMessage1;
        /// <summary>
        /// The cleanliness check button is shown only for ST711GP731_53001 and ST711GP731_53003,
        /// while ORP parameters are loaded for ST711GP731_53002 and ST711GP731_53003.
        /// </summary>
        public ST711DiagnosisViewModel(ProbeModbusMaster ble, DevicePageParameter param) : base(ble, param)
        {
            _st711 = new ST711(param.ProductName, ProductId);
            DiagMessage = string.Empty;
            CleanlinessCheckCommand = new MvxCommand(ProbeCleanlinessCheckAsync);
            if (ProductId == (ProductId)SubProductId.ST711GP731_53001 || ProductId == (ProductId)SubProductId.ST711GP731_53003)
            {
                IsCleanlinessCheckVisible = true;
            }
        }
        /// <summary>
        ///  清洗检查 Renewal
        /// </summary>
        public async void ProbeCleanlinessCheckAsync()
        {
            // The generic diagnosis message is set first; only the warning and please-clean
            // branches replace it.
            DiagMessage = Resources.Resources.ST5XXDiagnosisViewModel_DiagMessage;
            // Scales Adc_Vol by 1000 and grades by magnitude: below 5 is clean, 5 to 10 inclusive
            // on either sign is a warning, and anything else asks for cleaning. For example, 0.003
            // gives 3 (clean), -0.008 gives -8 (warning) and 0.0125 gives 12.5 (please clean). NaN
            // fails every comparison and lands in the please-clean branch.
            var app = Adc_Vol * 1000;
            if (app > -5 && app < 5)
            {
                PleaseClean = false;
                IsClean = true;
                IsWarning = false;
            }
            else if ((app >= 5 && app <= 10) || (app >= -10 && app <= -5))
            {
                DiagMessage = BecomingfouledMessage;
                PleaseClean = false;
                IsClean = false;
                IsWarning = true;
            }
            else
            {
                DiagMessage = cleanMessage;
                PleaseClean = true;
                IsClean = false;
                IsWarning = false;
            }
            // Visibility follows the message text; every branch leaves a resource message set, so
            // it is hidden only if that resource text is empty.
            DiagMessageVisible = DiagMessage.Length > 0;
        }

        /// <summary>
        /// Hides the base property with a cast; a null master stays null, and LoadDiagnosisAsync
        /// checks for that.
        /// </summary>
        public ST720ModbusBleMaster ModbusRtuMaster => (ST720ModbusBleMaster)base.ModbusRtuMaster;

        protected override Model.Probe Probe => _st711;

        /// <summary>
        /// With no master, a fresh PhParam is copied instead, so the properties take whatever that
        /// object holds. Without a master the listed sub-products get an empty OrpParam on the
        /// model, while CalValue, oSlope and oVoltage keep their previous values.
        /// </summary>
        public override async Task LoadDiagnosisAsync()
        {
            PhParam param = new PhParam();
            if (ModbusRtuMaster != null)
            {
                param = await ModbusRtuMaster.GetPhOrpParamAsync();
            }
            // Every pH field is copied to its bindable property before the model's PhParam is
            // replaced, so the page and _st711 hold the same set.
            Slope = param.slope;
            Intercept = param.intercept;
            Adc_Data = param.adc_data;
            Adc_Vol = param.adc_vol;
            PointA_E = param.pointA_E;
            PointA_ph = param.pointA_ph;
            PointA_T = param.pointA_T;
            PointB_E = param.pointB_E;
            PointB_ph = param.pointB_ph;
            PointB_T = param.pointB_T;
            _st711.PhParam = param;

            if (ProductId == (ProductId)SubProductId.ST711GP731_53002 || ProductId == (ProductId)SubProductId.ST711GP731_53003)
            {
                if (ModbusRtuMaster != null)
                {
                    _st711.OrpParam = await ModbusRtuMaster.GetOrpParamAsync();
                    CalValue = _st711.OrpParam.CalValue;
                    oSlope = _st711.OrpParam.Slope;
                    oVoltage = _st711.OrpParam.Voltage;
                }
                else 
                {
                    _st711.OrpParam = new OrpParam();
                }
            }
            
        }

        private float _slope;
        private float _intercept;
        private float _adc_data;
        private float _adc_vol;
        private float _pointA_E;
        private float _pointA_ph;
        private float _pointA_T;
        private float _pointB_E;
        private float _pointB_ph;
        private float _pointB_T;

        public float Slope
        {
            get { return _slope; }
            set
            {
                // Float equality: NaN never equals itself, so assigning NaN raises the change
                // notifications every time; the same holds for the other float setters.
                if (_slope == value) return;
                _slope = value;
                RaisePropertyChanged(() => Slope);
                base.RaisePropertyChanged(() => Slope);
            }
        }

        public float Intercept
        {
            get { return _intercept; }
            set
            {
                if (_intercept == value) return;
                _intercept = value;
                RaisePropertyChanged(() => Intercept);
                base.RaisePropertyChanged(() => Intercept);
            }
        }

        public float Adc_Data
        {
            get { return _adc_data; }
            set
            {
                if (_adc_data == value) return;
                _adc_data = value;
                RaisePropertyChanged(() => Adc_Data);
                base.RaisePropertyChanged(() => Adc_Data);
            }
        }

        public float Adc_Vol
        {
            get { return _adc_vol; }
            set
            {
                if (_adc_vol == value) return;
                _adc_vol = value;
                RaisePropertyChanged(() => Adc_Vol);
                base.RaisePropertyChanged(() => Adc_Vol);
            }
        }

        public float PointA_E
        {
            get { return _pointA_E; }
            set
            {
                if (_pointA_E == value) return;
                _pointA_E = value;
                RaisePropertyChanged(() => PointA_E);
                base.RaisePropertyChanged(() => PointA_E);
            }
        }

        public float PointA_ph
        {
            get { return _pointA_ph; }
            set
            {
                if (_pointA_ph == value) return;
                _pointA_ph = value;
                RaisePropertyChanged(() => PointA_ph);
                base.RaisePropertyChanged(() => PointA_ph);
            }
        }

        public float PointA_T
        {
            get { return _pointA_T; }
            set
            {
                if (_pointA_T == value) return;
                _pointA_T = value;
                RaisePropertyChanged(() => PointA_T);
                base.RaisePropertyChanged(() => PointA_T);
            }
        }

        public float PointB_E
        {
            get { return _pointB_E; }
            set
            {
                if (_pointB_E == value) return;
                _pointB_E = value;
                RaisePropertyChanged(() => PointB_E);
                base.RaisePropertyChanged(() => PointB_E);
            }
        }

        public float PointB_ph
        {
            get { return _pointB_ph; }
            set
            {
                if (_pointB_ph == value) return;
                _pointB_ph = value;
                RaisePropertyChanged(() => PointB_ph);
                base.RaisePropertyChanged(() => PointB_ph);
            }
        }

        public float PointB_T
        {
            get { return _pointB_T; }
            set
            {
                if (_pointB_T == value) return;
                _pointB_T = value;
                RaisePropertyChanged(() => PointB_T);
                base.RaisePropertyChanged(() => PointB_T);
            }
        }

        /// <summary>
        /// Backing fields for CalValue, oSlope and oVoltage; slope here is separate from _slope,
        /// which backs the pH Slope.
        /// </summary>
        private  float calValue;
        private  float slope;
        private  float voltage;
        
        public float CalValue {
            get => calValue;
            set {
                if (calValue == value)
                {
                    return;
                }
                else
                {
                    calValue = value; RaisePropertyChanged(() => CalValue);}
            }
        }
        /// <summary>
        /// oSlope and oVoltage hold the ORP slope and voltage from OrpParam, not the pH values.
        /// </summary>
        public float oSlope { get => slope; set { if (slope == value){ return; } else { slope = value; RaisePropertyChanged(() => oSlope); } } }
        public float oVoltage { get => voltage; set { if (voltage == value){ return; } else {voltage = value;  RaisePropertyChanged(() => oVoltage);} } }

    }
}
