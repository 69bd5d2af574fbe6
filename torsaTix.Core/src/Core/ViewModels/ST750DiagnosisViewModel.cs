namespace torsaTix.Core.ViewModels
{
    using System.Threading.Tasks;
    using Acr.UserDialogs;
    using torsaTix.Core;
    using MvvmCross;
    using MvvmCross.Commands;
    using MvvmCross.ViewModels;
    using torsaTix.Model;
    using torsaTix.Modbus;
    using MvvmCross.Plugin.File;
    using System;
    using torsaTix.Cloud;
    using torsaTix.Sqlite;
    using MvvmCross.Plugin.Messenger;
    /// <summary>
    /// for ST750
    /// </summary>
    [MvvmCross.PreserveAttribute(AllMembers = true)]
    public class ST750DiagnosisViewModel : ProbeDiagnosisViewModel
    {
        private string mainReading;
        private string mainReading4_20mA;
        private string ct365;
        private string cs365;
        private string cs590;
        private string t365;
        private string s365;
        private string s590;
        private string t365DI;
        private string s365DI;
        private string s590DI;
        private string t365Gain;
        private string s365Gain;
        private string s590Gain;
        private string t365Dark;
        private string s365Dark;
        private string s590Dark;
        private ST500 _st750;
        private string[] diagnosisConditions;
        private string diagMessage;
        private MvxCommand cleanlinessCheckCommand;
        private bool isClean;
        private bool isWarning;
        private bool pleaseClean;
        private bool diagMessageVisible;
        private bool isCleanlinessCheckVisible;

        /// <summary>
        /// Gets or sets the main reading.
        /// </summary>
        /// <value>
        /// The main reading.
        /// </value>
        public string MainReading {
            get { return this.mainReading; }
            set
            {
                // Like every text setter here, this compares ordinally and raises the change
                // notice only when the text actually differs, so reloading identical register
                // values does not redraw the view.
                if (string.Equals(this.mainReading, value, StringComparison.Ordinal))
                    return;
                this.mainReading = value;
                this.RaisePropertyChanged(() => this.MainReading);
            }
        }

        /// <summary>
        /// Gets or sets the main reading4 20m a.
        /// </summary>
        /// <value>
        /// The main reading4 20m a.
        /// </value>
        public string MainReading4_20mA {
            get { return this.mainReading4_20mA; }
            set
            {
                if (string.Equals(this.mainReading4_20mA, value, StringComparison.Ordinal))
                    return;
                this.mainReading4_20mA = value;
                this.RaisePropertyChanged(() => this.MainReading4_20mA);
            }
        }

        /// <summary>
        /// Gets or sets the c t365.
        /// </summary>
        /// <value>
        /// The c t365.
        /// </value>
        public string CT365 {
            get { return this.ct365; }
            set
            {
                if (string.Equals(this.ct365, value, StringComparison.Ordinal))
                    return;
                this.ct365 = value;
                this.RaisePropertyChanged(() => this.CT365);
            }
        }

        /// <summary>
        /// Gets or sets the c s365.
        /// </summary>
        /// <value>
        /// The c s365.
        /// </value>
        public string CS365 {
            get { return this.cs365; }
            set
            {
                if (string.Equals(this.cs365, value, StringComparison.Ordinal))
                    return;
                this.cs365 = value;
                this.RaisePropertyChanged(() => this.CS365);
            }
        }

        /// <summary>
        /// Gets or sets the c s590.
        /// </summary>
        /// <value>
        /// The c s590.
        /// </value>
        public string CS590 {
            get { return this.cs590; }
            set
            {
                if (string.Equals(this.cs590, value, StringComparison.Ordinal))
                    return;
                this.cs590 = value;
                this.RaisePropertyChanged(() => this.CS590);
            }
        }

        /// <summary>
        /// Gets or sets the t365.
        /// </summary>
        /// <value>
        /// The t365.
        /// </value>
        public string T365 {
            get { return this.t365; }
            set
            {
                if (string.Equals(this.t365, value, StringComparison.Ordinal))
                    return;
                this.t365 = value;
                this.RaisePropertyChanged(() => this.T365);
            }
        }

        /// <summary>
        /// Gets or sets the s365.
        /// </summary>
        /// <value>
        /// The s365.
        /// </value>
        public string S365 {
            get { return this.s365; }
            set
            {
                if (string.Equals(this.s365, value, StringComparison.Ordinal))
                    return;
                this.s365 = value;
                this.RaisePropertyChanged(() => this.S365);
            }
        }

        /// <summary>
        /// Gets or sets the s590.
        /// </summary>
        /// <value>
        /// The s590.
        /// </value>
        public string S590 {
            get { return this.s590; }
            set
            {
                if (string.Equals(this.s590, value, StringComparison.Ordinal))
                    return;
                this.s590 = value;
                this.RaisePropertyChanged(() => this.S590);
            }
        }

        /// <summary>
        /// Gets or sets the t365 di.
        /// </summary>
        /// <value>
        /// The t365 di.
        /// </value>
        public string T365DI {
            get { return this.t365DI; }
            set
            {
                if (string.Equals(this.t365DI, value, StringComparison.Ordinal))
                    return;
                this.t365DI = value;
                this.RaisePropertyChanged(() => this.T365DI);
            }
        }

        /// <summary>
        /// Gets or sets the s365 di.
        /// </summary>
        /// <value>
        /// The s365 di.
        /// </value>
        public string S365DI {
            get { return this.s365DI; }
            set
            {
                if (string.Equals(this.s365DI, value, StringComparison.Ordinal))
                    return;
                this.s365DI = value;
                this.RaisePropertyChanged(() => this.S365DI);
            }
        }

        /// <summary>
        /// Gets or sets the s590 di.
        /// </summary>
        /// <value>
        /// The s590 di.
        /// </value>
        public string S590DI {
            get { return this.s590DI; }
            set
            {
                if (string.Equals(this.s590DI, value, StringComparison.Ordinal))
                    return;
                this.s590DI = value;
                this.RaisePropertyChanged(() => this.S590DI);
            }
        }

        /// <summary>
        /// Gets or sets the t365 gain.
        /// </summary>
        /// <value>
        /// The t365 gain.
        /// </value>
        public string T365Gain {
            get { return this.t365Gain; }
            set
            {
                if (string.Equals(this.t365Gain, value, StringComparison.Ordinal))
                    return;
                this.t365Gain = value;
                this.RaisePropertyChanged(() => this.T365Gain);
            }
        }

        /// <summary>
        /// Gets or sets the s365 gain.
        /// </summary>
        /// <value>
        /// The s365 gain.
        /// </value>
        public string S365Gain {
            get { return this.s365Gain; }
            set
            {
                if (string.Equals(this.s365Gain, value, StringComparison.Ordinal))
                    return;
                this.s365Gain = value;
                this.RaisePropertyChanged(() => this.S365Gain);
            }
        }

        /// <summary>
        /// Gets or sets the s590 gain.
        /// </summary>
        /// <value>
        /// The s590 gain.
        /// </value>
        public string S590Gain {
            get { return this.s590Gain; }
            set
            {
                if (string.Equals(this.s590Gain, value, StringComparison.Ordinal))
                    return;
                this.s590Gain = value;
                this.RaisePropertyChanged(() => this.S590Gain);
            }
        }

        /// <summary>
        /// Gets or sets the t365 dark.
        /// </summary>
        /// <value>
        /// The t365 dark.
        /// </value>
        public string T365Dark {
            get { return this.t365Dark; }
            set
            {
                if (string.Equals(this.t365Dark, value, StringComparison.Ordinal))
                    return;
                this.t365Dark = value;
                this.RaisePropertyChanged(() => this.T365Dark);
            }
        }

        /// <summary>
        /// Gets or sets the s365 dark.
        /// </summary>
        /// <value>
        /// The s365 dark.
        /// </value>
        public string S365Dark {
            get { return this.s365Dark; }
            set
            {
                if (string.Equals(this.s365Dark, value, StringComparison.Ordinal))
                    return;
                this.s365Dark = value;
                this.RaisePropertyChanged(() => this.S365Dark);
            }
        }

        /// <summary>
        /// Gets or sets the s590 dark.
        /// </summary>
        /// <value>
        /// The s590 dark.
        /// </value>
        public string S590Dark {
            get { return this.s590Dark; }
            set
            {
                if (string.Equals(this.s590Dark, value, StringComparison.Ordinal))
                    return;
                this.s590Dark = value;
                this.RaisePropertyChanged(() => this.S590Dark);
            }
        }

        /// <summary>
        /// Defines condition for diagnosis.
        /// </summary>
        /// <value>
        /// The diagnosis conditions.
        /// </value>
        public string[] DiagnosisConditions
        {
            get { return this.diagnosisConditions; }
            protected set
            {
                // The array is compared by reference, so assigning a new array with the same items
                // still raises a change notice.
                if (object.Equals(this.DiagnosisConditions, value))
                    return;
                this.diagnosisConditions = value;
                this.RaisePropertyChanged(() => this.DiagnosisConditions);
            }
        }

        /// <summary>
        /// The diag condition
        /// </summary>
        private string _diagCondition;

        /// <summary>
        /// Gets or sets the diag condition.
        /// </summary>
        /// <value>
        /// The diag condition.
        /// </value>
        public string DiagCondition {
            get { return this._diagCondition; }
            set
            {
                if (string.Equals(this._diagCondition, value, StringComparison.Ordinal))
                    return;
                this._diagCondition = value;
                this.RaisePropertyChanged(() => this.DiagCondition);
                // The notice for DiagCondition is raised twice, so listeners run twice for each
                // real change.
                this.RaisePropertyChanged(() => this.DiagCondition);
            }
        }

        /// <summary>
        /// The visibility
        /// </summary>
        private string _visibility;

        /// <summary>
        /// Gets or sets the visibility.
        /// </summary>
        /// <value>
        /// The visibility.
        /// </value>
        public string Visibility {
            get { return this._visibility; }
            set
            {
                if (string.Equals(this._visibility, value, StringComparison.Ordinal))
                    return;
                this._visibility = value;
                this.RaisePropertyChanged(() => this.Visibility);
                // Visibility also raises its notice twice. It is a string set to the
                // not-applicable text, not a boolean.
                this.RaisePropertyChanged(() => this.Visibility);
            }
        }

        public string DiagMessage
        {
            get { return this.diagMessage; }
            set
            {
                if (string.Equals(this.diagMessage, value, StringComparison.Ordinal))
                    return;
                this.diagMessage = value;
                this.RaisePropertyChanged(() => this.DiagMessage);
            }
        }

        public MvxCommand CleanlinessCheckCommand
        {
            get { return this.cleanlinessCheckCommand; }
            set
            {
                if (object.Equals(this.cleanlinessCheckCommand, value))
                    return;
                this.cleanlinessCheckCommand = value; 
                this.RaisePropertyChanged(() => this.CleanlinessCheckCommand);
            }
        }

        public bool IsClean
        {
            get { return this.isClean; }
            set
            {
                // The boolean setters likewise notify only on a real change, so setting the same
                // flag repeatedly from the check raises no extra notices.
                if (this.isClean == value)
                    return;
                this.isClean = value;
                this.RaisePropertyChanged(() => this.IsClean);
            }
        }

        public bool IsWarning
        {
            get { return this.isWarning; }
            set
            {
                if (this.isWarning == value)
                    return;
                this.isWarning = value;
                this.RaisePropertyChanged(() => this.IsWarning);
            }
        }

        public bool PleaseClean
        {
            get { return this.pleaseClean; }
            set
            {
                if (this.pleaseClean == value)
                    return;
                this.pleaseClean = value;
                this.RaisePropertyChanged(() => this.PleaseClean);
            }
        }

        public bool DiagMessageVisible
        {
            get { return this.diagMessageVisible; }
            set
            {
                if (this.diagMessageVisible == value)
                    return;
                this.diagMessageVisible = value;
                this.RaisePropertyChanged(() => this.DiagMessageVisible);
            }
        }

        public bool IsDiagnosisConditionVisible
        {
            get { return this.isDiagnosisConditionVisible; }
            set
            {
                if (this.isDiagnosisConditionVisible == value)
                    return;
                this.isDiagnosisConditionVisible = value;
                this.RaisePropertyChanged(() => this.IsDiagnosisConditionVisible);
            }
        }

        public bool IsCleanlinessCheckVisible
        {
            get { return this.isCleanlinessCheckVisible; }
            set
            {
                if (this.isCleanlinessCheckVisible == value)
                    return;
                this.isCleanlinessCheckVisible = value;
                this.RaisePropertyChanged(() => this.IsCleanlinessCheckVisible);
            }
        }

        private readonly string notApplicable = torsaTix.Core.Resources.Resources.ST5XXDiagnosisViewModel_NotApplicable;
        private readonly string diWatoer = torsaTix.Core.Resources.Resources.ST5XXDiagnosisViewModel_diWaoer;
        private readonly string cleanMessage = torsaTix.Core.Resources.Resources.ST5XXDiagnosisViewModel_CleanMessage;
        /// <summary>
        /// This field starts true, so the condition picker is visible unless something clears it.
        /// The other visibility flags start false.
        /// </summary>
        private bool isDiagnosisConditionVisible = true;

        /// <summary>
        /// DiagCondition starts on the not-applicable entry, which is also the first option in
        /// DiagnosisConditions, so the picker opens on a value it contains.
        /// </summary>
        public ST750DiagnosisViewModel(ProbeModbusMaster ble, DevicePageParameter name) : base(ble, name)
        {
            DiagCondition = notApplicable;
            Visibility = notApplicable;
            // The list order here matches the option order in the action sheet built by
            // SelectDiagConditionCommand.
            DiagnosisConditions = new string[] { notApplicable, diWatoer };
            DiagMessage = string.Empty;
            // The command calls an async void method, so the command completes before the check
            // finishes. Any exception from the check is raised on the synchronization context
            // rather than returned to the caller.
            CleanlinessCheckCommand = new MvxCommand(ProbeCleanlinessCheckAsync);
        }

        public async void ProbeCleanlinessCheckAsync()
        {
            // This message is set first so that DiagMessage is never empty on the clean path; the
            // low-signal branch then replaces it with the cleaning message.
            DiagMessage = torsaTix.Core.Resources.Resources.ST5XXDiagnosisViewModel_DiagMessage;

            // The check uses only T365; a value under 1000 asks for cleaning and 1000 or more
            // counts as clean, so 999 gives the clean message and 1000 does not. T365 should already
            // hold digits from LoadDiagnosisAsync; until it does, the check returns without
            // changing the state flags.
            int t365Value;
            if (!int.TryParse(T365, out t365Value))
            {
                return;
            }

            if (t365Value < 1000)
            {
                DiagMessage = cleanMessage;
                PleaseClean = true;
                IsClean = false;
                // Neither branch ever sets IsWarning to true; both clear it so that the three
                // state flags stay mutually exclusive after each check.
                IsWarning = false;
            }
            else
            {
                PleaseClean = false;
                IsClean = true;
                IsWarning = false;
            }

            // The message is shown only when the product id reports an ST500 family probe and some
            // text is present. Both branches leave text, so the product id decides it.
            DiagMessageVisible = ProductId.IsST500() && DiagMessage.Length > 0;
        }

        /// <summary>
        /// Gets the modbus RTU master.
        /// </summary>
        /// <value>
        /// The modbus RTU master.
        /// </value>
        public new ST750ModbusRtuMaster ModbusRtuMaster => (ST750ModbusRtuMaster)base.ModbusRtuMaster;

        /// <summary>
        /// Gets the probe.
        /// </summary>
        /// <value>
        /// The probe.
        /// </value>
        protected override Model.Probe Probe => this._st750;

        /// <summary>
        /// The result flags and the message are cleared before the base tab start runs, so a result
        /// from an earlier visit is not shown against newly loaded data.
        /// </summary>
        public override async Task StartTab()
        {
            this.IsClean = false;
            this.PleaseClean = false;
            this.DiagMessage = string.Empty;
            await base.StartTab();
        }

        /// <inheritDoc />
        public override async Task LoadDiagnosisAsync()
        {
            // Two floats are read starting at this address. Index 0 is the main reading and index
            // 1 is the 4-20 mA output, so the order of this read fixes which value lands in which
            // property.
            var reading = await this.ModbusRtuMaster.ReadMultipleFloats(0xB3B0, 2);
            // F2 shows two decimals, so 12.345 becomes "12.35"; the current uses F1, so 4.06
            // becomes "4.1".
            this.MainReading = reading[0].ToString("F2");
            this.MainReading4_20mA = reading[1].ToString("F1"); // 4-20 mA output

            // Fifteen consecutive registers arrive in a fixed order. The first three are the C
            // values, then three gain, three DI, three dark and three raw T/S values, each group
            // ordered T365, S365, S590. Changing the count or any index shifts every field after
            // it.
            var diagData = await this.ModbusRtuMaster.ReadMultipleRegisters(0xBB84, 15);
            this.CT365 = diagData[0].ToString();
            this.CS365 = diagData[1].ToString();
            this.CS590 = diagData[2].ToString();
            this.T365Gain = diagData[3].ToString();
            this.S365Gain = diagData[4].ToString();
            this.S590Gain = diagData[5].ToString();
            this.T365DI = diagData[6].ToString();
            this.S365DI = diagData[7].ToString();
            this.S590DI = diagData[8].ToString();
            this.T365Dark = diagData[9].ToString();
            this.S365Dark = diagData[10].ToString();
            this.S590Dark = diagData[11].ToString();
            // T365 is the value that ProbeCleanlinessCheckAsync parses, so the cleanliness check
            // depends on this load having run first.
            this.T365 = diagData[12].ToString();
            this.S365 = diagData[13].ToString();
            this.S590 = diagData[14].ToString();
        }

        /// <summary>
        /// The select diag condition command
        /// </summary>
        private MvxCommand _selectDiagConditionCommand;

        /// <summary>
        /// diag condition selection command
        /// </summary>
        /// <value>
        /// The select diag condition command.
        /// </value>
        public MvxCommand SelectDiagConditionCommand
        {
            get {
                // The command is created on first access and then reused, so every binding shares
                // one instance.
                return this._selectDiagConditionCommand ?? (this._selectDiagConditionCommand = new MvxCommand(async () =>
                {
                    // The first resource string is the sheet's title, and the second is passed as
                    // the cancel button. Choosing cancel therefore returns the not-applicable
                    // text, and only diWatoer appears as a regular option.
                    var selected = await Mvx.Resolve<IUserDialogs>().ActionSheetAsync(
                            torsaTix.Core.Resources.Resources.ST5XXDiagnosisViewModel_Dialog_SelectConditionText,
                            this.notApplicable, null, null, this.diWatoer);
                    // The returned text is stored as it stands. DiagCondition skips the change
                    // notice when the selection equals the current value.
                    this.DiagCondition = selected;
                }));
            }
        }
    }
}
