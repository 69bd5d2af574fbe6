/*
 * Drives a level-sensor diagnosis tab: it reads diagnostic Modbus registers through a BLE master
 * into bindable string properties and two fixed-size row collections, runs a power-table scan by
 * writing control registers and polling a progress register, and streams raw waveform bytes into
 * three OxyPlot line series. Each device operation turns periodic value reading off first and
 * turns it back on in a finally block, so a failed read never leaves it off. The collected values
 * and the plotted points are then flattened by GetCsvString into a CSV file that the share flow
 * writes and hands to the platform share sheet.
 */
using System.Threading.Tasks;


using MvvmCross;
using torsaTix.Modbus;
using Acr.UserDialogs;
using torsaTix.Model;
using Plugin.BLE.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System.IO;
using ReactiveUI;
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Axes;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Collections.ObjectModel;

namespace torsaTix.Core.ViewModels.Level
{
    /// <summary>
    /// AllMembers keeps every member through linking, which matters because the view reaches these
    /// properties and commands only by name through bindings.
    /// </summary>
    [MvvmCross.PreserveAttribute(AllMembers = true)]
    public class LevelDiagnosisViewModel : ProbeTabViewModel
    {
        /// <summary>
        /// Starts true in the constructor; nothing else in this class changes it.
        /// </summary>
        private bool isPowerScanEnabled;
        private string distanceCm;
        private string fusionCm;
        private string errorAlarm;
        private string power;
        private string peakCount;
        private string endIndexPower;
        private string isDivede2;
        private string errorCode;
        private string mapi;
        private string wsspi;
        private string swVersion;
        /// <summary>
        /// Five peak rows and fifteen power rows are created in the constructor and later written
        /// in place by index, so the view binds to stable row objects.
        /// </summary>
        private ObservableCollection<StringBingArray> peaks;
        private ObservableCollection<StringBingArray> powerTable;
        private ReactiveCommand getDiagnosisDataCommand;
        private ReactiveCommand scanPowerTableCommand;
        private ReactiveCommand readWaveCommand;
        private ReactiveCommand readFullWaveCommand;
        private ReactiveCommand readWaveCommandMobile;
        private ReactiveCommand readFullWaveCommandMobile;
        private ReactiveCommand shareCommand;
        /// <summary>
        /// Same instance that is passed to the base constructor, kept here with its level-specific
        /// type so the register, stream and heartbeat members can be reached.
        /// </summary>
        private LevelModbusBleMaster LevelMaster;
        private PlotModel waveChartModel;
        /// <summary>
        /// These three series and three axes are built once and reused; each wave read clears and
        /// refills their points instead of creating new objects.
        /// </summary>
        private LineSeries WaveLineSeries;
        private LineSeries EnvelopeLineSeries;
        private LineSeries ToFLineSeries;
        /// <summary>
        /// Each series picks its vertical axis by matching its YAxisKey to an axis Key, and both
        /// sides use the same resource strings, so renaming one resource moves both together.
        /// </summary>
        private LinearAxis XAxis;
        private LinearAxis LeftYAxis;
        private LinearAxis RightYAxis;
        private string nativePathName;
        private string shareTitle;
        /// <summary>
        /// Progress of the power scan, as a 0–1 fraction, an integer percent and a display string,
        /// all written together on every poll.
        /// </summary>
        private float adjustProgessPercent;
        private int adjustProgess;
        private string adjustProgessStr;
        /// <summary>
        /// Progress of a wave read; the string form is computed from the integer, so it has no
        /// field of its own.
        /// </summary>
        private int readWaveProgess;
        private float readWaveProgessPercent;
        /// <summary>
        /// Holds the raw bytes of one wave read. It is cleared before each read and stays filled
        /// afterwards, and it is read by byte index when the chart is filled.
        /// </summary>
        private List<byte> WaveByteBuffer;

        /// <summary>
        /// Every scalar setter below returns early when the value is unchanged, using ordinal
        /// comparison for strings, so a property change is raised only on a real change.
        /// </summary>
        public bool IsPowerScanEnabled { get => isPowerScanEnabled; set { if (isPowerScanEnabled == value) return; isPowerScanEnabled = value; RaisePropertyChanged(() => IsPowerScanEnabled); } }
        public string Distance_CM { get => distanceCm; set { if (String.Equals(distanceCm, value, StringComparison.Ordinal)) return; distanceCm = value; RaisePropertyChanged(() => Distance_CM); } }
        public string Fusion_CM { get => fusionCm; set { if (String.Equals(fusionCm, value, StringComparison.Ordinal)) return; fusionCm = value; RaisePropertyChanged(() => Fusion_CM); } }
        public string ErrorAlarm { get => errorAlarm; set { if (String.Equals(errorAlarm, value, StringComparison.Ordinal)) return; errorAlarm = value; RaisePropertyChanged(() => ErrorAlarm); } }
        public string Power { get => power; set { if (String.Equals(power, value, StringComparison.Ordinal)) return; power = value; RaisePropertyChanged(() => Power); } }
        public string PeakCount { get => peakCount; set { if (String.Equals(peakCount, value, StringComparison.Ordinal)) return; peakCount = value; RaisePropertyChanged(() => PeakCount); } }
        public string EndIndexPower { get => endIndexPower; set { if (String.Equals(endIndexPower, value, StringComparison.Ordinal)) return; endIndexPower = value; RaisePropertyChanged(() => EndIndexPower); } }
        public string IsDivede2 { get => isDivede2; set { if (String.Equals(isDivede2, value, StringComparison.Ordinal)) return; isDivede2 = value; RaisePropertyChanged(() => IsDivede2); } }
        public string ErrorCode { get => errorCode; set { if (String.Equals(errorCode, value, StringComparison.Ordinal)) return; errorCode = value; RaisePropertyChanged(() => ErrorCode); } }
        public string MAPI { get => mapi; set { if (String.Equals(mapi, value, StringComparison.Ordinal)) return; mapi = value; RaisePropertyChanged(() => MAPI); } }
        public string WSSPI { get => wsspi; set { if (String.Equals(wsspi, value, StringComparison.Ordinal)) return; wsspi = value; RaisePropertyChanged(() => WSSPI); } }
        public string SWVersion { get => swVersion; set { if (String.Equals(swVersion, value, StringComparison.Ordinal)) return; swVersion = value; RaisePropertyChanged(() => SWVersion); } }

        /// <summary>
        /// ObservableCollection does not override Equals, so these checks compare references;
        /// replacing a collection raises a change, but editing rows in place does not.
        /// </summary>
        public ObservableCollection<StringBingArray> Peaks { get => peaks; set { if (Equals(Peaks, value)) return; peaks = value; RaisePropertyChanged(() => Peaks); } }
        public ObservableCollection<StringBingArray> PowerTable { get => powerTable; set { if (Equals(PowerTable, value)) return; powerTable = value; RaisePropertyChanged(() => PowerTable); } }
        public ReactiveCommand GetDiagnosisDataCommand { get => getDiagnosisDataCommand; protected set { if (Equals(getDiagnosisDataCommand, value)) return; getDiagnosisDataCommand = value; RaisePropertyChanged(() => GetDiagnosisDataCommand); } }
        public ReactiveCommand ScanPowerTableCommand { get => scanPowerTableCommand; protected set { if (Equals(scanPowerTableCommand, value)) return; scanPowerTableCommand = value; RaisePropertyChanged(() => ScanPowerTableCommand); } }
        public ReactiveCommand ReadWaveCommand { get => readWaveCommand; protected set { if (Equals(readWaveCommand, value)) return; readWaveCommand = value; RaisePropertyChanged(() => ReadWaveCommand); } }
        public ReactiveCommand ReadFullWaveCommand { get => readFullWaveCommand; protected set { if (Equals(readFullWaveCommand, value)) return; readFullWaveCommand = value; RaisePropertyChanged(() => ReadFullWaveCommand); } }
        public ReactiveCommand ReadWaveCommandMobile { get => readWaveCommandMobile; protected set { if (Equals(readWaveCommandMobile, value)) return; readWaveCommandMobile = value; RaisePropertyChanged(() => ReadWaveCommandMobile); } }
        public ReactiveCommand ReadFullWaveCommandMobile { get => readFullWaveCommandMobile; protected set { if (Equals(readFullWaveCommandMobile, value)) return; readFullWaveCommandMobile = value; RaisePropertyChanged(() => ReadFullWaveCommandMobile); } }
        public ReactiveCommand ShareCommand { get => shareCommand; protected set { if (Equals(shareCommand, value)) return; shareCommand = value; RaisePropertyChanged(() => ShareCommand); } }
        public PlotModel WaveChartModel { get => waveChartModel; set { if (Equals(waveChartModel, value)) return; waveChartModel = value; RaisePropertyChanged(() => WaveChartModel); } }
        public string NativePathName { get => nativePathName; protected set { if (String.Equals(nativePathName, value, StringComparison.Ordinal)) return; nativePathName = value; RaisePropertyChanged(() => NativePathName); } }
        public string ShareTitle { get => shareTitle; protected set { if (String.Equals(shareTitle, value, StringComparison.Ordinal)) return; shareTitle = value; RaisePropertyChanged(() => ShareTitle); } }

        #region Constructor
        /// <summary>
        /// The third argument to the base constructor is passed as true; its meaning lies in the
        /// base class.
        /// </summary>
        public LevelDiagnosisViewModel(LevelModbusBleMaster master, DevicePageParameter param)
            : base(master, param, true)
        {
            peaks = new ObservableCollection<StringBingArray>();
            powerTable = new ObservableCollection<StringBingArray>();
            // Ultrasonic samples and the envelope are drawn against the left ADC axis, and the ToF
            // trace against the right axis.
            WaveLineSeries = new LineSeries
            {
                Title = Resources.Resources.LevelDiagnosisViewModel_Ultrasonic_Wave,
                LineStyle = LineStyle.Automatic,
                Color = OxyColors.Blue,
                YAxisKey = Resources.Resources.LevelDiagnosisViewModel_ADC
            };
            EnvelopeLineSeries = new LineSeries
            {
                Title = Resources.Resources.LevelDiagnosisViewModel_Envelope_Wave,
                LineStyle = LineStyle.Automatic,
                Color = OxyColors.Yellow,
                YAxisKey = Resources.Resources.LevelDiagnosisViewModel_ADC
            };
            ToFLineSeries = new LineSeries
            {
                Title = Resources.Resources.LevelDiagnosisViewModel_TOF_Wave,
                LineStyle = LineStyle.Automatic,
                Color = OxyColors.Red,
                YAxisKey = Resources.Resources.LevelDiagnosisViewModel_TOF
            };
            XAxis = new LinearAxis
            {
                Title = Resources.Resources.LevelDiagnosisViewModel_Index,
                Position = AxisPosition.Bottom
            };
            // The fixed 0–270 range fits the byte-valued samples (0–255) with some headroom; the
            // axis does not rescale itself to the data.
            LeftYAxis = new LinearAxis
            {
                Title = Resources.Resources.LevelDiagnosisViewModel_ADC,
                Key = Resources.Resources.LevelDiagnosisViewModel_ADC,
                Minimum = 0,
                Maximum = 270,
                Position = AxisPosition.Left
            };
            // The right axis is fixed at 0–1.1, so ToF values are drawn as if they lie near 0–1;
            // larger byte values would fall off the top.
            RightYAxis = new LinearAxis
            {
                Title = Resources.Resources.LevelDiagnosisViewModel_TOF,
                Key = Resources.Resources.LevelDiagnosisViewModel_TOF,
                Minimum = 0,
                Maximum = 1.1,
                Position = AxisPosition.Right
            };
            adjustProgessStr = "0%";
            WaveByteBuffer = new List<byte>();

            this.Header = Resources.Resources.ProbeDiagnosisViewModel_Header;
            SWVersion = param.FwVersion;
            this.LevelMaster = master;
            IsPowerScanEnabled = true;
            GetDiagnosisDataCommand = ReactiveCommand.CreateFromTask(GetDiagnosisAsync);
            ScanPowerTableCommand = ReactiveCommand.CreateFromTask(ScanPowerTableAsync);
            ReadWaveCommand = ReactiveCommand.CreateFromTask(ReadWaveAsync);
            ReadFullWaveCommand = ReactiveCommand.CreateFromTask(ReadWaveFullAsync);
            ReadWaveCommandMobile = ReactiveCommand.CreateFromTask(ReadWaveAsyncMobile);
            ReadFullWaveCommandMobile = ReactiveCommand.CreateFromTask(ReadWaveFullAsyncMobile);
            // Exactly 5 peak rows and 15 power rows must exist before GetDiagnosisAsync runs,
            // because it writes Peaks[0..4] and PowerTable[0..14] by index without adding rows.
            for (int i = 0; i < 5; i++)
            {
                Peaks.Add(new StringBingArray());
            }
            for (int i = 0; i < 15; i++)
            {
                PowerTable.Add(new StringBingArray());
            }
            // The chart starts with all three series attached; a full-wave read later leaves only
            // the wave series attached.
            WaveChartModel = new PlotModel();
            WaveChartModel.Series.Add(WaveLineSeries);
            WaveChartModel.Series.Add(EnvelopeLineSeries);
            WaveChartModel.Series.Add(ToFLineSeries);
            WaveChartModel.Axes.Add(XAxis);
            WaveChartModel.Axes.Add(LeftYAxis);
            WaveChartModel.Axes.Add(RightYAxis);

            // Runs the same permission, write and share flow as ExportCSV, built inline as a
            // command.
            ShareCommand = ReactiveCommand.Create<Task>(async () =>
            {
                IUserDialogs userDialogs = Mvx.Resolve<IUserDialogs>();
                // When storage permission is not granted, a rationale alert is shown only if the
                // platform asks for one, and then permission is requested. The status is replaced
                // only when the result dictionary holds a storage entry; otherwise the earlier
                // status is kept.
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
                if (status != PermissionStatus.Granted)
                {
                    if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Storage))
                        await userDialogs.AlertAsync(
                            Resources.Resources.SpDatalogFileXFViewModel_Alert_AcessText,
                            Resources.Resources.SpDatalogFileXFViewModel_Alert_AcessTitle,
                            Resources.Resources.G_OK);

                    var result = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Storage);
                    if (result.ContainsKey(Permission.Storage))
                        status = result[Permission.Storage];
                }
                if (status == PermissionStatus.Granted)
                {
                    try
                    {
                        var service = MvvmCross.Mvx.IoCProvider.Resolve<MvvmCross.Plugin.File.IMvxFileStore>();
                        // The file name joins ProductId with the current local date.
                        string setFileName = $"{ProductId}-{DateTime.Now.ToString("yyyy-MM-dd")}.csv";
                        string firstPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "/" + setFileName;
                        // NativePathName is set before the write so the share request and the
                        // toast can use the platform path.
                        this.NativePathName = service.NativePath(firstPath);
                        this.ShareTitle = Resources.Resources.LevelDatalogViewModel_WriteFile_SharetTitle;
                        string csvdata = GetCsvString();
                        service.WriteFile(firstPath, csvdata);
                    }
                    catch (Exception ex)
                    {
                        LogUtil.Info(ex);
                    }
                    var shareFileRequest = new Xamarin.Essentials.ShareFileRequest
                    {
                        Title = this.ShareTitle,
                        File = new Xamarin.Essentials.ShareFile(this.NativePathName)
                    };

                    // share
                    Xamarin.Essentials.Share.RequestAsync(shareFileRequest);

                    // The export toast is shown only when isiOS is false.
                    if (!isiOS)
                    {
                        userDialogs.Toast(string.Format(Resources.Resources.LevelDatalogViewModel_Toast_DataExport, this.NativePathName));

                    }
                }
                else
                {
                    // Unknown status gets no denial alert; any other non-granted status does.
                    if (status != PermissionStatus.Unknown)
                        await userDialogs.AlertAsync(Resources.Resources.LevelDatalogViewModel_Dialog_AccessDenied, Resources.Resources.LevelDatalogViewModel_Dialog_AccessDeniedHeader, Resources.Resources.G_OK);
                }
            });


        }
        #endregion
        /// <summary>
        /// Joins two 16-bit registers into one 32-bit value, with the word at offset as the low
        /// half and the next word as the high half. BitConverter uses the machine byte order, so on
        /// a little-endian device {0x1234, 0x0001} becomes 0x00011234 = 70196.
        /// </summary>
        private uint IntArray2UInt32(ushort[] x, int offset)
        {
            byte[] b = System.BitConverter.GetBytes(x[offset]);
            byte[] b2 = System.BitConverter.GetBytes(x[offset + 1]);
            return System.BitConverter.ToUInt32(new byte[] { b[0], b[1], b2[0], b2[1] }, 0);
        }
        public async Task GetDiagnosisAsync()
        {

            // Periodic reading is turned off while these requests run and turned back on in
            // finally, even if a read throws part-way.
            ToggleDeviceValueReading(false);
            try
            {
                var distances = await LevelMaster.ReadMultipleRegisters(43000, 2);

                //Uint32 = distance
                Distance_CM = (IntArray2UInt32(distances, 0) / 10000.0).ToString("F1");
                // This block of 22 registers is split by position: words 0–14 fill the power rows,
                // 15 is Power, 16 is PeakCount and 17–21 fill the five peak rows.
                var powerTable = await LevelMaster.ReadMultipleRegisters(43060, 22);
                for (int i = 0; i < 15; i++)
                {
                    PowerTable[i].Value = powerTable[i].ToString();
                }
                Power = powerTable[15].ToString();
                PeakCount = powerTable[16].ToString();
                for (int i = 0; i < 5; i++)
                {
                    Peaks[i].Value = powerTable[i + 17].ToString();
                }
                // Peak rows beyond the reported count are blanked. With PeakCount 2, Peaks[2],
                // Peaks[3] and Peaks[4] become empty, and a count of 5 or more leaves all five
                // rows as read.
                if (powerTable[16] < 5)
                {
                    for (int i = (int)powerTable[16]; i < 5; i++)
                        Peaks[i].Value = "";
                }
                var endIndex = await LevelMaster.ReadMultipleRegisters(43083, 1);
                EndIndexPower = endIndex[0].ToString();
                var isDivide2Regs = await LevelMaster.ReadMultipleRegisters(43088, 1);
                IsDivede2 = isDivide2Regs[0].ToString();
                // This value is read through the float reader, unlike the others, and is shown
                // with one decimal.
                var fusioncm = await LevelMaster.ReadMultipleFloats(43091, 1);
                Fusion_CM = fusioncm[0].ToString("F1");
                // Four consecutive registers are mapped in order to ErrorAlarm, ErrorCode, MAPI
                // and WSSPI.
                var errors = await LevelMaster.ReadMultipleRegisters(43095, 4);
                ErrorAlarm = errors[0].ToString();
                ErrorCode = errors[1].ToString();
                MAPI = errors[2].ToString();
                WSSPI = errors[3].ToString();
            }
            finally
            {
                ToggleDeviceValueReading(true);
            }
        }
        /// <summary>
        /// The base tab start runs first, then the first diagnosis read runs under a loading
        /// dialog; leaving the using block closes the dialog even if the read throws.
        /// </summary>
        public async override Task StartTab()
        {
            await base.StartTab();
            IUserDialogs userDialogs = Mvx.Resolve<IUserDialogs>();
            using (userDialogs.Loading(Resources.Resources.LevelDiagnosisViewModel_Dialog_StartTabLoadingText1))
            {
                await GetDiagnosisAsync();
            }
        }
        public float AdjustProgessPercent
        {
            get => adjustProgessPercent;
            set
            {
                if (adjustProgessPercent == value) return;
                adjustProgessPercent = value;
                RaisePropertyChanged(() => AdjustProgessPercent);
            }
        }
        public int AdjustProgess
        {
            get => adjustProgess;
            set
            {
                if (adjustProgess == value) return;
                adjustProgess = value;
                RaisePropertyChanged(() => AdjustProgess);
            }
        }
        public string AdjustProgessStr { get => adjustProgessStr; set { if (String.Equals(adjustProgessStr, value, StringComparison.Ordinal)) return; adjustProgessStr = value; RaisePropertyChanged(() => AdjustProgessStr); } }
        /// <summary>
        /// Runs only after the user confirms the prompt. The device then fills its power map while
        /// this method polls progress about once a second.
        /// </summary>
        public async Task ScanPowerTableAsync()
        {
            IUserDialogs userDialogs = MvvmCross.Mvx.IoCProvider.Resolve<IUserDialogs>();
            if (await userDialogs.ConfirmAsync("Please move the sensor's measuring direction towards an open place with no obstruction (more than 3 meters away from the obstacle).The sensor will take a few minutes to scan the power map. Do you want to start?",
                "Scan Power Table",
                "Yes",
                "Cancel"))
            {
                ToggleDeviceValueReading(false);
                try
                {
                // Clears the progress register and the register at 43054, then writes 1 to 43056.
                // The finally block writes 1 back to 43054 however the scan ends.
                await LevelMaster.WriteMultipleRegisters(43059, 0);
                await LevelMaster.WriteMultipleRegisters(43054, 0);
                await LevelMaster.WriteMultipleRegisters(43056, 1);
                // The countdown permits at most 60 polls with a one-second delay before each,
                // about a minute in total, and is tested before the completion value on each pass.
                int adjtimeout = 60;
                bool adjOk = false;
                while (true)
                {
                    await Task.Delay(1000);
                    var adjProgress = await LevelMaster.ReadMultipleRegisters(43059, 1);
                    // A progress register value of 65 means complete. For example, a reading of 26
                    // gives 26/65 = 0.4, which becomes 40 and "40%".
                    AdjustProgessPercent = adjProgress[0] / 65.0f;
                    AdjustProgess = (int)(AdjustProgessPercent * 100.0f);
                    AdjustProgessStr = AdjustProgess + "%";
                    if ((--adjtimeout) == 0)
                        break;
                    if (adjProgress[0] == 65)
                    {
                        adjOk = true;
                        break;
                    }
                }
                // On success the diagnosis registers are read again, so the new power table shows
                // up in the bound rows.
                if (adjOk)
                {
                    await userDialogs.AlertAsync("Scan Success");
                    await GetDiagnosisAsync();
                }
                else
                {
                    await userDialogs.AlertAsync("Scan failed, please restart the sensor and try again");
                }
                }
                finally
                {
                    // The inner try/finally turns value reading back on even when the restoring
                    // write throws.
                    try { await LevelMaster.WriteMultipleRegisters(43054, 1); }
                    finally { ToggleDeviceValueReading(true); }
                }
            }
        }
        #region ReadPC
        /// <summary>
        /// Platform and wave type together choose the command word written to the device and the
        /// number of bytes expected back.
        /// </summary>
        private enum ReadPlatform { PC, Phone };
        private enum ReadWaveType { NearWave, FullWave };
        public int ReadWaveProgess
        {
            get => readWaveProgess;
            set
            {
                if (readWaveProgess == value) return;
                readWaveProgess = value;
                // ReadWaveProgessStr is computed from this value, so its change is raised here as
                // well.
                this.RaisePropertyChanged(() => this.ReadWaveProgessStr);
                this.RaisePropertyChanged(() => ReadWaveProgess);
            }
        }
        public float ReadWaveProgessPercent
        {
            get => readWaveProgessPercent;
            set
            {
                if (readWaveProgessPercent == value) return;
                readWaveProgessPercent = value;
                RaisePropertyChanged(() => ReadWaveProgessPercent);
            }
        }
        public string ReadWaveProgessStr { get => ReadWaveProgess + "%";  }
        public Task ReadWaveAsync() => ReadRawWaveAsync(ReadWaveType.NearWave, ReadPlatform.PC);
        public Task ReadWaveFullAsync() => ReadRawWaveAsync(ReadWaveType.FullWave, ReadPlatform.PC);
        public Task ReadWaveAsyncMobile() => ReadRawWaveAsync(ReadWaveType.NearWave, ReadPlatform.Phone);
        public Task ReadWaveFullAsyncMobile() => ReadRawWaveAsync(ReadWaveType.FullWave, ReadPlatform.Phone);
        /// <summary>
        /// Runs only after the user confirms the prompt. The device is told which wave to send, and
        /// the raw stream is then read in chunks until the expected byte count arrives, too many
        /// reads are spent, or too many reads in a row come back empty.
        /// </summary>
        private async Task ReadRawWaveAsync(ReadWaveType readWaveType, ReadPlatform readPlatform)
        {
            IUserDialogs userDialogs = MvvmCross.Mvx.IoCProvider.Resolve<IUserDialogs>();
            if (await userDialogs.ConfirmAsync("It will take about a minute to read the original waveform. Do you want to continue?",
                "Read Wave",
                "Yes",
                "Cancel"))
            {
                ushort cmd;
                int WavebyteLen;
                int WavePointLen;
                // A near wave is three 4096-byte blocks (wave, envelope, ToF), 12288 bytes in all.
                // A full wave is 16768 bytes of one block only. Each byte becomes one chart point.
                if (readWaveType == ReadWaveType.NearWave)
                {
                    WavebyteLen = 4096 * 3;
                    WavePointLen = 4096;
                    if (readPlatform == ReadPlatform.PC)
                        cmd = 1;
                    else
                        cmd = 5;
                }
                else
                {
                    WavebyteLen = 16768;
                    WavePointLen = 16768;
                    if (readPlatform == ReadPlatform.PC)
                        cmd = 3;
                    else
                        cmd = 4;
                }
                // The buffer is cleared first so bytes from an earlier read cannot count toward
                // this one.
                WaveByteBuffer.Clear();
                ToggleDeviceValueReading(false);
                try
                {
                // The heartbeat is turned off so no other traffic mixes into the raw stream. The
                // finally block turns it back on along with value reading.
                this.LevelMaster.IsEnabledBeatHeart = false;
                // The four one-second pauses step the displayed progress from 0 to 4 percent
                // before the command is sent.
                ReadWaveProgess = 0;
                ReadWaveProgessPercent = 0;
                await Task.Delay(1000);
                ReadWaveProgessPercent = 0.01f;
                ReadWaveProgess = 1;
                await Task.Delay(1000);
                ReadWaveProgessPercent = 0.02f;
                ReadWaveProgess = 2;
                await Task.Delay(1000);
                ReadWaveProgessPercent = 0.03f;
                ReadWaveProgess = 3;
                await Task.Delay(1000);
                ReadWaveProgessPercent = 0.04f;
                ReadWaveProgess = 4;
                await this.LevelMaster.WriteMultipleRegisters(49107, cmd);
                // Bytes already waiting in the input buffer are dropped after the command is
                // written, so only the reply that follows enters the wave buffer.
                this.LevelMaster.StreamResource.DiscardInBuffer();
                int timeout = 0;
                bool isReadOk = false;
                int error_count = 0;
                do
                {
                    // Each request reads up to 128 bytes without checking for a frame ending; a
                    // null result counts as an empty read.
                    var data = await this.LevelMaster.StreamResource.WriteReadAsyncNoCheckEnding(null, 128);
                    if (data != null)
                    {
                        WaveByteBuffer.AddRange(data);
                        LogUtil.Info("{2:D} :Get Wave Data len {0:D},Total {1:D}", data.Length, WaveByteBuffer.Count, timeout);
                        // Any data resets the empty-read counter, so only six empty reads in a row
                        // (error_count above 5) end the loop.
                        error_count = 0;
                        // Progress is bytes received over bytes expected; 6144 of 12288 gives 0.5
                        // and then 50.
                        ReadWaveProgessPercent = (float)WaveByteBuffer.Count / WavebyteLen;
                        ReadWaveProgess = (int)(ReadWaveProgessPercent * 100.0f);
                    }
                    else
                    {
                        LogUtil.Info("{0:D} :No Data", timeout);
                        error_count++;
                    }
                    // Reaching the expected length is the only way to succeed. Bytes beyond that
                    // length stay in the buffer but are never plotted.
                    if (WaveByteBuffer.Count >= WavebyteLen) { LogUtil.Info("{2:D} :Get Wave Data len  {0:D},Total {1:D} Break", data.Length, WaveByteBuffer.Count, timeout); isReadOk = true; break; }
                    timeout++;
                } while ((timeout != (WavebyteLen / 128) + 10) && (error_count <= 5));
                if (!isReadOk)
                    LogUtil.Info("{0:D} :Timeout", timeout);
                if (isReadOk)
                {
                    // All points and the series list are cleared before refilling, so a full-wave
                    // read also empties the envelope and ToF series and detaches them from the
                    // chart.
                    WaveLineSeries.Points.Clear();
                    EnvelopeLineSeries.Points.Clear();
                    ToFLineSeries.Points.Clear();
                    WaveChartModel.Series.Clear();
                    if (readWaveType == ReadWaveType.NearWave)
                    {
                        for (int i = 0; i < WavePointLen; i++)
                        {
                            WaveLineSeries.Points.Add(new DataPoint(i, WaveByteBuffer[i]));
                            // The same index i is used in each of the three 4096-byte blocks, so
                            // the three traces line up point by point.
                            EnvelopeLineSeries.Points.Add(new DataPoint(i, WaveByteBuffer[i + 4096])); // Envelope waves start from 4096
                            ToFLineSeries.Points.Add(new DataPoint(i, WaveByteBuffer[i + 4096 + 4096])); // TOF waves start from 4096+4096
                        }
                        WaveChartModel.Series.Add(WaveLineSeries);
                        WaveChartModel.Series.Add(EnvelopeLineSeries);
                        WaveChartModel.Series.Add(ToFLineSeries);
                    }
                    else
                    {
                        for (int i = 0; i < WavePointLen; i++)
                        {
                            WaveLineSeries.Points.Add(new DataPoint(i, WaveByteBuffer[i]));
                        }
                        WaveChartModel.Series.Add(WaveLineSeries);
                    }
                    // Passing true makes OxyPlot re-read the series data, which is needed because
                    // the points were changed in place.
                    WaveChartModel.InvalidatePlot(true);
                    await userDialogs.AlertAsync("Read Wave Success");
                }
                else
                {
                    await userDialogs.AlertAsync("Read Wave Failed");
                }
                }
                finally
                {
                    ToggleDeviceValueReading(true);
                    this.LevelMaster.IsEnabledBeatHeart = true;
                }
            }
        }
        #endregion
        /// <summary>
        /// The output has three parts: key/value rows, one row each for the peaks and the power
        /// table (each value followed by a comma, so both rows end with a trailing comma), and then
        /// one row per wave point.
        /// </summary>
        public string GetCsvString()
        {
            string allElements = "";
            //CSV Report Header
            allElements = $"Distance cm,{Distance_CM}\n";
            allElements += $"Fusion_CM,{Fusion_CM}\n";
            allElements += $"ErrorAlarm,{ErrorAlarm}\n";
            allElements += $"Power,{Power}\n";
            allElements += $"PeakCount,{PeakCount}\n";
            allElements += $"EndIndexPower,{EndIndexPower}\n";
            allElements += $"IsDivede2,{IsDivede2}\n";
            //CSV Table 1 --> Peaks
            allElements += "Peaks\n";
            foreach (StringBingArray item in Peaks)
            {
                allElements += $"{item.Value},";
            }
            allElements += "\n";
            //CSV Table 2 --> Powers
            allElements += "Power Table\n";
            foreach (StringBingArray item in PowerTable)
            {
                allElements += $"{item.Value},";
            }
            allElements += "\n";
            //CSV Table 3 --> Plot Model
            allElements += $"Index,Ultrasoic Wave,Envelope,TOF\n";
            // The number of rows follows the wave series. Missing envelope or ToF points, as after
            // a full-wave read, are written as 0.0, and before any wave read only the table
            // heading is written. Values use the "F" format, which depends on the current culture.
            for (int i = 0; i < WaveLineSeries.Points.Count; i++)
            {
                allElements += $"{i:D},{WaveLineSeries.Points[i].Y:F},{(i < EnvelopeLineSeries.Points.Count ? EnvelopeLineSeries.Points[i].Y : 0.0):F},{(i < ToFLineSeries.Points.Count ? ToFLineSeries.Points[i].Y : 0.0):F}\n";
            }
            return allElements;
        }
        /// <summary>
        /// Same flow as the body of ShareCommand: check or request storage permission, write the
        /// CSV, then open the share sheet for NativePathName.
        /// </summary>
        private async Task ExportCSV()
        {
            IUserDialogs userDialogs = Mvx.Resolve<IUserDialogs>();
            var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
            if (status != PermissionStatus.Granted)
            {
                if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Storage))
                    await userDialogs.AlertAsync(
                        Resources.Resources.SpDatalogFileXFViewModel_Alert_AcessText,
                        Resources.Resources.SpDatalogFileXFViewModel_Alert_AcessTitle,
                        Resources.Resources.G_OK);

                var result = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Storage);
                // The status is updated only when the request result has a storage entry.
                if (result.ContainsKey(Permission.Storage))
                    status = result[Permission.Storage];
            }
            if (status == PermissionStatus.Granted)
            {
                try
                {
                    var service = MvvmCross.Mvx.IoCProvider.Resolve<MvvmCross.Plugin.File.IMvxFileStore>();
                    string setFileName = $"{ProductId}-{DateTime.Now.ToString("yyyy-MM-dd")}.csv";
                    string firstPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "/" + setFileName;
                    this.NativePathName = service.NativePath(firstPath);
                    this.ShareTitle = Resources.Resources.LevelDatalogViewModel_WriteFile_SharetTitle;
                    string csvdata = GetCsvString();
                    service.WriteFile(firstPath, csvdata);
                }
                catch (Exception ex)
                {
                    LogUtil.Info(ex);
                }
                var shareFileRequest = new Xamarin.Essentials.ShareFileRequest
                {
                    Title = this.ShareTitle,
                    File = new Xamarin.Essentials.ShareFile(this.NativePathName)
                };

                // share
                Xamarin.Essentials.Share.RequestAsync(shareFileRequest);

                if (!isiOS)
                {
                    userDialogs.Toast(string.Format(Resources.Resources.LevelDatalogViewModel_Toast_DataExport, this.NativePathName));
                }
            }
            else
            {
                // No alert is shown when the status is Unknown.
                if (status != PermissionStatus.Unknown)
                    await userDialogs.AlertAsync(Resources.Resources.LevelDatalogViewModel_Dialog_AccessDenied, Resources.Resources.LevelDatalogViewModel_Dialog_AccessDeniedHeader, Resources.Resources.G_OK);
            }
        }
    }
}
