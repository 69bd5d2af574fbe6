/*
 * Base for probe tabs that plot readings over time with OxyPlot. The constructor can reuse a
 * reading collection already held by IBleDeviceService under the key device GUID plus serial
 * number, and sets up a MetricUnitViewModel whose unit changes are handled by OnMetricUnitMessage.
 * CreateChartModel builds a value axis spanning the product's range in the current unit, an mm:ss
 * time axis and a line series bound to ProbeReadings. UpdateAction converts each new reading from
 * inches, formats it for display, rescales the axis through AutoScaleChart and asks the main
 * thread to redraw. ClearChart empties the readings and resets the scaling state.
 */
using MvvmCross;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using torsaTix.Model;
using torsaTix.Modbus;
using torsaTix.Core.Resources;
using torsaTix.Core.Services;
using torsaTix.Shared.ViewModels.Level;
using torsaTix.Core.ViewModels;

namespace torsaTix.Core
{
    [Preserve(AllMembers = true)]
    public abstract class ProbeChartViewModel : ProbeTabViewModel
    {

        #region Fields
        protected LineSeries DefaultSeries;
        protected LinearAxis DefaultAxis;
        /// <summary>
        /// Lowest reading seen, in the current unit; AutoScaleChart reads it only for products
        /// whose lower range is below zero.
        /// </summary>
        protected float MinReading = 0;
        /// <summary>
        /// Also the line series' ItemsSource, so adding to or clearing this collection changes what
        /// the chart shows.
        /// </summary>
        protected ObservableCollection<ReadingPoint> ProbeReadings;
        protected ObservableCollection<ReadingPoint> ProbeReadings_A;
        private MetricUnitViewModel unitViewModel;
        private string readingNotice;

        public MetricUnitViewModel UnitViewModel
        {
            get => this.unitViewModel;
            set
            {
                if (Equals(unitViewModel, value))
                {
                    return;
                }
                
                unitViewModel = value;
                RaisePropertyChanged(() => UnitViewModel);
            }
        }

        public string ReadingNotice
        {
            get => readingNotice;
            set
            {
                if (string.Equals(readingNotice, value, StringComparison.Ordinal))
                {
                    return;
                }
                readingNotice = value;
                RaisePropertyChanged(() => ReadingNotice);
            }
        }

        #endregion

        #region Constructors
        /// <summary>
        /// When updateReading is false, ProbeReadings is not looked up here and stays null unless a
        /// derived class sets it.
        /// </summary>
        public ProbeChartViewModel(ModbusRtuMaster master, DevicePageParameter param, bool updateReading = true) : base(master, param, updateReading)
        {
            var bleDeviceService = Mvx.Resolve<IBleDeviceService>();
            MetricUnit newUnit = param.MetricUnit;
            UnitViewModel = new MetricUnitViewModel(ProductId, newUnit, OnMetricUnitMessage);
            ChartModels = new List<PlotModel>();
            if (updateReading)
            {
                try
                {
                    // A missing key throws KeyNotFoundException, which the catch below swallows,
                    // leaving ProbeReadings null.
                    ProbeReadings = bleDeviceService.ProbeReadings[param.DeviceGuid.ToString() + param.SerialNum];
                    LogUtil.Info(Resources.Resources.BeaconItemViewModel_Debug_ReadingAlreadyExist);
                    // With stored points, the last one is formatted at once, so the display shows
                    // a value before any new reading arrives.
                    if (ProbeReadings.Any())
                    {
                        var reading = new ProbeReading(ProductId, ProbeReadings[ProbeReadings.Count - 1].Reading);
                        this.Reading = reading.GetFormatReading();
                    }
                }
                catch (System.Collections.Generic.KeyNotFoundException) { }
            }

            this.ReadingNotice = Resources.Resources.ProbeChartViewModel_ReadingNotice;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Largest reading seen, kept with its unit; AutoScaleChart replaces it through a ref
        /// parameter and ClearChart resets it.
        /// </summary>
        protected ValueUnit MaxReading = new ValueUnit();


        #endregion

        #region Methods
        /// <summary>
        /// Range limits are stored in inches and converted to the current unit. Example: a 0 to 100
        /// range gives a major step of 20 and a minor step of 10. The axis is saved in DefaultAxis
        /// so that later updates can rescale it.
        /// </summary>
        public virtual PlotModel CreateChartModel()
        {
            PlotModel model = new PlotModel();
            // Ultrasonic level sensors use the unit's own length decimals for labels; other
            // products use the product's format string.
            DefaultAxis = new LinearAxis()
            {
                Position = AxisPosition.Left,
                TickStyle = TickStyle.None,
                AxislineStyle = LineStyle.Solid,
                IsPanEnabled = false,
                IsZoomEnabled = false,
                Maximum = this.GetUpperRange(),
                MajorStep = ((this.GetUpperRange() - UnitViewModel.MetricUnit.FromInches(ProductId.GetLowerRange())) / 5f),
                MinorStep = ((this.GetUpperRange() - UnitViewModel.MetricUnit.FromInches(ProductId.GetLowerRange())) / 10f),
                Minimum = UnitViewModel.MetricUnit.FromInches(ProductId.GetLowerRange()),
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineStyle = LineStyle.Dot,
                StringFormat = ProductId.IsUltraSonicLevelSensor()
                        ? string.Format("F{0}", this.UnitViewModel.MetricUnit.LengthDecimal())
                        : ProductId.GetFormatString()
            };
            // Zooming and panning are turned off on both axes, so only AutoScaleChart changes the
            // visible value range.
            LinearAxis timeAxis = new DateTimeAxis()
            {
                Title = Resources.Resources.ProbeChartViewModel_ChartxAxisTitle,
                Position = AxisPosition.Bottom,
                IntervalType = DateTimeIntervalType.Auto,//* Auto是根据界面大小显示时间
                TickStyle = TickStyle.None,
                StringFormat = "mm:ss",
                IsZoomEnabled = false,
                IsPanEnabled = false,
                AxislineStyle = LineStyle.Solid,
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineStyle = LineStyle.Dot
            };
            model.Axes.Add(timeAxis);
            model.Axes.Add(DefaultAxis);
            // Each ReadingPoint is mapped to (time as OxyPlot double, Reading), so a point is
            // plotted with whatever Value its ValueUnit holds.
            DefaultSeries = new LineSeries()
            {
                LineStyle = LineStyle.Solid,
                Mapping = (item) => new DataPoint(DateTimeAxis.ToDouble(((ReadingPoint)item).Time), ((ReadingPoint)item).Reading),
                ItemsSource = ProbeReadings,
                TrackerFormatString = "{1}: {2} " + Environment.NewLine + "{3}: {4:" + ProductId.GetFormatString() + "}"
            };
            model.Series.Add(DefaultSeries);

            // Calling this with reading 0 and an empty MaxReading sets the maximum to the full
            // upper range, because 0 is not above the 0.01 threshold.
            AutoScaleChart(DefaultAxis, 0, ref MaxReading, this.GetUpperRange());

            return model;
        }

        /// <summary>
        /// Passed to MetricUnitViewModel as its unit-change callback. It changes the unit of every
        /// stored point and of MaxReading.
        /// </summary>
        public virtual void OnMetricUnitMessage(MetricUnitViewModel vm, MetricUnit newUnit)
        {
            if (ProbeReadings != null)
            {
                foreach (ReadingPoint point in ProbeReadings)
                {
                    point.ValueUnit.ChangeLengthUnit(newUnit);
                }

            }
            MaxReading.ChangeLengthUnit(newUnit);
        }

        /// <summary>
        /// Does nothing until a chart model has been assigned.
        /// </summary>
        public override void UpdateAction(ProbeReading reading, DateTime time)
        {
            if (ChartModel == null)
            {
                return;
            }
            float value;
            // ST723 readings carry named entries: "Cond" is converted and shown as the main
            // reading, and "Temp" is shown to one decimal place.
            if (ProductId == ProductId.ST723)
            {
                value = UnitViewModel.MetricUnit.FromInches(reading.Data["Cond"]);
                this.Reading = value.ToString(ProductId.IsUltraSonicLevelSensor()
                                               ? string.Format("F{0}", this.UnitViewModel.MetricUnit.LengthDecimal())
                                               : ProductId.GetFormatString());
                this.ST723TempReading = reading.Data["Temp"].ToString("F1");
            }
            else
            {
                value = UnitViewModel.MetricUnit.FromInches(reading.Reading);
                this.Reading = value.ToString(ProductId.IsUltraSonicLevelSensor()
                                                ? string.Format("F{0}", this.UnitViewModel.MetricUnit.LengthDecimal())
                                                : ProductId.GetFormatString());
            }
            // A NaN value still updates the text above but leaves the axis and the plot unchanged.
            if (!float.IsNaN(value))
            {
                if (time == default(DateTime))
                {
                    time = DateTime.Now;
                }

                AutoScaleChart(DefaultAxis, value, ref MaxReading, GetUpperRange());

                // OxyPlot has to redraw on the UI thread, so the invalidate call is passed to the
                // main-thread dispatcher.
                var mainDispatcher = Mvx.IoCProvider.Resolve<MvvmCross.Base.IMvxMainThreadDispatcher>();
                mainDispatcher.RequestMainThreadAction(() => {
                    ChartModel.InvalidatePlot(true);/* 要求图形控件刷新 */
                });
            }
        }

        /// <summary>
        /// Sets the axis maximum to twice the peak reading, limited by upperRange, with a floor of
        /// one tenth of it. Example with upperRange 100: a peak of 8 gives a maximum of 16 with
        /// steps of 3.2 and 1.6, a peak of 3 gives 10, and a peak of 60 gives 100.
        /// </summary>
        protected void AutoScaleChart(LinearAxis axis, float reading, ref ValueUnit maxReading, float upperRange)
        {
            // Rescales when a new peak arrives, or when the axis is more than twice the peak, as
            // it is after ClearChart or a unit change.
            if (reading > maxReading.Value || axis.Maximum > maxReading.Value * 2)
            {
                if (reading > maxReading.Value)
                {
                    maxReading = new ValueUnit(reading, UnitViewModel.MetricUnit);
                }

                // A peak of 0.01 or below counts as no signal, so the full range is shown.
                if (maxReading.Value * 2 <= upperRange && maxReading.Value > 0.01f)
                {
                    axis.Maximum = maxReading.Value * 2;
                    if (axis.Maximum < (upperRange / 10))
                    {
                        axis.Maximum = upperRange / 10;
                    }

                }
                else
                {
                    axis.Maximum = upperRange;
                }
                axis.MajorStep = axis.Maximum / 5;
                axis.MinorStep = axis.Maximum / 5 / 2;
            }
            // The bottom of the axis moves only for products whose range goes below zero; for the
            // others, Minimum keeps the value set in CreateChartModel.
            if (this.ProductId.GetLowerRange() < 0)
            {
                if (reading < MinReading)
                {
                    MinReading = reading;
                }

                if (MinReading < -0.01f)
                {
                    // Twice the lowest reading, unless that falls below the product's lower limit.
                    // Example with a lower limit of -50: -10 gives -20, and -30 gives -50.
                    if (MinReading * 2 > UnitViewModel.MetricUnit.FromInches(this.ProductId.GetLowerRange()))
                    {
                        axis.Minimum = MinReading * 2;
                    }
                    else
                    {
                        axis.Minimum = UnitViewModel.MetricUnit.FromInches(this.ProductId.GetLowerRange());
                    }
                }
                else
                {
                    axis.Minimum = 0;
                }
            }
        }

        /// <summary>
        /// The product's upper range, stored in inches, converted to the unit currently selected.
        /// </summary>
        public float GetUpperRange()
        {
            return UnitViewModel.MetricUnit.FromInches(ProductId.GetUpperRange());
        }

        #endregion


        #region ChartModelProperty

        private PlotModel chartModel;

        public PlotModel ChartModel
        {
            get => this.chartModel;
            set
            {
                if (Equals(this.chartModel, value))
                {
                    return;
                }

                this.chartModel = value;
                this.RaisePropertyChanged(() => this.ChartModel);
            }
        }

        private List<PlotModel> chartModels;

        public List<PlotModel> ChartModels
        {
            get => this.chartModels;
            set
            {
                if (Equals(ChartModels, value))
                {
                    return;
                }

                this.chartModels = value;
                this.RaisePropertyChanged(() => this.ChartModels);
            }
        }
        #endregion

        public string Unit
        {
            get
            {
                return ProductId.GetUnit();
            }
        }
        /// <summary>
        /// Clearing the collection in place also empties the bound series; the reset peak and
        /// minimum make the next update rescale the axis.
        /// </summary>
        public void ClearChart()
        {
            ProbeReadings?.Clear();
            this.MaxReading = new ValueUnit();
            MinReading = 0;
        }
    }
    /// <summary>
    /// ProbeReading Item
    /// </summary>
    public class ReadingPoint
    {
        public ReadingPoint()
        {
            ValueUnit = new ValueUnit();
        }
        public DateTime Time { get; set; }
        /// <summary>
        /// Setting this always stores the value in inches. Reading it returns ValueUnit.Value in
        /// whatever unit the point has been changed to since.
        /// </summary>
        public float Reading
        {
            get { return ValueUnit.Value; }
            set
            {
                ValueUnit.Value = value;
                ValueUnit.Unit = MetricUnit.INCHES;
            }
        }

        public ValueUnit ValueUnit { get; set; }
    }
}
