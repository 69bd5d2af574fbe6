/*
 * Drives calibration of an ST750 probe over Modbus RTU and charts its live main reading. The zero,
 * slope, 20 mA span and factory-restore actions each follow the same sequence: pause device
 * reading, ask the user through a dialog, call the matching method on the ST750 master under a
 * loading indicator, report the outcome, then wait 4 seconds before reading resumes.
 * CreateChartModel builds the plot, its left axis and the point collection. UpdateAction then
 * pushes each incoming reading into that collection under the chart's lock. UpdateAction always
 * refreshes the reading text, but it plots only once ChartModel is set.
 */
using Acr.UserDialogs;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using torsaTix.Core.Resources;
using torsaTix.Model;
using torsaTix.Modbus;

namespace torsaTix.Core.ViewModels
{
    [MvvmCross.Preserve(AllMembers = true)]
    public class ST750Calibration : ProbeCalibration
    {
        /// <summary>
        /// Starts with the chromaticity label as the measure type, which also becomes the chart's
        /// Y-axis title, and shows the factory-restore button.
        /// </summary>
        public ST750Calibration(ST750ModbusRtuMaster ble, DevicePageParameter param) : base(ble, param)
        {
            this.MeasureType = Resources.Resources.G_Chromaticity;
            this.RestoreFatcoryButtonVisible = true;
        }
        private string measureType;
        /// <summary>
        /// 测量类型
        /// </summary>
        public string MeasureType
        {
            get
            {
                return this.measureType;
            }
            set
            {
                // The equality check means assigning the same text again raises no PropertyChanged
                // notification.
                if (string.Equals(this.measureType, value))
                {
                    return;
                }
                this.measureType = value;
                this.RaisePropertyChanged(() => MeasureType);
            }
        }
        private string mainReadingStr;
        /// <summary>
        /// 主读数（text）
        /// </summary>
        public string MainReadingStr
        {
            get
            {
                return this.mainReadingStr;
            }
            set
            {
                // Only a changed value reaches the binding, so repeated identical readings do not
                // trigger redundant UI updates.
                if (string.Equals(this.mainReadingStr, value))
                {
                    return;
                }

                this.mainReadingStr = value;
                this.RaisePropertyChanged(() => MainReadingStr);
            }
        }

        private string tempReadingStr;
        /// <summary>
        /// 温度读数（text）
        /// </summary>
        public string TempReadingStr
        {
            get
            {
                return this.tempReadingStr;
            }
            set
            {
                if (string.Equals(this.tempReadingStr, value))
                {
                    return;
                }

                this.tempReadingStr = value;
                this.RaisePropertyChanged(() => TempReadingStr);
            }
        }

        private bool restoreFatcoryButtonVisible;
        /// <summary>
        /// 恢复出厂设置按钮是否可见
        /// </summary>
        public bool RestoreFatcoryButtonVisible
        {
            get
            {
                return this.restoreFatcoryButtonVisible;
            }
            set
            {
                // Skips notification when visibility is unchanged.
                if (this.restoreFatcoryButtonVisible == value)
                {
                    return;
                }

                restoreFatcoryButtonVisible = value;
                this.RaisePropertyChanged(() => RestoreFatcoryButtonVisible);
            }
        }

        /// <summary>
        /// Narrows the base master to the ST750 type so that ZeroCal, SlopeCal, Set4To20mAValue and
        /// RestoreFactoryParameter can be called. The commands treat a null master as a failure
        /// instead of calling through it.
        /// </summary>
        public ST750ModbusRtuMaster ModbusRtuMaster
        {
            get
            {
                return (ST750ModbusRtuMaster)base.ModbusRtuMaster;
            }
        }
        /// <summary>
        /// Kept so that UpdateAction can rescale this axis as readings arrive.
        /// </summary>
        private LinearAxis MainReadingAxis;
        private LineSeries MainReadingSeries;
        /// <summary>
        /// Backing collection for the line series. UpdateAction appends to it and trims it while
        /// holding the chart's SyncRoot.
        /// </summary>
        private ObservableCollection<ReadingPoint> MainReadings;

        /// <summary>
        /// Each getter access builds a new MvxCommand wrapping the async void handler, so the
        /// command never reports that it is still running.
        /// </summary>
        public ICommand ZeroCommand => new MvxCommand(DoZeroCalibrationAsync);
        public ICommand SlopeCommand => new MvxCommand(DoSlopeCalibrationAsync);
        public ICommand Span20mACommand => new MvxCommand(DoSpan20mAAsync);
        public ICommand RestoreFatcoryCommand => new MvxCommand(DoRestoreFactoryParamAsync);

        protected override PromptConfig GetPromptConfig(string param)
        {
            // The message shows the accepted range as lower+1 to upper. This matches
            // IsCalibrationValid, whose open bounds lower+0.9 and upper+0.1 accept the same
            // endpoints.
            string message = string.Format(Resources.Resources.ST750Calibration_Prompt_SlopeMessage,
                                                MeasureType, ProductId.GetLowerRange() + 1, ProductId.GetUpperRange());
            string title = Resources.Resources.G_SlopeCalibration;
            return new Acr.UserDialogs.PromptConfig
            {
                IsCancellable = true,
                OkText = Resources.Resources.HM1500Calibration_Prompt_OkText,
                Placeholder = "100.0",
                InputType = InputType.DecimalNumber,
                Title = title,
                Message = message,
                OnTextChanged = arg =>
                {
                    // Recomputes IsValid on every keystroke, so the OK action is enabled only
                    // while the text parses to a float inside the calibration window. Null or
                    // unparsable text disables it.
                    if (arg.Value != null)
                    {
                        try
                        {
                            float val;
                            if (float.TryParse(arg.Value, out val))
                            { arg.IsValid = IsCalibrationValid(val); }
                            else
                            { arg.IsValid = false; }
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
                },
            };
        }

        public bool IsCalibrationValid(float concentration)
        {
            // Open interval with small margins. For example, with a range of 0 to 100, the value
            // 1.0 passes (1.0 > 0.9), 100.0 passes (100.0 < 100.1), and 0.5 or 100.2 fail.
            if (concentration < ProductId.GetUpperRange() + 0.1 && concentration > ProductId.GetLowerRange() + 0.9)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Do zero calibration
        /// </summary>
        public async void DoZeroCalibrationAsync()
        {
            // Reading stays paused for the whole dialog and device exchange. It is re-enabled only
            // after the trailing delay, including when the user cancels.
            ToggleDeviceValueReading(false);
            var dialogs = Mvx.Resolve<IUserDialogs>();
            if (await dialogs.ConfirmAsync(Resources.Resources.ST500Calibration_Dialog_ZeroConfirmText,
                                            Resources.Resources.G_ZeroCalibration,
                                            Resources.Resources.ST500Calibration_Dialog_ZeroConfirmButtonText))
            {
                ST750CalResult result;
                using (dialogs.Loading(Resources.Resources.ST500Calibration_Dialog_ZeroLoadingText))
                {
                    // The loading indicator is disposed as soon as the device replies, so it never
                    // overlaps the result alert.
                    result = ModbusRtuMaster != null ? await ModbusRtuMaster.ZeroCal() : ST750CalResult.Other_Err;
                }

                // On failure, the alert body is the result's ToText() description and the title is
                // the generic failure text.
                await dialogs.AlertAsync(result == ST750CalResult.Success ? Resources.Resources.ST500Calibration_Alert_ZeroSuccess : result.ToText(),
                                          result == ST750CalResult.Success ? Resources.Resources.ST500Calibration_Alert_ZeroSuccess : Resources.Resources.ST500Calibration_Alert_ZeroFail);
            }
            // The 4-second wait applies to both the confirmed and the cancelled path, so polling
            // resumes at least 4 s after the dialog closes.
            await System.Threading.Tasks.Task.Delay(4000);
            ToggleDeviceValueReading(true);
        }

        /// <summary>
        /// Do slope calibration
        /// </summary>
        public async void DoSlopeCalibrationAsync()
        {
            ToggleDeviceValueReading(false);
            var dialogs = Mvx.Resolve<IUserDialogs>();

            // Uses the validated prompt from GetPromptConfig, so a confirmed entry has already
            // passed IsCalibrationValid.
            var result = await dialogs.PromptAsync(config: GetPromptConfig(string.Empty));
            if (result.Ok)
            {
                float val;
                // The text is parsed again here because the prompt result carries only the raw
                // string.
                if (!float.TryParse(result.Text, out val))
                {
                    return;
                }
                ST750CalResult calResult;
                using (dialogs.Loading(Resources.Resources.ST500Calibration_Dialog_ZeroLoadingText))
                {
                    try
                    {
                        // A cancelled device task is logged and reported as Other_Err, so it shows
                        // the failure alert instead of escaping the async void method.
                        calResult = ModbusRtuMaster != null ? await ModbusRtuMaster.SlopeCal(val) : ST750CalResult.Other_Err;
                    }
                    catch (TaskCanceledException e)
                    {
                        LogUtil.Info(e.ToString());
                        calResult = ST750CalResult.Other_Err;
                    }
                }
                // On failure, the alert body shows the enum name from ToString().
                await dialogs.AlertAsync(calResult == ST750CalResult.Success ? Resources.Resources.ST500Calibration_Alert_ZeroSuccess : calResult.ToString(),
                                         calResult == ST750CalResult.Success ? Resources.Resources.ST500Calibration_Alert_ZeroSuccess : Resources.Resources.ST500Calibration_Alert_ZeroFail);

            }
            await System.Threading.Tasks.Task.Delay(4000);
            ToggleDeviceValueReading(true);
        }

        public async void DoRestoreFactoryParamAsync()
        {
            ToggleDeviceValueReading(false);
            var dialogs = Mvx.Resolve<IUserDialogs>();
            var confirmResule = await dialogs.ConfirmAsync(Resources.Resources.G_RestoreParamMessage,
                                                            Resources.Resources.G_Restore_Factory_Param,
                                                            Resources.Resources.G_OK);
            // On cancel, reading resumes at once with no 4-second delay, unlike the other actions.
            if (!confirmResule)
            {
                ToggleDeviceValueReading(true);
                return;
            }

            ST750CalResult result;
            using (dialogs.Loading(Resources.Resources.G_Restore_Factory_Param))
            {
                result = ModbusRtuMaster != null ? await ModbusRtuMaster.RestoreFactoryParameter() : ST750CalResult.Other_Err;
            }
            // Only Restore_Success counts as success here. Any other code, including Success, is
            // reported as a failed restore.
            await dialogs.AlertAsync(result == ST750CalResult.Restore_Success ? Resources.Resources.G_Restore_Succeed : Resources.Resources.G_Restore_Failed,
                                     result == ST750CalResult.Restore_Success ? Resources.Resources.G_Restore_Succeed : Resources.Resources.G_Restore_Failed);
            await System.Threading.Tasks.Task.Delay(4000);
            ToggleDeviceValueReading(true);


        }

        /// <summary>
        /// Do Span 20mA calibration
        /// </summary>
        public async void DoSpan20mAAsync()
        {
            ToggleDeviceValueReading(false);
            var dialogs = Mvx.Resolve<IUserDialogs>();
            // Truncates the upper range to an integer for both the message and the validation
            // bound. For example, an upper range of 100.5 accepts values in the range (lower,
            // 100].
            int upperRange = (int) ProductId.GetUpperRange();
            var result = await dialogs.PromptAsync(new PromptConfig
            {
                IsCancellable = true,
                OkText = Resources.Resources.ST500Calibration_Dialog_Set20mASpanOkText,
                InputType = InputType.DecimalNumber,
                Title = string.Format(Resources.Resources.ST500Calibration_Dialog_Set20mASpanTitle, ProductId.GetUnit()),
                Message = string.Format(Resources.Resources.ST500Calibration_Dialog_Set20mASpanMessage, upperRange, ProductId.GetUnit()),
                OnTextChanged = arg =>
                {
                    if (arg.Value != null)
                    {
                        try
                        {
                            var val = Convert.ToDouble(arg.Value);
                            arg.IsValid = val > ProductId.GetLowerRange() && val <= upperRange;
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
                },
            });

            if (result.Ok)
            {
                bool response = true;
                using (dialogs.Loading(Resources.Resources.ST500Calibration_Dialog_Set20mASpanLoadingText))
                {
                    // The entered text is converted again to float for the device. Validation ran
                    // on a double, so this reuses already-accepted input.
                    response = ModbusRtuMaster != null ? await ModbusRtuMaster.Set4To20mAValue(Convert.ToSingle(result.Value)) : false;
                }
                // Only a boolean comes back, so success and failure share the generic
                // zero-calibration texts.
                await dialogs.AlertAsync(response ? Resources.Resources.ST500Calibration_Alert_ZeroSuccess : Resources.Resources.ST500Calibration_Alert_ZeroFail);
            }
            await System.Threading.Tasks.Task.Delay(4000);
            ToggleDeviceValueReading(true);
        }


        public override PlotModel CreateChartModel()
        {
            // Replaces the point collection, so any previously charted readings are dropped when
            // the chart is rebuilt.
            MainReadings = new ObservableCollection<ReadingPoint>();

            var model = new PlotModel { Title = Resources.Resources.G_Reading };
            // Time axis labelled minutes:seconds, with zoom and pan disabled so the view follows
            // incoming data.
            var xAxis = new DateTimeAxis
            {
                Title = Resources.Resources.ProbeChartViewModel_ChartxAxisTitle,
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

            model.Axes.Add(xAxis);

            // The key "Main" ties this axis to the series below through YAxisKey. The axis starts
            // fixed at 0 to the product's upper range, and AutoScaleChart may widen it later.
            MainReadingAxis = new LinearAxis
            {
                Key = "Main",
                Title = MeasureType,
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
            model.Axes.Add(MainReadingAxis);

            MainReadingSeries = new LineSeries
            {
                LineStyle = LineStyle.Automatic,
                Mapping = (item) => new DataPoint(DateTimeAxis.ToDouble(((ReadingPoint)item).Time), ((ReadingPoint)item).Reading),
                ItemsSource = MainReadings,
                YAxisKey = "Main",
                Color = OxyColors.Blue,
            };

            // In the tracker, {1}/{2} are the X-axis title and time, and {3}/{4} are the Y-axis
            // title and the value with two decimals.
            MainReadingSeries.TrackerFormatString = "{1}: {2} " + Environment.NewLine + "{3}: {4:F2}";
            model.Series.Add(MainReadingSeries);
            // Stores the model in the base property that UpdateAction checks before plotting.
            ChartModel = model;
            return model;
        }

        public override void UpdateAction(ProbeReading reading, DateTime time)
        {
            // Updates the text before the chart checks, so the label still changes when no chart
            // exists or the reading is NaN.
            MainReadingStr = reading.Data["MainReading"].ToString(ProductId.GetFormatString());
            if (ChartModel == null) { return; }
            if (!float.IsNaN(reading.Data["MainReading"]))
            {
                // A default timestamp is replaced with the current local time.
                if (time == default(DateTime))
                {
                    time = DateTime.Now;
                }
                // Adjusts the axis against the running maximum kept in MaxReading, passing the
                // product's upper range.
                this.AutoScaleChart(MainReadingAxis, reading.Data["MainReading"], ref this.MaxReading, ProductId.GetUpperRange());
                // Mutating the items source under SyncRoot keeps the collection from changing
                // while OxyPlot renders it.
                lock (ChartModel.SyncRoot)
                {
                    // Caps the history at 10,000 points by dropping the oldest one before adding,
                    // so the count never exceeds 10,000.
                    if (MainReadings.Count >= 10000)
                    {
                        MainReadings.RemoveAt(0);
                }
                // Points dated in or before the year 2000 are not plotted, but they have already
                // updated the text and the axis scaling.
                if (time.Year > 2000) { MainReadings.Add(new ReadingPoint() { Time = time,
                    ValueUnit = new ValueUnit() { Value = reading.Data["MainReading"] } }); }
                }
                // Redraws on the main thread after the lock is released. Passing true makes
                // OxyPlot re-read ItemsSource, so the new point appears.
                Mvx.Resolve<IMvxMainThreadDispatcher>().RequestMainThreadAction(() =>
                {
                    ChartModel.InvalidatePlot(true);
                });
            }
        }
    }
}
