/*
 * Drives a level sensor's reading tab, turning distances and volumes into display strings in the
 * user's unit and feeding each sample to the base chart. In beacon mode the values come from
 * `LevelBeaconData` and `Lsp100BeaconData` on the message bus, filtered by serial number and
 * throttled through the shared `_lastBeaconTime`. Otherwise a subscription on `Reading` and
 * `TankVolumeDb` works out the volume from tank geometry. That geometry is loaded by `StartTab`:
 * `MinDistance`, `HeightDb` and `TankVolumeDb` stay zero until it runs, so until then no
 * geometry-based volume is shown. Units with a strapping table take their volume from the reading
 * instead, in `UpdateAction`.
 */
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.ViewModels;
using OxyPlot;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Timers;
using torsaTix.Core.Resources;
using torsaTix.Core.Services;
using torsaTix.Model;
using torsaTix.Modbus;

namespace torsaTix.Core.ViewModels.Level
{
    /// <summary>
    /// Preserve keeps every member through linker stripping, so bindings that reach members only by
    /// reflection still find them.
    /// </summary>
    [MvvmCross.Preserve(AllMembers = true)]
    public sealed class LevelReadingViewModel : ProbeChartViewModel
    {
        /// <summary>
        /// Whether or not the unit has built-in strapping table capibility
        /// </summary>
        public bool HasStrappingTableCapibility
        {
            get => _hasStrappingTableCapibility;
            internal set
            {
                if (value == _hasStrappingTableCapibility)
                    return;
                this._hasStrappingTableCapibility = value;
                this.RaisePropertyChanged(nameof(HasStrappingTableCapibility));
            }
        }
        private bool _hasStrappingTableCapibility;
        
        /// <summary>
        /// Starts at MinValue so that the first matching beacon always passes the four-second
        /// throttle.
        /// </summary>
        private DateTime _lastBeaconTime = DateTime.MinValue;

        public LevelReadingViewModel(LevelModbusBleMaster master, DevicePageParameter param) : base(master, param, true)
        {
            Header = Resources.Resources.G_Reading;
            // Submersible and ultrasonic units qualify only with firmware at or above the minimum
            // version for their type, radar units always do, and every other case, including a
            // null FwVersion, falls to false.
            if (ProductId.IsSubmersibleLevelSensor() && FwVersion != null)
            {
                this.HasStrappingTableCapibility = VersionNum.CompareGE(FwVersion, "v1.1r126");
            }
            else if(ProductId.IsUltraSonicLevelSensor() && FwVersion != null)
            {
                this.HasStrappingTableCapibility = VersionNum.CompareGE(FwVersion, "v1.0r133");
            }
            else if (ProductId.IsRadarLevelSensor())
            {
                this.HasStrappingTableCapibility = true;
            }
            else
            {
                this.HasStrappingTableCapibility = false;
            }
            // Submersible Level Sensor only have AdjustedLevel and Temperature
            if (ProductId.IsSubmersibleLevelSensor())
            {
                this.IsVolumeVisible = false;
            }
            if (param.IsBeacon)
            {
                // The notice is set only in beacon mode.
                this.ReadingNotice = Resources.Resources.LevelReadingViewModel_ReadingNotice;
                if (this.ProbeReadings == null)
                {
                    var bleDeviceService = MvvmCross.Mvx.Resolve<IBleDeviceService>();
                    try
                    {
                        // The cache key is the product text followed by the serial number. A
                        // missing key is swallowed, so ProbeReadings stays null.
                        this.ProbeReadings = bleDeviceService.ProbeReadings[ProductId.ToText() + SerialNum];
                        LogUtil.Info(Resources.Resources.BeaconItemViewModel_Debug_ReadingAlreadyExist);
                    }
                    catch (KeyNotFoundException)
                    {
                    }
                }
                BusSubscriptions.Add(MessageBus.Current.Listen<LevelBeaconData>().Subscribe(data =>
                {
                    // This is a substring test, so a beacon whose SN appears anywhere inside
                    // SerialNum is accepted.
                    if (!SerialNum.Contains(data.SN.ToString()))
                    {
                        return;
                    }
                    // Beacons arriving within four seconds of the last accepted one are dropped.
                    // Both beacon handlers share `_lastBeaconTime`, so an accepted beacon of
                    // either kind holds back both.
                    if ((DateTime.Now - _lastBeaconTime).TotalSeconds < 4)
                    {
                        return;
                    }
                    
                    // Millimetres go to inches and then to the user's unit, shown to one decimal.
                    Reading = ((float)data.Distance).Mm2Inch().FromInches(UnitViewModel.MetricUnit).ToString("F1");
                    if (data.BeaconDataVersion == 0)
                    {
                        float bucket_height = (float)data.BucketHeight;
                        bucket_height = bucket_height.Mm2Inch();
                       
                        MinDistance = ((float)data.FullGap).Mm2Inch();
                        // BucketHeight is divided by 1000 to give metres, then multiplied by
                        // BucketArea to give cubic metres. For example, 2000 mm and area 1.5 give
                        // 3 m³, which is then turned into gallons.
                        var volume1 = ((float)data.BucketHeight) / 1000f * data.BucketArea;
                        var total = volume1.M3Gallon();
                        // This is the filled fraction: with height 2000 mm and distance 500 mm,
                        // per = (2000−500)/2000 = 0.75. Because Mm2Inch is applied to both terms,
                        // the ratio is the same as in millimetres.
                        var per = (bucket_height - ((float)data.Distance).Mm2Inch()) / bucket_height;
                        Volume = (per * total).FromGallons(UnitViewModel.MetricUnit).ToString($"F{UnitViewModel.MetricUnit.VolumeDecimal()}");
                    }
                    else
                    {
                        // RemainingVolume is divided by 1000 before M3Gallon, so the value
                        // reaching M3Gallon is treated as cubic metres.
                        Volume = (data.RemainingVolume / 1000f).M3Gallon().FromGallons(UnitViewModel.MetricUnit)
                            .ToString($"F{UnitViewModel.MetricUnit.VolumeDecimal()}");
                    }
                    UpdateAction(new ProbeReading(ProductId, ((float)data.Distance).Mm2Inch()),DateTime.Now);
                    // The timestamp is taken only after a beacon has been fully processed, so
                    // filtered or throttled beacons do not reset the throttle.
                    _lastBeaconTime = DateTime.Now;
                }));
                BusSubscriptions.Add(MessageBus.Current.Listen<Lsp100BeaconData>().Subscribe(data =>
                {
                    if (!SerialNum.Contains(data.SN.ToString()))
                    {
                        return;
                    }

                    if ((DateTime.Now - _lastBeaconTime).TotalSeconds < 4)
                    {
                        return;
                    }
                    
                    Reading = ((float)data.Level).Mm2Inch().FromInches(UnitViewModel.MetricUnit).ToString("F1");
                    Volume = data.LeftVolume.M3Gallon().FromGallons(UnitViewModel.MetricUnit).ToString($"F{UnitViewModel.MetricUnit.VolumeDecimal()}");
                    // Level goes in as inches, and the remaining and used volumes go in as
                    // gallons.
                    UpdateAction(new LspReading(ProductId, ((float)data.Level).Mm2Inch(),data.LeftVolume.M3Gallon(),data.UsedVolume.M3Gallon()),DateTime.Now);
                    _lastBeaconTime = DateTime.Now;
                }));
            }
            else
            {
                // This runs whenever Reading or TankVolumeDb changes, including when StartTab sets
                // the tank volume. Volume is reset to the placeholder first, so it remains the
                // placeholder unless every guard passes.
                this.WhenAnyValue(x => x.Reading, x => x.TankVolumeDb)
                    .Subscribe(t =>
                    {
                        if (!HasStrappingTableCapibility)
                        {
                            Volume = "--.--";
                            if (float.TryParse(t.Item1, out var inches))
                            {
                                // Reading is shown in the user's unit, so it is converted back to
                                // inches before it is compared with HeightDb.
                                var distance = UnitViewModel.MetricUnit.ToInches(inches);
                                // The guard needs both the geometry loaded by StartTab and a
                                // distance below the usable height.
                                if (HeightDb > distance && TankVolumeDb > 0 && HeightDb > 0)
                                {
                                    UpdateVolume(distance);
                                }
                            }
                        }
                    });
            }
        }

        /// <summary>
        /// Show/hide volume
        /// </summary>
        public bool IsVolumeVisible
        {
            get => _isVolumeVisible;
            set
            {
                if (value == _isVolumeVisible)
                    return;
                _isVolumeVisible = value;
                this.RaisePropertyChanged(nameof(IsVolumeVisible));
            }
        }
        private bool _isVolumeVisible = true;
        
        /// <summary>
        /// Volume like 540.
        /// </summary>
        public string Volume
        {
            get => _volume;
            set
            {
                if (string.Equals(_volume, value, StringComparison.Ordinal))
                    return;
                _volume = value;
                this.RaisePropertyChanged(nameof(Volume));
            }
        }
        private string _volume;

        /// <summary>
        /// Tank totoal volume.
        /// </summary>
        public float TankVolumeDb
        {
            get => _tankVolumeDb;
            set
            {
                if (value == _tankVolumeDb)
                    return;
                _tankVolumeDb = value;
                this.RaisePropertyChanged(nameof(TankVolumeDb));
            }
        }
        private float _tankVolumeDb;
        /// <summary>
        /// Both values are in inches. HeightDb is the usable height, bucket height minus the
        /// minimum gap. Version-0 beacons also overwrite MinDistance.
        /// </summary>
        private float HeightDb;
        private float MinDistance;
        
        /// <summary>
        /// Is continuous sampling
        /// </summary>
        public bool IsContinuous
        {
            get => _isContinuous;
            set
            {
                if (value == _isContinuous)
                    return;
                _isContinuous = value;
                this.RaisePropertyChanged(nameof(IsContinuous));
            }
        }
        private bool _isContinuous;



        /// <inheritdoc />
        public override async Task StartTab()
        {
            await base.StartTab();
            if (ModbusRtuMaster is LevelModbusBleMaster levelRtuMaster)
            {
                var val = await levelRtuMaster.GetSamplingInterval();
                // A sampling interval of zero means continuous sampling.
                IsContinuous = val == 0;
                var tuple = await levelRtuMaster?.GetBucket();
                if (tuple != null)
                {
                    // Item1 is the minimum gap and Item2 is the bucket height, both in
                    // millimetres, and Item3 is multiplied in as area. For example, 200, 1200 and
                    // 2 give a height of 1000 mm and (2 × 1000)/1000 = 2 m³, which is then turned
                    // into gallons.
                    MinDistance = tuple.Item1.Mm2Inch();
                    HeightDb = (tuple.Item2 - tuple.Item1).Mm2Inch();
                    // m3 /gallon  
                    TankVolumeDb = (tuple.Item3 * (tuple.Item2 - tuple.Item1) / 1000f).M3Gallon();
                    // The redraw is posted to the main thread because this method resumes after
                    // awaits.
                    MvvmCross.Mvx.Resolve<IMvxMainThreadDispatcher>()
                        .RequestMainThreadAction(() => { ChartModel.InvalidatePlot(true); }, true);
                }
            }
        }

        /// <inheritdoc />
        public override void UpdateAction(ProbeReading reading, DateTime time)
        {
            base.UpdateAction(reading, time);
            if (HasStrappingTableCapibility)
            {
                // For radar units the first assignment is overridden by the next line, which
                // scales the volume by 1000 before converting it.
                Volume = reading.Data["volume"].FromGallons(UnitViewModel.MetricUnit).ToString($"F{UnitViewModel.MetricUnit.VolumeDecimal()}");
                if (ProductId.IsRadarLevelSensor())
                {
                    Volume = (reading.Data["volume"]*1000f).FromGallons(UnitViewModel.MetricUnit).ToString($"F{UnitViewModel.MetricUnit.VolumeDecimal()}");
                }
            }
        }

        /// <summary>
        /// Works out the volume linearly from distance: full at MinDistance, empty at MinDistance
        /// plus HeightDb. Submersible units get nothing here.
        /// </summary>
        private void UpdateVolume(float inches)
        {
            if (HasStrappingTableCapibility)
                return;
            if (!ProductId.IsSubmersibleLevelSensor())
            {
                // Example: a 100-gallon tank with MinDistance 10, HeightDb 90 and a reading of 55
                // gives 100 − 100×45/90 = 50.
                var v = TankVolumeDb - TankVolumeDb * (inches - MinDistance) / HeightDb;
                // Results of zero or less leave Volume unchanged, which is the placeholder set by
                // the caller.
                if (v > 0)
                {
                    Volume = v.FromGallons(UnitViewModel.MetricUnit)
                        .ToString($"F{UnitViewModel.MetricUnit.VolumeDecimal()}");
                }
            }
        }

        /// <inheritdoc />
        /// <summary>
        /// Create a chart model.
        /// </summary>
        /// <returns>return null if model is created asynchronously </returns>
        public override PlotModel CreateChartModel()
        {
            var currentModel = base.CreateChartModel();
            // Distance units chart the gap to the surface, while submersible units chart the
            // level.
            if (!ProductId.IsSubmersibleLevelSensor())
            {
                currentModel.Title = Resources.Resources.LevelReadingViewModel_Chart_TitleDistance;
                this.DefaultAxis.Title = Resources.Resources.G_Distance;
            }
            else
            {
                currentModel.Title = Resources.Resources.G_Level;
                this.DefaultAxis.Title = Resources.Resources.G_Level;
            }
            // The model is stored in ChartModel here, so callers get null back and must read
            // ChartModel instead.
            ChartModel = currentModel;
            return null;
        }
    }
}
