/*
 * A probe diagnosis screen whose bindable text properties show live readings fetched over Modbus
 * RTU, each a float formatted to two decimals. The constructor builds the ST500 probe model, tests
 * the product id, seeds the condition picker and wires the commands. StartTab clears the
 * cleanliness flags and message before handing control to the base tab start. LoadDiagnosisAsync
 * picks one of two register layouts by product id and fills the reading properties from the floats
 * it reads. The condition picker shows an action sheet and stores the chosen label in
 * DiagCondition.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MvvmCross;
using MvvmCross.Commands;
using torsaTix.Core.Resources;
using torsaTix.Model;
using torsaTix.Modbus;
namespace torsaTix.Core.ViewModels
{
    /// <summary>
    /// Preserve with AllMembers keeps every member through linker trimming, so that binding by
    /// reflection can still find these properties.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class ST76xDiagnosisViewModel : ProbeDiagnosisViewModel
    {
        /// <summary>
        /// True only for product id 58444, the same test LoadDiagnosisAsync uses to choose its
        /// register layout, so the view can show the fields filled for that variant.
        /// </summary>
        private bool _isST765SSDCL;
        public bool isST765SSDCL
        {
            get => _isST765SSDCL;
            set
            {
                if (_isST765SSDCL == value)
                    return;
                _isST765SSDCL = value;
                RaisePropertyChanged(() => isST765SSDCL);
            }
        }

        /// <summary>
        /// The string properties below share one pattern: an ordinal comparison skips the change
        /// notification when the new text equals the old one, so re-reading an unchanged value such
        /// as "7.12" raises no binding update.
        /// </summary>
        private string _mainReading;
        public string MainReading
        {
            get => _mainReading;
            set
            {
                if (string.Equals(_mainReading, value, StringComparison.Ordinal))
                    return;
                _mainReading = value;
                RaisePropertyChanged(() => MainReading);
            }
        }
        private string _mainReading4_20mA;
        public string MainReading4_20mA
        {
            get => _mainReading4_20mA;
            set
            {
                if (string.Equals(_mainReading4_20mA, value, StringComparison.Ordinal))
                    return;
                _mainReading4_20mA = value;
                RaisePropertyChanged(() => MainReading4_20mA);
            }
        }

        private string _temp;
        public string Temp
        {
            get => _temp;
            set
            {
                if (string.Equals(_temp, value, StringComparison.Ordinal))
                    return;
                _temp = value;
                RaisePropertyChanged(() => Temp);
            }
        }

        private string _ph;
        public string PH
        {
            get => _ph;
            set
            {
                if (string.Equals(_ph, value, StringComparison.Ordinal))
                    return;
                _ph = value;
                RaisePropertyChanged(() => PH);
            }
        }

        private string _temp_Sensor_resistance;
        public string Temp_Sensor_resistance
        {
            get => _temp_Sensor_resistance;
            set
            {
                if (string.Equals(_temp_Sensor_resistance, value, StringComparison.Ordinal))
                    return;
                _temp_Sensor_resistance = value;
                RaisePropertyChanged(() => Temp_Sensor_resistance);
            }
        }

        private string _work_nA;
        public string Work_nA
        {
            get => _work_nA;
            set
            {
                if (string.Equals(_work_nA, value, StringComparison.Ordinal))
                    return;
                _work_nA = value;
                RaisePropertyChanged(() => Work_nA);
            }
        }

        private string _work_nA_SO3;
        public string Work_nA_SO3
        {
            get => _work_nA_SO3;
            set
            {
                if (string.Equals(_work_nA_SO3, value, StringComparison.Ordinal))
                    return;
                _work_nA_SO3 = value;
                RaisePropertyChanged(() => Work_nA_SO3);
            }
        }

        private string _offset_nA_SO3;
        public string offset_nA_SO3
        {
            get => _offset_nA_SO3;
            set
            {
                if (string.Equals(_offset_nA_SO3, value, StringComparison.Ordinal))
                    return;
                _offset_nA_SO3 = value;
                RaisePropertyChanged(() => offset_nA_SO3);
            }
        }

        private string _so3mA;
        public string SO3_mA
        {
            get => _so3mA;
            set
            {
                if (string.Equals(_so3mA, value, StringComparison.Ordinal))
                    return;
                _so3mA = value;
                RaisePropertyChanged(() => SO3_mA);
            }
        }

        private string _so3;
        public string SO3
        {
            get => _so3;
            set
            {
                if (string.Equals(_so3, value, StringComparison.Ordinal))
                    return;
                _so3 = value;
                RaisePropertyChanged(() => SO3);
            }
        }

        private string _phmV;
        public string Ph_mV
        {
            get => _phmV;
            set
            {
                if (string.Equals(_phmV, value, StringComparison.Ordinal))
                    return;
                _phmV = value;
                RaisePropertyChanged(() => Ph_mV);
            }
        }

        private string _rtdohm;
        public string Rtd_ohm
        {
            get => _rtdohm;
            set
            {
                if (string.Equals(_rtdohm, value, StringComparison.Ordinal))
                    return;
                _rtdohm = value;
                RaisePropertyChanged(() => Rtd_ohm);
            }
        }

        private string _clOffset_nA;
        public string ClOffset_nA
        {
            get => _clOffset_nA;
            set
            {
                if (string.Equals(_clOffset_nA, value, StringComparison.Ordinal))
                    return;
                _clOffset_nA = value;
                RaisePropertyChanged(() => ClOffset_nA);
            }
        }

        /// <summary>
        /// The setter is protected, so only this class or a subclass can replace the list. Equals
        /// on arrays compares references, so assigning a new array with the same items still raises
        /// the notification.
        /// </summary>
        private string[] _conditions;
        public string[] DiagnosisConditions
        {
            get => _conditions;
            protected set
            {
                if (Equals(DiagnosisConditions, value))
                    return;
                _conditions = value;
                RaisePropertyChanged(() => DiagnosisConditions);
            }
        }

        /// <summary>
        /// Holds the label last picked in the condition action sheet. It starts as the
        /// not-applicable text set in the constructor.
        /// </summary>
        private string _diagCondition;
        public string DiagCondition
        {
            get => _diagCondition;
            set
            {
                if (string.Equals(_diagCondition, value, StringComparison.Ordinal))
                    return;
                _diagCondition = value;
                RaisePropertyChanged(() => DiagCondition);
                RaisePropertyChanged(() => DiagCondition);
            }
        }

        /// <summary>
        /// A string property, not a bool, that the constructor seeds with the not-applicable text.
        /// </summary>
        private string _visibility;
        public string Visibility
        {
            get => _visibility;
            set
            {
                if (string.Equals(_visibility, value, StringComparison.Ordinal))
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
                if (string.Equals(_diagMessage, value, StringComparison.Ordinal))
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

        /// <summary>
        /// StartTab resets IsClean and PleaseClean to false each time the tab starts. IsWarning is
        /// not reset there.
        /// </summary>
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
        /// Instance field initializers run before the base constructor call, so these localized
        /// labels are already set when the constructor body uses them.
        /// </summary>
        private readonly string notApplicable = Resources.Resources.ST5XXDiagnosisViewModel_NotApplicable;
        private readonly string diWatoer = Resources.Resources.ST5XXDiagnosisViewModel_diWaoer;
        private readonly string TapWater = Resources.Resources.ST5XXDiagnosisViewModel_TapWater;
        private readonly string cleanMessage = Resources.Resources.ST5XXDiagnosisViewModel_CleanMessage;


        /// <summary>
        /// The base constructor runs first, so ProductId is read from the base when the ST500 model
        /// and the variant flag are set up here.
        /// </summary>
        public ST76xDiagnosisViewModel(ProbeModbusMaster ble, DevicePageParameter name) : base(ble, name)
        {
            _st76x = new ST500(name.ProductName, ProductId);
            // ProductId is cast to int and compared with 58444. Any other id takes the non-58444
            // path in LoadDiagnosisAsync.
            isST765SSDCL = (int)ProductId == 58444;

            IsCleanlinessCheckVisible = false;

            DiagCondition = notApplicable;
            Visibility = notApplicable;
            // The labels are in the same order the action sheet offers them: the not-applicable
            // label first, then the two water choices.
            DiagnosisConditions = new[] { notApplicable, diWatoer, TapWater };
            DiagMessage = string.Empty;

            // The command wraps an async void method. An exception thrown after its first await is
            // not passed back to the command.
            CleanlinessCheckCommand = new MvxCommand(ProbeCleanlinessCheckAsync);
        }

        public async void ProbeCleanlinessCheckAsync()
        {
        }

        /// <summary>
        /// Shadows the base property with a cast to the ST765 master type. If the base holds
        /// another master type, every read throws InvalidCastException.
        /// </summary>
        public ST765ModbusRtuMaster ModbusRtuMaster => (ST765ModbusRtuMaster)base.ModbusRtuMaster;

        private readonly ST500 _st76x;

        /// <summary>
        /// Returns the ST500 built in the constructor. Until that assignment runs, the readonly
        /// field is null.
        /// </summary>
        protected override Model.Probe Probe => _st76x;

        /// <summary>
        /// The flags and message are cleared before awaiting the base start, so the view never
        /// shows last visit's cleanliness result while the base start is still running.
        /// </summary>
        public override async Task StartTab()
        {
            IsClean = false;
            PleaseClean = false;
            DiagMessage = string.Empty;
            await base.StartTab();
        }

        /// <summary>
        /// Each read awaits the previous one, so registers are requested in sequence on the one
        /// master. If a read throws, the later properties keep their old text.
        /// </summary>
        public override async Task LoadDiagnosisAsync()
        {
            // The 58444 variant reads four blocks with its own layout. Every other product reads
            // one block of seven floats and one offset.
            if ((int)ProductId == 58444)
            {
                // Reads five floats starting at register 46000. Each index maps to one property,
                // for example data[2] = 23.456f gives Temp "23.46". ToString("F2") uses the
                // current culture's decimal separator.
                var data = await ModbusRtuMaster.ReadMultipleFloats(46000, 5);
                Ph_mV = data[0].ToString("F2");
                PH = data[1].ToString("F2");
                Temp = data[2].ToString("F2");
                Temp_Sensor_resistance = data[4].ToString("F2");

                // The second block starts at 46022 and holds seven floats. Indexes 1 and 5 fill
                // the main reading and its current-loop value, and indexes 4 and 6 fill the SO3
                // pair.
                data = await ModbusRtuMaster.ReadMultipleFloats(46022, 7);
                Work_nA = data[0].ToString("F2");
                MainReading = data[1].ToString("F2");
                Work_nA_SO3 = data[3].ToString("F2");
                SO3 = data[4].ToString("F2");
                MainReading4_20mA = data[5].ToString("F2");
                SO3_mA = data[6].ToString("F2");

                // Single-float reads fetch the chlorine offset at 45018 and then the SO3 offset at
                // 45032.
                data = await ModbusRtuMaster.ReadMultipleFloats(45018, 1);
                ClOffset_nA = data[0].ToString("F2");

                data = await ModbusRtuMaster.ReadMultipleFloats(45032, 1);
                offset_nA_SO3 = data[0].ToString("F2");
            }
            else
            {
                // In this layout the working current, main reading, pH, temperature, loop value
                // and RTD resistance sit in one block of seven floats from 46000, at indexes 0
                // through 6.
                var data = await ModbusRtuMaster.ReadMultipleFloats(46000, 7);
                Work_nA = data[0].ToString("F2");
                MainReading = data[1].ToString("F2");
                Ph_mV = data[2].ToString("F2");
                PH = data[3].ToString("F2");
                Temp = data[4].ToString("F2");
                MainReading4_20mA = data[5].ToString("F2");
                Rtd_ohm = data[6].ToString("F2");

                // The chlorine offset for these products is at 44010, not the 45018 used by the
                // 58444 variant.
                data = await ModbusRtuMaster.ReadMultipleFloats(44010, 1);
                ClOffset_nA = data[0].ToString("F2");
            }
        }

        public MvxCommand SelectDiagConditionCommand
        {
            get
            {
                // The command is created on the first get and cached in the backing field, so the
                // view gets the same instance on every binding read.
                return _selectDiagConditionCommand ?? (_selectDiagConditionCommand = new MvxCommand(
                    async () =>
                    {
                        // The not-applicable label is passed as the cancel button, so dismissing
                        // the sheet returns that label. Picking a water option returns that
                        // option's label.
                        var result = await Mvx.Resolve<IUserDialogs>().ActionSheetAsync(
                            Resources.Resources.ST5XXDiagnosisViewModel_Dialog_SelectConditionText, notApplicable, null,
                            null, diWatoer, TapWater);

                        // Whatever label comes back is stored as-is. No check is made that it is
                        // one of the entries in DiagnosisConditions.
                        DiagCondition = result;
                    }));
            }
        }

        private MvxCommand _selectDiagConditionCommand;
    }
}
