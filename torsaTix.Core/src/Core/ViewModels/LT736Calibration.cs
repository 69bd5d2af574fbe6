/*
 * Drives the calibration screen for one probe type: it shows the live reading as text and as a
 * time chart, and offers slope calibration at four ranges, setting the 20 mA span, and restoring
 * factory parameters. Each command first pauses device polling with
 * ToggleDeviceValueReading(false), prompts the user, runs one Modbus call on the typed master
 * under a loading dialog, reports the outcome, then waits four seconds before resuming polling.
 * UpdateAction always refreshes the text, but it only plots once ChartModel is set, which
 * CreateChartModel does. CreateChartModel also builds the MainReadings collection that the series
 * is bound to.
 */
using System;
using System.Windows.Input;
using Acr.UserDialogs;
using MvvmCross;
using MvvmCross.Commands;
using System.Threading.Tasks;
using OxyPlot.Axes;
using torsaTix.Core.Resources;
using OxyPlot;
using OxyPlot.Series;
using MvvmCross.Base;
using torsaTix.Model;
using torsaTix.Modbus;
using System.Collections.ObjectModel;

namespace torsaTix.Core.ViewModels
{
    [MvvmCross.Preserve(AllMembers = true)]
    public class LT736Calibration : ProbeCalibration
    {
        string mainReadingStr;
        bool restoreFatcoryButtonVisible;

        /// <summary>
        /// Left value axis keyed "Main". It is created in CreateChartModel and rescaled on every
        /// plotted reading through AutoScaleChart.
        /// </summary>
        LinearAxis MainReadingAxis;

        LineSeries MainReadingSeries;

        /// <summary>
        /// Items source of MainReadingSeries. It stays null until CreateChartModel runs, and each
        /// call to that method replaces it with an empty collection, dropping earlier points.
        /// </summary>
        ObservableCollection<ReadingPoint> MainReadings;

        /// <summary>
        /// Init the specified ble.
        /// </summary>
        /// <param name="ble">Ble.</param>
        public LT736Calibration(LT736ModbusRtuMaster ble, DevicePageParameter param) : base(ble, param)
        {

            // The restore-factory button is shown only when ProductId, cast to int, equals one of
            // these two values. For every other product the flag stays false.
            RestoreFatcoryButtonVisible = (int)ProductId == 53215 || (int)ProductId == 53223;
        }

        /// <summary>
        /// If Set, raises the property changed event.
        /// </summary>
        public string MainReadingStr
        {
            get
            {
                return mainReadingStr;
            }
            set
            {
                // Ordinal comparison means the change notification fires only when the text really
                // differs, so repeated identical readings do not trigger UI updates.
                if (string.Equals(mainReadingStr, value, StringComparison.Ordinal))
                {
                    return;
                }

                mainReadingStr = value;
                RaisePropertyChanged(() => MainReadingStr);
            }
        }

        /// <summary>
        /// Gets the slope command.
        /// </summary>
        /// <value>The slope command.</value>
        public ICommand LT736SlopeCommand
        {
            get
            {
                // Each get returns a new command. The bound string parameter picks the range:
                // "Low", "Mid1" and "Mid2" are matched exactly, and any other value is treated as
                // the high range.
                return new MvxCommand<string>(LT736DoSlopeCalibrationAsync);
            }
        }


        public ICommand Span20mACommand
        {
            get
            {
                return new MvxCommand(DoSpan20mAAsync);
            }
        }

        /// <summary>
        /// If Set, raises the property changed event.
        /// </summary>
        public bool RestoreFatcoryButtonVisible
        {
            get
            {
                return restoreFatcoryButtonVisible;
            }
            set
            {
                
                if (restoreFatcoryButtonVisible == value)
                {
                    return;
                }

                restoreFatcoryButtonVisible = value;
                RaisePropertyChanged(() => RestoreFatcoryButtonVisible);
            }
        }

        /// <summary>
        /// Gets the restore fatcory command.
        /// </summary>
        /// <value>The restore fatcory command.</value>
        public ICommand RestoreFatcoryCommand
        {
            get
            {
                return new MvxCommand(DoRestoreFactoryParamAsync);
            }
        }

        /// <summary>
        /// Gets the modbus rtu master.
        /// </summary>
        /// <value>The modbus rtu master.</value>
        public new LT736ModbusRtuMaster ModbusRtuMaster
        {
            get
            {
                return (LT736ModbusRtuMaster)base.ModbusRtuMaster;
            }
        }

        /// <summary>
        /// Gets the prompt config.
        /// </summary>
        /// <returns>The prompt config.</returns>
        /// <param name="param">Parameter.</param>
        protected override PromptConfig GetPromptConfig(string param)
        {
            // Builds the slope prompt for one range by inserting its bounds into the localized
            // message and suggesting a midpoint-like placeholder. For example, "Mid1" gives bounds
            // 1 and 10 with placeholder "5", and an unknown parameter falls through to 100–1000
            // with placeholder "500".
            string message = "";
            double defaultValue;
            if (param == "Low")
            {
                message = string.Format(torsaTix.Core.Resources.Resources.LT736Calibration_prompt_SlpoeMessage, 0.001f, 0.2f);
                defaultValue = 0.2;
            }
            else if (param == "Mid1")
            {
                message = string.Format(torsaTix.Core.Resources.Resources.LT736Calibration_prompt_SlpoeMessage, 1f, 10f); ;
                defaultValue = 5;
            }
            else if (param == "Mid2")
            {
                message = string.Format(torsaTix.Core.Resources.Resources.LT736Calibration_prompt_SlpoeMessage, 10f, 100f); ;
                defaultValue = 50;
            }
            else
            {
                message = string.Format(torsaTix.Core.Resources.Resources.LT736Calibration_prompt_SlpoeMessage, 100f, 1000f);
                defaultValue = 500;
            }

            string title = torsaTix.Core.Resources.Resources.G_SlopeCalibration;
            return new PromptConfig()
            {
                IsCancellable = true,
                OkText = torsaTix.Core.Resources.Resources.HM1500Calibration_Prompt_OkText,
                Placeholder = defaultValue.ToString(),
                InputType = InputType.DecimalNumber,
                Title = title,
                Message = message,
                OnTextChanged = arg =>
                {
                // Recomputes validity on every edit so the dialog can gate its OK button. Null
                // text or text that float.TryParse rejects is invalid, and parsed numbers are
                // checked against the same range table as IsCalibrationValid.
                if (arg.Value != null)
                {
                    try
                    {
                        float number;
                        if (float.TryParse(arg.Value, out number))
                        {
                            arg.IsValid = IsCalibrationValid(number, param);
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

        /// <summary>
        /// Checks that a concentration lies inside the inclusive range for the given calibration
        /// step. The ranges touch at their ends, so 10 passes both "Mid1" and "Mid2", and 100
        /// passes both "Mid2" and the high range. NaN fails every comparison and so is always
        /// rejected.
        /// </summary>
        public bool IsCalibrationValid(float concentration, string param)
        {
            if (param == "Low")
            {
                if (0 <= concentration && concentration <= 0.2f)
                {
                    return true;
                }

                return false;
            }
            else if (param == "Mid1")
            {
                if (1 <= concentration && concentration <= 10)
                {
                    return true;
                }

                return false;
            }

            else if (param == "Mid2")
            {
                if (10 <= concentration && concentration <= 100)
                {
                    return true;
                }

                return false;
            }

            else
            {
                if (100 <= concentration && concentration <= 1000)
                {
                    return true;
                }

                return false;
            }
        }


        /// <summary>
        /// Runs one slope calibration. It pauses polling, prompts with GetPromptConfig, re-parses
        /// the accepted text, then calls the master method matching caltype inside a loading
        /// dialog. A missing master or a TaskCanceledException both become ModbusTimeout, and the
        /// result is then shown in an alert.
        /// </summary>
        public async void LT736DoSlopeCalibrationAsync(string caltype)
        {
            this.ToggleDeviceValueReading(false);
            IUserDialogs dialogs = Mvx.IoCProvider.Resolve<IUserDialogs>();

            PromptConfig config = GetPromptConfig(caltype);
            PromptResult result = await dialogs.PromptAsync(config);

            if (result.Ok)
            {

                
                // A second parse is needed because the prompt's validity flag only gates the OK
                // button. If the text still fails to parse, the method returns before any alert,
                // and readings still resume after the same delay.
                if (!float.TryParse(result.Text, out float btnValue)) { await Task.Delay(4000); this.ToggleDeviceValueReading(true); return; }

                // Every branch below assigns this before the alert reads it, which keeps the
                // variable definitely assigned.
                ST736CalResult calibrateResult;

                using (dialogs.Loading(torsaTix.Core.Resources.Resources.ST500Calibration_Dialog_ZeroLoadingText, null, null, true, MaskType.Black))
                {
                    try
                    {
                        var master = this.ModbusRtuMaster;
                        if (master != null)
                        {
                            if (caltype == "Low")
                            {
                                calibrateResult = await master.LowSlopeCal(btnValue);

                            }
                            else if (caltype == "Mid1")
                            {
                                calibrateResult = await master.Mid1SlopeCal(btnValue);
                            }
                            else if (caltype == "Mid2")
                            {
                                calibrateResult = await master.Mid2SlopeCal(btnValue);
                            }
                            else
                            {

                                calibrateResult = await master.HighSlopeCal(btnValue);
                            }
                        }
                        else
                        {
                            calibrateResult = ST736CalResult.ModbusTimeout;
                        }
                    }
                    catch (System.Threading.Tasks.TaskCanceledException ex)
                    {
                        LogUtil.Info(ex.ToString());
                        calibrateResult = ST736CalResult.ModbusTimeout;
                    }
                }
                // Each range has its own success code: "Low" expects LowSlopeSuccess, "Mid1" and
                // "Mid2" share MidSlopeSuccess, and everything else expects HighSlopeSuccess. On
                // success the message and title both use the success text. On failure the message
                // is the enum name of the returned code and the title is the failure text.
                if(caltype == "Low")
                {
                    await dialogs.AlertAsync(calibrateResult == ST736CalResult.LowSlopeSuccess ? torsaTix.Core.Resources.Resources.ST500Calibration_Alert_ZeroSuccess : calibrateResult.ToString(), calibrateResult == ST736CalResult.LowSlopeSuccess ? torsaTix.Core.Resources.Resources.ST500Calibration_Alert_ZeroSuccess : torsaTix.Core.Resources.Resources.ST500Calibration_Alert_ZeroFail);
                }
                else if (caltype == "Mid1" || caltype == "Mid2")
                {
                    await dialogs.AlertAsync(calibrateResult == ST736CalResult.MidSlopeSuccess ? torsaTix.Core.Resources.Resources.ST500Calibration_Alert_ZeroSuccess : calibrateResult.ToString(), calibrateResult == ST736CalResult.MidSlopeSuccess ? torsaTix.Core.Resources.Resources.ST500Calibration_Alert_ZeroSuccess : torsaTix.Core.Resources.Resources.ST500Calibration_Alert_ZeroFail);
                }
                else 
                {
                    await dialogs.AlertAsync(calibrateResult == ST736CalResult.HighSlopeSuccess ? torsaTix.Core.Resources.Resources.ST500Calibration_Alert_ZeroSuccess : calibrateResult.ToString(), calibrateResult == ST736CalResult.HighSlopeSuccess ? torsaTix.Core.Resources.Resources.ST500Calibration_Alert_ZeroSuccess : torsaTix.Core.Resources.Resources.ST500Calibration_Alert_ZeroFail);
                }
            }
            // This also runs when the prompt was cancelled, so polling always resumes four seconds
            // after the command ends, whatever path it took.
            await Task.Delay(4000);
            this.ToggleDeviceValueReading(true);

        }


        /// <summary>
        /// Dos the span20m a.
        /// </summary>
        public async void DoSpan20mAAsync()
        {
            // Polling stays off while the user edits the span, so the prompt and the Modbus write
            // do not compete with background reads.
            this.ToggleDeviceValueReading(false);

            IUserDialogs dialogs = Mvx.Resolve<IUserDialogs>();
            // The upper range is truncated to an int here. Both the message and the validation use
            // this truncated bound, not the raw value.
            int upperRange = (int)ProductId.GetUpperRange();
            PromptResult result = await dialogs.PromptAsync(new PromptConfig()
            {
                IsCancellable = true,
                OkText = torsaTix.Core.Resources.Resources.ST500Calibration_Dialog_Set20mASpanOkText,
                InputType = InputType.DecimalNumber,
                Title = string.Format(torsaTix.Core.Resources.Resources.ST500Calibration_Dialog_Set20mASpanTitle, ProductId.GetUnit()),
                Message = string.Format(torsaTix.Core.Resources.Resources.ST500Calibration_Dialog_Set20mASpanMessage, upperRange, ProductId.GetUnit()),
                OnTextChanged = arg =>
                {
                if (arg.Value != null)
                {
                    try
                    {
                        var strSpan = Convert.ToDouble(arg.Value);
                            arg.IsValid = strSpan > ProductId.GetLowerRange() && strSpan <= upperRange;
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
                // The initial true is always overwritten: either by the device's answer or, on any
                // exception (including a failed Convert.ToSingle), by false.
                bool result1 = true;
                using (dialogs.Loading(torsaTix.Core.Resources.Resources.ST500Calibration_Dialog_Set20mASpanLoadingText, null, null, true, MaskType.Black))
                {
                    try
                    {
                        result1 = await ModbusRtuMaster.Set4To20mAValue(Convert.ToSingle(result.Value));
                    }
                    catch (Exception ex)
                    {
                        LogUtil.Info(ex.ToString());
                        result1 = false;
                    }
                }
                // This alert passes only a message, unlike the calibration alerts, which also pass
                // a title.
                await dialogs.AlertAsync(result1 ? torsaTix.Core.Resources.Resources.ST500Calibration_Alert_ZeroSuccess : torsaTix.Core.Resources.Resources.ST500Calibration_Alert_ZeroFail);

            }

            await Task.Delay(4000);
            this.ToggleDeviceValueReading(true);
        }


        /// <summary>
        /// Dos the restore factory param async.
        /// </summary>
        public async void DoRestoreFactoryParamAsync()
        {
            // Polling is paused before the confirmation dialog, so it stays off even if the user
            // declines, until the delay at the end.
            this.ToggleDeviceValueReading(false);

            IUserDialogs dialogs = Mvx.Resolve<IUserDialogs>();
            bool resultConfirm = await dialogs.ConfirmAsync(torsaTix.Core.Resources.Resources.G_RestoreParamMessage, torsaTix.Core.Resources.Resources.G_Restore_Factory_Param, torsaTix.Core.Resources.Resources.G_OK);
            if (resultConfirm)
            {

                ST736CalResult result;

                using (dialogs.Loading(torsaTix.Core.Resources.Resources.G_Restore_Factory_Param, null, null, true, MaskType.Black))
                {
                    try
                    {
                        // A null master and any thrown exception both map to ModbusTimeout. Only
                        // RestoreSuccess counts as success, and the same text is used for both the
                        // alert message and its title.
                        if (this.ModbusRtuMaster != null)
                        {
                            result = await ModbusRtuMaster.RestoreFactoryParameter();
                        }
                        else
                        {
                            result = ST736CalResult.ModbusTimeout;
                        }
                    }
                    catch (Exception ex)
                    {
                        LogUtil.Info(ex.ToString());
                        result = ST736CalResult.ModbusTimeout;
                    }
                }

                await dialogs.AlertAsync(result == ST736CalResult.RestoreSuccess ? torsaTix.Core.Resources.Resources.G_Restore_Succeed : torsaTix.Core.Resources.Resources.G_Restore_Failed, result == ST736CalResult.RestoreSuccess ? torsaTix.Core.Resources.Resources.G_Restore_Succeed : torsaTix.Core.Resources.Resources.G_Restore_Failed);
            }

            await Task.Delay(4000);
            this.ToggleDeviceValueReading(true);
        }

        /// <summary>
        /// Creates the chart model.
        /// </summary>
        /// <returns>The chart model.</returns>
        public override PlotModel CreateChartModel()
        {
            // A fresh collection is created on every call, so rebuilding the chart starts with no
            // history.
            MainReadings = new ObservableCollection<ReadingPoint>();

            PlotModel pm = new PlotModel();
            pm.Title = Resources.Resources.G_Reading;

            // X axis shows time as minutes:seconds, and zoom and pan are disabled so the view
            // follows incoming data.
            var dateTimeAxis = new DateTimeAxis()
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

            pm.Axes.Add(dateTimeAxis);

            // Y axis runs from 0 to the product's upper range, with five major divisions and a
            // minor tick halfway between each. For example, an upper range of 1000 gives major
            // steps of 200 and minor steps of 100.
            MainReadingAxis = new LinearAxis
            {
                Key = "Main",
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
                MajorStep = (ProductId.GetUpperRange()) / 5,
                MinorStep = ((ProductId.GetUpperRange()) / 5) / 2,
                Minimum = 0,
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineStyle = LineStyle.Dot,
                StringFormat = "F2"
            };

            pm.Axes.Add(MainReadingAxis);

            MainReadingSeries = new LineSeries
            {
                LineStyle = LineStyle.Automatic,
                Mapping = item => new DataPoint(DateTimeAxis.ToDouble(((ReadingPoint)item).Time), ((ReadingPoint)item).Reading),
                ItemsSource = MainReadings,
                YAxisKey = "Main",
                Color = OxyColors.Blue,
                TrackerFormatString = "{1}: {2} " + Environment.NewLine + "{3}: {4:F2}"
            };

            pm.Series.Add(MainReadingSeries);

            // Setting ChartModel is what lets UpdateAction move past its null check and start
            // plotting.
            ChartModel = pm;

            return pm;
        }


        /// <summary>
        /// Updates the action.
        /// </summary>
        /// <param name="reading">Reading.</param>
        /// <param name="time">Time.</param>
        public override void UpdateAction(ProbeReading reading, DateTime time)
        {
            // Decimal places shrink as the magnitude grows. For example, 0.456 shows as "0.456",
            // 5.678 as "5.68", 45.67 as "45.7" and 456.7 as "457". Negative values take the first
            // branch. NaN fails every comparison and lands in the F0 branch.
            if (reading.Reading < 1)
            {
                MainReadingStr = reading.Reading.ToString("F3");
            }
            else if (reading.Reading < 10)
            {
                MainReadingStr = reading.Reading.ToString("F2");
            }
            else if (reading.Reading < 100)
            {
                MainReadingStr = reading.Reading.ToString("F1");
            }
            else
            {
                MainReadingStr = reading.Reading.ToString("F0");
            }

            // The text above is updated even before a chart exists. Plotting waits until
            // ChartModel has been set.
            if (ChartModel == null)
            {
                return;
            }

            // NaN readings update the text but are never added to the chart or passed to the
            // autoscaling.
            if (!float.IsNaN(reading.Reading))
            {
                // A missing timestamp, given as DateTime.MinValue, is replaced by the local time
                // of arrival, so the point can still pass the year filter below.
                if (time == DateTime.MinValue)
                {
                    time = DateTime.Now;
                }
                // Passes the axis, the new value, the running MaxReading by reference and the
                // product's upper range to the shared autoscaling routine before the point is
                // stored.
                this.AutoScaleChart(this.MainReadingAxis, reading.Reading, ref MaxReading, ProductId.GetUpperRange());
                // OxyPlot reads ItemsSource under the model's SyncRoot while rendering, so the
                // collection is changed under the same lock.
                lock (this.ChartModel.SyncRoot)
                {
                    // Keeps at most 10000 points by dropping the oldest before adding. This
                    // removal happens even when the year check below then skips the new point.
                    if (this.MainReadings.Count >= 10000)
                    {
                        this.MainReadings.RemoveAt(0);
                }

                // Timestamps from the year 2000 or earlier are not plotted.
                if (time.Year > 2000)
                {
                    var valueUnit = new ValueUnit();
                    valueUnit.Value = reading.Reading;
                    this.MainReadings.Add(new ReadingPoint { Time = time, ValueUnit = valueUnit });
                }
                }


                // The redraw is posted to the UI thread. Passing true tells OxyPlot to refresh its
                // data from ItemsSource, not just repaint.
                Mvx.Resolve<IMvxMainThreadDispatcher>().RequestMainThreadAction(() =>
                {
                    this.ChartModel.InvalidatePlot(true);
                });
            }
        }

    }
}
