/*
 * Drives the calibration screen for a two-channel probe. Two readings, "PTSA" labelled by
 * MeasuredName_1 and "TAG" labelled by MeasuredName_2, are shown as text and plotted on one time
 * chart. Commands run zero, slope, 20 mA span and factory-restore operations through the ST588
 * Modbus master. Each command handler stops live reading, asks the user through IUserDialogs, runs
 * the device call under a loading overlay and reports the result, then waits 4 seconds before
 * reading resumes. UpdateAction fills the two collections that CreateChartModel binds to the chart
 * series, so CreateChartModel must run before anything is plotted. Labels, input windows and axis
 * limits depend on ProductId.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;

using Acr.UserDialogs;

using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Commands;
using MvvmCross.ViewModels;

using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;

using torsaTix.Core.Resources;
using torsaTix.Model;
using torsaTix.Modbus;

using static torsaTix.Core.Resources.Resources;

namespace torsaTix.Core.ViewModels
{
    /// <summary>
    /// The Preserve attribute tells the linker to keep all members, so properties and commands
    /// reached by binding or reflection are not stripped.
    /// </summary>
    [MvvmCross.Preserve(AllMembers = true)]
    public class ST588Calibration : ProbeCalibration
    {
        /// <summary>
        /// Chart parts built by CreateChartModel and updated by UpdateAction: TAG items belong to
        /// MeasuredName_2 on the left axis, and PTSA items belong to MeasuredName_1 on the right
        /// axis. The reading collections are the series' ItemsSource and are changed under
        /// ChartModel.SyncRoot in UpdateAction.
        /// </summary>
        private LinearAxis TAGAxis;
        private LineSeries TAGSeries;
        private LinearAxis PTSAAxis;
        private LineSeries PTSASeries;
        private ObservableCollection<ReadingPoint> TAGReadings;
        private ObservableCollection<ReadingPoint> PTSAReadings;

        /// <summary>
        /// Latest PTSA value as text with one decimal, set by UpdateAction; the ordinal comparison
        /// skips the change notification when the text has not changed.
        /// </summary>
        private String _ptsaReadingStr;
        public String PTSAReadingStr
        {
            get { return _ptsaReadingStr; }
            set
            {
                if (String.Equals(_ptsaReadingStr, value, StringComparison.Ordinal)) return;
                _ptsaReadingStr = value;
                RaisePropertyChanged(() => PTSAReadingStr);
            }
        }
        /// <summary>
        /// Latest TAG value as text with one decimal, set by UpdateAction.
        /// </summary>
        private String _tagReadingStr;
        public String TAGReadingStr
        {
            get { return _tagReadingStr; }
            set
            {
                if (String.Equals(_tagReadingStr, value, StringComparison.Ordinal)) return;
                _tagReadingStr = value;
                RaisePropertyChanged(() => TAGReadingStr);
            }
        }
        /// <summary>
        /// Unit shown for the PTSA channel and used in the PTSA 20 mA span prompt; it starts as ppb
        /// and the constructor may replace it for some products.
        /// </summary>
        private String _readingUnit_1 = G_ppb;
        public String ReadingUnit_1
        {
            get { return _readingUnit_1; }
            set
            {
                if (string.Equals(_readingUnit_1, value, StringComparison.Ordinal))
                    return;

                _readingUnit_1 = value;
                RaisePropertyChanged(() => ReadingUnit_1);
            }
        }
        /// <summary>
        /// Unit of the TAG channel; ST588RTD11DM switches it to NTU in the constructor.
        /// </summary>
        private String _readingUnit_2 = G_ppm;
        public String ReadingUnit_2
        {
            get { return _readingUnit_2; }
            set
            {
                if (string.Equals(_readingUnit_2, value, StringComparison.Ordinal))
                    return;

                _readingUnit_2 = value;
                RaisePropertyChanged(() => ReadingUnit_2);
            }
        }
        /// <summary>
        /// Bound visibility of the restore button, set once in the constructor from
        /// ProductId.IsSt588x().
        /// </summary>
        private bool _restoreFatcoryButtonVisible;
        public bool RestoreFatcoryButtonVisible
        {
            get { return _restoreFatcoryButtonVisible; }
            set
            {
                if (_restoreFatcoryButtonVisible == value)
                    return;

                _restoreFatcoryButtonVisible = value;
                RaisePropertyChanged(() => RestoreFatcoryButtonVisible);
            }
        }
        /// <summary>
        /// Display name of the first channel, used as the right axis title and inserted into the
        /// PTSA slope prompt message.
        /// </summary>
        private string _measuredName_1 = G_PTSA;
        public string MeasuredName_1
        {
            get { return _measuredName_1; }
            set
            {
                if (string.Equals(_measuredName_1, value, StringComparison.Ordinal))
                    return;

                _measuredName_1 = value;
                RaisePropertyChanged(() => MeasuredName_1);
            }
        }
        /// <summary>
        /// Display name of the second channel, used as the left (TAG) axis title.
        /// </summary>
        private string _measuredName_2 = G_Fluorescent_Polymer;
        public string MeasuredName_2
        {
            get { return _measuredName_2; }
            set
            {
                if (string.Equals(_measuredName_2, value, StringComparison.Ordinal))
                    return;

                _measuredName_2 = value;
                RaisePropertyChanged(() => MeasuredName_2);
            }
        }
        /// <summary>
        /// Hides the base property with the ST588-specific type so the per-channel calls below can
        /// be reached; the direct cast throws InvalidCastException if the base holds another master
        /// type.
        /// </summary>
        public new ST588ModbusRtuMaster ModbusRtuMaster => (ST588ModbusRtuMaster)base.ModbusRtuMaster;

        /// <summary>
        /// Each getter returns a new MvxCommand on every read. The wrapped handlers are async void,
        /// so a command returns as soon as its handler reaches its first await.
        /// </summary>
        public ICommand ZeroCommandPTSA => new MvxCommand(DoZeroCalibrationAsyncPTSA);
        public ICommand ZeroCommandTAG => new MvxCommand(DoZeroCalibrationAsyncTAG);
        public ICommand SlopeCommandPTSA => new MvxCommand(DoSlopeCalibrationAsyncPTSA);
        public ICommand SlopeCommandTAG => new MvxCommand(DoSlopeCalibrationAsyncTAG);
        public ICommand RestoreFatcoryCommand => new MvxCommand(DoRestoreFactoryParamAsync);
        public ICommand Span20mACommandPTSA => new MvxCommand(DoSpan20mAAsyncPTSA);
        public ICommand Span20mACommandTAG => new MvxCommand(DoSpan20mAAsyncTAG);

        /// <summary>
        /// Products other than the two handled here keep the field defaults of PTSA/ppb and
        /// fluorescent polymer/ppm. ST588RHE11DM renames the first channel to fluorescein, and
        /// ST588RTD11DM turns the second channel into turbidity in NTU.
        /// </summary>
        public ST588Calibration(ST588ModbusRtuMaster ble, DevicePageParameter param) : base(ble, param)
        {
            RestoreFatcoryButtonVisible = ProductId.IsSt588x();
            if (ProductId == Pelvorix.ST588RHE11DM)
            {
                MeasuredName_1 = G_Fluorescein;
                ReadingUnit_1 = G_ppb;
                MeasuredName_2 = G_Fluorescent_Polymer;
                ReadingUnit_2 = G_ppm;
            }
            if (ProductId == Pelvorix.ST588RTD11DM)
            {
                MeasuredName_1 = G_PTSA;
                ReadingUnit_1 = G_ppb;
                MeasuredName_2 = G_Turbidity;
                ReadingUnit_2 = G_NTU;
            }
        }
        /// <summary>
        /// Builds the slope prompt for either channel. A param of "PTSA" selects the first
        /// channel's message, placeholder and window, and any other value is treated as the TAG
        /// channel. Default placeholders are 200 (PTSA) and 20 (TAG); ST588RTD11DM shows 500 and
        /// 200.
        /// </summary>
        protected override PromptConfig GetPromptConfig(string param)
        {
            string message = param == "PTSA" ? string.Format(HM1500Calibration_Prompt_SlopeST500Message, MeasuredName_1) : ST590Calibration_Prompt_SlopeST590Message;

            // Both branches yield the same title.
            string title = param == "PTSA" ? G_SlopeCalibration : G_SlopeCalibration;

            string placeholder = "200";
            string placeholder_TAG = "20";
            if (ProductId == Pelvorix.ST588RTD11DM)
            {
                placeholder = "500";
                placeholder_TAG = "200";
            }
            PromptConfig prompt = new PromptConfig()
            {
                IsCancellable = true,
                OkText = HM1500Calibration_Prompt_OkText,
                Placeholder = param == "PTSA" ? placeholder : placeholder_TAG,
                InputType = InputType.Number,
                Title = title,
                Message = message,
                OnTextChanged = (arg) =>
                {
                    // Runs on each text change, and the dialog uses arg.IsValid to allow or block
                    // OK. Text that is null, does not parse as a float, or falls outside
                    // IsCalibrationValid's window keeps OK blocked.
                    if (arg.Value != null)
                    {
                        try
                        {
                            if (float.TryParse(arg.Value, out var ptsa))
                            {
                                arg.IsValid = IsCalibrationValid(ptsa, param);
                            }
                            else
                            {
                                arg.IsValid = false;
                            }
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
            return prompt;
        }
        /// <summary>
        /// Checks a slope standard against a window that depends on the product and the channel,
        /// with each end open or closed as written. Example: on a product other than the two RTD
        /// models, PTSA 200 passes because it is below 200.1, and 0.9 fails because it must exceed
        /// 0.9. On ST588RTD11DM, PTSA 500 passes and 0 fails. For TAG, a product not listed below
        /// gets false, so no TAG value is accepted.
        /// </summary>
        public bool IsCalibrationValid(float ptsa, string param)
        {
            if (param == "PTSA")
            {
                // The || pair is evaluated before ?:, so both RTD products share the window 0 < x
                // ≤ 500.
                return ProductId == Pelvorix.ST588RTD11DM || ProductId == Pelvorix.ST618RTD11DM ? ptsa <= 500 && ptsa > 0 : ptsa < 200.1 && ptsa > 0.9;
            }
            // ST588RHEPLUS10 is matched through its model code and needs a value strictly between
            // 0.9 and 30.1.
            if (ProductId == ProductIdExtension.GetProductId(ModelCode._ST588RHEPLUS10))
            {
                return ptsa < 30.1 && ptsa > 0.9;
            }
            if (ProductId == Pelvorix.ST588RHE11DM)
            {
                return ptsa <= 20 && ptsa > 0;
            }
            if (ProductId == Pelvorix.ST588RTD11DM)
            {
                return ptsa <= 200 && ptsa > 0;
            }
            if (ProductId == Pelvorix.ST618RTD11DM)
            {
                return ptsa <= 100 && ptsa > 0;
            }
            return false;
        }
        /// <summary>
        /// Zero-calibrates the TAG channel. The register read at 0xBBA5 chooses the routine: a
        /// value below 500 runs TAG_ZeroCal and reports its result. A value of 500 or more first
        /// shows a tip, then runs TAG_ZeroCalAdv and reports Succeeded without looking at what that
        /// call returned.
        /// </summary>
        public async void DoZeroCalibrationAsyncTAG()
        {
            // Live reading is stopped before any dialog or device call and is turned back on at
            // the end of the method.
            ToggleDeviceValueReading(false);
            var dialogs = Mvx.Resolve<IUserDialogs>();
            if (await dialogs.ConfirmAsync(ST500Calibration_Dialog_ZeroConfirmText, G_ZeroCalibration, ST500Calibration_Dialog_ZeroConfirmButtonText))
            {
                // Reads one register, and only element 0 of the returned values is used below.
                var gValue = await ModbusRtuMaster.ReadMultipleRegisters(0xBBA5, 0x1);
                if (gValue[0] >= 500)
                {
                    await dialogs.AlertAsync(ST588ModbusRtuMaster_TAGZeroCalTip, null, null);
                }
                ST588CalResult result;
                // The loading overlay is disposed when the using block ends, before the result
                // alert is shown.
                using (dialogs.Loading(ST500Calibration_Dialog_ZeroLoadingText, null, null, true, MaskType.Black))
                {
                    if (ModbusRtuMaster is { })
                    {
                        if (gValue[0] < 500)
                            result = await ModbusRtuMaster.TAG_ZeroCal();
                        else
                        {
                            await ModbusRtuMaster.TAG_ZeroCalAdv();
                            result = ST588CalResult.Succeeded;
                        }
                    }
                    else
                    {
                        result = ST588CalResult.TimeoutFailed;
                    }
                }
                // On success the same text serves as message and title; on failure the message is
                // result.ToText() under the zero-fail title.
                await dialogs.AlertAsync(result == ST588CalResult.Succeeded ? ST500Calibration_Alert_ZeroSuccess : result.ToText(), result == ST588CalResult.Succeeded ? ST500Calibration_Alert_ZeroSuccess : ST500Calibration_Alert_ZeroFail, null);
            }
            // Runs whether the user confirmed or cancelled, keeping reading off for 4 s before it
            // resumes.
            await Task.Delay(4000);
            ToggleDeviceValueReading(true);
        }
        /// <summary>
        /// Same confirm, overlay and alert flow as the TAG zero, without the register check,
        /// calling PTSA_ZeroCal.
        /// </summary>
        public async void DoZeroCalibrationAsyncPTSA()
        {
            ToggleDeviceValueReading(false);
            var dialogs = Mvx.Resolve<IUserDialogs>();
            if (await dialogs.ConfirmAsync(ST500Calibration_Dialog_ZeroConfirmText, G_ZeroCalibration, ST500Calibration_Dialog_ZeroConfirmButtonText))
            {
                ST588CalResult result;
                using (dialogs.Loading(ST500Calibration_Dialog_ZeroLoadingText, null, null, true, MaskType.Black))
                {
                    if (ModbusRtuMaster is { })
                    {
                        result = await ModbusRtuMaster.PTSA_ZeroCal();

                    }
                    else
                    {
                        result = ST588CalResult.TimeoutFailed;
                    }
                }
                await dialogs.AlertAsync(result == ST588CalResult.Succeeded ? ST500Calibration_Alert_ZeroSuccess : result.ToText(), result == ST588CalResult.Succeeded ? ST500Calibration_Alert_ZeroSuccess : ST500Calibration_Alert_ZeroFail, null);
            }
            await Task.Delay(4000);
            ToggleDeviceValueReading(true);
        }
        /// <summary>
        /// Restores factory parameters after confirmation. Success here means the RestoreSucceeded
        /// result; any other value, including Succeeded, shows the failure text.
        /// </summary>
        public async void DoRestoreFactoryParamAsync()
        {
            ToggleDeviceValueReading(false);
            var dialogs = Mvx.Resolve<IUserDialogs>();
            var str = G_RestoreParamMessage;
            if (await dialogs.ConfirmAsync(str, G_Restore_Factory_Param, G_OK))
            {
                ST588CalResult result;
                using (dialogs.Loading(G_Restore_Factory_Param, null, null, true, MaskType.Black))
                {
                    if (ModbusRtuMaster is { })
                    {
                        result = await ModbusRtuMaster.RestoreFactoryParameter();

                    }
                    else
                    {
                        result = ST588CalResult.TimeoutFailed;
                    }
                }
                await dialogs.AlertAsync(result == ST588CalResult.RestoreSucceeded ? G_Restore_Succeed : G_Restore_Failed, result == ST588CalResult.RestoreSucceeded ? G_Restore_Succeed : G_Restore_Failed, null);
            }
            await Task.Delay(4000);
            ToggleDeviceValueReading(true);
        }
        /// <summary>
        /// Asks for the TAG slope standard with GetPromptConfig("TAG"), parses it and sends it with
        /// TAG_SlopeCal. A TaskCanceledException from that call is logged and reported as
        /// TimeoutFailed.
        /// </summary>
        public async void DoSlopeCalibrationAsyncTAG()
        {
            ToggleDeviceValueReading(false);
            var dialogs = Mvx.Resolve<IUserDialogs>();
            PromptResult promptResult = await dialogs.PromptAsync(GetPromptConfig("TAG"));
            if (promptResult.Ok)
            {
                // PromptResult carries the input as text, so it is parsed again here even though
                // the prompt's validator already parsed it.
                if (!float.TryParse(promptResult.Text, out var value))
                {
                    return;
                }
                else
                {
                    ST588CalResult result;
                    using (dialogs.Loading(ST500Calibration_Dialog_ZeroLoadingText, null, null, true, MaskType.Black))
                    {
                        try
                        {
                            result = ModbusRtuMaster is { } ? await ModbusRtuMaster.TAG_SlopeCal(value) : ST588CalResult.TimeoutFailed;
                        }
                        catch(TaskCanceledException e)
                        {
                            LogUtil.Info(e.ToString());
                            result = ST588CalResult.TimeoutFailed;
                        }
                    }
                    // On failure the message is result.ToString() under the zero-fail title.
                    await dialogs.AlertAsync(result == ST588CalResult.Succeeded ? ST500Calibration_Alert_ZeroSuccess : result.ToString(), result == ST588CalResult.Succeeded ? ST500Calibration_Alert_ZeroSuccess : ST500Calibration_Alert_ZeroFail, null);
                }
            }
            await Task.Delay(4000);
            ToggleDeviceValueReading(true);
        }
        /// <summary>
        /// PTSA counterpart of the TAG slope handler, using GetPromptConfig("PTSA") and
        /// PTSA_SlopeCal.
        /// </summary>
        public async void DoSlopeCalibrationAsyncPTSA()
        {
            ToggleDeviceValueReading(false);
            var dialogs = Mvx.Resolve<IUserDialogs>();
            PromptResult promptResult = await dialogs.PromptAsync(GetPromptConfig("PTSA"));
            if (promptResult.Ok)
            {
                if (!float.TryParse(promptResult.Text, out var value))
                {
                    return;
                }
                else
                {
                    ST588CalResult result;
                    using (dialogs.Loading(ST500Calibration_Dialog_ZeroLoadingText, null, null, true, MaskType.Black))
                    {
                        try
                        {
                            result = ModbusRtuMaster is { } ? await ModbusRtuMaster.PTSA_SlopeCal(value) : ST588CalResult.TimeoutFailed;
                        }
                        catch(TaskCanceledException e)
                        {
                            LogUtil.Info(e.ToString());
                            result = ST588CalResult.TimeoutFailed;
                        }
                    }
                    await dialogs.AlertAsync(result == ST588CalResult.Succeeded ? ST500Calibration_Alert_ZeroSuccess : result.ToString(), result == ST588CalResult.Succeeded ? ST500Calibration_Alert_ZeroSuccess : ST500Calibration_Alert_ZeroFail, null);
                }
            }
            await Task.Delay(4000);
            ToggleDeviceValueReading(true);
        }
        /// <summary>
        /// Prompts for the TAG channel's 20 mA span value and writes it with TAG_Set4To20mAValue.
        /// The accepted window is above ProductId.GetLowerRange() and at most GetUpperRange() cut
        /// to an int. Example: an upper range of 100.5 becomes 100, so 100.2 is rejected.
        /// </summary>
        public async void DoSpan20mAAsyncTAG()
        {
            ToggleDeviceValueReading(false);
            var dialogs = Mvx.Resolve<IUserDialogs>();
            var upperRange = (int)ProductId.GetUpperRange();
            PromptResult promptResult = await dialogs.PromptAsync(new PromptConfig
            {
                IsCancellable = true,
                OkText = ST500Calibration_Dialog_Set20mASpanOkText,
                InputType = InputType.DecimalNumber,
                Title = string.Format(ST500Calibration_Dialog_Set20mASpanTitle, ProductId.GetUnit()),
                Message = string.Format(ST500Calibration_Dialog_Set20mASpanMessage, upperRange, ProductId.GetUnit()),
                OnTextChanged = (arg) =>
                {
                    if (arg.Value != null)
                    {
                        try
                        {
                            double value = Convert.ToDouble(arg.Value);
                            arg.IsValid = value > ProductId.GetLowerRange() && value <= upperRange;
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
                // Receives the bool returned by TAG_Set4To20mAValue, which picks the success or
                // failure alert.
                var setSuccessfully = true;
                using (dialogs.Loading(ST500Calibration_Dialog_Set20mASpanLoadingText, null, null, true, MaskType.Black))
                {
                    // promptResult.Value is the accepted text, and Convert.ToSingle narrows it to
                    // float for the device call.
                    setSuccessfully = await ModbusRtuMaster.TAG_Set4To20mAValue(Convert.ToSingle(promptResult.Value));
                }
                await dialogs.AlertAsync(setSuccessfully ? ST500Calibration_Alert_ZeroSuccess : ST500Calibration_Alert_ZeroFail);
            }
            await Task.Delay(4000);
            ToggleDeviceValueReading(true);
        }
        /// <summary>
        /// PTSA 20 mA span. The upper limit is 500 by default, 200 for ST588RHE11DM and 600 for
        /// ST588RTD11DM, and the lower limit of 0 is exclusive. Example: on ST588RHE11DM, 200 is
        /// accepted and 200.5 is not. The prompt title and message use ReadingUnit_1.
        /// </summary>
        public async void DoSpan20mAAsyncPTSA()
        {
            ToggleDeviceValueReading(false);
            var dialogs = Mvx.Resolve<IUserDialogs>();
            var upperRange = 500;
            if (ProductId == Pelvorix.ST588RHE11DM)
            {
                upperRange = 200;
            }
            if (ProductId == Pelvorix.ST588RTD11DM)
            {
                upperRange = 600;
            }
            PromptResult promptResult = await dialogs.PromptAsync(new PromptConfig
            {
                IsCancellable = true,
                OkText = ST500Calibration_Dialog_Set20mASpanOkText,
                InputType = InputType.DecimalNumber,
                Title = string.Format(ST500Calibration_Dialog_Set20mASpanTitle, ReadingUnit_1),
                Message = string.Format(ST500Calibration_Dialog_Set20mASpanMessage, upperRange, ReadingUnit_1),
                OnTextChanged = (arg) =>
                {
                    if (arg.Value != null)
                    {
                        try
                        {
                            double value = Convert.ToDouble(arg.Value);
                            arg.IsValid = value > 0 && value <= upperRange;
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
                var setSuccessfully = true;
                using (dialogs.Loading(ST500Calibration_Dialog_Set20mASpanLoadingText, null, null, true, MaskType.Black))
                {
                    setSuccessfully = await ModbusRtuMaster.PTSA_Set4To20mAValue(Convert.ToSingle(promptResult.Value));
                }
                await dialogs.AlertAsync(setSuccessfully ? ST500Calibration_Alert_ZeroSuccess : ST500Calibration_Alert_ZeroFail);
            }
            await Task.Delay(4000);
            ToggleDeviceValueReading(true);
        }
        /// <summary>
        /// Builds the chart and replaces both reading collections, so earlier points are dropped on
        /// every call. Assigning ChartModel at the end is what lets UpdateAction start plotting.
        /// </summary>
        public override PlotModel CreateChartModel()
        {
            TAGReadings = new ObservableCollection<ReadingPoint>();
            PTSAReadings = new ObservableCollection<ReadingPoint>();
            var plotModel = new PlotModel
            {
                Title = G_Reading
            };
            // Shared X axis of wall-clock time shown as minutes:seconds; zoom and pan are off on
            // every axis built here.
            DateTimeAxis timeAxis = new DateTimeAxis
            {
                Title = ProbeChartViewModel_ChartxAxisTitle,
                Position = AxisPosition.Bottom,
                IntervalType = DateTimeIntervalType.Auto,
                TickStyle = TickStyle.None,
                StringFormat = "mm:ss",
                IsZoomEnabled = false,
                IsPanEnabled = false,
                AxislineStyle = LineStyle.Solid,
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineStyle = LineStyle.Dot
            };
            plotModel.Axes.Add(timeAxis);

            // Key "TAG" must match the TAG series' YAxisKey. The maximum starts at
            // ProductId.GetUpperRange(), and the axis is later passed to AutoScaleChart in
            // UpdateAction.
            TAGAxis = new LinearAxis
            {
                Key = "TAG",
                Title = MeasuredName_2,
                TitleColor = OxyColors.Blue,
                AxislineColor = OxyColors.Blue,
                TicklineColor = OxyColors.Blue,
                MinorTicklineColor = OxyColors.Blue,
                Position = AxisPosition.Left,
                TickStyle = TickStyle.None,
                AxislineStyle = LineStyle.Solid,
                IsPanEnabled = false,
                IsZoomEnabled = false,
                Maximum = ProductId.GetUpperRange(),
                MajorStep = 20,
                MinorStep = 10,
                Minimum = 0,
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineStyle = LineStyle.Dot,
                StringFormat = "F2"
            };
            plotModel.Axes.Add(TAGAxis);

            // Right axis for the PTSA series, keyed "PTSA", starting at a fixed 0 to 500 range.
            PTSAAxis = new LinearAxis
            {
                Key = "PTSA",
                Title = MeasuredName_1,
                TitleColor = OxyColors.Green,
                AxislineColor = OxyColors.Green,
                TicklineColor = OxyColors.Green,
                MinorTicklineColor = OxyColors.Green,
                Position = AxisPosition.Right,
                TickStyle = TickStyle.None,
                IsPanEnabled = false,
                IsZoomEnabled = false,
                Maximum = 500,
                MajorStep = 100,
                MinorStep = 50,
                Minimum = 0,
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineStyle = LineStyle.None,
                StringFormat = "F2"
            };
            plotModel.Axes.Add(PTSAAxis);

            // Mapping turns each ReadingPoint into a point of (time converted to an OxyPlot
            // double, Reading). The tracker shows the X axis title and value on one line, then the
            // Y axis title and value to two decimals.
            TAGSeries = new LineSeries()
            {
                LineStyle = LineStyle.Automatic,
                Mapping = item =>
                     new DataPoint(DateTimeAxis.ToDouble(((ReadingPoint)item).Time),
                         ((ReadingPoint)item).Reading),
                ItemsSource = TAGReadings,
                YAxisKey = "TAG",
                Color = OxyColors.Blue,
                TrackerFormatString = $"{{1}}: {{2}} {Environment.NewLine}{{3}}: {{4:F2}}",
            };
            plotModel.Series.Add(TAGSeries);
            // Same mapping and tracker as the TAG series, bound to PTSAReadings on the right axis.
            PTSASeries = new LineSeries()
            {
                LineStyle = LineStyle.Automatic,
                Mapping = item =>
                    new DataPoint(DateTimeAxis.ToDouble(((ReadingPoint)item).Time),
                        ((ReadingPoint)item).Reading),
                ItemsSource = PTSAReadings,
                YAxisKey = "PTSA",
                Color = OxyColors.Green,
                TrackerFormatString = $"{{1}}: {{2}} {Environment.NewLine}{{3}}: {{4:F2}}",
            };
            plotModel.Series.Add(PTSASeries);
            ChartModel = plotModel;
            return plotModel;
        }

        /// <summary>
        /// Handles one probe reading. Both text fields are updated first, then each channel whose
        /// value is not NaN is scaled, appended and redrawn. When TAG is not NaN, a default time is
        /// replaced by DateTime.Now in the TAG step, and that same time is used in the PTSA step.
        /// </summary>
        public override void UpdateAction(ProbeReading reading, DateTime time)
        {
            // Data must contain both the "TAG" and "PTSA" keys; a NaN value is shown as the
            // culture's NaN text.
            TAGReadingStr = reading.Data["TAG"].ToString("F1");
            PTSAReadingStr = reading.Data["PTSA"].ToString("F1");
            // Until CreateChartModel has run there is no chart, so only the text fields change.
            if (ChartModel is null)
            {
                return;
            }
            if (!float.IsNaN(reading.Data["TAG"]))
            {
                if (time == default)
                {
                    time = DateTime.Now;
                }
                // Both channels pass the same MaxReading field by reference, with 100f for TAG and
                // 500f for PTSA as the last argument.
                AutoScaleChart(TAGAxis, reading.Data["TAG"], ref MaxReading, 100f);
                // The chart draws from these collections, so they are changed under SyncRoot. At
                // 10,000 points the oldest is removed before the add: Count goes 10000 → 9999 →
                // 10000.
                lock (ChartModel.SyncRoot)
                {
                    if (TAGReadings.Count >= 10000)
                    {
                        TAGReadings.RemoveAt(0);
                }

                // Points dated in the year 2000 or earlier are not added; the trimming above still
                // runs for them.
                if (time.Year > 2000)
                {
                    TAGReadings.Add(new ReadingPoint
                    {
                        Time = time,
                        ValueUnit = new ValueUnit
                        {
                            Value = reading.Data["TAG"],
                        },
                    });
                }
                }
                // InvalidatePlot(true) makes the series re-read its ItemsSource; the call is
                // posted to the main thread, where the view redraws.
                Mvx.Resolve<IMvxMainThreadDispatcher>().RequestMainThreadAction(() => { ChartModel.InvalidatePlot(true); });
            }
            // PTSA path, repeating the TAG steps above with PTSAAxis and PTSAReadings.
            if (!float.IsNaN(reading.Data["PTSA"]))
            {
                if (time == default)
                {
                    time = DateTime.Now;
                }
                AutoScaleChart(PTSAAxis, reading.Data["PTSA"], ref MaxReading, 500f);
                lock (ChartModel.SyncRoot)
                {
                    if (PTSAReadings.Count >= 10000)
                    {
                        PTSAReadings.RemoveAt(0);
                }

                if (time.Year > 2000)
                {
                    PTSAReadings.Add(new ReadingPoint
                    {
                        Time = time,
                        ValueUnit = new ValueUnit
                        {
                            Value = reading.Data["PTSA"],
                        },
                    });
                }
                }
                Mvx.Resolve<IMvxMainThreadDispatcher>().RequestMainThreadAction(() => { ChartModel.InvalidatePlot(true); });
            }
        }
    }
}
