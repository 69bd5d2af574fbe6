/*
 * Runs three device operations for one probe family over the Modbus master (slope calibration,
 * setting the 20 mA span value and restoring factory parameters) and plots the live main and
 * temperature readings. Each operation first switches periodic device reading off, then confirms
 * or prompts through Acr.UserDialogs and shows a loading overlay while the master call is awaited.
 * It then alerts the outcome and waits four seconds before switching reading back on. Slope input
 * may be entered in μS/cm: the prompt range is then scaled up by 1000 and the value is divided by
 * 1000 before sending. CreateChartModel must run before UpdateAction can plot; until then only the
 * display strings change.
 */
using Acr.UserDialogs;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Commands;
using torsaTix.Model;
using torsaTix.Modbus;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using torsaTix.Core.Resources;

namespace torsaTix.Core.ViewModels
{
    /// <summary>
    /// Keeps all members from being stripped by the linker, so bindings can still reach them.
    /// </summary>
    [MvvmCross.Preserve(AllMembers = true)]
    public class ST725Calibration : ProbeCalibration
    {
        /// <summary>
        /// Shown in the slope prompt message and used as the left axis title, which
        /// CreateChartModel reads only once when it builds the chart.
        /// </summary>
        private string measureType = (Resources.Resources.G_Conductivity);
        public string MeasureType
        {
            get { return measureType; }
            set
            {
                // The ordinal equality check skips the change notification when the value is
                // unchanged.
                if (string.Equals(measureType, value, StringComparison.Ordinal)) return;
                measureType = value;
                RaisePropertyChanged(() => MeasureType);
            }
        }

        /// <summary>
        /// Set on every UpdateAction call, using the product's own format string.
        /// </summary>
        private string mainReadingStr;
        public string MainReadingStr
        {
            get { return mainReadingStr; }
            set
            {
                if (string.Equals(mainReadingStr, value, StringComparison.Ordinal)) return;
                mainReadingStr = value;
                RaisePropertyChanged(() => MainReadingStr);
            }
        }

        /// <summary>
        /// Set on every UpdateAction call, always with one decimal place.
        /// </summary>
        private string tempReadingStr;
        public string TempReadingStr
        {
            get { return tempReadingStr; }
            set
            {
                if (string.Equals(tempReadingStr, value, StringComparison.Ordinal)) return;
                tempReadingStr = value;
                RaisePropertyChanged(() => TempReadingStr);
            }
        }

        private string unitStr;
        public string UnitStr
        {
            get { return unitStr; }
            set
            {
                if (string.Equals(unitStr, value, StringComparison.Ordinal)) return;
                unitStr = value;
                RaisePropertyChanged(() => UnitStr);
            }
        }

        /// <summary>
        /// Set once in the constructor; true only when the product is SCI710Conductivity.
        /// </summary>
        private bool isSlope_uS;
        public bool IsSlope_uS
        {
            get { return isSlope_uS; }
            set
            {
                if (isSlope_uS == value) return;
                isSlope_uS = value;
                RaisePropertyChanged(() => IsSlope_uS);
            }
        }


        /// <summary>
        /// Each getter builds a new command instance on every read. For SlopeCommand, the parameter
        /// "uS" selects the μS/cm path and any other value uses the product's own unit.
        /// </summary>
        public ICommand SlopeCommand { get { return new MvxCommand<string>(DoSlopeCalibrationAsync); } }
        public ICommand Span20mACommand { get { return new MvxCommand(DoSpan20mAAsync); } }
        public ICommand RestoreFatcoryCommand { get { return new MvxCommand(DoRestoreFactoryParamAsync); } }
        /// <summary>
        /// Device reading is paused before the confirmation, and the four-second wait and re-enable
        /// run even when the user declines.
        /// </summary>
        public async void DoRestoreFactoryParamAsync()
        {
            ToggleDeviceValueReading(false);
            var dialogs = Mvx.Resolve<IUserDialogs>();
            if (await dialogs.ConfirmAsync(Resources.Resources.G_RestoreParamMessage, Resources.Resources.G_Restore_Factory_Param, Resources.Resources.G_OK))
            {
                ST725CalResult response;
                using (dialogs.Loading(Resources.Resources.G_Restore_Factory_Param, null, null, true, MaskType.Clear))
                {
                    // A null master means the base master is not an ST725ModbusRtuMaster; that
                    // case is reported as InvalidReturn.
                    if (ModbusRtuMaster != null)
                    {
                        response = await ModbusRtuMaster.RestoreFactoryParameter();
                    }
                    else
                        response = ST725CalResult.InvalidReturn;
                }
                // Success is decided by comparing the result's integer value with one fixed code.
                // Any other value, including InvalidReturn, shows the failure text as both the
                // message and the title.
                await dialogs.AlertAsync((int)response == 517 ? Resources.Resources.G_Restore_Succeed : Resources.Resources.G_Restore_Failed, (int)response == 517 ? Resources.Resources.G_Restore_Succeed : Resources.Resources.G_Restore_Failed);
            }
            // Wait 4s for regular read reset the value timer.
            await Task.Delay(4000);
            ToggleDeviceValueReading(true);
        }

        /// <summary>
        /// The unit text and the μS flag depend only on ProductId, so they stay fixed for this
        /// instance.
        /// </summary>
        public ST725Calibration(ST725ModbusRtuMaster ble, DevicePageParameter param) : base(ble, param)
        {
            UnitStr = ProductId.GetUnit();
            IsSlope_uS = ProductId == ProductIdEnum.SCI710Conductivity;
        }
        /// <summary>
        /// Narrows the base master with as, so it yields null instead of throwing when the base
        /// holds another master type. Each device call in this class checks for that null.
        /// </summary>
        public ST725ModbusRtuMaster ModbusRtuMaster
        {
            get { return base.ModbusRtuMaster as ST725ModbusRtuMaster; }
        }

        /// <summary>
        /// With param "uS" the range is shown multiplied by 1000 in μS/cm, so a range of 0 to 2 is
        /// displayed as 0 to 2000. Otherwise the product's own range and unit are shown.
        /// </summary>
        protected override PromptConfig GetPromptConfig(string param)
        {
            var message = string.Format(Resources.Resources.ST725Calibration_Prompt_SlopeMessage, MeasureType, ProductId.GetLowerRange(),ProductId.GetUpperRange(),ProductId.GetUnit());
            //if the unit is uS then the slope input value is uS too
            if (param == "uS")
            {
                message = string.Format(Resources.Resources.ST725Calibration_Prompt_SlopeMessage, MeasureType, ProductId.GetLowerRange() * 1000, ProductId.GetUpperRange() * 1000, "μS/cm");
            }
            var title = Resources.Resources.G_SlopeCalibration;
            return new PromptConfig()
            {
                IsCancellable = true,
                OkText = Resources.Resources.HM1500Calibration_Prompt_OkText,
                Placeholder = "50",
                InputType = InputType.Decimal,
                Title = title,
                Message = message,
                OnTextChanged = (arg) =>
                {
                    // Runs on each edit. Input is marked valid only if it parses as a float and
                    // passes IsCalibrationValid for the same unit, so empty or non-numeric text is
                    // rejected.
                    if (arg.Value != null)
                    {
                        try
                        {
                            if (float.TryParse(arg.Value, out float value))
                            {
                                arg.IsValid = IsCalibrationValid(value, param);
                            }
                            else arg.IsValid = false;
                        }
                        catch (FormatException)
                        {
                            arg.IsValid = false;
                        }
                    }
                    else
                        arg.IsValid = false;
                }
            };
        }

        /// <summary>
        /// Both bounds are strict and carry a tolerance: 0.1 above the upper bound and 0.001 below
        /// the lower bound, with the tolerances left unscaled in μS. For a range of 0 to 2, "uS"
        /// input must lie between -0.001 and 2000.1, and any other input between -0.001 and 2.1.
        /// </summary>
        public bool IsCalibrationValid(float concentration, string unit)
        {
            if (unit == "uS")
            {
                if ((concentration < ProductId.GetUpperRange() * 1000 + 0.1 && concentration > ProductId.GetLowerRange() * 1000 - 0.001))
                {
                    return true;
                }
                else return false;
            }
            if ((concentration < ProductId.GetUpperRange() + 0.1 && concentration > ProductId.GetLowerRange() - 0.001))
            {
                return true;
            }
            else return false;
        }
        /// <summary>
        /// Prompts for a standard slope value in the chosen unit, sends it to the master and
        /// reports the calibration result.
        /// </summary>
        public async void DoSlopeCalibrationAsync(string unit)
        {
            ToggleDeviceValueReading(false);
            var dialogs = Mvx.Resolve<IUserDialogs>() as IUserDialogs;
            PromptResult value;
            // Send correspondence unit of slope input value
            if (unit == "uS")
            {
                value = await dialogs.PromptAsync(GetPromptConfig("uS"));
            }
            else
                value = await dialogs.PromptAsync(GetPromptConfig(""));
            if (value.Ok)
            {
                // Text that does not parse as a float ends the method here, without contacting the
                // device.
                if (float.TryParse(value.Text, out float standardSlope) == false) return;
                ST725CalResult result;
                using (dialogs.Loading(Resources.Resources.ST500Calibration_Dialog_ZeroLoadingText, null, null, true, MaskType.Clear))
                {
                    try
                    {
                        var master = ModbusRtuMaster;
                        if (master != null)
                        {
                            // The master takes the value in the product's own unit, so μS input is
                            // divided by 1000: entering 1413 sends 1.413.
                            if (unit == "uS")
                                result = await master.SlopeCaliration(standardSlope / 1000);
                            else
                                result = await master.SlopeCaliration(standardSlope);
                        }
                        else
                            result = ST725CalResult.InvalidReturn;
                    }
                    catch (TaskCanceledException ex)
                    {
                        // A cancelled task is logged and turned into InvalidReturn, so the user
                        // still sees a failure alert.
                        LogUtil.Info(ex.ToString());
                        result = ST725CalResult.InvalidReturn;
                    }

                }
                // On failure the message shows the result enum's name and the title shows the
                // generic failure text; on NoErr both show the success text.
                await dialogs.AlertAsync(result == ST725CalResult.NoErr ? Resources.Resources.ST500Calibration_Alert_ZeroSuccess : result.ToString(), result == ST725CalResult.NoErr ? Resources.Resources.ST500Calibration_Alert_ZeroSuccess : Resources.Resources.ST500Calibration_Alert_ZeroFail);
            }
            // Reached after both accepted and cancelled prompts, before reading resumes.
            await Task.Delay(4000);
            ToggleDeviceValueReading(true);
        }


        /// <summary>
        /// Prompts for a 20 mA span value in the product unit, sends it as a float through
        /// Set4To20mAValue, and reports the outcome as plain success or failure.
        /// </summary>
        public async void DoSpan20mAAsync()
        {
            ToggleDeviceValueReading(false);
            var dialogs = Mvx.Resolve<IUserDialogs>();
            // The upper range is truncated to an int for both the message and the check. If the
            // range were 2.5 it would become 2, and an entry of 2.3 would be rejected.
            int upperRange = (int)ProductId.GetUpperRange();
            var value = await dialogs.PromptAsync(new PromptConfig()
            {
                IsCancellable = true,
                OkText = Resources.Resources.ST500Calibration_Dialog_Set20mASpanOkText,
                InputType = InputType.Decimal,
                Title = string.Format(Resources.Resources.ST500Calibration_Dialog_Set20mASpanTitle, ProductId.GetUnit()),
                Message = string.Format(Resources.Resources.ST500Calibration_Dialog_Set20mASpanMessage,upperRange, ProductId.GetUnit()),
                OnTextChanged = (arg) =>
                {
                    if (arg.Value != null)
                    {
                        try
                        {
                            var v = Convert.ToDouble(arg.Value);
                            arg.IsValid = v > ProductId.GetLowerRange() && v <= upperRange;
                        }
                        catch (FormatException)
                        {
                            arg.IsValid = false;
                        }
                    }
                    else
                        arg.IsValid = false;
                }
            });
            if (value.Ok)
            {
                bool result = true;
                using (dialogs.Loading(Resources.Resources.ST500Calibration_Dialog_Set20mASpanLoadingText, null, null, true, MaskType.Clear))
                {
                    // Like the slope and restore paths, this one checks the master for null first.
                    result = this.ModbusRtuMaster != null && await this.ModbusRtuMaster.Set4To20mAValue(Convert.ToSingle(value.Value));
                }
                // Only a message is passed, so this alert has no title.
                await dialogs.AlertAsync(result ? Resources.Resources.ST500Calibration_Alert_ZeroSuccess : Resources.Resources.ST500Calibration_Alert_ZeroFail);
            }
            await Task.Delay(4000);
            ToggleDeviceValueReading(true);
        }
        #region chart
        /// <summary>
        /// These buffers are the ItemsSource of the two series; UpdateAction changes them under the
        /// model's SyncRoot.
        /// </summary>
        private ObservableCollection<ReadingPoint> MainReadings;
        private ObservableCollection<ReadingPoint> TempReadings;

        /// <summary>
        /// Kept as fields so UpdateAction can rescale each axis through AutoScaleChart.
        /// </summary>
        private LinearAxis MainReadingAxis;
        private LineSeries MainReadingSeries;

        private LinearAxis TempAxis;
        private LineSeries TempSeries;

        /// <summary>
        /// Series find their axis through YAxisKey ("Main" for the left axis, "Temp" for the
        /// right). Calling this again replaces both buffers, which drops the plotted history, and
        /// stores the new model in ChartModel.
        /// </summary>
        public override PlotModel CreateChartModel()
        {
            MainReadings = new ObservableCollection<ReadingPoint>();
            TempReadings = new ObservableCollection<ReadingPoint>();
            PlotModel model = new PlotModel();
            model.Title = Resources.Resources.G_Reading;
            // Times are labelled as minutes and seconds. Zoom and pan are disabled on all three
            // axes.
            var timeaxis = new DateTimeAxis()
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
            model.Axes.Add(timeaxis);
            // The axis runs from 0 to the product's upper range in five major steps; an upper
            // range of 20 gives major ticks every 4 and minor ticks every 2.
            MainReadingAxis = new LinearAxis()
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
                MajorStep = (double)(ProductId.GetUpperRange() / 5),
                MinorStep = (double)(ProductId.GetUpperRange() / 5 / 2),
                Minimum = 0,
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineStyle = LineStyle.Dot,
                StringFormat = "F2",
            };
            model.Axes.Add(MainReadingAxis);

            // Starts fixed at 0 to 100, with major ticks every 20 and minor ticks every 10, until
            // auto scaling changes it.
            TempAxis = new LinearAxis()
            {
                Key = "Temp",
                Title = Resources.Resources.G_Temperature,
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
                StringFormat = "F2",
            };
            model.Axes.Add(TempAxis);

            MainReadingSeries = new LineSeries
            {
                LineStyle = LineStyle.Automatic,
                Mapping = (item) =>
                {
                    ReadingPoint r = item as ReadingPoint;
                    return new DataPoint(DateTimeAxis.ToDouble(r.Time), (double)r.Reading);
                },
                ItemsSource = MainReadings,
                YAxisKey = "Main",
                Color = OxyColors.Blue,
                TrackerFormatString = "{1}: {2} " + Environment.NewLine + "{3}: {4:F2}",
            };
            model.Series.Add(MainReadingSeries);

            TempSeries = new LineSeries
            {
                LineStyle = LineStyle.Automatic,
                Mapping = (item) =>
                {
                    ReadingPoint r = item as ReadingPoint;
                    return new DataPoint(DateTimeAxis.ToDouble(r.Time), (double)r.Reading);
                },
                ItemsSource = TempReadings,
                YAxisKey = "Temp",
                Color = OxyColors.Green,
                TrackerFormatString = "{1}: {2} " + Environment.NewLine + "{3}: {4:F2}",
            };
            model.Series.Add(TempSeries);
            ChartModel = model;
            return model;
        }

        /// <summary>
        /// Both display strings are updated on every call. Each non-NaN value under the
        /// "MainReading" and "Temp" keys is then added to its buffer, and a redraw is requested.
        /// </summary>
        public override void UpdateAction(ProbeReading reading, DateTime time)
        {
            MainReadingStr = ((float)reading.Data["MainReading"]).ToString(ProductId.GetFormatString());
            TempReadingStr = ((float)reading.Data["Temp"]).ToString("F1");

            // Until CreateChartModel has run, only the text is updated.
            if (ChartModel == null) return;

            if(float.IsNaN(reading.Data["MainReading"]) == false)
            {
                // A default time is replaced with the current time. Because the parameter is
                // reassigned, the temperature point below uses the same timestamp.
                if (time == default(DateTime))
                {
                    time = DateTime.Now;
                }
                // Passes the product upper range and the MaxReading field to AutoScaleChart for
                // the left axis.
                AutoScaleChart(MainReadingAxis, reading.Data["MainReading"], ref MaxReading, ProductId.GetUpperRange());

                // Locking SyncRoot keeps OxyPlot from reading the buffer while it is being
                // changed.
                lock (ChartModel.SyncRoot)
                {
                    // Dropping the oldest point before adding keeps the buffer at no more than
                    // 10000 points.
                    if (MainReadings.Count >= 10000)
                        MainReadings.RemoveAt(0);
                    // Points dated in the year 2000 or earlier are not added.
                    if (time.Year > 2000)
                        MainReadings.Add(new ReadingPoint { Time = time, ValueUnit = new ValueUnit { Value = reading.Data["MainReading"] } });
                }

                // InvalidatePlot(true) reloads the series data from ItemsSource, so it is posted
                // to the main thread.
                Mvx.Resolve<IMvxMainThreadDispatcher>().RequestMainThreadAction(() =>
                {
                    ChartModel.InvalidatePlot(true);
                });
            }
            if (float.IsNaN(reading.Data["Temp"]) == false)
            {
                if (time == default(DateTime))
                {
                    time = DateTime.Now;
                }

                // Scales against 100 and passes the same MaxReading field that the main axis uses.
                AutoScaleChart(TempAxis, reading.Data["Temp"], ref MaxReading, 100);
                lock (ChartModel.SyncRoot)
                {
                    // Uses the same 10000-point cap and year filter as the main buffer.
                    if (TempReadings.Count >= 10000)
                        TempReadings.RemoveAt(0);
                    if (time.Year > 2000)
                        TempReadings.Add(new ReadingPoint { Time = time, ValueUnit = new ValueUnit { Value = reading.Data["Temp"] }});
                }

                // Each plotted value posts its own redraw, so a reading with both values requests
                // two redraws.
                Mvx.Resolve<IMvxMainThreadDispatcher>().RequestMainThreadAction(() =>
                {
                    ChartModel.InvalidatePlot(true);
                });
            }
        }
        #endregion
    }
}
