/*
 * Runs calibration for an ST590 probe and an optional ST500 extension probe, and plots live
 * readings of both on one chart. Each calibration handler pauses the base class's periodic device
 * reading and asks the user through IUserDialogs. It then issues Modbus calls, shows the outcome,
 * waits four seconds and resumes reading; the slope handlers return early without that wait when
 * the entry is not a whole number. CreateChartModel builds the axes, series and reading
 * collections that UpdateAction later fills, so readings are only plotted once a chart exists.
 * Slope prompts come from GetPromptConfig, which validates input with IsCalibrationValid.
 */
using Acr.UserDialogs;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Commands;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using torsaTix.Model;
using torsaTix.Modbus;

namespace torsaTix.Core.ViewModels
{
    /// <summary>
    /// Tells the MvvmCross linker to keep every member, so bindings to these properties and
    /// commands still resolve in linked builds.
    /// </summary>
    [MvvmCross.Preserve(AllMembers = true)]
    public class ST590Calibration : ProbeCalibration
    {
        /// <summary>
        /// Hides the base property with a cast to ProbeModbusMaster, so the ST590-specific Modbus
        /// calls below can be reached without casting at each use.
        /// </summary>
        public new ProbeModbusMaster ModbusRtuMaster
        {
            get { return (ProbeModbusMaster)base.ModbusRtuMaster; }
        }

        public ST590Calibration(ProbeModbusMaster ble, DevicePageParameter param) : base(ble, param)
        { }
        #region Res Resolver Backing Fields

        /// <summary>
        /// The backing fields below hold the text of the last readings and the chart parts that
        /// CreateChartModel builds and UpdateAction fills.
        /// </summary>
        private string _st590ReadingStr;

        private string _st500ReadingStr;
        private bool _isExtensionProbeEnable;
        private LinearAxis ST590Axis;
        private LineSeries ST590Series;
        private LinearAxis ST500Axis;
        private LineSeries ST500Series;
        private ObservableCollection<ReadingPoint> ST590Readings;
        private ObservableCollection<ReadingPoint> ST500Readings;
        private ValueUnit MaxST500 = new ValueUnit();

        #endregion Res Resolver Backing Fields

        #region Res Resolver Props

        public string ST590ReadingStr
        {
            get => _st590ReadingStr;
            set
            {
                // An ordinal comparison skips the change notification when the text is unchanged,
                // so bound views are not refreshed on every identical reading.
                if (string.Equals(_st590ReadingStr, value, StringComparison.Ordinal)) { return; }
                _st590ReadingStr = value;
                this.RaisePropertyChanged(() => this.ST590ReadingStr);
            }
        }

        public string ST500ReadingStr
        {
            get => _st500ReadingStr;
            set
            {
                if (string.Equals(_st500ReadingStr, value, StringComparison.Ordinal)) { return; }
                _st500ReadingStr = value;
                this.RaisePropertyChanged(() => this.ST500ReadingStr);
            }
        }
        /// <summary>
        /// Set by UpdateAction from the device's IsSt500Connected value, so the view can show or
        /// hide the ST500 controls.
        /// </summary>
        public bool isExtensionProbeEnable
        {
            get => _isExtensionProbeEnable;
            set
            {
                if (_isExtensionProbeEnable == value) { return; }
                _isExtensionProbeEnable = value;
                this.RaisePropertyChanged(() => this.isExtensionProbeEnable);
            }
        }
        /// <summary>
        /// Each read of a command property returns a new MvxCommand with no CanExecute check, so
        /// the bound button is always enabled.
        /// </summary>
        public ICommand ZeroCommandST590
        {
            get { return new MvxCommand(this.DoZeroCalibrationAsync590); }
        }

        public ICommand ZeroCommandST500
        {
            get { return new MvxCommand(this.DoZeroCalibrationAsync500); }
        }

        public ICommand SlopeCommandST590
        {
            get { return new MvxCommand(this.DoSlopeCalibrationAsync590); }
        }
        public ICommand SlopeCommandST500
        {
            get { return new MvxCommand(this.DoSlopeCalibrationAsync500); }
        }
        public ICommand Span20mACommand590
        {
            get { return new MvxCommand(this.DoSpan20mAAsync590); }
        }
        #endregion Res Resolver Props

        /// <summary>
        /// Gets the prompt configuration.
        /// </summary>
        /// <returns>The prompt configuration.</returns>
        protected override PromptConfig GetPromptConfig(string param)
        {

            // The defaults are for the ST590 probe. Any param other than "ST500" keeps them,
            // including "ST590".
            var message = Resources.Resources.ST590Calibration_Prompt_SlopeST590Message;
            var title = Resources.Resources.G_SlopeCalibration;
            if (param == "ST500")
            {
                message = Resources.Resources.HM1500Calibration_Prompt_SlopeST500Message;
                title = Resources.Resources.G_SlopeCalibration;
            }

            // The placeholder shows 30 when the product is Hm1500 and 100 otherwise. It does not
            // depend on param.
            return new PromptConfig()
            {
                IsCancellable = true,
                OkText = Resources.Resources.HM1500Calibration_Prompt_OkText,
                Placeholder = (int)ProductId == (int)ProductIds.Hm1500 ? "30" : "100",
                InputType = InputType.Number,
                Title = title,
                Message = message,
                OnTextChanged = (arg) =>
                {
                    // Runs on every edit, so the OK button is enabled only while the text parses
                    // as a float inside the range that IsCalibrationValid gives for param. A null
                    // value disables it.
                    if (arg.Value != null)
                    {
                        try
                        {
                            float val;
                            if (float.TryParse(arg.Value, out val))
                            {
                                arg.IsValid = IsCalibrationValid(val, param);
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
                },
            };
        }
        /// <summary>
        /// Determines whether [is calibration valid] [the specified PTSA].
        /// </summary>
        /// <param name="ptsa">The PTSA.</param>
        /// <param name="param"></param>
        /// <returns>
        ///   <c>true</c> if [is calibration valid] [the specified PTSA]; otherwise, <c>false</c>.
        /// </returns>
        /// 
        public bool IsCalibrationValid(float ptsa, string param)
        {
            // Both bounds are exclusive. ST500 accepts values from just above 0.9 to just below
            // 300.1, ST590 up to 100.1, and any other param up to 30.1. For example, 100 with
            // "ST590" returns true, but 100.1 returns false, as does 0.9.
            if (param == "ST500")
            {
                if (ptsa < 300.1 && ptsa > 0.9)
                {
                    return true;
                }

                return false;
            }
            else if (param == "ST590")
            {
                if (ptsa < 100.1 && ptsa > 0.9)
                {
                    return true;
                }

                return false;
            }
            else
            {
                if (ptsa < 30.1 && ptsa > 0.9)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Zero calibration of the ST590 probe. Polling stays off from the start until after the
        /// final four second delay, including when the user declines the confirmation.
        /// </summary>
        public async void DoZeroCalibrationAsync590()
        {
            ToggleDeviceValueReading(false);  // Pause auto refresh
            var dialogs = Mvx.Resolve<IUserDialogs>();

            var confirmed = await dialogs.ConfirmAsync(Resources.Resources.ST500Calibration_Dialog_ZeroConfirmText, Resources.Resources.G_ZeroCalibration, Resources.Resources.ST500Calibration_Dialog_ZeroConfirmButtonText);

            if (confirmed)
            {
                CalibrationResult calRes;
                using (dialogs.Loading(Resources.Resources.ST500Calibration_Dialog_ZeroLoadingText))
                {
                    if (ModbusRtuMaster != null)
                    {
                        // ST590CalibrateDI returns a bool, which maps directly to a Success or
                        // Fail result. A missing master also counts as Fail.
                        if (await ModbusRtuMaster.ST590CalibrateDI())
                        {
                            calRes = new CalibrationResult(this.ProductId, (ushort)CalResult.Success);
                        }
                        else
                        {
                            calRes = new CalibrationResult(this.ProductId, (ushort)CalResult.Fail);
                        }
                    }
                    else
                    {
                        calRes = new CalibrationResult(this.ProductId, (ushort)CalResult.Fail);
                    }
                }

                // AlertAsync takes the message first and the title second. On success both show
                // the success text. On failure the title is the result's Message.
                await dialogs.AlertAsync(calRes.CalResult == CalResult.Success ? Resources.Resources.ST500Calibration_Alert_ZeroSuccess : Resources.Resources.ST500Calibration_Alert_ZeroFail, calRes.CalResult == CalResult.Success ? Resources.Resources.ST500Calibration_Alert_ZeroSuccess : calRes.Message);
            }
            // This wait also runs after a declined confirmation, so polling always resumes four
            // seconds later.
            await Task.Delay(4000);
            ToggleDeviceValueReading(true);  // Resume auto refresh
        }

        /// <summary>
        /// Same flow as DoZeroCalibrationAsync590, but the Modbus call is ST590PtsaCalDI instead of
        /// ST590CalibrateDI.
        /// </summary>
        public async void DoZeroCalibrationAsync500()
        {
            ToggleDeviceValueReading(false);  // Pause auto refresh
            var dialogs = Mvx.Resolve<IUserDialogs>();

            var confirmed = await dialogs.ConfirmAsync(Resources.Resources.ST500Calibration_Dialog_ZeroConfirmText, Resources.Resources.G_ZeroCalibration, Resources.Resources.ST500Calibration_Dialog_ZeroConfirmButtonText);

            if (confirmed)
            {
                CalibrationResult calRes;
                using (dialogs.Loading(Resources.Resources.ST500Calibration_Dialog_ZeroLoadingText))
                {
                    if (ModbusRtuMaster != null)
                    {
                        if (await ModbusRtuMaster.ST590PtsaCalDI())
                        {
                            calRes = new CalibrationResult(this.ProductId, (ushort)CalResult.Success);
                        }
                        else
                        {
                            calRes = new CalibrationResult(this.ProductId, (ushort)CalResult.Fail);
                        }
                    }
                    else
                    {
                        calRes = new CalibrationResult(this.ProductId, (ushort)CalResult.Fail);
                    }
                }

                await dialogs.AlertAsync(calRes.CalResult == CalResult.Success ? Resources.Resources.ST500Calibration_Alert_ZeroSuccess : Resources.Resources.ST500Calibration_Alert_ZeroFail, calRes.CalResult == CalResult.Success ? Resources.Resources.ST500Calibration_Alert_ZeroSuccess : calRes.Message);
            }
            await Task.Delay(4000);
            ToggleDeviceValueReading(true);  // Resume auto refresh
        }

        /// <summary>
        /// Slope calibration of the ST590 probe against a calibration solution value the user
        /// enters.
        /// </summary>
        public async void DoSlopeCalibrationAsync590()
        {
            ToggleDeviceValueReading(false); // Pause auto refresh
            var dialogs = Mvx.Resolve<IUserDialogs>();

            var result = await dialogs.PromptAsync(GetPromptConfig("ST590"));

            if (result.Ok)
            {
                ushort readingValue;
                // The prompt accepts decimals, but this parse needs a whole number from 0 to
                // 65535. For example, 12.5 passes the prompt check but fails here, so the method
                // resumes reading at once and returns with no alert and no four second wait.
                if (!ushort.TryParse(result.Text, out readingValue))
                {
                    ToggleDeviceValueReading(true); // Resume auto refresh
                    return;
                }
                // If the master is null, calRes keeps this value from the constructor, and that
                // value decides which alert is shown.
                CalibrationResult calRes = new CalibrationResult(this.ProductId);
                using (dialogs.Loading(Resources.Resources.ST500Calibration_Dialog_ZeroLoadingText))
                {
                    try
                    {
                        if (ModbusRtuMaster != null)
                        {
                            // The steps run in order and stop at the first failure: write the
                            // solution value, start the slope calibration, wait one second, then
                            // read the result.
                            if (await ModbusRtuMaster.ST590SetCalSolution(readingValue))
                            {
                                if (await ModbusRtuMaster.ST590CalibrateSlope())
                                {
                                    await Task.Delay(1000);
                                    // The result counts as success only when the returned string
                                    // equals "success" exactly, since == is case-sensitive.
                                    if (await ModbusRtuMaster.ST590GetCalResult() == "success")
                                    {
                                        calRes = CalibrationResult.Success();
                                    }
                                    else
                                    {
                                        calRes = CalibrationResult.Fail();
                                    }
                                }
                                else
                                {
                                    calRes = CalibrationResult.Fail();
                                }
                            }
                            else
                            {
                                calRes = CalibrationResult.Fail();
                            }
                        }
                    }
                    catch (TaskCanceledException ex)
                    {
                        LogUtil.Info(ex.ToString());
                        calRes = CalibrationResult.Fail();
                    }
                }
                // On success the message is the success text with an empty title. On failure the
                // result's Message is used as the title.
                await dialogs.AlertAsync(calRes.CalResult == CalResult.Success ? Resources.Resources.ST500Calibration_Alert_ZeroSuccess : Resources.Resources.ST500Calibration_Alert_ZeroFail, calRes.CalResult == CalResult.Success ? "" : calRes.Message);
            }
            await Task.Delay(4000);
            ToggleDeviceValueReading(true); // Resume auto refresh
        }

        /// <summary>
        /// Same flow as DoSlopeCalibrationAsync590 for the ST500 probe, using the
        /// ST590PTSASetCalSolution, ST590PtsaCalSlope and ST590PtsaGetCalResult calls. The prompt
        /// range here is the ST500 one, up to 300.1.
        /// </summary>
        public async void DoSlopeCalibrationAsync500()
        {
            ToggleDeviceValueReading(false); // Pause auto refresh
            var dialogs = Mvx.Resolve<IUserDialogs>();

            var result = await dialogs.PromptAsync(GetPromptConfig("ST500"));


            if (result.Ok)
            {
                ushort readingValue;
                if (!ushort.TryParse(result.Text, out readingValue))
                {
                    ToggleDeviceValueReading(true); // Resume auto refresh
                    return;
                }
                CalibrationResult calRes = new CalibrationResult(this.ProductId);
                using (dialogs.Loading(Resources.Resources.ST500Calibration_Dialog_ZeroLoadingText))
                {
                    try
                    {
                        if (ModbusRtuMaster != null)
                        {
                            if (await ModbusRtuMaster.ST590PTSASetCalSolution(readingValue))
                            {
                                if (await ModbusRtuMaster.ST590PtsaCalSlope())
                                {
                                    await Task.Delay(1000);
                                    if (await ModbusRtuMaster.ST590PtsaGetCalResult() == "success")
                                    {
                                        calRes = CalibrationResult.Success();
                                    }
                                    else
                                    {
                                        calRes = CalibrationResult.Fail();
                                    }
                                }
                                else
                                {
                                    calRes = CalibrationResult.Fail();
                                }
                            }
                            else
                            {
                                calRes = CalibrationResult.Fail();
                            }
                        }
                    }
                    catch (TaskCanceledException ex)
                    {
                        LogUtil.Info(ex.ToString());
                        calRes = CalibrationResult.Fail();
                    }
                }
                await dialogs.AlertAsync(calRes.CalResult == CalResult.Success ? Resources.Resources.ST500Calibration_Alert_ZeroSuccess : Resources.Resources.ST500Calibration_Alert_ZeroFail, calRes.CalResult == CalResult.Success ? "" : calRes.Message);
            }
            await Task.Delay(4000);
            ToggleDeviceValueReading(true); // Resume auto refresh
        }

        /// <summary>
        /// Sets the reading that maps to a 20 mA output. The upper limit comes from the product's
        /// range and is capped at 100 for ST590 products.
        /// </summary>
        public async void DoSpan20mAAsync590()
        {
            ToggleDeviceValueReading(false);  // Pause auto refresh
            var dialogs = Mvx.Resolve<IUserDialogs>();
            // The cast to int drops any fraction of the product's upper range before it is used in
            // the prompt message and in the validation.
            var upperRange = (int)ProductId.GetUpperRange();
            if (ProductId.IsST590())
            {
                upperRange = 100;
            }
            var result = await dialogs.PromptAsync(new PromptConfig()
            {
                IsCancellable = true,
                OkText = Resources.Resources.ST500Calibration_Dialog_Set20mASpanOkText,
                InputType = InputType.DecimalNumber,
                Title = string.Format(Resources.Resources.ST500Calibration_Dialog_Set20mASpanTitle, ProductId.GetUnit()),
                Message = string.Format(Resources.Resources.ST500Calibration_Dialog_Set20mASpanMessage, upperRange, ProductId.GetUnit()),
                OnTextChanged = (arg) =>
                {
                    if (arg.Value != null)
                    {
                        try
                        {
                            double val = Convert.ToDouble(arg.Value);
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
                var success = true;
                using (dialogs.Loading(Resources.Resources.ST500Calibration_Dialog_Set20mASpanLoadingText))
                {
                    // The cast to ushort truncates toward zero, so an entry of 19.7 sends 19.
                    // Unlike the other handlers, this one does not check ModbusRtuMaster for null.
                    success = await ModbusRtuMaster.ST590SetmASpan((ushort)Convert.ToDouble(result.Value));
                }
                await dialogs.AlertAsync(success ? Resources.Resources.ST500Calibration_Alert_ZeroSuccess : Resources.Resources.ST500Calibration_Alert_ZeroFail);
            }
            await Task.Delay(4000);
            ToggleDeviceValueReading(true);  // Resume auto refresh
        }

        /// <summary>
        /// Builds a new chart with a shared time axis at the bottom and two value axes, ST590 in
        /// blue on the left and ST500 in green on the right. New reading collections replace any
        /// earlier ones, so points plotted before this call are no longer shown.
        /// </summary>
        public override PlotModel CreateChartModel()
        {
            ST590Readings = new ObservableCollection<ReadingPoint>();
            ST500Readings = new ObservableCollection<ReadingPoint>();

            // We create our plot model here and then assign it to the produced from the base method.
            var plotModel = new PlotModel();
            plotModel.Title = Resources.Resources.ST590Calibration_Chart_Title;

            // The time axis labels minutes and seconds only, and zoom and pan are off, so the view
            // is always laid out from the collected data.
            var timeAxis = new DateTimeAxis()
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
                MinorGridlineStyle = LineStyle.Dot,
            };
            plotModel.Axes.Add(timeAxis);

            // The Key links this axis to ST590Series through its YAxisKey. Changing one without
            // the other leaves the series unmatched to this axis.
            ST590Axis = new LinearAxis()
            {
                Key = "ST590",
                Title = Resources.Resources.ST590Calibration_Chart_590YAxisTitle,
                TitleColor = OxyColors.Blue,
                AxislineColor = OxyColors.Blue,
                TicklineColor = OxyColors.Blue,
                MinorTicklineColor = OxyColors.Blue,
                Position = AxisPosition.Left,
                TickStyle = TickStyle.None,
                AxislineStyle = LineStyle.Solid,
                IsPanEnabled = false,
                IsZoomEnabled = false,
                Maximum = 300,
                MajorStep = 20,
                MinorStep = 10,
                Minimum = 0,
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineStyle = LineStyle.Dot,
                StringFormat = "F2",
            };
            plotModel.Axes.Add(ST590Axis);

            ST500Axis = new LinearAxis()
            {
                Key = "ST500",
                Title = Resources.Resources.ST590Calibration_Chart_500YAxisTitle,
                TitleColor = OxyColors.Green,
                AxislineColor = OxyColors.Green,
                TicklineColor = OxyColors.Green,
                MinorTicklineColor = OxyColors.Green,
                Position = AxisPosition.Right,
                TickStyle = TickStyle.None,
                IsPanEnabled = false,
                IsZoomEnabled = false,
                Maximum = 300,
                MajorStep = 20,
                MinorStep = 10,
                Minimum = 0,
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineStyle = LineStyle.None,
                StringFormat = "F2",
            };
            plotModel.Axes.Add(ST500Axis);

            this.ST590Series = new LineSeries()
            {
                LineStyle = LineStyle.Automatic,
                Mapping = (item) => new DataPoint(DateTimeAxis.ToDouble(((ReadingPoint)item).Time), ((ReadingPoint)item).Reading),
                ItemsSource = ST590Readings,
                YAxisKey = "ST590",
                Color = OxyColors.Blue,
                TrackerFormatString = "{1}: {2} " + Environment.NewLine + "{3}: {4:F2}",
            };
            plotModel.Series.Add(ST590Series);

            this.ST500Series = new LineSeries()
            {
                LineStyle = LineStyle.Automatic,
                Mapping = (item) => new DataPoint(DateTimeAxis.ToDouble(((ReadingPoint)item).Time), ((ReadingPoint)item).Reading),
                ItemsSource = ST500Readings,
                YAxisKey = "ST500",
                Color = OxyColors.Green,
                TrackerFormatString = "{1}: {2} " + Environment.NewLine + "{3}: {4:F2}",
            };
            plotModel.Series.Add(ST500Series);
            // Set the produced ChartModel property with our ready PlotModel.
            ChartModel = plotModel;
            return plotModel;
        }

        /// <summary>
        /// Called with each probe reading. It first updates the connection flag and both reading
        /// strings, whether or not a chart exists. It then appends points to the series for each
        /// probe whose value is a number. A NaN reading gives the text "NaN" and adds no point.
        /// </summary>
        public override void UpdateAction(ProbeReading reading = null, DateTime time = default(DateTime))
        {
            if (reading.Data["IsSt500Connected"] > 0)
            {
                isExtensionProbeEnable = true;
            }
            else
            {
                isExtensionProbeEnable = false;
            }

            // Formats the reading with one decimal, for example 12.345 shows as "12.3".
            ST590ReadingStr = reading.Data["590Reading"].ToString("F1");
            ST500ReadingStr = reading.Data["500Reading"].ToString("F1");

            if (ChartModel == null)
            {
                return;
            }
            if (!float.IsNaN(reading.Data["590Reading"]))
            {
                // A missing time becomes the current time. Because time is not reset afterwards,
                // both probes' points from one call share the same timestamp.
                if (time == default(DateTime))
                {
                    time = DateTime.Now;
                }
                // Both this call and the ST500 one pass the same MaxReading field by reference,
                // with 100 as the last argument.
                AutoScaleChart(ST590Axis, reading.Data["590Reading"], ref MaxReading, 100f);

                // Locks on the plot model's SyncRoot so the collection is not changed while
                // OxyPlot renders from it.
                lock (ChartModel.SyncRoot)
                {
                    // Limit the readings collection to 10000 samples.
                    if (ST590Readings.Count >= 10000)
                    {
                        // Drops the oldest point to keep at most 10000 samples. This happens even
                        // when the year check below skips adding the new point.
                        ST590Readings.RemoveAt(0);
                }
                // Points dated in the year 2000 or earlier are not plotted.
                if (time.Year > 2000)
                {
                    var valueUnit = new ValueUnit() { Value = reading.Data["590Reading"] };
                    ST590Readings.Add(new ReadingPoint()
                    {
                        Time = time,
                        ValueUnit = valueUnit,
                    });
                }
                }
                // The redraw is requested on the main thread, because this method may run on a
                // background thread. Passing true makes the plot reread its data.
                Mvx.Resolve<IMvxMainThreadDispatcher>().RequestMainThreadAction(() =>
                {
                    ChartModel.InvalidatePlot(true);
                });
            }
            // ST500 points are added only while the extension probe reports it is connected and
            // its value is a number. Otherwise the ST500 series keeps its last points.
            if (reading.Data["IsSt500Connected"] > 0 && !float.IsNaN(reading.Data["500Reading"]))
            {
                if (time == default(DateTime))
                {
                    time = DateTime.Now;
                }
                AutoScaleChart(ST500Axis, reading.Data["500Reading"], ref MaxReading, 100f);

                lock (ChartModel.SyncRoot)
                {
                    // Limit the readings collection to 10000 samples.
                    if (ST500Readings.Count >= 10000)
                    {
                        ST500Readings.RemoveAt(0);
                }
                if (time.Year > 2000)
                {
                    var valueUnit = new ValueUnit() { Value = reading.Data["500Reading"] };
                    ST500Readings.Add(new ReadingPoint()
                    {
                        Time = time,
                        ValueUnit = valueUnit,
                    });
                }
                }
                Mvx.Resolve<IMvxMainThreadDispatcher>().RequestMainThreadAction(() =>
                {
                    ChartModel.InvalidatePlot(true);
                });
            }
        }
    }
}
