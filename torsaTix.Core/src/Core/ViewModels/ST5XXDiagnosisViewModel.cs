/*
 * Runs the diagnosis tab for ST500-family, HM5xx, Nuion and related probes over a Modbus link, and
 * exposes raw counts, calibration figures and a cleanliness verdict as bindable properties. The
 * constructor picks the estimate labels and the list of test conditions by product id. StartTab
 * clears the last verdict. LoadDiagnosisAsync pauses live reading and pulls the system and
 * parameter blocks, plus a long run of extra registers on Laster firmware, into both the
 * properties and the shared _st500 record, then resumes reading. ProbeCleanlinessCheckAsync turns
 * those cached counts, or a fresh read, into one of IsClean, IsWarning or PleaseClean. PrepareJson
 * copies the user's choices into _st500, and the force-output methods, whose enabling flag is set
 * only for J2 units, write fixed values to the device.
 */
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.ViewModels;
using Acr.UserDialogs;
using torsaTix.Core.Resources;
using torsaTix.Model;
using torsaTix.Modbus;
using MvvmCross.Commands;
using System;
using Modbus.Utility;

namespace torsaTix.Core.ViewModels
{

    /// <summary>
    /// Preserve with AllMembers keeps every member through linking, since views reach these
    /// properties only by name through data binding.
    /// </summary>
    [MvvmCross.Preserve(AllMembers = true)]
    public class ST5xxDiagnosisViewModel : ProbeDiagnosisViewModel
    {
        /// <summary>
        /// Probe record handed to the base class through the Probe override; LoadDiagnosisAsync
        /// stores the system and parameter blocks on it and PrepareJson stores the user's
        /// selections.
        /// </summary>
        ST500 _st500;

        string[] diagnosisConditions;
        /// <summary>
        /// Option labels for the condition picker, chosen once in the constructor by product.
        /// Arrays compare by reference here, so assigning a new array with the same labels still
        /// raises a change. Every setter in this class uses the same guard: an equal value returns
        /// early, so bindings get no redundant notification.
        /// </summary>
        public string[] DiagnosisConditions
        {
            get => diagnosisConditions;
            protected set
            {
                if (Equals(DiagnosisConditions, value))
                {
                    return;
                }
                diagnosisConditions = value;
                RaisePropertyChanged(() => DiagnosisConditions);
            }
        }

        string estimatedTypeStr;
        /// <summary>
        /// Caption for the estimated reading; it and EstimatedUnitStr are set by product in the
        /// constructor.
        /// </summary>
        public string EstimatedTypeStr
        {
            get => estimatedTypeStr;
            set
            {
                if (string.Equals(estimatedTypeStr, value, StringComparison.Ordinal))
                {
                    return;
                }

                estimatedTypeStr = value;
                RaisePropertyChanged(() => EstimatedTypeStr);
            }
        }

        string estimatedUnitStr;
        public string EstimatedUnitStr
        {
            get => estimatedUnitStr;
            set
            {
                if (string.Equals(estimatedUnitStr, value, StringComparison.Ordinal))
                {
                    return;
                }

                estimatedUnitStr = value;
                RaisePropertyChanged(() => EstimatedUnitStr);
            }
        }

        /// <summary>
        /// Localized labels read once per instance. DiagCondition and Visibility hold one of these
        /// strings, and IsEstimatedPpbVisible and IsVisibilityVisible compare against these same
        /// fields by value, so a picker option must come from these fields for those checks to
        /// match.
        /// </summary>
        readonly string notApplicable = Resources.Resources.ST5XXDiagnosisViewModel_NotApplicable;
        readonly string air = Resources.Resources.ST5XXDiagnosisViewModel_Air;
        readonly string diWatoer = Resources.Resources.ST5XXDiagnosisViewModel_diWaoer;
        readonly string standard100ppb = Resources.Resources.ST5XXDiagnosisViewModel_Standard100ppb;
        readonly string coolingWater = Resources.Resources.ST5XXDiagnosisViewModel_CoolingWater;
        readonly string standard10ppm = Resources.Resources.ST5XXDiagnosisViewModel_Standard10ppm;
        readonly string sampleWater = Resources.Resources.ST5XXDiagnosisViewModel_SampleWater;
        readonly string standard2NTU = Resources.Resources.ST5XXDiagnosisViewModel_Standard2NTU;
        readonly string standard5NTU = Resources.Resources.ST5XXDiagnosisViewModel_Standard5NTU;
        readonly string standard10NTU = Resources.Resources.ST5XXDiagnosisViewModel_Standard10NTU;
        readonly string standard40NTU = Resources.Resources.ST5XXDiagnosisViewModel_Standard40NTU;
        readonly string standard1000NTU = Resources.Resources.ST5XXDiagnosisViewModel_Standard1000NTU;
        readonly string tagstandard20ppm = Resources.Resources.ST5XXDiagnosisViewModel_Standard20Ploymerppm;

        /// <summary>
        /// The two answers offered by SelectVisibilityCommand; the choice lands in Visibility and
        /// PrepareJson copies it to _st500.ColorOrTurbidity.
        /// </summary>
        readonly string visible = Resources.Resources.ST5XXDiagnosisViewModel_Visible;
        readonly string invisible = Resources.Resources.ST5XXDiagnosisViewModel_Invisible;

        /// <summary>
        /// Messages placed in DiagMessage by the ratio branch of the cleanliness check: the first
        /// when Dark exceeds 1000, the second whenever the verdict is PleaseClean, which replaces
        /// the first.
        /// </summary>
        readonly string s365DarkMessage = Resources.Resources.ST5XXDiagnosisViewModel_S3365DarkMessage;
        readonly string cleanMessage = Resources.Resources.ST5XXDiagnosisViewModel_CleanMessage;

        /// <summary>
        /// Builds the ST500 record from the page's product name and the ProductId the base
        /// constructor has already set, then presets the pickers, estimate labels and commands.
        /// </summary>
        public ST5xxDiagnosisViewModel(ProbeModbusMaster ble, DevicePageParameter name) : base(ble, name)
        {
            _st500 = new ST500(name.ProductName, ProductId);
            // Laster mode needs a Laster or MCERLaster product and firmware version 60 or higher:
            // FwVersion "60" gives true and "59" gives false. int.Parse throws FormatException on
            // a value that is not a whole number, such as "6.0", which makes construction throw.
            IsLaster = (ProductId == (ProductId)ProductIdValue.MCERLaster || ProductId == (ProductId)ProductIdValue.Laster) && (int.Parse(name.FwVersion) >= 60);

            // Both selections start at the not-applicable label, so PrepareJson has a value even
            // if the user never opens a picker.
            DiagCondition = notApplicable;

            Visibility = notApplicable;




            // HM5xx is tested first, so it takes precedence over the later product checks. These
            // lists match SelectDiagConditionCommand's lists, except that the command's HM5xx and
            // default lists leave out the not-applicable button.
            if (ProductIdExtension.IsHM5xx(ProductId))
            {
                EstimatedTypeStr = Resources.Resources.G_EstimatedOIW;
                EstimatedUnitStr = Resources.Resources.G_ppm;
                DiagnosisConditions = new string[]
                {
                    notApplicable,
                    air,
                    diWatoer,
                    standard10ppm,
                    sampleWater
                };
            }
            else if (ProductId == (ProductId)ProductIdValue.Nuion || ProductId == (ProductId)ProductIdValue.NuionPlusCl || ProductId == (ProductId)ProductIdValue.NuionCl
                || ProductId == (ProductId)ProductIdValue.NuionCopperTurbidity)
            {
                // Nuion turbidity products: five turbidity standards follow the common air and
                // diWatoer conditions.
                EstimatedTypeStr = Resources.Resources.G_EstimatedTurbidity;
                EstimatedUnitStr = Resources.Resources.G_NTU;
                DiagnosisConditions = new string[]
                {
                    notApplicable,
                    air,
                    diWatoer,
                    standard2NTU,
                    standard5NTU,
                    standard10NTU,
                    standard40NTU,
                    standard1000NTU
                };
            }
            else if (ProductId == (ProductId)ProductIdValue.NuionPolymer)
            {
                // NuionPolymer gets a short list ending with the single polymer standard.
                EstimatedTypeStr = Resources.Resources.G_Fluorescent_Polymer;
                EstimatedUnitStr = Resources.Resources.G_ppm;
                DiagnosisConditions = new string[]
                {
                    notApplicable,
                    air,
                    diWatoer,
                    tagstandard20ppm
                };
            }
            else
            {
                // Any product not matched above gets the PTSA labels and conditions.
                EstimatedTypeStr = Resources.Resources.G_EstimatedPTSA;
                EstimatedUnitStr = Resources.Resources.G_ppb;
                DiagnosisConditions = new string[]
                {
                    notApplicable,
                    air,
                    diWatoer,
                    standard100ppb,
                    coolingWater
                };
            }

            // DiagMessage starts empty; DiagMessageVisible keeps its default false until a
            // cleanliness check finishes.
            DiagMessage = string.Empty;
            // MvxCommand runs this async void method without awaiting it, so the method's own
            // try/catch is what keeps failures from escaping.
            CleanlinessCheckCommand = new MvxCommand(ProbeCleanlinessCheckAsync);

            // Force output is offered only on J2 units; LoadDiagnosisAsync also skips the system
            // block for J2.
            IsForceOutputEnabled = ProductId == (ProductId)ProductIdValue.J2;
        }
        /// <summary>
        /// Runs the cleanliness check with one rule per product family and, when it completes, sets
        /// exactly one of PleaseClean, IsWarning or IsClean. The Nuion and NuionPolymer branches
        /// ask for confirmation and read a fresh value. The last branch uses the counts cached by
        /// the latest LoadDiagnosisAsync, so it depends on that load having run. Any exception from
        /// a dialog or a Modbus read is caught and ends the check with whatever flags were already
        /// set.
        /// </summary>
        public async void ProbeCleanlinessCheckAsync()
        {
            try
            {
                if (ProductId == (ProductId)ProductIdValue.Nuion || ProductId == (ProductId)ProductIdValue.NuionPlusCl || ProductId == (ProductId)ProductIdValue.NuionCl
                || ProductId == (ProductId)ProductIdValue.NuionCopperTurbidity)
                {
                    // Set before the confirmation, so declining leaves this text in DiagMessage
                    // while DiagMessageVisible keeps its earlier value.
                    DiagMessage = Resources.Resources.ST5XXDiagnosisViewModel_DiagMessage;
                    if (await Mvx.Resolve<IUserDialogs>().ConfirmAsync(Resources.Resources.ProbeDiagnosisViewModel_Dialog_CleanlinessConfirmText, Resources.Resources.ProbeDiagnosisViewModel_CleanlinessCheckTitle))
                    {
                        // Requests the whole parameter block only for its ppb field.
                        var ptsa = await ModbusRtuMaster.RequestPtsaParameterAsync();
                        // A ppb below 0.1 counts as clean. For example, 0.05 gives IsClean, while
                        // 0.1 or more replaces the message with cleanMessage and gives
                        // PleaseClean; this family has no warning band.
                        if (ptsa.ppb < 0.1)
                        {
                            PleaseClean = false;
                            IsClean = true;
                            IsWarning = false;
                        }
                        else
                        {
                            DiagMessage = cleanMessage;

                            PleaseClean = true;
                            IsClean = false;
                            IsWarning = false;
                        }
                        // Shown whenever DiagMessage holds any text after the verdict.
                        DiagMessageVisible = DiagMessage.Length > 0;
                    }
                    else
                        return;
                }
                else if (ProductId == (ProductId)ProductIdValue.NuionPolymer)
                {
                    DiagMessage = Resources.Resources.ST5XXDiagnosisViewModel_DiagMessage;
                    if (await Mvx.Resolve<IUserDialogs>().ConfirmAsync(Resources.Resources.ST500Calibration_Dialog_ZeroConfirmText, Resources.Resources.ProbeDiagnosisViewModel_CleanlinessCheckTitle))
                    {
                        // One raw register read directly. Here a high count is clean: 601 gives
                        // IsClean and 600 gives PleaseClean.
                        var pt365 = await ModbusRtuMaster.ReadMultipleRegisters(1020, 1);
                        if (pt365[0] > 600)
                        {
                            PleaseClean = false;
                            IsClean = true;
                            IsWarning = false;
                        }
                        else
                        {
                            DiagMessage = cleanMessage;

                            PleaseClean = true;
                            IsClean = false;
                            IsWarning = false;
                        }
                        DiagMessageVisible = DiagMessage.Length > 0;
                    }
                    else
                        return;
                }


                else
                {
                    DiagMessage = Resources.Resources.ST5XXDiagnosisViewModel_DiagMessage;
                    // Percentage from cached counts: t365 over t365Di, plus 0.075 times the
                    // relative change of s420 from s420Di. Example: t365=300, t365Di=600 and
                    // s420=s420Di=500 give (0.5 + 0.075 × 0) × 100 = 50, which is in the warning
                    // band. Inside this block the local name hides the visible label field. A zero
                    // reference gives infinity or NaN, and both reach the IsClean branch because
                    // neither satisfies <= 49 or <= 79.
                    var visible = ((float)t365 / (float)t365Di + 0.075 * ((float)s420 / (float)s420Di - 1) ) * 100;

                    if (ProductId == (ProductId)ProductIdValue.HM5xxGen2)
                    {
                        // HM5xxGen2 replaces the computed percentage with a 32-bit value from the
                        // two registers at 1049. ModbusUtility.GetUInt32 takes the high word
                        // first, so [0]=16 and [1]=1 give 65552.
                        var PtsaTem = await ModbusRtuMaster.ReadMultipleRegisters(1049, 2);
                        visible = ModbusUtility.GetUInt32(PtsaTem[1], PtsaTem[0]);
                    }

                    // Dark comes from the last load; this message is overwritten below if the
                    // verdict is PleaseClean.
                    if (Dark > 1000)
                        DiagMessage = s365DarkMessage;
                    // Bands on the percentage: 49 or less is PleaseClean, above 49 up to 79 is
                    // IsWarning (49.5 warns), and above 79 is IsClean.
                    if (visible <= 49)
                    {
                        DiagMessage = cleanMessage;

                        PleaseClean = true;
                        IsClean = false;
                        IsWarning = false;
                    }
                    else if (visible <= 79)
                    {
                        PleaseClean = false;
                        IsClean = false;
                        IsWarning = true;
                    }
                    else
                    {
                        PleaseClean = false;
                        IsClean = true;
                        IsWarning = false;
                    }
                    // In this branch the message shows only for ST500 products; other products
                    // reaching here get the flags with the message hidden.
                    DiagMessageVisible = ProductIdExtension.IsST500(ProductId) && DiagMessage.Length > 0;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Hides the base property with a typed view of the same master. The cast yields null when
        /// the base master is null, which is what the null checks in LoadDiagnosisAsync see, and it
        /// throws if the master is of another type.
        /// </summary>
        public new ST500ModbusBleMaster ModbusRtuMaster => (ST500ModbusBleMaster)base.ModbusRtuMaster;

        /// <summary>
        /// Gives the base class this view model's ST500 record, so anything reading Probe sees the
        /// data that LoadDiagnosisAsync and PrepareJson store on _st500.
        /// </summary>
        protected override Model.Probe Probe => _st500;

        private bool isForceOutputEnabled;
        public bool IsForceOutputEnabled
        {
            get => isForceOutputEnabled;
            set
            {
                if (isForceOutputEnabled == value)
                    return;
                isForceOutputEnabled = value;
                RaisePropertyChanged(() => IsForceOutputEnabled);
            }
        }

        /// <summary>
        /// Clears IsClean, PleaseClean and DiagMessage before the base tab start, so the previous
        /// check's verdict is not shown on re-entry.
        /// </summary>
        public override async Task StartTab()
        {
            IsClean = false;
            PleaseClean = false;
            DiagMessage = string.Empty;
            await base.StartTab();
        }
        /// <summary>
        /// Reads the diagnosis data while live value reading is paused, with 500 ms waits between
        /// the Modbus requests. Results go to the bindable properties and to _st500; then the
        /// cleanliness check is enabled, reading resumes and IsVisibilityVisible is refreshed.
        /// </summary>
        public override async Task LoadDiagnosisAsync()
        {
            ToggleDeviceValueReading(false);
            await Task.Delay(500);
            // J2 units skip the system block, so for them Dark and _st500.system keep their
            // earlier values.
            if (ProductId != (ProductId)ProductIdValue.J2)
            {
                // With no master, this default record remains, so _st500.system is non-null and
                // Dark takes the record's darkS365. If the request itself returns null, Dark keeps
                // its old value and _st500.system becomes null.
                var system = new ST500System();
                if (ModbusRtuMaster != null)
                {
                    system = await ModbusRtuMaster.Request500SystemAsync();
                    await Task.Delay(500);
                }
                if (system != null)
                {
                    Dark = system.darkS365;
                }

                _st500.system = system;
            }

            // Same pattern as the system block: a default record without a master, null if the
            // request returns null.
            var ptsa = new ST500PtsaParameter();
            if (ModbusRtuMaster != null)
            {
                ptsa = await ModbusRtuMaster.RequestPtsaParameterAsync();
                await Task.Delay(500);
            }
            if (ptsa != null)
            {
                // Laster firmware reads its values register by register and uses no field of the
                // parameter block; the other products copy fields from the block.
                if (IsLaster)
                {
                    // ReadMultipleFloats results are indexed by float, not by register, and each
                    // value is shown with two decimals, so 12.5 becomes "12.50".
                    var PtsaFloat = await ModbusRtuMaster.ReadMultipleFloats(1013, 1);
                    mACurrent = PtsaFloat[0].ToString("F2");
                    // Five floats from 999: [0] is the low slope, [1] the high slope, [2] the low
                    // offset and [4] the high offset; index 3 is not taken.
                    PtsaFloat = await ModbusRtuMaster.ReadMultipleFloats(999, 5);

                    Low_slope = PtsaFloat[0].ToString("F2");
                    High_slope = PtsaFloat[1].ToString("F2");
                    Low_offset = PtsaFloat[2].ToString("F2");
                    High_offset = PtsaFloat[4].ToString("F2");
                    PtsaFloat = await ModbusRtuMaster.ReadMultipleFloats(1025, 1);

                    sampleConcMid = PtsaFloat[0].ToString("F2");

                    // Fifteen registers from 1016 map by position: 0–3 fill the Di fields, 4–7 the
                    // sample fields, 11–13 the C fields and 14 errorCode; 8–10 are not taken.
                    // Setting t365 and t365Di here also refreshes IsVisibilityVisible.
                    var PtsaData = await ModbusRtuMaster.ReadMultipleRegisters(1016, 15);
                    t365Di = PtsaData[0];
                    s365DiLow = PtsaData[1];
                    s420Di = PtsaData[2];
                    s365DiHigh = PtsaData[3];
                    t365 = PtsaData[4];
                    s365Low = PtsaData[5];
                    s420 = PtsaData[6];
                    s365High = PtsaData[7];
                    CS365Low = PtsaData[11];
                    cS420 = PtsaData[12];
                    CS365High = PtsaData[13];
                    errorCode = PtsaData[14];

                    // Laster reads Dark from register 1042, replacing any value taken from the
                    // system block above.
                    PtsaData = await ModbusRtuMaster.ReadMultipleRegisters(1042, 1);
                    Dark = PtsaData[0];

                    PtsaFloat = await ModbusRtuMaster.ReadMultipleFloats(1045, 1);

                    smoothingFactor = PtsaFloat[0].ToString("F2");

                    PtsaData = await ModbusRtuMaster.ReadMultipleRegisters(1051, 1);
                    zeroOffsetEnable = PtsaData[0];

                    PtsaData = await ModbusRtuMaster.ReadMultipleRegisters(1058, 1);
                    compEnable = PtsaData[0];

                    PtsaFloat = await ModbusRtuMaster.ReadMultipleFloats(1054, 2);

                    processOffset = PtsaFloat[0].ToString("F2");
                    zeroOffset = PtsaFloat[1].ToString("F2");

                    // Register 41006 fills gErrorCode, which is kept separate from errorCode in
                    // the 1016 block.
                    PtsaData = await ModbusRtuMaster.ReadMultipleRegisters(41006, 1);
                    gErrorCode = PtsaData[0];

                    // Two floats from 42030 become the two turbidity strings.
                    PtsaFloat = await ModbusRtuMaster.ReadMultipleFloats(42030, 2);

                    Turbidity_1 = PtsaFloat[0].ToString("F2");
                    Turbidity_2 = PtsaFloat[1].ToString("F2");

                    PtsaData = await ModbusRtuMaster.ReadMultipleRegisters(1009, 2);
                    // Two registers from 1009 combine into one unsigned value, with [1] as the
                    // high word and [0] as the low word.
                    Cleanliness = ModbusUtility.GetUInt32(PtsaData[1], PtsaData[0]);
                }
                else
                {
                    // Non-Laster products take the current and counts straight from the parameter
                    // block; "f2" gives the same two decimals as the Laster path.
                    mACurrent = $"{ptsa.current:f2}";
                    T420 = ptsa.t420;
                    T420Di = ptsa.t420Di;
                    s420 = ptsa.s420;
                    s420Di = ptsa.s420Di;
                    t365 = ptsa.t365;
                    t365Di = ptsa.t365Di;
                    s365 = ptsa.s365;
                    s365Di = ptsa.s365Di;
                    cT420 = ptsa.cT420;
                    cS420 = ptsa.cS420;
                    cT365 = ptsa.cT365;
                    cS365 = ptsa.cS365;
                    // Slope is copied only for these products; for others it keeps its previous
                    // value.
                    if (ProductId == (ProductId)ProductIdValue.PolymerPlusCl || ProductId == (ProductId)ProductIdValue.Laster || ProductId == (ProductId)ProductIdValue.MCERLaster)
                    {
                        Slope = ptsa.slope;
                    }
                }
            }

            // Stored even when null, so _st500.ptsa holds the result of the last request.
            _st500.ptsa = ptsa;

            // Clears the message from any earlier check, since the cached counts have just
            // changed.
            DiagMessage = string.Empty;
            CleanLinessCheckEnable = true;
            ToggleDeviceValueReading(true);
            NotifyIsVisibilityVisible();

        }

        /// <summary>
        /// Moves the two picker selections and EstimatedPpb onto _st500; the Visibility answer goes
        /// into its ColorOrTurbidity field.
        /// </summary>
        protected override void PrepareJson()
        {
            _st500.DiagCondition = DiagCondition;
            _st500.EstimatedPtsa = EstimatedPpb;
            _st500.ColorOrTurbidity = Visibility;
        }

        /// <summary>
        /// Created on first use and cached. The action sheet's cancel label is notApplicable, so
        /// cancelling selects it; for the HM5xx and default lists, cancelling is the only way to
        /// get that label back.
        /// </summary>
        MvxCommand selectDiagConditionCommand;
        public MvxCommand SelectDiagConditionCommand
        {
            get => selectDiagConditionCommand ?? (selectDiagConditionCommand = new MvxCommand(async () =>
            {
                var userDialog = Mvx.Resolve<IUserDialogs>();
                if (ProductId == (ProductId)ProductIdValue.Nuion || ProductId == (ProductId)ProductIdValue.NuionPlusCl || ProductId == (ProductId)ProductIdValue.NuionCl
                || ProductId == (ProductId)ProductIdValue.NuionCopperTurbidity)
                {
                    var result = await userDialog.ActionSheetAsync(Resources.Resources.ST5XXDiagnosisViewModel_Dialog_SelectConditionText, notApplicable, null, null, new[] { notApplicable, air, diWatoer, standard2NTU, standard5NTU, standard10NTU, standard40NTU, standard1000NTU });
                    DiagCondition = result;
                }
                else if (ProductId == (ProductId)ProductIdValue.NuionPolymer)
                {
                    var result = await userDialog.ActionSheetAsync(Resources.Resources.ST5XXDiagnosisViewModel_Dialog_SelectConditionText, notApplicable, null, null, new[] { notApplicable, air, diWatoer, tagstandard20ppm });
                    DiagCondition = result;
                }
                else
                {
                    var result = await userDialog.ActionSheetAsync(Resources.Resources.ST5XXDiagnosisViewModel_Dialog_SelectConditionText, notApplicable, null, null, ProductIdExtension.IsHM5xx(ProductId) ? new[] { air, diWatoer, standard10ppm, sampleWater } : new[] { air, diWatoer, standard100ppb, coolingWater });
                    DiagCondition = result;
                }
                // Raised even when DiagCondition did not change, because the setter skips
                // notifications for an equal value.
                RaisePropertyChanged(() => IsEstimatedPpbVisible);
                NotifyIsVisibilityVisible();
            }));
        }

        /// <summary>
        /// Offers visible or invisible; as in the condition picker, cancelling returns the
        /// notApplicable label.
        /// </summary>
        MvxCommand selectVisibilityCommand;
        public MvxCommand SelectVisibilityCommand
        {
            get => selectVisibilityCommand ?? (selectVisibilityCommand = new MvxCommand(async () =>
            {
                var userDialog = Mvx.Resolve<IUserDialogs>();
                var result = await userDialog.ActionSheetAsync(Resources.Resources.ST5XXDiagnosisViewModel_Dialog_SelectVisibilityText, notApplicable, null, null, visible, invisible);
                Visibility = result;
            }));
        }

        MvxCommand cleanlinessCheckCommand;
        /// <summary>
        /// Assigned in the constructor; the notifying setter lets a replacement command reach
        /// bindings.
        /// </summary>
        public MvxCommand CleanlinessCheckCommand
        {
            get => cleanlinessCheckCommand;
            set
            {
                if (Equals(cleanlinessCheckCommand, value))
                    return;
                cleanlinessCheckCommand = value;
                RaisePropertyChanged(() => CleanlinessCheckCommand);
            }
        }


        bool isLaster;
        /// <summary>
        /// Set in the constructor from product and firmware; it switches LoadDiagnosisAsync to the
        /// register-by-register path.
        /// </summary>
        public bool IsLaster
        {
            get => isLaster;
            set
            {
                if (isLaster == value)
                    return;
                isLaster = value;
                RaisePropertyChanged(() => IsLaster);
            }
        }



        /// <summary>
        /// IsClean, IsWarning and PleaseClean are set together by the cleanliness check, so after a
        /// completed check exactly one is true; StartTab clears IsClean and PleaseClean.
        /// </summary>
        bool isClean;
        public bool IsClean
        {
            get => isClean;
            set
            {
                if (isClean == value)
                    return;
                isClean = value;
                RaisePropertyChanged(() => IsClean);
            }
        }

        bool isWarning;
        public bool IsWarning
        {
            get => isWarning;
            set
            {
                if (isWarning == value)
                    return;
                isWarning = value;
                RaisePropertyChanged(() => IsWarning);
            }
        }

        bool pleaseClean;
        public bool PleaseClean
        {
            get => pleaseClean;
            set
            {
                if (pleaseClean == value)
                    return;
                pleaseClean = value;
                RaisePropertyChanged(() => PleaseClean);
            }
        }


        /// <summary>
        /// Dark count, taken from the system block or, on Laster, from register 1042. A value above
        /// 1000 brings up the dark message in the ratio check.
        /// </summary>
        ushort _dark;
        public ushort Dark
        {
            get => _dark;
            set
            {
                if (_dark == value)
                    return;
                _dark = value;
                RaisePropertyChanged(() => Dark);

            }
        }

        /// <summary>
        /// Preformatted text with two decimals from either load path.
        /// </summary>
        string _mACurrent;
        public string mACurrent
        {
            get => _mACurrent;
            set
            {
                if (string.Equals(_mACurrent, value, StringComparison.Ordinal))
                {
                    return;
                }
                _mACurrent = value;
                RaisePropertyChanged(() => mACurrent);
            }
        }
        ushort _t420;
        public ushort T420
        {
            get => _t420;
            set
            {
                if (_t420 == value)
                    return;
                _t420 = value;
                RaisePropertyChanged(() => T420);

            }
        }

        ushort _t420Di;
        public ushort T420Di
        {
            get => _t420Di;
            set
            {
                if (_t420Di == value)
                    return;
                _t420Di = value;
                RaisePropertyChanged(() => T420Di);

            }
        }

        ushort _s420;
        public ushort s420
        {
            get => _s420;
            set
            {
                if (_s420 == value)
                    return;
                _s420 = value;
                RaisePropertyChanged(() => s420);

            }
        }

        ushort _s420Di;
        public ushort s420Di
        {
            get => _s420Di;
            set
            {
                if (_s420Di == value)
                    return;
                _s420Di = value;
                RaisePropertyChanged(() => s420Di);
            }
        }

        /// <summary>
        /// Starts at 600, so IsVisibilityVisible stays false until a count under 600 arrives. Both
        /// t365 setters raise IsVisibilityVisible because it is computed from them.
        /// </summary>
        ushort _t365 = 600;
        public ushort t365
        {
            get => _t365;
            set
            {
                if (_t365 == value)
                    return;
                _t365 = value;
                RaisePropertyChanged(() => IsVisibilityVisible);
                RaisePropertyChanged(() => t365);
            }
        }

        ushort _t365Di;
        public ushort t365Di
        {
            get => _t365Di;
            set
            {
                if (_t365Di == value)
                    return;
                _t365Di = value;
                RaisePropertyChanged(() => IsVisibilityVisible);
                RaisePropertyChanged(() => t365Di);
            }
        }

        ushort _s365;
        public ushort s365
        {
            get => _s365;
            set
            {
                if (_s365 == value)
                    return;
                _s365 = value;
                RaisePropertyChanged(() => s365);
            }
        }

        ushort _s365Di;
        public ushort s365Di
        {
            get => _s365Di;
            set
            {
                if (_s365Di == value)
                    return;
                _s365Di = value;
                RaisePropertyChanged(() => s365Di);

            }
        }

        ushort _cT420;
        public ushort cT420
        {
            get => _cT420;
            set
            {
                if (_cT420 == value)
                    return;
                _cT420 = value;
                RaisePropertyChanged(() => cT420);
            }
        }

        ushort _cS420;
        public ushort cS420
        {
            get => _cS420;
            set
            {
                if (_cS420 == value)
                    return;
                _cS420 = value;
                RaisePropertyChanged(() => cS420);

            }
        }

        ushort _cT365;
        public ushort cT365
        {
            get => _cT365;
            set
            {
                if (_cT365 == value)
                    return;
                _cT365 = value;
                RaisePropertyChanged(() => cT365);

            }
        }

        ushort _cS365;
        public ushort cS365
        {
            get => _cS365;
            set
            {
                if (_cS365 == value)
                    return;
                _cS365 = value;
                RaisePropertyChanged(() => cS365);

            }
        }

        /// <summary>
        /// Set only for PolymerPlusCl, Laster and MCERLaster products in the non-Laster load path.
        /// </summary>
        float _slope;
        public float Slope
        {
            get => _slope;
            set
            {
                if (_slope == value)
                    return;
                _slope = value;
                RaisePropertyChanged(() => Slope);
                RaisePropertyChanged(nameof(_slope));

            }
        }
        ushort _s365DiLow;
        public ushort s365DiLow
        {
            get => _s365DiLow;
            set
            {
                if (_s365DiLow == value)
                    return;
                _s365DiLow = value;
                RaisePropertyChanged(() => s365DiLow);
            }
        }

        ushort _s365DiHigh;
        public ushort s365DiHigh
        {
            get => _s365DiHigh;
            set
            {
                if (_s365DiHigh == value)
                    return;
                _s365DiHigh = value;
                RaisePropertyChanged(() => s365DiHigh);
            }
        }


        ushort _s365Low;
        public ushort s365Low
        {
            get => _s365Low;
            set
            {
                if (_s365Low == value)
                    return;
                _s365Low = value;
                RaisePropertyChanged(() => s365Low);
            }
        }

        ushort _s365MidGain;
        public ushort s365MidGain
        {
            get => _s365MidGain;
            set
            {
                if (_s365MidGain == value)
                    return;
                _s365MidGain = value;
                RaisePropertyChanged(() => s365MidGain);
            }
        }

        ushort _s365High;
        public ushort s365High
        {
            get => _s365High;
            set
            {
                if (_s365High == value)
                    return;
                _s365High = value;
                RaisePropertyChanged(() => s365High);
            }
        }

        ushort _CS365Low;
        public ushort CS365Low
        {
            get => _CS365Low;
            set
            {
                if (_CS365Low == value)
                    return;
                _CS365Low = value;
                RaisePropertyChanged(() => CS365Low);
            }
        }
        ushort _CS365High;
        public ushort CS365High
        {
            get => _CS365High;
            set
            {
                if (_CS365High == value)
                    return;
                _CS365High = value;
                RaisePropertyChanged(() => CS365High);
            }
        }

        /// <summary>
        /// Laster-only calibration values, kept as two-decimal strings like the slopes and offsets.
        /// </summary>
        string _processOffset;
        public string processOffset
        {
            get => _processOffset;
            set
            {
                if (string.Equals(_processOffset, value, StringComparison.Ordinal))
                {
                    return;
                }
                _processOffset = value;
                RaisePropertyChanged(() => processOffset);
            }
        }

        string _sampleConcMid;
        public string sampleConcMid
        {
            get => _sampleConcMid;
            set
            {
                if (string.Equals(_sampleConcMid, value, StringComparison.Ordinal))
                {
                    return;
                }
                _sampleConcMid = value;
                RaisePropertyChanged(() => sampleConcMid);
            }
        }

        string _zeroOffset;
        public string zeroOffset
        {
            get => _zeroOffset;
            set
            {
                if (string.Equals(_zeroOffset, value, StringComparison.Ordinal))
                {
                    return;
                }
                _zeroOffset = value;
                RaisePropertyChanged(() => zeroOffset);
            }
        }

        /// <summary>
        /// Last register of the 1016 block on the Laster path.
        /// </summary>
        ushort _errorCode;
        public ushort errorCode
        {
            get => _errorCode;
            set
            {
                if (_errorCode == value)
                    return;
                _errorCode = value;
                RaisePropertyChanged(() => errorCode);
            }
        }

        ushort _compEnable;
        public ushort compEnable
        {
            get => _compEnable;
            set
            {
                if (_compEnable == value)
                    return;
                _compEnable = value;
                RaisePropertyChanged(() => compEnable);
            }
        }

        ushort _zeroOffsetEnable;
        public ushort zeroOffsetEnable
        {
            get => _zeroOffsetEnable;
            set
            {
                if (_zeroOffsetEnable == value)
                    return;
                _zeroOffsetEnable = value;
                RaisePropertyChanged(() => zeroOffsetEnable);
            }
        }

        string _smoothingFactor;
        public string smoothingFactor
        {
            get => _smoothingFactor;
            set
            {
                if (string.Equals(_smoothingFactor, value, StringComparison.Ordinal))
                {
                    return;
                }
                _smoothingFactor = value;
                RaisePropertyChanged(() => smoothingFactor);
            }
        }

        ushort _gErrorCode;
        public ushort gErrorCode
        {
            get => _gErrorCode;
            set
            {
                if (_gErrorCode == value)
                    return;
                _gErrorCode = value;
                RaisePropertyChanged(() => gErrorCode);
            }
        }

        string _Turbidity_1;
        public string Turbidity_1
        {
            get => _Turbidity_1;
            set
            {
                if (string.Equals(_Turbidity_1, value, StringComparison.Ordinal))
                {
                    return;
                }
                _Turbidity_1 = value;
                RaisePropertyChanged(() => Turbidity_1);
            }
        }

        string _Turbidity_2;
        public string Turbidity_2
        {
            get => _Turbidity_2;
            set
            {
                if (string.Equals(_Turbidity_2, value, StringComparison.Ordinal))
                {
                    return;
                }
                _Turbidity_2 = value;
                RaisePropertyChanged(() => Turbidity_2);
            }
        }

        /// <summary>
        /// Filled on the Laster path from two registers at 1009, with the second register as the
        /// high word.
        /// </summary>
        uint _Cleanliness;
        public uint Cleanliness
        {
            get => _Cleanliness;
            set
            {
                if (_Cleanliness == value)
                    return;
                _Cleanliness = value;
                RaisePropertyChanged(() => Cleanliness);
            }
        }

        string _Low_slope;
        public string Low_slope
        {
            get => _Low_slope;
            set
            {
                if (string.Equals(_Low_slope, value, StringComparison.Ordinal))
                {
                    return;
                }
                _Low_slope = value;
                RaisePropertyChanged(() => Low_slope);
            }
        }

        string _Low_offset;
        public string Low_offset
        {
            get => _Low_offset;
            set
            {
                if (string.Equals(_Low_offset, value, StringComparison.Ordinal))
                {
                    return;
                }
                _Low_offset = value;
                RaisePropertyChanged(() => Low_offset);
            }
        }

        string _High_slope;
        public string High_slope
        {
            get => _High_slope;
            set
            {
                if (string.Equals(_High_slope, value, StringComparison.Ordinal))
                {
                    return;
                }
                _High_slope = value;
                RaisePropertyChanged(() => High_slope);
            }
        }

        string _High_offset;
        public string High_offset
        {
            get => _High_offset;
            set
            {
                if (string.Equals(_High_offset, value, StringComparison.Ordinal))
                {
                    return;
                }
                _High_offset = value;
                RaisePropertyChanged(() => High_offset);
            }
        }


        /// <summary>
        /// Changing the condition also refreshes the two visibility flags computed from it.
        /// </summary>
        string _diagCondition;
        public string DiagCondition
        {
            get => _diagCondition;
            set
            {
                if (string.Equals(_diagCondition, value, StringComparison.Ordinal))
                {
                    return;
                }
                _diagCondition = value;
                RaisePropertyChanged(() => IsEstimatedPpbVisible);
                RaisePropertyChanged(() => IsVisibilityVisible);
                RaisePropertyChanged(() => DiagCondition);
            }
        }

        /// <summary>
        /// True only for the coolingWater or sampleWater conditions, and only on products that show
        /// the condition picker; string == compares values.
        /// </summary>
        public bool IsEstimatedPpbVisible => (DiagCondition == coolingWater || DiagCondition == sampleWater) && IsDiagnosisConditionVisible;

        /// <summary>
        /// PrepareJson copies this to _st500.EstimatedPtsa, and IsEstimatedPpbVisible decides when
        /// it is shown.
        /// </summary>
        float _estimatedPpb;
        public float EstimatedPpb
        {
            get => _estimatedPpb;
            set
            {
                if (_estimatedPpb == value)
                    return;
                _estimatedPpb = value;
                RaisePropertyChanged(() => EstimatedPpb);
            }
        }

        /// <summary>
        /// Holds the visibility picker's answer or notApplicable; PrepareJson copies it to
        /// ColorOrTurbidity.
        /// </summary>
        string _visibility;
        public string Visibility
        {
            get => _visibility;
            set
            {
                if (string.Equals(_visibility, value, StringComparison.Ordinal))
                {
                    return;
                }
                _visibility = value;
                RaisePropertyChanged(() => Visibility);
            }
        }

        /// <summary>
        /// The visibility picker appears only under the coolingWater condition, and only when t365
        /// or t365Di is below 600. For example, t365=580 with t365Di=650 shows it, while 600 with
        /// 650 hides it.
        /// </summary>
        public bool IsVisibilityVisible => ((t365 < 600) || (t365Di < 600)) && (DiagCondition == coolingWater) && IsDiagnosisConditionVisible;

        /// <summary>
        /// Forces bindings to re-read IsVisibilityVisible; LoadDiagnosisAsync and the condition
        /// picker call it after their updates.
        /// </summary>
        public void NotifyIsVisibilityVisible()
        {
            RaisePropertyChanged(() => IsVisibilityVisible);
        }

        /// <summary>
        /// The check sets it and StartTab and LoadDiagnosisAsync clear it. DiagMessageVisible is
        /// recomputed from its length only at the end of a check, so in between the two can
        /// disagree.
        /// </summary>
        string _diagMessage;
        public string DiagMessage
        {
            get => _diagMessage;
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
        /// Set by the cleanliness check; StartTab and LoadDiagnosisAsync clear DiagMessage but
        /// leave this flag unchanged.
        /// </summary>
        bool _DiagMessageVisible;
        public bool DiagMessageVisible
        {
            get => _DiagMessageVisible;
            set
            {
                if (_DiagMessageVisible == value)
                    return;
                _DiagMessageVisible = value;
                RaisePropertyChanged(() => DiagMessageVisible);
            }
        }


        /// <summary>
        /// Products that show the condition picker: ST500 and the Nuion family, including
        /// NuionPolymer.
        /// </summary>
        public bool IsDiagnosisConditionVisible => ProductIdExtension.IsST500(ProductId) || ProductId == (ProductId)ProductIdValue.Nuion || ProductId == (ProductId)ProductIdValue.NuionPlusCl || ProductId == (ProductId)ProductIdValue.NuionCl
                || (ProductId == (ProductId)ProductIdValue.NuionCopperTurbidity) || ProductId == (ProductId)ProductIdValue.NuionPolymer;
        /// <summary>
        /// Same set plus Polymer and PolymerCl. Those two show the cleanliness check without the
        /// picker, and their check runs the ratio branch because neither Nuion test matches them.
        /// </summary>
        public bool IsCleanlinessCheckVisible => ProductIdExtension.IsST500(ProductId) || ProductId == (ProductId)ProductIdValue.Nuion || ProductId == (ProductId)ProductIdValue.NuionPlusCl || ProductId == (ProductId)ProductIdValue.NuionCl
                || ProductId == (ProductId)ProductIdValue.NuionCopperTurbidity || ProductId == (ProductId)ProductIdValue.Polymer || ProductId == (ProductId)ProductIdValue.PolymerCl || ProductId == (ProductId)ProductIdValue.NuionPolymer;

        /// <summary>
        /// Starts false and is switched on at the end of LoadDiagnosisAsync, so a bound check
        /// button becomes enabled once counts are cached.
        /// </summary>
        bool _CleanLinessCheckEnable;
        public bool CleanLinessCheckEnable
        {
            get => _CleanLinessCheckEnable;
            set
            {
                if (_CleanLinessCheckEnable == value)
                    return;
                _CleanLinessCheckEnable = value;
                RaisePropertyChanged(() => CleanLinessCheckEnable);
            }
        }
        #region Force Output

        /// <summary>
        /// Writes 4.0 as a float to register 43014 and then 7 to 44003, moving the dialog to 33, 66
        /// and 100 percent. progress must be non-null, because it is used before any write.
        /// </summary>
        public async Task Force4mA(IProgressDialog progress)
        {
            progress.PercentComplete = 33;
            await ModbusRtuMaster.WriteMultipleRegisters(43014, 4f);
            progress.PercentComplete = 66;
            await ModbusRtuMaster.WritSingleRegister(44003, 7);
            progress.PercentComplete = 100;
        }

        /// <summary>
        /// Same sequence as Force4mA, with 20.0 as the value.
        /// </summary>
        public async Task Force20mA(IProgressDialog progress)
        {
            progress.PercentComplete = 33;
            await ModbusRtuMaster.WriteMultipleRegisters(43014, 20f);
            progress.PercentComplete = 66;
            await ModbusRtuMaster.WritSingleRegister(44003, 7);
            progress.PercentComplete = 100;
        }

        /// <summary>
        /// Writes only 8 to 44003; the progress starts at 66 because there is no value to write
        /// first.
        /// </summary>
        public async Task ClearForce(IProgressDialog progress)
        {
            progress.PercentComplete = 66;
            await ModbusRtuMaster.WritSingleRegister(44003, 8);
            progress.PercentComplete = 100;
        }
        #endregion
    }
}
