/*
 * Drives the diagnosis screen for ST772 and ST774 probes. LoadDiagnosisAsync reads three Modbus
 * blocks (four for ST774) through the probe master and formats each value into a bindable string
 * property. DoCleanlinessCheckAsync asks the user to confirm, reloads those values, and turns the
 * blue modulus into one of four result flags plus an optional message. The condition picker fills
 * DiagCondition from an action sheet whose choices match DiagnosisConditions. Every property
 * setter skips notification when the value is unchanged. A companion extension builds the numeric
 * input prompt for DissolvedOxygen and returns null for any other product.
 */
using System;
using Acr.UserDialogs;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using torsaTix.Model;
using torsaTix.Modbus;
using Modbus.Utility;

namespace torsaTix.Core.ViewModels
{
    /// <summary>
    /// Keeps all members through the Xamarin linker, since bindings reach the properties by
    /// reflection only.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class ST772DiagnosisViewModel : ProbeDiagnosisViewModel
    {
        protected override Model.Probe Probe { get; }
        /// <summary>
        /// Localized labels captured once per instance. The constructor lists them in
        /// DiagnosisConditions, and the action sheet offers them with notApplicable as its cancel
        /// label.
        /// </summary>
        readonly string notApplicable = Resources.Resources.ST5XXDiagnosisViewModel_NotApplicable;
        readonly string air = Resources.Resources.ST5XXDiagnosisViewModel_Air;
        readonly string zeroOxygenWater = Resources.Resources.ST772DiagnosisViewModel_ZeroOxygenWater;
        readonly string airSaturatedWater = Resources.Resources.ST772DiagnosisViewModel_AirSaturatedWater;
        readonly string N2 = Resources.Resources.G_N2;

        /// <summary>
        /// Holds the condition chosen through SelectDiagConditionCommand and starts as the
        /// not-applicable label. The ordinal comparison means labels differing only by case still
        /// count as a change.
        /// </summary>
        private string _diagCondition;
        public string DiagCondition
        {
            get { return _diagCondition; }
            set
            {
                if (string.Equals(_diagCondition, value, StringComparison.Ordinal))
                    return;

                _diagCondition = value;
                RaisePropertyChanged(() => DiagCondition);
                RaisePropertyChanged(() => DiagCondition);
            }
        }

        private string _visibility;
        public string Visibility
        {
            get { return _visibility; }
            set
            {
                if (string.Equals(_visibility, value, StringComparison.Ordinal))
                    return;

                _visibility = value;
                RaisePropertyChanged(() => Visibility);
                RaisePropertyChanged(() => Visibility);
            }
        }

        /// <summary>
        /// Assigned in the constructor to run DoCleanlinessCheckAsync. The setter notifies bindings
        /// only when a different command instance is supplied.
        /// </summary>
        private MvxCommand _cleanlinessCheckCommand;
        public MvxCommand CleanlinessCheckCommand
        {
            get { return _cleanlinessCheckCommand; }
            set
            {
                if (Equals(_cleanlinessCheckCommand, value))
                    return;

                _cleanlinessCheckCommand = value;
                RaisePropertyChanged(() => CleanlinessCheckCommand);
            }
        }

        /// <summary>
        /// DiagMessage must start as an empty string because DoCleanlinessCheckAsync reads its
        /// Length. IsST774 is fixed here from the inherited ProductId and does not follow later
        /// changes.
        /// </summary>
        public ST772DiagnosisViewModel(ST772ModbusBleMaster ble, DevicePageParameter name) : base(ble, name)
        {
            DiagCondition = notApplicable;
            Visibility = notApplicable;
            IsST774 = ProductId == ProductId.ST774;
            DiagnosisConditions = new string[] { notApplicable, air, N2, zeroOxygenWater, airSaturatedWater };
            DiagMessage = string.Empty;
            CleanlinessCheckCommand = new MvxCommand(DoCleanlinessCheckAsync);
        }

        /// <summary>
        /// The confirmation dialog appears first. For ST774 the result is set to clean without
        /// reading the probe, whatever the answer. For other products, declining leaves the flags
        /// as they were and only refreshes DiagMessageVisible, while confirming reloads the
        /// registers and grades the blue modulus.
        /// </summary>
        public async void DoCleanlinessCheckAsync()
        {
            bool check = await Mvx.Resolve<IUserDialogs>().ConfirmAsync(Resources.Resources.ST772DiagnosisViewModel_Dialog_CleanlinessConfirmText, Resources.Resources.ST772DiagnosisViewModel_CleanlinessCheckTitle);
            if (ProductId == ProductId.ST774)
            {
                PleaseClean = false;
                IsClean = true;
                IsWarning = false;
                IsReplaceDOCap = false;
                // DiagMessage is not touched on this path, so visibility reflects whatever message
                // is already set.
                DiagMessageVisible = DiagMessage.Length > 0;
            }
            else
            {
                if (check)
                {
                    // Must finish first, because DO and BlueModulus are only filled by this load
                    // and the parses below read them.
                    await LoadDiagnosisAsync();
                    DiagMessage = Resources.Resources.ST5XXDiagnosisViewModel_DiagMessage;
                    float DOFloat = float.Parse(DO);
                    // BlueModulus was printed with format "0" from an unsigned 32-bit register
                    // pair, so it parses as a whole number.
                    double BLUE = double.Parse(BlueModulus);
                    if (BLUE < 60000)//if less than 60000 UI, the DO cap has to be replaced.
                    {
                        DiagMessage = "";
                        // Each branch leaves exactly one of the four result flags true, so the
                        // view can show a single outcome.
                        PleaseClean = false;
                        IsClean = false;
                        IsWarning = false;
                        IsReplaceDOCap = true;
                    }
                    else
                    {
                        PleaseClean = false;
                        IsClean = true;
                        IsWarning = false;
                        IsReplaceDOCap = false;
                    }
                }
                // The replace branch empties the message, so a modulus of 59999 hides it, while
                // 60000 keeps the default message visible.
                DiagMessageVisible = DiagMessage.Length > 0;
            }
        }

        /// <summary>
        /// Exposes the constructor's ST774 product check to bindings.
        /// </summary>
        private bool _isST774;
        public bool IsST774
        {
            get
            {
                return _isST774;
            }
            set
            {
                if (_isST774 == value)
                    return;

                _isST774 = value;
                RaisePropertyChanged(() => IsST774);
            }
        }

        /// <summary>
        /// IsClean, IsWarning, PleaseClean and IsReplaceDOCap are the four outcome flags written by
        /// DoCleanlinessCheckAsync. Within this class, IsWarning and PleaseClean are only ever set
        /// to false.
        /// </summary>
        private bool _isClean;
        public bool IsClean
        {
            get
            {
                return _isClean;
            }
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
            get
            {
                return _isWarning;
            }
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
            get
            {
                return _pleaseClean;
            }
            set
            {
                if (_pleaseClean == value)
                    return;

                _pleaseClean = value;
                RaisePropertyChanged(() => PleaseClean);
            }
        }

        private bool _isReplaceDOCap;
        public bool IsReplaceDOCap
        {
            get
            {
                return _isReplaceDOCap;
            }
            set
            {
                if (_isReplaceDOCap == value)
                    return;

                _isReplaceDOCap = value;
                RaisePropertyChanged(() => IsReplaceDOCap);
            }
        }

        /// <summary>
        /// DoCleanlinessCheckAsync reads DiagMessage.Length, so a null assigned here would throw
        /// there.
        /// </summary>
        private string _diagMessage;
        public string DiagMessage
        {
            get
            {
                return _diagMessage;
            }
            set
            {
                if (string.Equals(_diagMessage, value, StringComparison.Ordinal))
                    return;

                _diagMessage = value;
                RaisePropertyChanged(() => DiagMessage);
            }
        }

        /// <summary>
        /// Derived from DiagMessage only inside DoCleanlinessCheckAsync, so assigning DiagMessage
        /// elsewhere does not update it.
        /// </summary>
        private bool _diagMessageVisible;
        public bool DiagMessageVisible
        {
            get
            {
                return _diagMessageVisible;
            }
            set
            {
                if (_diagMessageVisible == value)
                    return;

                _diagMessageVisible = value;
                RaisePropertyChanged(() => DiagMessageVisible);
            }
        }

        private MvxCommand _selectDiagConditionCommand;
        public MvxCommand SelectDiagConditionCommand
        {
            get
            {
                // Created on first access and cached, so every read of the property returns the
                // same command.
                _selectDiagConditionCommand = _selectDiagConditionCommand
                    ?? new MvxCommand(async () =>
                    {
                        // Acr.UserDialogs returns the text of the pressed button. The cancel
                        // button carries the not-applicable label, so cancelling stores that
                        // label, which is also the first entry of DiagnosisConditions. No
                        // destructive button is shown and the default token never cancels.
                        string diag = await Mvx.Resolve<IUserDialogs>().ActionSheetAsync(Resources.Resources.ST5XXDiagnosisViewModel_Dialog_SelectConditionText, notApplicable, null, default(System.Threading.CancellationToken), new string[] { air, N2, zeroOxygenWater, airSaturatedWater });
                        DiagCondition = diag;
                    });
                return _selectDiagConditionCommand;
            }
        }

        /// <summary>
        /// Static Equals compares arrays by reference. A new array with identical labels therefore
        /// still notifies, while reassigning the same instance does not.
        /// </summary>
        private string[] _diagnosisConditions;
        public string[] DiagnosisConditions
        {
            get { return _diagnosisConditions; }
            protected set
            {
                if (Equals(DiagnosisConditions, value))
                    return;

                _diagnosisConditions = value;
                RaisePropertyChanged(() => DiagnosisConditions);
            }
        }

        /// <summary>
        /// The string properties from here to BlueT hold text already formatted by
        /// LoadDiagnosisAsync with the current culture, each with its own number of decimals. The
        /// parse in DoCleanlinessCheckAsync uses the same culture, so the text reads back
        /// correctly.
        /// </summary>
        private string _DO;
        public string DO
        {
            get { return _DO; }
            set
            {
                if (string.Equals(_DO, value, StringComparison.Ordinal))
                    return;

                _DO = value;
                RaisePropertyChanged(() => DO);
            }
        }

        private string _Current;
        public string Current
        {
            get { return _Current; }
            set
            {
                if (string.Equals(_Current, value, StringComparison.Ordinal))
                    return;

                _Current = value;
                RaisePropertyChanged(() => Current);
            }
        }

        private string _RedPhase;
        public string RedPhase
        {
            get { return _RedPhase; }
            set
            {
                if (string.Equals(_RedPhase, value, StringComparison.Ordinal))
                    return;

                _RedPhase = value;
                RaisePropertyChanged(() => RedPhase);
            }
        }

        private string _BluePhase;
        public string BluePhase
        {
            get { return _BluePhase; }
            set
            {
                if (string.Equals(_BluePhase, value, StringComparison.Ordinal))
                    return;

                _BluePhase = value;
                RaisePropertyChanged(() => BluePhase);
            }
        }

        private string _RedModulus;
        public string RedModulus
        {
            get { return _RedModulus; }
            set
            {
                if (string.Equals(_RedModulus, value, StringComparison.Ordinal))
                    return;

                _RedModulus = value;
                RaisePropertyChanged(() => RedModulus);
            }
        }

        private string _BlueModulus;
        public string BlueModulus
        {
            get { return _BlueModulus; }
            set
            {
                if (string.Equals(_BlueModulus, value, StringComparison.Ordinal))
                    return;

                _BlueModulus = value;
                RaisePropertyChanged(() => BlueModulus);
            }
        }

        private string _PT100;
        public string PT100
        {
            get { return _PT100; }
            set
            {
                if (string.Equals(_PT100, value, StringComparison.Ordinal))
                    return;

                _PT100 = value;
                RaisePropertyChanged(() => PT100);
            }
        }

        private string _PO;
        public string PO
        {
            get { return _PO; }
            set
            {
                if (string.Equals(_PO, value, StringComparison.Ordinal))
                    return;

                _PO = value;
                RaisePropertyChanged(() => PO);
            }
        }

        private string _RTDA;
        public string RTDA
        {
            get { return _RTDA; }
            set
            {
                if (string.Equals(_RTDA, value, StringComparison.Ordinal))
                    return;

                _RTDA = value;
                RaisePropertyChanged(() => RTDA);
            }
        }

        private string _RTDB;
        public string RTDB
        {
            get { return _RTDB; }
            set
            {
                if (string.Equals(_RTDB, value, StringComparison.Ordinal))
                    return;

                _RTDB = value;
                RaisePropertyChanged(() => RTDB);
            }
        }

        private string _RTD_D0;
        public string RTD_D0
        {
            get { return _RTD_D0; }
            set
            {
                if (string.Equals(_RTD_D0, value, StringComparison.Ordinal))
                    return;

                _RTD_D0 = value;
                RaisePropertyChanged(() => RTD_D0);
            }
        }

        private string _KT0;
        public string KT0
        {
            get { return _KT0; }
            set
            {
                if (string.Equals(_KT0, value, StringComparison.Ordinal))
                    return;

                _KT0 = value;
                RaisePropertyChanged(() => KT0);
            }
        }

        private string _KT1;
        public string KT1
        {
            get { return _KT1; }
            set
            {
                if (string.Equals(_KT1, value, StringComparison.Ordinal))
                    return;

                _KT1 = value;
                RaisePropertyChanged(() => KT1);
            }
        }

        private string _TaoPDT0;
        public string TaoPDT0
        {
            get { return _TaoPDT0; }
            set
            {
                if (string.Equals(_TaoPDT0, value, StringComparison.Ordinal))
                    return;

                _TaoPDT0 = value;
                RaisePropertyChanged(() => TaoPDT0);
            }
        }

        private string _TaoPDT1;
        public string TaoPDT1
        {
            get { return _TaoPDT1; }
            set
            {
                if (string.Equals(_TaoPDT1, value, StringComparison.Ordinal))
                    return;

                _TaoPDT1 = value;
                RaisePropertyChanged(() => TaoPDT1);
            }
        }

        private string _Tao0T0;
        public string Tao0T0
        {
            get { return _Tao0T0; }
            set
            {
                if (string.Equals(_Tao0T0, value, StringComparison.Ordinal))
                    return;

                _Tao0T0 = value;
                RaisePropertyChanged(() => Tao0T0);
            }
        }

        private string _Tao0T1;
        public string Tao0T1
        {
            get { return _Tao0T1; }
            set
            {
                if (string.Equals(_Tao0T1, value, StringComparison.Ordinal))
                    return;

                _Tao0T1 = value;
                RaisePropertyChanged(() => Tao0T1);
            }
        }

        private string _Humi;
        public string Humi
        {
            get { return _Humi; }
            set
            {
                if (string.Equals(_Humi, value, StringComparison.Ordinal))
                    return;

                _Humi = value;
                RaisePropertyChanged(() => Humi);
            }
        }

        /// <summary>
        /// Compared with ==. A NaN read from the registers never equals the stored NaN, so it
        /// re-raises the notification on every load.
        /// </summary>
        private float _DOSTD;
        public float DOSTD
        {
            get { return _DOSTD; }
            set
            {
                if (_DOSTD == value)
                    return;

                _DOSTD = value;
                RaisePropertyChanged(() => DOSTD);
            }
        }

        private string _Temperature;
        public string Temperature
        {
            get { return _Temperature; }
            set
            {
                if (string.Equals(_Temperature, value, StringComparison.Ordinal))
                    return;

                _Temperature = value;
                RaisePropertyChanged(() => Temperature);
            }
        }

        private string _PresValue;
        public string PresValue
        {
            get { return _PresValue; }
            set
            {
                if (string.Equals(_PresValue, value, StringComparison.Ordinal))
                    return;

                _PresValue = value;
                RaisePropertyChanged(() => PresValue);
            }
        }

        private string _ppm_offset;
        public string ppm_offset
        {
            get { return _ppm_offset; }
            set
            {
                if (string.Equals(_ppm_offset, value, StringComparison.Ordinal))
                    return;

                _ppm_offset = value;
                RaisePropertyChanged(() => ppm_offset);
            }
        }

        private string _BlueT;
        public string BlueT
        {
            get { return _BlueT; }
            set
            {
                if (string.Equals(_BlueT, value, StringComparison.Ordinal))
                    return;

                _BlueT = value;
                RaisePropertyChanged(() => BlueT);
            }
        }

        /// <summary>
        /// Hides the base property with a cast, so every read here uses the probe-specific master.
        /// It throws InvalidCastException if the base master is of another type.
        /// </summary>
        public new ProbeModbusMaster ModbusRtuMaster
        {
            get { return (ProbeModbusMaster)base.ModbusRtuMaster; }
        }

        /// <summary>
        /// Requests run one after another, each await finishing before the next is sent. A failed
        /// read throws out of the method, leaving properties assigned before it updated and the
        /// rest at their previous values.
        /// </summary>
        public async override System.Threading.Tasks.Task LoadDiagnosisAsync()
        {
            const ushort start = 44000;
            // The inclusive range 44000 to 44009 gives num = 10, and indexes 0 to 9 below consume
            // all ten floats.
            const ushort num = 44009 - 44000 + 1;
            float[] floats = await ModbusRtuMaster.ReadMultipleFloats(start, num);
            RTDA = floats[0].ToString("F3");
            RTDB = floats[1].ToString("F3");
            RTD_D0 = floats[2].ToString("F3");
            KT0 = floats[3].ToString("F6");
            KT1 = floats[4].ToString("F6");
            TaoPDT0 = floats[5].ToString("F6");
            TaoPDT1 = floats[6].ToString("F6");
            Tao0T0 = floats[7].ToString("F6");
            Tao0T1 = floats[8].ToString("F6");
            Humi = floats[9].ToString("F3");

            const ushort start2 = 44049;
            // num2 = 1, a single float that becomes ppm_offset unless the ST774 branch overwrites
            // it.
            const ushort num2 = 44049 - 44049 + 1;
            floats = await ModbusRtuMaster.ReadMultipleFloats(start2, num2);
            ppm_offset = floats[0].ToString("F6");

            const ushort start3 = 46000;
            // num3 = 46041 - 46000 + 1 = 42 raw registers, indexed 0 to 41 below.
            const ushort num3 = 46041 - 46000 + 1;
            var response = await ModbusRtuMaster.ReadMultipleRegisters(start3, num3);
            // ModbusUtility.GetSingle and GetUInt32 take the high-order word first, so each pair
            // passes the odd index before the even one. For example, registers 0 and 1 form
            // RedPhase with register 1 as the high word. Several registers in the block are not
            // decoded.
            RedPhase = ModbusUtility.GetSingle(response[1], response[0]).ToString("F2");
            BluePhase = ModbusUtility.GetSingle(response[3], response[2]).ToString("F2");
            Temperature = ModbusUtility.GetSingle(response[9], response[8]).ToString("F2");
            DO = ModbusUtility.GetSingle(response[11], response[10]).ToString("F2");
            PresValue = ModbusUtility.GetSingle(response[13], response[12]).ToString("F2");
            PT100 = ModbusUtility.GetSingle(response[15], response[14]).ToString("F2");
            BlueT = ModbusUtility.GetSingle(response[17], response[16]).ToString("F2");
            // The moduli and PO are decoded as unsigned 32-bit integers rather than floats and
            // printed without decimals. That text is what DoCleanlinessCheckAsync parses for
            // BlueModulus.
            RedModulus = ModbusUtility.GetUInt32(response[21], response[20]).ToString("0");
            BlueModulus = ModbusUtility.GetUInt32(response[23], response[22]).ToString("0");
            PO = (ModbusUtility.GetUInt32(response[31], response[30])).ToString();
            Current = ModbusUtility.GetSingle(response[37], response[36]).ToString("F2");
            // Kept as a raw float, so it is not rounded to two decimals like its neighbours.
            DOSTD = ModbusUtility.GetSingle(response[41], response[40]);
            // For ST774 an extra one-float read replaces ppm_offset. Current is replaced by a
            // float decoded from registers 22 and 23 of the 46000 block.
            if (ProductId == ProductId.ST774)
            {
                const ushort start4 = 48028;
                // num4 = 1. This read comes last, so its value is the ppm_offset left in place.
                const ushort num4 = 48028 - 48028 + 1;
                floats = await ModbusRtuMaster.ReadMultipleFloats(start4, num4);
                ppm_offset = floats[0].ToString("F6");

                Current = ModbusUtility.GetSingle(response[23], response[22]).ToString("F2");
            }
        }
    }
    /// <summary>
	/// Product identifier extension.
	/// </summary>
	public static class ProductIdPromptExtension
    {
        /// <summary>
        /// Returns <see cref="PromptConfig" /> of specified product identifier,
        /// or <c>null</c> if parameter is not defined for the product.
        /// </summary>
        /// <remarks>
        /// The sensitivity validity checking is performed when the user changes the input value.
        /// <param name="id">Product identifier</param>
        /// <param name="isValid">
        /// Sensitivity validity checking delegate<br /> 
        /// &lt;parameter name="sensitivity"&gt;Value to be validity checked&lt;/parameter&gt;<br />
        /// &lt;returns&gt;<c>true</c> if valid<c>false</c> otherwise&lt;/returns&gt;
        /// </param>
        /// </remarks>
        public static PromptConfig GetPromptConfig(this ProductId id, string param, Predicate<short> isValid)
        {
            // Only DissolvedOxygen has a prompt. Every other product id falls to default and gets
            // null, which callers must handle.
            switch (id)
            {
                case ProductId.DissolvedOxygen:
                    // The platform string "Android" selects a decimal keyboard, and any other
                    // value uses the default input type. Validation runs on each text change, not
                    // only when OK is pressed.
                    return new PromptConfig
                    {
                        IsCancellable = true,
                        OkText = Resources.Resources.ST500Calibration_Dialog_ZeroConfirmButtonText,
                        InputType = (param == "Android" ? InputType.DecimalNumber : InputType.Default),
                        Title = Resources.Resources.G_Calibration,
                        Message = Resources.Resources.ProductIdExtension_Prompt_Message,
                        OnTextChanged = arg =>
                        {
                            // Null text marks the input invalid. Otherwise Convert.ToInt16 parses
                            // with the current culture: "25" is passed to isValid, "2.5" and an
                            // empty string throw FormatException, and "40000" exceeds 32767 and
                            // throws OverflowException. Both exceptions are caught and mark the
                            // input invalid, while exceptions thrown by isValid itself are not
                            // caught.
                            if (arg.Value != null)
                            {
                                try
                                {
                                    short value = Convert.ToInt16(arg.Value);
                                    arg.IsValid = isValid(value);
                                }
                                catch (Exception ex) when (ex is FormatException || ex is OverflowException)
                                {
                                    arg.IsValid = false;
                                }
                            }
                            else
                                arg.IsValid = false;
                        }
                    };
                default:
                    return null;
            }
        }

    }
}
