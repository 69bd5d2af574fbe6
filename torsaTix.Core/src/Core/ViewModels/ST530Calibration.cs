/*
 * Calibration screen logic for a PTSA reading, which the chart shows as NaNO2, built on
 * ProbeCalibration. Each of the four commands pauses device value reading and asks the user
 * through Acr.UserDialogs. It then runs one call on the ST588ModbusRtuMaster behind a loading
 * mask, shows the outcome, and normally waits 4000 ms before it resumes reading. UpdateAction
 * receives readings and refreshes ReadingStr every time. Once CreateChartModel has built
 * ChartModel, the left axis and the Readings collection, UpdateAction also appends points under
 * the chart's SyncRoot lock and asks the main thread to redraw.
 */
using MvvmCross;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using MvvmCross.Commands;
using MvvmCross.Base;
using torsaTix.Core.Resources;
using torsaTix.Model;
using Xamarin.Forms;
using torsaTix.Modbus;

namespace torsaTix.Core.ViewModels
{
    [Preserve(AllMembers = true)]
    public class ST530Calibration : ProbeCalibration
    {
        /// <summary>
        /// Latest PTSA value as text with one decimal, written by UpdateAction.
        /// </summary>
        private string _readingStr;
        /// <summary>
        /// Left NaNO2 axis and its line series; both stay null until CreateChartModel runs.
        /// </summary>
        private LinearAxis Axis;
        private LineSeries Series;
        /// <summary>
        /// Data source bound to Series.ItemsSource. UpdateAction changes it only inside the
        /// ChartModel.SyncRoot lock and caps it at 10000 points.
        /// </summary>
        private ObservableCollection<ReadingPoint> Readings;
        private bool _restoreFatcoryButtonVisible = true;

        public ST530Calibration(ST588ModbusRtuMaster ble, DevicePageParameter param)
            : base(ble, param)
        {
        }

        /// <summary>
        /// Hides the base property behind the device-specific type. A null base value casts to
        /// null, so the ?. calls below fall back to HM1500CalUnknow.
        /// </summary>
        public new ST588ModbusRtuMaster ModbusRtuMaster => (ST588ModbusRtuMaster)base.ModbusRtuMaster;

        public string ReadingStr
        {
            get
            {
                return _readingStr;
            }

            set
            {
                // Ordinal comparison skips the change notification when the text is identical.
                if (string.Equals(_readingStr, value, StringComparison.Ordinal))
                {
                    return;
                }

                _readingStr = value;
                RaisePropertyChanged(() => ReadingStr);
            }
        }

        public bool RestoreFatcoryButtonVisible
        {
            get
            {
                return _restoreFatcoryButtonVisible;
            }

            set
            {
                if (_restoreFatcoryButtonVisible == value)
                {
                    return;
                }

                _restoreFatcoryButtonVisible = value;
                RaisePropertyChanged(() => RestoreFatcoryButtonVisible);
            }
        }

        /// <summary>
        /// Each read of these command properties builds a new MvxCommand around its handler.
        /// </summary>
        public ICommand ZeroCommand => new MvxCommand(DoZeroCalibrationAsync);

        public ICommand SlopeCommand => new MvxCommand(DoSlopeCalibrationAsync);

        public ICommand RestoreFatcoryCommand => new MvxCommand(DoRestoreFactoryParamAsync);

        public ICommand Span20mACommand => new MvxCommand(DoSpan20mAAsync);

        /// <summary>
        /// Builds the slope prompt with NaNO2 in the message. OnTextChanged re-evaluates
        /// arg.IsValid on every edit: the text must parse as a float and pass IsCalibrationValid.
        /// </summary>
        protected override PromptConfig GetPromptConfig(string param)
        {
            string message = string.Format(Resources.Resources.HM1500Calibration_Prompt_SlopeST500Message, "NaNO2");
            string title = Resources.Resources.G_SlopeCalibration;
            return new PromptConfig
            {
                IsCancellable = true,
                OkText = Resources.Resources.HM1500Calibration_Prompt_OkText,
                Placeholder = "2000",
                InputType = InputType.Number,
                Title = title,
                Message = message,
                OnTextChanged = (arg) =>
                {
                    // Null text is invalid, and empty text also fails float.TryParse, so both
                    // leave the input rejected.
                    if (arg.Value != null)
                    {
                        try
                        {
                            if (float.TryParse(arg.Value, out var value))
                            {
                                arg.IsValid = IsCalibrationValid(value);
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
        }

        // 檢查校正值是否符合範圍
        public bool IsCalibrationValid(float value)
        {
            // Accepted range is (0, 2000]: 0 gives false, 2000 gives true, 2000.5 gives false.
            return value > 0 && value <= 2000 ? true : false;
        }

        public async void DoZeroCalibrationAsync()
        {
            // Device reading stops before any dialog is shown; every completed path below turns it
            // back on at the end.
            ToggleDeviceValueReading(false);

            IUserDialogs dialogs = Mvx.Resolve<IUserDialogs>();
            if (await dialogs.ConfirmAsync(
                Resources.Resources.ST500Calibration_Dialog_ZeroConfirmText,
                Resources.Resources.G_ZeroCalibration,
                Resources.Resources.ST500Calibration_Dialog_ZeroConfirmButtonText))
            {
                ST588CalResult result;
                using (dialogs.Loading(Resources.Resources.ST500Calibration_Dialog_ZeroLoadingText, null, null, true, MaskType.Black))
                {
                    // With no master the result is HM1500CalUnknow, which leads to the fail alert
                    // showing result.ToText().
                    result = await (ModbusRtuMaster?.PTSA_ZeroCal() ?? Task.FromResult(ST588CalResult.HM1500CalUnknow));
                }
                await dialogs.AlertAsync(
                    result == ST588CalResult.HM1500CalSuccess ? Resources.Resources.ST500Calibration_Alert_ZeroSuccess : result.ToText(),
                    result == ST588CalResult.HM1500CalSuccess ? Resources.Resources.ST500Calibration_Alert_ZeroSuccess : Resources.Resources.ST500Calibration_Alert_ZeroFail);
            }

            // The 4000 ms pause also runs when the user cancels the confirmation, before reading
            // resumes.
            await Task.Delay(4000);

            ToggleDeviceValueReading(true);
        }

        public async void DoRestoreFactoryParamAsync()
        {
            ToggleDeviceValueReading(false);

            IUserDialogs dialogs = Mvx.Resolve<IUserDialogs>();

            if (await dialogs.ConfirmAsync(Resources.Resources.G_RestoreParamMessage, Resources.Resources.G_Restore_Factory_Param, Resources.Resources.G_OK))
            {
                ST588CalResult value;
                using (dialogs.Loading(Resources.Resources.G_Restore_Factory_Param, null, null, true, MaskType.Black))
                {
                    value = await (ModbusRtuMaster?.RestoreFactoryParameter() ?? Task.FromResult(ST588CalResult.HM1500CalUnknow));
                }
                // Success is decided by comparing the enum's integer value with 517; the alert's
                // title and message use the same string.
                await dialogs.AlertAsync((int)value == 517 ? Resources.Resources.G_Restore_Succeed : Resources.Resources.G_Restore_Failed, (int)value == 517 ? Resources.Resources.G_Restore_Succeed : Resources.Resources.G_Restore_Failed);
            }

            await Task.Delay(4000);

            ToggleDeviceValueReading(true);
        }

        public async void DoSlopeCalibrationAsync()
        {
            ToggleDeviceValueReading(false);

            IUserDialogs dialogs = Mvx.Resolve<IUserDialogs>();

            var promptResult = await dialogs.PromptAsync(GetPromptConfig("PTSA"));
            if (promptResult.Ok)
            {
                // The prompt accepts any float in range, but the device call needs a ushort. Text
                // such as 12.5 therefore ends here, and reading resumes at once without the 4000
                // ms wait.
                if (!ushort.TryParse(promptResult.Text, out var value))
                {
                    ToggleDeviceValueReading(true);
                    return;
                }

                ST588CalResult result;
                using (dialogs.Loading(Resources.Resources.ST500Calibration_Dialog_ZeroLoadingText, null, null, true, MaskType.Black))
                {
                    try
                    {
                        result = await (ModbusRtuMaster?.PTSA_SlopeCal(value) ?? Task.FromResult(ST588CalResult.HM1500CalUnknow));
                    }
                    catch (TaskCanceledException e)
                    {
                        LogUtil.Info(e.ToString());
                        result = ST588CalResult.HM1500CalUnknow;
                    }
                }
                // On failure the message is result.ToString(), the enum member name, rather than
                // the ToText form used by zero calibration.
                await dialogs.AlertAsync(
                    result == ST588CalResult.HM1500CalSuccess ? Resources.Resources.ST500Calibration_Alert_ZeroSuccess : result.ToString(),
                    result == ST588CalResult.HM1500CalSuccess ? Resources.Resources.ST500Calibration_Alert_ZeroSuccess : Resources.Resources.ST500Calibration_Alert_ZeroFail);
            }

            await Task.Delay(4000);

            ToggleDeviceValueReading(true);
        }

        public async void DoSpan20mAAsync()
        {
            ToggleDeviceValueReading(false);

            IUserDialogs dialogs = Mvx.Resolve<IUserDialogs>();
            // Captured by the validator lambda and formatted into the message, so the accepted
            // span is (0, 2000] ppm.
            int upperRange = 2000;

            var result = await dialogs.PromptAsync(new PromptConfig
            {
                IsCancellable = true,
                OkText = Resources.Resources.ST500Calibration_Dialog_Set20mASpanOkText,
                InputType = InputType.DecimalNumber,
                Title = string.Format(Resources.Resources.ST500Calibration_Dialog_Set20mASpanTitle, "ppm"),
                Message = string.Format(Resources.Resources.ST500Calibration_Dialog_Set20mASpanMessage, upperRange, "ppm"),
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

            if (result.Ok)
            {
                var slopeResult = false;
                using (dialogs.Loading(Resources.Resources.ST500Calibration_Dialog_Set20mASpanLoadingText, null, null, true, MaskType.Black))
                {
                    // The validated text is converted again, this time to float, and sent as the
                    // span value.
                    slopeResult = await ModbusRtuMaster.PTSA_Set4To20mAValue(Convert.ToSingle(result.Value));
                }
                await dialogs.AlertAsync(slopeResult ? Resources.Resources.ST500Calibration_Alert_ZeroSuccess : Resources.Resources.ST500Calibration_Alert_ZeroFail);
            }

            await Task.Delay(4000);

            ToggleDeviceValueReading(true);
        }

        // 當有讀取值時，更新此ViewModel裡的對應屬性
        public override void UpdateAction(ProbeReading reading, DateTime time)
        {
            // Set before the chart check, so the text updates even when no chart exists; F1 turns
            // 12.34 into "12.3".
            ReadingStr = reading.Data["PTSA"].ToString("F1");

            if (ChartModel == null)
            {
                return;
            }

            if (!float.IsNaN(reading.Data["PTSA"]))
            {
                // A default timestamp is replaced with the current time so the point can pass the
                // year filter below.
                if (time == default(DateTime))
                {
                    time = DateTime.Now;
                }

                // Rescales the NaNO2 axis with the constant 2000 and with MaxReading carried by
                // reference across calls.
                AutoScaleChart(Axis, reading.Data["PTSA"], ref MaxReading, 2000);

                // OxyPlot renders under SyncRoot, so holding it keeps a redraw from seeing
                // Readings half-changed.
                lock (ChartModel.SyncRoot)
                {
                // Dropping the oldest point at 10000 keeps the count at most 10000 after the add.
                if (Readings.Count >= 10000)
                {
                    Readings.RemoveAt(0);
                }

                // Points dated year 2000 or earlier are left off the chart. Because of the swap
                // above, such times can only come from the caller.
                if (time.Year > 2000)
                {
                    var ori_data = new ValueUnit { Value = reading.Data["PTSA"] };
                    var rp = new ReadingPoint { Time = time, ValueUnit = ori_data };
                    Readings.Add(rp);
                }
                }

                // The redraw is sent to the main thread; passing true to InvalidatePlot makes
                // OxyPlot reread the points from ItemsSource.
                Mvx.Resolve<IMvxMainThreadDispatcher>().RequestMainThreadAction(
                    () => ChartModel.InvalidatePlot(true), true);
            }
        }

        // 創建圖形化所需的物件
        public override PlotModel CreateChartModel()
        {
            // A new collection replaces the old one, so rebuilding the chart discards all earlier
            // points.
            Readings = new ObservableCollection<ReadingPoint>();

            var chartModel = new PlotModel();
            chartModel.Title = Resources.Resources.G_Reading;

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
            chartModel.Axes.Add(xAxis);
            // Key NaNO2 links this axis to the series through YAxisKey; its fixed 0 to 2000 range
            // equals the calibration limit.
            Axis = new LinearAxis()
            {
                Key = "NaNO2",
                Title = "NaNO2",
                TitleColor = OxyColors.Green,
                AxislineColor = OxyColors.Green,
                TicklineColor = OxyColors.Green,
                MinorTicklineColor = OxyColors.Green,
                Position = AxisPosition.Left,
                TickStyle = TickStyle.None,
                IsPanEnabled = false,
                IsZoomEnabled = false,
                Maximum = 2000,
                MajorStep=500,
                MinorStep = 200,
                Minimum = 0,
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineStyle = LineStyle.None,
                StringFormat = "F2"
            };

            chartModel.Axes.Add(Axis);

            Series = new LineSeries
            {
                LineStyle = LineStyle.Automatic,
                Mapping = (item) =>
                new DataPoint(
                    DateTimeAxis.ToDouble(((ReadingPoint)item).Time),
                    ((ReadingPoint)item).Reading),
                ItemsSource = Readings,
                YAxisKey = "NaNO2",
                Color = OxyColors.Green,
                TrackerFormatString = $"{{1}}: {{2}} {Environment.NewLine}{{3}}: {{4:F2}}"
            };

            chartModel.Series.Add(Series);

            // Once ChartModel is set, UpdateAction starts plotting; before that it returns right
            // after updating the text.
            ChartModel = chartModel;

            return chartModel;
        }
    }
}
