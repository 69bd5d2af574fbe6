/*
 * Shows diagnosis data for a level sensor reached through a Modbus-over-BLE master and exports it
 * as CSV. StartTab pauses periodic reading and reads one of two register sets, chosen by whether
 * the product is a radar sensor. It then asks the main board whether a power scan can be offered.
 * Separate commands start a power-map scan and poll it until done, send a 4096-byte store command,
 * read one stored channel back in chunks, and unpack the words into bytes in WaveData.
 * MeasureData, WaveData, the power table and the progress fields are shared by these commands, and
 * the CSV export writes whatever they hold when it runs.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using ReactiveUI;
using MvvmCross;
using Acr.UserDialogs;

using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using MvvmCross.Plugin.File;
using MvvmCross.Plugin.Messenger;

using torsaTix.Model;
using torsaTix.Modbus;

using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using Acr.UserDialogs;
using CsvHelper;
using System.IO;
using System.Text;
using torsaTix.Core.ViewModels.Level;
using MvvmCross.Presenters;
using Modbus.Utility;


namespace torsaTix.Core.ViewModels
{
    using Resources = torsaTix.Core.Resources.Resources;

    /// <summary>
    /// Preserve with AllMembers keeps the linker from stripping members that are reached only
    /// through data binding or reflection.
    /// </summary>
    [MvvmCross.Preserve(AllMembers = true)]
    public class LS202DiagnosisViewModel : ProbeTabViewModel
    {
        /// <summary>
        /// The base class's ModbusRtuMaster cast to the level type, which gives null if that master
        /// is another type. The non-radar path and every main-board command go through this field.
        /// </summary>
        LevelModbusBleMaster _sfcMaster;
        /// <summary>
        /// The master passed to the constructor, used by the radar path for raw register and float
        /// reads.
        /// </summary>
        LevelModbusBleMaster LevelMaster;

        #region Properties
        /// <summary>
        /// Each settable property in this class returns early when the new value equals the current
        /// one, so change notifications fire only on real changes.
        /// </summary>
        bool _IsPowerScanEnabled;
        /// <summary>
        /// Bound to enable the power-scan control. It is cleared while a scan runs and set from
        /// IsScanPowerTableVisible when the tab starts.
        /// </summary>
        public bool IsPowerScanEnabled
        {
            get { return _IsPowerScanEnabled; }
            set
            {
                if (_IsPowerScanEnabled == value) { return; }
                _IsPowerScanEnabled = value;
                RaisePropertyChanged(() => IsPowerScanEnabled);
            }
        }

        bool _IsRadarSensor;
        public bool IsRadarSensor
        {
            get { return _IsRadarSensor; }
            set
            {
                if (_IsRadarSensor == value) { return; }
                _IsRadarSensor = value;
                // Convenient properties for switching UI
                RaisePropertyChanged(() => IsNotRadarSensor);
                RaisePropertyChanged(() => IsRadarSensor);
            }
        }

        /// <summary>
        /// Derived inverse of IsRadarSensor with no setter of its own, so its change notification
        /// is raised from IsRadarSensor's setter.
        /// </summary>
        public bool IsNotRadarSensor
        {
            get { return !IsRadarSensor; }
        }


        String _firmVersion;
        public String FirmVersion
        {
            get { return _firmVersion; }
            set
            {
                if (String.Equals(_firmVersion, value, StringComparison.Ordinal)) { return; }
                _firmVersion = value;
                RaisePropertyChanged(() => FirmVersion);
            }
        }

        String _status;
        public String Status
        {
            get { return _status; }
            set
            {
                if (String.Equals(_status, value, StringComparison.Ordinal)) { return; }
                _status = value;
                RaisePropertyChanged(() => Status);
            }
        }

        /// <summary>
        /// Raw float reading from the main board. TurstDistanceCm holds its string form for display
        /// and CSV, and both change only when the board returns a non-null reply.
        /// </summary>
        public float _TurstDistanceCm;
        String _TurstDistanceCm_Str;
        public String TurstDistanceCm
        {
            get { return _TurstDistanceCm_Str; }
            set
            {
                if (String.Equals(_TurstDistanceCm_Str, value, StringComparison.Ordinal)) { return; }
                _TurstDistanceCm_Str = value;
                RaisePropertyChanged(() => TurstDistanceCm);
            }
        }        

        String _swVersion;
        public String SWVersion
        {
            get { return _swVersion; }
            set
            {
                if (String.Equals(_swVersion, value, StringComparison.Ordinal)) { return; }
                _swVersion = value;
                RaisePropertyChanged(() => SWVersion);
            }
        }


        String _measureVal;
        public String MeasureVal
        {
            get { return _measureVal; }
            set
            {
                if (String.Equals(_measureVal, value, StringComparison.Ordinal)) { return; }
                _measureVal = value;
                RaisePropertyChanged(() => MeasureVal);
            }
        }

        String _current;
        public String CurrentVal
        {
            get { return _current; }
            set
            {
                if (String.Equals(_current, value, StringComparison.Ordinal)) { return; }
                _current = value;
                RaisePropertyChanged(() => CurrentVal);
            }
        }

        String _bleMac;
        public String BleMac
        {
            get { return _bleMac; }
            set
            {
                if (String.Equals(_bleMac, value, StringComparison.Ordinal)) { return; }
                _bleMac = value;
                RaisePropertyChanged(() => BleMac);
            }
        }

        String _errorCode;
        public String ErrorCode
        {
            get { return _errorCode; }
            set
            {
                if (String.Equals(_errorCode, value, StringComparison.Ordinal)) { return; }
                _errorCode = value;
                RaisePropertyChanged(() => ErrorCode);
            }
        }


        /// <summary>
        /// Fixed at sixteen slots by the constructor. GetDiagnosisAsync writes them by index and
        /// GetCsvString writes all of them in order.
        /// </summary>
        ObservableCollection<StringBingArray> _powerTable;
        private ObservableCollection<StringBingArray> PowerTable
        {
            get { return _powerTable; }
            set
            {
                if (_powerTable == value) { return; }
                _powerTable = value;
                RaisePropertyChanged(() => PowerTable);
            }
        }

        /// <summary>
        /// Four slots filled from four consecutive registers on radar sensors.
        /// </summary>
        ObservableCollection<StringBingArray> _Peaks;
        public ObservableCollection<StringBingArray> Peaks
        {
            get { return _Peaks; }
            set
            {
                if (_Peaks == value) { return; }
                _Peaks = value;
                RaisePropertyChanged(() => Peaks);
            }
        }



        #endregion

        #region Commands

        /// <summary>
        /// Built from GetDiagnosisAsync, so it repeats the same refresh that StartTab performs,
        /// with periodic reading paused.
        /// </summary>
        ReactiveCommand _GetDiagnosisDataCommand;
        public ReactiveCommand GetDiagnosisDataCommand
        {
            get { return _GetDiagnosisDataCommand; }
            protected set
            {
                if (_GetDiagnosisDataCommand == value) { return; }
                _GetDiagnosisDataCommand = value;
                RaisePropertyChanged(() => GetDiagnosisDataCommand);
            }
        }

        /// <summary>
        /// Runs ScanPowerTableAsync.
        /// </summary>
        ReactiveCommand _ScanPowerTableCommand;
        public ReactiveCommand ScanPowerTableCommand
        {
            get { return _ScanPowerTableCommand; }
            protected set
            {
                if (_ScanPowerTableCommand == value) { return; }
                _ScanPowerTableCommand = value;
                RaisePropertyChanged(() => ScanPowerTableCommand);
            }
        }

        /// <summary>
        /// Runs StartMeasureData4096, whose bool result is the command's output.
        /// </summary>
        ReactiveCommand _Data4096StartCommand;
        public ReactiveCommand Data4096StartCommand
        {
            get { return _Data4096StartCommand; }
            set
            {
                if (_Data4096StartCommand == value) { return; }
                _Data4096StartCommand = value;
                RaisePropertyChanged(() => Data4096StartCommand);
            }
        }

        /// <summary>
        /// Runs MeasureData4096ReadOne, whose bool result is the command's output.
        /// </summary>
        ReactiveCommand _Data4096ReadOneCommand;
        public ReactiveCommand Data4096ReadOneCommand
        {
            get { return _Data4096ReadOneCommand; }
            set
            {
                if (_Data4096ReadOneCommand == value) { return; }
                _Data4096ReadOneCommand = value;
                RaisePropertyChanged(() => Data4096ReadOneCommand);
            }
        }

        ReactiveCommand _ReadWaveCommand;
        public ReactiveCommand ReadWaveCommand
        {
            get { return _ReadWaveCommand; }
            protected set
            {
                if (_ReadWaveCommand == value) { return; }
                _ReadWaveCommand = value;
                RaisePropertyChanged(() => ReadWaveCommand);
            }
        }

        ReactiveCommand _ReadWaveCommandMobile;
        public ReactiveCommand ReadWaveCommandMobile
        {
            get { return _ReadWaveCommandMobile; }
            protected set
            {
                if (_ReadWaveCommandMobile == value) { return; }
                _ReadWaveCommandMobile = value;
                RaisePropertyChanged(() => ReadWaveCommandMobile);
            }
        }

        /// <summary>
        /// Set in the constructor to the permission-checked flow that writes the CSV and shares it.
        /// </summary>
        ReactiveCommand _ShareCommand;
        public ReactiveCommand ShareCommand
        {
            get { return _ShareCommand; }
            protected set
            {
                if (_ShareCommand == value) { return; }
                _ShareCommand = value;
                RaisePropertyChanged(() => ShareCommand);
            }
        }
        #endregion

        #region Wave Reading Chart Fields
        /// <summary>
        /// Built in the constructor with three series and three axes. Each series is tied to a Y
        /// axis by matching its YAxisKey to the axis Key.
        /// </summary>
        PlotModel _chartModel;
        public PlotModel WaveChartModel
        {
            get { return _chartModel; }
            set
            {
                if (_chartModel == value) { return; }
                _chartModel = value;
                RaisePropertyChanged(() => WaveChartModel);
            }
        }

        LineSeries WaveLineSeries;
        LineSeries EnvelopeLineSeries;
        LineSeries ToFLineSeries;
        LinearAxis XAxis;
        LinearAxis LeftYAxis;
        LinearAxis RightYAxis;

        /// <summary>
        /// Device-specific path of the last exported CSV as produced by the file store. It is also
        /// the file handed to the share sheet.
        /// </summary>
        string _NativePathName;
        public string NativePathName
        {
            get { return _NativePathName; }
            protected set
            {
                if (String.Equals(_NativePathName, value, StringComparison.Ordinal)) { return; }
                _NativePathName = value;
                RaisePropertyChanged(() => NativePathName);
            }
        }

        string _ShareTitle;
        public string ShareTitle
        {
            get { return _ShareTitle; }
            protected set
            {
                if (String.Equals(_ShareTitle, value, StringComparison.Ordinal)) { return; }
                _ShareTitle = value;
                RaisePropertyChanged(() => ShareTitle);
            }
        }
        #endregion


        public LS202DiagnosisViewModel(LevelModbusBleMaster master, DevicePageParameter param)
               : base(master, param, true)
        {     
            #region 波形图参数
            // The raw wave and envelope series both use the ADC key and so plot on the left axis;
            // only the ToF series uses the right axis.
            WaveLineSeries = new LineSeries
            {
                Title = Resources.LevelDiagnosisViewModel_Ultrasonic_Wave,
                LineStyle = LineStyle.Automatic,
                Color = OxyColors.Blue,
                YAxisKey = Resources.LevelDiagnosisViewModel_ADC,
            };

            EnvelopeLineSeries = new LineSeries
            {
                Title = Resources.LevelDiagnosisViewModel_Envelope_Wave,
                LineStyle = LineStyle.Automatic,
                Color = OxyColors.Yellow,
                YAxisKey = Resources.LevelDiagnosisViewModel_ADC,
            };

            ToFLineSeries = new LineSeries
            {
                Title = Resources.LevelDiagnosisViewModel_TOF_Wave,
                LineStyle = LineStyle.Automatic,
                Color = OxyColors.Red,
                YAxisKey = Resources.LevelDiagnosisViewModel_TOF,
            };

            XAxis = new LinearAxis
            {
                Title = Resources.LevelDiagnosisViewModel_Index,
                Position = AxisPosition.Bottom
                ,
            };
            // The ADC axis is fixed from 0 to 270.
            LeftYAxis = new LinearAxis
            {
                Title = Resources.LevelDiagnosisViewModel_ADC,
                Key = Resources.LevelDiagnosisViewModel_ADC,
                Minimum = 0,
                Maximum = 270,                
                Position = AxisPosition.Left,
            };
            // The ToF axis is fixed from 0 to 1.1.
            RightYAxis = new LinearAxis
            {
                Title = Resources.LevelDiagnosisViewModel_TOF,
                Key = Resources.LevelDiagnosisViewModel_TOF,
                Minimum = 0,
                Maximum = 1.1,
                Position = AxisPosition.Right,
            };

            #endregion

            // Both collections must exist before the slot loops below add their fixed number of
            // entries.
            PowerTable = new ObservableCollection<StringBingArray>();
            Peaks = new ObservableCollection<StringBingArray>();

            AdjustProgessStr = "0%";
            // Six channel slots whose arrays stay null until a 4096 command allocates them.
            // DataNum starts at 1, so MeasureData4096ReadOne clamps DataReadIndex to 0.
            MeasureData = new ushort[6][];
            DataNum = 1;

            WaitingTimeStr = "";
            ReadWaveProgressStr = "0%";
            // Six channel slots that MeasureData4096Save fills with 4096-entry arrays.
            WaveData = new ushort[6][];

            WaveByteBuffer = new List<byte>();

            Header = Resources.ProbeDiagnosisViewModel_Header;

            _sfcMaster = ModbusRtuMaster as LevelModbusBleMaster;

            // SWVersion shows the firmware version from the page parameter. FirmVersion is filled
            // separately in GetDiagnosisAsync.
            SWVersion = param.FwVersion;

            LevelMaster = master;

            // The tasks passed here are the methods below, so each command runs exactly those
            // methods.
            GetDiagnosisDataCommand = ReactiveCommand.CreateFromTask(GetDiagnosisAsync);
            ScanPowerTableCommand = ReactiveCommand.CreateFromTask(ScanPowerTableAsync);
            Data4096StartCommand = ReactiveCommand.CreateFromTask<bool>(StartMeasureData4096);
            Data4096ReadOneCommand = ReactiveCommand.CreateFromTask<bool>(MeasureData4096ReadOne);

            // Set once from the product id. GetDiagnosisAsync and GetCsvString test ProductId
            // again themselves rather than reading this flag.
            IsRadarSensor = ProductId.IsRadarLevelSensor();

            // Sixteen power-table slots for the eight two-value reads in GetDiagnosisAsync. The
            // last of those reads fills only slot 14.
            for (int i = 0; i < 16; i++)
            {
                PowerTable.Add(new StringBingArray());
            }
            // Four peak slots, one for each of the four registers read on radar sensors.
            for (int i = 0; i < 4; i++)
            {
                Peaks.Add(new StringBingArray());
            }


            #region 图表参数

            // Params for wave chart
            WaveChartModel = new PlotModel();
            WaveChartModel.Series.Add(WaveLineSeries);
            WaveChartModel.Series.Add(EnvelopeLineSeries);
            WaveChartModel.Series.Add(ToFLineSeries);

            WaveChartModel.Axes.Add(XAxis);
            WaveChartModel.Axes.Add(LeftYAxis);
            WaveChartModel.Axes.Add(RightYAxis);

            // Share 
            ShareCommand = ReactiveCommand.Create(async () =>
            {
                var userDialogs = Mvx.Resolve<IUserDialogs>();

                // Checks storage permission and, if it is not granted, shows a rationale when the
                // platform asks for one and then requests it. The status is replaced only if the
                // request result contains a storage entry.
                PermissionStatus status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
                if (status != PermissionStatus.Granted)
                {
                    if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Storage))
                    {
                        await userDialogs.AlertAsync(Resources.SpDatalogFileXFViewModel_Alert_AcessText, Resources.SpDatalogFileXFViewModel_Alert_AcessTitle, Resources.G_OK);
                    }

                    var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Storage);
                    if (results.ContainsKey(Permission.Storage))
                    {
                        status = results[Permission.Storage];
                    }
                }

                // Granted writes and shares the file, Unknown ends silently, and any other status
                // shows the access-denied alert.
                if (status == PermissionStatus.Granted)
                {
                    try
                    {
                        var fileStore = Mvx.IoCProvider.Resolve<IMvxFileStore>();
                        // The name is the product id, a hyphen and the current date as yyyy-MM-dd,
                        // so exports made on the same day get the same name.
                        string datalogFileName = $"{ProductId}-{ DateTime.Now.ToString("yyyy-MM-dd")}.csv";
                        string datalogFilePath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "/" + datalogFileName;
                        // NativePathName is set before the CSV is built and written, so it already
                        // holds the new path if the write step throws.
                        NativePathName = fileStore.NativePath(datalogFilePath);
                        ShareTitle = Resources.LevelDatalogViewModel_WriteFile_SharetTitle;

                        var csvStr = GetCsvString();
                        fileStore.WriteFile(datalogFilePath, csvStr);
                    }
                    catch (Exception ex)
                    {
                        // A failure while building or writing the file is only logged, and sharing
                        // below still runs with whatever NativePathName holds.
                        LogUtil.Info(ex);
                    }
                    var shareFile = new Xamarin.Essentials.ShareFileRequest
                    {
                        Title = ShareTitle,
                        File = new Xamarin.Essentials.ShareFile(NativePathName)
                    };
                    // Opens the platform share sheet for the exported path.
                    Xamarin.Essentials.Share.RequestAsync(shareFile);

                    // Toast in iOS does not work properly
                    if (!isiOS)
                    {
                        // The toast formats NativePathName into the export message resource.
                        userDialogs.Toast(String.Format(Resources.LevelDatalogViewModel_Toast_DataExport, NativePathName));
                    }
                }
                else if (status != PermissionStatus.Unknown)
                {
                    await userDialogs.AlertAsync(Resources.LevelDatalogViewModel_Dialog_AccessDenied, Resources.LevelDatalogViewModel_Dialog_AccessDeniedHeader, Resources.G_OK);
                }

            });
            #endregion


        }

        /// <summary>
        /// Asks the main board whether auto energy adjustment is complete, where a value of 1 means
        /// done. Null replies are retried a few times with 100 ms gaps; a board that never answers
        /// yields false.
        /// </summary>
        async Task<bool> IsScanPowerTableVisible()
        {
            ushort[] value;
            int attempts = 0;
            do
            {
                value = await _sfcMaster.MainBoardAutoEnergyAdjustGet();
                if (value == null)
                {
                    // Three null replies in a row end the poll with false. Only two 100 ms waits
                    // occur, after the first and the second null.
                    if (++attempts >= 3)
                        return false;
                    await Task.Delay(100);
                }
            } while (value == null);
            // Any first-register value other than 1, including 0, counts as not done.
            if (value[0] == 1)
                return true;
            else
                return false;
        }

        // low - high
        uint IntArray2UInt32(ushort[] x, int offset)
        {
            // Joins two registers into one 32-bit value with x[offset] as the low word. GetBytes
            // and ToUInt32 use the same platform byte order, so the result is x[offset] +
            // (x[offset+1] << 16); for example {0x1234, 0x0001} at offset 0 gives 0x00011234. x
            // needs at least offset + 2 entries.
            var t = BitConverter.GetBytes(x[offset]);
            var t1 = BitConverter.GetBytes(x[offset + 1]);

            return BitConverter.ToUInt32(new byte[] { t[0], t[1], t1[0], t1[1] }, 0);
        }


        /// <summary>
        /// Chooses its reads by ProductId. Radar sensors read the unit, error word, loop current,
        /// four peaks and BLE MAC through LevelMaster and use each reply without a null check.
        /// Other sensors read distance, status, the firmware word and the power table through
        /// _sfcMaster, skipping any null reply and pausing 100 ms after each request.
        /// </summary>
        public async Task GetDiagnosisAsync()
        {
            // Periodic value reading is paused for the duration of this request sequence. It is
            // resumed in the finally block, so it is resumed even if a request throws.
            ToggleDeviceValueReading(false);

            try
            {
                if (ProductId.IsRadarLevelSensor())
                {
                    // Get Unit
                    ushort[] values = await LevelMaster.ReadMultipleRegisters(43007, 1);
                    // The value in register 43007 picks the unit suffix: 17 gives " m", 18 gives "
                    // cm", and any other value keeps " inch". The number itself is the inherited
                    // MetricReading, combined here with the suffix.
                    String strUnit = " inch";
                    if (values[0] == 17)
                    {
                        strUnit = " m";
                    }
                    else if (values[0] == 18)
                    {
                        strUnit = " cm";
                    }
                    MeasureVal = MetricReading + strUnit;


                    // Get ErrWord
                    values = await LevelMaster.ReadMultipleRegisters(46006, 1);
                    ErrorCode = values[0].ToString();

                    //Get Current
                    float[] floatValue = await LevelMaster.ReadMultipleFloats(46007, 1);
                    // Two decimals, so a reading of 12.3456 becomes "12.35 mA".
                    CurrentVal = floatValue[0].ToString("F2") + " mA";

                    //Get Peaks
                    values = await LevelMaster.ReadMultipleRegisters(46002, 4);
                    for (int i = 0; i < 4; i++)
                    {
                        Peaks[i].Value = values[i].ToString();
                    }

                    // The eight-register reply is turned into the MAC text by
                    // ModbusUtility.GetString.
                    BleMac = ModbusUtility.GetString(await LevelMaster.ReadMultipleRegisters(48000, 8), 0, 8);

                    // On radar sensors the firmware version is the inherited FwVersion rather than
                    // a device read.
                    FirmVersion = FwVersion;

                }
                else
                {
                    // Get TurstDistanceCm
                    float[] floatValue = await _sfcMaster.MainBoardTurstDistanceCmGet();
                    if (floatValue != null)
                    {
                        _TurstDistanceCm = floatValue[0];
                        TurstDistanceCm = _TurstDistanceCm.ToString();
                    }

                    await Task.Delay(100);

                    // Get Status
                    uint[] statusValue = await _sfcMaster.GetMainBoardStatus();
                    if (statusValue != null)
                    {
                        Status = statusValue[0].ToString();
                    }

                    await Task.Delay(100);

                    // Get FirmVersion
                    uint[] firmValue = await _sfcMaster.GetMainBoardFirmVersion();
                    if (firmValue != null)
                    {
                        // On a little-endian platform b[0] is the lowest byte. The top byte
                        // becomes the major number, the next byte the minor number and the low 16
                        // bits the revision, so 0x01020003 becomes "v1.2r3".
                        var b = BitConverter.GetBytes(firmValue[0]);
                        FirmVersion = "v" + b[3].ToString() + "." + (b[2]).ToString() + "r" + ((ushort)((b[1] << 8) + b[0])).ToString();
                    }

                    await Task.Delay(100);

                    // Read i fills slots 2i and 2i+1; for example i = 3 fills slots 6 and 7. For i
                    // = 7 only slot 14 is written, so slot 15 keeps its earlier value. A null
                    // reply leaves both slots of that read unchanged.
                    for (int i = 0; i < 8; i++)
                    {
                        // Get Power Table
                        ushort[] values = await _sfcMaster.MainBoardvTalGet(i);
                        if (values != null)
                        {
                            PowerTable[i * 2].Value = values[0].ToString();
                            if (i != 7)
                            {
                                PowerTable[i * 2 + 1].Value = values[1].ToString();
                            }
                        }

                        await Task.Delay(100);

                    }
                }
            }
            finally
            {
                ToggleDeviceValueReading(true);
            }

        }



        /// <summary>
        /// Runs the base start first, then the diagnosis read under a modal loading dialog. The
        /// using block closes the dialog even if the read throws. Power-scan availability is
        /// queried after the dialog closes.
        /// </summary>
        public override async Task StartTab()
        {
            await base.StartTab();
            var userDialogs = Mvx.Resolve<IUserDialogs>();
            using (userDialogs.Loading(Resources.LevelDiagnosisViewModel_Dialog_StartTabLoadingText1, null, null, true, MaskType.Gradient))
            {
                await GetDiagnosisAsync();
            }

            IsPowerScanEnabled = await IsScanPowerTableVisible();

        }


        /// <summary>
        /// Integer percent of the power scan. Its setter also notifies AdjustProgessPercent, which
        /// divides by 100 for a 0 to 1 progress bar, so 50 gives 0.5.
        /// </summary>
        int _AdjustProgess;
        public int AdjustProgess
        {
            get { return _AdjustProgess; }
            set
            {
                if (_AdjustProgess == value) { return; }
                _AdjustProgess = value;
                RaisePropertyChanged(() => AdjustProgessPercent);
                RaisePropertyChanged(() => AdjustProgess);
            }
        }

        string _AdjustProgessStr;
        public string AdjustProgessStr
        {
            get { return _AdjustProgessStr; }
            set
            {
                if (String.Equals(_AdjustProgessStr, value, StringComparison.Ordinal)) { return; }
                _AdjustProgessStr = value;
                RaisePropertyChanged(() => AdjustProgessStr);
            }
        }

        public float AdjustProgessPercent
        {
            get { return AdjustProgess / 100.0f; }
        }


        /// <summary>
        /// Asks the user to confirm, starts the board's scan, then polls once a second until the
        /// board reports energy adjustment done, advancing an estimated progress in the meantime.
        /// Choosing Cancel does nothing.
        /// </summary>
        public async Task ScanPowerTableAsync()
        {
            var userDialogs = Mvx.IoCProvider.Resolve<IUserDialogs>();

            if (await userDialogs.ConfirmAsync("Please move the sensor's measuring direction towards an open place with no obstruction (more than 3 meters away from the obstacle)." +
                "The sensor will take a few minutes to scan the power map. Do you want to start?", "Scan Power Table", "Yes", "Cancel"))
            {
                // The scan control stays disabled for the run and is re-enabled on a start failure
                // or after completion.
                IsPowerScanEnabled = false;
                // The sensor should be no measure target in 3 meters
                if (await _sfcMaster.MainBoardScanProbeAfterShock() == true)
                {
                    await userDialogs.AlertAsync("Start Main board to scan probe aftershock success, it will take about 70 seconds to finish the process, please wait until it finished!");
                }
                else
                {
                    IsPowerScanEnabled = true;
                    await userDialogs.AlertAsync("Start Main board to scan probe aftershock failed!");
                    return;
                }

                ushort[] value;

                // Polling stops only when a non-null reply has 1 in its first register. Progress
                // rises by 2 each second while it is below 100, so 35 polls from 0 show 70% and it
                // stops rising at 100.
                do
                {
                    await Task.Delay(1000);
                    value = await _sfcMaster.MainBoardAutoEnergyAdjustGet();
                    if (AdjustProgess < 100)
                    {
                        AdjustProgess += 2;
                        AdjustProgessStr = AdjustProgess.ToString() + "%";
                    }
                } while (value == null || value[0] != 1);

                // Set to 100 at completion whether or not the estimate reached it.
                AdjustProgess = 100;
                AdjustProgessStr = AdjustProgess.ToString() + "%";

                await userDialogs.AlertAsync("Scan finished!");
                IsPowerScanEnabled = true;
                // Periodic value reading is turned back on once the scan ends.
                ToggleDeviceValueReading(true);
            }

        }


        /// <summary>
        /// Seconds left in the countdown that follows a successful store command.
        /// </summary>
        int _WaitingTime;
        public int WaitingTime
        {
            get { return _WaitingTime; }
            set
            {
                if (_WaitingTime == value) { return; }
                _WaitingTime = value;
                RaisePropertyChanged(() => WaitingTime);
            }
        }

        string _WaitingTimeStr;
        public string WaitingTimeStr
        {
            get { return _WaitingTimeStr; }
            set
            {
                if (String.Equals(_WaitingTimeStr, value, StringComparison.Ordinal)) { return; }
                _WaitingTimeStr = value;
                RaisePropertyChanged(() => WaitingTimeStr);
            }
        }


        /// <summary>
        /// Gives each of the six MeasureData channels a 2048-word array if it has none, sends the
        /// store command with DataNum, and returns the board's acknowledgement. On success, once
        /// the user closes the alert, WaitingTime counts down from 10 to 0, one step per second.
        /// </summary>
        public async Task<bool> StartMeasureData4096()
        {
            // 4096 bytes held as 2048 16-bit registers.
            var dataCount = 4096 / 2;

            var userDialogs = Mvx.IoCProvider.Resolve<IUserDialogs>();

            if (MeasureData == null)
            {
                MeasureData = new ushort[6][];
            }

            // Only missing arrays are allocated, so data already read survives a new store
            // command.
            for (int index = 0; index < MeasureData.Length; index++)
            {
                if (MeasureData[index] == null)
                {
                    MeasureData[index] = new ushort[dataCount];
                }
            }


            bool rc = await _sfcMaster.StartStoreData4096(DataNum);

            if (rc == false)
            {
                await userDialogs.AlertAsync("Send 4096 Data Saving Command failed!!");
            }
            else
            {
                await userDialogs.AlertAsync("Send 4096 Data Saving Command success, it will take about 10 seconds to finish the process, please wait until it finished!!");

                // Start Counter
                WaitingTime = 10;
                WaitingTimeStr = "10s";
                // The countdown is a fixed ten seconds and does not query the board.
                do
                {
                    await Task.Delay(1000);
                    WaitingTime--;
                    WaitingTimeStr = WaitingTime.ToString() + "s";
                } while (WaitingTime != 0);
                WaitingTimeStr = "";
            }

            return rc;
        }

        /// <summary>
        /// DataNum is sent with the store command. DataReadIndex picks the channel that
        /// MeasureData4096ReadOne reads and is clamped below DataNum.
        /// </summary>
        public ushort DataNum;
        public ushort DataReadIndex;

        String _ReadWaveProgressStr;
        public String ReadWaveProgressStr
        {
            get { return _ReadWaveProgressStr; }
            set
            {
                if (String.Equals(_ReadWaveProgressStr, value, StringComparison.Ordinal)) { return; }
                _ReadWaveProgressStr = value;
                RaisePropertyChanged(() => ReadWaveProgressStr);
            }
        }

        /// <summary>
        /// Integer percent of the 2048 words read. Its setter also notifies
        /// ReadWaveProgressPercent.
        /// </summary>
        int _ReadWaveProgress;
        public int ReadWaveProgress
        {
            get { return _ReadWaveProgress; }
            set
            {
                if (_ReadWaveProgress == value) { return; }
                _ReadWaveProgress = value;
                RaisePropertyChanged(() => ReadWaveProgressPercent);
                RaisePropertyChanged(() => ReadWaveProgress);
            }
        }

        public float ReadWaveProgressPercent
        {
            get { return ReadWaveProgress / 100.0f; }
        }


        /// <summary>
        /// Reads channel index in chunks of at most 125 registers, the Modbus per-request limit,
        /// and sets the device read address before each chunk. 2048 words take 16 chunks of 125
        /// plus one of 48. The data goes into MeasureData[index], and the returned array only
        /// signals success. Null means an address or read request failed, and chunks already copied
        /// stay in place.
        /// </summary>
        public async Task<ushort[]> _ReadMeasureData4096(ushort index)
        {
            ushort dataCount = 4096 / 2;
            ushort[] Reg = new ushort[dataCount];

            int progress = 0;
            int rxlen = 0;
            rxlen = 0;

            while (rxlen < dataCount)
            {
                int pack;
                if ((dataCount - rxlen) > 125)
                    pack = 125;
                else
                    pack = dataCount - rxlen;

                UInt16 offset = (UInt16)rxlen;

                if (await _sfcMaster.DataSetAddr4096(index, offset) == false)
                {
                    return null;
                }

                var value = await _sfcMaster.ReadMeasureData4096(index, (ushort)pack);
                if (value != null)
                {
                    for (int i = 0; i < pack; i++)
                    {
                        MeasureData[index][offset + i] = value[i];
                    }
                }
                else
                {
                    return null;
                }

                rxlen += pack;

                // Integer percent of words received; after the first chunk it is 125 * 100 / 2048
                // = 6. ReadWaveProgress is only ever raised here, never lowered.
                progress = (rxlen * 100) / (dataCount);
                if (progress > (ReadWaveProgress))
                {
                    ReadWaveProgress = progress;
                    ReadWaveProgressStr = ReadWaveProgress.ToString() + "%";
                    System.Console.WriteLine(System.Environment.NewLine + ReadWaveProgress.ToString() + "%");
                }
            }

            return Reg;
        }

        /// <summary>
        /// Resets progress, clamps the read index, makes sure buffers exist, reads one channel,
        /// then unpacks all channels into WaveData. It returns false only when the read fails; a
        /// failed unpack still returns true after its alert.
        /// </summary>
        public async Task<bool> MeasureData4096ReadOne()
        {
            var dataCount = 4096 / 2;
            var userDialogs = Mvx.IoCProvider.Resolve<IUserDialogs>();

            ReadWaveProgress = 0;
            ReadWaveProgressStr = "0%";

            // With DataNum 1, any index of 1 or more becomes 0. A DataNum of 0 would make the cast
            // wrap to 65535.
            if (DataReadIndex >= DataNum)
            {
                DataReadIndex = (ushort)(DataNum - 1);
            }

            if (MeasureData == null)
            {
                MeasureData = new ushort[6][];
            }

            for (int index = 0; index < MeasureData.Length; index++)
            {
                if (MeasureData[index] == null)
                {
                    MeasureData[index] = new ushort[dataCount];
                }
            }

            System.Console.WriteLine("Start to read  measuring data ...");

            if (await _ReadMeasureData4096(DataReadIndex) != null)
            {
                if (MeasureData4096Save() == true)
                {
                    await userDialogs.AlertAsync("Read and Save measuring data success!");
                }
                else
                {
                    await userDialogs.AlertAsync(" Save measuring data failed!");
                }
            }
            else
            {
                // A failed read clears the partial percentage left by the chunk loop.
                ReadWaveProgress = 0;
                ReadWaveProgressStr = "0%";
                await userDialogs.AlertAsync("Read measuring data failed!");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Unpacks every MeasureData channel, not only the one just read, into WaveData as bytes,
        /// low byte first. A word 0x1A2B at index i becomes 0x2B at 2i and 0x1A at 2i+1, so 2048
        /// words fill 4096 entries. Any exception makes it return false.
        /// </summary>
        public bool MeasureData4096Save()
        {
            var dataCount = 4096;

            try
            {

                // WaveData is sized from MeasureData's channel count only when it is null. Any
                // channel without an array gets one with 4096 entries.
                if (WaveData == null)
                {
                    WaveData = new ushort[MeasureData.Length][];
                }
                for (int index = 0; index < WaveData.Length; index++)
                {
                    if (WaveData[index] == null)
                    {
                        WaveData[index] = new ushort[dataCount];
                    }
                }

                for (int ch = 0; ch < MeasureData.Length; ch++)
                {
                    for (int index = 0; index < MeasureData[ch].Length; index++)
                    {
                        WaveData[ch][index * 2] = (ushort)((MeasureData[ch][index]) & 0x00FF);
                        WaveData[ch][index * 2 + 1] = (ushort)((MeasureData[ch][index] >> 8) & 0x00FF);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                return false;
            }

        }

        /// <summary>
        /// Builds the CSV text used by both export paths. Radar sensors get name,value rows and
        /// then a Peaks row. Other sensors get their rows, the power table on one line and, when
        /// WaveData is not null, one numbered row per entry of channel 0. Each table value ends
        /// with a comma, so four peaks a, b, c, d give "a,b,c,d,".
        /// </summary>
        public string GetCsvString()
        {
            string csvString = "";
            if (ProductId.IsRadarLevelSensor())
            {
                csvString += "MeasureValue," + MeasureVal + "\n";
                csvString += "Current," + CurrentVal + "\n";
                csvString += "FirmVersion," + FirmVersion + "\n";
                csvString += "Error Code," + ErrorCode + "\n";
                csvString += "BleMac," + BleMac + "\n";


                csvString += "Peaks" + "\n";
                for (int i = 0; i < Peaks.Count; i++)
                {
                    // The peaks row has no closing newline and ends the text.
                    csvString += Peaks[i].Value + ",";
                }
            }
            else
            {
                csvString += "TurstDistanceCm," + TurstDistanceCm + "\n";
                csvString += "FirmVersion," + FirmVersion + "\n";
                csvString += "Status," + Status + "\n";

                csvString += "Power Table" + "\n";
                for (int i = 0; i < PowerTable.Count; i++)
                {
                    csvString += PowerTable[i].Value + ",";
                }
                csvString += "\n";

                if (WaveData != null)
                {

                    // A header row, then rows numbered from 1; a 4096-entry channel gives rows 1
                    // to 4096.
                    csvString += "Num,";
                    csvString += "Wave Data";
                    for (int i = 0; i < WaveData[0].Length; i++)
                    {
                        csvString += "\n";
                        csvString += "";
                        csvString += "";
                        csvString += (i + 1).ToString() + ",";
                        csvString += WaveData[0][i].ToString();
                    }

                }


            }
            return csvString;
        }




        /// <summary>
        /// Six channels of raw 16-bit words read from the board, each allocated only when a 4096
        /// command first needs it.
        /// </summary>
        ushort[][] MeasureData;

        /// <summary>
        /// Byte-per-entry copy of MeasureData made by MeasureData4096Save and read by GetCsvString.
        /// </summary>
        ushort[][] WaveData;
        List<byte> WaveByteBuffer;











        /// <summary>
        /// Runs the same storage-permission, CSV-write and share sequence as the ShareCommand body.
        /// </summary>
        async Task ExportcsvFile()
        {
            var userDialogs = Mvx.Resolve<IUserDialogs>();

            PermissionStatus status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
            if (status != PermissionStatus.Granted)
            {
                if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Storage))
                {
                    await userDialogs.AlertAsync(Resources.SpDatalogFileXFViewModel_Alert_AcessText, Resources.SpDatalogFileXFViewModel_Alert_AcessTitle, Resources.G_OK);
                }

                var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Storage);
                if (results.ContainsKey(Permission.Storage))
                {
                    status = results[Permission.Storage];
                }
            }

            if (status == PermissionStatus.Granted)
            {
                try
                {
                    var fileStore = Mvx.IoCProvider.Resolve<IMvxFileStore>();
                    string datalogFileName = $"{ProductId}-{ DateTime.Now.ToString("yyyy-MM-dd")}.csv";
                    string datalogFilePath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "/" + datalogFileName;
                    NativePathName = fileStore.NativePath(datalogFilePath);
                    ShareTitle = Resources.LevelDatalogViewModel_WriteFile_SharetTitle;

                    var csvStr = GetCsvString();
                    fileStore.WriteFile(datalogFilePath, csvStr);
                }
                catch (Exception ex)
                {
                    LogUtil.Info(ex);
                }
                var shareFile = new Xamarin.Essentials.ShareFileRequest
                {
                    Title = ShareTitle,
                    File = new Xamarin.Essentials.ShareFile(NativePathName)
                };
                Xamarin.Essentials.Share.RequestAsync(shareFile);

                // Toast in iOS does not work properly
                if (!isiOS)
                {
                    userDialogs.Toast(String.Format(Resources.LevelDatalogViewModel_Toast_DataExport, NativePathName));
                }
            }
            else if (status != PermissionStatus.Unknown)
            {
                await userDialogs.AlertAsync(Resources.LevelDatalogViewModel_Dialog_AccessDenied, Resources.LevelDatalogViewModel_Dialog_AccessDeniedHeader, Resources.G_OK);
            }
        }
    }
}
