/*
 * Extends the ST710 calibration page with an ORP channel for the ST712, enabling pH, ORP and
 * combined pH/ORP sections. ORP readings live in a collection held by IBleDeviceService under the
 * device GUID, serial number and "orp" joined into one key, so a later page for the same device
 * finds the same history. The constructor reuses that collection or registers a new one, and
 * CreateChartModel plots it on a second axis. UpdateAction appends each incoming ORP value before
 * passing the reading to the base page. GetPromptConfig sends pH selectors to the base and all
 * others to ORP validation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows.Input;
using MvvmCross.Commands;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using Acr.UserDialogs;
using torsaTix.Model;
using torsaTix.Modbus;
using MvvmCross.ViewModels;
using torsaTix.Core.Services;
using Plugin.Settings;
using torsaTix.Core.Resources;
using MvvmCross;

namespace torsaTix.Core.ViewModels
{
    [MvvmCross.PreserveAttribute(AllMembers = true)]
    public class ST712Calibration : ST710Calibration
    {
        private ObservableCollection<ReadingPoint> _orpReadings;
        /// <summary>
        /// A single space until the first ORP reading is formatted.
        /// </summary>
        private string _orpReading = " ";
        public ST712Calibration(ProbeModbusMaster ble,DevicePageParameter param):base(ble,param)
        {
            PhEnabled = true;
            OrpEnabled = true;
            PhOrpEnabled = true;
            CondEnabled = false;
            Cond723Enable = false;
            Span20mAEnable = false;
            var readings = Mvx.Resolve<IBleDeviceService>();
            try
            {
                // The indexer throws KeyNotFoundException when no history exists; the catch then
                // creates an empty collection and stores it under the same key. If history exists,
                // its last value is formatted as an ST712GP731_53002 reading for the initial text.
                _orpReadings = readings.ProbeReadings[$"{param.DeviceGuid}{param.SerialNum}orp"];
                LogUtil.Info($"{Resources.Resources.BeaconItemViewModel_Debug_ReadingAlreadyExist}");
                if (_orpReadings.Any())
                {
                    var reading = new ProbeReading(ProductId.ST712GP731_53002, _orpReadings[_orpReadings.Count - 1].Reading);
                    _orpReading = reading.GetFormatReading();
                }
            }
            catch (KeyNotFoundException)
            {
                LogUtil.Info($"{Resources.Resources.BeaconItemViewModel_Debug_ReadingNotExist}");
                _orpReadings = new ObservableCollection<ReadingPoint>();
                readings.ProbeReadings[$"{param.DeviceGuid}{param.SerialNum}orp"] = _orpReadings;
            }
        }
        public override PlotModel CreateChartModel()
        {
            var chartModel = base.CreateChartModel();
            // The main axis gets a major step of half the product's upper range.
            DefaultAxis.MajorStep = ProductId.GetUpperRange() / 2;

            // Right-hand axis spanning the ST712GP731_53002 range; its key "ORP" ties the blue
            // series below to it.
            var orpAxis = new LinearAxis
            {
                Position = AxisPosition.Right,
                TickStyle = TickStyle.None,
                AxislineStyle = LineStyle.Solid,
                IsPanEnabled = false,
                IsZoomEnabled = false,
                Maximum = ProductId.ST712GP731_53002.GetUpperRange(),
                MajorStep = ProductId.ST712GP731_53002.GetUpperRange()/2,
                Minimum = ProductId.ST712GP731_53002.GetLowerRange(),
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineStyle = LineStyle.Dot,
                Key = "ORP"
            };
            chartModel.Axes.Add(orpAxis);
            DefaultSeries.Color = OxyColors.Green;
            var orpSeries = new LineSeries
            {
                LineStyle = LineStyle.Solid,
                Color = OxyColors.Blue,
                Mapping = (item) =>
                {
                    // Maps each ReadingPoint to its time, as an OxyPlot date-time double, on X and
                    // its reading on Y. ItemsSource is the shared collection that UpdateAction
                    // appends to.
                    return new DataPoint(DateTimeAxis.ToDouble(((ReadingPoint)item).Time),
                                                                ((ReadingPoint)item).Reading);
                },
                ItemsSource = _orpReadings,
                YAxisKey = "ORP"
            };

            chartModel.Series.Add(orpSeries);
            ChartModel = chartModel;
            return chartModel;
        }
        public string OrpReading
        {
            get { return _orpReading; }
            set
            {
                if (string.Equals(_orpReading, value, StringComparison.Ordinal))
                {
                    return;
                }
                _orpReading = value;
                RaisePropertyChanged(() => OrpReading);
                base.RaisePropertyChanged(() => OrpReading);
            }
        }
        protected override PromptConfig GetPromptConfig(string param)
        {
            // "low", "high" and "7" use the base pH prompt; any other string, null included, gets
            // the ORP prompt checked by IsOrpCalibrationValid.
            if(param == "low" || param == "high" || param == "7")
            {
                return base.GetPromptConfig(param);
            }
           
            return ProductId.ST712GP731_53002.GetPromptConfig(param, IsOrpCalibrationValid);
        }

        /// <summary>
        /// Accepts -1499 to 1499 because both ends are exclusive.
        /// </summary>
        public bool IsOrpCalibrationValid(short cond)
        {
            return cond > -1500 && cond < 1500;
        }

        public override void UpdateAction(ProbeReading reading, DateTime time)
        {
            // A reading that is not an ST7xxReading returns here, so the base update is skipped
            // too.
            ST7xxReading st7xxreading = reading as ST7xxReading;
            if (st7xxreading == null) return;
            // A NaN ORP value is not plotted but is still formatted into OrpReading below; a
            // default time is replaced by the current time.
            if (!float.IsNaN(st7xxreading.ReadingOrp))
            {
                if (time == default(DateTime)) time = DateTime.Now;
                _orpReadings.Add(new ReadingPoint { Time = time, Reading = st7xxreading.ReadingOrp });
            }
            OrpReading = st7xxreading.ReadingOrp.ToString(ProductId.ST712GP731_53002.GetFormatString());
            base.UpdateAction(reading, time);
        }
    }
}
