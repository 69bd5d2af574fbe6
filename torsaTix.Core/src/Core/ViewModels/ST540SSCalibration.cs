/*
 * Runs calibration of an ST540SS probe and charts its live NDSA reading. Each of the four commands
 * follows the same sequence: pause live reading with ToggleDeviceValueReading(false), ask the user
 * through IUserDialogs, call one ST540SSModbusRtuMaster operation under a loading indicator, show
 * the result, wait 4000 ms and resume live reading. CreateChartModel builds the plot and the
 * Readings collection that UpdateAction appends to. Until the chart exists, UpdateAction only
 * refreshes the text value. Chart data is changed under the plot's SyncRoot, and the redraw is
 * posted to the main thread.
 */
namespace torsaTix.Core.ViewModels
{
    using Acr.UserDialogs;
    using MvvmCross;
    using MvvmCross.Base;
    using MvvmCross.Commands;
    using OxyPlot;
    using OxyPlot.Axes;
    using OxyPlot.Series;
    using System;
    using System.Collections.ObjectModel;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using torsaTix.Core.Resources;
    using torsaTix.Model;
    using torsaTix.Modbus;

    using InputType = Acr.UserDialogs.InputType;

    /// <summary>
    /// Preserve with AllMembers keeps every member through linking, because the commands and
    /// properties here are reached by binding rather than by direct calls in this class.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class ST540SSCalibration : ProbeCalibration
    {
        /// <summary>
        /// Created in CreateChartModel and passed to AutoScaleChart by UpdateAction on each plotted
        /// reading.
        /// </summary>
        private LinearAxis yAxis;

        /// <summary>
        /// Bound to Readings through ItemsSource. It is null until CreateChartModel runs.
        /// </summary>
        private LineSeries Series;

        /// <summary>
        /// Replaced with a fresh empty collection on every CreateChartModel call, which drops
        /// earlier points. UpdateAction caps it at 10000 entries.
        /// </summary>
        private ObservableCollection<ReadingPoint> Readings;

        /// <summary>
        /// Starts as a single space rather than null, so a bound label has text before the first
        /// reading arrives.
        /// </summary>
        private string readingStr = " ";

        /// <summary>
        /// The master is handed to the base class, and the ModbusRtuMaster property below casts it
        /// back.
        /// </summary>
        public ST540SSCalibration(ST540SSModbusRtuMaster ble, DevicePageParameter param)
            : base(ble, param)
        {
        }

        /// <summary>
        /// Hides the base property with a cast to the ST540SS master. Each command null-checks it
        /// and treats a missing master as a Timeout or a failure.
        /// </summary>
        public new ST540SSModbusRtuMaster ModbusRtuMaster => (ST540SSModbusRtuMaster)base.ModbusRtuMaster;

        /// <summary>
        /// Holds the live NDSA value with one decimal, set by UpdateAction. The ordinal comparison
        /// skips change notification when the text is unchanged, for example when two readings both
        /// format to "12.3".
        /// </summary>
        public string ReadingStr
        {
            get
            {
                return this.readingStr;
            }

            set
            {
                if (string.Equals(this.readingStr, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.readingStr = value;
                this.RaisePropertyChanged(() => this.ReadingStr);
            }
        }

        /// <summary>
        /// Each getter builds a new MvxCommand, so two reads of the property give two distinct
        /// command objects wrapping the same method.
        /// </summary>
        public ICommand ZeroCommand => new MvxCommand(this.DoZeroCalibrationAsync);

        public ICommand SlopeCommand => new MvxCommand(this.DoSlopeCalibrationAsync);

        public ICommand Span20mACommand => new MvxCommand(this.DoSpan20mAAsync);

        public ICommand RestoreFatcoryCommand => new MvxCommand(this.DoRestoreFactoryParamAsync);

        /// <summary>
        /// Builds the slope calibration prompt; the ptsa argument is not used. OnTextChanged runs
        /// as the text changes and sets IsValid to true only when the text parses as a float inside
        /// IsCalibrationValid's range.
        /// </summary>
        protected override PromptConfig GetPromptConfig(string ptsa)
        {
            return new PromptConfig
                       {
                           IsCancellable = true,
                           OkText = Resources.HM1500Calibration_Prompt_OkText,
                           Placeholder = "200",
                           InputType = Acr.UserDialogs.InputType.Number,
                           Title = Resources.G_SlopeCalibration,
                           Message = string.Format(Resources.HM1500Calibration_Prompt_SlopeST500Message, Resources.G_NDSA),
                           OnTextChanged = arg =>
                               {
                                   // A null value counts as invalid.
                                   if (arg.Value != null)
                                   {
                                       try
                                       {
                                           // TryParse uses the current culture and returns false,
                                           // rather than throwing, for text such as "abc" or an
                                           // empty field.
                                           if (float.TryParse(arg.Value, out var ndsa))
                                           {
                                               arg.IsValid = this.IsCalibrationValid(ndsa);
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
        /// Accepts values strictly between 0.9 and 500.1. For example, 1 and 500 pass, while 0.9
        /// and 500.1 fail.
        /// </summary>
        public bool IsCalibrationValid(float ndsa)
        {
            if (ndsa < 500.1 && ndsa > 0.9)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Zero calibration runs only after the user confirms. A cancel skips the device call but
        /// still waits 4000 ms before live reading resumes.
        /// </summary>
        public async void DoZeroCalibrationAsync()
        {
            // Live reading is paused before any dialog opens, so it stays off for the whole
            // exchange. Both the confirmed and the cancelled paths turn it back on.
            this.ToggleDeviceValueReading(false);
            var dialogs = Mvx.Resolve<IUserDialogs>();
            if (await dialogs.ConfirmAsync(Resources.ST500Calibration_Dialog_ZeroConfirmText, Resources.G_ZeroCalibration, Resources.ST500Calibration_Dialog_ZeroConfirmButtonText))
            {
                ST588CalResult result;
                using (dialogs.Loading(Resources.ST500Calibration_Dialog_ZeroLoadingText))
                {
                    // With no master the result is Timeout, which leads to the failure title in
                    // the alert.
                    result = this.ModbusRtuMaster != null ? await this.ModbusRtuMaster.ZeroCal() : ST588CalResult.Timeout;
                }

                // On success, both the message and the title are the success text. Otherwise the
                // message comes from result.ToText() and the title is the failure text.
                await dialogs.AlertAsync(result == ST588CalResult.Success ? Resources.ST500Calibration_Alert_ZeroSuccess : result.ToText(), result == ST588CalResult.Success ? Resources.ST500Calibration_Alert_ZeroSuccess : Resources.ST500Calibration_Alert_ZeroFail);
            }

            // This pause runs on both the confirmed and the cancelled paths before polling
            // resumes.
            await Task.Delay(4000);
            this.ToggleDeviceValueReading(true);
        }

        public async void DoSlopeCalibrationAsync()
        {
            this.ToggleDeviceValueReading(false);
            var dialogs = Mvx.Resolve<IUserDialogs>();
            // Reuses GetPromptConfig, so text accepted with Ok has already passed the float range
            // check.
            var promptResult = await dialogs.PromptAsync(this.GetPromptConfig(null));
            if (promptResult.Ok)
            {
                // The prompt accepts fractional values such as 1.5, but only whole numbers parse
                // as ushort here. A value like 1.5 shows the failure alert and is not sent, and
                // live reading restarts after the usual delay.
                if (!ushort.TryParse(promptResult.Text, out var ndsa))
                {
                    // Only a message is shown here, and the early return below repeats the usual
                    // delay and restart itself.
                    await dialogs.AlertAsync(Resources.ST500Calibration_Alert_ZeroFail);
                    await Task.Delay(4000);
                    this.ToggleDeviceValueReading(true);
                    return;
                }

                ST588CalResult result;
                using (dialogs.Loading(Resources.ST500Calibration_Dialog_ZeroLoadingText))
                {
                    try
                    {
                        // ndsa is the whole number typed; for example, "200" sends 200.
                        result = this.ModbusRtuMaster != null ? await this.ModbusRtuMaster.SlopeCal(ndsa) : ST588CalResult.Timeout;
                    }
                    catch (TaskCanceledException e)
                    {
                        // A cancelled SlopeCal task is logged and treated as Timeout, so the user
                        // still sees the failure alert. Other exception types are not caught here.
                        LogUtil.Info(e.ToString());
                        result = ST588CalResult.Timeout;
                    }
                }

                // Unlike zero calibration, the failure message is the enum name from ToString(),
                // for example "Timeout".
                await dialogs.AlertAsync(result == ST588CalResult.Success ? Resources.ST500Calibration_Alert_ZeroSuccess : result.ToString(), result == ST588CalResult.Success ? Resources.ST500Calibration_Alert_ZeroSuccess : Resources.ST500Calibration_Alert_ZeroFail);
            }

            await Task.Delay(4000);
            this.ToggleDeviceValueReading(true);
        }

        /// <summary>
        /// Asks for a value and sends it with Set4To20mAValue. The entry is valid only when it is
        /// above 0 and at most upperRange.
        /// </summary>
        public async void DoSpan20mAAsync()
        {
            this.ToggleDeviceValueReading(false);
            var dialogs = Mvx.Resolve<IUserDialogs>();
            // The same value appears in the prompt message and serves as the inclusive upper limit
            // in the validation below.
            var upperRange = 500;
            var promptResult = await dialogs.PromptAsync(
                                   new PromptConfig
                                       {
                                           IsCancellable = true,
                                           OkText = Resources.ST500Calibration_Dialog_Set20mASpanOkText,
                                           InputType = InputType.DecimalNumber,
                                           Title = string.Format(Resources.ST500Calibration_Dialog_Set20mASpanTitle, Resources.G_ppb),
                                           Message = string.Format(Resources.ST500Calibration_Dialog_Set20mASpanMessage, upperRange, Resources.G_ppb),
                                           OnTextChanged = arg =>
                                               {
                                                   if (arg.Value != null)
                                                   {
                                                       try
                                                       {
                                                           var value = Convert.ToDouble(arg.Value);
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
                // This initial value is always replaced inside the using block before it is read.
                bool result = true;
                using (dialogs.Loading(Resources.ST500Calibration_Dialog_Set20mASpanLoadingText))
                {
                    // The ModbusRtuMaster is null-checked here, like the other actions.
                    // Convert.ToUInt16 rounds to the nearest integer, so 12.5 sends 12 (round half
                    // to even) and 12.6 sends 13; valid inputs below 0.5 send 0.
                    result = this.ModbusRtuMaster != null && await this.ModbusRtuMaster.Set4To20mAValue(Convert.ToUInt16(Convert.ToDouble(promptResult.Value)));
                }

                // The alert shows only a message, chosen from the boolean result of
                // Set4To20mAValue or false when no master exists.
                await dialogs.AlertAsync(result ? Resources.ST500Calibration_Alert_ZeroSuccess : Resources.ST500Calibration_Alert_ZeroFail);
            }

            await Task.Delay(4000);
            this.ToggleDeviceValueReading(true);
        }

        /// <summary>
        /// Restores factory parameters after confirmation. Success here means RestoreSuccess, so
        /// any other result, including Success, shows the failure text.
        /// </summary>
        public async void DoRestoreFactoryParamAsync()
        {
            this.ToggleDeviceValueReading(false);
            var dialogs = Mvx.Resolve<IUserDialogs>();
            if (await dialogs.ConfirmAsync(Resources.G_RestoreParamMessage, Resources.G_Restore_Factory_Param,
                                           Resources.G_OK))
            {
                ST588CalResult result;
                using (dialogs.Loading(Resources.G_Restore_Factory_Param))
                {
                    // A missing master gives Timeout, which counts as failure.
                    result = this.ModbusRtuMaster != null ? await this.ModbusRtuMaster.RestoreFactoryParameter() : ST588CalResult.Timeout;
                }

                await dialogs.AlertAsync(
                              result == ST588CalResult.RestoreSuccess ? Resources.G_Restore_Succeed : Resources.G_Restore_Failed,
                              result == ST588CalResult.RestoreSuccess ? Resources.G_Restore_Succeed : Resources.G_Restore_Failed);
            }

            // The same 4000 ms pause applies whether or not the user confirmed.
            await Task.Delay(4000);
            this.ToggleDeviceValueReading(true);
        }

        /// <summary>
        /// Builds the plot and resets Readings. The x axis shows time as mm:ss. The y axis, keyed
        /// "NDSA", spans ProductId.GetLowerRange() to GetUpperRange(), with major steps of a fifth
        /// and minor steps of a tenth of that span; for example, 0 to 500 gives steps of 100 and
        /// 50. Zoom and pan are off on both axes.
        /// </summary>
        public override PlotModel CreateChartModel()
        {
            this.Readings = new ObservableCollection<ReadingPoint>();
            var model = new PlotModel { Title = Resources.G_Reading };
            var xAxis = new DateTimeAxis
                            {
                                Title = Resources.ProbeChartViewModel_ChartxAxisTitle,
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
            this.yAxis = new LinearAxis
                            {
                                Key = "NDSA",
                                AxislineColor = OxyColors.Green,
                                TicklineColor = OxyColors.Green,
                                MinorTicklineColor = OxyColors.Green,
                                Position = AxisPosition.Left,
                                TickStyle = TickStyle.None,
                                IsPanEnabled = false,
                                IsZoomEnabled = false,
                                Maximum = this.GetUpperRange(),
                                MajorStep = (this.GetUpperRange() - this.ProductId.GetLowerRange()) / 5,
                                MinorStep = (this.GetUpperRange() - this.ProductId.GetLowerRange()) / 10,
                                Minimum = this.ProductId.GetLowerRange(),
                                MajorGridlineStyle = LineStyle.Solid,
                                MinorGridlineStyle = LineStyle.None,
                                StringFormat = "F2"
                            };
            model.Axes.Add(this.yAxis);
            this.Series = new LineSeries { LineStyle = LineStyle.Automatic };
            // The mapping lets OxyPlot plot ReadingPoint items directly. The time is converted to
            // an axis double, and Reading supplies the y value.
            this.Series.Mapping = item => new DataPoint(DateTimeAxis.ToDouble(((ReadingPoint)item).Time), ((ReadingPoint)item).Reading);
            this.Series.ItemsSource = this.Readings;
            // Must equal the y axis Key "NDSA" so the series is drawn against that axis.
            this.Series.YAxisKey = "NDSA";
            this.Series.Color = OxyColors.Green;
            // In OxyPlot's line series tracker format, {1} and {2} are the x axis title and value,
            // and {3} and {4:F2} are the y axis title and value with two decimals.
            this.Series.TrackerFormatString = "{1}: {2} " + Environment.NewLine + "{3}: {4:F2}";
            model.Series.Add(this.Series);
            // Setting ChartModel is what lets UpdateAction get past its null check and start
            // plotting.
            this.ChartModel = model;
            return model;
        }

        /// <summary>
        /// Handles each live reading. The text is updated first, even before a chart exists. The
        /// chart path then skips NaN values, replaces a default time with the current time,
        /// autoscales the y axis, appends a point under SyncRoot and posts a redraw.
        /// </summary>
        public override void UpdateAction(ProbeReading reading, DateTime time)
        {
            // A NaN value is shown here as the culture's NaN text, even though it is never
            // plotted.
            this.ReadingStr = reading.Data["NDSA"].ToString("F1");
            if (this.ChartModel == null)
            {
                return;
            }

            if (!float.IsNaN(reading.Data["NDSA"]))
            {
                // A default(DateTime) stamp is replaced with the local time before the year check
                // below.
                if (time == default(DateTime))
                {
                    time = DateTime.Now;
                }

                // MaxReading is passed by ref, so whatever AutoScaleChart stores in it carries
                // over to the next reading.
                this.AutoScaleChart(this.yAxis, reading.Data["NDSA"], ref this.MaxReading, 500f);
                // OxyPlot locks the same SyncRoot while rendering, so the collection does not
                // change mid-draw.
                lock (this.ChartModel.SyncRoot)
                {
                    // At 10000 points the oldest is removed first, so adding one more keeps the
                    // count at 10000.
                    if (this.Readings.Count >= 10000)
                    {
                        this.Readings.RemoveAt(0);
                }

                // Points stamped in or before the year 2000 are not added. This check runs after
                // the removal above.
                if (time.Year > 2000)
                {
                    this.Readings.Add(new ReadingPoint { Time = time, ValueUnit = new ValueUnit { Value = reading.Data["NDSA"] } });
                }
                }

                // InvalidatePlot(true) makes OxyPlot re-read ItemsSource. The request goes through
                // the dispatcher so it runs on the main thread, whichever thread delivered the
                // reading.
                Mvx.Resolve<IMvxMainThreadDispatcher>().RequestMainThreadAction(() => this.ChartModel.InvalidatePlot(true));
            }
        }
    }
}
