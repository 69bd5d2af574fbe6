/*
 * Reads a corrosion or level sensor's stored datalog over Modbus, shows it as a table and a time
 * chart, and exports it as CSV text for the platform share sheet. The read methods fetch records
 * through DatalogMaster and never touch the table themselves. Each read publishes a
 * LevelLogMessage with Clear set, then one message per record. The handler subscribed in the
 * constructor turns each record into a row in Datalogs and a chart point through UpdateAction. The
 * info read must run first: it loads TotalLog and LogItemLength, which every record read needs,
 * and TotalLog above zero is what enables the read commands.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using ReactiveUI;
using System.Reactive;
using System.Reactive.Linq;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using torsaTix.Model;
using torsaTix.Modbus;
using MvvmCross;
using MvvmCross.Base;
using torsaTix.Shared.Message;
using MvvmCross.ViewModels;
using MvvmCross.Plugin.File;
using MvvmCross.Plugin.Messenger;
using torsaTix.Cloud;
using Acr.UserDialogs;
using CsvHelper;
using System.Globalization;
using System.IO;
using CsvHelper.Configuration;
using torsaTix.Core;
using torsaTix.Core.ViewModels.Level;
using Plugin.Permissions.Abstractions;
using Plugin.Permissions;
using Xamarin.Essentials;
using PermissionStatus = Plugin.Permissions.Abstractions.PermissionStatus;
using MvvmCross.Logging;
using Resources = torsaTix.Core.Resources;
using torsaTix.Core.ViewModels;

namespace torsaTix.Shared.ViewModels.Level
{
    /// <summary>
    /// Preserve with AllMembers keeps every member through linking, including properties that only
    /// views bind to.
    /// </summary>
    [MvvmCross.Preserve(AllMembers = true)]
    public class LevelDatalogViewModel : ProbeChartViewModel
    {
        /// <summary>
        /// Kept in a field so the LevelLogMessage subscription made in the constructor stays alive
        /// as long as this view model.
        /// </summary>
        private readonly MvxSubscriptionToken _token;
        /// <summary>
        /// Built once in the constructor from the Modbus master and ProductId. It serves the info
        /// read, every record read and the device clear.
        /// </summary>
        protected CorrosionLevelDatalogMaster DatalogMaster;
        private IUserDialogs _dialogs;
        private PasswordVM _passwordVM;

        /// <summary>
        /// Its HasPassword value gates ReadDatalogInfoCommand and ClearDatalogCommand: both are
        /// enabled only while it is false.
        /// </summary>
        public PasswordVM PasswordVM
        {
            get => _passwordVM;
            set
            {
                if (Equals(_passwordVM, value))
                {
                    return;
                }

                _passwordVM = value;
                RaisePropertyChanged(() => PasswordVM);
            }
        }

        private bool _shareEnabled;

        /// <summary>
        /// Gates ShareCommand. A read that finishes or gives up sets it to true, and ClearDatalog
        /// sets it back to false, so sharing is offered only after records have been read.
        /// </summary>
        public bool ShareEnabled
        {
            get => _shareEnabled;
            set
            {
                if (_shareEnabled == value)
                {
                    return;
                }

                _shareEnabled = value;
                RaisePropertyChanged(() => ShareEnabled);
            }
        }

        /// <summary>
        /// Passes false to the base constructor, builds the commands, then subscribes the record
        /// handler. ProductId comes from the base class and decides how every later record is
        /// parsed and which CSV columns are written.
        /// </summary>
        public LevelDatalogViewModel(ModbusRtuMaster rtuMaster, DevicePageParameter param) : base(rtuMaster, param, false)
        {
            Header = Resources.Resources.G_Datalog;
            isiOS = false;
            DatalogMaster = new CorrosionLevelDatalogMaster(rtuMaster, ProductId);
            // Any exception while building the five commands is only logged. Construction
            // continues and the commands not yet assigned stay null.
            try
            {
                ReadDatalogInfoCommand = ReactiveCommand.CreateFromTask(
                    ReadDatalogInfoTask,
                    this.WhenAnyValue(x => x.PasswordVM.HasPassword).Select(has => !has));
                // The three record reads are enabled by IsDatalogInfoReady, which the subscription
                // below keeps equal to TotalLog > 0.
                ReadOverviewCommand = ReactiveCommand.CreateFromTask(
                    ReadOverviewTask,
                    this.WhenAnyValue(x => x.IsDatalogInfoReady));
                ReadRecentCommand = ReactiveCommand.CreateFromTask(
                    ReadRecentTask,
                    this.WhenAnyValue(x => x.IsDatalogInfoReady));
                ReadAllCommand = ReactiveCommand.CreateFromTask(
                    ReadAllTask,
                    this.WhenAnyValue(x => x.IsDatalogInfoReady));
                ClearDatalogCommand = ReactiveCommand.CreateFromTask(
                   ClearDatalogTask,
                   this.WhenAnyValue(x => x.PasswordVM.HasPassword).Select(has => !has));
            }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }

            PasswordVM = new PasswordVM(rtuMaster, ProductId);

            // Checks storage permission and requests it if needed. With permission granted, it
            // writes the CSV file and hands it to the share sheet; otherwise it may show a denial
            // alert.
            ShareCommand = ReactiveCommand.Create(async () =>
            {
                var dialogs = Mvx.Resolve<IUserDialogs>();
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
                if (status != PermissionStatus.Granted)
                {
                    // The rationale alert is shown before the request, so the user sees why
                    // storage access is asked for.
                    if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Storage))
                    {
                        await dialogs.AlertAsync(Resources.Resources.SpDatalogFileXFViewModel_Alert_AcessText, Resources.Resources.SpDatalogFileXFViewModel_Alert_AcessTitle, Resources.Resources.G_OK);
                    }
                    var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Storage });
                    // If the request result has no Storage entry, status keeps the value from the
                    // first check.
                    if (results.ContainsKey(Permission.Storage))
                    {
                        status = results[Permission.Storage];
                    }
                }

                if (status == PermissionStatus.Granted)
                {
                    // The file must be written before the share request is built, because writing
                    // sets NativePathName and ShareTitle, which the request reads.
                    WriteRecordsFile();

                    var result = new ShareFileRequest();
                    result.Title = ShareTitle;
                    result.File = new ShareFile(NativePathName);
                    Share.RequestAsync(result);

                    if (!isiOS)
                        dialogs.Toast(string.Format(torsaTix.Core.Resources.Resources.LevelDatalogViewModel_Toast_DataExport, NativePathName));
                }
                else if (status != PermissionStatus.Unknown)
                {
                    // An Unknown status gets no alert; every other non-granted status shows the
                    // access-denied dialog.
                    await dialogs.AlertAsync(Resources.Resources.LevelDatalogViewModel_Dialog_AccessDenied, Resources.Resources.LevelDatalogViewModel_Dialog_AccessDeniedHeader, Resources.Resources.G_OK);
                }
            },
                this.WhenAnyValue(x=>x.ShareEnabled)
            );

            ReadDatalogsCommand = ReactiveCommand.CreateFromTask(ReadDatalogsTask);
            // With ReadNum at 0, the loop in ReadDatalogsTask does nothing until ReadNum is set.
            StartIndex = ReadNum = 0;
            LogMessage = "";

            Datalogs = new MvxObservableCollection<CorrosionLevelLogItemViewModel>();
            ProbeReadings = new ObservableCollection<ReadingPoint>();
            _dialogs = Mvx.Resolve<IUserDialogs>();
            // This is the only place that writes IsDatalogInfoReady. A count of 0 from the device,
            // or the reset in ClearDatalog, disables the read commands again.
            this.WhenAnyValue(x => x.TotalLog).Subscribe(log => { IsDatalogInfoReady = log > 0; });

            var messenger = Mvx.Resolve<IMvxMessenger>();
            // Runs on the main thread for every LevelLogMessage on the messenger, since Datalogs
            // is bound to the UI. The sender given to the message is not checked here.
            _token = messenger.SubscribeOnMainThread<LevelLogMessage>((msg) =>
            {
                // A Clear message empties both the table and the chart and carries no record, so
                // the handler stops there.
                if (msg.Clear)
                {
                    Datalogs.Clear();
                    ClearChart();
                    return;
                }
                // TimeStamp is taken as seconds after 1970-01-01. For example, 86400 gives
                // 1970-01-02 00:00, which UpdateAction later leaves off the chart because its year
                // is not above 2000.
                var time = new DateTime(1970, 1, 1) + TimeSpan.FromSeconds(msg.LogMeasure.TimeStamp);
                // If the record type does not match the product branch, no row is added, but the
                // record still reaches UpdateAction with this 0.
                float reading = 0;


                if (ProductId.IsCorrosion())
                {
                    if (msg.LogMeasure is CorrosionLog log)
                    {
                        // For corrosion, the chart plots the General value. Temp100 and Battery100
                        // are hundredths, so 2534 is passed to Metrics.C2F as 25.34, and a
                        // Battery100 of 362 shows as "3.62".
                        reading = log.General;
                        Datalogs.Add(new CorrosionLogItemViewModel
                        {
                            Index = (int)msg.LogMeasure.Index,
                            DateTimeString = time.ToString("MM/dd/yyyy HH:mm"),
                            Corrosion = reading.ToString("F3"),
                            Pitting = log.Localized.ToString("F2"),
                            Temperature = Metrics.C2F(log.Temp100 / 100f).ToString("F1"),
                            Battery = (log.Battery100 / 100f).ToString("F2")
                        });
                    }
                }
                else if (ProductId.IsLevelSensor())
                {
                    if (ProductId.IsSubmersibleLevelSensor())
                    {
                        if (msg.LogMeasure is LSP100Log log)
                        {
                            // Level is multiplied by 1000 before Mm2Inch. The result stays in
                            // inches for the chart, while the row text is converted to the user's
                            // length unit with that unit's decimal places.
                            reading = Metrics.Mm2Inch(log.Level * 1000);
                            var lengthReading = UnitViewModel.MetricUnit.FromInches(reading);
                            var volumeReading = Metrics.M3Gallon(log.Volume);
                            volumeReading = UnitViewModel.MetricUnit.FromGallons(volumeReading);

                            Datalogs.Add(new LevelLogItemViewModel
                            {
                                Index = (int)msg.LogMeasure.Index,
                                DateTimeString = time.ToString("MM/dd/yyyy HH:mm"),
                                Distance = lengthReading.ToString($"F{UnitViewModel.MetricUnit.LengthDecimal()}"),
                                Remaining = volumeReading.ToString($"F{UnitViewModel.MetricUnit.VolumeDecimal()}"),
                            });
                        }
                    }
                    else
                    {
                        if (msg.LogMeasure is LOG_Measure log)
                        {
                            // MeasureResult is divided by 1000 before Mm2Inch. As with LSP100
                            // records, the inch value goes to the chart and the converted text
                            // goes to the row.
                            reading = Metrics.Mm2Inch((float)log.MeasureResult / 1000);
                            var lengthReading = UnitViewModel.MetricUnit.FromInches(reading);
                            // The remaining volume is built from the gap between BucketMaxHeight
                            // and the measured distance. For example, a BucketMaxHeight of 2000
                            // and a MeasureResult of 500000 give (2000 - 500) / 1000 = 1.5; times
                            // a SectionArea of 2, that is 3.0 passed to M3Gallon.
                            var volumeReading = Metrics.M3Gallon(((log.BucketMaxHeight - (float)log.MeasureResult / 1000) / 1000) * log.SectionArea);
                            volumeReading = UnitViewModel.MetricUnit.FromGallons(volumeReading);

                            Datalogs.Add(new LevelLogItemViewModel
                            {
                                Index = (int)msg.LogMeasure.Index,
                                DateTimeString = time.ToString("MM/dd/yyyy HH:mm"),
                                Distance = lengthReading.ToString($"F{UnitViewModel.MetricUnit.LengthDecimal()}"),
                                Battery = (log.Battery / 10f).ToString("F1"),
                                Remaining = volumeReading.ToString($"F{UnitViewModel.MetricUnit.VolumeDecimal()}"),
                            });
                        }
                    }
                }

                // The chart reading is passed in inches and converted with FromInches inside
                // UpdateAction. This line is the
                // single place where every record, of any product type, reaches the chart.
                UpdateAction(new ProbeReading(ProductId, reading), time);
            });

            IsCorrosion = ProductId.IsCorrosion();
            IsLevel = ProductId.IsUltraSonicLevelSensor() || ProductId.IsSubmersibleLevelSensor();
            IsLevelLSP100 = ProductId.IsSubmersibleLevelSensor();

            EnterPassword = "";
        }

        private string _nativePathName;

        public string NativePathName
        {
            get => _nativePathName;
            protected set
            {
                if (string.Equals(_nativePathName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _nativePathName = value;
                RaisePropertyChanged(() => NativePathName);
            }
        }

        private string _shareTitle;

        public string ShareTitle
        {
            get => _shareTitle;
            protected set
            {
                if (string.Equals(_shareTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                _shareTitle = value;
                RaisePropertyChanged(() => ShareTitle);
            }
        }

        private bool _isCorrosion;

        public bool IsCorrosion
        {
            get { return _isCorrosion; }
            set
            {
                if (_isCorrosion == value)
                {
                    return;
                }

                _isCorrosion = value;
                RaisePropertyChanged(() => IsCorrosion);
            }
        }

        private bool _isLevel;

        public bool IsLevel
        {
            get { return _isLevel; }
            set
            {
                if (_isLevel == value)
                {
                    return;
                }

                _isLevel = value;
                RaisePropertyChanged(() => IsLevel);
            }
        }

        private bool _isLevelLSP100;

        public bool IsLevelLSP100
        {
            get { return _isLevelLSP100; }
            set
            {
                if (_isLevelLSP100 == value)
                {
                    return;
                }

                _isLevelLSP100 = value;
                RaisePropertyChanged(() => IsLevelLSP100);
            }
        }

        private string _enterPassword;

        public string EnterPassword
        {
            get => _enterPassword;
            set
            {
                if (string.Equals(_enterPassword, value, StringComparison.Ordinal))
                {
                    return;
                }

                _enterPassword = value;
                RaisePropertyChanged(() => EnterPassword);
            }
        }

        /// <summary>
        /// Converts an inch reading to the current unit, updates the Reading text and appends a
        /// chart point. It does nothing until CreateChartModel has set ChartModel.
        /// </summary>
        public override void UpdateAction(ProbeReading reading, DateTime time)
        {
            if (ChartModel == null)
            {
                return;
            }

            // The incoming value must be in inches. Every caller in this class passes inches, and
            // the value is converted exactly once, here.
            reading.Reading = UnitViewModel.MetricUnit.FromInches(reading.Reading);

            Reading = reading.Reading.ToString($"F{UnitViewModel.MetricUnit.LengthDecimal()}");

            // A NaN reading still updates the Reading text but is neither scaled, stored nor
            // plotted.
            if (!float.IsNaN(reading.Reading))
            {
                // A default time stands for "no timestamp" and is replaced with the current local
                // time.
                if (time == default(DateTime))
                {
                    time = DateTime.Now;
                }

                AutoScaleChart(DefaultAxis, reading.Reading, ref MaxReading, GetUpperRange());

                // Caps the history at 10000 points by dropping the oldest first. The drop happens
                // even when the new point is then filtered out by the year check.
                if (ProbeReadings.Count >= 10000)
                {
                    ProbeReadings.RemoveAt(0);
                }
                    

                // Points dated 2000 or earlier are not stored, so records with a zero or small
                // TimeStamp, which decode to 1970, change the axis scale but leave no point.
                if (time.Year > 2000)
                {
                    ProbeReadings.Add(new ReadingPoint{
                        Time = time,
                        ValueUnit = new ValueUnit(reading.Reading, UnitViewModel.MetricUnit) 
                    });
                }

                // Redrawing is posted to the main thread because record reads can call this from
                // other threads.
                Mvx.Resolve<IMvxMainThreadDispatcher>().RequestMainThreadAction(() =>
                {
                    ChartModel.InvalidatePlot(true);
                });
            }
        }

        /// <summary>
        /// Rewrites the Distance and Remaining text of level rows in the new unit. The loop treats
        /// UnitViewModel.MetricUnit as the unit the text is in now and newUnit as the target, so it
        /// runs ahead of the base call. Corrosion rows are left as they are.
        /// </summary>
        public override void OnMetricUnitMessage(MetricUnitViewModel vm, MetricUnit newUnit)
        {
            foreach (var logItem in Datalogs)
            {
                if (logItem is LevelLogItemViewModel model)
                {
                    // Text that does not parse as a float is left unchanged. For example, a
                    // Distance of "12.0" in inches becomes whatever newUnit.FromInchesToString(12)
                    // yields.
                    if (float.TryParse(model.Distance, out var oldDistance))
                    {
                        var inch = UnitViewModel.MetricUnit.ToInches(oldDistance);
                        model.Distance = newUnit.FromInchesToString(inch);
                    }
                    if (float.TryParse(model.Remaining, out var oldRemaining))
                    {
                        var gallon = UnitViewModel.MetricUnit.ToGallons(oldRemaining);
                        // Remaining goes to gallons and then to the new unit, with the new unit's
                        // volume decimal places.
                        model.Remaining = newUnit.FromGallons(gallon).ToString($"F{newUnit.VolumeDecimal()}");
                    } 
                }
            }

            base.OnMetricUnitMessage(vm, newUnit);
        }

        /// <summary>
        /// Refreshes the log info, then steps through ReadNum in chunks of at most five and reports
        /// the count and elapsed seconds in LogMessage. For example, a ReadNum of 12 steps 5, 5, 2
        /// and ends with start_idx at 12.
        /// </summary>
        private async Task ReadDatalogsTask()
        {
            await ReadDatalogInfoTask();
            uint num;
            var start = DateTime.Now;
            LogMessage = "";
            uint start_idx = 0;
            while (start_idx < ReadNum)
            {
                if ((ReadNum - start_idx) >= 5)
                    num = 5;
                else
                    num = ReadNum - start_idx;

                start_idx += num;
            }

            var delta = DateTime.Now - start;
            LogUtil.Info(string.Format(torsaTix.Core.Resources.Resources.LevelDatalogViewModel_Debug_TotalSeconds, delta.TotalSeconds));

            LogMessage += string.Format(torsaTix.Core.Resources.Resources.LevelDatalogViewModel_LogMessage, Environment.NewLine, start_idx, delta.TotalSeconds);
        }

        /// <summary>
        /// A null result leaves TotalLog and LogItemLength at their earlier values, so the read
        /// commands keep whatever state they had.
        /// </summary>
        private async Task ReadDatalogInfoTask()
        {
            var info = await DatalogMaster.ReadLevelLogInfor();
            
            if (info != null)
            {
                TotalLog = info.Count;
                LogItemLength = info.ItemLength;
            }
        }

        #region Reactive Properties

        private ReactiveCommand _readDatalogInfoCommand;

        public ReactiveCommand ReadDatalogInfoCommand
        {
            get => _readDatalogInfoCommand;
            set
            {
                if (Equals(_readDatalogInfoCommand, value))
                {
                    return;
                }

                _readDatalogInfoCommand = value;
                RaisePropertyChanged(() => ReadDatalogInfoCommand);
            }
        }

        private ReactiveCommand _readOverviewCommand;

        public ReactiveCommand ReadOverviewCommand
        {
            get => _readOverviewCommand;
            set
            {
                if (Equals(_readOverviewCommand, value))
                {
                    return;
                }

                _readOverviewCommand = value;
                RaisePropertyChanged(() => ReadOverviewCommand);
            }
        }

        private ReactiveCommand _readRecentCommand;

        public ReactiveCommand ReadRecentCommand
        {
            get => _readRecentCommand;
            set
            {
                if (Equals(_readRecentCommand, value))
                {
                    return;
                }

                _readRecentCommand = value;
                RaisePropertyChanged(() => ReadRecentCommand);
            }
        }

        private ReactiveCommand _readAllCommand;

        public ReactiveCommand ReadAllCommand
        {
            get => _readAllCommand;
            set
            {
                if (Equals(_readAllCommand, value))
                {
                    return;
                }

                _readAllCommand = value;
                RaisePropertyChanged(() => ReadAllCommand);
            }
        }

        private ReactiveCommand _clearDatalogCommand;

        public ReactiveCommand ClearDatalogCommand
        {
            get => _clearDatalogCommand;
            set
            {
                if (Equals(_clearDatalogCommand, value))
                {
                    return;
                }

                _clearDatalogCommand = value;
                RaisePropertyChanged(() => ClearDatalogCommand);
            }
        }

        private ReactiveCommand _shareCommand;

        public ReactiveCommand ShareCommand
        {
            get => _shareCommand;
            set
            {
                if (Equals(_shareCommand, value))
                {
                    return;
                }

                _shareCommand = value;
                RaisePropertyChanged(() => ShareCommand);
            }
        }

        private ReactiveCommand _readDatalogsCommand;

        public ReactiveCommand ReadDatalogsCommand
        {
            get => _readDatalogsCommand;
            set
            {
                if (Equals(_readDatalogsCommand, value))
                {
                    return;
                }

                _readDatalogsCommand = value;
                RaisePropertyChanged(() => ReadDatalogsCommand);
            }
        }

        /// <summary>
        /// Record count reported by the device. It sets the bounds for every read loop and decides
        /// IsDatalogInfoReady.
        /// </summary>
        private int _totalLog;

        public int TotalLog
        {
            get => _totalLog;
            set
            {
                if (_totalLog == value)
                {
                    return;
                }

                _totalLog = value;
                RaisePropertyChanged(() => TotalLog);
            }
        }

        private bool _isDatalogInfoReady;

        public bool IsDatalogInfoReady
        {
            get => _isDatalogInfoReady;
            set
            {
                if (_isDatalogInfoReady == value)
                {
                    return;
                }

                _isDatalogInfoReady = value;
                RaisePropertyChanged(() => IsDatalogInfoReady);
            }
        }

        private short _logItemLength;

        /// <summary>
        /// Record size reported by the device. Every ReadLevelLogs call passes it back.
        /// </summary>
        public short LogItemLength
        {
            get => _logItemLength;
            set
            {
                if (_logItemLength == value)
                {
                    return;
                }

                _logItemLength = value;
                RaisePropertyChanged(() => LogItemLength);
            }
        }

        private uint _startIndex;

        public uint StartIndex
        {
            get => _startIndex;
            set
            {
                if (_startIndex == value)
                {
                    return;
                }

                _startIndex = value;
                RaisePropertyChanged(() => StartIndex);
            }
        }

        private uint _readNum;

        /// <summary>
        /// Upper bound for the chunk loop in ReadDatalogsTask. Nothing in this class sets it above
        /// 0.
        /// </summary>
        public uint ReadNum
        {
            get => _readNum;
            set
            {
                if (_readNum == value)
                {
                    return;
                }

                _readNum = value;
                RaisePropertyChanged(() => ReadNum);
            }
        }

        private string _logMessage;

        public string LogMessage
        {
            get => _logMessage;
            set
            {
                if (string.Equals(_logMessage, value, StringComparison.Ordinal))
                {
                    return;
                }

                _logMessage = value;
                RaisePropertyChanged(() => LogMessage);
            }
        }

        private MvxObservableCollection<CorrosionLevelLogItemViewModel> _datalogs;

        /// <summary>
        /// Table rows, added only by the message handler. The CSV writers and the unit conversion
        /// read them in insertion order. The setter compares the new value through the getter
        /// before replacing it.
        /// </summary>
        public MvxObservableCollection<CorrosionLevelLogItemViewModel> Datalogs
        {
            get => _datalogs;
            set
            {
                if (Equals(Datalogs, value))
                {
                    return;
                }

                _datalogs = value;
                RaisePropertyChanged(() => Datalogs);
            }
        }

        #endregion

        /// <summary>
        /// Samples up to 100 records spread evenly from index TotalLog down to index 1, one record
        /// per request, after clearing the table and chart. Exceptions are left to the caller.
        /// </summary>
        public async Task ReadOverviewDatalog(IProgressDialog progress)
        {
            if (TotalLog <= 0)
            {
                return;
            }

            var messenger = Mvx.Resolve<IMvxMessenger>();
            messenger.Publish(new LevelLogMessage(this) { Clear = true });

            var total_request = 100; // 100 data
            var total = total_request;
            float interval = 1;

            // With 100 or fewer records, each index from TotalLog down to 1 is read once. Above
            // that, the step grows: TotalLog 250 gives an interval of 2.5.
            if (TotalLog <= total_request)
                total = TotalLog;
            else
                interval = (float)TotalLog / total_request;

            int index = 1;

            for (int i = 0; i < total; i++)
            {
                // The index is truncated. With TotalLog 250, i = 1 gives 247 and i = 99 gives 2.
                // The clamp stops any step from going below index 1.
                index = (int)(TotalLog - i * interval);
                if (index < 1)
                {
                    index = 1;
                }

                var measures = await DatalogMaster.ReadLevelLogs(index, 1, LogItemLength, TotalLog);

                // Integer progress, so the sampling loop reports 0 to 99 and the final line sets
                // 100.
                progress.PercentComplete = i * 100 / total;

                foreach (var measure in measures)
                {
                    messenger.Publish(new LevelLogMessage(this) { LogMeasure = measure });
                }
            }

            // When the last sample did not reach index 1, as with the 2 above, index 1 is fetched
            // separately so the sample always includes that end of the log.
            if (index != 1)
            {
                var measures = await DatalogMaster.ReadLevelLogs(1, 1, LogItemLength, TotalLog);
                foreach (var measure in measures)
                {
                    messenger.Publish(new LevelLogMessage(this) { LogMeasure = measure });
                }
            }
            progress.PercentComplete = 100;
            ShareEnabled = true;
        }

        /// <summary>
        /// Reads the last min(100, TotalLog) records as one continuous run. With 500 records it
        /// reads 100; with 40 it reads all 40.
        /// </summary>
        public async Task ReadRecentDatalog(IProgressDialog progress)
        {
            if (TotalLog <= 0)
            {
                return;
            }
                
            var recent = 100;
            int total = recent;
            if (TotalLog <= recent)
            {
                total = TotalLog;
            }              
            await ReadContinueDatalog(progress, total);
        }

        /// <summary>
        /// The using declaration closes the progress dialog when the read ends. Unlike the overview
        /// task, this one does not catch exceptions.
        /// </summary>
        protected async Task ReadAllTask()
        {
            var dialogs = Mvx.Resolve<IUserDialogs>();
            using var progress = dialogs.Progress(torsaTix.Core.Resources.Resources.LevelDatalogViewModel_Dialog_ReadingAllDatalog);
            await ReadAllDatalog(progress);
        }

        public async Task ReadAllDatalog(IProgressDialog progress)
        {
            if (TotalLog <= 0)            
                return;            

            var total = TotalLog;
            await ReadContinueDatalog(progress, total);
		}

        /// <summary>
        /// Clears the table and chart, then reads total records in batches of five, counting down
        /// from index total, and publishes each record. A third empty batch ends the read with a
        /// failure alert.
        /// </summary>
        private async Task ReadContinueDatalog(IProgressDialog progress, int total)
        {
            int timeOutCount = 0;
            var messenger = Mvx.Resolve<IMvxMessenger>();
            messenger.Publish(new LevelLogMessage(this) { Clear = true }); // Clear old datalog record

            for (int i = 0; i < total; i += 5)
            {
                // start_index is an offset back from the newest record (1 is the newest), so the
                // recent read with total 100 and TotalLog 500 asks for the newest 100.
                var start_index = total - i;

                if (start_index > 0)
                {
                    // The final batch is shortened to what remains. For total 12, the batches
                    // start at 12, 7 and 2, with sizes 5, 5 and 2.
                    int amount = 5;
                    if (start_index < 5)
                    {
                        amount = start_index;
                    }
                    var measures = await DatalogMaster.ReadLevelLogs(start_index, amount, LogItemLength, TotalLog);

                    // The empty-batch counter is never reset, so three empty batches anywhere in
                    // the run, not only in a row, end it.
                    if (measures.Count == 0)
                    {
                        timeOutCount++;
                    }
                    if (timeOutCount >= 3)
                    {
                        await Mvx.Resolve<IUserDialogs>().AlertAsync(Resources.Resources.G_ReadLog_Fail, Resources.Resources.G_ReadDatalog);
                        // The early exit still enables sharing, so the records read before the
                        // failure can be exported. The progress is not set to 100.
                        ShareEnabled = true;
                        return;
                    }
                    progress.PercentComplete = i * 100 / total;

                    foreach (var measure in measures)
                    {
                        messenger.Publish(new LevelLogMessage(this) { LogMeasure = measure });
                    }
                }
            }
            progress.PercentComplete = 100;
            ShareEnabled = true;
        }

        /// <summary>
        /// Clears the local table and chart first, then asks the device to clear. It returns the
        /// device result.
        /// </summary>
        public async Task<bool> ClearDatalog()
        {
            Mvx.Resolve<IMvxMessenger>().Publish(new LevelLogMessage(this) { Clear = true });
            var r = await DatalogMaster.ClearDatalog();
            // TotalLog is reset whatever the device returned, which turns IsDatalogInfoReady off
            // and so disables the read commands until the info is read again.
            TotalLog = 0;
            ShareEnabled = false;
            return r;
        }

        /// <summary>
        /// Starts from the base chart, shows dates as month/day, and titles the chart by product
        /// type. IsLevel covers ultrasonic and submersible sensors; any other product gets the
        /// corrosion titles.
        /// </summary>
        public override PlotModel CreateChartModel()
        {
            var chartModel = base.CreateChartModel();

            foreach (var axis in chartModel.Axes)
            {
                if(axis is DateTimeAxis dateTimeAxis)
                {
                    dateTimeAxis.StringFormat = "MM/dd";
                }
            }

            if (IsLevel)
            {
                if (ProductId.IsSubmersibleLevelSensor())
                {
                    chartModel.Title = Resources.Resources.G_Level;
                    DefaultAxis.Title = Resources.Resources.G_Level;
                }
                else
                {
                    chartModel.Title = Resources.Resources.LevelReadingViewModel_Chart_TitleDistance;
                    DefaultAxis.Title = Resources.Resources.G_Distance;
                }
                
            }
            else
            {
                chartModel.Title = Resources.Resources.CorrosionDatalogViewModel_ChartTitle;
                DefaultAxis.Title = Resources.Resources.CorrosionDatalogViewModel_DefaultAxisTitle;
            }

            // Storing the model here is what lets UpdateAction start plotting, since it returns
            // early while ChartModel is null.
            ChartModel = chartModel;
            return chartModel;
        }

        /// <summary>
        /// Any exception from the overview read is written to the console and dropped. The using
        /// declaration still closes the progress dialog.
        /// </summary>
        protected async Task ReadOverviewTask()
        {
            var dialogs = Mvx.Resolve<IUserDialogs>();
            using var progress = dialogs.Progress(Resources.Resources.LevelDatalogViewModel_Dialog_ReadingDatalog);
			try
			{
                await ReadOverviewDatalog(progress);
			}
			catch (Exception ex)
            {
                Console.WriteLine(ex);
			}
		}

        protected async Task ReadRecentTask()
        {
            var dialogs = Mvx.Resolve<IUserDialogs>();
            using var progress = dialogs.Progress(Resources.Resources.LevelDatalogViewModel_Dialog_ReadingDatalog);
            await ReadRecentDatalog(progress);
		}

        /// <summary>
        /// The device log is cleared only after the user confirms. Cancelling changes nothing.
        /// </summary>
        protected async Task ClearDatalogTask()
        {
            var message = Resources.Resources.LevelDatalogViewModel_Dialog_ConfirmClearLog;
            if(await Mvx.Resolve<IUserDialogs>().ConfirmAsync(message, Resources.Resources.LevelDatalogViewModel_Dialog_ComfirmClearLogHeader))
			{
                await ClearDatalog();
            }
        }

        /// <summary>
        /// Writes GetCsvString's text to ProductId-yyyy-MM-dd.csv in the documents folder, so
        /// exports on the same day use the same name. NativePathName and ShareTitle are set before
        /// the write, for ShareCommand to use.
        /// </summary>
        public void WriteRecordsFile()
        {
            try
            {
                var fileStore = Mvx.IoCProvider.Resolve<IMvxFileStore>();
                var addName = $"{ProductId}-{DateTime.Now.ToString("yyyy-MM-dd")}.csv";

                var path = System.Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "/" + addName;

                NativePathName = fileStore.NativePath(path);
                ShareTitle = torsaTix.Core.Resources.Resources.LevelDatalogViewModel_WriteFile_SharetTitle;
                var records = GetCsvString();                
                fileStore.WriteFile(path, records);
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown, so ShareCommand carries on to the share
                // request.
                LogUtil.Info(ex);
            }
        }

        /// <summary>
        /// Writes the datalog records to a CSV file
        /// </summary>
        /// <param name="csvFileName">CSV file name.</param>
        public void WriteCsvFile(string csvFileName)
        {
            // Writes the same columns as GetCsvString through CsvHelper, which quotes fields as
            // needed. The header is written by hand, hence HasHeaderRecord = false.
            var fileStore = Mvx.IoCProvider.Resolve<IMvxFileStore>();

            fileStore.EnsureFolderExists("torsaTix");
            fileStore.WriteFile(csvFileName,
             (stream) =>
             {
                 using (var sw = new StreamWriter(stream))
                 {
                     var csvWriter = new CsvWriter(sw, new CsvConfiguration(CultureInfo.CurrentCulture) { HasHeaderRecord = false });
                     csvWriter.WriteField(torsaTix.Core.Resources.Resources.G_NOIDX);
                     csvWriter.WriteField(torsaTix.Core.Resources.Resources.ProbeChartViewModel_ChartxAxisTitle);
                     if (ProductId.IsLevelSensor())
                     {
                         if (!ProductId.IsSubmersibleLevelSensor())
                         {
                             csvWriter.WriteField(string.Format(torsaTix.Core.Resources.Resources.LevelDatalogViewModel_WirteCsv_F_Distance, UnitViewModel.LengthUnit));
                             csvWriter.WriteField(string.Format(torsaTix.Core.Resources.Resources.LevelDatalogViewModel_WirteCsv_F_Volume, UnitViewModel.VolumeUnit));
                             csvWriter.WriteField(torsaTix.Core.Resources.Resources.LevelDatalogViewModel_WirteCsv_F_Battery);
						}
						else
						{
                            csvWriter.WriteField(string.Format(torsaTix.Core.Resources.Resources.LevelDatalogViewModel_WirteCsv_F_Level, UnitViewModel.LengthUnit));
                            csvWriter.WriteField(string.Format(torsaTix.Core.Resources.Resources.LevelDatalogViewModel_WirteCsv_F_Volume, UnitViewModel.VolumeUnit));
                        }
                     }
                     else if (ProductId.IsCorrosion())
                     {
                         csvWriter.WriteField(torsaTix.Core.Resources.Resources.CorrosionDatalogViewModel_DefaultAxisTitle);
                         csvWriter.WriteField(torsaTix.Core.Resources.Resources.G_Pitting);
                         csvWriter.WriteField(torsaTix.Core.Resources.Resources.G_Temperature);
                         csvWriter.WriteField(torsaTix.Core.Resources.Resources.LevelDatalogViewModel_WirteCsv_F_Battery);
                     }
                     csvWriter.NextRecord();

                     // Each row starts with Index and DateTimeString and ends with Battery.
                     // Ultrasonic and submersible rows add Distance and Remaining, and corrosion
                     // rows add corrosion, pitting and temperature.
                     foreach (var item in Datalogs)
                     {
                         csvWriter.WriteField(item.Index);
                         csvWriter.WriteField(item.DateTimeString);
                         if (ProductId.IsUltraSonicLevelSensor())
                         {
                             if (item is LevelLogItemViewModel lamItem)
                             {
                                 csvWriter.WriteField(lamItem.Distance);
                                 csvWriter.WriteField(lamItem.Remaining);                               
                             }
                         }
                         if (ProductId.IsSubmersibleLevelSensor())
                         {
                             if (item is LevelLogItemViewModel lamItem)
                             {
                                 csvWriter.WriteField(lamItem.Distance);
                                 csvWriter.WriteField(lamItem.Remaining);
                             }
                         }
                         else if (ProductId.IsCorrosion())
                         {
                             if (item is CorrosionLogItemViewModel corrosionItem)
                             {
                                 csvWriter.WriteField(corrosionItem.Corrosion);
                                 csvWriter.WriteField(corrosionItem.Pitting);
                                 csvWriter.WriteField(corrosionItem.Temperature);
                             }
                         }
                         csvWriter.WriteField(item.Battery);
                         csvWriter.NextRecord();
                     }
                 }
             });
        }

        /// <summary>
        /// Quotes a value only if it contains a comma, double quote, CR or LF, and doubles any
        /// quotes inside. For example, 1,5 becomes "1,5" and a"b becomes "a""b". Null becomes an
        /// empty field.
        /// </summary>
        private static string CsvField(object value)
        {
            var text = Convert.ToString(value) ?? "";
            if (text.IndexOfAny(new[] { ',', '"', '\n', '\r' }) < 0)
            {
                return text;
            }
            return "\"" + text.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// Fields are joined with commas, and record values containing a comma or a decimal
        /// comma are quoted so they keep their column.
        /// </summary>
        public string GetCsvString()
        {
            // Every header and record field is followed by a comma, so each line ends with a
            // trailing comma before the "\n".
            string result = "";
            result += torsaTix.Core.Resources.Resources.G_NOIDX + ",";
            result += torsaTix.Core.Resources.Resources.ProbeChartViewModel_ChartxAxisTitle + ",";
            if (ProductId.IsLevelSensor())
            {
                if (!ProductId.IsSubmersibleLevelSensor())
                {
                    result += string.Format(string.Format(torsaTix.Core.Resources.Resources.LevelDatalogViewModel_WirteCsv_F_Distance, UnitViewModel.LengthUnit)) + ",";
                    result += string.Format(string.Format(torsaTix.Core.Resources.Resources.LevelDatalogViewModel_WirteCsv_F_Volume, UnitViewModel.VolumeUnit)) + ",";
                    result += torsaTix.Core.Resources.Resources.G_Battery_Full + ",";
                }
                else 
                {
                    result += string.Format(string.Format(torsaTix.Core.Resources.Resources.LevelDatalogViewModel_WirteCsv_F_Level, UnitViewModel.LengthUnit)) + ",";
                    result += string.Format(string.Format(torsaTix.Core.Resources.Resources.LevelDatalogViewModel_WirteCsv_F_Volume, UnitViewModel.VolumeUnit)) + ",";
                }
            }
            else if (ProductId.IsCorrosion())
            {
                result += torsaTix.Core.Resources.Resources.CorrosionDatalogViewModel_DefaultAxisTitle + ",";
                result += torsaTix.Core.Resources.Resources.G_Pitting + ",";
                result += torsaTix.Core.Resources.Resources.G_Temperature + ",";
                result += torsaTix.Core.Resources.Resources.LevelDatalogViewModel_WirteCsv_F_Battery + ",";
            }
            result += "\n";

            foreach (var item in Datalogs)
            {
                // Index and DateTimeString are added without CsvField. Values from CsvField can be
                // quoted, but these two never are.
                result += item.Index + ",";
                result += item.DateTimeString + ",";
                // An ultrasonic product matches only this first branch, because the following
                // if/else if tests only for submersible and corrosion products.
                if (ProductId.IsUltraSonicLevelSensor())
                {
                    if (item is LevelLogItemViewModel lamItem)
                    {
                        result += CsvField(lamItem.Distance) + ",";
                        result += CsvField(lamItem.Remaining) + ",";
                    }
                }
                if (ProductId.IsSubmersibleLevelSensor())
                {
                    if (item is LevelLogItemViewModel lamItem)
                    {
                        result += CsvField(lamItem.Distance) + ",";
                        result += CsvField(lamItem.Remaining) + ",";
                    }
                }
                else if (ProductId.IsCorrosion())
                {
                    if (item is CorrosionLogItemViewModel corrosionItem)
                    {
                        result += CsvField(corrosionItem.Corrosion) + ",";
                        result += CsvField(corrosionItem.Pitting) + ",";
                        result += CsvField(corrosionItem.Temperature) + ",";
                    }
                }
                // Battery closes every record whatever the product, even where the header has no
                // battery column.
                result += CsvField(item.Battery) + ",";
                result += "\n";
            }            
            return result;
        }
    }
}
