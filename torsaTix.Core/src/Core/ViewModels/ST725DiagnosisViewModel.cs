/*
 * Backs the ST725 probe diagnosis screen with bindable text values read from the probe over
 * Modbus. The constructor builds an ST500 model that is exposed as the Probe, fills in default
 * condition texts, and wires the commands. StartTab clears the cleaning flags and message, then
 * hands off to the base tab start. LoadDiagnosisAsync reads float registers and formats them into
 * the string properties. Which extra register blocks it reads depends on ProductId. Every setter
 * raises a change notification only when the value actually changes, so repeated loads of equal
 * readings do not refresh the view.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.Commands;
using torsaTix.Model;
using torsaTix.Modbus;
using torsaTix.Core.Resources;
using Acr.UserDialogs;

namespace torsaTix.Core.ViewModels
{
    /// <summary>
    /// Keeps every member from being stripped by the linker, since the view reaches these
    /// properties only through bindings.
    /// </summary>
    [MvvmCross.Preserve(AllMembers = true)]
    public class ST725DiagnosisViewModel : ProbeDiagnosisViewModel
    {
        #region Local Param
        /*Diagnosis Result*/
        private string _mainReading;
        private string _mainReading4_20mA;
        private string _Temp;
        private string _RG;
        private string _PT100RES;
        private string _PLUSE_END_V;
        private string _PLUSE_DRV;
        private string _DRV_V;
        private string _REF_V;
        private string _COND_V;
        private string _SENSOR_VALUE_RES;

        private ST500 _st725;

        public string MainReading { get => _mainReading;
            set
            {
                // string.Equals compares ordinally and treats two nulls as equal, so setting null
                // over null raises nothing.
                if (string.Equals(_mainReading, value))
                    return;
                _mainReading = value;
                RaisePropertyChanged(() => MainReading);
            }
        }

        public string MainReading4_20mA
        {
            get => _mainReading4_20mA;
            set
            {
                if (string.Equals(_mainReading4_20mA, value))
                    return;
                _mainReading4_20mA = value;
                RaisePropertyChanged(() => MainReading4_20mA);
            }
        }

        public string Temp
        {
            get => _Temp;
            set
            {
                if (string.Equals(_Temp, value))
                    return;
                _Temp = value;
                RaisePropertyChanged(() => Temp);
            }
        }

        public string RG
        {
            get => _RG;
            set
            {
                if (string.Equals(_RG, value))
                    return;
                _RG = value;
                RaisePropertyChanged(() => RG);
            }
        }

        public string PT100RES
        {
            get => _PT100RES;
            set
            {
                if (string.Equals(_PT100RES, value))
                    return;
                _PT100RES = value;
                RaisePropertyChanged(() => PT100RES);
            }
        }

        public string PLUSE_END_V
        {
            get => _PLUSE_END_V;
            set
            {
                if (string.Equals(_PLUSE_END_V, value))
                    return;
                _PLUSE_END_V = value;
                RaisePropertyChanged(() => PLUSE_END_V);
            }
        }

        public string PLUSE_DRV
        {
            get => _PLUSE_DRV;
            set
            {
                if (string.Equals(_PLUSE_DRV, value))
                    return;
                _PLUSE_DRV = value;
                RaisePropertyChanged(() => PLUSE_DRV);
            }
        }

        public string DRV_V
        {
            get => _DRV_V;
            set
            {
                if (string.Equals(_DRV_V, value))
                    return;
                _DRV_V = value;
                RaisePropertyChanged(() => DRV_V);
            }
        }

        public string REF_V
        {
            get => _REF_V;
            set
            {
                if (string.Equals(_REF_V, value))
                    return;
                _REF_V = value;
                RaisePropertyChanged(() => REF_V);
            }
        }

        public string COND_V
        {
            get => _COND_V;
            set
            {
                if (string.Equals(_COND_V, value))
                    return;
                _COND_V = value;
                RaisePropertyChanged(() => COND_V);
            }
        }

        public string SENSOR_VALUE_RES
        {
            get => _SENSOR_VALUE_RES;
            set
            {
                if (string.Equals(_SENSOR_VALUE_RES, value))
                    return;
                _SENSOR_VALUE_RES = value;
                RaisePropertyChanged(() => SENSOR_VALUE_RES);
            }
        }

        private string[] _diagnosisConditions;
        public string[] DiagnosisConditions
        {
            get => _diagnosisConditions;
            protected set
            {
                // For arrays, Equals compares references, so assigning a new array with identical
                // contents still raises a notification.
                if (Equals(_diagnosisConditions, value))
                    return;
                _diagnosisConditions = value;
                RaisePropertyChanged(() => DiagnosisConditions);
            }
        }

        /*Prove Diagnostic*/
        private string _diagCondition;
        /// <summary>
        /// Holds the text of the button last picked in the condition action sheet; it starts as the
        /// not-applicable text.
        /// </summary>
        public string DiagCondition
        {
            get => _diagCondition;
            set
            {
                if (string.Equals(_diagCondition, value))
                    return;
                _diagCondition = value;
                RaisePropertyChanged(() => DiagCondition);
                RaisePropertyChanged(() => DiagCondition);
            }
        }

        private string _visibility;
        public string Visibility
        {
            get => _visibility;
            set
            {
                if (string.Equals(_visibility, value))
                    return;
                _visibility = value;
                RaisePropertyChanged(() => Visibility);
                RaisePropertyChanged(() => Visibility);
            }
        }

        private string _diagMessage;
        public string DiagMessage
        {
            get => _diagMessage;
            set
            {
                if (string.Equals(_diagMessage, value))
                    return;
                _diagMessage = value;
                RaisePropertyChanged(() => DiagMessage);
            }
        }

        private MvxCommand _cleanlinessCheckCommand;
        public MvxCommand CleanlinessCheckCommand
        {
            get => _cleanlinessCheckCommand;
            set
            {
                if (Equals(_cleanlinessCheckCommand, value))
                    return;
                _cleanlinessCheckCommand = value;
                RaisePropertyChanged(() => CleanlinessCheckCommand);
            }
        }

        private bool _isClean;
        public bool IsClean
        {
            get => _isClean;
            set
            {
                if (_isClean == value)
                    return;
                _isClean = value;
                RaisePropertyChanged(() => IsClean);
            }
        }

        private bool _isWarning;
        public bool IsWarning
        {
            get => _isWarning;
            set
            {
                if (_isWarning == value)
                    return;
                _isWarning = value;
                RaisePropertyChanged(() => IsWarning);
            }
        }

        private bool _pleaseClean;
        public bool PleaseClean
        {
            get => _pleaseClean;
            set
            {
                if (_pleaseClean == value)
                    return;
                _pleaseClean = value;
                RaisePropertyChanged(() => PleaseClean);
            }
        }

        private bool _diagMessageVisible;
        public bool DiagMessageVisible
        {
            get => _diagMessageVisible;
            set
            {
                if (_diagMessageVisible == value)
                    return;
                _diagMessageVisible = value;
                RaisePropertyChanged(() => DiagMessageVisible);
            }
        }

        private bool _isDiagnosisConditionVisible;
        public bool IsDiagnosisConditionVisible
        {
            get => _isDiagnosisConditionVisible;
            set
            {
                if (_isDiagnosisConditionVisible == value)
                    return;
                _isDiagnosisConditionVisible = value;
                RaisePropertyChanged(() => IsDiagnosisConditionVisible);
            }
        }

        private bool _isCleanlinessCheckVisible;
        public bool IsCleanlinessCheckVisible
        {
            get => _isCleanlinessCheckVisible;
            set
            {
                if (_isCleanlinessCheckVisible == value)
                    return;
                _isCleanlinessCheckVisible = value;
                RaisePropertyChanged(() => IsCleanlinessCheckVisible);
            }
        }

        /// <summary>
        /// These resource texts are read once, when the field initializers run, which is before the
        /// constructor body uses them as defaults.
        /// </summary>
        private readonly string notApplicable = Resources.Resources.ST5XXDiagnosisViewModel_NotApplicable;
        private readonly string diWatoer = Resources.Resources.ST5XXDiagnosisViewModel_diWaoer;
        private readonly string cleanMessage = Resources.Resources.ST5XXDiagnosisViewModel_CleanMessage;



        #endregion

        public ST725DiagnosisViewModel(ProbeModbusMaster ble, DevicePageParameter name) : base(ble, name)
        {

            // The base constructor has already run at this point, so the ProductId passed to the
            // ST500 is the value the base established from the same parameters.
            _st725 = new ST500(name.ProductName, ProductId);

            IsCleanlinessCheckVisible = false;
            DiagCondition = notApplicable;
            Visibility = notApplicable;

            // The two entries are the same texts offered as choices by SelectDiagConditionCommand.
            DiagnosisConditions = new[] { notApplicable, diWatoer };


            // An empty message, rather than null, is the starting state; StartTab resets the
            // message to this same value.
            DiagMessage = string.Empty;

            // The command runs the method synchronously from the caller's view; any awaited work
            // inside it would not be observed by the command.
            CleanlinessCheckCommand = new MvxCommand(ProbeCleanlinessCheckAsync);
        }


        /* Access Setting*/
        #region Local Func
        private MvvmCross.Commands.MvxCommand _selectDiagConditionCommand;

        public MvxCommand SelectDiagConditionCommand
        {
            get
            {
                // The command is created lazily on the first get and then reused, so the view
                // always binds to one instance.
                return _selectDiagConditionCommand ?? (_selectDiagConditionCommand = new MvvmCross.Commands.MvxCommand(async () =>
                {
                    // The not-applicable text is passed as the cancel button, with no destructive
                    // button and no cancellation token; the remaining argument is the single
                    // selectable choice. The awaited result is the text of the pressed button, so
                    // cancelling yields the not-applicable text.
                    var result = await Mvx.Resolve<IUserDialogs>().ActionSheetAsync(
                        Resources.Resources.ST5XXDiagnosisViewModel_Dialog_SelectConditionText, notApplicable, null,
                        null,
                        diWatoer);

                    // The DiagCondition setter raises a notification only when the picked text
                    // differs from the current one.
                    DiagCondition = result;
                }));
            }
        }

        public async void ProbeCleanlinessCheckAsync()
        {

        }
        #endregion


        /// <summary>
        /// Hides the base property with a typed view of the same object; the cast throws
        /// InvalidCastException if the base master is not an ST725ModbusRtuMaster.
        /// </summary>
        public new ST725ModbusRtuMaster ModbusRtuMaster => (ST725ModbusRtuMaster)base.ModbusRtuMaster;

        #region Overide
        /// <summary>
        /// Supplies the base class with the ST500 built in the constructor.
        /// </summary>
        protected override Model.Probe Probe => _st725;

        public override async Task StartTab()
        {
            // These values are reset before awaiting the base start, so any state left from an
            // earlier visit is already cleared while the base work runs.
            IsClean = false;
            PleaseClean = false;
            DiagMessage = string.Empty;
            await base.StartTab();
        }

        public override async Task LoadDiagnosisAsync()
        {
            /*Read Holding Register*/
            /* Main Diagnosis */
            var res = await ModbusRtuMaster.ReadMultipleFloats(46000, 3);
            // "F2" rounds to two decimals using the current culture, for example 7.456 becomes
            // "7.46". The three floats are read in one call from register 46000, and their indexes
            // map in order to the reading, the 4–20 mA value and the temperature.
            MainReading = res[0].ToString("F2");    // main reading
            MainReading4_20mA = res[1].ToString("F1"); // main reading
            Temp = res[2].ToString("F1");           // main temp 

            /*Hidden Diagnosis 관련*/
            if ((int)ProductId == 53108 || (int)ProductId == 53117 || (int)ProductId == 100000009)
            {
                // 46008 : RG, PT100 RES
                var res1 = await ModbusRtuMaster.ReadMultipleFloats(46008, 2);
                // A plain ToString() gives the float's default full text instead of a fixed number
                // of decimals, so these values are not rounded like the main readings.
                RG = res1[0].ToString();
                PT100RES = res1[1].ToString();

                //46016: PLUSE_END_V, PLUSE_DRV, DRV_V, REF_V, COND_V, SENSOR_VALUE_RES
                var res2 = await ModbusRtuMaster.ReadMultipleFloats(46016, 6);
                // The six floats from 46016 fill the six fields in the order listed in the comment
                // above the read.
                PLUSE_END_V = res2[0].ToString();
                PLUSE_DRV = res2[1].ToString();
                DRV_V = res2[2].ToString();
                REF_V = res2[3].ToString();
                COND_V = res2[4].ToString();
                SENSOR_VALUE_RES = res2[5].ToString();
            }
            else if ((int)ProductId == 53114)
            {
                // For this product, one block of four floats starting at 46004 fills RG through
                // PLUSE_DRV. DRV_V, REF_V, COND_V and SENSOR_VALUE_RES are not written, so they
                // keep whatever they held before (null if never set). For product IDs matching
                // neither branch, only the three main values change. A failed read throws out of
                // the returned Task before any later properties are assigned.
                var res1 = await ModbusRtuMaster.ReadMultipleFloats(46004, 4);
                RG = res1[0].ToString();
                PT100RES = res1[1].ToString();
                PLUSE_END_V = res1[2].ToString();
                PLUSE_DRV = res1[3].ToString();
            }
        }
        #endregion
    }
}
