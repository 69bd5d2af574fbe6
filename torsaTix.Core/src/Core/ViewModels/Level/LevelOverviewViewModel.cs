/*
 * Drives a level sensor's overview tab: it turns sensor readings into a level string, used,
 * remaining and maximum volume strings, and a fill percentage. When the tab starts, StartTab reads
 * the tank geometry and a first reading through the Modbus BLE master. Later readings come from
 * beacon messages on the ReactiveUI message bus. Raw values are kept in inches and gallons.
 * WhenAnyValue subscriptions set up in the constructor rebuild the Metric* strings whenever a raw
 * string or the selected unit changes. Until StartTab or a version-0 beacon sets them, geometry
 * fields such as InstallationHeight, MinDistance and TankVolome stay zero, and the branches
 * guarded on them do nothing.
 */
using Acr.UserDialogs;
using MvvmCross;
using MvvmCross.Plugin.File;
using MvvmCross.Plugin.Messenger;
using OxyPlot;
using ReactiveUI;
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using torsaTix.Cloud;
using torsaTix.Model;
using torsaTix.Modbus;
using torsaTix.Shared.Message;
using torsaTix.Shared.ViewModels.Level;

namespace torsaTix.Core.ViewModels.Level
{
    /// <summary>
    /// The MvvmCross Preserve attribute keeps every member from being removed by the linker, since
    /// bindings reach them only by name.
    /// </summary>
    [MvvmCross.Preserve(AllMembers = true)]
    public class LevelOverviewViewModel : ProbeTabViewModel
    {
        /// <summary>
        /// Holds the selected MetricUnit; its MetricUnit property feeds every Metric* conversion
        /// subscription in the constructor.
        /// </summary>
        private MetricUnitViewModel unitViewModel;
        public MetricUnitViewModel UnitViewModel
        {
            get => unitViewModel;
            set
            {
                if (Equals(unitViewModel, value)) return;
                this.unitViewModel = value;
                this.RaisePropertyChanged(nameof(UnitViewModel));
            }
        }



       

        /// <summary>
        /// In inches, the distance reading that means an empty tank, so level is InstallationHeight
        /// minus distance. It is set by StartTab, by a version-0 beacon (BucketHeight), or by a
        /// later-version beacon as distance plus level.
        /// </summary>
        private float installationHeight;

        public float InstallationHeight
        {
            get => installationHeight;
            set
            {
                if (installationHeight == value) return;
                this.installationHeight = value;
                this.RaisePropertyChanged(nameof(InstallationHeight));
            }
        }

        /// <summary>
        /// In inches, the distance reading that means a full tank; the percentage formula maps a
        /// reading equal to MinDistance to 100 percent.
        /// </summary>
        private float minDistance;

        public float MinDistance
        {
            get => minDistance;
            set
            {
                if (minDistance == value) return;
                this.minDistance = value;
                this.RaisePropertyChanged(nameof(MinDistance));
            }
        }

        /// <summary>
        /// Set from every LevelBeaconData message, including ones whose serial number does not
        /// match this device.
        /// </summary>
        private float levelSensorBeaconVersion;

        public float LevelSensorBeaconVersion
        {
            get => levelSensorBeaconVersion;
            set
            {
                if (levelSensorBeaconVersion == value) return;
                this.levelSensorBeaconVersion = value;
                this.RaisePropertyChanged(nameof(LevelSensorBeaconVersion));
            }
        }

        /// <summary>
        /// Null when the injected master is not a LevelModbusBleMaster, in which case StartTab does
        /// nothing at all.
        /// </summary>
        private LevelModbusBleMaster _levelRtuMaster
        {
            get => ModbusRtuMaster as LevelModbusBleMaster;
        }
        /// <summary>
        /// 是否支持 strapping table (大容器)
        /// </summary>
        private bool hasStrappingTableCapibility;

        /// <summary>
        /// Decided once in the constructor from product type and firmware version. When true,
        /// UpdateAction takes volumes from the reading's Data dictionary and the percentage
        /// subscription leaves VolumePercent alone.
        /// </summary>
        public bool HasStrappingTableCapibility
        {
            get => hasStrappingTableCapibility;
            protected set
            {
                if (hasStrappingTableCapibility == value) return;
                this.hasStrappingTableCapibility = value;
                this.RaisePropertyChanged(nameof(HasStrappingTableCapibility));
            }
        }

        /// <summary>
        /// Starts at DateTime.MinValue so the first beacon always passes the four-second throttle;
        /// both beacon handlers read and stamp this field.
        /// </summary>
        private DateTime _lastBeaconTime = DateTime.MinValue;
        /// <summary>
        /// All subscriptions are created here, so each one lives as long as the view model; the
        /// beacon subscriptions go into BusSubscriptions.
        /// </summary>
        public LevelOverviewViewModel(LevelModbusBleMaster master,DevicePageParameter param) :base(master,param,true)
        {
            Header = Resources.Resources.LevelOverviewViewModel_Header;
            // OnMetricUnitMessage is passed as the unit callback; unit changes reach this class
            // through the UnitViewModel.MetricUnit subscriptions below.
            UnitViewModel = new MetricUnitViewModel(ProductId, param.MetricUnit, OnMetricUnitMessage);

            UploadSolrarioCommand = ReactiveCommand.CreateFromTask(UploadSolrarioTask);
            // True for ultrasonic and radar products, false for submersible ones.
            Is202 = ProductId.IsUltraSonicLevelSensor() || ProductId.IsRadarLevelSensor();

            // Firmware is compared against a per-product minimum version; with a null FwVersion,
            // or for any other product, the capability is false.
            if (ProductId.IsSubmersibleLevelSensor() && FwVersion != null)
            {
                HasStrappingTableCapibility = VersionNum.CompareGE(FwVersion, $"v1.1r126");
            }
            else if (ProductId.IsUltraSonicLevelSensor() && FwVersion != null)
            {
                HasStrappingTableCapibility = VersionNum.CompareGE(FwVersion, $"v1.0r133");

            }
            else
            {
                HasStrappingTableCapibility = false;
            }

            // WhenAnyValue emits the current values at once and then again on each change of
            // Reading, MinDistance or InstallationHeight.
            this.WhenAnyValue(x => x.Reading, x => x.MinDistance, x => x.InstallationHeight).Subscribe
                (
                    t =>
                {
                    if (!HasStrappingTableCapibility)
                    {
                        if (!ProductId.IsSubmersibleLevelSensor())
                        {
                            // Example: InstallationHeight 100, MinDistance 10, reading 55 gives (1
                            // - 45/90) * 100 = 50. Readings outside
                            // MinDistance..InstallationHeight give values above 100 or below 0;
                            // nothing clamps them. A zero or unparsable reading leaves
                            // VolumePercent unchanged.
                            if (double.TryParse(t.Item1, out var readingNumber) && readingNumber > 0 && InstallationHeight > 0 && MinDistance > 0)
                            {
                                VolumePercent = (1 - (readingNumber - MinDistance) / (InstallationHeight - MinDistance)) * 100.0;
                            }
                        }
                        else
                        {
                            double max = 0;
                            double remaining = 0;
                            // Both strings are in the same unit, so their ratio does not depend on
                            // the unit. They are read at the moment Reading or the geometry
                            // changes, not when they themselves change.
                            if (double.TryParse(MetricMaxVolumeString, out max) && double.TryParse(MetricRemainingVolumeString, out remaining))
                            {
                                VolumePercent = remaining / max * 100;
                            }
                        }
                    }
                }
                );

            // Each pair of a raw string and the current unit produces its Metric* counterpart. An
            // unparsable raw string is copied through unchanged by the convert helpers.
            this.WhenAnyValue(x => x.Reading, x => x.UnitViewModel.MetricUnit).Subscribe(t =>
            {
                MetricReading = MetricLengthConvert(t);
                LogUtil.Info(string.Format(Resources.Resources.ProbeTabViewModel_Debug_MetricReading, MetricReading));
            });
            this.WhenAnyValue(x => x.LevelString, x => x.UnitViewModel.MetricUnit).Subscribe(t =>
            {
                MetricLevelString = MetricLengthConvert(t);
            });
            this.WhenAnyValue(x => x.UsedVolumeString, x => x.UnitViewModel.MetricUnit).Subscribe(t =>
            {
                MetricUsedVolumeString = MetricVolumeConvert(t);
            });
            this.WhenAnyValue(x => x.RemainingVolumeString, x => x.UnitViewModel.MetricUnit).Subscribe(t =>
            {
                MetricRemainingVolumeString = MetricVolumeConvert(t);
            });
            this.WhenAnyValue(x => x.MaxVolumeString, x => x.UnitViewModel.MetricUnit).Subscribe(t =>
            {
                MetricMaxVolumeString = MetricVolumeConvert(t);
            });

            // Handles level beacons for ultrasonic-type sensors: distance comes in millimetres,
            // and area and volumes in metric units.
            BusSubscriptions.Add(MessageBus.Current.Listen<LevelBeaconData>().Subscribe(data =>
            {
                LevelSensorBeaconVersion = data.BeaconDataVersion;

                // The match is a substring test of the beacon's serial number against SerialNum.
                if (!SerialNum.Contains(data.SN.ToString()))
                {
                    return;
                }
                // At most one beacon update is applied every four seconds; the other handler
                // shares the same timestamp.
                if((DateTime.Now - _lastBeaconTime).TotalSeconds >= 4)
                {
                    // The reading is the sensor-to-surface distance in inches, with one decimal.
                    Reading = Metrics.Mm2Inch(data.Distance).ToString("F1");
                    BeaconVersion = data.BeaconDataVersion;
                    // Version 0 carries geometry. Example: BucketHeight 2000 mm, FullGap 200 mm
                    // and area 1.5 give a maximum of (1800/1000) * 1.5 = 2.7 m³, which is then
                    // converted to gallons. TankVolome uses the full 2000 mm instead.
                    if (data.BeaconDataVersion == 0)
                    {
                        //装满距离
                        InstallationHeight = Metrics.Mm2Inch(data.BucketHeight);
                        //最小距离
                        MinDistance = Metrics.Mm2Inch(data.FullGap);
                        //算容积
                        TankVolome = Metrics.M3Gallon((data.BucketHeight / 1000.0f) * data.BucketArea);
                        MaxVolumeString = Metrics.M3Gallon((data.BucketHeight - data.FullGap) / 1000.0f * data.BucketArea).ToString("F2");
                    }
                    else//-6方案
                    {
                        //距离
                        BeaconDistance = Metrics.Mm2Inch(data.Distance);
                        //液位
                        BeaconLevel = Metrics.Mm2Inch(data.Level);
                        //可用容积
                        BeaconRemainingVolume = Metrics.M3Gallon(data.RemainingVolume / 1000.0f);
                        //欠载
                        BeaconUsedVolume = Metrics.M3Gallon(data.UsedVolume / 1000.0f);
                        // Other versions send level and volumes directly; the volumes are divided
                        // by 1000 before M3Gallon. Example: remaining 30 and used 10 give 30 / 40
                        // * 100 = 75 percent.
                        VolumePercent = BeaconRemainingVolume / (BeaconRemainingVolume + BeaconUsedVolume) * 100;
                        //装满距离
                        InstallationHeight = BeaconDistance + BeaconLevel;
                        //装满时的可用容积
                        TankVolome = BeaconRemainingVolume;
                        MaxVolumeString = (BeaconUsedVolume + BeaconRemainingVolume).ToString("F2");
                    }
                    // UpdateAction is called after the beacon fields are set, because its IsBeacon
                    // branch reads BeaconVersion and the Beacon* volumes.
                    UpdateAction(new ProbeReading(ProductId,Metrics.Mm2Inch(data.Distance)), DateTime.Now);
                    _lastBeaconTime = DateTime.Now;
                }
               
            }));

            // Handles beacons from submersible sensors, where the level itself, not a distance,
            // becomes the Reading.
            BusSubscriptions.Add(MessageBus.Current.Listen<Lsp100BeaconData>().Subscribe(data=>
            {
                if (!SerialNum.Contains(data.SN.ToString()))
                {
                    return;
                }
                if ((DateTime.Now - _lastBeaconTime).TotalSeconds >= 4)
                {
                    Reading = Metrics.Mm2Inch(data.Level).ToString("F1");
                    // The percentage is left volume over the sum of left and used volume, set
                    // directly.
                    VolumePercent = data.LeftVolume / (data.LeftVolume + data.UsedVolume) * 100;
                    // An LspReading carries both volumes, which UpdateAction reads back through a
                    // cast in its submersible IsBeacon branch.
                    UpdateAction(new LspReading(ProductId, Metrics.Mm2Inch(data.Level), data.LeftVolume, data.UsedVolume), DateTime.Now);
                    _lastBeaconTime = DateTime.Now;
                }
                
            }));
        }

        public void OnMetricUnitMessage(MetricUnitViewModel vm,MetricUnit newUni)
        {
        }

        private string metricLevelString;

        public string MetricLevelString
        {
            get => metricLevelString;
            set
            {
                if (string.Equals(metricLevelString, value, StringComparison.Ordinal)) return;
                this.metricLevelString = value;
                this.RaisePropertyChanged(nameof(MetricLevelString));
            }
        }

        private string levelString;

        public string LevelString
        {
            get => levelString;
            set
            {
                if (string.Equals(levelString, value, StringComparison.Ordinal)) return;
                this.levelString = value;
                this.RaisePropertyChanged(nameof(LevelString));
            }
        }

        public override void OnReading(string reading)
        {

            
        }
        /// <summary>
        /// Parses an inch value and formats it in the tuple's unit. A null or unparsable string is
        /// returned unchanged, so placeholder text passes through.
        /// </summary>
        private string MetricLengthConvert(Tuple<string,MetricUnit> t)
        {
            if (t.Item1 != null)
            {
                if (Single.TryParse(t.Item1, out var d))
                {
                    return $"{t.Item2.FromInchesToString(d)}";
                }
            }
            return t.Item1;
        }

        /// <summary>
        /// Parses a gallon value, converts it to the tuple's unit, and formats it with that unit's
        /// VolumeDecimal digits; for example, 2 gives format "F2".
        /// </summary>
        private string MetricVolumeConvert(Tuple<string, MetricUnit> t)
        {
            if (t.Item1 != null)
            {
                if (Single.TryParse(t.Item1, out var d))
                {
                    return $"{t.Item2.FromGallons(d).ToString(string.Format("F{0}",t.Item2.VolumeDecimal()))}";
                }
            }
            return t.Item1;
        }

        /// <summary>
        /// A percentage, normally between 0 and 100, but nothing here clamps it.
        /// </summary>
        private double volumePercent;

        public double VolumePercent
        {
            get => volumePercent;
            set
            {
                if (volumePercent == value)
                {
                    return;
                }
                this.volumePercent = value;
                this.RaisePropertyChanged(nameof(VolumePercent));
            }
        }

        private string metricUsedVolumeString;

        public string MetricUsedVolumeString
        {
            get => metricUsedVolumeString;
            set
            {
                if (string.Equals(metricUsedVolumeString, value, StringComparison.Ordinal)) return;
                this.metricUsedVolumeString = value;
                this.RaisePropertyChanged(nameof(MetricUsedVolumeString));
            }
        }

        private string usedVolumeString;

        public string UsedVolumeString
        {
            get => usedVolumeString;
            set
            {
                if (string.Equals(usedVolumeString, value, StringComparison.Ordinal)) return;
                this.usedVolumeString = value;
                this.RaisePropertyChanged(nameof(UsedVolumeString));
            }
        }

        private string metricRemainingVolumeString;

        public string MetricRemainingVolumeString
        {
            get => metricRemainingVolumeString;
            set
            {
                if (string.Equals(metricRemainingVolumeString, value, StringComparison.Ordinal)) return;
                this.metricRemainingVolumeString = value;
                this.RaisePropertyChanged(nameof(MetricRemainingVolumeString));
            }
        }

        private string remainingVolumeString;

        public string RemainingVolumeString
        {
            get => remainingVolumeString;
            set
            {
                if (string.Equals(remainingVolumeString, value, StringComparison.Ordinal)) return;
                this.remainingVolumeString = value;
                this.RaisePropertyChanged(nameof(RemainingVolumeString));
            }
        }

        private string metricMaxVolumeString;

        public string MetricMaxVolumeString
        {
            get => metricMaxVolumeString;
            set
            {
                if (string.Equals(metricMaxVolumeString, value, StringComparison.Ordinal)) return;
                this.metricMaxVolumeString = value;
                this.RaisePropertyChanged(nameof(MetricMaxVolumeString));
            }
        }

        private string maxVolumeString;

        public string MaxVolumeString
        {
            get => maxVolumeString;
            set
            {
                if (string.Equals(maxVolumeString, value, StringComparison.Ordinal)) return;
                this.maxVolumeString = value;
                this.RaisePropertyChanged(nameof(MaxVolumeString));
            }
        }

        /// <summary>
        /// Created once in the constructor from UploadSolrarioTask.
        /// </summary>
        private ReactiveCommand uploadSolrarioCommand;

        public ReactiveCommand UploadSolrarioCommand
        {
            get => uploadSolrarioCommand; 
            private set
            {
                if (Equals(uploadSolrarioCommand, value)) return;
                this.uploadSolrarioCommand = value;
                this.RaisePropertyChanged(nameof(UploadSolrarioCommand));
            }
        }

        private bool is202;
        public bool Is202
        {
            get => is202;
            set
            {
                if (is202 == value)
                {
                    return;
                }

                this.is202 = value;
                this.RaisePropertyChanged(nameof(Is202));
            }
        }

        //\ 202-5 装满距离
        public float BeaconDistance
        {
            get => beaconDistance;
            private set
            {
                if (beaconDistance == value) return;
                this.beaconDistance = value;
                this.RaisePropertyChanged(nameof(BeaconDistance));
            }
        }

        public float BeaconLevel
        {
            get => beaconLevel;
            private set
            {
                if (beaconLevel == value) return;
                this.beaconLevel = value;
                this.RaisePropertyChanged(nameof(BeaconLevel));
            }
        }

        public float BeaconRemainingVolume
        {
            get => beaconRemainingVolume;
            private set
            {
                if (beaconRemainingVolume == value) return;
                this.beaconRemainingVolume = value;
                this.RaisePropertyChanged(nameof(BeaconRemainingVolume));
            }
        }

        public float BeaconUsedVolume
        {
            get => beaconUsedVolume;
            private set
            {
                if (beaconUsedVolume == value) return;
                this.beaconUsedVolume = value;
                this.RaisePropertyChanged(nameof(BeaconUsedVolume));
            }
        }

        /// <summary>
        /// Cross-sectional tank area taken from the device in StartTab and multiplied with heights
        /// in metres to get cubic metres.
        /// </summary>
        protected float BucketArea;

        /// <summary>
        /// UpdateAction uses only the test BeaconVersion &gt; 0 to choose beacon-supplied volumes
        /// over geometric ones.
        /// </summary>
        public int BeaconVersion;
        /// <summary>
        /// Gallons held by the full InstallationHeight; UpdateAction scales it by the distance
        /// ratios to get used and remaining volume.
        /// </summary>
        protected float TankVolome;

        private float beaconDistance;

        private float beaconLevel;

        private float beaconRemainingVolume;

        private float beaconUsedVolume;

        /// <summary>
        /// Filled only in StartTab's submersible branch; they stay zero for other products, and the
        /// checks on them skip the proportional volume code.
        /// </summary>
        private Lsp100Param lspparam;
        private float lsp_maxHeightInches = 0;
        private float lsp_volumeGallons = 0;
        private float lsp_dencityKilogramM3;

        /// <summary>
        /// Requests the first reading before reading geometry, but only applies it after geometry
        /// is set, because the level depends on InstallationHeight. base.StartTab runs last.
        /// </summary>
        public override async Task StartTab()
        {
            if (_levelRtuMaster != null)
            {
                var probeReading = await _levelRtuMaster.RequestReadingAsyc();
                if (ProductId.IsUltraSonicLevelSensor())
                {
                    //深度
                    var bucket = await _levelRtuMaster.GetBucket();
                    //最小距离
                    MinDistance = Metrics.Mm2Inch(bucket.Item1);
                    //总容积距离
                    InstallationHeight = Metrics.Mm2Inch(bucket.Item2);
                    //BucketArea
                    BucketArea = bucket.Item3;
                    // With an enabled strapping table, the volume of the table's last entry is
                    // taken as the maximum; otherwise the maximum comes from geometry.
                    if (HasStrappingTableCapibility)
                    {
                        var table = await _levelRtuMaster.GetStrappinTableSettings();
                        if (table.Enabled)
                        {
                            MaxVolumeString = table.Items.Last().Volume.ToString("F2");
                        }
                        else
                        {
                            // Example: bucket (200, 2000) mm with area 1.5 gives (1800/1000) * 1.5
                            // = 2.7 m³ before conversion to gallons.
                            MaxVolumeString = Metrics.M3Gallon((bucket.Item2 - bucket.Item1) / 1000.0f * BucketArea).ToString("F2");
                        }
                    }
                    else
                    {
                        MaxVolumeString = Metrics.M3Gallon((bucket.Item2 - bucket.Item1) / 1000.0f * BucketArea).ToString("F2");
                    }

                    //储罐容量,内部计算使用
                    TankVolome = Metrics.M3Gallon((bucket.Item2 / 1000.0f) * BucketArea);
                }else if (ProductId.IsRadarLevelSensor())
                {
                    // For radar products, the bucket values are multiplied by 1000 before Mm2Inch,
                    // and MinDistance is taken as Item2 minus Item1.
                    var bucket = await _levelRtuMaster.GetBucket();
                    //最小距离
                    MinDistance = Metrics.Mm2Inch(((bucket.Item2 - bucket.Item1) * 1000f));
                    //总容积距离
                    InstallationHeight = Metrics.Mm2Inch((bucket.Item2 * 1000f));
                    //BucketArea
                    var areas = await _levelRtuMaster.ReadMultipleFloats(43020, 1);
                    // Only the first float read is used as the area.
                    BucketArea = areas[0];
                    // The height expression reduces to Item1, so the maximum is Item1 * BucketArea
                    // converted to gallons.
                    MaxVolumeString = Metrics.M3Gallon((bucket.Item2 - (bucket.Item2 - bucket.Item1)) * BucketArea).ToString("F2");
                    //储罐容量,内部计算使用
                    TankVolome = Metrics.M3Gallon((bucket.Item2) * BucketArea);
                }
                else
                {
                    //储罐装满时高度
                    lspparam = await _levelRtuMaster.GetlspParam();
                    // The maximum height is multiplied by 1000 before Mm2Inch; volume is sectional
                    // area times maximum height, converted to gallons.
                    lsp_maxHeightInches = Metrics.Mm2Inch(lspparam.BucketMaxHeight *1000);
                    lsp_volumeGallons = Metrics.M3Gallon(lspparam.SectionalArea * lspparam.BucketMaxHeight);
                    lsp_dencityKilogramM3 = lspparam.Density;
                    // Same strapping table rule as the ultrasonic branch, with the geometric
                    // volume as the fallback.
                    if (HasStrappingTableCapibility)
                    {
                        var table = await _levelRtuMaster.GetStrappinTableSettings();
                        if (table.Enabled)
                        {
                            MaxVolumeString = table.Items.Last().Volume.ToString("F2");
                        }
                        else
                        {
                            MaxVolumeString = lsp_volumeGallons.ToString("F2");
                        }
                    }
                    else
                    {
                        MaxVolumeString = lsp_volumeGallons.ToString("F2");
                    }

                    // Publishes the device's own unit flag through the MvvmCross messenger so that
                    // subscribers can follow the unit stored on the sensor.
                    MvvmCross.Mvx.IoCProvider.Resolve<IMvxMessenger>().Publish(new UnitMessage(this)
                    {
                        Id = ProductId,
                        SN = SerialNum,
                        MetricUnit = lspparam.UnitFlag
                    });
                }
                // A null first reading leaves LevelString untouched; the tab still starts.
                if (probeReading != null)
                {

                    // A submersible sensor reports level directly, while the other sensors report
                    // distance, so their level is InstallationHeight minus the reading.
                    if (ProductId.IsSubmersibleLevelSensor())
                    {
                        LevelString = probeReading.Reading.ToString("F2");
                        if (lsp_dencityKilogramM3 > 0 && lsp_maxHeightInches > 0)
                        {
                            // Volume scales linearly with level. Example: a 40 in reading, 500 gal
                            // and an 80 in maximum give 250.
                            TankVolome = probeReading.Reading * lsp_volumeGallons / lsp_maxHeightInches;
                        }
                    }
                    else
                    {
                        LevelString = $"{InstallationHeight - probeReading.Reading:F2}";
                    }
                }
                // Called only when the master is a LevelModbusBleMaster, after every field above
                // is set.
                await base.StartTab();
            }
        }


        public void StartReadingTask()
        {
        }

        public void StopReadingAsync()
        {
        }

        /// <summary>
        /// Sets the raw strings in inches and gallons; the constructor's subscriptions then produce
        /// the Metric* strings. Decimal places come from the currently selected unit.
        /// </summary>
        public override void UpdateAction(ProbeReading reading,DateTime time = default)
        {
            // This overwrites the one-decimal string a beacon handler just set with the reading's
            // default ToString form.
            Reading = reading.Reading.ToString();
            if (ProductId.IsSubmersibleLevelSensor())
            {

                LevelString = reading.Reading.ToString(string.Format("F{0}",UnitViewModel.MetricUnit.LengthDecimal()));
            }
            else
            {
                LevelString = (InstallationHeight - reading.Reading).ToString(string.Format("F{0}", UnitViewModel.MetricUnit.LengthDecimal()));
            }
            

            // Strapping table readings carry "usage" and "volume" in Data. Example: usage 20 and
            // volume 60 give 60 / 80 * 100 = 75 percent. Submersible products set no used volume
            // here.
            if (HasStrappingTableCapibility)
            {
                if (!ProductId.IsSubmersibleLevelSensor())
                {
                    //已用容量
                    UsedVolumeString = reading.Data["usage"].ToString(string.Format("F{0}", UnitViewModel.MetricUnit.VolumeDecimal()));
                }

                //可用容量
                RemainingVolumeString = reading.Data["volume"].ToString(string.Format("F{0}", UnitViewModel.MetricUnit.VolumeDecimal()));
                //容量百分比
                VolumePercent = reading.Data["volume"] / (reading.Data["usage"] + reading.Data["volume"]) * 100;
            }
            else
            {
                if (ProductId.IsSubmersibleLevelSensor())
                {
                    // Beacon readings for submersible sensors are LspReading instances with
                    // volumes in cubic metres, converted to gallons here.
                    if (IsBeacon)
                    {
                        //可用容量
                        RemainingVolumeString = Metrics.M3Gallon((reading as LspReading).LeftVolumeM3).ToString(string.Format("F{0}", UnitViewModel.MetricUnit.VolumeDecimal()));
                        UsedVolumeString = Metrics.M3Gallon((reading as LspReading).UsedVolumeM3).ToString(string.Format("F{0}", UnitViewModel.MetricUnit.VolumeDecimal()));
                    }
                    else
                    {
                       // Without beacon volumes, remaining volume is the reading's share of
                       // lsp_maxHeightInches times lsp_volumeGallons; used volume is left as it
                       // was.
                       if(lsp_dencityKilogramM3 > 0 && lsp_maxHeightInches > 0)
                        {
                            RemainingVolumeString = (reading.Reading * lsp_volumeGallons / lsp_maxHeightInches).ToString(string.Format("F{0}",UnitViewModel.MetricUnit.VolumeDecimal()));

                        }
                    }
                }
                else
                {
                    // Beacon-supplied volumes are used only for beacon version above zero.
                    // Otherwise, for example, InstallationHeight 100, MinDistance 10, TankVolome
                    // 400 and reading 55 give used (45/100)*400 = 180 and remaining (45/100)*400 =
                    // 180.
                    if (IsBeacon && BeaconVersion > 0)
                    {
                        //已用容量
                        UsedVolumeString = BeaconUsedVolume.ToString(string.Format("F{0}", UnitViewModel.MetricUnit.VolumeDecimal()));
                        //可用容量
                        RemainingVolumeString = BeaconRemainingVolume.ToString(string.Format("F{0}", UnitViewModel.MetricUnit.VolumeDecimal()));
                    }
                    else
                    {
                        //已用容量
                        UsedVolumeString = ((reading.Reading - MinDistance) / InstallationHeight * TankVolome).ToString(string.Format("F{0}", UnitViewModel.MetricUnit.VolumeDecimal()));
                        //可用容量
                        RemainingVolumeString = ((InstallationHeight - reading.Reading) / InstallationHeight * TankVolome).ToString(string.Format("F{0}", UnitViewModel.MetricUnit.VolumeDecimal()));
                    }
                }
            }
        }

        
        /// <summary>
        /// Posts the current Reading only if it parses as a float, while a loading dialog is shown;
        /// disposing the dialog's handle at the end of the using block closes it.
        /// </summary>
        private async Task UploadSolrarioTask()
        {
            var dialog = Mvx.IoCProvider.Resolve<IUserDialogs>();
            using (dialog.Loading(Resources.Resources.LevelOverviewViewModel_Dialog_UploadingSolraRio))
            {
                var http = new SolrarioHttpclient();
                if (Single.TryParse(Reading, out var reading))
                {
                    await http.PostDeviceData(reading);
                }
            }
            await Task.Yield();
        }

       
    }
}
