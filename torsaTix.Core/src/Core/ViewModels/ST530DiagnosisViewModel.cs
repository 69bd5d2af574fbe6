/*
 * Presents diagnostic readings from an ST530 probe as bindable strings and derives a cleanliness
 * verdict from them. LoadDiagnosisAsync pauses the regular device reading, pulls two floats and a
 * block of 30 registers over Modbus, writes selected values into the string properties and enables
 * the cleanliness check only when every read succeeds. ProbeCleanlinessCheckAsync, bound through
 * CleanlinessCheckCommand, asks the user to confirm and then compares T365 with T365DI to set
 * DiagMessage and the IsClean, PleaseClean and IsWarning flags. StartTab clears part of that
 * verdict state before the base tab logic runs. A separate command lets the user choose a
 * diagnosis condition from a fixed set of resource labels.
 */
using System;
using System.Threading.Tasks;
using MvvmCross;
using torsaTix.Core.Resources;
using torsaTix.Modbus;
using torsaTix.Model;
using Xamarin.Forms;
using MvvmCross.Commands;

namespace torsaTix.Core.ViewModels

{
    using Resources = torsaTix.Core.Resources.Resources;

    [Preserve(AllMembers = true)]
    public class ST530DiagnosisViewModel : ProbeDiagnosisViewModel
    {
        #region Property(トリプル化を避けるため、ダサい書き方してます)

        /// <summary>
        /// Each reading below is held as display text, and its property raises a change
        /// notification only when the new text differs under ordinal comparison, so writing the
        /// same value twice, or null over null, notifies nothing.
        /// </summary>
        private string nano2;

        public string NaNO2
        {
            get => nano2;
            set
            {
                if (string.Equals(nano2, value, StringComparison.Ordinal)) return;
                nano2 = value;
                RaisePropertyChanged(() => NaNO2);
            }
        }

        private string nano2ma;

        public string NaNO2_mA
        {
            get => nano2ma;
            set
            {
                if (string.Equals(nano2ma, value, StringComparison.Ordinal)) return;
                nano2ma = value;
                RaisePropertyChanged(() => NaNO2_mA);
            }
        }

        private string ct365;

        public string CT365
        {
            get => ct365;
            set
            {
                if (string.Equals(ct365, value, StringComparison.Ordinal)) return;
                ct365 = value;
                RaisePropertyChanged(() => CT365);
            }
        }
        
        private string ct460;

        public string CT460
        {
            get => ct460;
            set
            {
                if (string.Equals(ct460, value, StringComparison.Ordinal)) return;
                ct460 = value;
                RaisePropertyChanged(() => CT460);
            }
        }

        private string cs365;

        public string CS365
        {
            get => cs365;
            set
            {
                if (string.Equals(cs365, value, StringComparison.Ordinal)) return;
                cs365 = value;
                RaisePropertyChanged(() => CS365);
            }
        }

        private string cs460;

        public string CS460
        {
            get => cs460;
            set
            {
                if (string.Equals(cs460, value, StringComparison.Ordinal)) return;
                cs460 = value;
                RaisePropertyChanged(() => CS460);
            }
        }
        
        private string t365di;

        /// <summary>
        /// Filled from index 12 of the register block read in LoadDiagnosisAsync; the cleanliness
        /// check subtracts it from T365 as the reference value.
        /// </summary>
        public string T365DI
        {
            get => t365di;
            set
            {
                if (string.Equals(t365di, value, StringComparison.Ordinal)) return;
                t365di = value;
                RaisePropertyChanged(() => T365DI);
            }
        }

        private string t460di;

        public string T460DI
        {
            get => t460di;
            set
            {
                if (string.Equals(t460di, value, StringComparison.Ordinal)) return;
                t460di = value;
                RaisePropertyChanged(() => T460DI);
            }
        }
        
        private string s365di;

        public string S365DI
        {
            get => s365di;
            set
            {
                if (string.Equals(s365di, value, StringComparison.Ordinal)) return;
                s365di = value;
                RaisePropertyChanged(() => S365DI);
            }
        }

        private string s460di;

        public string S460DI
        {
            get => s460di;
            set
            {
                if (string.Equals(s460di, value, StringComparison.Ordinal)) return;
                s460di = value;
                RaisePropertyChanged(() => S460DI);
            }
        }

        private string t365;

        public string T365
        {
            get => t365;
            set
            {
                if (string.Equals(t365, value, StringComparison.Ordinal)) return;
                t365 = value;
                RaisePropertyChanged(() => T365);
            }
        }
        
        private string t460;

        public string T460
        {
            get => t460;
            set
            {
                if (string.Equals(t460, value, StringComparison.Ordinal)) return;
                t460 = value;
                RaisePropertyChanged(() => T460);
            }
        }
        
        private string s365;

        public string S365
        {
            get => s365;
            set
            {
                if (string.Equals(s365, value, StringComparison.Ordinal)) return;
                s365 = value;
                RaisePropertyChanged(() => S365);
            }
        }

        private string s460;

        public string S460
        {
            get => s460;
            set
            {
                if (string.Equals(s460, value, StringComparison.Ordinal)) return;
                s460 = value;
                RaisePropertyChanged(() => S460);
            }
        }

        private string t365Dark;

        public string T365Dark
        {
            get => t365Dark;
            set
            {
                if (string.Equals(t365Dark, value, StringComparison.Ordinal)) return;
                t365Dark = value;
                RaisePropertyChanged(() => T365Dark);
            }
        }

        private string t460Dark;

        public string T460Dark
        {
            get => t460Dark;
            set
            {
                if (string.Equals(t460Dark, value, StringComparison.Ordinal)) return;
                t460Dark = value;
                RaisePropertyChanged(() => T460Dark);
            }
        }

        private string s365Dark;

        public string S365Dark
        {
            get => s365Dark;
            set
            {
                if (string.Equals(s365Dark, value, StringComparison.Ordinal)) return;
                s365Dark = value;
                RaisePropertyChanged(() => S365Dark);
            }
        }

        private string s460Dark;

        public string S460Dark
        {
            get => s460Dark;
            set
            {
                if (string.Equals(s460Dark, value, StringComparison.Ordinal)) return;
                s460Dark = value;
                RaisePropertyChanged(() => S460Dark);
            }
        }
        #endregion
        #region - FIELD -
        /// <summary>
        /// These labels are read from Resources once when an instance is created. The selection
        /// command and DiagnosisConditions reuse them, and notApplicable serves as the dialog's
        /// cancel text and as the starting value of DiagCondition and Visibility.
        /// </summary>
        private readonly string notApplicable = Resources.ST5XXDiagnosisViewModel_NotApplicable;
        private readonly string diWatoer = Resources.ST5XXDiagnosisViewModel_diWaoer;
        private readonly string ptsastandard100ppb = Resources.ST5XXDiagnosisViewModel_Standard100PSTAppb;
        private readonly string tagstandard20ppm = Resources.ST5XXDiagnosisViewModel_Standard20Ploymerppm;
        private readonly string coolingWater = Resources.ST5XXDiagnosisViewModel_CoolingWater;
        private readonly string cleanMessage = Resources.ST5XXDiagnosisViewModel_CleanMessage;
        private readonly string warningMessage = Resources.ST5XXDiagnosisViewModel_CleanMessage1;
        private ST500 _st588;
        #endregion


        #region  - PROPERTY -

        /// <summary>
        /// 診断条件を画面に表示するか
        /// 診断条件：               水 標準液100ppb 標準液20ppm 冷却水
        /// キャリブレーション条件：　水 標準液100ppb 標準液20ppm 冷却水
        /// キャリブレーション条件は、診断条件と違って冷却水の項目が不要なので省く場合がある
        /// </summary>
        public bool IsDiagnosisConditionVisible = true;

        #region - 診断条件 -

        /// <summary>
        /// The setter is protected and compares with Equals, which for arrays is reference
        /// equality, so assigning a new array holding the same labels still raises a notification.
        /// </summary>
        private string[] _diagnosisConditions;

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

        private string _diagCondition;

        /// <summary>
        /// Holds the label text chosen in the action sheet rather than an index; it starts as
        /// notApplicable, and a cancelled sheet returns the cancel text, so cancelling also sets it
        /// back to notApplicable.
        /// </summary>
        public string DiagCondition
        {
            get => _diagCondition;
            set
            {
                if (string.Equals(_diagCondition, value, StringComparison.Ordinal)) return;
                _diagCondition = value;
                RaisePropertyChanged(() => DiagCondition);
                RaisePropertyChanged(() => DiagCondition);
            }
        }

        private string _visibility;

        /// <summary>
        /// A string label rather than a bool; the constructor starts it at notApplicable like
        /// DiagCondition.
        /// </summary>
        public string Visibility
        {
            get => _visibility;
            set
            {
                if (string.Equals(_visibility, value, StringComparison.Ordinal)) return;
                _visibility = value;
                RaisePropertyChanged(() => Visibility);
                RaisePropertyChanged(() => Visibility);
            }
        }

        #endregion

        private MvxCommand _selectDiagConditionCommand;

        /// <summary>
        /// Created on first access and cached in the field, so every binding shares one instance.
        /// The title comes from Resources, notApplicable is the cancel button, the destructive
        /// button and cancellation token are null, and the four remaining labels are the choices.
        /// </summary>
        public MvxCommand SelectDiagConditionCommand => _selectDiagConditionCommand
                                                        ?? (_selectDiagConditionCommand = new MvxCommand(async () =>
                                                        {
                                                            var result = await Mvx.Resolve<Acr.UserDialogs.IUserDialogs>()
                                                                .ActionSheetAsync(Resources.ST5XXDiagnosisViewModel_Dialog_SelectConditionText,
                                                                    notApplicable, null, null,
                                                                    diWatoer,
                                                                    ptsastandard100ppb,
                                                                    tagstandard20ppm,
                                                                    coolingWater);
                                                            DiagCondition = result;
                                                        }));

        private MvxCommand _selectVisibilityCommand;

        #region CleanlinessCheck

        private string _diagMessage;

        public string DiagMessage
        {
            get => _diagMessage;
            set
            {
                if (string.Equals(_diagMessage, value, StringComparison.Ordinal)) return;
                _diagMessage = value;
                RaisePropertyChanged(() => DiagMessage);
            }
        }

        private MvxCommand _cleanlinessCheckCommand;

        /// <summary>
        /// Unlike the selection command, this one is assigned in the constructor and has a public
        /// setter that notifies bindings when it is replaced.
        /// </summary>
        public MvxCommand CleanlinessCheckCommand
        {
            get => _cleanlinessCheckCommand;
            set
            {
                if (Equals(_cleanlinessCheckCommand, value)) return;
                _cleanlinessCheckCommand = value;
                RaisePropertyChanged(() => CleanlinessCheckCommand);
            }
        }

        /// <summary>
        /// IsClean, PleaseClean and IsWarning are written together by each verdict branch of the
        /// cleanliness check, so exactly one of them is true after a verdict; StartTab clears
        /// IsClean and PleaseClean.
        /// </summary>
        private bool isClean;

        public bool IsClean
        {
            get => isClean;
            set
            {
                if (isClean == value)
                {
                    return;
                }

                isClean = value;
                RaisePropertyChanged(() => IsClean);
            }
        }

        private bool isWarning;

        public bool IsWarning
        {
            get => isWarning;
            set
            {
                if (isWarning == value)
                {
                    return;
                }

                isWarning = value;
                RaisePropertyChanged(() => IsWarning);
            }
        }

        private bool pleaseClean;

        public bool PleaseClean
        {
            get => pleaseClean;
            set
            {
                if (pleaseClean == value)
                {
                    return;
                }

                pleaseClean = value;
                RaisePropertyChanged(() => PleaseClean);
            }
        }

        /// <summary>
        /// Updated only at the end of a completed verdict, from the length of DiagMessage; the
        /// early return on unparsable text leaves it unchanged.
        /// </summary>
        private bool diagMessageVisible;

        public bool DiagMessageVisible
        {
            get => diagMessageVisible;
            set
            {
                if (diagMessageVisible == value)
                {
                    return;
                }

                diagMessageVisible = value;
                RaisePropertyChanged(() => DiagMessageVisible);
            }
        }
        
        // 清浄度チェックが可能かどうか
        private bool cleanLinessCheckEnable;

        /// <summary>
        /// Set to true only after every read in LoadDiagnosisAsync succeeds and to false when any
        /// of them throws, so it tells whether the values the cleanliness check parses came from a
        /// complete load.
        /// </summary>
        public bool CleanLinessCheckEnable
        {
            get => cleanLinessCheckEnable;
            set
            {
                if (cleanLinessCheckEnable == value)
                {
                    return;
                }

                cleanLinessCheckEnable = value;
                RaisePropertyChanged(() => CleanLinessCheckEnable);
            }
        }
        
        // 清浄度チェックの表示・非表示切り替え
        public bool IsCleanlinessCheckVisible = false;


        #endregion

        #endregion

        /// <summary>
        /// Starts both selection labels at notApplicable, fills the five-entry condition list in
        /// the same order the action sheet uses, clears DiagMessage and wires
        /// CleanlinessCheckCommand to the check method; ble and name pass straight to the base
        /// constructor.
        /// </summary>
        public ST530DiagnosisViewModel(ProbeModbusMaster ble, DevicePageParameter name) : base(ble, name)
        {
            DiagCondition = notApplicable;
            Visibility = notApplicable;
            DiagnosisConditions = new[]
            {
                notApplicable,
                diWatoer,
                ptsastandard100ppb,
                tagstandard20ppm,
                coolingWater
            };
            DiagMessage = string.Empty;
            CleanlinessCheckCommand = new MvxCommand(ProbeCleanlinessCheckAsync);

        }
        /// <summary>
        /// Being async void, it cannot be awaited, so the command returns before the dialog closes.
        /// If the user declines, no state changes; if they confirm, DiagMessage first takes the
        /// default resource text, which stays for an equal pair and is replaced in the other two
        /// branches.
        /// </summary>
        public async void ProbeCleanlinessCheckAsync()
        {
            var result = await Mvx.Resolve<Acr.UserDialogs.IUserDialogs>()
                .ConfirmAsync(Resources.ST500Calibration_Dialog_ZeroConfirmText, Resources.G_CleanlinessCheck,null,null);

            if (result)
            {
                DiagMessage = Resources.ST5XXDiagnosisViewModel_DiagMessage;

                // The verdict compares T365 with T365DI, and both must hold integer text, which
                // only a successful LoadDiagnosisAsync writes; until then the check returns. An
                // equal pair means clean and keeps the default message set just above.
                if (!int.TryParse(T365, out int t365) || !int.TryParse(T365DI, out int t365DI))
                {
                    return;
                }
                // Example: T365 "1000" and T365DI "1000" give a difference of 0, so the probe is
                // marked clean.
                if (t365 - t365DI == 0)
                {
                    PleaseClean = false;
                    IsClean = true;
                    IsWarning = false;
                }
                else if ((double)(t365 - t365DI) / t365 > 0.5)
                {
                    // The ratio divides the difference by T365 in double arithmetic: 1000 and 400
                    // give 600 / 1000 = 0.6, above 0.5, so cleaning is requested. With T365 of 0
                    // and a positive difference the division yields positive infinity instead of
                    // throwing, which also lands here.
                    DiagMessage = cleanMessage;
                    PleaseClean = true;
                    IsClean = false;
                    IsWarning = false;
                }
                else
                {
                    // Differences up to half of T365 land here as a warning, for example 1000 and
                    // 800 give 0.2. A negative difference also ends here, for example 800 and 1000
                    // give -0.25.
                    DiagMessage = warningMessage;
                    PleaseClean = false;
                    IsClean = false;
                    IsWarning = true;
                }
                // Computed after the branch so it reflects whichever message that branch left in
                // place.
                DiagMessageVisible = DiagMessage.Length > 0;
            }
        }
        
        /// <summary>
        /// Narrows the base master with a cast, which throws InvalidCastException if the base holds
        /// another master type; inside LoadDiagnosisAsync that exception is caught and disables the
        /// check.
        /// </summary>
        public ST588ModbusRtuMaster ModbusRtuMaster => (ST588ModbusRtuMaster)base.ModbusRtuMaster;
        
        /// <summary>
        /// Hands the base class the _st588 field as its probe model.
        /// </summary>
        protected override Model.Probe Probe => _st588;


        /// <summary>
        /// Clears the clean and please-clean states and their message from an earlier check before
        /// the base start logic runs.
        /// </summary>
        public override async Task StartTab()
        {
            IsClean = false;
            PleaseClean = false;
            DiagMessage = string.Empty;
            await base.StartTab();
        }
        
        /// <summary>
        /// Pauses the regular device reading and waits 500 ms before the first diagnosis read;
        /// reading is switched back on after the try block, so it resumes whether the reads succeed
        /// or throw.
        /// </summary>
        public override async Task LoadDiagnosisAsync()
        {
            ToggleDeviceValueReading(false);
            await Task.Delay(500);

            try
            {
                {
                    // Reads two floats starting at address 46000; each is shown with two decimals,
                    // so 3.14159 becomes "3.14". A further 500 ms wait separates this read from
                    // the register read.
                    var modelData = await ModbusRtuMaster.ReadMultipleFloats(46000, 2);
                    await Task.Delay(500);
                    
                    NaNO2 = modelData[0].ToString("F2");
                    NaNO2_mA = modelData[1].ToString("F2");
                    
                    // Reads 30 registers starting at 48017 into data[0] to data[29]; if indexes
                    // follow the start address, data[12] is register 48029 and data[18] is 48035,
                    // the sources of T365DI and T365. Each value is turned into text with its own
                    // default ToString.
                    var data = await ModbusRtuMaster.ReadMultipleRegisters(48017, 30);
                    
                    CT365 = data[0].ToString();
                    CT460 = data[2].ToString();
                    CS365 = data[4].ToString();
                    CS460 = data[5].ToString();
                    T365DI = data[12].ToString();
                    T460DI = data[14].ToString();
                    S365DI = data[16].ToString();
                    S460DI = data[17].ToString();
                    T365 = data[18].ToString();
                    T460 = data[20].ToString();
                    S365 = data[22].ToString();
                    S460 = data[23].ToString();
                    T365Dark = data[24].ToString();
                    T460Dark = data[26].ToString();
                    S365Dark = data[28].ToString();
                    S460Dark = data[29].ToString();
                    // Reached only after all sixteen assignments above complete; if a read throws
                    // part way, properties assigned before the failure keep their new text while
                    // later ones keep their old text.
                    CleanLinessCheckEnable = true;
                }
            }
            catch (Exception)
            {
                // Any exception from either read, or from the cast in ModbusRtuMaster, ends here
                // and only turns the check off; no message is shown to the user.
                CleanLinessCheckEnable = false;
            }

            ToggleDeviceValueReading(true);
        }
    }
}
