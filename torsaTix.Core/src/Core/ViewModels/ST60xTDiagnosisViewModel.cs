/*
 * Drives a probe diagnosis screen. LoadDiagnosisAsync reads five floats and five registers over
 * Modbus and publishes them as formatted strings, and the cleanliness check then judges the T365
 * string that the load left behind. Every bindable property raises a change notification only when
 * its value really changes. StartTab clears the previous cleanliness result before the base tab
 * logic runs, so the check must follow a load for T365 to hold a number. The diagnosis-condition
 * picker offers the not-applicable and DI-water texts from resources and writes the chosen one
 * into DiagCondition.
 */
using System;
using System.Threading.Tasks;
using torsaTix.Modbus;
using torsaTix.Model;
using MvvmCross.Commands;
using Acr.UserDialogs;
using MvvmCross.ViewModels;
using torsaTix.Core.Resources;
using System.Reactive.Linq;

namespace torsaTix.Core.ViewModels
{
    [MvvmCross.PreserveAttribute(AllMembers = true)]
    public class ST60xTDiagnosisViewModel : ProbeDiagnosisViewModel
    {
        string mainReading;
        public string MainReading
        {
            get { return mainReading; }
            set
            {
                // Ordinal comparison means a reload that formats to the same text raises no
                // notification; each string property below uses the same guard.
                if (string.Equals(mainReading, value, StringComparison.Ordinal)) return;
                mainReading = value;
                RaisePropertyChanged(() => MainReading);

            }
        }

        string mainReading4_20mA;
        public string MainReading4_20mA
        {
            get { return mainReading4_20mA; }
            set
            {
                if (string.Equals(mainReading4_20mA, value, StringComparison.Ordinal)) return;
                mainReading4_20mA = value;
                RaisePropertyChanged(() => MainReading4_20mA);
            }
        }

        string temp;
        public string Temp
        {
            get { return temp; }
            set
            {
                if (string.Equals(temp, value, StringComparison.Ordinal)) return;
                temp = value;
                RaisePropertyChanged(() => Temp);
            }
        }

        string temp4_20mA;
        public string Temp4_20mA
        {
            get { return temp4_20mA; }
            set
            {
                if (string.Equals(temp4_20mA, value, StringComparison.Ordinal)) return;
                temp4_20mA = value;
                RaisePropertyChanged(() => Temp4_20mA);
            }
        }

        string cT365;
        public string CT365
        {
            get { return cT365; }
            set
            {
                if (string.Equals(cT365, value, StringComparison.Ordinal)) return;
                cT365 = value;
                RaisePropertyChanged(() => CT365);
            }
        }

        string t365;
        public string T365
        {
            get { return t365; }
            set
            {
                if (string.Equals(t365, value, StringComparison.Ordinal)) return;
                t365 = value;
                RaisePropertyChanged(() => T365);
            }
        }

        string s365;
        public string S365
        {
            get { return s365; }
            set
            {
                if (string.Equals(s365, value, StringComparison.Ordinal)) return;
                s365 = value;
                RaisePropertyChanged(() => S365);
            }
        }

        string t365DI;
        public string T365DI
        {
            get { return t365DI; }
            set
            {
                if (string.Equals(t365DI, value, StringComparison.Ordinal)) return;
                t365DI = value;
                RaisePropertyChanged(() => T365DI);
            }
        }

        string s365DI;
        public string S365DI
        {
            get { return s365DI; }
            set
            {
                if (string.Equals(s365DI, value, StringComparison.Ordinal)) return;
                s365DI = value;
                RaisePropertyChanged(() => S365DI);
            }
        }

        string[] diagnosisConditions;
        public string[] DiagnosisConditions
        {
            get { return diagnosisConditions; }
            protected set
            {
                // Equals on arrays compares references, so assigning a new array with the same
                // items still raises a notification.
                if (Equals(DiagnosisConditions, value)) return;
                diagnosisConditions = value;
                RaisePropertyChanged(() => DiagnosisConditions);
            }
        }

        string diagCondition;
        public string DiagCondition
        {
            get { return diagCondition; }
            set
            {
                if (string.Equals(diagCondition, value, StringComparison.Ordinal)) return;
                diagCondition = value;
                RaisePropertyChanged(() => DiagCondition);
                RaisePropertyChanged(() => DiagCondition);
            }
        }

        string _visibility;
        public string Visibility
        {
            get { return _visibility; }
            set
            {
                if (string.Equals(_visibility, value, StringComparison.Ordinal)) return;
                _visibility = value;
                RaisePropertyChanged(() => Visibility);
                RaisePropertyChanged(() => Visibility);
            }
        }

        string diagMessage;
        public string DiagMessage
        {
            get { return diagMessage; }
            set
            {
                if (string.Equals(diagMessage, value, StringComparison.Ordinal)) return;
                diagMessage = value;
                RaisePropertyChanged(() => DiagMessage);
            }
        }

        MvxCommand cleanlinessCheckCommand;
        public MvxCommand CleanlinessCheckCommand
        {
            get { return cleanlinessCheckCommand; }
            set
            {
                if (Equals(cleanlinessCheckCommand, value)) return;
                cleanlinessCheckCommand = value;
                RaisePropertyChanged(() => CleanlinessCheckCommand);
            }
        }

        bool isClean;
        public bool IsClean
        {
            get { return isClean; }
            set
            {
                if (isClean != value)
                {
                    isClean = value;
                    RaisePropertyChanged(() => IsClean);
                }

            }
        }

        bool isWarning;
        public bool IsWarning
        {
            get { return isWarning; }
            set
            {
                if (isWarning != value)
                {
                    isWarning = value;
                    RaisePropertyChanged(() => IsWarning);
                }

            }
        }

        bool pleaseClean;
        public bool PleaseClean
        {
            get { return pleaseClean; }
            set
            {
                if (pleaseClean != value)
                {
                    pleaseClean = value;
                    RaisePropertyChanged(() => PleaseClean);
                }

            }
        }

        bool diagMessageVisible;
        public bool DiagMessageVisible
        {
            get { return diagMessageVisible; }
            set
            {
                if (diagMessageVisible != value)
                {
                    diagMessageVisible = value;
                    RaisePropertyChanged(() => DiagMessageVisible);
                }

            }
        }

        /// <summary>
        /// Field initializers run before the base constructor, so these texts are ready when the
        /// constructor body uses them.
        /// </summary>
        readonly string NOT_APPLICABLE = Resources.Resources.ST5XXDiagnosisViewModel_NotApplicable;
        readonly string DiWater = Resources.Resources.ST5XXDiagnosisViewModel_diWaoer;
        readonly string CleanMessage = Resources.Resources.ST5XXDiagnosisViewModel_CleanMessage;
  
        /// <summary>
        /// These are plain public fields, not properties, so changing them raises no notification
        /// to a bound view.
        /// </summary>
        public bool IsDiagnosisConditionVisible = true;
        public bool IsCleanlinessCheckVisible = true;

        public ST60xTDiagnosisViewModel(ProbeModbusMaster ble, DevicePageParameter name)
            : base(ble, name)
        {
            // Both the selected condition and Visibility start as the not-applicable text, and the
            // picker list holds exactly that text and the DI-water text.
            DiagCondition = NOT_APPLICABLE;
            Visibility = NOT_APPLICABLE;
            DiagnosisConditions = new[] { NOT_APPLICABLE, DiWater };
            DiagMessage = string.Empty;
            // The command calls the check directly and has no parameter and no can-execute rule.
            CleanlinessCheckCommand = new MvxCommand(ProbeCleanlinessCheckAsync);

        }

        /// <summary>
        /// The body contains no await, so despite being async it runs to completion synchronously
        /// on the calling thread.
        /// </summary>
        public async void ProbeCleanlinessCheckAsync()
        {
            // The generic diagnosis message is set first and remains the result when T365 does not
            // parse or when the probe is judged clean.
            DiagMessage = Resources.Resources.ST5XXDiagnosisViewModel_DiagMessage;
            // T365 may be null or not an integer, for example before
            // LoadDiagnosisAsync has filled it; the check is skipped then.
            if (!int.TryParse(T365, out int t365Value)) return;
            // Example: T365 "850" gives 850 < 1000, so the clean message appears and PleaseClean
            // is set, while "1200" sets IsClean and keeps the generic message. IsWarning is
            // cleared in both branches.
            if (t365Value < 1000)
            {
                DiagMessage = CleanMessage;
                PleaseClean = true;
                IsClean = false;
                IsWarning = false;
            }
            else
            {
                PleaseClean = false;
                IsClean = true;
                IsWarning = false;
            }
            // The message is shown only for product ids where IsST500 returns true and some text
            // is present. A failed parse returns before this line and leaves the previous
            // visibility as it was.
            DiagMessageVisible = ProductId.IsST500() == true && DiagMessage.Length > 0;
        }

        /// <summary>
        /// The base master is cast to the ST60xT type, and the reads in LoadDiagnosisAsync go
        /// through this property.
        /// </summary>
        public ST60xTModbusRtuMaster ModbusRtuMaster => (ST60xTModbusRtuMaster)base.ModbusRtuMaster;

        protected override Model.Probe Probe => _st60xT;

        public override async Task StartTab()
        {
            // Only the flags and text that the cleanliness check sets are cleared here, so a
            // result from an earlier visit is not shown. IsWarning and DiagMessageVisible keep
            // their values.
            IsClean = false;
            PleaseClean = false;
            DiagMessage = string.Empty;

            await base.StartTab();
        }

        public override async Task LoadDiagnosisAsync()
        {
            // Reads five floats starting at address 46000. Index 0 is shown with two decimals and
            // indices 1, 2 and 4 with one; for example, 7.456 becomes "7.46" and 12.34 becomes
            // "12.3". Index 3 is read but not displayed, and the decimal separator follows the
            // current culture.
            var buf = await ModbusRtuMaster.ReadMultipleFloats(46000, 5);
            MainReading = buf[0].ToString("F2");
            MainReading4_20mA = buf[1].ToString("F1");
            Temp = buf[2].ToString("F1");
            Temp4_20mA = buf[4].ToString("F1");

            // Five registers from 48008 map in order to CT365, T365, S365, T365DI and S365DI as
            // plain numbers. T365 is the value the cleanliness check later parses.
            var buf08 = await ModbusRtuMaster.ReadMultipleRegisters(48008, 5);

            CT365 = buf08[0].ToString();
            T365 = buf08[1].ToString();
            S365 = buf08[2].ToString();
            T365DI = buf08[3].ToString();
            S365DI = buf08[4].ToString();

        }

        ST500 _st60xT;

        MvxCommand _selectDiagConditionCommand;
        public MvxCommand SelectDiagConditionCommand
        {
            get
            {
                // The command is created on first access and cached, so every binding gets the
                // same instance.
                return _selectDiagConditionCommand ?? (_selectDiagConditionCommand = new MvxCommand(async () =>
                {
                    var dialogs = MvvmCross.Mvx.Resolve<IUserDialogs>();
                    // The not-applicable text is passed as the cancel button and DI water as the
                    // only other option. The returned button text becomes DiagCondition.
                    var result = await dialogs.ActionSheetAsync(Resources.Resources.ST5XXDiagnosisViewModel_Dialog_SelectConditionText, NOT_APPLICABLE, null, null, DiWater);
                    DiagCondition = result;
                }));
            }
        }
    }
}
