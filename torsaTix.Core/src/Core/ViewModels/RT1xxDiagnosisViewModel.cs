/*
 * Backs a probe diagnosis page: LoadDiagnosisAsync reads bias, spectrum and range registers over
 * Modbus and formats them into bindable string properties. The Bluetooth region runs device
 * operations that pause live value reading with ToggleDeviceValueReading(false) and turn it back
 * on afterwards. History export builds CSV rows in receivedstr one record at a time over the
 * master's stream resource, using input_num, version and CustomName set during the download; CCD
 * export fills LiveCCDstr and AirCCDstr. Share commands created after a download write those
 * buffers to a file through GetCsvString or GetCCDString, which also empty them, so a share must
 * follow a fresh download to contain data rows.
 */
using Acr.UserDialogs;
using Modbus.Utility;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Commands;
using MvvmCross.Plugin.File;
using MvvmCross.ViewModels;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using torsaTix.Model;
using torsaTix.Modbus;
using torsaTix.Mldp;
using FRResources = torsaTix.Core.Resources.Resources;
using Xamarin.Essentials;
using PermissionStatus = Plugin.Permissions.Abstractions.PermissionStatus;

namespace torsaTix.Core.ViewModels      

{
    /// <summary>
    /// viewmodel for <see cref="Probe"/> alarm diagnosis page. This view model can be used with dependency injection
    /// </summary>
    [MvvmCross.Preserve(AllMembers = true)]
    public class RT1xxDiagnosisViewModel : ProbeDiagnosisViewModel
    {
        protected override Model.Probe Probe { get; }
        public string VersionInfo;
        /// <summary>
        /// Record count for the history export, chosen from the export selection and clamped to
        /// 83000 and DataNum. SetSaveTimeAsync's prompt also writes it on each keystroke, so the
        /// value is shared between those flows.
        /// </summary>
        private uint input_num;
        /// <summary>
        /// CSV body for the history export, one row per record, each ending in "\r\n"; it is reset
        /// at the start of a download and emptied by GetCsvString.
        /// </summary>
        private string receivedstr;
        /// <summary>
        /// Firmware number parsed from parameter.FwVersion during a history download. It picks the
        /// packet length and which columns are written, and GetCsvString uses it to choose the
        /// header. It stays 0 until a download parses it, which gives the shorter header.
        /// </summary>
        private int version;
        /// <summary>
        /// Page parameter from the constructor; the download code reads FwVersion and ProductId
        /// from it.
        /// </summary>
        private DevicePageParameter parameter;

        /// <summary>
        /// Hands both dependencies to the base class and keeps the page parameter for the firmware
        /// and product checks done later.
        /// </summary>
        public RT1xxDiagnosisViewModel(RT1xxModbusBleMaster ble, DevicePageParameter name) : base(ble, name)
        {
            parameter = name;
        }
        private string[] _diagnosisConditions;
        /// <summary>
        /// The setter compares arrays by reference, so assigning a new array with the same contents
        /// still raises the change notification.
        /// </summary>
        public string[] DiagnosisConditions
        {
            get { return _diagnosisConditions; }
            protected set
            {
                if (Equals(DiagnosisConditions, value))
                {
                    return;
                }

                _diagnosisConditions = value;
                RaisePropertyChanged(() => DiagnosisConditions);
            }
        }
        private string _megBias;
        /// <summary>
        /// Each formatted-value property below uses the same pattern: an ordinal string comparison
        /// skips the assignment and the notification when the text is unchanged, so re-reading an
        /// identical register value causes no UI update.
        /// </summary>
        public string MegBias
        {
            get { return _megBias; }
            set
            {
                if (string.Equals(_megBias, value, StringComparison.Ordinal))
                {
                    return;
                }

                _megBias = value;
                RaisePropertyChanged(() => MegBias);
            }
        }
        private string _mpgBias;
        public string MpgBias
        {
            get { return _mpgBias; }
            set
            {
                if (string.Equals(_mpgBias, value, StringComparison.Ordinal))
                {
                    return;
                }

                _mpgBias = value;
                RaisePropertyChanged(() => MpgBias);
            }
        }
        private string _alvBias;
        public string AlvBias
        {
            get { return _alvBias; }
            set
            {
                if (string.Equals(_alvBias, value, StringComparison.Ordinal))
                {
                    return;
                }

                _alvBias = value;
                RaisePropertyChanged(() => AlvBias);
            }
        }
        private string _alvPlusBias;
        public string AlvPlusBias
        {
            get { return _alvPlusBias; }
            set
            {
                if (string.Equals(_alvPlusBias, value, StringComparison.Ordinal))
                {
                    return;
                }

                _alvPlusBias = value;
                RaisePropertyChanged(() => AlvPlusBias);
            }
        }
        private string _brixBias;
        public string BrixBias
        {
            get { return _brixBias; }
            set
            {
                if (string.Equals(_brixBias, value, StringComparison.Ordinal))
                {
                    return;
                }

                _brixBias = value;
                RaisePropertyChanged(() => BrixBias);
            }
        }
        private string _geoBias;
        public string GeoBias
        {
            get { return _geoBias; }
            set
            {
                if (string.Equals(_geoBias, value, StringComparison.Ordinal))
                {
                    return;
                }

                _geoBias = value;
                RaisePropertyChanged(() => GeoBias);
            }
        }

        private uint _dataNum;
        /// <summary>
        /// Total number of stored log records, read from the spectrum block. The history exports
        /// clamp their record count to it, and the All Log choice uses it directly.
        /// </summary>
        public uint DataNum
        {
            get { return _dataNum; }
            set
            {
                if (_dataNum == value)
                {
                    return;
                }
                _dataNum = value;
                this.RaisePropertyChanged(() => DataNum);
            }
        }
        private string _edge;
        public string Edge
        {
            get { return _edge; }
            set
            {
                if (string.Equals(_edge, value, StringComparison.Ordinal))
                {
                    return;
                }

                _edge = value;
                RaisePropertyChanged(() => Edge);
            }
        }
        private string _fistYmax;
        public string FistYmax
        {
            get { return _fistYmax; }
            set
            {
                if (string.Equals(_fistYmax, value, StringComparison.Ordinal))
                {
                    return;
                }

                _fistYmax = value;
                RaisePropertyChanged(() => FistYmax);
            }
        }
        private string _secYmax;
        public string SecYmax
        {
            get { return _secYmax; }
            set
            {
                if (string.Equals(_secYmax, value, StringComparison.Ordinal))
                {
                    return;
                }

                _secYmax = value;
                RaisePropertyChanged(() => SecYmax);
            }
        }
        private string _specTemp;
        public string SpecTemp
        {
            get { return _specTemp; }
            set
            {
                if (string.Equals(_specTemp, value, StringComparison.Ordinal))
                {
                    return;
                }

                _specTemp = value;
                RaisePropertyChanged(() => SpecTemp);
            }
        }
        private string _firstEdg;
        public string FirstEdg
        {
            get { return _firstEdg; }
            set
            {
                if (string.Equals(_firstEdg, value, StringComparison.Ordinal))
                {
                    return;
                }

                _firstEdg = value;
                RaisePropertyChanged(() => FirstEdg);
            }
        }
        private string _firstBestEdg;
        public string FirstBestEdg
        {
            get { return _firstBestEdg; }
            set
            {
                if (string.Equals(_firstBestEdg, value, StringComparison.Ordinal))
                {
                    return;
                }

                _firstBestEdg = value;
                RaisePropertyChanged(() => FirstBestEdg);
            }
        }
        private string _secEdg;
        public string SecEdg
        {
            get { return _secEdg; }
            set
            {
                if (string.Equals(_secEdg, value, StringComparison.Ordinal))
                {
                    return;
                }

                _secEdg = value;
                RaisePropertyChanged(() => SecEdg);
            }
        }
        private string _peakNum;
        public string PeakNum
        {
            get { return _peakNum; }
            set
            {
                if (string.Equals(_peakNum, value, StringComparison.Ordinal))
                {
                    return;
                }

                _peakNum = value;
                RaisePropertyChanged(() => PeakNum);
            }
        }
        private string _dysmoothmax;
        public string Dysmoothmax
        {
            get { return _dysmoothmax; }
            set
            {
                if (string.Equals(_dysmoothmax, value, StringComparison.Ordinal))
                {
                    return;
                }

                _dysmoothmax = value;
                RaisePropertyChanged(() => Dysmoothmax);
            }
        }
        private string _secBestEdg;
        public string SecBestEdg
        {
            get { return _secBestEdg; }
            set
            {
                if (string.Equals(_secBestEdg, value, StringComparison.Ordinal))
                {
                    return;
                }

                _secBestEdg = value;
                RaisePropertyChanged(() => SecBestEdg);
            }
        }

        private string _alvMax;
        public string AlvMax
        {
            get { return _alvMax; }
            set
            {
                if (string.Equals(_alvMax, value, StringComparison.Ordinal))
                {
                    return;
                }

                _alvMax = value;
                RaisePropertyChanged(() => AlvMax);
            }
        }
        private string _alvMin;
        public string AlvMin
        {
            get { return _alvMin; }
            set
            {
                if (string.Equals(_alvMin, value, StringComparison.Ordinal))
                {
                    return;
                }

                _alvMin = value;
                RaisePropertyChanged(() => AlvMin);
            }
        }

        private string _alvPlusMax;
        public string AlvPlusMax
        {
            get { return _alvPlusMax; }
            set
            {
                if (string.Equals(_alvPlusMax, value, StringComparison.Ordinal))
                {
                    return;
                }

                _alvPlusMax = value;
                RaisePropertyChanged(() => AlvPlusMax);
            }
        }
        private string _alvPlusMin;
        public string AlvPlusMin
        {
            get { return _alvPlusMin; }
            set
            {
                if (string.Equals(_alvPlusMin, value, StringComparison.Ordinal))
                {
                    return;
                }

                _alvPlusMin = value;
                RaisePropertyChanged(() => AlvPlusMin);
            }
        }
        private string _brixMax;
        public string BrixMax
        {
            get { return _brixMax; }
            set
            {
                if (string.Equals(_brixMax, value, StringComparison.Ordinal))
                {
                    return;
                }

                _brixMax = value;
                RaisePropertyChanged(() => BrixMax);
            }
        }
        private string _brixMin;
        public string BrixMin
        {
            get { return _brixMin; }
            set
            {
                if (string.Equals(_brixMin, value, StringComparison.Ordinal))
                {
                    return;
                }

                _brixMin = value;
                RaisePropertyChanged(() => BrixMin);
            }
        }
        private string _megMax;
        public string MegMax
        {
            get { return _megMax; }
            set
            {
                if (string.Equals(_megMax, value, StringComparison.Ordinal))
                {
                    return;
                }

                _megMax = value;
                RaisePropertyChanged(() => MegMax);
            }
        }
        private string _megMin;
        public string MegMin
        {
            get { return _megMin; }
            set
            {
                if (string.Equals(_megMin, value, StringComparison.Ordinal))
                {
                    return;
                }

                _megMin = value;
                RaisePropertyChanged(() => MegMin);
            }
        }
        private string _mpgMax;
        public string MpgMax
        {
            get { return _mpgMax; }
            set
            {
                if (string.Equals(_mpgMax, value, StringComparison.Ordinal))
                {
                    return;
                }

                _mpgMax = value;
                RaisePropertyChanged(() => MpgMax);
            }
        }
        private string _mpgMin;
        public string MpgMin
        {
            get { return _mpgMin; }
            set
            {
                if (string.Equals(_mpgMin, value, StringComparison.Ordinal))
                {
                    return;
                }

                _mpgMin = value;
                RaisePropertyChanged(() => MpgMin);
            }
        }
        private string _geoMax;
        public string GeoMax
        {
            get { return _geoMax; }
            set
            {
                if (string.Equals(_geoMax, value, StringComparison.Ordinal))
                {
                    return;
                }

                _geoMax = value;
                RaisePropertyChanged(() => GeoMax);
            }
        }
        private string _geoMin;
        public string GeoMin
        {
            get { return _geoMin; }
            set
            {
                if (string.Equals(_geoMin, value, StringComparison.Ordinal))
                {
                    return;
                }

                _geoMin = value;
                RaisePropertyChanged(() => GeoMin);
            }
        }
        private string _nDMax;
        public string nDMax
        {
            get { return _nDMax; }
            set
            {
                if (string.Equals(_nDMax, value, StringComparison.Ordinal))
                {
                    return;
                }

                _nDMax = value;
                RaisePropertyChanged(() => nDMax);
            }
        }

        /// <summary>
        /// Hides the base property behind a cast to ProbeModbusMaster, so reading it throws
        /// InvalidCastException if the base master is of another type. The export methods narrow it
        /// further with an as-cast to RT1xxModbusBleMaster and skip the device calls when that
        /// yields null.
        /// </summary>
        public new ProbeModbusMaster ModbusRtuMaster
        {
            get { return (ProbeModbusMaster)base.ModbusRtuMaster; }
        }

        /// <summary>
        /// Reads five register blocks in sequence and decodes each 32-bit value from two
        /// consecutive registers. Any exception from a read propagates to the caller and leaves the
        /// properties set after that point unchanged.
        /// </summary>
        public override async Task LoadDiagnosisAsync()
        {
            // Reads 21 registers from 44001, but only indices 0 to 7 and 18 to 19 are decoded. In
            // each pair the second register is passed to GetSingle as the high-order word, so
            // biasData[1] and biasData[0] together give MegBias.
            var biasData = await ModbusRtuMaster.ReadMultipleRegisters(44001, 21);
            MegBias = ModbusUtility.GetSingle(biasData[1], biasData[0]).ToString("F1");
            MpgBias = ModbusUtility.GetSingle(biasData[3], biasData[2]).ToString("F1");
            AlvBias = ModbusUtility.GetSingle(biasData[5], biasData[4]).ToString("F1");
            BrixBias = ModbusUtility.GetSingle(biasData[7], biasData[6]).ToString("F1");
            AlvPlusBias = ModbusUtility.GetSingle(biasData[19], biasData[18]).ToString("F1");

            // GeoBias comes from its own two-register read at 44043, decoded with the same word
            // order.
            var geoBiasData = await ModbusRtuMaster.ReadMultipleRegisters(44043, 2);
            GeoBias = ModbusUtility.GetSingle(geoBiasData[1], geoBiasData[0]).ToString("F1");

            // The 32 registers from 46000 hold 16 pairs; the pairs starting at indices 2 to 12 are
            // not decoded. Formats differ per value: F1, F2, F3, F5, E1 scientific, or the default
            // float text.
            var spectrumData = await ModbusRtuMaster.ReadMultipleRegisters(46000, 32);
            Edge = ModbusUtility.GetSingle(spectrumData[1], spectrumData[0]).ToString("F2");
            FistYmax = ModbusUtility.GetSingle(spectrumData[15], spectrumData[14]).ToString("F3");
            Dysmoothmax = ModbusUtility.GetSingle(spectrumData[17], spectrumData[16]).ToString();
            SecYmax = ModbusUtility.GetSingle(spectrumData[19], spectrumData[18]).ToString("E1");
            // One 32-bit value packs two 16-bit counts: the low half becomes FirstEdg and the high
            // half SecEdg. For example, 0x00030002 gives FirstEdg 2 and SecEdg 3.
            FirstEdg = (ModbusUtility.GetUInt32(spectrumData[21], spectrumData[20]) & 0xFFFF).ToString();
            SecEdg = (ModbusUtility.GetUInt32(spectrumData[21], spectrumData[20]) >> 16).ToString();
            FirstBestEdg = ModbusUtility.GetSingle(spectrumData[23], spectrumData[22]).ToString("F5");
            SecBestEdg = ModbusUtility.GetSingle(spectrumData[25], spectrumData[24]).ToString("F3");
            SpecTemp = ModbusUtility.GetSingle(spectrumData[27], spectrumData[26]).ToString("F1");
            PeakNum = ModbusUtility.GetSingle(spectrumData[29], spectrumData[28]).ToString();
            // DataNum stays numeric rather than text because the export code clamps its record
            // count against it.
            DataNum = ModbusUtility.GetUInt32(spectrumData[31], spectrumData[30]);

            // The 24 registers from 52000 are twelve floats laid out as min then max for Brix,
            // Meg, Mpg, Alv, AlvPlus and Geo. Each pair uses the same word order and the F2
            // format.
            var rangeData = await ModbusRtuMaster.ReadMultipleRegisters(52000, 24);
            BrixMin = ModbusUtility.GetSingle(rangeData[1], rangeData[0]).ToString("F2");
            BrixMax = ModbusUtility.GetSingle(rangeData[3], rangeData[2]).ToString("F2");
            MegMin = ModbusUtility.GetSingle(rangeData[5], rangeData[4]).ToString("F2");
            MegMax = ModbusUtility.GetSingle(rangeData[7], rangeData[6]).ToString("F2");
            MpgMin = ModbusUtility.GetSingle(rangeData[9], rangeData[8]).ToString("F2");
            MpgMax = ModbusUtility.GetSingle(rangeData[11], rangeData[10]).ToString("F2");
            AlvMin = ModbusUtility.GetSingle(rangeData[13], rangeData[12]).ToString("F2");
            AlvMax = ModbusUtility.GetSingle(rangeData[15], rangeData[14]).ToString("F2");
            AlvPlusMin = ModbusUtility.GetSingle(rangeData[17], rangeData[16]).ToString("F2");
            AlvPlusMax = ModbusUtility.GetSingle(rangeData[19], rangeData[18]).ToString("F2");
            GeoMin = ModbusUtility.GetSingle(rangeData[21], rangeData[20]).ToString("F2");
            GeoMax = ModbusUtility.GetSingle(rangeData[23], rangeData[22]).ToString("F2");

            // nDMax is read last, from a separate two-register block at 43042.
            var nDData = await ModbusRtuMaster.ReadMultipleRegisters(43042, 2);
            nDMax = ModbusUtility.GetSingle(nDData[1], nDData[0]).ToString("F2");
        }
        #region Bluetooth
        private string _resetMessage = FRResources.RT100ClearHistoryData_Success;
        public string ResetMessage
        {
            get { return _resetMessage; }
            protected set
            {
                if (string.Equals(_resetMessage, value, StringComparison.Ordinal))
                {
                    return;
                }
                _resetMessage = value;
                RaisePropertyChanged(() => ResetMessage);
            }
        }
        private string _exportFileMessage = FRResources.RT100ExportFile_Success;
        public string ExportFileMessage
        {
            get { return _exportFileMessage; }
            protected set
            {
                if (string.Equals(_exportFileMessage, value, StringComparison.Ordinal))
                {
                    return;
                }
                _exportFileMessage = value;
                RaisePropertyChanged(() => ExportFileMessage);
            }
        }
        private string _exportFileCancelMessage = "Export File Cancel";
        public string ExportFileCancelMessage
        {
            get { return _exportFileCancelMessage; }
            protected set
            {
                if (string.Equals(_exportFileCancelMessage, value, StringComparison.Ordinal))
                {
                    return;
                }
                _exportFileCancelMessage = value;
                RaisePropertyChanged(() => ExportFileCancelMessage);
            }
        }
        private string _exportErrorMessage = "Export File Error";
        public string ExportErrorMessage
        {
            get { return _exportErrorMessage; }
            protected set
            {
                if (string.Equals(_exportErrorMessage, value, StringComparison.Ordinal))
                {
                    return;
                }
                _exportErrorMessage = value;
                RaisePropertyChanged(() => ExportErrorMessage);
            }
        }
        private string _progressMessage = "Loding.....";
        public string ProgressMessage
        {
            get { return _progressMessage; }
            protected set
            {
                if (string.Equals(_progressMessage, value, StringComparison.Ordinal))
                {
                    return;
                }
                _progressMessage = value;
                RaisePropertyChanged(() => ProgressMessage);
            }
        }
        /// <summary>
        /// ClearDataBase shows this message instead of ResetMessage when the progress value after
        /// clearing is above 99.
        /// </summary>
        private string _effectMessage = FRResources.RT100ClearHistoryData_Success;
        public string EffectMessage
        {
            get { return _effectMessage; }
            protected set
            {
                if (string.Equals(_effectMessage, value, StringComparison.Ordinal))
                {
                    return;
                }
                _effectMessage = value;
                RaisePropertyChanged(() => EffectMessage);
            }
        }
        private string _rt100ClearDataBaseMessage = FRResources.RT100InputPasswordClearDataBase_Text;
        public string RT100ClearDataBaseMessage
        {
            get { return _rt100ClearDataBaseMessage; }
            protected set
            {
                if (string.Equals(_rt100ClearDataBaseMessage, value, StringComparison.Ordinal))
                {
                    return;
                }
                _rt100ClearDataBaseMessage = value;
                RaisePropertyChanged(() => RT100ClearDataBaseMessage);
            }
        }
        private string _rt100Title = FRResources.RT1xxPassword_Dialog_Title;
        public string RT100Title
        {
            get { return _rt100Title; }
            protected set
            {
                if (string.Equals(_rt100Title, value, StringComparison.Ordinal))
                {
                    return;
                }
                _rt100Title = value;
                RaisePropertyChanged(() => RT100Title);
            }
        }
        protected  global::Modbus.IO.IStreamResource StreamResource { get; }
        /// <summary>
        /// The four Btn*State flags are turned off while a history or CCD transfer runs. They are
        /// turned back on by GetCsvString, by GetCCDString, or after a failed mobile CCD download.
        /// </summary>
        private bool _btnClrState = true;
        public bool BtnClrState
        {
            get { return _btnClrState; }
            set
            {
                if (_btnClrState==value)
                {
                    return;
                }
                _btnClrState = value;
                RaisePropertyChanged(() => BtnClrState);
            }
        }
        private bool _btnSetRangeState = true;
        public bool BtnSetRangeState
        {
            get { return _btnSetRangeState; }
            set
            {
                if (_btnSetRangeState == value)
                {
                    return;
                }
                _btnSetRangeState = value;
                RaisePropertyChanged(() => BtnSetRangeState);
            }
        }
        private bool _btnHistoryState = true;
        public bool BtnHistoryState
        {
            get { return _btnHistoryState; }
            set
            {
                if (_btnHistoryState == value)
                {
                    return;
                }
                _btnHistoryState = value;
                RaisePropertyChanged(() => BtnHistoryState);
            }
        }
        private bool _btnCCDState = true;
        public bool BtnCCDState
        {
            get { return _btnCCDState; }
            set
            {
                if (_btnCCDState == value)
                {
                    return;
                }
                _btnCCDState = value;
                RaisePropertyChanged(() => BtnCCDState);
            }
        }
        private int _logProgress;
        /// <summary>
        /// Progress of the history download, from 0 to 100. The setter also raises
        /// LogProgressPercent so that a bound bar sees the derived value change.
        /// </summary>
        public int LogProgress
        {
            get { return _logProgress; }
            set
            {
                if (_logProgress == value)
                {
                    return;
                }
                _logProgress = value;
                this.RaisePropertyChanged(() => LogProgressPercent);
                this.RaisePropertyChanged(() => LogProgress);
            }
        }

        /// <summary>
        /// Maps the 0 to 100 progress onto the 0 to 1 range; for example, LogProgress 37 gives
        /// 0.37. The float cast avoids integer division, which would give 0.
        /// </summary>
        public double LogProgressPercent { get { return (float)LogProgress / 100; } }

        /// <summary>
        /// Holds the literal "Visible" or "Hidden" rather than a bool; the download methods switch
        /// it.
        /// </summary>
        private string _transmissionTimeVisibility = "Hidden";
        public string TransmissionTimeVisibility
        {
            get { return _transmissionTimeVisibility; }
            set
            {
                if (string.Equals(_transmissionTimeVisibility, value, StringComparison.Ordinal))
                {
                    return;
                }
                _transmissionTimeVisibility = value;
                RaisePropertyChanged(() => TransmissionTimeVisibility);
            }
        }
        private string _transmissionTimeMessage;
        public string TransmissionTimeMessage
        {
            get { return _transmissionTimeMessage; }
            set
            {
                if (string.Equals(_transmissionTimeMessage, value, StringComparison.Ordinal))
                {
                    return;
                }
                _transmissionTimeMessage = value;
                RaisePropertyChanged(() => TransmissionTimeMessage);
            }
        }
        private int _ccdLogProgress;
        public int CCDLogProgress
        {
            get { return _ccdLogProgress; }
            set
            {
                if (_ccdLogProgress == value)
                {
                    return;
                }
                _ccdLogProgress = value;
                this.RaisePropertyChanged(() => CCDLogProgressPercent);
                this.RaisePropertyChanged(() => CCDLogProgress);
            }
        }

        /// <summary>
        /// Same 0 to 1 mapping as LogProgressPercent; the CCD download sets 50 and then 100, which
        /// give 0.5 and 1.
        /// </summary>
        public double CCDLogProgressPercent { get { return (float)CCDLogProgress / 100; } }

        private int _exportItemSelectIndex;
        /// <summary>
        /// Index into ExportItems. ReceiveDataCommand maps 0 to 5 onto record counts and treats -1
        /// as the one-hour count.
        /// </summary>
        public int ExportItemSelectIndex
        {
            get { return _exportItemSelectIndex; }
            set
            {
                if (_exportItemSelectIndex == value)
                {
                    return;
                }
                _exportItemSelectIndex = value;
                RaisePropertyChanged(() => ExportItemSelectIndex);
            }
        }
        /// <summary>
        /// ReceiveDataMobileCommand compares this text against the literals "Hour", "Day", "Week",
        /// "Half Month", "Month" and "All Log". Any other text leaves the count set by the index
        /// check or by an earlier run.
        /// </summary>
        private string _exportItemSelected = "Hour";
        public string ExportItemSelected
        {
            get { return _exportItemSelected; }
            set
            {
                if (string.Equals(_exportItemSelected, value, StringComparison.Ordinal))
                {
                    return;
                }

                _exportItemSelected = value;
                RaisePropertyChanged(() => ExportItemSelected);
            }
        }
        private int _parameterItemSelectIndex;
        public int ParameterItemSelectIndex
        {
            get { return _parameterItemSelectIndex; }
            set
            {
                if (_parameterItemSelectIndex == value)
                {
                    return;
                }
                _parameterItemSelectIndex = value;
                RaisePropertyChanged(() => ParameterItemSelectIndex);
            }
        }
        /// <summary>
        /// Either empty, or a comma followed by the device's custom name. It is built during a
        /// history download and appended to the CSV header. When it is non-empty, firmware 115 and
        /// later also writes the float at offset 42.
        /// </summary>
        private string CustomName = "";
        private string _estimatedTimeStr = "";
        public string EstimatedTimeStr
        {
            get { return _estimatedTimeStr; }
            set
            {
                if (string.Equals(_estimatedTimeStr, value, StringComparison.Ordinal))
                {
                    return;
                }

                _estimatedTimeStr = value;
                RaisePropertyChanged(() => EstimatedTimeStr);
            }
        }
        /// <summary>
        /// Order matters: ReceiveDataCommand reads position 0 as one hour (60 records) through
        /// position 5 as the full log, with 1440, 10080, 21600 and 43200 in between. That is one
        /// record per minute for a day, a week, 15 days and 30 days.
        /// </summary>
        string[] _exportItems = new string[] { FRResources.G_Hour, FRResources.G_Day, FRResources.G_Week, FRResources.G_Half_Month, FRResources.G_Month, FRResources.G_AllLog };
        public string[] ExportItems
        {
            get { return _exportItems; }
            set
            {
                if (Equals(ExportItems, value))
                {
                    return;
                }
                _exportItems = value;
                RaisePropertyChanged(() => ExportItems);
            }
        }
        string[] _parameterItems = new string[] { FRResources.G_Alv, FRResources.G_AlvPlus, FRResources.G_Brix, FRResources.G_Meg, FRResources.G_Mpg, FRResources.G_Refractometer };
        public string[] ParameterItems
        {
            get { return _parameterItems; }
            protected set
            {
                if (Equals(ParameterItems, value))
                {
                    return;
                }

                _parameterItems = value;
                RaisePropertyChanged(() => ParameterItems);
            }
        }
        private string _diagCondition;
        public string DiagCondition
        {
            get { return _diagCondition; }
            set
            {
                if (string.Equals(_diagCondition, value, StringComparison.Ordinal))
                {
                    return;
                }
                _diagCondition = value;
                RaisePropertyChanged(() => DiagCondition);

                RaisePropertyChanged(() => DiagCondition);
            }
        }
        private string _visibility;
        public string Visibility
        {
            get { return _visibility; }
            set
            {
                if (string.Equals(_visibility, value, StringComparison.Ordinal))
                {
                    return;
                }
                _visibility = value;
                RaisePropertyChanged(() => Visibility);

                RaisePropertyChanged(() => Visibility);
            }
        }
        private ReactiveCommand _shareCommand;
        /// <summary>
        /// Replaced with a new ReactiveCommand after each mobile history download; whether it can
        /// execute follows HistoryShareEnabled.
        /// </summary>
        public ReactiveCommand ShareCommand
        {
            get { return _shareCommand; }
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
        private ReactiveCommand _ccdShareCommand;
        public ReactiveCommand CCDShareCommand
        {
            get { return _ccdShareCommand; }
            set
            {
                if (Equals(_ccdShareCommand, value))
                {
                    return;
                }

                _ccdShareCommand = value;
                RaisePropertyChanged(() => CCDShareCommand);
            }
        }
        /// <summary>
        /// CSV fragments for the live and air CCD readings. Downloads append to them and
        /// GetCCDString empties them, so a second download before sharing adds to the existing
        /// text.
        /// </summary>
        private string AirCCDstr = "";
        private string LiveCCDstr = "";

        private string _nativePathName;
        public string NativePathName
        {
            get { return _nativePathName; }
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
            get { return _shareTitle; }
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

        private bool _ccdShareEnabled;

        public bool CCDShareEnabled
        {
            get { return _ccdShareEnabled; }
            set
            {
                if (_ccdShareEnabled == value)
                {
                    return;
                }

                _ccdShareEnabled = value;
                RaisePropertyChanged(() => CCDShareEnabled);
            }
        }
        private bool _clearHistoryDataEnabled = true;
        public bool ClearHistoryDataEnabled
        {
            get { return _clearHistoryDataEnabled; }
            set
            {
                if (_clearHistoryDataEnabled == value)
                {
                    return;
                }
                _clearHistoryDataEnabled = value;
                RaisePropertyChanged(() => ClearHistoryDataEnabled);
            }
        }
        private bool _historyShareEnabled;
        public bool HistoryShareEnabled
        {
            get { return _historyShareEnabled; }
            set
            {
                if (_historyShareEnabled == value)
                {
                    return;
                }
                _historyShareEnabled = value;
                RaisePropertyChanged(() => HistoryShareEnabled);
            }
        }
        private int _clearDataBaseProgress;
        /// <summary>
        /// Progress of the database clear; the setter raises ClearDataBaseProgressPercent as well,
        /// which maps it onto 0 to 1 in the same way as LogProgressPercent.
        /// </summary>
        public int ClearDataBaseProgress
        {
            get { return _clearDataBaseProgress; }
            protected set
            {
                if (_clearDataBaseProgress == value)
                {
                    return;
                }

                _clearDataBaseProgress = value;
                this.RaisePropertyChanged(() => ClearDataBaseProgressPercent);
                this.RaisePropertyChanged(() => ClearDataBaseProgress);
            }
        }

        public double ClearDataBaseProgressPercent { get { return (float)ClearDataBaseProgress / 100; } }
        /// <summary>
        /// Set by ResumeReading(true). ReceiveDataCommand clears it at the start and checks it
        /// before each record to stop the transfer.
        /// </summary>
        bool Cancel = false;
        public ICommand ClearDataBaseAsyncCommand
        {
            get { return new MvxCommand(ClearDataBase); }
        }
        /// <summary>
        /// Prompts for confirmation, asks the device to clear its stored data, waits through
        /// ClearDataBaseTask, then reloads the diagnosis values and reports the outcome.
        /// ClearHistoryDataEnabled is off for the whole run, including when the prompt is
        /// cancelled, and is turned back on at the end.
        /// </summary>
        public async void ClearDataBase()
        {
            var dialogs = Mvx.Resolve<IUserDialogs>();
            ClearHistoryDataEnabled = false;
            // The prompt is a password-style field. OnTextChanged marks the input valid only when
            // the text equals "yes" exactly; the comparison is case-sensitive, so "Yes" is
            // rejected.
            var clearDatabaseDialogResult = await dialogs.PromptAsync(new PromptConfig
            {
                IsCancellable = true,
                OkText = FRResources.G_OK,
                InputType = InputType.Password,
                Title = RT100Title,
                Message = RT100ClearDataBaseMessage,
                OnTextChanged = (arg) =>
                {
                    // Empty input arrives as a null value and counts as invalid.
                    if (arg.Value != null)
                    {
                        try
                        {
                            var inVal = Convert.ToString(arg.Value);
                            arg.IsValid = inVal == "yes";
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

            // Reached only when the user confirms; cancelling goes straight to re-enabling the
            // button.
            if (clearDatabaseDialogResult.Ok)
            {
                await UserDialogs.Instance.AlertAsync(FRResources.RT100ClearDataBase_Waiting);
                // Live reading is paused before the clear; ClearDataBaseTask turns it back on
                // after its wait.
                ToggleDeviceValueReading(false);

                UserDialogs.Instance.ShowLoading(FRResources.G_Wiping);
                // Passing null makes the task report its progress through ClearDataBaseProgress
                // rather than through a dialog.
                await ClearDataBaseTask(null);
                // ClearDataBaseTask leaves the progress at 98 (see its loop), so this branch runs.
                // Progress is forced to 100, the values are reloaded a second time, the loading
                // indicator is hidden, and ResetMessage is shown before progress returns to 0.
                if (ClearDataBaseProgress <= 99)
                {
                    ClearDataBaseProgress = 100;
                    await LoadDiagnosisAsync();
                    UserDialogs.Instance.HideLoading();
                    await dialogs.AlertAsync(ResetMessage);
                    ClearDataBaseProgress = 0;
                }
                else
                {
                    await dialogs.AlertAsync(EffectMessage);
                }
            }
            ClearHistoryDataEnabled = true;
        }
        /// <summary>
        /// Sends the clear request when the master is an RT1xxModbusBleMaster, then waits a fixed
        /// 200 seconds without checking device feedback. Progress goes to the supplied dialog, or
        /// to ClearDataBaseProgress when vm is null. Afterwards it resumes live reading and reloads
        /// the diagnosis values.
        /// </summary>
        public async Task ClearDataBaseTask(IProgressDialog vm)
        {
            if (vm == null)
            {
                ClearDataBaseProgress = 0;
            }
            else
            { vm.PercentComplete = 0; }
            // When the master is not an RT1xxModbusBleMaster, no clear request is sent, but the
            // 200-second wait still runs.
            var probeModbusRtuMaster = ModbusRtuMaster as RT1xxModbusBleMaster;
            if (probeModbusRtuMaster != null)
            {
                await probeModbusRtuMaster.ClearDataBase();
            }

            // Each pass waits one second and sets progress to (int)(Timeout * 0.5) - 1. Passes 0
            // and 1 give -1, pass 100 gives 49, and the last pass, 199, gives 98.
            for (int Timeout = 0; Timeout < 200; Timeout++)
            {
                await Task.Delay(1000);
                if (vm == null)
                {
                    ClearDataBaseProgress = (int)(Timeout * 0.5) - 1;
                }
                else
                { vm.PercentComplete = (int)(Timeout * 0.5) - 1; }
            }
            ToggleDeviceValueReading(true);
            await LoadDiagnosisAsync();
        }

        /// <summary>
        /// Builds the history CSV: the header (with the GEO column only when version is above 101)
        /// plus CustomName, then the rows in receivedstr. It also resumes live reading, re-enables
        /// the transfer buttons, zeroes LogProgress and empties receivedstr, so a second call
        /// returns only the header.
        /// </summary>
        public string GetCsvString()
        {
            string filetext = "time,Edge,Temp,nD,PG,EG,Brix,ALV,ALVPLUS,GEO";
            if(version <= 101)
            {
                filetext = "time,Edge,Temp,nD,PG,EG,Brix,ALV,ALVPLUS";
            }
            filetext += CustomName + "\n";

            filetext = filetext + receivedstr;
            ToggleDeviceValueReading(true);
            BtnHistoryState = true;
            BtnCCDState = true;
            LogProgress = 0;
            receivedstr = "";
            return filetext;
        }
        public ICommand ReceiveDataMobileAsyncCommand
        {
            get { return new MvxCommand(ReceiveDataMobileCommand); }
        }
        /// <summary>
        /// Mobile history download: picks a record count from ExportItemSelected, reads the custom
        /// name and the firmware number, and starts the device export. It then polls one record per
        /// iteration into receivedstr. Afterwards it reports success or failure, enables sharing,
        /// and creates ShareCommand, which writes the CSV through GetCsvString.
        /// </summary>
        public async void ReceiveDataMobileCommand()
        {
            ToggleDeviceValueReading(false);
            torsaTix.Model.RT1xxCalResult result = Model.RT1xxCalResult.Success;
            var dialogs = Mvx.Resolve<IUserDialogs>();
            // -1 means nothing is selected; the string checks below can still override this count.
            if (ExportItemSelectIndex == -1)
            { input_num = 60; }
            if (ExportItemSelected == "Hour")
            {
                input_num = 60; 
            }
            else if (ExportItemSelected == "Day")
            {
                input_num = 1440;
                TransmissionTimeMessage = "It is expected to take 4 min.";
            }
            else if (ExportItemSelected == "Week")
            {
                input_num =10080;
                TransmissionTimeMessage = "It is expected to take 8 minutes.";
            }
            else if (ExportItemSelected == "Half Month")
            {
                input_num = 21600;
                TransmissionTimeMessage = "It is expected to take 15 minutes.";
            }
            else if (ExportItemSelected == "Month")
            {
                input_num = 43200;
                TransmissionTimeMessage = "It is expected to take 30 minutes.";
            }
            else if (ExportItemSelected == "All Log")
            {
                // All Log asks for every stored record; the clamps below still cap it at 83000.
                input_num = DataNum;
                TransmissionTimeMessage = "";
            }
            // The count is clamped to 83000 and then to DataNum. The check below needs input_num
            // above 0, so nothing is downloaded when DataNum is 0.
            if (input_num >= 83000) { input_num = 83000; }
            if (input_num > DataNum) { input_num = DataNum; }
            // With Month selected and DataNum 500, input_num goes from 43200 to 500 and the
            // download runs for 500 records. DataNum 0 drops to the else branch, which only
            // resumes live reading.
            if (input_num <= 83000 && input_num <= DataNum && input_num > 0)
            {
                try
                {
                    BtnHistoryState = false;
                    BtnCCDState = false;
                    // Bytes expected per record, set from the firmware number below; 44 stays in
                    // use when parsing fails.
                    int pkglen = 44;
                    receivedstr = "";
                    UserDialogs.Instance.ShowLoading(null);
                    // Without an RT1xxModbusBleMaster, the custom name, version and export request
                    // are skipped, and polling starts with the values left from an earlier run.
                    var probeModbusRtuMaster = ModbusRtuMaster as RT1xxModbusBleMaster;
                    if (probeModbusRtuMaster != null)
                    {
                        // Six registers from 0xa815 carry the custom name. Bit 0x0200 of the first
                        // register decides whether it is used at all, and GetString is called with
                        // arguments 2 and 4 to extract the text.
                        var CustomNameData = await ModbusRtuMaster.ReadMultipleRegisters(0xa815, 6);
                        CustomName = ModbusUtility.GetString(CustomNameData, 2, 4);
                        CustomName = "," + CustomName;
                        if ((CustomNameData[0] & 0x0200) == 0) { CustomName = ""; }
                        // The firmware number is whatever follows the first four characters of
                        // FwVersion; for example, four leading characters followed by "115" give
                        // version 115. Remove throws if FwVersion is shorter than four characters,
                        // and that exception lands in the catch below as a communication error.
                        if (int.TryParse(parameter.FwVersion.Remove(0, 4), out version))
                        {
                            // Mapping: 115 and up gives 48 bytes, 101 to 114 gives 44, exactly 59
                            // gives 36, and anything else gives 40.
                            if (version >= 115)
                            {
                                pkglen = 48;
                            }
                            else if (version >= 101 && version < 115)
                            {
                                pkglen = 44;
                            }
                            else if (version == 59)
                            {
                                pkglen = 36;
                            }
                            else
                            {
                                pkglen = 40;
                            }
                        }
                        // Tells the device how many records to send; the polling loop below then
                        // pulls them one at a time.
                        await probeModbusRtuMaster.ExportFile(input_num);
                    }
                    // The MLDP delay is raised to 2000 for the transfer and restored to its
                    // default after the try block, on both success and failure.
                    BleCharacteristic.SetMldpDelay(2000);
                    TransmissionTimeVisibility = "Visible";
                    LogProgress = 0;
                    // Timestamps are synthetic: record i is stamped with a fixed base time plus i
                    // minutes, rather than a time read from the device.
                    DateTime time = new DateTime(2020, 1, 1);
                    // Runs input_num + 1 iterations. The first sends 0x78, the middle ones send
                    // 0x61, and the last (i equal to input_num) sends nothing and only updates
                    // progress, so input_num rows are written.
                    for (int i = 0; i < input_num + 1; i++)
                    {
                        if (i == 0)
                        {
                            byte[] buff = new byte[] { 0x78 };
                            // The first record is requested with 0x78 and read without the ending
                            // check; every record is then decoded at the same offsets.
                            var response = await ModbusRtuMaster.StreamResource.WriteReadAsyncNoCheckEnding(buff, pkglen, 0);
                            receivedstr += time.AddMinutes(i).ToString("dd HH: mm:ss");
                            receivedstr += ",";
                            // Seven 4-byte floats always come from offsets 6 to 30; the first six
                            // bytes of a record are not decoded.
                            receivedstr += BitConverter.ToSingle(response, 6);
                            receivedstr += ",";
                            receivedstr += BitConverter.ToSingle(response, 10);
                            receivedstr += ",";
                            receivedstr += BitConverter.ToSingle(response, 14);
                            receivedstr += ",";
                            receivedstr += BitConverter.ToSingle(response, 18);
                            receivedstr += ",";
                            receivedstr += BitConverter.ToSingle(response, 22);
                            receivedstr += ",";
                            receivedstr += BitConverter.ToSingle(response, 26);
                            receivedstr += ",";
                            receivedstr += BitConverter.ToSingle(response, 30);

                            // Later values are added only when the record is long enough: offset
                            // 34 from 40 bytes, 38 from 44, and 42 from 48, but only if a custom
                            // name is present.
                            if (pkglen >= 40)
                            {
                                receivedstr += ",";
                                receivedstr += BitConverter.ToSingle(response, 34);
                            }
                            if (pkglen >= 44)
                            {
                                receivedstr += ",";
                                receivedstr += BitConverter.ToSingle(response, 38);
                            }
                            if (pkglen >= 48&&CustomName!="")
                            {
                                receivedstr += ",";
                                receivedstr += BitConverter.ToSingle(response, 42);
                            }

                            receivedstr += "\r\n";
                        }
                        else
                        {
                            byte[] buff = new byte[] { 0x61 };

                            if (i != input_num)
                            {
                                var response = await ModbusRtuMaster.StreamResource.WriteReadAsync(buff, pkglen, 0);
                                receivedstr = (receivedstr + time.AddMinutes(i).ToString("dd HH: mm:ss") + ",");
                                receivedstr = (receivedstr + BitConverter.ToSingle(response, 6) + ",");
                                receivedstr = (receivedstr + BitConverter.ToSingle(response, 10) + ",");
                                receivedstr = (receivedstr + BitConverter.ToSingle(response, 14) + ",");
                                receivedstr = (receivedstr + BitConverter.ToSingle(response, 18) + ",");
                                receivedstr = (receivedstr + BitConverter.ToSingle(response, 22) + ",");
                                receivedstr = (receivedstr + BitConverter.ToSingle(response, 26) + ",");
                                receivedstr = (receivedstr + BitConverter.ToSingle(response, 30) + ",");
                                if (pkglen >= 40)
                                {
                                    receivedstr = (receivedstr + BitConverter.ToSingle(response, 34) + ",");
                                }
                                if (pkglen >= 44)
                                {
                                    receivedstr = (receivedstr + BitConverter.ToSingle(response, 38) + ",");
                                }
                                if (pkglen >= 48&&CustomName!="")
                                {
                                    receivedstr = (receivedstr + BitConverter.ToSingle(response, 42) + ",");
                                }
                                receivedstr += "\r\n";
                            }
                        }
                        // Progress is (i + 1) / input_num as a percentage; with 60 records, i = 29
                        // gives 50.
                        LogProgress = (int)(((double)(i+1) / (double)input_num) * 100);
                    }
                    TransmissionTimeVisibility = "Hidden";
                    TransmissionTimeMessage = "";
                }
                catch (Exception)
                {
                    // Any exception, including a timeout or a reply too short for BitConverter,
                    // ends the loop and marks the result as a communication error. The rows
                    // collected so far stay in receivedstr.
                    result = Model.RT1xxCalResult.CommunicationError;
                }
                UserDialogs.Instance.HideLoading();
                BleCharacteristic.SetMldpDelayToDefault();
                // Sharing is enabled even after a failure, so a partial CSV can still be shared.
                HistoryShareEnabled = true;
                await dialogs.AlertAsync(result == Model.RT1xxCalResult.Success ? FRResources.RT100ExportFile_Success : FRResources.UserDialog_Fail);
                // The command checks storage permission, shows the rationale alert when the
                // platform asks for it, and requests the permission when it is not granted. Only a
                // granted status writes and shares the file; an Unknown status ends without any
                // message.
                ShareCommand = ReactiveCommand.Create(async () =>
                {
                    var userDialogs = Mvx.Resolve<IUserDialogs>();
                    var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
                    if (status != PermissionStatus.Granted)
                    {
                        if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Storage))
                        {
                            await userDialogs.AlertAsync(
                                FRResources.SpDatalogFileXFViewModel_Alert_AcessText,
                                FRResources.SpDatalogFileXFViewModel_Alert_AcessTitle,
                                FRResources.G_OK
                            );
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
                            var file = Mvx.IoCProvider.Resolve<IMvxFileStore>();
                            // The file name is the product id plus today's date, so exports made
                            // on the same day target the same MyDocuments path.
                            var fileName = $"{ProductId}-{DateTime.Now.ToString("yyyy-MM-dd")}.csv";
                            string storagepath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "/" + fileName;
                            NativePathName = file.NativePath(storagepath);
                            ShareTitle = FRResources.LevelDatalogViewModel_WriteFile_SharetTitle;
                            // GetCsvString empties receivedstr and resumes reading, so this must
                            // run after a download; sharing again writes only the header.
                            string filetext = GetCsvString();
                            file.WriteFile(storagepath, filetext);
                        }
                        catch (Exception ex)
                        {
                            // Write failures are only logged; the share request below still runs
                            // with whatever NativePathName holds.
                            LogUtil.Info(ex);
                        }

                        var shareFile = new ShareFileRequest
                        {
                            Title = ShareTitle,
                            File = new ShareFile(NativePathName)
                        };
                        // The call is not awaited, so the command completes without waiting for
                        // the share sheet.
                        Share.RequestAsync(shareFile);

                        // The toast with the file path is shown on every platform except iOS.
                        if (!isiOS)
                        {
                            userDialogs.Toast(string.Format(FRResources.LevelDatalogViewModel_Toast_DataExport, NativePathName));
                        }
                    }
                    else if (status != PermissionStatus.Unknown)
                    {
                        await userDialogs.AlertAsync(FRResources.LevelDatalogViewModel_Dialog_AccessDenied,
                        FRResources.LevelDatalogViewModel_Dialog_AccessDeniedHeader,
                        FRResources.G_OK);
                    }

                }, this.WhenAnyValue(x => x.HistoryShareEnabled));
                // Live reading resumes right after the command is created; GetCsvString resumes it
                // again when the file is written.
                ToggleDeviceValueReading(true);
            }
            else
            {
                ToggleDeviceValueReading(true);
            }

        }

        /// <summary>
        /// Progress-dialog history download: chooses a record count from ExportItemSelectIndex and,
        /// for firmware 128 and up, switches to four-record packets. Each packet gets up to three
        /// attempts, and its frame markers are checked before rows are appended to receivedstr.
        /// Cancel, set by ResumeReading, stops the transfer between records. Live reading is
        /// resumed later by ResumeReading or GetCsvString, not here.
        /// </summary>
        public async Task ReceiveDataCommand(IProgressDialog vm)
        {
            ToggleDeviceValueReading(false);
            Cancel = false;
            // An index outside -1 to 5 matches no branch and keeps the input_num left from the
            // previous run.
            if (ExportItemSelectIndex == -1)
            { input_num = 60; }
            if (ExportItemSelectIndex == 0)
            {
                input_num = 60;
                EstimatedTimeStr = "Serial port: 5 second.\r\nBletooth: 30 second.";
            }
            else if (ExportItemSelectIndex == 1)
            {
                input_num = 1440;
                EstimatedTimeStr = "Serial port: 2 minutes.\r\nBletooth: 11 minutes.";
            }
            else if (ExportItemSelectIndex == 2)
            {
                input_num = 10080;
                EstimatedTimeStr = "Serial port: 15 minutes.\r\nBletooth: 80 minutes.";
            }
            else if (ExportItemSelectIndex == 3)
            {
                input_num = 21600;
                EstimatedTimeStr = "Serial port: 30 minutes.\r\nBletooth: 170 minutes.";
            }
            else if (ExportItemSelectIndex == 4)
            {
                input_num = 43200;
                EstimatedTimeStr = "Serial port: 60 minutes.\r\nBletooth: 340 minutes.";
            }
            else if (ExportItemSelectIndex == 5)
            {
                input_num = DataNum;
                EstimatedTimeStr = "Depending on the total number.";
            }
            if (input_num >= 83000) { input_num = 83000; }
            if (input_num > DataNum) { input_num = DataNum; }
            var probeModbusRtuMaster = ModbusRtuMaster as RT1xxModbusBleMaster;
            if (probeModbusRtuMaster != null)
            {
                // pkglen is the number of bytes requested per poll, singlePkglen the stride
                // between records inside one packet, and PollTime the number of records per
                // packet. The defaults apply when the firmware text does not parse.
                int pkglen = 44;
                int PollTime = 1;
                int singlePkglen = 44;
                if (input_num <= 83000 && input_num <= DataNum && input_num > 0)
                {
                    try
                    {
                        BtnHistoryState = false;
                        receivedstr = "";
                        List<string> received_buff = new List<string>();
                        List<byte> History_Buff = new List<byte>();
                        var CustomNameData = await ModbusRtuMaster.ReadMultipleRegisters(0xa815, 6);
                        CustomName = ModbusUtility.GetString(CustomNameData, 2, 4);
                        CustomName = "," + CustomName;
                        if ((CustomNameData[0] & 0x0200) == 0) { CustomName = ""; }
                        if (int.TryParse(parameter.FwVersion.Remove(0, 4), out version))
                        {
                            if (version >= 115)
                            {
                                pkglen = 48;
                                // From firmware 128 on, four records arrive per 180-byte packet at
                                // a 44-byte stride, and input_num becomes the last packet index.
                                // For example, 60 records give 60 / 4 - 1 = 14, so packets 0 to 14
                                // are read and (14 + 1) * 4 = 60 records are requested from the
                                // device.
                                if (version >= 128)
                                {
                                    pkglen = 180;
                                    input_num = input_num / 4 - 1;
                                    PollTime = 4;
                                    singlePkglen = 44;
                                }
                            }
                            else if (version >= 101 && version < 115)
                            {
                                pkglen = 44;
                                singlePkglen = 44;
                            }
                            else if(version == 59)
                            {
                                pkglen = 36;
                                singlePkglen = 36;
                            }
                            else
                            {
                                pkglen = 40;
                                singlePkglen = 40;
                            }
                        }
                        // Stale bytes are dropped before the export request so that the first poll
                        // reads only the new reply.
                        ModbusRtuMaster.StreamResource.DiscardInBuffer();
                        // Only the 180-byte packet size reaches this threshold, so the
                        // multi-record export is used just for firmware 128 and up.
                        if(pkglen >= 136)
                        {
                            await probeModbusRtuMaster.ExportMultipleFile((input_num + 1)*4);
                        }
                        else
                        {
                            await probeModbusRtuMaster.ExportFile(input_num);
                        }
                        await Task.Delay(500);
                        vm.PercentComplete = 0;
                        TransmissionTimeVisibility = "Visible";
                        DateTime time = new DateTime(2020, 1, 1);
                        byte[] Buffer = new byte[] { 0x61 };
                        for (int i = 0; i < input_num + 1; i++)
                        {
                            // Each record gets up to three read attempts; an exception inside an
                            // attempt is swallowed and uses up only that attempt.
                            int timeout = 3;

                            // On the last iteration of the single-record formats only 5 bytes are
                            // requested; the check after the attempts looks for "end" at the start
                            // of that reply.
                            if (i == (input_num) && pkglen < 180)
                            {
                                pkglen = 5;
                            }
                            // Checked once per record, so cancellation takes effect only between
                            // records, not during the attempts.
                            if (Cancel)
                            {
                                break;
                            }
                            while (timeout > 0)
                            {
                                try
                                {
                                    // Buffer holds 0x61 for a normal request, and 0x78 after a
                                    // short or empty reply within this record.
                                    var response = await ModbusRtuMaster.StreamResource.WriteReadAsyncNoCheckEnding(Buffer, pkglen, 0);
                                    if (response != null)
                                    {
                                        History_Buff.AddRange(response);
                                        // A reply at least pkglen long ends the attempts for this
                                        // record.
                                        if (History_Buff.Count >= pkglen){                                              
                                            break;
                                        }
                                    }
                                    // A short reply of three or more bytes is either the "end"
                                    // marker, which forces i to input_num so the loop finishes
                                    // after this pass, or a partial record. For a partial record
                                    // the buffer is cleared and the request is resent with 0x78,
                                    // and the attempts stop if that reply is complete or is the
                                    // end marker.
                                    if (History_Buff.Count >= 3)
                                    {
                                        if(History_Buff[0] == 'e' && History_Buff[1] == 'n' && History_Buff[2] == 'd')
                                        {
                                            i = (int)input_num;
                                            break;
                                        }
                                        History_Buff.Clear();
                                        Buffer = new byte[] { 0x78 };
                                        var response_cut = await ModbusRtuMaster.StreamResource.WriteReadAsyncNoCheckEnding(Buffer, pkglen, 0);
                                        if (response_cut != null)
                                        {
                                            History_Buff.AddRange(response_cut);
                                        }
                                        if (History_Buff.Count >= 3 && (History_Buff.Count >= pkglen || (History_Buff[0] == 'e' && History_Buff[1] == 'n' && History_Buff[2] == 'd')))
                                        {
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        // With fewer than three bytes, the next attempt sends 0x78
                                        // instead of 0x61.
                                        Buffer = new byte[] { 0x78 };
                                    }
                                    // Anything other than exactly pkglen bytes is discarded before
                                    // the next attempt, so partial data never carries over between
                                    // attempts.
                                    if (History_Buff.Count != pkglen)
                                    {
                                        History_Buff.Clear();
                                    }
                                }
                                catch
                                { }
                                timeout--;
                            }
                            // A record is accepted only if its first two bytes are 255 and 170 and
                            // its last two are 170 and 255. A packet that fails this check is
                            // dropped with no row and no error.
                            if (History_Buff.Count >= pkglen)
                            {
                                if (History_Buff[0] == 255 && History_Buff[1] == 170 && History_Buff[pkglen - 2] == 170 && History_Buff[pkglen - 1] == 255)
                                {
                                    for (int z = 0; z < PollTime; z++)
                                    {
                                        var Buffer_data = History_Buff.ToArray();
                                        // Record z of packet i is stamped with the base time plus
                                        // i * PollTime + z minutes; with PollTime 4, packet 2,
                                        // slot 3 is minute 11. Its floats start at singlePkglen *
                                        // z + 6, so slot 3 of a 180-byte packet starts at byte
                                        // 138.
                                        received_buff.Add((time.AddMinutes(i * PollTime + z)).ToString("dd HH: mm:ss") + ",");
                                        received_buff.Add(BitConverter.ToSingle(Buffer_data, singlePkglen * z + 6) + ",");
                                        received_buff.Add(BitConverter.ToSingle(Buffer_data, singlePkglen * z + 10) + ",");
                                        received_buff.Add(BitConverter.ToSingle(Buffer_data, singlePkglen * z + 14) + ",");
                                        received_buff.Add(BitConverter.ToSingle(Buffer_data, singlePkglen * z + 18) + ",");
                                        received_buff.Add(BitConverter.ToSingle(Buffer_data, singlePkglen * z + 22) + ",");
                                        received_buff.Add(BitConverter.ToSingle(Buffer_data, singlePkglen * z + 26) + ",");
                                        received_buff.Add(BitConverter.ToSingle(Buffer_data, singlePkglen * z + 30) + ",");
                                        // Here the columns depend on version rather than on
                                        // pkglen. Offset 34 is skipped only for firmware 59,
                                        // offset 38 needs 101 or later, and offset 42 needs 115 or
                                        // later plus a custom name; that last value has no
                                        // trailing comma.
                                        if (version != 59)
                                        {
                                            received_buff.Add(BitConverter.ToSingle(Buffer_data, singlePkglen * z + 34) + ",");
                                        }
                                        if (version >= 101)
                                        {
                                            received_buff.Add(BitConverter.ToSingle(Buffer_data, singlePkglen * z + 38) + ",");
                                        }
                                        if (version >= 115&&CustomName!="")
                                        {
                                            received_buff.Add(BitConverter.ToSingle(Buffer_data, singlePkglen * z + 42) + "");
                                        }
                                        foreach (var arr in received_buff)
                                        {
                                            receivedstr += arr;
                                        }
                                        received_buff.Clear();
                                        receivedstr += "\r\n";
                                    }

                                }
                                received_buff.Clear();
                                // On the last iteration, a reply starting with "end" exits the
                                // loop; this check runs only when the buffer held at least pkglen
                                // bytes.
                                if (i == input_num)
                                {
                                    if (History_Buff[0] == 'e' && History_Buff[1] == 'n' && History_Buff[2] == 'd')
                                    {
                                        break;
                                    }
                                }
                            }
                            // After each record the request byte returns to 0x61 and the buffer is
                            // emptied. After a 40 ms pause any leftover input is discarded, so a
                            // late reply is not read as the next record.
                            Buffer = new byte[] { 0x61 };
                            History_Buff.Clear();
                            await Task.Delay(40);
                            ModbusRtuMaster.StreamResource.DiscardInBuffer();
                            // Progress is (i + 1) / input_num as a percentage; with input_num 14
                            // in packet mode, i = 6 gives 50.
                            vm.PercentComplete = (int)(((double)(i + 1) / (double)input_num) * 100);
                        }
                    }
                    catch (TaskCanceledException)
                    {
                    }
                    TransmissionTimeVisibility = "Visible";
                    TransmissionTimeMessage = "";
                    EstimatedTimeStr = "";
                }
            }
        }
        /// <summary>
        /// Ends a transfer: when IScancelTask is true it sets Cancel, so ReceiveDataCommand breaks
        /// before its next record. It then sends the byte 0x63, expecting no reply bytes, waits one
        /// second and resumes live reading.
        /// </summary>
        public async Task ResumeReading(bool IScancelTask)
        {
            if (IScancelTask) { Cancel = true; }
            byte[] Buffer = new byte[] { 0x63 };
            var response = await ModbusRtuMaster.StreamResource.WriteReadAsyncNoCheckEnding(Buffer, 0, 0);
            await Task.Delay(1000);
            ToggleDeviceValueReading(true);
        }


        /// <summary>
        /// Builds the CCD CSV: an Index row numbered 1 to 2500, then the LiveCCD and AirCCD rows.
        /// Like GetCsvString, it resumes reading, re-enables the buttons and empties both buffers,
        /// so it returns data rows only once per download.
        /// </summary>
        public string GetCCDString()
        {
            string filetext = "Index,";
            for (int i = 1; i < 2501; i++)
            {
                filetext = filetext + i + ",";
            }
            filetext = filetext + "\n";
            filetext = filetext + "LiveCCD,";
            filetext = filetext + LiveCCDstr;
            filetext = filetext + "\n";
            filetext = filetext + "AirCCD,";
            filetext = filetext + AirCCDstr;
            ToggleDeviceValueReading(true);
            BtnCCDState = true;
            BtnHistoryState = true;
            LiveCCDstr = "";
            AirCCDstr = "";
            return filetext;
        }
        public ICommand ReceiveCCDMobileAsyncCommand
        {
            get { return new MvxCommand(ReceiveCCDMobileCommand); }
        }
        /// <summary>
        /// Mobile CCD download: asks the device for the live reading and exports it, then does the
        /// same for the air reading. The result alert is shown either way and CCDShareEnabled
        /// follows success. On failure the transfer buttons are re-enabled here, because
        /// GetCCDString will not run.
        /// </summary>
        public async void ReceiveCCDMobileCommand()
        {
            ToggleDeviceValueReading(false);
            CCDLogProgress = 0;
            var probeModbusRtuMaster = ModbusRtuMaster as RT1xxModbusBleMaster;
            if (probeModbusRtuMaster != null)
            {
                var dialogs = Mvx.Resolve<IUserDialogs>();
                var result = Model.RT1xxCalResult.Success;
                try
                {
                    BtnCCDState = false;
                    BtnHistoryState = false;
                    UserDialogs.Instance.ShowLoading(null);
                    ushort[] Buffer = new ushort[5000];
                    await probeModbusRtuMaster.ReceivedLiveCCDCommand();
                    // Product id 0xdf24 uses ExportRT200CCDFile and every other product uses
                    // ExportCCDFile; the arrays allocated above are replaced by the returned ones.
                    if ((int)parameter.ProductId == 0xdf24)
                    {
                        Buffer = new ushort[7296];
                        Buffer = await probeModbusRtuMaster.ExportRT200CCDFile();
                    }
                    else
                    { Buffer = await probeModbusRtuMaster.ExportCCDFile(); }


                    // string.Join writes the readings as comma-separated numbers with no trailing
                    // comma.
                    LiveCCDstr = LiveCCDstr + string.Join(",", Buffer);
                    // Progress moves in two steps: 50 after the live reading and 100 after the air
                    // reading.
                    CCDLogProgress = 50;
                    await probeModbusRtuMaster.ReceivedAirCCDCommand();
                    if ((int)parameter.ProductId == 0xdf24)
                    {
                        Buffer = await probeModbusRtuMaster.ExportRT200CCDFile();
                    }
                    else
                    { Buffer = await probeModbusRtuMaster.ExportCCDFile(); }
                    AirCCDstr = AirCCDstr + string.Join(",", Buffer);
                    CCDLogProgress = 100;
                }
                catch { result = Model.RT1xxCalResult.CommunicationError; }
                // Any exception marks a communication error; if the failure comes after the live
                // reading, its text stays in LiveCCDstr.
                UserDialogs.Instance.HideLoading();
                await dialogs.AlertAsync(result == Model.RT1xxCalResult.Success ? FRResources.RT100ExportFile_Success : FRResources.UserDialog_Fail);
                CCDShareEnabled = result == Model.RT1xxCalResult.Success;
                if (!CCDShareEnabled)
                {
                    BtnCCDState = true;
                    BtnHistoryState = true;
                }
                // Same permission, write and share flow as ShareCommand, but it writes
                // GetCCDString's output and is enabled by CCDShareEnabled. The file name pattern
                // matches the history export, so both target the same path on the same day.
                CCDShareCommand = ReactiveCommand.Create(async () =>
                {
                    var userDialogs = Mvx.Resolve<IUserDialogs>();
                    var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
                    if (status != PermissionStatus.Granted)
                    {
                        if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Storage))
                        {
                            await userDialogs.AlertAsync(
                                FRResources.SpDatalogFileXFViewModel_Alert_AcessText,
                                FRResources.SpDatalogFileXFViewModel_Alert_AcessTitle,
                                FRResources.G_OK
                            );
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
                            var file = Mvx.IoCProvider.Resolve<IMvxFileStore>();
                            var fileName = $"{ProductId}-{DateTime.Now.ToString("yyyy-MM-dd")}.csv";
                            string storagepath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "/" + fileName;
                            NativePathName = file.NativePath(storagepath);
                            ShareTitle = FRResources.LevelDatalogViewModel_WriteFile_SharetTitle;
                            string filetext = GetCCDString();
                            file.WriteFile(storagepath, filetext);
                        }
                        catch (Exception ex)
                        {
                            LogUtil.Info(ex);
                        }

                        var shareFile = new ShareFileRequest
                        {
                            Title = ShareTitle,
                            File = new ShareFile(NativePathName)
                        };
                        Share.RequestAsync(shareFile);

                        if (!isiOS)
                        {
                            userDialogs.Toast(string.Format(FRResources.LevelDatalogViewModel_Toast_DataExport, NativePathName));
                        }
                    }
                    else if (status != PermissionStatus.Unknown)
                    {
                        await userDialogs.AlertAsync(FRResources.LevelDatalogViewModel_Dialog_AccessDenied,
                        FRResources.LevelDatalogViewModel_Dialog_AccessDeniedHeader,
                        FRResources.G_OK);
                    }

                }, this.WhenAnyValue(x => x.CCDShareEnabled));
                ToggleDeviceValueReading(true);
            }
        }
        /// <summary>
        /// Progress-dialog CCD download with the same live-then-air sequence and product check.
        /// Exceptions are swallowed, and no alert or share command is created here.
        /// </summary>
        public async Task ReceiveCCDCommand(IProgressDialog vm)
        {
            ToggleDeviceValueReading(false);
            vm.PercentComplete = 0;
            var probeModbusRtuMaster = ModbusRtuMaster as RT1xxModbusBleMaster;
            if (probeModbusRtuMaster != null)
            {
                var dialogs = Mvx.Resolve<IUserDialogs>();
                try
                {
                    BtnCCDState = false;
                    ushort[] Buffer = new ushort[5000];
                    await probeModbusRtuMaster.ReceivedLiveCCDCommand();
                    if ((int)parameter.ProductId == 0xdf24)
                    {
                        Buffer = new ushort[7296];
                        Buffer = await probeModbusRtuMaster.ExportRT200CCDFile();
                    }
                    else
                    { Buffer = await probeModbusRtuMaster.ExportCCDFile(); }
                    LiveCCDstr = LiveCCDstr + string.Join(",", Buffer);
                    vm.PercentComplete = 50;
                    await probeModbusRtuMaster.ReceivedAirCCDCommand();
                    if ((int)parameter.ProductId == 0xdf24)
                    {
                        Buffer = await probeModbusRtuMaster.ExportRT200CCDFile();
                    }
                    else
                    { Buffer = await probeModbusRtuMaster.ExportCCDFile(); }
                    AirCCDstr = AirCCDstr + string.Join(",", Buffer);
                    vm.PercentComplete = 100;

                }
                catch { }
            }
        }
        public ICommand SetSaveTimeAsyncCommand
        {
            get { return new MvxCommand(SetSaveTimeAsync); }
        }
        /// <summary>
        /// Inclusive range check from 0 to 100; NaN fails both comparisons and returns false.
        /// </summary>
        public bool IsValueValid(float data)
        {
            if ((data <= 100.0) && (data >= 0.0))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Prompts for a value, then reports a result that depends only on whether the master is an
        /// RT1xxModbusBleMaster.
        /// </summary>
        public async void SetSaveTimeAsync()
        {
            ToggleDeviceValueReading(false);
            var dialogs = Mvx.Resolve<IUserDialogs>();
            var userPinDialogResult = await dialogs.PromptAsync(new PromptConfig
            {
                IsCancellable = true,
                OkText = FRResources.G_OK,
                InputType = InputType.Password,
                Title = FRResources.RT1xxPassword_Dialog_Title,
                Message = FRResources.RT100InputTime_Text,
                OnTextChanged = (arg) =>
                {
                    if (arg.Value != null)
                    {
                        try
                        {
                            // Each keystroke parses the text into the shared input_num field, and
                            // values from 1 to 65534 are valid. Non-numeric, negative or too-large
                            // text is rejected through the caught exceptions. A cancelled prompt
                            // still leaves the last parsed value in input_num.
                            input_num = Convert.ToUInt32(arg.Value);
                            arg.IsValid = (input_num < 65535) && (input_num != 0);
                        }
                        catch (Exception ex) when (ex is System.FormatException || ex is System.OverflowException)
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
            if (userPinDialogResult.Ok)
            {
                RT1xxCalResult result;
                try
                {
                    if (!(ModbusRtuMaster is RT1xxModbusBleMaster))
                    {
                        result = RT1xxCalResult.CommunicationError;
                    }
                    else
                    {
                        result = RT1xxCalResult.Success;
                    }
                }
                catch (TaskCanceledException)
                {
                    result = RT1xxCalResult.CommunicationError;
                }
                // When the result is CommunicationError, both the message and the title are the
                // RT100RestoreFactorySetting_Success text. Otherwise the message is
                // result.ToText() under the RT100OPerationSuccessful_title title.
                await dialogs.AlertAsync(result == RT1xxCalResult.CommunicationError ? FRResources.RT100RestoreFactorySetting_Success : result.ToText(), result == RT1xxCalResult.CommunicationError ? FRResources.RT100RestoreFactorySetting_Success : FRResources.RT100OPerationSuccessful_title);

            }
            // Live reading resumes whether the prompt was confirmed or cancelled.
            ToggleDeviceValueReading(true);

        }
        #endregion

    }
}
