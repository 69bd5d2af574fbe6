/*
 * Runs the calibration page for a family of probes over Modbus. The constructor turns the
 * ProductId and firmware version into bool flags, which tell the view which calibration buttons to
 * show. Each bound command runs one async routine: zero, 20 mA span, process calibration, factory
 * restore, LED or sensitivity adjustment, 20 mA adjustment, or auto setup. Most routines run in
 * the same order: pause live value reading, confirm or prompt through IUserDialogs, read or write
 * registers through the ST500ModbusBleMaster view of the base master, show the outcome, wait 4 s,
 * then resume reading. Slope prompts come from GetPromptConfig, whose input validator calls
 * IsCalibrationValid with the same param string ("High", "Mid", or anything else for low), so
 * product branches added to one usually need a matching branch in the other.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using MvvmCross;
using MvvmCross.Commands;
using System.Windows.Input;
using torsaTix.Modbus;
using torsaTix.Model;
using torsaTix.Core.Resources;
using MvvmCross.Plugin.File;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.Annotations;
using ReactiveUI;
using Xamarin.Essentials;
using System.Drawing;
using Size = Xamarin.Forms.Size;
using torsaTix.Shared;

namespace torsaTix.Core.ViewModels
{
    /// <summary>
    /// Tells the MvvmCross linker to keep every member, since the view reaches these properties and
    /// commands only by reflection-based binding.
    /// </summary>
    [MvvmCross.Preserve(AllMembers = true)]
    public class ST500Calibration : ProbeCalibration
    {

        /// <summary>
        /// Starts false and is changed only by StartTab; DoRestoreFactoryParamAsync reads it to
        /// pick the register sequence for a factory restore.
        /// </summary>
        private bool Is588Platform;
        /// <summary>
        /// Shown as the confirmation text in AutoSetupMobile before auto setup starts.
        /// </summary>
        public String SuretoAutoSetup = Resources.Resources.ST500Calibration_SuretoAutoSetup;
        public String AdjSen = Resources.Resources.G_Adjust_Sen_Msg;

        /// <summary>
        /// Holds the same ble master passed to the base constructor, typed for the raw
        /// SendDataAsync call in StartTab; register reads and writes elsewhere go through the
        /// ModbusRtuMaster property instead.
        /// </summary>
        protected ModbusRtuMaster Master;
        private bool _IsAutoSetupEnabled;

        /// <summary>
        /// Every flag property below follows this pattern: the setter returns early on an equal
        /// value, so a binding hears PropertyChanged only when the flag really changes.
        /// </summary>
        public bool IsAutoSetupEnabled
        {
            get { return this._IsAutoSetupEnabled; }
            set
            {
                if (this._IsAutoSetupEnabled == value)
                    return;

                this._IsAutoSetupEnabled = value;
                this.RaisePropertyChanged(() => this.IsAutoSetupEnabled);
            }
        }

        private bool _Span20mAEnable;

        public bool Span20mAEnable
        {
            get { return this._Span20mAEnable; }
            set
            {
                if (this._Span20mAEnable == value)
                    return;

                this._Span20mAEnable = value;
                this.RaisePropertyChanged(() => this.Span20mAEnable);
            }
        }

        private bool _RestoreFatcoryButtonVisible = true;

        public bool RestoreFatcoryButtonVisible
        {
            get { return this._RestoreFatcoryButtonVisible; }
            set
            {
                if (this._RestoreFatcoryButtonVisible == value)
                    return;

                this._RestoreFatcoryButtonVisible = value;
                this.RaisePropertyChanged(() => this.RestoreFatcoryButtonVisible);
            }
        }


        private bool _IsProcessEnabled;

        public bool IsProcessEnabled
        {
            get { return this._IsProcessEnabled; }
            set
            {
                if (this._IsProcessEnabled == value)
                    return;
                this._IsProcessEnabled = value;
                this.RaisePropertyChanged(() => this.IsProcessEnabled);
            }
        }
        private bool _IsHighSlopeEnabled;

        public bool IsHighSlopeEnabled
        {
            get { return this._IsHighSlopeEnabled; }
            set
            {
                if (this._IsHighSlopeEnabled == value)
                    return;

                this._IsHighSlopeEnabled = value;
                this.RaisePropertyChanged(() => this.IsHighSlopeEnabled);
            }
        }
        private bool _IsMidSlopeEnabled;

        public bool IsMidSlopeEnabled
        {
            get { return this._IsMidSlopeEnabled; }
            set
            {
                if (this._IsMidSlopeEnabled == value)
                    return;

                this._IsMidSlopeEnabled = value;
                this.RaisePropertyChanged(() => this.IsMidSlopeEnabled);
            }
        }

        private bool _IsLowSlopeEnabled;

        public bool IsLowSlopeEnabled
        {
            get { return this._IsLowSlopeEnabled; }
            set
            {
                if (this._IsLowSlopeEnabled == value)
                    return;

                this._IsLowSlopeEnabled = value;
                this.RaisePropertyChanged(() => this.IsLowSlopeEnabled);
            }
        }

        private bool _IsZeroCalibEnable = true;

        public bool IsZeroCalibEnable
        {
            get { return this._IsZeroCalibEnable; }
            set
            {
                if (this._IsZeroCalibEnable == value)
                    return;

                this._IsZeroCalibEnable = value;
                this.RaisePropertyChanged(() => this.IsZeroCalibEnable);
            }
        }
        private bool _IsNormalSlopeCalibEnable = true;

        public bool IsNormalSlopeCalibEnable
        {
            get { return this._IsNormalSlopeCalibEnable; }
            set
            {
                if (this._IsNormalSlopeCalibEnable == value)
                    return;

                this._IsNormalSlopeCalibEnable = value;
                this.RaisePropertyChanged(() => this.IsNormalSlopeCalibEnable);
            }
        }


        private bool _IsAdjSenEnabled;

        public bool IsAdjSenEnabled
        {
            get { return this._IsAdjSenEnabled; }
            set
            {
                if (this._IsAdjSenEnabled == value)
                    return;

                this._IsAdjSenEnabled = value;
                this.RaisePropertyChanged(() => this.IsAdjSenEnabled);
            }
        }

        private bool _IsAdjLedEnabled;

        public bool IsAdjLedEnabled
        {
            get { return this._IsAdjLedEnabled; }
            set
            {
                if (this._IsAdjLedEnabled == value)
                    return;

                this._IsAdjLedEnabled = value;
                this.RaisePropertyChanged(() => this.IsAdjLedEnabled);
            }
        }
        private bool _IsAdj20mA;

        public bool IsAdj20mA
        {
            get { return this._IsAdj20mA; }
            set
            {
                if (this._IsAdj20mA == value)
                    return;

                this._IsAdj20mA = value;
                this.RaisePropertyChanged(() => this.IsAdj20mA);
            }
        }

        /// <summary>
        /// Hides the base property with a direct cast of base.ModbusRtuMaster, so any master of
        /// another type throws InvalidCastException here, while a null master comes back as null,
        /// which the null checks in the zero, process and restore routines rely on.
        /// </summary>
        public ST500ModbusBleMaster ModbusRtuMaster
        {
            get
            {
                return (ST500ModbusBleMaster)base.ModbusRtuMaster;
            }
        }


        /// <summary>
        /// Assigned once in the constructor from AutoSetupMobile; the setter's Equals check avoids
        /// a PropertyChanged when the same command is set again.
        /// </summary>
        private ReactiveCommand _AutoSetupCommand;

        public ReactiveCommand AutoSetupCommand
        {
            get { return this._AutoSetupCommand; }
            set
            {
                if (Equals(this._AutoSetupCommand, value))
                    return;

                this._AutoSetupCommand = value;
                this.RaisePropertyChanged(() => this.AutoSetupCommand);
            }
        }

        /// <summary>
        /// Each get builds a new MvxCommand, so the view receives a fresh command object every time
        /// it reads the property; the same holds for the other command getters below.
        /// </summary>
        public ICommand ZeroCommand
        {
            get
            {
                return new MvxCommand(DoZeroCalibrationAsync);
            }
        }


        public ICommand Span20mACommand
        {
            get
            {
                return new MvxCommand(DoSpan20mAAsync);
            }
        }

        public ICommand RestoreFatcoryCommand
        {
            get
            {
                return new MvxCommand(DoRestoreFactoryParamAsync);
            }
        }

        public ICommand AdjLedCommand
        {
            get
            {
                return new MvxCommand(DoAdjLedAsync);
            }
        }
        public ICommand Adjsut20mA
        {
            get
            {
                return new MvxCommand(DoAdj20mAAsync);
            }
        }
        public ICommand OpenTutorialCommand
        {
            get
            {
                return new MvxCommand(this.OpenTutorialAsync);
            }
        }
        public ICommand ProcessCommand
        {
            get
            {
                return new MvxCommand(this.ProcessCalibrationAsync);
            }
        }

        /// <summary>
        /// Opens a fixed tutorial page in the platform's preferred in-app browser, with the title
        /// shown and the toolbar and control colours set; nothing is returned or awaited by the
        /// caller, since the method is async void.
        /// </summary>
        public async void OpenTutorialAsync()
        {
            await Xamarin.Essentials.Browser.OpenAsync("http://tutorials.example/demo.html", new BrowserLaunchOptions
            {
                LaunchMode = BrowserLaunchMode.SystemPreferred,
                TitleMode = BrowserTitleMode.Show,
                PreferredToolbarColor = System.Drawing.Color.Blue,
                PreferredControlColor = System.Drawing.Color.Violet
            });
        }

        /// <summary>
        /// Sets up the commands and then derives every visibility flag from ProductId; the flags
        /// are computed in an order where some reuse earlier ones.
        /// </summary>
        public ST500Calibration(ProbeModbusMaster ble, DevicePageParameter param) : base(ble, param)
        {
            // CreateFromTask wraps AutoSetupMobile so the command stays busy until the whole
            // confirm, progress and toast sequence finishes.
            this.AutoSetupCommand = ReactiveCommand.CreateFromTask(this.AutoSetupMobile);

            // The restore button shows for every product except the nine listed here.
            RestoreFatcoryButtonVisible = (ProductId != ProductId.HM020) &&
                                          (ProductId != ProductId.HM060) &&
                                          (ProductId != ProductId.HW201) &&
                                          (ProductId != ProductId.ST525) &&
                                          (ProductId != ProductId.HM081) &&
                                          (ProductId != ProductId.PTSA10) &&
                                          (ProductId != ProductId.ST565) &&
                                          (ProductId != ProductId.TA625) &&
                                          (ProductId != ProductId.PTSA20);
            // Auto setup availability is decided entirely by the extension method for this
            // ProductId.
            IsAutoSetupEnabled = ProductIdExtension.IsAutoSetupEnabled(ProductId);
            // Because && short-circuits, param.FwVersion is parsed only for ST730 and ST730S; for
            // those two it must be a decimal integer string or Int32.Parse throws. For example,
            // "61" enables process calibration and "60" does not.
            IsProcessEnabled = (ProductId == ProductId.ST730 || ProductId == ProductId.ST730S) && Int32.Parse(param.FwVersion) > 60;
            // Includes IsProcessEnabled, so that flag must already be set by the line above; an
            // ST730 with firmware above 60 therefore also gets the high slope button.
            IsHighSlopeEnabled = (ProductId == ProductId.ST735 ||
                                  ProductId == ProductId.ST565T ||
                                  ProductId == ProductId.HM120T ||
                                  ProductId == ProductId.ST570TS ||
                                  ProductId == ProductId.ST560T ||
                                  ProductId == ProductId.ST731 ||
                                  IsProcessEnabled);

            // Mid slope is offered only to the five multi-range products listed, which also appear
            // in the high and low lists.
            IsMidSlopeEnabled = (ProductId == ProductId.ST735 ||
                                  ProductId == ProductId.ST565T ||
                                  ProductId == ProductId.HM120T ||
                                  ProductId == ProductId.ST570TS ||
                                  ProductId == ProductId.ST560T);
            // Low slope covers the same five products as mid slope, plus ST731, which has high and
            // low but no mid.
            IsLowSlopeEnabled = (ProductId == ProductId.ST735 ||
                                 ProductId == ProductId.ST565T ||
                                 ProductId == ProductId.HM120T ||
                                 ProductId == ProductId.ST570TS ||
                                 ProductId == ProductId.ST560T ||
                                 ProductId == ProductId.ST731);

            // Zero calibration is hidden for the four multi-range products that instead calibrate
            // by low, mid and high slopes.
            IsZeroCalibEnable = (ProductId != ProductId.ST565T &&
                                 ProductId != ProductId.HM120T &&
                                 ProductId != ProductId.ST570TS &&
                                 ProductId != ProductId.ST560T);

            // Reuses IsZeroCalibEnable, so it must come after it; normal slope is hidden wherever
            // zero is hidden, and also for ST731 and ST735.
            IsNormalSlopeCalibEnable = (IsZeroCalibEnable &&
                                       ProductId != ProductId.ST731 &&
                                       ProductId != ProductId.ST735
                                       );

            // HW201 gets both the LED and sensitivity buttons, HM610Ex only the LED one.
            IsAdjLedEnabled = (ProductId == ProductId.HW201 || ProductId == ProductId.HM610Ex);
            IsAdjSenEnabled = (ProductId == ProductId.HW201);

            // Only HM920 gets the 20 mA adjustment button, while the 20 mA span button starts
            // enabled for every product.
            IsAdj20mA = (ProductId == ProductId.HM920);
            Span20mAEnable = true;

            // The master's system data is read right after the assignment, so ble must already
            // carry its OriginalProductId here.
            this.Master = ble;
            // Goes by OriginalProductId rather than ProductId, so an HM730 loses the span button
            // whatever product it currently reports.
            if (this.Master.system.OriginalProductId == ProductId.HM730)
            {
                Span20mAEnable = false;
            }
        }

        /// <summary>
        /// Probes the device once when the tab opens, to find out which platform it runs on.
        /// </summary>
        public override async Task StartTab()
        {
            try
            {
                // A non-null reply to function code 0x67 marks the device as not the 588 platform;
                // a null reply leaves Is588Platform as it was.
                var data = await Master.SendDataAsync(0x67, 0, 0, null);
                if (data != null)
                {
                    Is588Platform = false;
                }

            }
            catch (Exception ex)
            {
                // Any exception from the probe, such as a timeout or an error reply, is taken to
                // mean the 588 platform.
                Is588Platform = true;
            }
        }


        /// <summary>
        /// Builds the slope prompt: the defaults are a generic slope message and title with
        /// placeholder "100", then a generic message from GetCalMessage if there is one, then at
        /// most one product branch below that may overwrite the message, title and placeholder. The
        /// param string picks the range for products with several slopes: "High", "Mid", or
        /// anything else for low.
        /// </summary>
        protected override PromptConfig GetPromptConfig(String param)
        {
            String Message = Resources.Resources.HM1500Calibration_Prompt_SlopeST500Message;
            String Title = Resources.Resources.G_SlopeCalibration;
            String Placeholder = "100";

           // Applied before the product branches, so a matching branch below replaces this
           // message, while products with no branch keep it.
           var message = ProductId.GetCalMessage();
            if (!string.IsNullOrEmpty(message))
            {
               Message = message;
            }

            // Most branches fill the message template with the product's upper range and unit from
            // ProductIdExtension, so the shown range follows the product tables rather than fixed
            // text.
            if (ProductId == ProductId.HM020)
            {
                Message = String.Format(Resources.Resources.HM1500Calibration_Prompt_SlopeHM600Message, ProductIdExtension.GetUpperRange(ProductId), ProductIdExtension.GetUnit(ProductId));
            }
            else if (ProductId == ProductId.HM060)
            {
                Message = String.Format(Resources.Resources.HM1500Calibration_Prompt_SlopeHM610Message, ProductIdExtension.GetUpperRange(ProductId), ProductIdExtension.GetUnit(ProductId));
            }
            else if (ProductId == ProductId.HM081 || ProductId == ProductId.PTSA10)
            {
                // HM081 and PTSA10 share a placeholder of "20", while PTSA20 below uses "50"; both
                // fill the template with the literal "PTSA".
                Message = String.Format(Resources.Resources.HM1500Calibration_Prompt_SlopeST500Message, "PTSA");
                Placeholder = "20";
            }

            else if (ProductId == ProductId.PTSA20)
            {
                Message = String.Format(Resources.Resources.HM1500Calibration_Prompt_SlopeST500Message, "PTSA");
                Placeholder = "50";
            }
            else if (ProductId == ProductId.HW201)
            {
                Message = String.Format(Resources.Resources.HM1500Calibration_Prompt_SlopeHW201Message);
                Placeholder = "100";
            }
            else if (ProductIdExtension.IsHM5xx(ProductId))
            {
                Message = String.Format(Resources.Resources.ST500Calibration_Prompt_SlopeHM5xxMessage, ProductIdExtension.GetUpperRange(ProductId), ProductIdExtension.GetUnit(ProductId));
            }
            else if (ProductId == ProductId.HM850N)
            {
                Message = String.Format(Resources.Resources.HM1500Calibration_Prompt_SlopeEM500Message, ProductIdExtension.GetUpperRange(ProductId), ProductIdExtension.GetUnit(ProductId));
            }
            else if (ProductIdExtension.IsSt525X(ProductId))
            {
                Message = String.Format(Resources.Resources.HM1500Calibration_Prompt_SlopeST525XMessage, ProductIdExtension.GetUpperRange(ProductId), ProductIdExtension.GetUnit(ProductId));
            }
            else if (ProductId == ProductId.ST565 || ProductId == ProductId.TA625)
            {
                Message = String.Format(Resources.Resources.HM1500Calibration_Prompt_SlopeST565Message, ProductIdExtension.GetUpperRange(ProductId), ProductIdExtension.GetUnit(ProductId));
            }
            else if (ProductId == ProductId.ST590)
            {
                Message = Resources.Resources.ST590Calibration_Prompt_SlopeST590Message;
            }
            else if (ProductId == ProductId.HM150 || ProductId == ProductIdExtension.GetProductId(0xc42b))
            {
                Message = String.Format(Resources.Resources.HM1500Calibration_Prompt_SlopeST600_604Message, ProductIdExtension.GetUpperRange(ProductId), ProductIdExtension.GetUnit(ProductId));
            }
            else if (ProductId == ProductId.HM160)
            {
                Message = String.Format(Resources.Resources.HM1500Calibration_Prompt_SlopeST601Message, ProductIdExtension.GetUpperRange(ProductId), ProductIdExtension.GetUnit(ProductId));
            }
            else if (ProductId == ProductId.ST730 || ProductId == ProductId.ST730S)
            {
                // For ST730 and ST730S, "High" has its own text, and IsLaster picks the low-slope
                // text; every other call gets the normal slope text under the OK-text title.
                if (param == "High")
                {
                    Title = Resources.Resources.HM1500Calibration_Prompt_HighSlopeST735Title;
                    Message = Resources.Resources.HM1500Calibration_Prompt_HighSlopeST730SSMessage;
                }
                else if (IsLaster) // low slope
                {
                    // The title is taken from the ST731 low-slope resource, although the product
                    // here is ST730 or ST730S.
                    Message = Resources.Resources.HM1500Calibration_Prompt_LowSlopeST730SSMessage;
                    Title = Resources.Resources.HM1500Calibration_Prompt_LowSlopeST731Title;
                }
                else
                {
                    Message = Resources.Resources.HM1500Calibration_Prompt_SlopeST730SSMessage;
                    Title = Resources.Resources.HM1500Calibration_Prompt_OkText;
                }
            }
            else if (ProductId == ProductId.ST726 ||
                     ProductId == ProductId.ST700 ||
                     ProductId == ProductId.ST701P ||
                     ProductId == ProductId.HD741DO)
            {
                Message = String.Format(Resources.Resources.HM1500Calibration_Prompt_SlopeST730Message, ProductIdExtension.GetUpperRange(ProductId), ProductIdExtension.GetUnit(ProductId));
            }
            else if (ProductId == ProductId.ST731)
            {
                if (param == "High")
                {
                    Title = Resources.Resources.HM1500Calibration_Prompt_HighSlopeST731Title;
                    Message = Resources.Resources.HM1500Calibration_Prompt_HighSlopeST731Message;
                }
                else
                {
                    Message = Resources.Resources.HM1500Calibration_Prompt_LowSlopeST731Message;
                    Title = Resources.Resources.HM1500Calibration_Prompt_LowSlopeST731Title;
                }
            }
            else if (ProductId == ProductId.ST735)
            {
                if (param == "Mid")
                {
                    Message = Resources.Resources.HM1500Calibration_Prompt_MidSlopeST735Message;
                    Title = Resources.Resources.HM1500Calibration_Prompt_MidSlopeST735Title;
                }
                else if (param == "High")
                {
                    Message = Resources.Resources.HM1500Calibration_Prompt_HighSlopeST735Message;
                    Title = Resources.Resources.HM1500Calibration_Prompt_HighSlopeST735Title;
                }
                else
                {
                    Message = Resources.Resources.HM1500Calibration_Prompt_LowSlopeST735Message;
                    Title = Resources.Resources.HM1500Calibration_Prompt_LowSlopeST735Title;
                }
            }
            else if (ProductId == ProductId.HM120T ||
                     ProductId == ProductId.ST560T)
            {
                if (param == "Mid")
                {
                    Message = Resources.Resources.ST500Calibration_Prompt_MidSlopeLT737Message;
                    Title = Resources.Resources.HM1500Calibration_Prompt_MidSlopeST735Title;
                    Placeholder = "1.01 - 2";
                }
                else if (param == "High")
                {
                    Message = Resources.Resources.ST500Calibration_Prompt_HighSlopeLT737Message;
                    Title = Resources.Resources.HM1500Calibration_Prompt_HighSlopeST735Title;
                    Placeholder = "3 - 5";
                }
                else
                {
                    Message = Resources.Resources.ST500Calibration_Prompt_LowSlopeLT737Message;
                    Title = Resources.Resources.HM1500Calibration_Prompt_LowSlopeST735Title;
                    Placeholder = "0.01 - 0.2";
                }
            }
            else if (ProductId == ProductId.ST565T ||
                     ProductId == ProductId.ST570TS)
            {
                if (param == "Mid")
                {
                    Message = Resources.Resources.ST500Calibration_Prompt_MidSlopeLT739Message;
                    Title = Resources.Resources.HM1500Calibration_Prompt_MidSlopeST735Title;
                    Placeholder = "5.01 - 10.0";
                    // FwVersion is parsed as a decimal string and compared with hex constants:
                    // 0x40 is 64 and 0x67 is 103. For example, "70" gives Message1 with "5.01-12",
                    // while "110" goes on to Message2 with "5 - 12".
                    if (Int32.Parse(FwVersion) >= 0x40)
                    {
                        Message = Resources.Resources.ST500Calibration_Prompt_MidSlopeLT739Message1;
                        Placeholder = "5.01-12";
                        if (Int32.Parse(FwVersion) >= 0x67)
                        {
                            Message = Resources.Resources.ST500Calibration_Prompt_MidSlopeLT739Message2;
                            Placeholder = "5 - 12";
                        }
                    }
                }
                else if (param == "High")
                {
                    Message = Resources.Resources.ST500Calibration_Prompt_HighSlopeLT739Message;
                    Title = Resources.Resources.HM1500Calibration_Prompt_HighSlopeST735Title;
                    Placeholder = "20 - 40.0";
                }
                else
                {
                    Message = Resources.Resources.ST500Calibration_Prompt_LowSlopeLT739Message;
                    Title = Resources.Resources.HM1500Calibration_Prompt_LowSlopeST735Title;
                    Placeholder = "0.01 - 0.2";
                    // Firmware 64 or later widens the low slope placeholder from "0.01 - 0.2" to
                    // "0 - 5", which matches the low-slope ranges in IsCalibrationValid.
                    if (Int32.Parse(FwVersion) >= 0x40)
                    {
                        Message = Resources.Resources.ST500Calibration_Prompt_LowSlopeLT739Message1;
                        Placeholder = "0 - 5";
                    }
                }
            }
            else if (ProductId == ProductId.HM120 ||
                     ProductId == ProductId.HD740DO)
            {
                Message = Resources.Resources.HM1500Calibration_Prompt_SlopeHM1500Message;
                Title = Resources.Resources.G_SlopeCalibration;
            }

            // Decimal input is allowed only for the listed products, whose ranges in
            // IsCalibrationValid need fractions; every other product gets whole-number input,
            // although the validator still parses it as a float.
            return new PromptConfig
            {
                IsCancellable = true,
                OkText = Resources.Resources.HM1500Calibration_Prompt_OkText,
                Placeholder = Placeholder,
                InputType = ProductIdExtension.IsSt525X(ProductId) || 
                            ProductId == ProductId.ST731 || 
                            ProductId == ProductId.HM150 || 
                            ProductId == ProductId.ST565T || 
                            ProductId == ProductId.HM120T || 
                            ProductId == ProductId.ST570TS || 
                            ProductId == ProductId.ST560T || 
                            ProductId == ProductIdExtension.GetProductId(0xc42b)
                    ? InputType.DecimalNumber 
                    : InputType.Number,
                Title = Title,
                Message = Message,
                OnTextChanged = arg =>
                {
                    // Runs on every keystroke: null or text that does not parse as a float
                    // disables OK, and otherwise IsCalibrationValid decides with the same param
                    // this prompt was built for.
                    if (arg.Value != null)
                    {
                        try
                        {
                            float ptsa;
                            if (Single.TryParse(arg.Value, out ptsa))
                            {
                                arg.IsValid = IsCalibrationValid(ptsa, param);
                            }
                            else
                            {
                                arg.IsValid = false;
                            }
                        }
                        catch (FormatException ex)
                        {
                            arg.IsValid = false;
                        }
                    }
                    else
                    {
                        arg.IsValid = false;
                    }
                }
            };
        }


        /// <summary>
        /// Prompts for the value reported at 20 mA and writes it to the device. Reading is paused
        /// from start to end, including when the user cancels, and resumes only after the 4 s wait.
        /// </summary>
        public async void DoSpan20mAAsync()
        {
            this.ToggleDeviceValueReading(false);

            var dialogs = Mvx.Resolve<IUserDialogs>();
            // The default limit is the product's upper range; inside the ST500 family, only the
            // HM5xx products, ST525, HM081, PTSA10 and PTSA20 keep it.
            var upperRange = ProductIdExtension.GetUpperRange(ProductId);
            if (ProductIdExtension.IsST500(ProductId))
            {
                if (ProductIdExtension.IsHM5xx(ProductId) ||
                    ProductId == ProductId.ST525 ||
                    ProductId == ProductId.HM081 ||
                    ProductId == ProductId.PTSA10 ||
                    ProductId == ProductId.PTSA20)
                {
                    upperRange = ProductIdExtension.GetUpperRange(ProductId);
                }
                else
                {
                    // Every other ST500-family product is capped at 600 in the prompt text and the
                    // validator, whatever its table range is.
                    upperRange = 600f;
                }
            }
            var result = await dialogs.PromptAsync(new PromptConfig
            {
                IsCancellable = true,
                OkText = Resources.Resources.ST500Calibration_Dialog_Set20mASpanOkText,
                InputType = InputType.DecimalNumber,
                Title = String.Format(Resources.Resources.ST500Calibration_Dialog_Set20mASpanTitle, ProductIdExtension.GetUnit(ProductId)),
                Message = String.Format(Resources.Resources.ST500Calibration_Dialog_Set20mASpanMessage, upperRange, ProductIdExtension.GetUnit(ProductId)),
                OnTextChanged = arg =>
                {
                    if (arg.Value != null)
                    {
                        try
                        {
                            var val = Convert.ToDouble(arg.Value);
                            arg.IsValid = (val > ProductIdExtension.GetLowerRange(ProductId) && val <= upperRange);
                        }
                        catch (FormatException ex)
                        {
                            arg.IsValid = false;
                        }
                    }
                    else
                    {
                        arg.IsValid = false;
                    }
                }
            });

            // Nothing is written when the prompt is cancelled; the delay and the resume below
            // still run.
            if (result.Ok)
            {
                bool Success;
                using (dialogs.Loading(Resources.Resources.ST500Calibration_Dialog_Set20mASpanLoadingText, onCancel: null,
                    cancelText: null, show: true, maskType: MaskType.Clear)) // show loading text
                {
                    // ST565, TA625 and HM920 get the value written as a float to their own
                    // registers, and CT915 gets it as a UInt16. These three branches report
                    // success once the write returns without throwing, with no read-back.
                    if (ProductId == ProductId.ST565 ||
                        ProductId == ProductId.TA625)
                    {
                        await this.ModbusRtuMaster.WriteMultipleRegisters(0x03EF, Convert.ToSingle(result.Value));
                        Success = true;
                    }
                    else if (ProductId == ProductId.HM920)
                    {
                        await this.ModbusRtuMaster.WriteMultipleRegisters(0xA7F9, Convert.ToSingle(result.Value));
                        Success = true;
                    }
                    else if (ProductId == ProductId.CT915)
                    {
                        // The cast truncates the fraction, so "12.7" is written as 12;
                        // Set20mASpanAsync below gets the same truncated value.
                        await this.ModbusRtuMaster.WriteMultipleRegisters(0xBB89, (UInt16)Convert.ToDouble(result.Value));
                        Success = true;
                    }
                    else
                        Success = await ModbusRtuMaster.Set20mASpanAsync((UInt16)Convert.ToDouble(result.Value));
                }
                // The outcome is shown with the zero-calibration success and failure strings.
                await dialogs.AlertAsync((Success ? Resources.Resources.ST500Calibration_Alert_ZeroSuccess : Resources.Resources.ST500Calibration_Alert_ZeroFail));
            }
            // The 4 s wait runs whether or not anything was written, before live reading is turned
            // back on.
            await Task.Delay(4000);//await 4 secs for after process

            this.ToggleDeviceValueReading(true);
        }


        /// <summary>
        /// Returns whether the entered slope value fits the range for this product and slope. The
        /// first product branch that matches wins, and ST735 with a param other than "Low" or
        /// "High" falls through to the family checks at the end.
        /// </summary>
        public bool IsCalibrationValid(Single ptsa, String param)
        {
            // ST731 splits at 2: high takes values above 2 and up to 10, and any other param takes
            // values above 0 and up to 2, so 2 is accepted only as low.
            if (ProductId == ProductId.ST731)
            {
                if (param == "High")
                {
                    return ptsa > 2f && ptsa <= 10f;
                }
                else
                {
                    return ptsa > 0f && ptsa <= 2f;
                }
            }
            else if (IsProcessEnabled)
            {
                // The process-enabled branch, for ST730 or ST730S with firmware above 60, comes
                // before the per-product branches. "High" takes (50, 100], IsLaster takes (0.001,
                // 5.1], and the normal slope takes (1, 100].
                if (param == "High")
                {
                    return ptsa > 50f && ptsa <= 100f;
                }
                // low slope in middle
                else if (IsLaster)
                {
                    return ptsa > 0.001 && ptsa <= 5.1;
                }
                else
                {
                    return ptsa > 1f && ptsa <= 100f;
                }
            }
            else if (ProductId == ProductId.HM120T ||
                     ProductId == ProductId.ST560T)
            {
                if (param == "Mid")
                {
                    return ptsa > 1f && ptsa <= 2f;
                }
                else if (param == "High")
                {
                    // Adds 0.01 to the upper range so a value typed at the table maximum is not
                    // rejected by float rounding; with an upper range of 5, the entry 5 passes.
                    return ptsa >= 3f && ptsa <= ProductIdExtension.GetUpperRange(ProductId) + 0.01;
                }
                else
                {
                    return ptsa >= 0f && ptsa < 0.2;
                }
            }
            else if (ProductId == ProductId.ST565T ||
                     ProductId == ProductId.ST570TS)
            {
                if (param == "Mid")
                {
                    // FwVersion must parse as a decimal integer here. Below 64 the mid range is
                    // (5, 10]; from 64 it widens to (5, 12]; from 103 it becomes [5, 12], so 5
                    // itself is accepted.
                    if (Int32.Parse(FwVersion) >= 0x40)
                    {
                        if (Int32.Parse(FwVersion) >= 0x67)
                        {
                            return ptsa >= 5f && ptsa <= 12f;
                        }
                        else
                        {
                            return ptsa > 5f && ptsa <= 12f;
                        }
                    }
                    else
                    {
                        return ptsa > 5f && ptsa <= 10f;
                    }
                }
                else if (param == "High")
                {
                    // High slope starts at 20 inclusive and allows 0.01 over the table's upper
                    // range.
                    return ptsa >= 20f && ptsa <= ProductIdExtension.GetUpperRange(ProductId) + 0.01;
                }
                else
                {
                    if (Int32.Parse(FwVersion) >= 0x40)
                    {
                        return ptsa >= 0f && ptsa <= 5f;
                    }
                    else
                    {
                        return ptsa >= 0f && ptsa < 0.2;
                    }
                }
            }
            else if (ProductId == ProductId.ST590)
            {
                return ptsa >= 0.01 && ptsa < ProductIdExtension.GetUpperRange(ProductId) + 0.01;
            }
            else if (ProductId == ProductId.HM150 ||
                     ProductId == ProductIdExtension.GetProductId(0xc42b))
            {
                // Allows up to 10% over range, exclusive: with an upper range of 100, 109.9 passes
                // and 110 fails.
                return ptsa >= 0.1 && ptsa < ProductIdExtension.GetUpperRange(ProductId) * 1.1;
            }
            else if (ProductId == ProductId.ST565 ||
                     ProductId == ProductId.TA625)
            {
                return ptsa >= 1f && ptsa <= 5f;
            }
            else if (ProductId == ProductId.ST735)
            {
                // ST735 low takes (1, 2000) and high takes (1500, upper range], so values between
                // 1500 and 2000 are accepted for both.
                if (param == "Low")
                {
                    return ptsa > 1 && ptsa < 2000;
                }
                else if (param == "High")
                {
                    return ptsa > 1500 && ptsa <= ProductIdExtension.GetUpperRange(ProductId);
                }
            }

            // The family checks at the end handle products with no branch above, and ST735 calls
            // whose param is neither "Low" nor "High".
            if (ProductIdExtension.IsHM5xx(ProductId))
            {
                return ptsa >= 1f && ptsa <= ProductIdExtension.GetUpperRange(ProductId) * 1.001f;
            }
            else if (ProductIdExtension.IsST500(ProductId) && ProductId != ProductId.HM650N && ProductId != ProductId.PTSA20 && ProductId != ProductId.HM081 && ProductId != ProductId.PTSA10)
            {
                // Most ST500-family products share a fixed [1, 300] range; HM650N, PTSA20, HM081
                // and PTSA10 instead go to the range-based check below, with 0.1% over the upper
                // range allowed.
                return ptsa >= 1 && ptsa <= 300f;
            }
            else
            {
                return ptsa >= 1 && ptsa <= ProductIdExtension.GetUpperRange(ProductId) * 1.001f;
            }

        }

        /// <summary>
        /// Asks for confirmation, runs the zero calibration on the device, and shows the result.
        /// Reading stays paused through the 4 s wait, whether or not the user confirmed.
        /// </summary>
        public async void DoZeroCalibrationAsync()
        {
            this.ToggleDeviceValueReading(false);

            var dialogs = Mvx.Resolve<IUserDialogs>();

            if (await dialogs.ConfirmAsync(Resources.Resources.ST500Calibration_Dialog_ZeroConfirmText,
                Resources.Resources.G_ZeroCalibration, Resources.Resources.ST500Calibration_Dialog_ZeroConfirmButtonText)) // confirm zero calibration
            {
                CalibrationResult result;
                using (dialogs.Loading(Resources.Resources.ST500Calibration_Dialog_ZeroLoadingText, onCancel: null,
                    cancelText: null, show: true, maskType: MaskType.Clear)) // show loading text
                {
                    // With no ST500 master, a failed CalibrationResult is built locally with code
                    // 0x03 instead of talking to the device.
                    if (ModbusRtuMaster != null)
                    {
                        result = await ModbusRtuMaster.ZeroCalibrateAsync();
                    }
                    else
                        result = new CalibrationResult(ProductId, 0x03);
                }

                // The title says success or failure; on failure the body carries the message held
                // by the CalibrationResult.
                await dialogs.AlertAsync((result.CalResult == CalResult.Success ? Resources.Resources.ST500Calibration_Alert_ZeroSuccess : Resources.Resources.ST500Calibration_Alert_ZeroFail),
                    (result.CalResult == CalResult.Success ? Resources.Resources.ST500Calibration_Alert_ZeroSuccess : result.Message));
            }
            await Task.Delay(4000);//await 4 secs for after process

            this.ToggleDeviceValueReading(true);
        }

        /// <summary>
        /// Asks for a turbidity value between 0 and 100 NTU, writes it to the device, then writes
        /// the command that starts process calibration.
        /// </summary>
        public async void ProcessCalibrationAsync()
        {
            this.ToggleDeviceValueReading(false);

            var dialogs = Mvx.Resolve<IUserDialogs>();
            var result = await dialogs.PromptAsync(new PromptConfig
            {
                IsCancellable = true,
                OkText = "Process Calibration",
                InputType = InputType.Number,
                Title = "Process Calibration",
                Message = "Put the probe into a solution with known turbidity (0 - 100 NTU).",
                Placeholder = "50",
                OnTextChanged = arg =>
                {
                    if (arg.Value != null)
                    {
                        try
                        {
                            var val = Convert.ToDouble(arg.Value);
                            arg.IsValid = (val > 0 && val <= 100);
                        }
                        catch (FormatException ex)
                        {
                            arg.IsValid = false;
                        }
                    }
                    else
                    {
                        arg.IsValid = false;
                    }
                }
            });

            if (result.Ok)
            {
                UInt16 processValue;
                // A value that does not parse as UInt16 leaves the method here, before the alert,
                // the delay and the resume below.
                if (!UInt16.TryParse(result.Text, out processValue))
                {
                    return;
                }
                ST588CalResult calResult;

                using (dialogs.Loading(Resources.Resources.ST500Calibration_Dialog_ZeroLoadingText, onCancel: null,
                    cancelText: null, show: true, maskType: MaskType.Clear)) // show loading text
                {
                    try
                    {
                        if (ModbusRtuMaster != null)
                        {
                            // The value goes to register 1049 as a float. The 100 ms delay
                            // separates it from the write of 6 to register 1024, so the value is
                            // in place before that second write.
                            await this.ModbusRtuMaster.WriteMultipleRegisters(1049, Convert.ToSingle(processValue));
                            await Task.Delay(100);
                            await this.ModbusRtuMaster.WriteMultipleRegisters(1024, 0x06);
                            calResult = ST588CalResult.Success;
                        }
                        else
                            calResult = ST588CalResult.ErrorFailed;
                    }
                    catch (TaskCanceledException ex)
                    {
                        // Only a TaskCanceledException is caught and logged as a failure; other
                        // exceptions from the writes are not handled here.
                        LogUtil.Info(ex.ToString());
                        calResult = ST588CalResult.ErrorFailed;
                    }
                }

                // On failure the title is the enum name of the result and the body is the generic
                // failure text.
                await dialogs.AlertAsync((calResult == ST588CalResult.Success ? Resources.Resources.ST500Calibration_Alert_ZeroSuccess : calResult.ToString()),
                    (calResult == ST588CalResult.Success ? Resources.Resources.ST500Calibration_Alert_ZeroSuccess : Resources.Resources.ST500Calibration_Alert_ZeroFail));
            }
            await Task.Delay(4000);//await 4 secs for after process

            this.ToggleDeviceValueReading(true);
        }

        /// <summary>
        /// Confirms, then restores factory parameters by one of three register sequences, chosen by
        /// platform and product, and shows the outcome. Reading is paused throughout and resumed
        /// after the 4 s wait.
        /// </summary>
        public async void DoRestoreFactoryParamAsync()
        {
            this.ToggleDeviceValueReading(false);

            var dialogs = Mvx.Resolve<IUserDialogs>();
            var result = await dialogs.ConfirmAsync(Resources.Resources.G_RestoreParamMessage, Resources.Resources.G_Restore_Factory_Param,
                Resources.Resources.G_OK);
            if (result)
            {
                // Needs both the product to be in the 500-to-588 set and StartTab to have found
                // the 588 platform; otherwise the product checks below decide.
                if (ProductIdExtension.Is500TO588Platform(ProductId) && Is588Platform)
                {
                    bool bSuccess;
                    using (dialogs.Loading(Resources.Resources.G_Restore_Factory_Param, null, null, true, MaskType.Clear))
                    {
                        // Writes 103 to two registers 100 ms apart, then reads one status
                        // register; success is exactly the value 517 coming back.
                        await this.ModbusRtuMaster.WriteMultipleRegisters(0xa04f, 103);
                        await Task.Delay(100);
                        await this.ModbusRtuMaster.WriteMultipleRegisters(0xa7fd, 103);
                        await Task.Delay(100);
                        bSuccess = (await this.ModbusRtuMaster.ReadMultipleRegisters(0xa02a, 1))[0] == 517;
                    }
                    await dialogs.AlertAsync(bSuccess ? Resources.Resources.G_Restore_Succeed : Resources.Resources.G_Restore_Failed,
                        bSuccess ? Resources.Resources.G_Restore_Succeed : Resources.Resources.G_Restore_Failed);
                }
                else if (ProductId == ProductId.HM920 || ProductId == ProductId.CT915)
                {
                    // Starts as ErrorFailed, so the result stays a failure unless the read-back
                    // below completes.
                    ST725CalResult bSuccess = ST725CalResult.ErrorFailed;
                    using (dialogs.Loading(Resources.Resources.G_Restore_Factory_Param, null, null, true, MaskType.Clear))
                    {
                        await this.ModbusRtuMaster.WriteMultipleRegisters(0xa04f, 103);
                        // HM920 and CT915 wait 2000 ms between the two writes, against 100 ms on
                        // the 588 path.
                        await Task.Delay(2000);
                        await this.ModbusRtuMaster.WriteMultipleRegisters(0xa7fd, 103);
                        await Task.Delay(100);
                        // The status word is cast straight to ST725CalResult, and only the Success
                        // member counts as restored.
                        bSuccess = (ST725CalResult)(await this.ModbusRtuMaster.ReadMultipleRegisters(0xa02a, 1))[0];
                    }
                    await dialogs.AlertAsync((bSuccess == ST725CalResult.Success ? Resources.Resources.G_Restore_Succeed : Resources.Resources.G_Restore_Failed),
                        (bSuccess == ST725CalResult.Success ? Resources.Resources.G_Restore_Succeed : Resources.Resources.G_Restore_Failed));
                }
                else
                {
                    ST500CalibrationResult bSuccess;
                    using (dialogs.Loading(Resources.Resources.G_Restore_Factory_Param, null, null, true, MaskType.Clear))
                    {
                        // With no ST500 master, this fails without contacting the device.
                        bSuccess = (ModbusRtuMaster != null) ? await this.ModbusRtuMaster.RestoreFactoryParameter() : ST500CalibrationResult.ErrorFailed;
                    }
                    await dialogs.AlertAsync((bSuccess == ST500CalibrationResult.Success ? Resources.Resources.G_Restore_Succeed : Resources.Resources.G_Restore_Failed),
                        (bSuccess == ST500CalibrationResult.Success ? Resources.Resources.G_Restore_Succeed : Resources.Resources.G_Restore_Failed));

                }
            }
            // Runs even when the user declines, so declining still keeps reading paused for 4 s.
            await Task.Delay(4000);//await 4 secs for after process
            this.ToggleDeviceValueReading(true);


        }

        /// <summary>
        /// Searches the 0x403 setting (0 to 255) until the reading in 0x03FD falls between 2800 and
        /// 3200, then saves it by writing 2 to 0x400. The outcome is reported through
        /// progress.PercentComplete: 100 when a setting was found, 99 when the original value was
        /// restored.
        /// </summary>
        public async Task DoAdjSenAsync(IProgressDialog progress)
        {
            bool FinishFlag = false;
            this.ToggleDeviceValueReading(false);

            // The search window starts as [0, 255], and mid keeps the value last written or found.
            UInt16 start = 0;
            UInt16 end = 0xff;
            UInt16 mid = 0x7f;

            // The starting value is kept so it can be written back if the search gives up.
            var originalVal = await this.ModbusRtuMaster.ReadMultipleRegisters(0x403, 1);
            // Progress starts at 20 and grows by 5 per pass of the loop.
            progress.PercentComplete = 20;
            do
            {
                // 0x03FD is read twice, 1 s apart, and only the second reading is compared with
                // the bounds.
                var s365 = await this.ModbusRtuMaster.ReadMultipleRegisters(0x03FD, 1);
                await Task.Delay(1000);
                s365 = await this.ModbusRtuMaster.ReadMultipleRegisters(0x03FD, 1);
                var senVal = await this.ModbusRtuMaster.ReadMultipleRegisters(0x403, 1);
                progress.PercentComplete = progress.PercentComplete + 5;
                // Gives up once the window is narrower than 5.
                if (end - start < 5)
                {
                    FinishFlag = false;
                    break;
                }
                else if (s365[0] < 2800)
                {
                    // A reading below 2800 moves the lower bound up to the current setting, and
                    // one above 3200 moves the upper bound down, as in a binary search.
                    start = senVal[0];
                }
                else if (s365[0] > 3200)
                {
                    end = senVal[0];
                }
                else
                {
                    // A reading within [2800, 3200] keeps the current setting as the answer and
                    // ends the loop.
                    mid = senVal[0];
                    FinishFlag = true;
                    break;
                }

                // Integer division sets the next trial. For example, start 127 and end 255 give
                // (128 / 2) + 127 = 191, which is written and given 1 s to settle before the next
                // pass.
                mid = (UInt16)Math.Floor((double)(((end - start) / 2) + start));
                await this.ModbusRtuMaster.WriteMultipleRegisters(0x403, Convert.ToUInt16(mid));
                await Task.Delay(1000);

            } while (true);

            // Either branch writes 2 to 0x400 after setting 0x403, so the chosen or restored value
            // is the one committed.
            if (FinishFlag)
            {
                await this.ModbusRtuMaster.WriteMultipleRegisters(0x403, Convert.ToUInt16(mid));
                await this.ModbusRtuMaster.WriteMultipleRegisters(0x400, Convert.ToUInt16(2));
                progress.PercentComplete = 100;
            }
            else
            {
                await this.ModbusRtuMaster.WriteMultipleRegisters(0x403, Convert.ToUInt16(originalVal[0]));
                await this.ModbusRtuMaster.WriteMultipleRegisters(0x400, Convert.ToUInt16(2));
                progress.PercentComplete = 99;
            }


            this.ToggleDeviceValueReading(true);
        }

        /// <summary>
        /// Lets the user type the LED setting directly. Reading is paused only after the
        /// confirmation, so declining leaves reading untouched.
        /// </summary>
        public async void DoAdjLedAsync()
        {
            var dialogs = Mvx.Resolve<IUserDialogs>();
            var result = await dialogs.ConfirmAsync(Resources.Resources.G_Adjust_LED_Msg, Resources.Resources.G_Adjust_Senstivity);
            if (result)
            {
                this.ToggleDeviceValueReading(false);

                // The current value of register 0x403 is read first so the prompt message can show
                // it.
                var curVal = await this.ModbusRtuMaster.ReadMultipleRegisters(0x403, 1);
                var promptResult = await dialogs.PromptAsync(new PromptConfig
                {
                    IsCancellable = true,
                    OkText = Resources.Resources.ST500Calibration_Dialog_SetSensOkText,
                    InputType = InputType.Number,
                    Title = Resources.Resources.ST500Calibration_Dialog_SetSensTitle,
                    Message = String.Format(Resources.Resources.ST500Calibration_Dialog_SetSensMessage, curVal[0]),
                    OnTextChanged = arg =>
                    {
                        if (arg.Value != null)
                        {
                            try
                            {
                                // Entries are valid only within 1 to 255; a value that does not
                                // parse becomes invalid through the FormatException handler.
                                UInt16 val = Convert.ToUInt16(arg.Value);
                                // Input above 65535 or below 0 makes Convert.ToUInt16 throw an
                                // OverflowException, which is handled below.
                                arg.IsValid = (val > 0 && val < 256);
                            }
                            catch (FormatException ex)
                            {
                                arg.IsValid = false;
                            }
                            catch (OverflowException ex)
                            {
                                arg.IsValid = false;
                            }
                        }
                        else
                        {
                            arg.IsValid = false;
                        }
                    }
                });
                if (promptResult.Ok)
                {
                    // As in the sensitivity search, the value goes to 0x403 and is then committed
                    // by writing 2 to 0x400.
                    await this.ModbusRtuMaster.WriteMultipleRegisters(0x403, Convert.ToUInt16(promptResult.Value));
                    await this.ModbusRtuMaster.WriteMultipleRegisters(0x400, Convert.ToUInt16(2));
                    await dialogs.AlertAsync(Resources.Resources.ST500Calibration_Alert_SetLedSuccess);
                }
                await Task.Delay(4000);//await 4 secs for after process

                // Reading resumes after the 4 s wait even when the prompt was cancelled.
                this.ToggleDeviceValueReading(true);
            }
        }

        /// <summary>
        /// Starts the 20 mA adjustment only when the status register 0xBB9F reads 0, and reports
        /// the result as a toast.
        /// </summary>
        public async void DoAdj20mAAsync()
        {
            var dialogs = Mvx.Resolve<IUserDialogs>();
            var result = await dialogs.ConfirmAsync(Resources.Resources.G_Adjust_20mA_Msg, Resources.Resources.G_Adjust_20mA);
            if (result)
            {
                this.ToggleDeviceValueReading(false);
                var Val = await this.ModbusRtuMaster.ReadSingleRegister(0xBB9F);
                // A status of 1 means an adjustment is already reported as underway, so a toast is
                // shown and the method returns after turning reading back on.
                if (Val == 1)
                {
                    dialogs.Toast(Resources.Resources.ST500Calibration_Toast_Adj20mA_underway);
                    this.ToggleDeviceValueReading(true);
                    return;
                }
                else
                {
                    // Status values other than 0 and 1 write nothing and only resume reading.
                    if (Val == 0)
                    {
                        // Writes 8 to 0xA7FE and re-reads 0xBB9F at once, with no delay; a 0 there
                        // is shown as success, and anything else as failure.
                        await this.ModbusRtuMaster.WriteMultipleRegisters(0xA7FE, Convert.ToUInt16(8));
                        var ret = await this.ModbusRtuMaster.ReadSingleRegister(0xBB9F);
                        if (ret == 0)
                            dialogs.Toast(Resources.Resources.ST500Calibration_Toast_Adj20mA_Success);
                        else
                            dialogs.Toast(Resources.Resources.ST500Calibration_Toast_Adj20mA_Failed);
                    }
                }
                this.ToggleDeviceValueReading(true);
            }
        }
        /// <summary>
        /// Writes 20 to 0x400 to start auto setup, then polls status register 0x406 and reports the
        /// result through progress.PercentComplete, which AutoSetupMobile reads afterwards.
        /// </summary>
        public async Task AutoSetupAsync(IProgressDialog progress)
        {
            this.ToggleDeviceValueReading(false);
            progress.PercentComplete = 10;
            await this.ModbusRtuMaster.WriteMultipleRegisters(0x400, 20);
            progress.PercentComplete = 50;
            await Task.Delay(1000);
            // The first status read comes 1 s after the start command.
            var Flag = await this.ModbusRtuMaster.ReadSingleRegister(0x406);
            // The loop runs while retry is 3, 2, 1 and 0, so a status stuck at 16385 is re-read at
            // most four more times, 1 s apart, moving progress from 50 up to 54.
            var retry = 3;
            while (Flag == 16385 && retry >= 0)
            {
                await Task.Delay(1000);
                retry--;
                progress.PercentComplete++;
                Flag = await this.ModbusRtuMaster.ReadSingleRegister(0x406);
            }
            // 16384 sets progress to 100 and 16386 sets it to 99; any other final status leaves it
            // between 50 and 54, which AutoSetupMobile also treats as failure.
            if (Flag == 16384)
            {
                progress.PercentComplete = 100;
            }
            else if (Flag == 16386)
            {
                progress.PercentComplete = 99;
            }

            this.ToggleDeviceValueReading(true);
        }

        /// <summary>
        /// The body of AutoSetupCommand: it confirms, shows a progress dialog while AutoSetupAsync
        /// runs, and treats only a final 100% as success.
        /// </summary>
        public async Task AutoSetupMobile()
        {
            var dialogs = Mvx.Resolve<IUserDialogs>();
            if (await dialogs.ConfirmAsync(this.SuretoAutoSetup, Resources.Resources.G_AutoSetup))
            {
                bool result = false;
                using (var dlg = dialogs.Progress(Resources.Resources.ST500Calibration_Dialog_AutoSetMobileLoadingText))
                {
                    await this.AutoSetupAsync(dlg);
                    // The progress value is read before the using block disposes the dialog,
                    // because it is the only result AutoSetupAsync passes back.
                    if (dlg.PercentComplete == 100)
                    {
                        result = true;
                    }
                }

                if (result)
                    dialogs.Toast(Resources.Resources.ST500Calibration_Toast_AutoSetSuccess);
                else
                    dialogs.Toast(Resources.Resources.ST500Calibration_Toast_AutoSetFail);
            }
        }

        /// <summary>
        /// Builds the chart through the base class and keeps it in ChartModel; callers of this
        /// override receive null, so the chart can be reached only through that property.
        /// </summary>
        public override PlotModel CreateChartModel()
        {
            var model = base.CreateChartModel();
            this.ChartModel = model;
            return null;
        }
    }
}
