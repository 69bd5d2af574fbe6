/*
 * Backs the ST588 diagnosis screen. LoadDiagnosisAsync reads a block of parameter floats, a block
 * of calibration floats and 24 status registers, and publishes each value as a display string. The
 * cleanliness command reads one register and sorts it into clean, warning or please-clean flags
 * with a matching message. Both operations switch device value reading off first and back on at
 * the end, with half-second pauses around the reads. The cleanliness check becomes enabled only
 * after a diagnosis load finishes without an exception, and StartTab clears the previous check
 * result.
 */
using MvvmCross;
using MvvmCross.Commands;
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using torsaTix.Core.Resources;
using torsaTix.Modbus;
using torsaTix.Model;

namespace torsaTix.Core.ViewModels
{
    /// <summary>
    /// Preserve with AllMembers keeps every member through linker trimming, because the view
    /// reaches these properties and commands through data binding rather than direct calls.
    /// </summary>
    [MvvmCross.Preserve(AllMembers = true)]
    public class ST588DiagnosisViewModel : ProbeDiagnosisViewModel
    {
        /// <summary>
        /// Default labels for the two mA readings; the constructor replaces the first for
        /// fluorometer products and the second for turbidimeter products, and every other product
        /// keeps these defaults.
        /// </summary>
        private string _firstMa = Resources.Resources.G_PTSA_mA;
        private string _secondMa = Resources.Resources.G_Polymer_mA;

        /// <summary>
        /// Each string property below uses the same setter. An ordinal comparison drops a write of
        /// identical text, so re-publishing the same reading raises no PropertyChanged. A different
        /// text is stored and notified under the property's own name.
        /// </summary>
        public string PTSA
        {
            get => _ptsa;
            set
            {
                if (string.Equals(_ptsa, value, StringComparison.Ordinal)) return;
                _ptsa = value;
                RaisePropertyChanged(nameof(PTSA));
            }
        }

        public string PTSA_mA
        {
            get => _ptsaMa;
            set
            {
                if (string.Equals(_ptsaMa, value, StringComparison.Ordinal)) return;
                _ptsaMa = value;
                RaisePropertyChanged(nameof(PTSA_mA));
            }
        }

        public string TAG
        {
            get => _tag;
            set
            {
                if (string.Equals(_tag, value, StringComparison.Ordinal)) return;
                _tag = value;
                RaisePropertyChanged(nameof(TAG));
            }
        }

        public string TAG_mA
        {
            get => _tagMa;
            set
            {
                if (string.Equals(_tagMa, value, StringComparison.Ordinal)) return;
                _tagMa = value;
                RaisePropertyChanged(nameof(TAG_mA));
            }
        }

        public string PTSA_Slope
        {
            get => _ptsaSlope;
            set
            {
                if (string.Equals(_ptsaSlope, value, StringComparison.Ordinal)) return;
                _ptsaSlope = value;
                RaisePropertyChanged(nameof(PTSA_Slope));
            }
        }

        public string PTSA_T1
        {
            get => _ptsaT1;
            set
            {
                if (string.Equals(_ptsaT1, value, StringComparison.Ordinal)) return;
                _ptsaT1 = value;
                RaisePropertyChanged(nameof(PTSA_T1));
            }
        }

        public string PTSA_T2
        {
            get => _ptsaT2;
            set
            {
                if (string.Equals(_ptsaT2, value, StringComparison.Ordinal)) return;
                _ptsaT2 = value;
                RaisePropertyChanged(nameof(PTSA_T2));
            }
        }

        public string TAG_Slope
        {
            get => _tagSlope;
            set
            {
                if (string.Equals(_tagSlope, value, StringComparison.Ordinal)) return;
                _tagSlope = value;
                RaisePropertyChanged(nameof(TAG_Slope));
            }
        }

        public string TAG_T1
        {
            get => _tagT1;
            set
            {
                if (string.Equals(_tagT1, value, StringComparison.Ordinal)) return;
                _tagT1 = value;
                RaisePropertyChanged(nameof(TAG_T1));
            }
        }

        public string TAG_T2
        {
            get => _tagT2;
            set
            {
                if (string.Equals(_tagT2, value, StringComparison.Ordinal)) return;
                _tagT2 = value;
                RaisePropertyChanged(nameof(TAG_T2));
            }
        }

        /// <summary>
        /// CT365 through CS470 hold status[0] to status[3] as plain integers. The Gain, DI, plain
        /// and Dark groups below take the later blocks of four from the same 24-register read.
        /// </summary>
        public string CT365
        {
            get => _ct365;
            set
            {
                if (string.Equals(_ct365, value, StringComparison.Ordinal)) return;
                _ct365 = value;
                RaisePropertyChanged(nameof(CT365));
            }
        }

        public string CS365
        {
            get => _cs365;
            set
            {
                if (string.Equals(_cs365, value, StringComparison.Ordinal)) return;
                _cs365 = value;
                RaisePropertyChanged(nameof(CS365));
            }
        }

        public string CS410
        {
            get => _cs410;
            set
            {
                if (string.Equals(_cs410, value, StringComparison.Ordinal)) return;
                _cs410 = value;
                RaisePropertyChanged(nameof(CS410));
            }
        }

        public string CS470
        {
            get => _cs470;
            set
            {
                if (string.Equals(_cs470, value, StringComparison.Ordinal)) return;
                _cs470 = value;
                RaisePropertyChanged(nameof(CS470));
            }
        }

        public string T365_Gain
        {
            get => _t365Gain;
            set
            {
                if (string.Equals(_t365Gain, value, StringComparison.Ordinal)) return;
                _t365Gain = value;
                RaisePropertyChanged(nameof(T365_Gain));
            }
        }

        public string S365_Gain
        {
            get => _s365Gain;
            set
            {
                if (string.Equals(_s365Gain, value, StringComparison.Ordinal)) return;
                _s365Gain = value;
                RaisePropertyChanged(nameof(S365_Gain));
            }
        }

        public string S410_Gain
        {
            get => _s410Gain;
            set
            {
                if (string.Equals(_s410Gain, value, StringComparison.Ordinal)) return;
                _s410Gain = value;
                RaisePropertyChanged(nameof(S410_Gain));
            }
        }

        public string S470_Gain
        {
            get => _s470Gain;
            set
            {
                if (string.Equals(_s470Gain, value, StringComparison.Ordinal)) return;
                _s470Gain = value;
                RaisePropertyChanged(nameof(S470_Gain));
            }
        }

        public string T365DI
        {
            get => _t365Di;
            set
            {
                if (string.Equals(_t365Di, value, StringComparison.Ordinal)) return;
                _t365Di = value;
                RaisePropertyChanged(nameof(T365DI));
            }
        }

        public string S365DI
        {
            get => _s365Di;
            set
            {
                if (string.Equals(_s365Di, value, StringComparison.Ordinal)) return;
                _s365Di = value;
                RaisePropertyChanged(nameof(S365DI));
            }
        }

        public string S410DI
        {
            get => _s410Di;
            set
            {
                if (string.Equals(_s410Di, value, StringComparison.Ordinal)) return;
                _s410Di = value;
                RaisePropertyChanged(nameof(S410DI));
            }
        }

        public string S470DI
        {
            get => _s470Di;
            set
            {
                if (string.Equals(_s470Di, value, StringComparison.Ordinal)) return;
                _s470Di = value;
                RaisePropertyChanged(nameof(S470DI));
            }
        }

        public string T365
        {
            get => _t365;
            set
            {
                if (string.Equals(_t365, value, StringComparison.Ordinal)) return;
                _t365 = value;
                RaisePropertyChanged(nameof(T365));
            }
        }

        public string S365
        {
            get => _s365;
            set
            {
                if (string.Equals(_s365, value, StringComparison.Ordinal)) return;
                _s365 = value;
                RaisePropertyChanged(nameof(S365));
            }
        }

        public string S410
        {
            get => _s410;
            set
            {
                if (string.Equals(_s410, value, StringComparison.Ordinal)) return;
                _s410 = value;
                RaisePropertyChanged(nameof(S410));
            }
        }

        public string S470
        {
            get => _s470;
            set
            {
                if (string.Equals(_s470, value, StringComparison.Ordinal)) return;
                _s470 = value;
                RaisePropertyChanged(nameof(S470));
            }
        }

        public string T365Dark
        {
            get => _t365Dark;
            set
            {
                if (string.Equals(_t365Dark, value, StringComparison.Ordinal)) return;
                _t365Dark = value;
                RaisePropertyChanged(nameof(T365Dark));
            }
        }

        public string S365Dark
        {
            get => _s365Dark;
            set
            {
                if (string.Equals(_s365Dark, value, StringComparison.Ordinal)) return;
                _s365Dark = value;
                RaisePropertyChanged(nameof(S365Dark));
            }
        }

        public string S410Dark
        {
            get => _s410Dark;
            set
            {
                if (string.Equals(_s410Dark, value, StringComparison.Ordinal)) return;
                _s410Dark = value;
                RaisePropertyChanged(nameof(S410Dark));
            }
        }

        public string S470Dark
        {
            get => _s470Dark;
            set
            {
                if (string.Equals(_s470Dark, value, StringComparison.Ordinal)) return;
                _s470Dark = value;
                RaisePropertyChanged(nameof(S470Dark));
            }
        }

        public string First_mA
        {
            get => _firstMa;
            set
            {
                if (string.Equals(_firstMa, value, StringComparison.Ordinal)) return;
                _firstMa = value;
                RaisePropertyChanged(nameof(First_mA));
            }
        }
        public string Second_mA
        {
            get => _secondMa;
            set
            {
                if (string.Equals(_secondMa, value, StringComparison.Ordinal)) return;
                _secondMa = value;
                RaisePropertyChanged(nameof(Second_mA));
            }
        }

        /// <summary>
        /// The guard uses object equality, which compares references for arrays, so assigning a new
        /// array with identical entries still raises the notification. The setter is protected, so
        /// only this class or a subclass can replace the list.
        /// </summary>
        public string[] DiagnosisConditions
        {
            get => _diagnosisConditions;
            protected set
            {
                if (Equals(DiagnosisConditions, value)) return;
                _diagnosisConditions = value;
                RaisePropertyChanged(() => DiagnosisConditions);
            }
        }

        /// <summary>
        /// The constructor sets this to notApplicable, and SelectDiagConditionCommand later
        /// overwrites it with the action sheet's result. The setter is public, so a binding can
        /// also write it.
        /// </summary>
        public string DiagCondition
        {
            get => _diagCondition;
            set
            {
                if (string.Equals(_diagCondition, value, StringComparison.Ordinal)) return;
                _diagCondition = value;
                RaisePropertyChanged(() => DiagCondition);
                RaisePropertyChanged(nameof(DiagCondition));
            }
        }

        public string Visibility
        {
            get => _visibility;
            set
            {
                if (string.Equals(_visibility, value, StringComparison.Ordinal)) return;
                _visibility = value;
                RaisePropertyChanged(() => Visibility);
                RaisePropertyChanged(nameof(Visibility));
            }
        }

        /// <summary>
        /// Empty until a cleanliness check runs, and StartTab empties it again. Its length,
        /// together with the product check, decides DiagMessageVisible.
        /// </summary>
        public string DiagMessage
        {
            get => _diagMessage;
            set
            {
                if (string.Equals(_diagMessage, value, StringComparison.Ordinal)) return;
                _diagMessage = value;
                RaisePropertyChanged(nameof(DiagMessage));
            }
        }

        /// <summary>
        /// Assigned once in the constructor to run ProbeCleanlinessCheckAsync. It is built without
        /// a can-execute predicate, so the command itself never refuses to run;
        /// CleanLinessCheckEnable is a separate flag.
        /// </summary>
        public MvxCommand CleanlinessCheckCommand
        {
            get => _cleanlinessCheckCommand;
            set
            {
                if (Equals(_cleanlinessCheckCommand, value)) return;
                _cleanlinessCheckCommand = value;
                RaisePropertyChanged(nameof(CleanlinessCheckCommand));
            }
        }

        /// <summary>
        /// IsClean, IsWarning and PleaseClean are always written together by the cleanliness check,
        /// so exactly one of them is true after a successful read.
        /// </summary>
        public bool IsClean
        {
            get => _isClean;
            set
            {
                if (_isClean == value) return;
                _isClean = value;
                RaisePropertyChanged(nameof(IsClean));
            }
        }

        public bool IsWarning
        {
            get => _isWarning;
            set
            {
                if (_isWarning == value) return;
                _isWarning = value;
                RaisePropertyChanged(nameof(IsWarning));
            }
        }

        public bool PleaseClean
        {
            get => _pleaseClean;
            set
            {
                if (_pleaseClean == value) return;
                _pleaseClean = value;
                RaisePropertyChanged(nameof(PleaseClean));
            }
        }

        public bool DiagMessageVisible
        {
            get => _diagMessageVisible;
            set
            {
                if (_diagMessageVisible == value) return;
                _diagMessageVisible = value;
                RaisePropertyChanged(nameof(DiagMessageVisible));
            }
        }

        /// <summary>
        /// This field and IsDiagnosisConditionVisible are plain public fields, not properties, so
        /// assigning them raises no change notification.
        /// </summary>
        public bool IsCleanlinessCheckVisible = false;
        /// <summary>
        /// Starts false. It becomes true when LoadDiagnosisAsync completes all three reads, and
        /// false when any of them throws.
        /// </summary>
        public bool CleanLinessCheckEnable
        {
            get => _cleanLinessCheckEnable;
            set
            {
                if (_cleanLinessCheckEnable == value) return;
                _cleanLinessCheckEnable = value;
                RaisePropertyChanged(nameof(CleanLinessCheckEnable));
            }
        }

        public bool IsDiagnosisConditionVisible = true;
        #region Private Variable

        private string _ptsa, _ptsaMa, _tag, _tagMa, _ptsaSlope, _ptsaT1, _ptsaT2, _tagSlope;
        private string _tagT1, _tagT2, _ct365, _cs365, _cs410, _cs470, _t365Gain, _s365Gain;
        private string _s410Gain, _s470Gain, _t365Di, _s365Di, _s410Di, _s470Di, _t365, _s365;
        private string _s410, _s470, _t365Dark, _s365Dark, _s410Dark, _s470Dark;
        /// <summary>
        /// Returned by the Probe override as this view model's probe model.
        /// </summary>
        private ST500 _st588;

        private MvxCommand _selectDiagConditionCommand;
        private MvxCommand _selectVisibilityCommand;

        private string[] _diagnosisConditions;
        private string _diagCondition;
        private string _visibility;
        private string _diagMessage;
        /// <summary>
        /// These texts are read from the resource class once, when the instance is created, so the
        /// condition list, action sheet and messages keep the culture in effect at that moment.
        /// </summary>
        private readonly string notApplicable = Resources.Resources.ST5XXDiagnosisViewModel_NotApplicable;
        private readonly string diWatoer = Resources.Resources.ST5XXDiagnosisViewModel_diWaoer;
        private readonly string ptsastandard100ppb = Resources.Resources.ST5XXDiagnosisViewModel_Standard100PSTAppb;
        private readonly string tagstandard20ppm = Resources.Resources.ST5XXDiagnosisViewModel_Standard20Ploymerppm;
        private readonly string coolingWater = Resources.Resources.ST5XXDiagnosisViewModel_CoolingWater;
        private readonly string cleanMessage = Resources.Resources.ST5XXDiagnosisViewModel_CleanMessage;
        /// <summary>
        /// warningMessage holds the CleanMessage1 resource and cleanMessage holds CleanMessage. The
        /// check shows the former for the middle band and the latter for the lowest band.
        /// </summary>
        private readonly string warningMessage = Resources.Resources.ST5XXDiagnosisViewModel_CleanMessage1;
        private MvxCommand _cleanlinessCheckCommand;
        private bool _isClean, _isWarning, _pleaseClean, _diagMessageVisible, _cleanLinessCheckEnable;
        #endregion

        /// <summary>
        /// Field initialisers have already set the default labels and resource texts when this body
        /// runs, so each product check only replaces one label. The list puts notApplicable first,
        /// followed by the four conditions in the same order the action sheet offers them.
        /// </summary>
        public ST588DiagnosisViewModel(ProbeModbusMaster ble, DevicePageParameter name) : base(ble, name)
        {
            if (ProductId == ProductIds.ST500FluorometerDevice)
            {
                First_mA = Resources.Resources.G_Fluorescein_mA;
            }

            if (ProductId == ProductIds.ST500TurbidimeterDevice)
            {
                Second_mA = Resources.Resources.G_Turbidity_mA;
            }          

            DiagCondition = notApplicable;
            Visibility = notApplicable;
            DiagnosisConditions = new[] { notApplicable, diWatoer, ptsastandard100ppb, tagstandard20ppm, coolingWater };
            DiagMessage = string.Empty;
            CleanlinessCheckCommand = new MvxCommand(ProbeCleanlinessCheckAsync);
        }


        /// <summary>
        /// This is async void because it runs as the command handler. An exception thrown by the
        /// Modbus read is caught here, and live reading is switched back on in every case.
        /// </summary>
        public async void ProbeCleanlinessCheckAsync()
        {
            // Reading is switched off before the delay and the register read, and the finally
            // block switches it back on even if the read or a property update throws.
            ToggleDeviceValueReading(false);
            try
            {
                // Half-second pause between turning off reading and the single-register read, the
                // same spacing LoadDiagnosisAsync uses.
                await Task.Delay(500);
                var reTurbidity = await ModbusRtuMaster.ReadSingleRegister(46028);

                // The generic message is assigned first and survives only in the top band; the two
                // lower bands overwrite it.
                DiagMessage = Resources.Resources.ST5XXDiagnosisViewModel_DiagMessage;

                // Worked bands: a reading of 90 sets IsClean and keeps the generic message; 65
                // sets IsWarning with warningMessage; 50 or lower, including 0, sets PleaseClean
                // with cleanMessage. The boundaries are exclusive, so exactly 80 lands in the
                // warning band.
                if (reTurbidity > 80)
                {
                    PleaseClean = false;
                    IsClean = true;
                    IsWarning = false;
                }
                else if (reTurbidity > 50)
                {
                    PleaseClean = false;
                    IsClean = false;
                    IsWarning = true;
                    DiagMessage = warningMessage;
                }
                else
                {
                    DiagMessage = cleanMessage;
                    PleaseClean = true;
                    IsClean = false;
                    IsWarning = false;
                }

                // The message is shown only for ST500 products and only when it has text. For
                // other products the flags still change but the message stays hidden.
                DiagMessageVisible =  ProductId.IsST500() && DiagMessage.Length > 0;
            }
            catch (Exception)
            {
            }
            finally
            {
                ToggleDeviceValueReading(true);
            }
        }

        /// <summary>
        /// Casts the base master to ST588ModbusRtuMaster on every access, exposing the ST588 read
        /// methods used here. If the base holds a different master type, each access throws
        /// InvalidCastException.
        /// </summary>
        public ST588ModbusRtuMaster ModbusRtuMaster => (ST588ModbusRtuMaster)base.ModbusRtuMaster;

        protected override Model.Probe Probe => _st588;

        /// <summary>
        /// Clears IsClean, PleaseClean and DiagMessage before the base start, so a result from an
        /// earlier check is not shown when the tab opens again.
        /// </summary>
        public override async Task StartTab()
        {
            IsClean = false;
            PleaseClean = false;
            DiagMessage = string.Empty;
            await base.StartTab();
        }

        /// <summary>
        /// Reads in a fixed order with half-second gaps: parameter floats, then calibration floats,
        /// then status registers. A failed read, or an index past the end of a returned array,
        /// jumps to the catch. Properties already written keep their new values, and the rest keep
        /// their previous ones. Reading is switched back on after the try/catch in both outcomes.
        /// </summary>
        public override async Task LoadDiagnosisAsync()
        {
            ToggleDeviceValueReading(false);
            await Task.Delay(500);
            try
            {
                float[] parameter, calibration;
                ushort[] status;

                // PTSA and its mA output take indices 0 and 1, and TAG and its mA output take 3
                // and 4. Each is printed with two decimals in the current culture, so 12.3 shows
                // as 12.30 or 12,30.
                parameter = await ModbusRtuMaster.ReadMultipleFloats(46000, 5);
                await Task.Delay(500);
                PTSA = parameter[0].ToString("F2");
                PTSA_mA = parameter[1].ToString("F2");
                TAG = parameter[3].ToString("F2");
                TAG_mA = parameter[4].ToString("F2");

                // The PTSA slope and T fields use calibration[0..2], and the TAG fields use
                // calibration[3..5].
                calibration = await ModbusRtuMaster.ReadMultipleFloats(46001, 6);
                await Task.Delay(500);
                PTSA_Slope = calibration[0].ToString("F2");
                PTSA_T1 = calibration[1].ToString("F2");
                PTSA_T2 = calibration[2].ToString("F2");

                TAG_Slope = calibration[3].ToString("F2");
                TAG_T1 = calibration[4].ToString("F2");
                TAG_T2 = calibration[5].ToString("F2");
                // The 24 registers are unsigned 16-bit values printed as integers, taken in five
                // blocks of four: 0–3 the C values, 5–8 gains, 10–13 DI values, 15–18 plain
                // readings and 20–23 dark readings.
                status = await ModbusRtuMaster.ReadMultipleRegisters(48019, 24);
                CT365 = status[0].ToString();
                CS365 = status[1].ToString();
                CS410 = status[2].ToString();
                CS470 = status[3].ToString();

                T365_Gain = status[5].ToString();
                S365_Gain = status[6].ToString();
                S410_Gain = status[7].ToString();
                S470_Gain = status[8].ToString();

                T365DI = status[10].ToString();
                S365DI = status[11].ToString();
                S410DI = status[12].ToString();
                S470DI = status[13].ToString();

                T365 = status[15].ToString();
                S365 = status[16].ToString();
                S410 = status[17].ToString();
                S470 = status[18].ToString();

                T365Dark = status[20].ToString();
                S365Dark = status[21].ToString();
                S410Dark = status[22].ToString();
                S470Dark = status[23].ToString();

                // Reached only after every read and assignment has succeeded; this enables the
                // cleanliness check.
                CleanLinessCheckEnable = true;
            }
            catch (Exception )
            {
                // The exception is swallowed, and the only visible trace of the failure is the
                // disabled cleanliness check.
                CleanLinessCheckEnable = false;
            }
            ToggleDeviceValueReading(true);
        }

        /// <summary>
        /// Created on first access and cached, so bindings always get the same instance. Each run
        /// resolves IUserDialogs from the Mvx container and shows an action sheet with
        /// notApplicable as the cancel choice and the four conditions as buttons. The returned text
        /// is stored in DiagCondition.
        /// </summary>
        public MvxCommand SelectDiagConditionCommand
        {
            get
            {
                return _selectDiagConditionCommand ?? (_selectDiagConditionCommand = new MvxCommand(async () =>
                {
                    var condition = await Mvx.Resolve<Acr.UserDialogs.IUserDialogs>().ActionSheetAsync(Resources.Resources.ST5XXDiagnosisViewModel_Dialog_SelectConditionText, notApplicable, destructive: null, buttons: new[] { diWatoer, ptsastandard100ppb, tagstandard20ppm, coolingWater });
                    DiagCondition = condition;
                }));
            }
        }
    }
}
