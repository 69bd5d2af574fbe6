/*
 * Runs probe calibration and setup dialogs over a Modbus master, with behaviour chosen by product
 * ID. It builds slope-calibration prompts whose text and input limits depend on the product, and
 * it runs zero, 20 mA span and factory-restore operations. It also triggers measurement-range
 * changes and auto setup through holding registers 1024, 1030 and 1015. Commands created in the
 * constructor, or exposed as properties, call the async methods. Each of these resolves
 * IUserDialogs, asks for confirmation, shows a loading or progress dialog while awaiting the
 * device, and then reports the outcome. Most device operations pause live value reading with
 * ToggleDeviceValueReading(false) before talking to the device and resume it afterwards, usually
 * after a 4 second delay.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MvvmCross;
using OxyPlot;
using ReactiveUI;
using torsaTix.Core.Resources;
using torsaTix.Model;
using torsaTix.Modbus;
using torsaTix.Shared;
using ReactiveCommand = ReactiveUI.ReactiveCommand;


namespace torsaTix.Core.ViewModels
{
    using Resources = torsaTix.Core.Resources.Resources;
    [MvvmCross.PreserveAttribute(AllMembers = true)]
    public class HM1500Calibration : ProbeCalibration
    {
        private bool _isAutoSetupEnabled;
        private bool _isMidHighSlopeEnabled;
        private ReactiveCommand _autoSetupCommand;
        private bool _restoreFatcoryButtonVisible;
        private ReactiveCommand _setMeasurementRangeTo100;
        private ReactiveCommand _setMeasurementRangeTo200;
        private ReactiveCommand _setMeasurementRangeTo500;
        private ReactiveCommand _setMeasurementRangeTo800;

        /// <summary>
        /// Public field filled from the resource once per instance; AutoSetupMobile uses it as the
        /// confirmation message.
        /// </summary>
        public string SuretoAutoSetup = Resources.ST500Calibration_SuretoAutoSetup;

        public HM1500Calibration(ProbeModbusMaster ble, DevicePageParameter param) : base(ble, param)
        {
            // Each ReactiveCommand wraps one async method, so a command stays non-executable while
            // its task is still running.
            AutoSetupCommand = ReactiveCommand.CreateFromTask(AutoSetupMobile);
            SetMeasurementRangeTo100 = ReactiveCommand.CreateFromTask(SetMeasureRangeTo100Mobile);
            SetMeasurementRangeTo200 = ReactiveCommand.CreateFromTask(SetMeasureRangeTo200Mobile);
            SetMeasurementRangeTo500 = ReactiveCommand.CreateFromTask(SetMeasureRangeTo500Mobile);
            SetMeasurementRangeTo800 = ReactiveCommand.CreateFromTask(SetMeasureRangeTo800Mobile);
            // The three flags are computed once from ProductId at construction and are not
            // recomputed later, so a product change needs a new view model.
            IsAutoSetupEnabled = ProductId.IsAutoSetupEnabled();
            IsMidHighSlopeEnabled = ProductId == ProductIdCode.AW53204;
            RestoreFatcoryButtonVisible = ProductId.IsSt60x(); //ST50X does not have factory default function now
        }

        /// <summary>
        /// An explicit cast of the base master throws InvalidCastException if it holds a different
        /// non-null type; a null base master yields null, which the null checks in the operations
        /// below handle.
        /// </summary>
        public ST500ModbusBleMaster ModbusRtuMaster => (ST500ModbusBleMaster) base.ModbusRtuMaster;
        /// <summary>
        /// Same base master cast to the ST588 type; only DoRestoreFactoryParamAsync reads it, and a
        /// null result makes it report ST588CalResult.Error.
        /// </summary>
        public ST588ModbusRtuMaster st588ModbusRtuMaster => (ST588ModbusRtuMaster) base.ModbusRtuMaster;
        public bool IsAutoSetupEnabled
        {
            get => _isAutoSetupEnabled;
            set
            {
                // Setters return early on an unchanged value, so a property-changed notification
                // is raised only on a real change; the other properties follow the same pattern.
                if (_isAutoSetupEnabled == value) return;
                _isAutoSetupEnabled = value;
                RaisePropertyChanged(() => IsAutoSetupEnabled);
            }
        }

        public bool IsMidHighSlopeEnabled
        {
            get => _isMidHighSlopeEnabled;
            set
            {
                if (_isMidHighSlopeEnabled == value) return;
                _isMidHighSlopeEnabled = value;
                RaisePropertyChanged(() => IsMidHighSlopeEnabled);
            }
        }
        public ReactiveCommand AutoSetupCommand
        {
            get => _autoSetupCommand;
            set
            {
                if (Equals(_autoSetupCommand, value)) return;
                _autoSetupCommand = value;
                RaisePropertyChanged(() => AutoSetupCommand);
            }
        }
        public bool RestoreFatcoryButtonVisible
        {
            get => _restoreFatcoryButtonVisible;
            set
            {
                if (_restoreFatcoryButtonVisible == value) return;
                _restoreFatcoryButtonVisible = value;
                RaisePropertyChanged(() => RestoreFatcoryButtonVisible);
            }
        }


        public ReactiveCommand SetMeasurementRangeTo100
        {
            get => _setMeasurementRangeTo100;
            set
            {
                if (Equals(_setMeasurementRangeTo100, value)) return;
                _setMeasurementRangeTo100 = value;
                RaisePropertyChanged(() => SetMeasurementRangeTo100);
            }
        }


        public ReactiveCommand SetMeasurementRangeTo200
        {
            get => _setMeasurementRangeTo200;
            set
            {
                if (Equals(_setMeasurementRangeTo200, value)) return;
                _setMeasurementRangeTo200 = value;
                RaisePropertyChanged(() => SetMeasurementRangeTo200);
            }
        }


        public ReactiveCommand SetMeasurementRangeTo500
        {
            get => _setMeasurementRangeTo500;
            set
            {
                if (Equals(_setMeasurementRangeTo500, value)) return;
                _setMeasurementRangeTo500 = value;
                RaisePropertyChanged(() => SetMeasurementRangeTo500);
            }
        }


        public ReactiveCommand SetMeasurementRangeTo800
        {
            get => _setMeasurementRangeTo800;
            set
            {
                if (Equals(_setMeasurementRangeTo800, value)) return;
                _setMeasurementRangeTo800 = value;
                RaisePropertyChanged(() => SetMeasurementRangeTo800);
            }
        }
      

        /// <summary>
        /// Each read of these properties creates a new MvxCommand around the async void method, so
        /// bound views get a fresh instance on every access.
        /// </summary>
        public System.Windows.Input.ICommand ZeroCommand => new MvvmCross.Commands.MvxCommand(DoZeroCalibrationAsync);
        public System.Windows.Input.ICommand Span20mACommand => new MvvmCross.Commands.MvxCommand(DoSpan20mAAsync);
        public System.Windows.Input.ICommand RestoreFatcoryCommand => new MvvmCross.Commands.MvxCommand(DoRestoreFactoryParamAsync);

        /// <summary>
        /// Builds the slope-calibration prompt; param is "Low", "Mid" or "High" and only changes
        /// the title and message for AW50505 and AW53204, while validation uses it through
        /// IsCalibrationValid.
        /// </summary>
        protected override PromptConfig GetPromptConfig(string param)
        {

            var message = Resources.HM1500Calibration_Prompt_SlopeST500Message;
            var title = Resources.G_SlopeCalibration;

            // Priority order: the default ST500 text, then a non-empty message from GetCalMessage,
            // then the product-specific branches below, which override both.
            var ptsaTriggerMessage = ProductId.GetCalMessage();
            if (!string.IsNullOrEmpty(ptsaTriggerMessage))
            {
                message = ptsaTriggerMessage;
            }
            if (ProductId == ProductIdCode.AW52111)
            {
                message = string.Format(Resources.HM1500Calibration_Prompt_SlopeHM600Message, ProductId.GetUpperRange(),
                    ProductId.GetUnit());
            }
            else if (ProductId == ProductIdCode.AW52112)
            {
                message = string.Format(Resources.HM1500Calibration_Prompt_SlopeHM610Message, ProductId.GetUpperRange(),
                    ProductId.GetUnit());
            }
            else if (ProductId == ProductIdCode.AW50501)
            {
                message = string.Format(Resources.HM1500Calibration_Prompt_SlopeEM500Message, ProductId.GetUpperRange(),
                    ProductId.GetUnit());
            }
            else if (ProductId.IsSt525X())
            {
                message = string.Format(Resources.HM1500Calibration_Prompt_SlopeST525XMessage,
                    ProductId.GetUpperRange(), ProductId.GetUnit());
            }
            else if (ProductId == ProductIdCode.AW50664 || ProductId == ProductIdCode.AW50671)
            {
                message = string.Format(Resources.HM1500Calibration_Prompt_SlopeST565Message, ProductId.GetUnit());
            }
            else if (ProductId == ProductIdCode.AW50213 || ProductId == ProductIdCode.AW50219)
            {
                message = string.Format(Resources.HM1500Calibration_Prompt_SlopeST600_604Message,
                    ProductId.GetUpperRange(), ProductId.GetUnit());
            }
            else if (ProductId == ProductIdCode.AW50214)
            {
                message = string.Format(Resources.HM1500Calibration_Prompt_SlopeST601Message, ProductId.GetUpperRange(),
                    ProductId.GetUnit());
            }
            else if (ProductId == ProductIdCode.AW52414 || ProductId == ProductIdCode.AW53201 ||
                     ProductId == ProductIdCode.AW50626 || ProductId == ProductIdCode.AW56377 ||
                     ProductId == ProductIdCode.AW53202 || ProductId == ProductIdCode.AW53218)
            {
                message = string.Format(Resources.HM1500Calibration_Prompt_SlopeST730Message, ProductId.GetUpperRange(),
                    ProductId.GetUnit());
            }
            else if (ProductId == ProductIdCode.AW50505)
            {
                // For AW50505 any param other than "High", including "Mid", gets the Low slope
                // text.
                if (param == "High")
                {
                    title = Resources.HM1500Calibration_Prompt_HighSlopeST731Title;
                    message = Resources.HM1500Calibration_Prompt_HighSlopeST731Message;

                }
                else
                {
                    message = Resources.HM1500Calibration_Prompt_LowSlopeST731Message;
                    title = Resources.HM1500Calibration_Prompt_LowSlopeST731Title;
                }
            }
            else if (ProductId == ProductIdCode.AW53204)
            {
                // For AW53204, "Mid" and "High" have their own texts and every other value falls
                // to Low.
                if (param == "Mid")
                {
                    message = Resources.HM1500Calibration_Prompt_MidSlopeST735Message;
                    title = Resources.HM1500Calibration_Prompt_MidSlopeST735Title;
                }
                else if (param == "High")
                {
                    message = Resources.HM1500Calibration_Prompt_HighSlopeST735Message;
                    title = Resources.HM1500Calibration_Prompt_HighSlopeST735Title;
                }
                else
                {
                    message = Resources.HM1500Calibration_Prompt_LowSlopeST735Message;
                    title = Resources.HM1500Calibration_Prompt_LowSlopeST735Title;
                }
            }
            else if (ProductId == ProductIdCode.AW52411 || ProductId == ProductIdCode.AW52416)
            {
                message = Resources.HM1500Calibration_Prompt_SlopeHM1500Message;
                title = Resources.G_SlopeCalibration;
            }


            return new PromptConfig
            {
                IsCancellable = true,
                OkText = Resources.HM1500Calibration_Prompt_OkText,
                Placeholder = "100",
                InputType = ((ProductId.IsSt525X() || ProductId == ProductIdCode.AW50505 || ProductId == ProductIdCode.AW50213 
                              || ProductId == ProductIdCode.AW50219)   
                    ? InputType.DecimalNumber
                    : InputType.Number),
                Title = title,
                Message = message,
                OnTextChanged = arg =>
                {
                    if (arg.Value != null)
                    {
                        try
                        {
                            // TryParse returns false on text that is not a number, so such input
                            // marks the prompt invalid and does not throw; the entered number is
                            // then range-checked by IsCalibrationValid.
                            if (float.TryParse(arg.Value, out var ptsa))
                                arg.IsValid = IsCalibrationValid(ptsa, param);
                            else
                                arg.IsValid = false;
                        }
                        catch (FormatException)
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
        /// Checks a slope value against the product's allowed range; the checks run in order and
        /// the first matching product wins. Example: AW50213 with an upper range of 100 accepts 0.1
        /// up to, but not including, 110.
        /// </summary>
        public bool IsCalibrationValid(float ptsa,string param)
        {
            if (ProductId == ProductIdCode.AW50505)
            {
                // Exclusive bounds on both sides: 0.01 itself is rejected, 0.02 is accepted.
                return ptsa > 0.01 && ptsa < 10.01;
            }

            if (ProductId == ProductIdCode.AW50213 || ProductId == ProductIdCode.AW50219)
            {
                return ptsa >= 0.1 && ptsa < ProductId.GetUpperRange() * 1.1;
            }

            if (ProductId == ProductIdCode.AW50664 || ProductId == ProductIdCode.AW50671)
            {
                return ptsa >= 1 && ptsa <= 5;
            }

            // For AW53204, Low and High overlap between 1500 and 2000; "Mid" or any other param
            // skips both inner checks and falls through to the general check at the end.
            if (ProductId == ProductIdCode.AW53204)
            {
                if (param == "Low")
                {
                    return ptsa > 1 && ptsa < 2000;
                }

                if (param == "High")
                {
                    return ptsa > 1500 && ptsa <= ProductId.GetUpperRange();
                }
            }
            else if (ProductId.IsST500() && ProductId != ProductIdCode.AW88888)
            {
                return ptsa >= 1 && ptsa <= 300;
            }
            
            // General rule: at least 1 and up to 0.1% above the upper range; with an upper range
            // of 1000 the largest accepted value is 1001.
            return ptsa >= 1 && ptsa <= ProductId.GetUpperRange() * 1.001f;
        }

        /// <summary>
        /// Asks for confirmation, calls RestoreFactoryParameter on the ST588 master under a loading
        /// dialog, and alerts with a success or failure text used as both message and title. Value
        /// reading resumes after 4 seconds, even when the user cancels.
        /// </summary>
        public async void DoRestoreFactoryParamAsync()
        {
            ToggleDeviceValueReading(false);
            var dialogs = Mvx.Resolve<IUserDialogs>();

            var positiveButtonText = Resources.G_RestoreParamMessage;
            if (await dialogs.ConfirmAsync(positiveButtonText, Resources.G_Restore_Factory_Param, Resources.G_OK, null))
            {
                ST588CalResult res;
                // The loading dialog is disposed when the using block ends, so it closes before
                // the result alert appears.
                using (var loadingDialog =
                    dialogs.Loading(Resources.G_Restore_Factory_Param, null, null, true, MaskType.Clear))
                {
                    if (st588ModbusRtuMaster != null)
                        res = await st588ModbusRtuMaster.RestoreFactoryParameter();
                    else
                        res = ST588CalResult.Error;
                }

                await dialogs.AlertAsync(
                    res == ST588CalResult.Succeed ? Resources.G_Restore_Succeed : Resources.G_Restore_Failed,
                    res == ST588CalResult.Succeed ? Resources.G_Restore_Succeed : Resources.G_Restore_Failed, null);
            }

            await Task.Delay(4000);
            ToggleDeviceValueReading(true);
        }


        /// <summary>
        /// Zero calibration: after confirmation, asks the master for ZeroCalibrateAsync, or builds
        /// an Error result when no ST500 master is present. It then alerts with the success text,
        /// or with the result's own message on failure.
        /// </summary>
        public async void DoZeroCalibrationAsync()
        {
            ToggleDeviceValueReading(false);
            var dialogs = Mvx.Resolve<IUserDialogs>();

            var positiveButtonText = Resources.ST500Calibration_Dialog_ZeroConfirmText;
            if (await dialogs.ConfirmAsync(positiveButtonText, Resources.G_ZeroCalibration,
                Resources.ST500Calibration_Dialog_ZeroConfirmButtonText))
            {
                CalibrationResult result;
                using (var loadingDialog = dialogs.Loading(Resources.ST500Calibration_Dialog_ZeroLoadingText,
                    null, null, true, MaskType.Clear))
                {
                    if (ModbusRtuMaster != null)
                        result = await ModbusRtuMaster.ZeroCalibrateAsync();
                    else
                        result = new CalibrationResult(ProductId, (ushort) CalResult.Error);
                }

                await dialogs.AlertAsync(result.CalResult == CalResult.Succeed
                        ? Resources.ST500Calibration_Alert_ZeroSuccess
                        : Resources.ST500Calibration_Alert_ZeroFail,
                    result.CalResult == CalResult.Succeed
                        ? Resources.ST500Calibration_Alert_ZeroSuccess
                        : result.Message);
            }

            await Task.Delay(4000);
            ToggleDeviceValueReading(true);
        }

        /// <summary>
        /// Prompts for the reading to map to 20 mA, limited by the product's lower range
        /// (exclusive) and upper range (inclusive), then sends it to the master with
        /// Set20mASpanAsync.
        /// </summary>
        public async void DoSpan20mAAsync()
        {
            ToggleDeviceValueReading(false);
            var dialogs = Mvx.Resolve<IUserDialogs>();
            // The cast to int drops any fraction of the upper range; ST500 products use a fixed
            // limit of 600 instead.
            var upperRange = (int) ProductId.GetUpperRange();
            if (ProductId.IsST500()) upperRange = 600;

            var promptResult = await dialogs.PromptAsync(new PromptConfig
            {
                IsCancellable = true,
                OkText = Resources.ST500Calibration_Dialog_Set20mASpanOkText,
                InputType = InputType.DecimalNumber,
                Title = string.Format(Resources.ST500Calibration_Dialog_Set20mASpanTitle, ProductId.GetUnit()),
                Message = string.Format(Resources.ST500Calibration_Dialog_Set20mASpanMessage, upperRange,
                    ProductId.GetUnit()),
                OnTextChanged = arg =>
                {
                    if (arg.Value != null)
                    {
                        try
                        {
                            double pts = Convert.ToDouble(arg.Value);
                            arg.IsValid = pts > ProductId.GetLowerRange() && pts <= upperRange;
                        }
                        catch (FormatException)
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
                bool result;
                using (var loadingDialog = dialogs.Loading(Resources.ST500Calibration_Dialog_Set20mASpanLoadingText,
                    null, null, true, MaskType.Clear))
                {
                    if (ModbusRtuMaster != null)
                        result = await ModbusRtuMaster.Set20mASpanAsync(
                            (ushort) Convert.ToDouble(promptResult.Value));
                    else
                        result = false;
                }

                // Success and failure are reported with the same alert strings as zero
                // calibration.
                await dialogs.AlertAsync(result
                    ? Resources.ST500Calibration_Alert_ZeroSuccess
                    : Resources.ST500Calibration_Alert_ZeroFail);
            }

            await Task.Delay(4000);
            ToggleDeviceValueReading(true);
        }

       
        /// <summary>
        /// Writes 5 to register 1024, then polls register 1030 once a second for as long as it
        /// reads 0x8000, at most 30 times. Unlike SetMeasureRangeToProbeMobile, it does not write a
        /// range to register 1015.
        /// </summary>
        public async Task MeasuremengRangeSetupAsync(IProgressDialog progress)
        {
            ToggleDeviceValueReading(false);
            progress.PercentComplete = 10;
            await ModbusRtuMaster.WriteMultipleRegisters(1024, 5);
            await Task.Delay(200);

            var waitTime = 30; //30s
            ushort res = 0;

            progress.PercentComplete = 50;
            // The post-decrement test runs the body for waitTime values 30 down to 1, which is 30
            // reads; the loop stops early on the first value other than 0x8000.
            while (waitTime-- > 0)
            {
                res = await ModbusRtuMaster.ReadSingleRegister(1030); //ID_RANGE_RETURN = 1030
                if (res != 0x8000) break;
                await Task.Delay(1000);
            }

            // Only a final reading of 0 moves progress to 100; any other value leaves it at 50.
            if (res == 0)
            {
                progress.PercentComplete = 80;
                progress.PercentComplete = 100;
            }

            await Task.Delay(4000);
            ToggleDeviceValueReading(true);
        }

        /// <summary>
        /// Writes the range straight to register 1015, without the register 1024 and 1030 exchange
        /// used by SetMeasureRangeToProbeMobile.
        /// </summary>
        public async Task SetMeasurementRangeValue2Probe(ushort range)
        {
            ToggleDeviceValueReading(false);
            await ModbusRtuMaster.WriteMultipleRegisters(1015, range);
            await Task.Delay(4000);
            ToggleDeviceValueReading(true);
        }

        public async Task SetMeasureRangeTo100Mobile()
        {
            await SetMeasureRangeToProbeMobile(100);
        }
        public async Task SetMeasureRangeTo200Mobile()
        {
            await SetMeasureRangeToProbeMobile(200);
        }
        public async Task SetMeasureRangeTo500Mobile()
        {
            await SetMeasureRangeToProbeMobile(500);
        }
        public async Task SetMeasureRangeTo800Mobile()
        {
            await SetMeasureRangeToProbeMobile(800);
        }

        /// <summary>
        /// After confirmation, runs the same register 1024 and 1030 exchange as
        /// MeasuremengRangeSetupAsync inside a progress dialog. Only when register 1030 ends at 0
        /// does it write the chosen range to register 1015. Example: SetMeasureRangeTo500Mobile
        /// writes 500 after a 0 reading; any other final value shows the failure toast and writes
        /// nothing.
        /// </summary>
        public async Task SetMeasureRangeToProbeMobile(ushort range)
        {
            var dialogs = Mvx.Resolve<IUserDialogs>();
            if (await dialogs.ConfirmAsync(string.Format(Resources.HM1500Calibration_Confirm_SetMeasurementRange_Msg, range.ToString()),
            Resources.HM1500Calibration_Confirm_SetMeasurementRange_Title))
            {
                using (var dlg = dialogs.Progress(Resources.HM1500Calibration_Dialog_RangeSetProgressText))
                {
                    // This check runs before value reading is paused, so the early return leaves
                    // reading untouched; the using block still closes the progress dialog.
                    if (ModbusRtuMaster == null)
                    {
                        dialogs.Toast(Resources.HM1500Calibration_Dialog_RangeSetMobileToastFail);
                        return;
                    }
                    ToggleDeviceValueReading(false);
                    dlg.PercentComplete = 10;
                    await ModbusRtuMaster.WriteMultipleRegisters(1024, 5);
                    await Task.Delay(200);

                    var waitTime = 30; //30s
                    ushort res = 0;

                    dlg.PercentComplete = 50;
                    while (waitTime-- > 0)
                    {
                        res = await ModbusRtuMaster.ReadSingleRegister(1030); //ID_RANGE_RETURN = 1030
                        if (res != 0x8000) break;
                        await Task.Delay(1000);
                    }

                    if (res == 0)
                    {
                        dlg.PercentComplete = 80;
                        await ModbusRtuMaster.WriteMultipleRegisters(1015, range);
                        dlg.PercentComplete = 100;
                        dialogs.Toast(Resources.HM1500Calibration_Dialog_RangeSetMobileToastSuccess);
                    }
                    else
                    {
                        dialogs.Toast(Resources.HM1500Calibration_Dialog_RangeSetMobileToastFail);
                    }

                    await Task.Delay(4000);
                    ToggleDeviceValueReading(true);
                }
            }

           
        }

        /// <summary>
        /// Starts auto setup by writing 20 to register 1024, then after 1 second reads register
        /// 1030 and records the final code in progress.PercentComplete, which AutoSetupMobile reads
        /// back as the result.
        /// </summary>
        public async Task AutoSetupAsync(IProgressDialog progress)
        {
            ToggleDeviceValueReading(false);
            progress.PercentComplete = 10;
            await ModbusRtuMaster.WriteMultipleRegisters(1024, 20);
            progress.PercentComplete = 50;
            await Task.Delay(1000);
            ushort res = await ModbusRtuMaster.ReadSingleRegister(1030);

            var retry = 3;
            // While the register reads 0x4001 the loop polls once a second; retry starts at 3 and
            // the loop runs while retry is 0 or more, giving at most 4 extra reads, each adding 1
            // to the progress.
            while (res == 0x4001 && retry >= 0)
            {
                await Task.Delay(1000);
                retry--;
                progress.PercentComplete++;
                res = await ModbusRtuMaster.ReadSingleRegister(1030);
            }

            // 0x4000 gives 100 and 0x4002 gives 99; any other code leaves progress between 50 and
            // 54, depending on how many polls ran.
            if (res == 0x4000)
            {
                progress.PercentComplete = 100;
            }
            else if (res == 0x4002)
            {
                progress.PercentComplete = 99;
            }

            // Value reading resumes at once here, without the 4 second delay used by the other
            // operations.
            ToggleDeviceValueReading(true);
        }

        /// <summary>
        /// Asks for confirmation with SuretoAutoSetup, then runs AutoSetupAsync inside a progress
        /// dialog and shows a success or failure toast.
        /// </summary>
        public async Task AutoSetupMobile()
        {
            var dialogs = Mvx.Resolve<IUserDialogs>();
            
            var positiveButtonText = SuretoAutoSetup;
            if (await dialogs.ConfirmAsync(positiveButtonText, Resources.G_AutoSetup))
            {

                var result = false;
                using (var dlg = dialogs.Progress(Resources.ST500Calibration_Dialog_AutoSetMobileLoadingText))
                {
                    await AutoSetupAsync(dlg);
                    // Success means progress reached exactly 100, so the 0x4002 outcome (99)
                    // counts as a failure.
                    if (dlg.PercentComplete == 100)
                        result = true;
                }

                if (result)
                {
                    dialogs.Toast(Resources.ST500Calibration_Toast_AutoSetSuccess);
                }
                else
                {
                    dialogs.Toast(Resources.ST500Calibration_Toast_AutoSetFail);
                }
            }
        }


        /// <summary>
        /// Builds the chart model through the base class and stores it in ChartModel; the method
        /// itself returns null.
        /// </summary>
        public override PlotModel CreateChartModel()
        {
            var tempChartModel = base.CreateChartModel();

            ChartModel = tempChartModel;

            return null;
        }
    }
}
