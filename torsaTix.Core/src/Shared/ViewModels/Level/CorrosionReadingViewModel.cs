/*
 * Drives the live reading screen of a corrosion probe. It shows the latest corrosion, pitting,
 * current and temperature values, charts corrosion and pitting over time, runs a slope calibration
 * over Modbus, and can append readings to a CSV file at a fixed interval. Beacon messages from the
 * message bus update the displayed fields directly. At most every four seconds they also pass
 * through UpdateAction, which formats the fields and adds points to the two collections that
 * CreateChartModel binds to the chart. The constructor chooses visibility flags from the device
 * kind and firmware, StartTab reads the sample interval from the device, and ToggleSaveReading
 * starts or stops the CSV loop, which reuses that interval in minutes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using CsvHelper;
using MvvmCross.Base;
using MvvmCross.Commands;
using MvvmCross.Plugin.File;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using ReactiveUI;
using torsaTix.Core;
using Resources = torsaTix.Core.Resources;
using torsaTix.Core.Services;
using torsaTix.Model;
using torsaTix.Modbus;
using Xamarin.Forms;

namespace torsaTix.Shared.ViewModels.Level
{
    [MvvmCross.Preserve(AllMembers = true)]
    public class CorrosionReadingViewModel : ProbeChartViewModel
    {
        /// <summary>
        /// Builds the initial state in a fixed order: cached readings first, then visibility and
        /// slope flags, then the beacon subscription, and finally the default SampleInterval of 3,
        /// which StartTab may replace with the device value.
        /// </summary>
        public CorrosionReadingViewModel(ProbeModbusMaster master, DevicePageParameter param) : base(master, param, true)
        {
            Header = Resources.Resources.G_Reading;
            CorroMaster = master;
            var bleDeviceService = MvvmCross.Mvx.Resolve<IBleDeviceService>();
            try
            {
                // Readings are cached in the BLE service under the device GUID, serial number and
                // the suffix "pitting" joined together, so reopening the same device reuses its
                // collection. When a last cached point exists, it is formatted through
                // ProbeReading to seed Reading before any new data arrives.
                ProbeReadings = bleDeviceService.ProbeReadings[param.DeviceGuid.ToString()+param.SerialNum+ "pitting"];
                if (ProbeReadings.Any())
                {
                    var pr = new ProbeReading(ProductId, ProbeReadings[ProbeReadings.Count - 1].Reading);
                    Reading = pr.GetFormatReading();
                }
            }
            catch (KeyNotFoundException)
            {
                  // A missing key means no collection exists yet; the new empty one is stored
                  // under the same key so later views of this device find it.
                  ProbeReadings = new ObservableCollection<ReadingPoint>();
                  bleDeviceService.ProbeReadings[param.DeviceGuid.ToString() +param.SerialNum+ "pitting"] = ProbeReadings;
            }

            // Both mA fields start visible, and the branches below hide them according to the
            // device kind.
            Pitting_mAVisible = true;
            Corrosion_mAVisible = true;
            // Beacon devices show battery and chart and hide only the pitting current. The cap
            // product hides the chart and both currents and shows a notice instead. Other devices
            // show the chart. Slope calibration is off in the first two branches.
            if (param.IsBeacon)
            {
                PittingEnabled = true;
                Pitting_mAVisible = false;
                BatteryVisible = true;
                IsChartVisible = true;
                IsSlopeEnable = false;
            }
            else if (ProductId == ProductId.Corrosion500PlusCap) 
            {
                IsChartVisible = false;
                Pitting_mAVisible = false;
                Corrosion_mAVisible = false;
                ReadingNotice = Resources.Resources.CorrosionReadingViewModel_ReadingNotice;
                IsSlopeEnable = false;
            }
            else
            {
                IsChartVisible = true;
                int v = 0;
                // Dots are removed and the rest is read as one integer, so "1.4.2" becomes 142 and
                // enables slope calibration, while "1.4.1" gives 141 and "1.10" gives 110, both
                // below the threshold. A version containing other characters fails to parse and
                // also disables it.
                if (int.TryParse(param.FwVersion.Replace(".", ""), out v))
                {
                    if (v >= 142)
                    {
                        IsSlopeEnable = true;
                    }
                    else
                    {
                        IsSlopeEnable = false;
                    }
                }
                else
                {
                    IsSlopeEnable = false;
                }
            }
            // The subscription is disposed with the others in ViewDestroy.
            BusSubscriptions.Add(MessageBus.Current.Listen<CorrosionBeaconData>().Subscribe(data =>
            {
                // Messages for other devices are ignored; the check is whether SerialNum contains
                // the SN text, not whether the two are equal.
                if (!this.SerialNum.Contains(data.SN.ToString()))
                {
                    return;
                }
                // Displayed values update on every beacon, with Reading at three decimals; the
                // UpdateAction call below may reformat Reading with the product's own format
                // string.
                Reading = data.Corrosion.ToString("F3");
                Corrosion_mA = data.Corrosion_mA;
                Pitting = data.Pitting;
                Temperature = Metrics.C2F(data.Temperature);
                TemperatureC = data.Temperature;
                Battery = data.Battery;
                // Chart points are throttled. _lastBeaconTime starts at DateTime.MinValue, so the
                // first beacon always passes; after that, a beacon is charted only when at least 4
                // seconds have passed since the last charted one. For example, beacons at 0, 2,
                // 4.5 and 6 seconds chart only the first and third.
                if ((DateTime.Now - _lastBeaconTime).TotalSeconds >= 4)
                {
                    // The reading is always built as the cap product kind, and Corrosion_mA and
                    // Pitting come from the properties just set rather than from the message.
                    var cr = new CorrosionReading(ProductId.Corrosion500PlusCap)
                    {
                        Reading = data.Corrosion,
                        Corrosion_mA = this.Corrosion_mA,
                        Pitting = this.Pitting,
                        Temperature = data.Temperature
                    };

                    // Only readings above 3.5 are logged, together with the serial number.
                    if (cr.Reading > 3.5)
                    {
                        LogUtil.Info(cr.Reading + " ; " + SerialNum);
                    }
                    UpdateAction(cr, DateTime.Now);
                    _lastBeaconTime = DateTime.Now;
                }
            }));

            SampleInterval = 3;
        }

        /// <summary>
        /// Null whenever the base master is not a CorrosionModbusRtuMaster, which is why StartTab
        /// checks it before use.
        /// </summary>
        protected CorrosionModbusRtuMaster CorrosionMaster => ModbusRtuMaster as CorrosionModbusRtuMaster;
        protected OxyPlot.Axes.LinearAxis PittingAxis;
        protected OxyPlot.Series.LineSeries PittingSeries;
        /// <summary>
        /// Kept from the constructor argument and used for the register writes and reads of the
        /// slope calibration.
        /// </summary>
        private torsaTix.Modbus.ProbeModbusMaster CorroMaster;
        private ushort sampleInterval;

        public ushort SampleInterval
        {
            get
            {
                return this.sampleInterval;
            }
            protected set
            {
                // Every setter in this class follows this pattern: an equal value returns early,
                // so PropertyChanged is raised only on a real change.
                if (this.sampleInterval == value)
                {
                    return;
                }
                this.sampleInterval = value;
                this.RaisePropertyChanged(nameof(SampleInterval));
            }
        }
        protected ValueUnit MaxPiting = new ValueUnit();
        private bool _pittingEnabled;
        public bool PittingEnabled
        {
            get { return _pittingEnabled; }
            set
            {
                if (_pittingEnabled == value)
                    return;
                _pittingEnabled = value;
                this.RaisePropertyChanged(nameof(PittingEnabled));
            }
        }

        private string _reading_mmy;
        public string Reading_mmy
        {
            set
            {
                if (string.Equals(_reading_mmy, value, StringComparison.Ordinal)) return;
                _reading_mmy = value;
                this.RaisePropertyChanged(nameof(Reading_mmy));
            }
            get
            {
                return _reading_mmy;
            }
        }

        private float corrosion_mA;
        public float Corrosion_mA

        {
            set
            {
                // Because NaN never equals itself, assigning NaN to a float property raises
                // PropertyChanged on every call.
                if (this.corrosion_mA == value)
                {
                    return;
                }
                this.corrosion_mA = value;
                this.RaisePropertyChanged(nameof(Corrosion_mA));
            }

            get { return this.corrosion_mA; }

        }

        private float pitting;
        public float Pitting
        {
            set
            {
                if (this.pitting == value)
                {
                    return;
                }

                this.pitting = value;
                this.RaisePropertyChanged(nameof(Pitting));
            }

            get { return this.pitting; }
        }

        private float pitting_mA;
        public float Pitting_mA
        {

            set
            {
                if (this.pitting_mA == value)
                {
                    return;
                }
                this.pitting_mA = value;
                this.RaisePropertyChanged(nameof(Pitting_mA));
            }

            get { return this.pitting_mA; }

        }

        private bool _pitting_mAVisible;
        public bool Pitting_mAVisible
        {
            set
            {
                if (_pitting_mAVisible == value)
                {
                    return;
                }
                _pitting_mAVisible = value;
                this.RaisePropertyChanged(nameof(Pitting_mAVisible));
            }

            get { return _pitting_mAVisible; }

        }

        private bool _corrosion_mAVisible;
        public bool Corrosion_mAVisible
        {
            set
            {
                if (_corrosion_mAVisible == value)
                {
                    return;
                }
                _corrosion_mAVisible = value;
                this.RaisePropertyChanged(nameof(Corrosion_mAVisible));
            }

            get { return _corrosion_mAVisible; }

        }

        private float temperature;
        public float Temperature
        {

            set
            {
                if (this.temperature == value)
                {
                    return;
                }
                this.temperature = value;
                this.RaisePropertyChanged(nameof(Temperature));
            }

            get { return this.temperature; }

        }

        private float _temperatureC;
        public float TemperatureC
        {

            set
            {
                if (_temperatureC == value)
                {
                    return;
                }
                _temperatureC = value;
                this.RaisePropertyChanged(nameof(TemperatureC));
            }

            get { return _temperatureC; }

        }

        private byte battery;
        public byte Battery
        {

            set
            {
                if (this.battery == value)
                {
                    return;
                }
                this.battery = value;
                this.RaisePropertyChanged(nameof(Battery));
            }

            get { return this.battery; }

        }

        private bool batteryVisible;
        public bool BatteryVisible
        {
            set
            {
                if (this.batteryVisible == value)
                    return;
                this.batteryVisible = value;
                this.RaisePropertyChanged(nameof(BatteryVisible));
            }
            get { return batteryVisible; }
        }

        private bool isChartVisible;
        public bool IsChartVisible
        {
            set
            {
                if (isChartVisible == value)
                    return;
                isChartVisible = value;
                this.RaisePropertyChanged(nameof(IsChartVisible));
            }
            get { return isChartVisible; }
        }

        /// <summary>
        /// Starts true, but every constructor branch assigns it, so the view never sees this
        /// default after construction.
        /// </summary>
        private bool isSlopeEnable = true;
        public bool IsSlopeEnable
        {
            set
            {
                if (isSlopeEnable == value)
                    return;
                isSlopeEnable = value;
                this.RaisePropertyChanged(nameof(IsSlopeEnable));
            }
            get { return isSlopeEnable; }
        }

        /// <summary>
        /// Gates the save loop: while false, SaveLogAction keeps waiting out each interval but
        /// writes no rows.
        /// </summary>
        private bool isSaving = false;
        public bool IsSaving
        {
            set
            {
                if (isSaving == value)
                    return;
                isSaving = value;
                this.RaisePropertyChanged(nameof(IsSaving));
            }
            get { return isSaving; }
        }

        /// <summary>
        /// Path handed to IMvxFileStore; whether that file already exists decides if the loop
        /// writes a header row first.
        /// </summary>
        private string fileName;
        public string FileName
        {
            set
            {
                if (string.Equals(fileName, value, StringComparison.Ordinal)) return;
                fileName = value;
                this.RaisePropertyChanged(nameof(FileName));
            }
            get
            {
                return fileName;
            }
        }

        private string lastSavedTime;
        public string LastSavedTime
        {
            set
            {
                if (string.Equals(lastSavedTime, value, StringComparison.Ordinal)) return;
                lastSavedTime = value;
                this.RaisePropertyChanged(nameof(LastSavedTime));
            }
            get
            {
                return lastSavedTime;
            }
        }

        /// <summary>
        /// A new MvxCommand is created on every read of this property.
        /// </summary>
        public ICommand SlopeCommand => new MvxCommand(DoSlopeAsync);
        /// <summary>
        /// Pauses device value reading during the calibration and resumes it at the end, whether
        /// the prompt was cancelled, the device reported an error status, or the Modbus task was
        /// cancelled.
        /// </summary>
        public async void DoSlopeAsync()
        {
            ToggleDeviceValueReading(false);
            var dialogs = MvvmCross.Mvx.Resolve<IUserDialogs>();
            var result = await dialogs.PromptAsync(new PromptConfig
            {
                IsCancellable = true,
                OkText = Resources.Resources.HM1500Calibration_Prompt_OkText,
                Placeholder = "0.02 - 100",
                InputType = InputType.DecimalNumber,
                Title = Resources.Resources.G_SlopeCalibration,
                Message = Resources.Resources.CorrosionReadingViewModel_Prompt_SlopeMessage,
                OnTextChanged = arg =>
                {
                    // Runs on each edit, so the prompt accepts only text that parses as a float
                    // inside IsCalibrationValid's range; null text is invalid.
                    if (arg.Value != null)
                    {
                        try
                        {
                            if (float.TryParse(arg.Value, out float input))
                            {
                                arg.IsValid = IsCalibrationValid(input);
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
            });

            if (result.Ok)
            {
                // Parsed again because the prompt result carries only text.
                if (!float.TryParse(result.Text, out float ptsa))
                {
                    return;
                }

                var success = false;
                var msg = "";
                // The loading dialog is disposed at the end of this block, before the result alert
                // is shown.
                using (dialogs.Loading(Resources.Resources.ST500Calibration_Dialog_ZeroLoadingText, maskType: MaskType.None))
                {
                    try
                    {
                        // The sequence is: write the float slope, write the value 3 to a second
                        // register, wait 500 ms, then read one status register. Status 0 means
                        // success; 1, 2 and 3 map to over-limit, too-low and too-high messages,
                        // and any other value to an undefined error.
                        await CorroMaster.WriteMultipleRegisters(44000, ptsa);
                        await CorroMaster.WriteMultipleRegisters(43005, (ushort)3);
                        await Task.Delay(500);
                        var result2 = await CorroMaster.ReadMultipleRegisters(44002, 1);
                        if (result2[0] == 0)
                        {
                            success = true;
                        }
                        else if (result2[0] == 1)
                        {
                            msg = Resources.Resources.G_Input_Over_limit;
                        }
                        else if (result2[0] == 2)
                        {
                            msg = Resources.Resources.G_Measure_Too_Low;
                        }
                        else if (result2[0] == 3)
                        {
                            msg = Resources.Resources.G_Measure_Too_High;
                        }
                        else
                        {
                            msg = Resources.Resources.G_Undefined_Error;
                        }
                    }
                    catch (TaskCanceledException ex)
                    {
                        // Only cancellation of the Modbus task is turned into the communication
                        // error message.
                        LogUtil.Info(ex.ToString());
                        msg = Resources.Resources.G_Comm_Error;
                    }
                }
                // On success, both message and title are the success text; on failure, the mapped
                // message is shown under the failure title.
                await dialogs.AlertAsync(success ? Resources.Resources.ST500Calibration_Alert_ZeroSuccess : msg,
                        success ? Resources.Resources.ST500Calibration_Alert_ZeroSuccess : Resources.Resources.ST500Calibration_Alert_ZeroFail);
            }
            ToggleDeviceValueReading(true);
        }

        /// <summary>
        /// Both bounds are exclusive: 0.01 and 100.1 are rejected, while 0.02 and 100.05 pass.
        /// </summary>
        public bool IsCalibrationValid(float ptsa)
        {
            if (ptsa < 100.1 && ptsa > 0.01)
                return true;
            else
                return false;
        }

        public override async Task StartTab()
        {
            try
            {
                // Without a corrosion master, the device interval is not read.
                if (CorrosionMaster == null)
                {
                    return;
                }
                // The device value replaces the constructor default of 3. An interval of 3 or more
                // turns pitting on, while a smaller one leaves PittingEnabled as it was.
                SampleInterval = await CorrosionMaster.GetSampleInterval();
                if (SampleInterval >= 3)
                {
                    PittingEnabled = true;
                }
            }
            catch (Exception e)
            {
                // A failed read is logged, and the tab still starts through the base call with the
                // previous interval.
                LogUtil.Info(e);
            }
            await base.StartTab();
        }

        //OxyPlot series
        private ObservableCollection<ReadingPoint> CorrReadings;
        private LinearAxis CorrAxis;
        private LineSeries CorrSeries;
        private ObservableCollection<ReadingPoint> PitReadings;
        private LinearAxis PitAxis;
        private LineSeries PitSeries;

        public override PlotModel CreateChartModel()
        {
            // Each call replaces both point collections, so points charted before a rebuild are
            // dropped; ChartModel is then set to the new model, which UpdateAction relies on.
            CorrReadings = new ObservableCollection<ReadingPoint>();
            PitReadings = new ObservableCollection<ReadingPoint>();
            var chartModel = new PlotModel() { Title = Resources.Resources.CorrosionDatalogViewModel_ChartTitle };

            var xAxis = new DateTimeAxis()
            {
                Title = Resources.Resources.ProbeChartViewModel_ChartxAxisTitle,
                Position = AxisPosition.Bottom,
                IntervalType = DateTimeIntervalType.Auto,
                TickStyle = OxyPlot.Axes.TickStyle.None,
                StringFormat = "mm:ss",
                IsZoomEnabled = false,
                IsPanEnabled = false,
                AxislineStyle = LineStyle.Solid,
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineStyle = LineStyle.Dot
            };
            chartModel.Axes.Add(xAxis);

            // Left axis for corrosion, from 0 to the product's upper range; its Key links it to
            // CorrSeries through YAxisKey.
            CorrAxis = new LinearAxis()
            {
                Key = "Corr",
                Title = Core.Resources.Resources.CorrosionDatalogViewModel_DefaultAxisTitle,
                TitleColor = OxyColors.Brown,
                AxislineColor = OxyColors.Brown,
                TicklineColor = OxyColors.Brown,
                MinorTicklineColor = OxyColors.Brown,
                Position = AxisPosition.Left,
                TickStyle = OxyPlot.Axes.TickStyle.None,
                AxislineStyle = LineStyle.Solid,
                IsPanEnabled = false,
                IsZoomEnabled = false,
                Maximum = ProductId.GetUpperRange(),
                MajorStep = 20,
                MinorStep = 10,
                Minimum = 0,
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineStyle = LineStyle.Dot,
                StringFormat = this.ProductId.GetFormatString()
            };
            chartModel.Axes.Add(CorrAxis);

            // Right axis for pitting, set up from 0 to 120 with one-decimal labels, and matched to
            // PitSeries by the "Pit" key.
            PitAxis = new LinearAxis()
            {
                Key = "Pit",
                Title = Resources.Resources.G_Pitting,
                TitleColor = OxyColors.Goldenrod,
                AxislineColor = OxyColors.Goldenrod,
                TicklineColor = OxyColors.Goldenrod,
                MinorTicklineColor = OxyColors.Goldenrod,
                Position = AxisPosition.Right,
                TickStyle = OxyPlot.Axes.TickStyle.None,
                IsPanEnabled = false,
                IsZoomEnabled = false,
                Maximum = 120,
                MajorStep = 20,
                MinorStep = 10,
                Minimum = 0,
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineStyle = LineStyle.None,
                StringFormat = "F1"
            };
            chartModel.Axes.Add(PitAxis);

            // The series reads straight from its collection through ItemsSource and Mapping, so an
            // added ReadingPoint shows up after the next InvalidatePlot. The tracker format puts
            // the x title and value on one line and the y title and value on the next.
            CorrSeries = new LineSeries
            {
                LineStyle = LineStyle.Automatic,
                Mapping = item => new DataPoint(DateTimeAxis.ToDouble(((ReadingPoint)item).Time), ((ReadingPoint)item).Reading),
                ItemsSource = CorrReadings,
                YAxisKey = "Corr",
                Color = OxyColors.Brown,
                TrackerFormatString = "{1}: {2} " + System.Environment.NewLine + "{3}: {4:F2}"
            };
            chartModel.Series.Add(CorrSeries);

            PitSeries = new LineSeries
            {
                LineStyle = LineStyle.Automatic,
                Mapping = item => new DataPoint(DateTimeAxis.ToDouble(((ReadingPoint)item).Time), ((ReadingPoint)item).Reading),
                ItemsSource = PitReadings,
                YAxisKey = "Pit",
                Color = OxyColors.Goldenrod,
                TrackerFormatString = "{1}: {2} " + System.Environment.NewLine + "{3}: {4:F2}"
            };
            chartModel.Series.Add(PitSeries);

            ChartModel = chartModel;

            return chartModel;
        }

        /// <summary>
        /// Passed by reference to AutoScaleChart, which may update them between calls; there is one
        /// each for the corrosion and pitting axes.
        /// </summary>
        private ValueUnit MaxCorr = new ValueUnit();
        private ValueUnit MaxPit = new ValueUnit();
        /// <summary>
        /// Time of the last beacon that reached UpdateAction; MinValue lets the first beacon
        /// through.
        /// </summary>
        private DateTime _lastBeaconTime = DateTime.MinValue;

        /// <summary>
        /// The text fields are set before the ChartModel check. If CreateChartModel has not run
        /// yet, the method returns there, so the pitting, mA and temperature fields are not updated
        /// either.
        /// </summary>
        public override void UpdateAction(ProbeReading reading, DateTime time)
        {
            var cr = reading as CorrosionReading;
            Reading = cr.Reading.ToString(this.ProductId.GetFormatString());
            // Scales the reading by 0.0254 and shows four decimals; for example, 10 gives 0.2540.
            Reading_mmy = (cr.Reading * 0.0254).ToString("F4");

            if (ChartModel == null)
            {
                return;
            }
            // A NaN reading still updates the text fields above but adds no chart point.
            if (!float.IsNaN(cr.Reading))
            {
                // A default time means none was supplied, so the current time is used.
                if (time == default)
                {
                    time = DateTime.Now;
                }
                AutoScaleChart(CorrAxis, cr.Reading, ref MaxCorr, 100f);
                // Points are changed under the plot's SyncRoot so the collection is not modified
                // while OxyPlot renders from it. At 10000 points the oldest is dropped first,
                // which keeps each series at most 10000 long.
                lock (ChartModel.SyncRoot)
                {
                    if (CorrReadings.Count >= 10000)
                    {
                        CorrReadings.RemoveAt(0);
                    }
                    // Times in the year 2000 or earlier are not charted, although the axis may
                    // already have been rescaled above.
                    if (time.Year > 2000)
                    {
                        CorrReadings.Add(new ReadingPoint() { Time = time, ValueUnit = new ValueUnit() { Value = cr.Reading } });
                    }
                }
                // The redraw is queued on the main thread.
                MvvmCross.Mvx.Resolve<IMvxMainThreadDispatcher>().RequestMainThreadAction(() => ChartModel.InvalidatePlot(true));
            }

            // Pitting, including the Pitting field, is taken here only when PittingEnabled is on;
            // otherwise this method leaves the displayed pitting unchanged.
            if (!float.IsNaN(cr.Pitting) && PittingEnabled)
            {
                Pitting = cr.Pitting;
                if (time == default)
                {
                    time = DateTime.Now;
                }
                AutoScaleChart(PitAxis, cr.Pitting, ref MaxPit, 200f);
                lock (ChartModel.SyncRoot)
                {
                    if (PitReadings.Count >= 10000)
                    {
                        PitReadings.RemoveAt(0);
                    }
                    if (time.Year > 2000)
                    {
                        PitReadings.Add(new ReadingPoint() { Time = time, ValueUnit = new ValueUnit() { Value = cr.Pitting } });
                    }
                }
                MvvmCross.Mvx.Resolve<IMvxMainThreadDispatcher>().RequestMainThreadAction(() => ChartModel.InvalidatePlot(true));
            }
            Corrosion_mA = cr.Corrosion_mA;
            Pitting_mA = cr.Pitting_mA;
            // Temperature holds the value converted through Metrics.C2F, and TemperatureC keeps
            // the raw value.
            Temperature = Metrics.C2F(cr.Temperature);
            TemperatureC = cr.Temperature;
        }

        /// <summary>
        /// Starting awaits the save loop, so the returned task completes only after a later call
        /// with false cancels it. Repeated calls with the same flag do nothing.
        /// </summary>
        public async Task ToggleSaveReading(bool save)
        {
            if (save && SaveCts == null)
            {
                SaveCts = new CancellationTokenSource();
                await SaveLogAction(SaveCts.Token);
            }
            else if (!save && SaveCts != null)
            {
                SaveCts?.Cancel();
                SaveCts = null;
            }
        }

        /// <summary>
        /// Non-null from the moment a save loop starts until a stop is requested.
        /// </summary>
        protected CancellationTokenSource SaveCts = null;

        async Task SaveLogAction(CancellationToken token)
        {
            while (true)
            {
                if (token.IsCancellationRequested)
                {
                    LogUtil.Info(Resources.Resources.CorrosionReadingViewModel_Debug_Savecalled);
                    return;
                }

                try
                {
                    if (IsSaving)
                    {
                        var store = MvvmCross.Mvx.Resolve<IMvxFileStore>();

                        // Create new file with header
                        if (!store.Exists(FileName))
                        {
                            // The header row is written only when the file does not exist yet, so
                            // rows appended to an existing file follow its original header.
                            store.WriteFile(FileName, (stream) =>
                            {
                                using (var sw = new StreamWriter(stream))
                                using (var csv = new CsvWriter(sw, System.Globalization.CultureInfo.CurrentCulture))
                                {
                                    csv.WriteField(Resources.Resources.CorrosionReadingViewModel_WriteCsv_F_Date);
                                    csv.WriteField(Resources.Resources.CorrosionReadingViewModel_WriteCsv_F_Time);
                                    csv.WriteField(Resources.Resources.CorrosionDatalogViewModel_DefaultAxisTitle);
                                    csv.WriteField(Resources.Resources.G_Pitting);
                                    csv.NextRecord();
                                }
                            });
                        }


                        // add data under header
                        using (var stream = store.OpenWrite(FileName))
                        {
                            // Seeking to the end appends the new row after the header and earlier
                            // rows instead of writing from the start of the stream.
                            stream.Position = stream.Length;
                            using (var sw = new StreamWriter(stream))
                            using (var csv = new CsvWriter(sw, System.Globalization.CultureInfo.CurrentCulture))
                            {
                                // Date and time come from separate DateTime.Now calls, as
                                // month/day/two-digit year and 24-hour hours:minutes. Reading is
                                // written as its already formatted text, and Pitting with two
                                // decimals.
                                csv.WriteField(DateTime.Now.ToString("M/d/yy"));
                                csv.WriteField(DateTime.Now.ToString("HH:mm"));
                                csv.WriteField(Reading);
                                csv.WriteField(Pitting.ToString("F2"));
                                csv.NextRecord();
                            }
                        }

                        var t = DateTime.Now.ToShortTimeString();

                        // LastSavedTime changes only after a row has been written.
                        LastSavedTime = String.Format(Resources.Resources.CorrosionReadingViewModel_WriteCsv_LastSavedTime, t);

                    }

                    // Waits SampleInterval minutes between rows, e.g. 3 gives 180000 ms.
                    // Cancelling the token makes the delay throw; the catch below swallows that,
                    // and the next loop pass sees the cancellation and returns. Any other failure
                    // is logged and retried after the same delay, so the loop only ends through the
                    // token.
                    await Task.Delay(SampleInterval * 60 * 1000, token);
                }


                catch (Exception x)
                {
                    Console.WriteLine(x);
                    // ContinueWith makes this wait complete normally even when the token is
                    // cancelled, so nothing is thrown out of the catch block.
                    await Task.Delay(SampleInterval * 60 * 1000, token).ContinueWith(_ => { });
                }
            }
        }
    }
}
