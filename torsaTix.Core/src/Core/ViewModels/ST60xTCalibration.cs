/*
 * Backs a calibration screen for ST60xT probes. It shows the live main and temperature readings as
 * text and on a two-axis OxyPlot chart, and offers zero, slope, 20 mA span and factory-restore
 * actions over the Modbus RTU master held by ProbeCalibration. CreateChartModel builds the chart
 * and the collections its series draw from. UpdateAction then fills those collections on the main
 * thread and passes each axis to AutoScaleChart as readings arrive. The action methods switch live
 * reading off through ToggleDeviceValueReading, run a confirm or prompt dialog, call the device
 * under a loading dialog and alert the outcome, then switch reading back on after a four-second
 * delay at their end. ProductId selects the labels, ranges and prompt defaults.
 */
namespace torsaTix.Core.ViewModels
{
    using Acr.UserDialogs;
    using MvvmCross;
    using MvvmCross.Base;
    using MvvmCross.Commands;
    using MvvmCross.ViewModels;
    using Newtonsoft.Json;
    using OxyPlot;
    using OxyPlot.Axes;
    using OxyPlot.Series;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using torsaTix.Cloud;
    using torsaTix.Model;
    using torsaTix.Modbus;
    using torsaTix.Sqlite;

    /// <summary>
    /// The Calibration View Model.
    /// </summary>
    [MvvmCross.Preserve(AllMembers = true)]
    public class ST60xTCalibration : ProbeCalibration
    {
        private string measureType;
        private string mainReadingStr;
        private string tempReadingStr;
        private bool restoreFatcoryButtonVisible;

        /// <summary>
        /// Kept after CreateChartModel so UpdateAction can hand each axis to AutoScaleChart. Each
        /// series is tied to its axis by the axis Key through YAxisKey.
        /// </summary>
        private LinearAxis MainReadingAxis;
        private LineSeries MainReadingSeries;
        private LinearAxis TempAxis;
        private LineSeries TempSeries;

        /// <summary>
        /// These are the ItemsSource buffers behind the two series. Every CreateChartModel call
        /// replaces them with new empty collections, and UpdateAction changes them only from
        /// actions posted to the main thread.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<ReadingPoint> MainReadings;
        private System.Collections.ObjectModel.ObservableCollection<ReadingPoint> TempReadings;

        /// <summary>
        /// Gets or sets the measure type label.
        /// </summary>
        public string MeasureType
        {
            get
            {
                return this.measureType;
            }

            set
            {
                // The ordinal comparison also treats two nulls as equal, so setting the same text
                // again raises no PropertyChanged and bound views are not refreshed.
                if (string.Equals(this.measureType, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                this.measureType = value;
                this.RaisePropertyChanged(() => this.MeasureType);
            }
        }

        /// <summary>
        /// Gets or sets the main reading.
        /// </summary>
        public string MainReadingStr {
            get
            {
                return this.mainReadingStr;
            }

            set
            {
                // This uses the same ordinal guard as MeasureType. A reading that formats to the
                // same text as the last one raises no notification.
                if (string.Equals(this.mainReadingStr, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                this.mainReadingStr = value;
                this.RaisePropertyChanged(() => this.MainReadingStr);
            }
        }

        /// <summary>
        /// Gets or sets the temperature reading.
        /// </summary>
        public string TempReadingStr {
            get
            {
                return this.tempReadingStr;
            }

            set
            {
                if (string.Equals(this.tempReadingStr, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                this.tempReadingStr = value;
                this.RaisePropertyChanged(() => this.TempReadingStr);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the Restore Factory Button should be visible
        /// </summary>
        public bool RestoreFatcoryButtonVisible {
            get
            {
                return this.restoreFatcoryButtonVisible;
            }

            set
            {
                // An unchanged value returns without notifying the view.
                if (this.restoreFatcoryButtonVisible == value)
                {
                    return;
                }

                this.restoreFatcoryButtonVisible = value;
                this.RaisePropertyChanged(() => this.RestoreFatcoryButtonVisible);
            }
        }

        /// <summary>
        /// Gets the zero command.
        /// </summary>
        public ICommand ZeroCommand
        {
            get
            {
                // Each read of the getter wraps the async void method in a new MvxCommand. The
                // command therefore cannot await or track the calibration, which runs
                // fire-and-forget.
                return new MvxCommand(this.DoZeroCalibrationAsync);
            }
        }

        /// <summary>
        /// Gets the slope command.
        /// </summary>
        public ICommand SlopeCommand
        {
            get
            {
                return new MvxCommand(this.DoSlopeCalibrationAsync);
            }
        }

        /// <summary>
        /// Gets the span 20ma command.
        /// </summary>
        public ICommand Span20mACommand
        {
            get
            {
                return new MvxCommand(this.DoSpan20mAAsync);
            }
        }

        /// <summary>
        /// Gets the restore factory command.
        /// </summary>
        public ICommand RestoreFatcoryCommand
        {
            get
            {
                return new MvxCommand(this.DoRestoreFactoryParamAsync);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ST60xTCalibration" /> class.
        /// </summary>
        /// <param name="ble">The ble.</param>
        /// <param name="param">The parameter.</param>
        public ST60xTCalibration(ST60xTModbusRtuMaster ble, DevicePageParameter param)
            : base(ble, param)
        {
            // Only ST60T_Bleach and ST60TA_Bleach get the bleach label, and every other product id
            // gets the CLO2 label. The label also feeds the slope prompt message and matches the
            // main chart axis title.
            this.MeasureType = (int)this.ProductId == (int)ProductIdEnum.ST60T_Bleach || (int)this.ProductId == (int)ProductIdEnum.ST60TA_Bleach ? Core.Resources.Resources.G_Bleach : Core.Resources.Resources.G_CLO2;
            // The restore button shows when either product-family check passes for the current
            // ProductId.
            this.RestoreFatcoryButtonVisible = this.ProductId.IsSt60x() || this.ProductId.IsSt60xT();
        }

        /// <summary>
        /// Gets the Modbus RTU master.
        /// </summary>
        public new ST60xTModbusRtuMaster ModbusRtuMaster
        {
            get
            {
                // This is an explicit cast, so it throws InvalidCastException if the inherited
                // master is a different type, while a null master stays null. The action methods
                // rely on that null to skip device calls.
                return (ST60xTModbusRtuMaster)base.ModbusRtuMaster;
            }
        }

        /// <summary>
        /// Gets the ST588 Modbus RTU master.
        /// </summary>
        public ST588ModbusRtuMaster st588ModbusRtuMaster
        {
            get
            {
                // This casts the same inherited master object, but to the ST588 type, under the
                // same explicit-cast rules.
                return (ST588ModbusRtuMaster)base.ModbusRtuMaster;
            }
        }

        /// <summary>
        /// Called when getting slope prompt configuration.
        /// </summary>
        /// <param name="param">The parameter.</param>
        /// <returns>
        /// Returns the PromptConfig.
        /// </returns>
        protected override PromptConfig GetPromptConfig(string param)
        {
            // The message arguments are the measure type, the lowest suggested value and the upper
            // range. The low end is the lower range plus 1 for ST60T_Bleach, or plus 0.1 for any
            // other product including ST60TA_Bleach. For example, with a lower range of 0 the
            // message shows 1 or 0.1.
            string message = string.Format(
                Core.Resources.Resources.ST60xTCalibration_Prompt_SlopeMessage,
                this.MeasureType,
                this.ProductId.GetLowerRange() + ((int)this.ProductId == (int)ProductIdEnum.ST60T_Bleach ? 1 : 0.1),
                this.ProductId.GetUpperRange()
                );

            string title = Core.Resources.Resources.G_SlopeCalibration;
            return new PromptConfig
            {
                IsCancellable = true,
                OkText = Core.Resources.Resources.HM1500Calibration_Prompt_OkText,
                Placeholder = (int)this.ProductId == (int)ProductIdEnum.ST60T_Bleach ? "8" : "0.1",
                InputType = InputType.DecimalNumber,
                Title = title,
                Message = message,
                OnTextChanged = (arg) =>
                {
                    // IsValid is set on every text change. Null text is invalid; otherwise the
                    // text must parse as a float and then pass IsCalibrationValid.
                    if (arg.Value != null)
                    {
                        try
                        {
                            if (float.TryParse(arg.Value, out float concentration))
                            {
                                // IsCalibrationValid accepts values strictly above the lower range
                                // plus 0.9 (ST60T_Bleach) or plus 0.09 (other products), and
                                // strictly below the upper range plus 0.1. For a range of 0 to 10,
                                // a bleach entry of 0.95 passes and 0.9 fails, while 10.05 passes
                                // and 10.1 fails.
                                arg.IsValid = this.IsCalibrationValid(concentration);
                            }
                            else
                            {
                                arg.IsValid = false;
                            }
                        }
                        catch (System.FormatException)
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
        /// Determines whether [is calibration value valid] [the specified concentration].
        /// </summary>
        /// <param name="concentration">The concentration.</param>
        /// <returns>
        /// <c>true</c> if [is calibration value valid] [the specified concentration]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsCalibrationValid(float concentration)
        {
            //// Range Check.
            return concentration < this.ProductId.GetUpperRange() + 0.1 && concentration > this.ProductId.GetLowerRange() + ((int)this.ProductId == (int)ProductIdEnum.ST60T_Bleach ? 0.9 : 0.09);
        }

        /// <summary>
        /// Performs  zero calibration.
        /// </summary>
        public async void DoZeroCalibrationAsync()
        {
            // Live reading is switched off before any dialog opens and is switched back on only
            // after the closing delay.
            this.ToggleDeviceValueReading(false);
            IUserDialogs dialogs = Mvx.Resolve<IUserDialogs>();
            // Declining the confirmation skips both the device call and the result alert, but the
            // delay and re-enable below still run.
            if (await dialogs.ConfirmAsync(Core.Resources.Resources.ST500Calibration_Dialog_ZeroConfirmText, Core.Resources.Resources.G_ZeroCalibration, Core.Resources.Resources.ST500Calibration_Dialog_ZeroConfirmButtonText))
            {
                ST60xTCalResult result;
                using (dialogs.Loading(Core.Resources.Resources.ST500Calibration_Dialog_ZeroLoadingText))
                {
                    // Without a master the result is UNKNOWN and no device call is made. The using
                    // block closes the loading dialog as soon as ZeroCal returns, before the alert
                    // appears.
                    result = this.ModbusRtuMaster == null ? ST60xTCalResult.UNKNOWN : await this.ModbusRtuMaster.ZeroCal();
                }

                // On success the success text serves as both message and title. On failure the
                // message comes from result.ToText() and the title is the zero-fail text.
                await dialogs.AlertAsync(result == ST60xTCalResult.SUCCESS ? Core.Resources.Resources.ST500Calibration_Alert_ZeroSuccess : result.ToText(), result == ST60xTCalResult.SUCCESS ? Core.Resources.Resources.ST500Calibration_Alert_ZeroSuccess : Core.Resources.Resources.ST500Calibration_Alert_ZeroFail);
            }

            // Reading resumes four seconds after the alert is dismissed, or after the confirmation
            // is declined.
            await Task.Delay(4000);
            this.ToggleDeviceValueReading(true);
        }

        /// <summary>
        /// Do slope calibration as an asynchronous operation.
        /// </summary>
        public async void DoSlopeCalibrationAsync()
        {
            this.ToggleDeviceValueReading(false);
            IUserDialogs dialogs = Mvx.Resolve<IUserDialogs>();
            // GetPromptConfig builds the slope prompt; its string argument is not read there.
            PromptResult result = await dialogs.PromptAsync(this.GetPromptConfig(""));
            if (result.Ok)
            {
                // The prompt's validation verdict is not part of PromptResult, so the text is
                // parsed again here. If it fails to parse, the method returns without calling the
                // device.
                if (!float.TryParse(result.Text, out float value))
                {
                    return;
                }

                ST60xTCalResult calResult;
                using (dialogs.Loading(Core.Resources.Resources.ST500Calibration_Dialog_ZeroLoadingText))
                {
                    try
                    {
                        // A TaskCanceledException from SlopeCal is logged and turned into UNKNOWN.
                        // Any other exception escapes this async void method.
                        calResult = this.ModbusRtuMaster == null
                            ? ST60xTCalResult.UNKNOWN
                            : await this.ModbusRtuMaster.SlopeCal(value);
                    }
                    catch (TaskCanceledException ex)
                    {
                        LogUtil.Info(ex.ToString());
                        calResult = ST60xTCalResult.UNKNOWN;
                    }
                }

                // On failure the message is calResult.ToString(), which is the enum member name.
                // The success and fail titles are shared with zero calibration.
                await dialogs.AlertAsync(calResult == ST60xTCalResult.SUCCESS ? Core.Resources.Resources.ST500Calibration_Alert_ZeroSuccess : calResult.ToString(), calResult == ST60xTCalResult.SUCCESS ? Core.Resources.Resources.ST500Calibration_Alert_ZeroSuccess : Core.Resources.Resources.ST500Calibration_Alert_ZeroFail);
            }

            await Task.Delay(4000);
            this.ToggleDeviceValueReading(true);
        }

        /// <summary>
        /// Do span 20ma as an asynchronous operation.
        /// </summary>
        public async void DoSpan20mAAsync()
        {
            this.ToggleDeviceValueReading(false);
            IUserDialogs dialogs = Mvx.Resolve<IUserDialogs>();
            // The upper range is read once; both the dialog message and the validation lambda use
            // this captured value.
            float upper = this.ProductId.GetUpperRange();
            PromptResult result = await dialogs.PromptAsync(new PromptConfig
            {
                IsCancellable = true,
                OkText = Core.Resources.Resources.ST500Calibration_Dialog_Set20mASpanOkText,
                InputType = InputType.DecimalNumber,
                Title = string.Format(Core.Resources.Resources.ST500Calibration_Dialog_Set20mASpanTitle, this.ProductId.GetUnit()),
                Message = string.Format(Core.Resources.Resources.ST500Calibration_Dialog_Set20mASpanMessage, upper, this.ProductId.GetUnit()),
                OnTextChanged = (arg) =>
                {
                    if (arg.Value != null)
                    {
                        try
                        {
                            double val = System.Convert.ToDouble(arg.Value);
                            arg.IsValid = val > this.ProductId.GetLowerRange() && val <= upper;
                        }
                        catch (System.FormatException)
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
                bool setResult = false;
                using (dialogs.Loading(Core.Resources.Resources.ST500Calibration_Dialog_Set20mASpanLoadingText))
                {
                    // The accepted text is converted again with Convert.ToSingle before it is
                    // sent. A null master gives false without a device call, and && stops
                    // evaluation before the await.
                    setResult = this.ModbusRtuMaster != null && await this.ModbusRtuMaster.Set4To20mAValue(System.Convert.ToSingle(result.Value));
                }

                // Only a message is shown, and it reuses the zero-calibration success and fail
                // texts for the span outcome.
                await dialogs.AlertAsync(setResult ? Core.Resources.Resources.ST500Calibration_Alert_ZeroSuccess : Core.Resources.Resources.ST500Calibration_Alert_ZeroFail);
            }

            await Task.Delay(4000);
            this.ToggleDeviceValueReading(true);
        }

        /// <summary>
        /// Do restore factory as an asynchronous operation.
        /// </summary>
        public async void DoRestoreFactoryParamAsync()
        {
            // This method follows the same stop, confirm, call, alert, delay and resume sequence
            // as the zero calibration.
            this.ToggleDeviceValueReading(false);
            IUserDialogs dialogs = Mvx.Resolve<IUserDialogs>();
            string restorMessage = Core.Resources.Resources.G_RestoreParamMessage;
            // Declining the confirmation goes straight to the delay without contacting the device.
            if (await dialogs.ConfirmAsync(restorMessage, Core.Resources.Resources.G_Restore_Factory_Param, Core.Resources.Resources.G_OK))
            {
                ST588CalResult result;
                using (dialogs.Loading(Core.Resources.Resources.G_Restore_Factory_Param))
                {
                    // RestoreFactoryParameter is called on the ST60xT-typed master and yields an
                    // ST588CalResult. A null master gives UNKNOWN.
                    result = this.ModbusRtuMaster == null ? ST588CalResult.UNKNOWN : await this.ModbusRtuMaster.RestoreFactoryParameter();
                }

                // Either the success or the failure text serves as both message and title.
                await dialogs.AlertAsync(result == ST588CalResult.SUCCESS ? Core.Resources.Resources.G_Restore_Succeed : Core.Resources.Resources.G_Restore_Failed, result == ST588CalResult.SUCCESS ? Core.Resources.Resources.G_Restore_Succeed : Core.Resources.Resources.G_Restore_Failed);
            }

            await Task.Delay(4000);
            this.ToggleDeviceValueReading(true);
        }

        /// <summary>
        /// Creates the chart model.
        /// </summary>
        /// <returns>Returns the PlotModel.</returns>
        public override PlotModel CreateChartModel()
        {
            // Each call starts with empty collections. Points gathered for an earlier model are
            // not carried over, and UpdateAction adds to whichever collections exist when a
            // reading arrives.
            this.MainReadings = new System.Collections.ObjectModel.ObservableCollection<ReadingPoint>();
            this.TempReadings = new System.Collections.ObjectModel.ObservableCollection<ReadingPoint>();
            var model = new PlotModel
            {
                Title = Core.Resources.Resources.G_Reading
            };

            // The bottom time axis labels ticks as minutes and seconds, with zoom and pan
            // disabled.
            var timeAxis = new DateTimeAxis()
            {
                Title = Core.Resources.Resources.ProbeChartViewModel_ChartxAxisTitle,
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

            model.Axes.Add(timeAxis);

            // The left axis spans from 0 to the upper range plus 10, for example 20 when the upper
            // range is 10, before any AutoScaleChart call. Its Key "Main" is what
            // MainReadingSeries points at.
            this.MainReadingAxis = new LinearAxis
            {
                Key = "Main",
                Title = (int)this.ProductId == (int)ProductIdEnum.ST60T_Bleach || (int)this.ProductId == (int)ProductIdEnum.ST60TA_Bleach ? Core.Resources.Resources.G_Bleach : Core.Resources.Resources.G_CLO2,
                TitleColor = OxyColors.Blue,
                AxislineColor = OxyColors.Blue,
                TicklineColor = OxyColors.Blue,
                MinorTicklineColor = OxyColors.Blue,
                Position = AxisPosition.Left,
                TickStyle = TickStyle.None,
                AxislineStyle = LineStyle.Solid,
                IsPanEnabled = false,
                IsZoomEnabled = false,
                Maximum = this.ProductId.GetUpperRange() + 10,
                MajorStep = 20,
                MinorStep = 10,
                Minimum = 0,
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineStyle = LineStyle.Dot,
                StringFormat = "F2"
            };
            model.Axes.Add(this.MainReadingAxis);
            // The right temperature axis starts fixed at 0 to 100. Its Key "Temp" binds TempSeries
            // to it.
            this.TempAxis = new LinearAxis
            {
                Key = "Temp",
                Title = Core.Resources.Resources.G_Temperature,
                TitleColor = OxyColors.Green,
                AxislineColor = OxyColors.Green,
                TicklineColor = OxyColors.Green,
                MinorTicklineColor = OxyColors.Green,
                Position = AxisPosition.Right,
                TickStyle = TickStyle.None,
                IsPanEnabled = false,
                IsZoomEnabled = false,
                Maximum = 100,
                MajorStep = 20,
                MinorStep = 10,
                Minimum = 0,
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineStyle = LineStyle.None,
                StringFormat = "F2"
            };
            model.Axes.Add(this.TempAxis);

            this.MainReadingSeries = new LineSeries
            {
                LineStyle = LineStyle.Automatic,
                Mapping = item =>
                {
                    ReadingPoint p = item as ReadingPoint;
                    return new DataPoint(DateTimeAxis.ToDouble(p.Time), p.Reading);
                },
                ItemsSource = this.MainReadings,
                YAxisKey = this.MainReadingAxis.Key,
                Color = OxyColors.Blue,
                TrackerFormatString = "{1}: {2} " + System.Environment.NewLine + "{3}: {4:F2}"
            };
            model.Series.Add(this.MainReadingSeries);

            // This mirrors the main series but draws from TempReadings against the Temp axis, in
            // green.
            this.TempSeries = new LineSeries
            {
                LineStyle = LineStyle.Automatic,
                Mapping = item =>
                {
                    ReadingPoint p = item as ReadingPoint;
                    return new DataPoint(DateTimeAxis.ToDouble(p.Time), p.Reading);
                },
                ItemsSource = this.TempReadings,
                YAxisKey = this.TempAxis.Key,
                Color = OxyColors.Green,
                TrackerFormatString = "{1}: {2} " + System.Environment.NewLine + "{3}: {4:F2}"
            };
            model.Series.Add(this.TempSeries);

            // Once ChartModel is set, UpdateAction stops returning early and begins adding points.
            this.ChartModel = model;
            return model;
        }

        public override void UpdateAction(ProbeReading reading, System.DateTime time)
        {
            // The text fields update before the chart check, so values show even when no chart
            // exists. The main reading uses the product's format string and the temperature uses
            // one decimal.
            this.MainReadingStr = reading.Data["MainReading"].ToString(this.ProductId.GetFormatString());
            this.TempReadingStr = reading.Data["Temp"].ToString("F1");
            if (this.ChartModel == null)
            {
                return;
            }

            // A NaN main reading changes only the text; it adds no point and skips scaling.
            if (!float.IsNaN(reading.Data["MainReading"]))
            {
                // A default time is replaced with the current local time. Because the parameter
                // itself is reassigned, the temperature block sees the same time.
                if (time == default(System.DateTime))
                {
                    time = System.DateTime.Now;
                }

                // AutoScaleChart receives the axis, the new value, the MaxReading field by
                // reference and the product's upper range.
                this.AutoScaleChart(this.MainReadingAxis, reading.Data["MainReading"], ref this.MaxReading, this.ProductId.GetUpperRange());
                // The collection, value and time are copied into locals, so the queued action uses
                // this reading's data even if CreateChartModel replaces the collections before the
                // action runs.
                var mainReadings = this.MainReadings;
                float mainValue = reading.Data["MainReading"];
                System.DateTime mainTime = time;

                // List updates and redrawing are posted to the main thread because readings can
                // arrive on another thread.
                Mvx.Resolve<IMvxMainThreadDispatcher>().RequestMainThreadAction(() =>
                {
                    // Point count is capped at 10000. The oldest point is removed before adding,
                    // so the collection never grows past that cap.
                    if (mainReadings.Count >= 10000)
                    {
                        mainReadings.RemoveAt(0);
                    }

                    // Points stamped in the year 2000 or earlier are dropped, but the plot is
                    // still invalidated below.
                    if (mainTime.Year > 2000)
                    {
                        mainReadings.Add(new ReadingPoint
                        {
                            Time = mainTime,
                            ValueUnit = new ValueUnit { Value = mainValue }
                        });
                    }

                    // Passing true tells OxyPlot to reread ItemsSource, so the new point appears
                    // on the next redraw.
                    this.ChartModel.InvalidatePlot(true);
                });
            }

            // The temperature is handled like the main reading but is checked for NaN separately.
            // A NaN main value does not stop a valid temperature point from being added.
            if (!float.IsNaN(reading.Data["Temp"]))
            {
                if (time == default(System.DateTime))
                {
                    time = System.DateTime.Now;
                }

                // The temperature axis is scaled with the same MaxReading field as the main axis,
                // but with 100 as the limit.
                this.AutoScaleChart(this.TempAxis, reading.Data["Temp"], ref this.MaxReading, 100f);
                var tempReadings = this.TempReadings;
                float tempValue = reading.Data["Temp"];
                System.DateTime tempTime = time;
                Mvx.Resolve<IMvxMainThreadDispatcher>().RequestMainThreadAction(() =>
                {
                    // This applies the same 10000-point cap, removing the oldest temperature point
                    // first.
                    if (tempReadings.Count >= 10000)
                    {
                        tempReadings.RemoveAt(0);
                    }

                    // The same year filter applies; earlier timestamps still trigger a redraw
                    // without adding a point.
                    if (tempTime.Year > 2000)
                    {
                        tempReadings.Add(new ReadingPoint
                        {
                            Time = tempTime,
                            ValueUnit = new ValueUnit { Value = tempValue }
                        });
                    }

                    this.ChartModel.InvalidatePlot(true);
                });
            }
        }
    }
}
