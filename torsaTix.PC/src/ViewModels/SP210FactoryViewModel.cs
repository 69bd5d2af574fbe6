/*
 * Backs a factory tab for one device reached over Modbus RTU, using the base class's master only
 * when it is an SP700ModbusRtuMaster. It keeps three device records as change-notifying
 * properties: system parameters, colour ("bleach") parameters in Para, and temperature parameters
 * in Temp. Each Get method reads a record and, on success, copies its fields into the properties.
 * Each Set method copies the properties back into the same record object and writes it. The
 * constructor binds UI commands to these methods, and OnLoaded runs the reads in a fixed chain.
 * Every operation appends a line to Message, which serves as the tab's running log.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using torsaTix.Model;
using torsaTix.Modbus;
using ReactiveUI;
using System.Windows;

namespace torsaTix.PC.ViewModels
{
    /// <summary>
    /// The base is built with the tab title "Factory", the device and the product id.
    /// ModbusRtuMaster, ProductId, RaisePropertyChanged and the CSV helpers CsvSP210ParaSave and
    /// CsvTemperatureCalAddOne are used here unqualified and are not declared in this class.
    /// </summary>
    public class SP210FactoryViewModel : ModebusDeviceTabCsvViewModel
    {
        /// <summary>
        /// Holds the result of an `as` cast in the constructor, so it is null when the base master
        /// is another type. GetWorkStatus, GetSystemParameters, the bleach methods,
        /// GetTemperatureParameters and ReadTemperature check for null and stop early. The other
        /// methods call it directly.
        /// </summary>
        private SP700ModbusRtuMaster _sfcMaster;
        /// <summary>
        /// Set to true only at the end of OnLoaded, after the read chain succeeds. Until then, each
        /// OnLoaded call repeats the whole chain.
        /// </summary>
        private bool _loaded = false;

        /// <summary>
        /// Working copy of the colour record. GetBleachParameters replaces this reference with the
        /// object the master returns. SetBleachParameters overwrites its fields in place and sends
        /// it. ParaSaveAsCsv puts the same object into the CSV row.
        /// </summary>
        public SP210ColorPara Para = new SP210ColorPara();
        /// <summary>
        /// Working copy of the temperature record. It follows the same pattern as Para: replaced on
        /// a successful read, edited in place by SetTemperatureParameters, and embedded in the
        /// parameter CSV.
        /// </summary>
        public SP700TemperatureParameter Temp = new SP700TemperatureParameter();

        #region adc channel define
        /// <summary>
        /// Raw ADC channel numbers as stored in the colour record's LowLedCh and HighLedCh. The UI
        /// index order is T365=0, S365=1, T420=2, S420=3. That order differs from the numeric
        /// channel values, which is why GetLedIndexFromCh and GetLedChFromIndex exist.
        /// </summary>
        private const ushort ADC_CH_S365 = 3;
        private const ushort ADC_CH_S420 = 2;
        private const ushort ADC_CH_T420 = 0;
        private const ushort ADC_CH_T365 = 1;
        #endregion

        #region pga gain define

        /// <summary>
        /// PGA gain codes. The codes run 0 to 7 in the same order as the UI list. For in-range
        /// values, GetIndexFromPGA and GetPGAFromIndex return their input unchanged and only differ
        /// in how they treat out-of-range values.
        /// </summary>
        private const ushort PGA_GAIN_1 = 0;
        private const ushort PGA_GAIN_2 = 1;
        private const ushort PGA_GAIN_5 = 2;
        private const ushort PGA_GAIN_10 = 3;
        private const ushort PGA_GAIN_20 = 4;
        private const ushort PGA_GAIN_50 = 5;
        private const ushort PGA_GAIN_100 = 6;
        private const ushort PGA_GAIN_200 = 7;
        #endregion

        /// <summary>
        /// Log text shown to the user. Methods append Environment.NewLine plus a status line, so
        /// each append changes the string and raises a notification.
        /// </summary>
        private string _Message;
        public string Message
        {
            get { return _Message; }
            set
            {
                // Ordinal string comparison. Assigning identical text, or null over null, raises
                // no PropertyChanged.
                if (string.Equals(_Message, value))
                    return;
                _Message = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Only stored and notified here. No method in this class reads or writes it.
        /// </summary>
        private int _TableIndex;
        public int TableIndex
        {
            get { return _TableIndex; }
            set
            {
                if (_TableIndex == value)
                    return;
                _TableIndex = value;
                RaisePropertyChanged();
            }
        }

        #region work status

        /// <summary>
        /// Holds the device's status string after GetWorkStatus, or a fixed sentence after a
        /// successful SetWorkStatus.
        /// </summary>
        private string _WorkStatus;
        public string WorkStatus
        {
            get { return _WorkStatus; }
            set
            {
                if (string.Equals(_WorkStatus, value))
                    return;
                _WorkStatus = value;
                RaisePropertyChanged();
            }
        }
        #endregion

        #region command
        /// <summary>
        /// The command properties are assigned once in the constructor. Their setters notify so
        /// bindings made before construction finishes still pick up the instance.
        /// </summary>
        private ReactiveCommand _SetWorkStatusCommand;
        public ReactiveCommand SetWorkStatusCommand
        {
            get { return _SetWorkStatusCommand; }
            set
            {
                // Object.Equals on two commands compares by reference unless the command type
                // overrides Equals, so only reassigning the same instance is skipped.
                if (Object.Equals(_SetWorkStatusCommand, value))
                    return;
                _SetWorkStatusCommand = value;
                RaisePropertyChanged();
            }
        }
        private ReactiveCommand _GetWorkStatusCommand;
        public ReactiveCommand GetWorkStatusCommand
        {
            get { return _GetWorkStatusCommand; }
            set
            {
                if (Object.Equals(_GetWorkStatusCommand, value))
                    return;
                _GetWorkStatusCommand = value;
                RaisePropertyChanged();
            }
        }
        private ReactiveCommand _ParaSaveAsCsvCommand;
        public ReactiveCommand ParaSaveAsCsvCommand
        {
            get { return _ParaSaveAsCsvCommand; }
            set
            {
                if (Object.Equals(_ParaSaveAsCsvCommand, value))
                    return;
                _ParaSaveAsCsvCommand = value;
                RaisePropertyChanged();
            }
        }

        private ReactiveCommand _SysSetSerialCommand;
        public ReactiveCommand SysSetSerialCommand
        {
            get { return _SysSetSerialCommand; }
            set
            {
                if (Object.Equals(_SysSetSerialCommand, value))
                    return;
                _SysSetSerialCommand = value;
                RaisePropertyChanged();
            }
        }
        private ReactiveCommand _SysSetHardVersionCommand;
        public ReactiveCommand SysSetHardVersionCommand
        {
            get { return _SysSetHardVersionCommand; }
            set
            {
                if (Object.Equals(_SysSetHardVersionCommand, value))
                    return;
                _SysSetHardVersionCommand = value;
                RaisePropertyChanged();
            }
        }
        private ReactiveCommand _SysSetDeviceNameCommand;
        public ReactiveCommand SysSetDeviceNameCommand
        {
            get { return _SysSetDeviceNameCommand; }
            set
            {
                if (Object.Equals(_SysSetDeviceNameCommand, value))
                    return;
                _SysSetDeviceNameCommand = value;
                RaisePropertyChanged();
            }
        }
        private ReactiveCommand _SysReadCommand;
        public ReactiveCommand SysReadCommand
        {
            get { return _SysReadCommand; }
            set
            {
                if (Object.Equals(_SysReadCommand, value))
                    return;
                _SysReadCommand = value;
                RaisePropertyChanged();
            }
        }
        private ReactiveCommand _SysFactoryDefaultCommand;
        public ReactiveCommand SysFactoryDefaultCommand
        {
            get { return _SysFactoryDefaultCommand; }
            set
            {
                if (Object.Equals(_SysFactoryDefaultCommand, value))
                    return;
                _SysFactoryDefaultCommand = value;
                RaisePropertyChanged();
            }
        }
        private ReactiveCommand _SetPowerOffTimeCommand;
        public ReactiveCommand SetPowerOffTimeCommand
        {
            get { return _SetPowerOffTimeCommand; }
            set
            {
                if (Object.Equals(_SetPowerOffTimeCommand, value))
                    return;
                _SetPowerOffTimeCommand = value;
                RaisePropertyChanged();
            }
        }
        private ReactiveCommand _SetScreenOffTimeCommand;
        public ReactiveCommand SetScreenOffTimeCommand
        {
            get { return _SetScreenOffTimeCommand; }
            set
            {
                if (Object.Equals(_SetScreenOffTimeCommand, value))
                    return;
                _SetScreenOffTimeCommand = value;
                RaisePropertyChanged();
            }
        }
        private ReactiveCommand _SetPNCommand;
        public ReactiveCommand SetPNCommand
        {
            get { return _SetPNCommand; }
            set
            {
                if (Object.Equals(_SetPNCommand, value))
                    return;
                _SetPNCommand = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Plain fields with no change notification. GetSystemParameters overwrites them on each
        /// successful read, so the UI cannot observe them changing.
        /// </summary>
        public ushort SysRunStatus = 0;
        public ushort SysCommStatus = 0;
        public ushort SysCalibStatus = 0;
        public ushort SysConfigStatus = 0;

        private uint _SysProductNumber;
        /// <summary>
        /// Copied from the device's product number. GetSystemParameters also casts it into the base
        /// ProductId, so a new read can change the product the base class works with.
        /// </summary>
        public uint SysProductNumber
        {
            get { return _SysProductNumber; }
            set
            {
                if (_SysProductNumber == value)
                    return;
                _SysProductNumber = value;
                RaisePropertyChanged();
            }
        }

        private string _SysDeviceName;
        /// <summary>
        /// Filled from the device's fixed-length char array, cut at the first NUL.
        /// SetSystemDeviceName sends whatever this holds, and SetPN overwrites it before sending.
        /// </summary>
        public string SysDeviceName
        {
            get { return _SysDeviceName; }
            set
            {
                if (String.Equals(_SysDeviceName, value))
                    return;
                _SysDeviceName = value;
                RaisePropertyChanged();
            }
        }
        private string _SysSerial;
        /// <summary>
        /// Cut at the first NUL like SysDeviceName. SetSystemSerial sends the current value as is,
        /// and both CSV exports copy it as SN.
        /// </summary>
        public string SysSerial
        {
            get { return _SysSerial; }
            set
            {
                if (String.Equals(_SysSerial, value))
                    return;
                _SysSerial = value;
                RaisePropertyChanged();
            }
        }
        private string _SysHardVersion;
        public string SysHardVersion
        {
            get { return _SysHardVersion; }
            set
            {
                if (String.Equals(_SysHardVersion, value))
                    return;
                _SysHardVersion = value;
                RaisePropertyChanged();
            }
        }
        private string _SysSoftVersion;
        public string SysSoftVersion
        {
            get { return _SysSoftVersion; }
            set
            {
                if (String.Equals(_SysSoftVersion, value))
                    return;
                _SysSoftVersion = value;
                RaisePropertyChanged();
            }
        }

        public ushort SysIsBrarelia = 0;

        private ushort _PowerOffTime;
        /// <summary>
        /// Filled after the system read only when the device returns a nonzero value; a zero return
        /// leaves the previous value. A successful switch to user work status forces it to 60 and
        /// writes it to the device.
        /// </summary>
        public ushort PowerOffTime
        {
            get { return _PowerOffTime; }
            set
            {
                if (_PowerOffTime == value)
                    return;
                _PowerOffTime = value;
                RaisePropertyChanged();
            }
        }

        private ushort _ScreenOffTime;
        /// <summary>
        /// Read only when the power-off time read returned nonzero. A zero return leaves the
        /// previous value. SetSysScreenOffTime sends the current value.
        /// </summary>
        public ushort ScreenOffTime
        {
            get { return _ScreenOffTime; }
            set
            {
                if (_ScreenOffTime == value)
                    return;
                _ScreenOffTime = value;
                RaisePropertyChanged();
            }
        }

        private int _PNIndex;
        /// <summary>
        /// Selection consumed by SetPN. Values of 6 or more are rejected before any dialog is
        /// shown. Index 0 writes both name and product number. Indices 1 to 5 show a confirmation
        /// but make no writes.
        /// </summary>
        public int PNIndex
        {
            get { return _PNIndex; }
            set
            {
                if (_PNIndex == value)
                    return;
                _PNIndex = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Seven slots filled index by index from the system record's Rsv array. The copy loop runs
        /// to para.Rsv.Length, so that array must not be longer than 7.
        /// </summary>
        public ushort[] SysRsv = new ushort[7];
        #endregion

        #region bleach parameters
        private ReactiveCommand _GetBleachParaCommand;
        public ReactiveCommand GetBleachParaCommand
        {
            get { return _GetBleachParaCommand; }
            set
            {
                if (Object.Equals(_GetBleachParaCommand, value))
                    return;
                _GetBleachParaCommand = value;
                RaisePropertyChanged();
            }
        }

        private ReactiveCommand _SetBleachParaCommand;
        public ReactiveCommand SetBleachParaCommand
        {
            get { return _SetBleachParaCommand; }
            set
            {
                if (Object.Equals(_SetBleachParaCommand, value))
                    return;
                _SetBleachParaCommand = value;
                RaisePropertyChanged();
            }
        }

        private ushort _CT365;
        /// <summary>
        /// The four colour constants below are copied one to one between Para and these properties,
        /// with no conversion in either direction.
        /// </summary>
        public ushort CT365
        {
            get { return _CT365; }
            set
            {
                if (_CT365 == value)
                    return;
                _CT365 = value;
                RaisePropertyChanged();
            }
        }
        private ushort _CS365;
        public ushort CS365
        {
            get { return _CS365; }
            set
            {
                if (_CS365 == value)
                    return;
                _CS365 = value;
                RaisePropertyChanged();
            }
        }

        private ushort _CT420;
        public ushort CT420
        {
            get { return _CT420; }
            set
            {
                if (_CT420 == value)
                    return;
                _CT420 = value;
                RaisePropertyChanged();
            }
        }
        private ushort _CS420;
        public ushort CS420
        {
            get { return _CS420; }
            set
            {
                if (_CS420 == value)
                    return;
                _CS420 = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Raw channel as last read from or written to Para. LowLedChIndex is the bound UI index.
        /// GetBleachParameters converts channel to index, and SetBleachParameters converts index
        /// back to channel.
        /// </summary>
        public ushort LowLedCh;
        private int _LowLedChIndex;
        public int LowLedChIndex
        {
            get { return _LowLedChIndex; }
            set
            {
                if (_LowLedChIndex == value)
                    return;
                _LowLedChIndex = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Raw channel as last read from or written to Para. HighLedChIndex is the bound UI index,
        /// converted in the same way as the low channel.
        /// </summary>
        public ushort HighLedCh;
        private int _HighLedChIndex;
        public int HighLedChIndex
        {
            get { return _HighLedChIndex; }
            set
            {
                if (_HighLedChIndex == value)
                    return;
                _HighLedChIndex = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Raw gain code from Para. LowPGAIndex is the bound UI index. Any code outside 0 to 7
        /// shows as index 7 after a read.
        /// </summary>
        public ushort LowPGA;
        private int _LowPGAIndex;
        public int LowPGAIndex
        {
            get { return _LowPGAIndex; }
            set
            {
                if (_LowPGAIndex == value)
                    return;
                _LowPGAIndex = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Raw gain code from Para. HighPGAIndex is the bound UI index, and any code outside 0 to 7
        /// shows as index 7 after a read.
        /// </summary>
        public ushort HighPGA;
        private int _HighPGAIndex;
        public int HighPGAIndex
        {
            get { return _HighPGAIndex; }
            set
            {
                if (_HighPGAIndex == value)
                    return;
                _HighPGAIndex = value;
                RaisePropertyChanged();
            }
        }

        private float _Min;
        public float Min
        {
            get { return _Min; }
            set
            {
                // The float setters compare with ==. NaN never equals itself, so assigning NaN
                // always raises a notification, while 0.0 and -0.0 compare equal and do not.
                if (_Min == value)
                    return;
                _Min = value;
                RaisePropertyChanged();
            }
        }
        private float _Max;
        public float Max
        {
            get { return _Max; }
            set
            {
                if (_Max == value)
                    return;
                _Max = value;
                RaisePropertyChanged();
            }
        }
        private float _DefLowDP1;
        public float DefLowDP1
        {
            get { return _DefLowDP1; }
            set
            {
                if (_DefLowDP1 == value)
                    return;
                _DefLowDP1 = value;
                RaisePropertyChanged();
            }
        }
        private float _DefLowDP2;
        public float DefLowDP2
        {
            get { return _DefLowDP2; }
            set
            {
                if (_DefLowDP2 == value)
                    return;
                _DefLowDP2 = value;
                RaisePropertyChanged();
            }
        }
        private float _DefHighDP1;
        public float DefHighDP1
        {
            get { return _DefHighDP1; }
            set
            {
                if (_DefHighDP1 == value)
                    return;
                _DefHighDP1 = value;
                RaisePropertyChanged();
            }
        }
        private float _DefHighDP2;
        public float DefHighDP2
        {
            get { return _DefHighDP2; }
            set
            {
                if (_DefHighDP2 == value)
                    return;
                _DefHighDP2 = value;
                RaisePropertyChanged();
            }
        }
        private float _SwitchAbsLimit;
        public float SwitchAbsLimit
        {
            get { return _SwitchAbsLimit; }
            set
            {
                if (_SwitchAbsLimit == value)
                    return;
                _SwitchAbsLimit = value;
                RaisePropertyChanged();
            }
        }
        private float _LowDP1;
        public float LowDP1
        {
            get { return _LowDP1; }
            set
            {
                if (_LowDP1 == value)
                    return;
                _LowDP1 = value;
                RaisePropertyChanged();
            }
        }
        private float _LowDP2;
        public float LowDP2
        {
            get { return _LowDP2; }
            set
            {
                if (_LowDP2 == value)
                    return;
                _LowDP2 = value;
                RaisePropertyChanged();
            }
        }
        private float _HighDP1;
        public float HighDP1
        {
            get { return _HighDP1; }
            set
            {
                if (_HighDP1 == value)
                    return;
                _HighDP1 = value;
                RaisePropertyChanged();
            }
        }
        private float _HighDP2;
        public float HighDP2
        {
            get { return _HighDP2; }
            set
            {
                if (_HighDP2 == value)
                    return;
                _HighDP2 = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The AD and absorbance properties from here on are copied directly from Para on read and
        /// written back to Para unchanged on write.
        /// </summary>
        private ushort _LowCalDIZeroAD;
        public ushort LowCalDIZeroAD
        {
            get { return _LowCalDIZeroAD; }
            set
            {
                if (_LowCalDIZeroAD == value)
                    return;
                _LowCalDIZeroAD = value;
                RaisePropertyChanged();
            }
        }
        private ushort _HighCalDIZeroAD;
        public ushort HighCalDIZeroAD
        {
            get { return _HighCalDIZeroAD; }
            set
            {
                if (_HighCalDIZeroAD == value)
                    return;
                _HighCalDIZeroAD = value;
                RaisePropertyChanged();
            }
        }
        private ushort _LowCalSolution1AD;
        public ushort LowCalSolution1AD
        {
            get { return _LowCalSolution1AD; }
            set
            {
                if (_LowCalSolution1AD == value)
                    return;
                _LowCalSolution1AD = value;
                RaisePropertyChanged();
            }
        }
        private float _LowCalSolution1Absb;
        public float LowCalSolution1Absb
        {
            get { return _LowCalSolution1Absb; }
            set
            {
                if (_LowCalSolution1Absb == value)
                    return;
                _LowCalSolution1Absb = value;
                RaisePropertyChanged();
            }
        }
        private float _LowCalTemperatureC;
        public float LowCalTemperatureC
        {
            get { return _LowCalTemperatureC; }
            set
            {
                if (_LowCalTemperatureC == value)
                    return;
                _LowCalTemperatureC = value;
                RaisePropertyChanged();
            }
        }
        private ushort _HighCalSolution1AD;
        public ushort HighCalSolution1AD
        {
            get { return _HighCalSolution1AD; }
            set
            {
                if (_HighCalSolution1AD == value)
                    return;
                _HighCalSolution1AD = value;
                RaisePropertyChanged();
            }
        }
        private float _HighCalSolution1Absb;
        public float HighCalSolution1Absb
        {
            get { return _HighCalSolution1Absb; }
            set
            {
                if (_HighCalSolution1Absb == value)
                    return;
                _HighCalSolution1Absb = value;
                RaisePropertyChanged();
            }
        }
        private ushort _HighCalSolution2AD;
        public ushort HighCalSolution2AD
        {
            get { return _HighCalSolution2AD; }
            set
            {
                if (_HighCalSolution2AD == value)
                    return;
                _HighCalSolution2AD = value;
                RaisePropertyChanged();
            }
        }
        private float _HighCalSolution2Absb;
        public float HighCalSolution2Absb
        {
            get { return _HighCalSolution2Absb; }
            set
            {
                if (_HighCalSolution2Absb == value)
                    return;
                _HighCalSolution2Absb = value;
                RaisePropertyChanged();
            }
        }
        private float _HighCalTemperatureC;
        public float HighCalTemperatureC
        {
            get { return _HighCalTemperatureC; }
            set
            {
                if (_HighCalTemperatureC == value)
                    return;
                _HighCalTemperatureC = value;
                RaisePropertyChanged();
            }
        }
        private ushort _LowMeasureZeroAd;
        public ushort LowMeasureZeroAd
        {
            get { return _LowMeasureZeroAd; }
            set
            {
                if (_LowMeasureZeroAd == value)
                    return;
                _LowMeasureZeroAd = value;
                RaisePropertyChanged();
            }
        }
        private ushort _LowMeasureReadAd;
        public ushort LowMeasureReadAd
        {
            get { return _LowMeasureReadAd; }
            set
            {
                if (_LowMeasureReadAd == value)
                    return;
                _LowMeasureReadAd = value;
                RaisePropertyChanged();
            }
        }
        private float _LowMeasureAbsb;
        public float LowMeasureAbsb
        {
            get { return _LowMeasureAbsb; }
            set
            {
                if (_LowMeasureAbsb == value)
                    return;
                _LowMeasureAbsb = value;
                RaisePropertyChanged();
            }
        }
        private float _LowMeasureTemperatureC;
        public float LowMeasureTemperatureC
        {
            get { return _LowMeasureTemperatureC; }
            set
            {
                if (_LowMeasureTemperatureC == value)
                    return;
                _LowMeasureTemperatureC = value;
                RaisePropertyChanged();
            }
        }
        private ushort _HighMeasureZeroAd;
        public ushort HighMeasureZeroAd
        {
            get { return _HighMeasureZeroAd; }
            set
            {
                if (_HighMeasureZeroAd == value)
                    return;
                _HighMeasureZeroAd = value;
                RaisePropertyChanged();
            }
        }
        private ushort _HighMeasureReadAd;
        public ushort HighMeasureReadAd
        {
            get { return _HighMeasureReadAd; }
            set
            {
                if (_HighMeasureReadAd == value)
                    return;
                _HighMeasureReadAd = value;
                RaisePropertyChanged();
            }
        }
        private float _HighMeasureAbsb;
        public float HighMeasureAbsb
        {
            get { return _HighMeasureAbsb; }
            set
            {
                if (_HighMeasureAbsb == value)
                    return;
                _HighMeasureAbsb = value;
                RaisePropertyChanged();
            }
        }
        private float _HighMeasureTemperatureC;
        public float HighMeasureTemperatureC
        {
            get { return _HighMeasureTemperatureC; }
            set
            {
                if (_HighMeasureTemperatureC == value)
                    return;
                _HighMeasureTemperatureC = value;
                RaisePropertyChanged();
            }
        }

        #endregion

        #region temperature parameters

        private ReactiveCommand _TemperatureReadCommand;
        public ReactiveCommand TemperatureReadCommand
        {
            get { return _TemperatureReadCommand; }
            set
            {
                if (Object.Equals(_TemperatureReadCommand, value))
                    return;
                _TemperatureReadCommand = value;
                RaisePropertyChanged();
            }
        }

        private ReactiveCommand _TemperatureWriteCommand;
        public ReactiveCommand TemperatureWriteCommand
        {
            get { return _TemperatureWriteCommand; }
            set
            {
                if (Object.Equals(_TemperatureWriteCommand, value))
                    return;
                _TemperatureWriteCommand = value;
                RaisePropertyChanged();
            }
        }

        private ReactiveCommand _TemperatureCalCommand;
        public ReactiveCommand TemperatureCalCommand
        {
            get { return _TemperatureCalCommand; }
            set
            {
                if (Object.Equals(_TemperatureCalCommand, value))
                    return;
                _TemperatureCalCommand = value;
                RaisePropertyChanged();
            }
        }

        private ReactiveCommand _TemperatureCalCaculateCommand;
        public ReactiveCommand TemperatureCalCaculateCommand
        {
            get { return _TemperatureCalCaculateCommand; }
            set
            {
                if (Object.Equals(_TemperatureCalCaculateCommand, value))
                    return;
                _TemperatureCalCaculateCommand = value;
                RaisePropertyChanged();
            }
        }

        private ReactiveCommand _TemperatureCalResultWriteCommand;
        public ReactiveCommand TemperatureCalResultWriteCommand
        {
            get { return _TemperatureCalResultWriteCommand; }
            set
            {
                if (Object.Equals(_TemperatureCalResultWriteCommand, value))
                    return;
                _TemperatureCalResultWriteCommand = value;
                RaisePropertyChanged();
            }
        }

        private ReactiveCommand _TemperatureCalSaveInfoCommand;
        public ReactiveCommand TemperatureCalSaveInfoCommand
        {
            get { return _TemperatureCalSaveInfoCommand; }
            set
            {
                if (Object.Equals(_TemperatureCalSaveInfoCommand, value))
                    return;
                _TemperatureCalSaveInfoCommand = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Temperature fields mirror Temp one to one. The exception is TemperatureUnit, which is
        /// shifted by one between the record and this property.
        /// </summary>
        private float _TemperatureTempK;
        public float TemperatureTempK
        {
            get { return _TemperatureTempK; }
            set
            {
                if (_TemperatureTempK == value)
                    return;
                _TemperatureTempK = value;
                RaisePropertyChanged();
            }
        }
        private float _TemperatureTempB;
        public float TemperatureTempB
        {
            get { return _TemperatureTempB; }
            set
            {
                if (_TemperatureTempB == value)
                    return;
                _TemperatureTempB = value;
                RaisePropertyChanged();
            }
        }
        private float _TemperatureRx;
        public float TemperatureRx
        {
            get { return _TemperatureRx; }
            set
            {
                if (_TemperatureRx == value)
                    return;
                _TemperatureRx = value;
                RaisePropertyChanged();
            }
        }
        private float _TemperatureR0;
        public float TemperatureR0
        {
            get { return _TemperatureR0; }
            set
            {
                if (_TemperatureR0 == value)
                    return;
                _TemperatureR0 = value;
                RaisePropertyChanged();
            }
        }
        private float _TemperatureRtda;
        public float TemperatureRtda
        {
            get { return _TemperatureRtda; }
            set
            {
                if (_TemperatureRtda == value)
                    return;
                _TemperatureRtda = value;
                RaisePropertyChanged();
            }
        }
        private ushort _TemperatureUnit;
        /// <summary>
        /// Holds the device Unit minus 1. A device Unit of 1 shows as 0 and a device Unit of 2
        /// shows as 1. SetTemperatureParameters adds the 1 back before writing.
        /// </summary>
        public ushort TemperatureUnit
        {
            get { return _TemperatureUnit; }
            set
            {
                if (_TemperatureUnit == value)
                    return;
                _TemperatureUnit = value;
                RaisePropertyChanged();
            }
        }
        private float _TemperatureFactor;
        public float TemperatureFactor
        {
            get { return _TemperatureFactor; }
            set
            {
                if (_TemperatureFactor == value)
                    return;
                _TemperatureFactor = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Calibration inputs. ReadTemperature fills this from its first value when called with
        /// "1", and TemperatureCalR1 when called with "2". TemperatureCalT1 is entered by the user,
        /// and TemperatureCalRtda is computed by TemperatureCaculate.
        /// </summary>
        private float _TemperatureCalR0;
        public float TemperatureCalR0
        {
            get { return _TemperatureCalR0; }
            set
            {
                if (_TemperatureCalR0 == value)
                    return;
                _TemperatureCalR0 = value;
                RaisePropertyChanged();
            }
        }
        private float _TemperatureCalR1;
        public float TemperatureCalR1
        {
            get { return _TemperatureCalR1; }
            set
            {
                if (_TemperatureCalR1 == value)
                    return;
                _TemperatureCalR1 = value;
                RaisePropertyChanged();
            }
        }
        private float _TemperatureCalRtda;
        public float TemperatureCalRtda
        {
            get { return _TemperatureCalRtda; }
            set
            {
                if (_TemperatureCalRtda == value)
                    return;
                _TemperatureCalRtda = value;
                RaisePropertyChanged();
            }
        }
        private float _TemperatureCalT1;
        public float TemperatureCalT1
        {
            get { return _TemperatureCalT1; }
            set
            {
                if (_TemperatureCalT1 == value)
                    return;
                _TemperatureCalT1 = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Sixteen bytes copied from and to Temp.Rsv index by index. The read loop needs Temp.Rsv
        /// to have at least 16 entries, and the write loop needs it to have no more than 16.
        /// </summary>
        public byte[] TemperatureRsv = new byte[16];
        #endregion

        public SP210FactoryViewModel(ModbusRtuDevice device, ProductId id) :
            base("Factory", device, id)
        {
            // The cast is done once, so _sfcMaster reflects the master the base held at
            // construction.
            _sfcMaster = ModbusRtuMaster as SP700ModbusRtuMaster;
            #region command
            // Commands over methods with a parameter, here SetWorkStatus and ReadTemperature, use
            // the generic argument as the command parameter type. Commands over parameterless
            // Task<bool> methods use it as the result type.
            SetWorkStatusCommand = ReactiveCommand.CreateFromTask<string>(SetWorkStatus);
            GetWorkStatusCommand = ReactiveCommand.CreateFromTask<bool>(GetWorkStatus);
            ParaSaveAsCsvCommand = ReactiveCommand.CreateFromTask<bool>(ParaSaveAsCsv);

            SysReadCommand = ReactiveCommand.CreateFromTask<bool>(GetSystemParameters);
            SysSetSerialCommand = ReactiveCommand.CreateFromTask(SetSystemSerial);
            SysSetHardVersionCommand = ReactiveCommand.CreateFromTask<bool>(SetSystemHardversion);
            SysSetDeviceNameCommand = ReactiveCommand.CreateFromTask<bool>(SetSystemDeviceName);
            SetPowerOffTimeCommand = ReactiveCommand.CreateFromTask(SetSysPowerOffTime);
            SetScreenOffTimeCommand = ReactiveCommand.CreateFromTask(SetSysScreenOffTime);
            SetPNCommand = ReactiveCommand.CreateFromTask<bool>(SetPN);
            SysFactoryDefaultCommand = ReactiveCommand.CreateFromTask(SetFactoryDefault);

            GetBleachParaCommand = ReactiveCommand.CreateFromTask<bool>(GetBleachParameters);
            SetBleachParaCommand = ReactiveCommand.CreateFromTask<bool>(SetBleachParameters);

            TemperatureReadCommand = ReactiveCommand.CreateFromTask<bool>(GetTemperatureParameters);
            TemperatureWriteCommand = ReactiveCommand.CreateFromTask(SetTemperatureParameters);
            TemperatureCalCommand = ReactiveCommand.CreateFromTask<string>(ReadTemperature);
            // Create is used for the two synchronous methods. They run on the thread that executes
            // the command and do no device I/O.
            TemperatureCalCaculateCommand = ReactiveCommand.Create(TemperatureCaculate);
            TemperatureCalResultWriteCommand = ReactiveCommand.CreateFromTask(TemperatureCalResultWrite);
            TemperatureCalSaveInfoCommand = ReactiveCommand.Create(TemperatureSaveInfo);
            #endregion
        }

        /// <summary>
        /// async void, so callers cannot await it and exceptions from the reads are not returned to
        /// the caller. The reads run in order: work status, system, temperature, then bleach. Each
        /// step runs only when the previous one succeeded.
        /// </summary>
        public async void OnLoaded()
        {
            // Once _loaded is true, later calls do nothing, so a tab reopened after a full load is
            // not reread automatically.
            if (!_loaded)
            {
                bool rc = await GetWorkStatus();

                if (rc)
                {
                    rc = await GetSystemParameters();
                }

                if (rc)
                {
                    rc = await GetTemperatureParameters();
                }

                if (rc)
                {
                    // The bleach read's result is not stored in rc. _loaded is therefore set as
                    // soon as the first three reads succeed, whatever the bleach read returns.
                    await GetBleachParameters();
                }

                if (rc)
                {
                    _loaded = true;
                }
            }
        }

        #region work status
        /// <summary>
        /// Passes the selection text to the device and logs the returned string. Only the exact
        /// reply "OK!" updates WorkStatus. For example, "factory" with reply "OK!" sets the factory
        /// text. Any other selection with "OK!" sets the user text, sets PowerOffTime to 60 and
        /// writes that value.
        /// </summary>
        public async Task SetWorkStatus(string selection)
        {
            if (null == _sfcMaster)
                return;
            string rc = await _sfcMaster.SetWorkStatus(selection);
            Message += Environment.NewLine + "Set " + selection + "work status " + rc;
            if ("OK!" == rc)
            {
                if ("factory" == selection)
                {
                    WorkStatus = "Factory work status!";
                }
                else
                {
                    WorkStatus = "User work status!";
                    PowerOffTime = 60;
                    // The power-off write runs only after the mode change is confirmed. Its own
                    // result goes only into Message.
                    await SetSysPowerOffTime();
                }
            }
        }

        // get work status
        public async Task<bool> GetWorkStatus()
        {
            // Returns false without touching WorkStatus or Message when no SP700 master is
            // available.
            if (null == _sfcMaster)
                return false;

            // The device string is stored and logged verbatim. Only the exact text "failed" counts
            // as failure, so any other reply, including an empty one, returns true.
            string status = await _sfcMaster.GetWorkStatus();
            WorkStatus = status;
            Message += Environment.NewLine + "Work status: " + status;
            if ("failed" == status)
            {
                return false;
            }
            return true;
        }
        #endregion

        #region Para save as csv
        /// <summary>
        /// Rereads system, temperature and bleach records before saving, so the row reflects the
        /// device rather than unsent edits in the UI. The first failed read stops the save and
        /// returns false, and no row is written.
        /// </summary>
        public async Task<bool> ParaSaveAsCsv()
        {
            if (!(await GetSystemParameters()))
                return false;

            if (!(await GetTemperatureParameters()))
                return false;

            if (!(await GetBleachParameters()))
                return false;

            // Builds one CSV row from the fresh reads. Para and Temp are passed as the record
            // objects themselves, not as copies made here.
            CsvSP210Para csvS = new CsvSP210Para();
            csvS.PN = SysProductNumber;
            csvS.SN = SysSerial;
            csvS.MAC = _sfcMaster.macAddress;
            // Zero-padded local time with a 24-hour clock, for example 09:05:03 for five past nine
            // in the morning.
            csvS.time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            csvS.SysDeviceName = SysDeviceName;
            csvS.SysHardVersion = SysHardVersion;
            csvS.SysSoftVersion = SysSoftVersion;
            csvS.Para = Para;
            csvS.Temp = Temp;

            // The helper comes from the base and reports success as a bool. Its result decides the
            // logged text and the method's return value.
            bool rc = CsvSP210ParaSave(csvS);

            if (!rc)
            {
                Message += Environment.NewLine + "Parameters save failed!";
            }
            else
            {
                Message += Environment.NewLine + "Parameters save success!";
            }

            return rc;
        }

        #endregion

        #region system operate
        /// <summary>
        /// Asks the device to load its factory defaults and logs the returned word. Only the exact
        /// reply "success" triggers a work-status reread. Other device records are not reread here.
        /// </summary>
        public async Task SetFactoryDefault()
        {
            string status = await _sfcMaster.ParamLoadFactoryDefault();
            Message += Environment.NewLine + "Factory Default " + status + "!";
            if ("success" == status)
            {
                await GetWorkStatus();
            }
        }
        /// <summary>
        /// Writes the current SysDeviceName and logs the outcome. The bool is used by SetPN to stop
        /// before the product number is written.
        /// </summary>
        public async Task<bool> SetSystemDeviceName()
        {
            if (await _sfcMaster.SysSetDeviceName(SysDeviceName))
            {
                Message += Environment.NewLine + "Set device name success!";
                return true;
            }
            else
            {
                Message += Environment.NewLine + "Set device name failed!";
                return false;
            }
        }
        /// <summary>
        /// Writes the current SysSerial. The outcome is reported only through Message, since this
        /// method returns no bool.
        /// </summary>
        public async Task SetSystemSerial()
        {
            if (await _sfcMaster.SysSetSerial(SysSerial))
            {
                Message += Environment.NewLine + "Set serial success!";
            }
            else
            {
                Message += Environment.NewLine + "Set serial failed!";
            }
        }
        /// <summary>
        /// Writes the current SysHardVersion and returns whether the device accepted it.
        /// </summary>
        public async Task<bool> SetSystemHardversion()
        {
            if (await _sfcMaster.SysSetHardversion(SysHardVersion))
            {
                Message += Environment.NewLine + "Set hardversion success!";
                return true;
            }
            else
            {
                Message += Environment.NewLine + "Set hardversion failed!";
                return false;
            }
        }
        /// <summary>
        /// Sends the bound ScreenOffTime value. The master's reply string is logged between the
        /// fixed words, and nothing is reread afterwards.
        /// </summary>
        public async Task SetSysScreenOffTime()
        {
            string rc = await _sfcMaster.SetScreenOffTimeAsync(ScreenOffTime);
            Message += Environment.NewLine + "Set screen off time " + rc + "!";
        }
        public async Task SetSysPowerOffTime()
        {
            string rc = await _sfcMaster.SetPowerOffTimeAsync(PowerOffTime);
            Message += Environment.NewLine + "Set power off time " + rc + "!";
        }
        /// <summary>
        /// Confirms with a dialog, then for PNIndex 0 sets and writes the device name "SP-210" and
        /// writes product number 50801. Index 3, for example, asks "Reset device PN?" and on OK
        /// still returns false with no writes. An index of 6 or more returns false with no dialog.
        /// </summary>
        public async Task<bool> SetPN()
        {
            UInt32 PN = 0;

            if (PNIndex >= 6)
                return false;

            string prompt = "Reset device PN?";
            if (0 == PNIndex)
            {
                prompt = "Set device as SP-210?";
            }

            // Blocking modal dialog. Cancel returns false before anything is sent. With OK/Cancel
            // buttons, closing the window also yields Cancel.
            if (MessageBox.Show(prompt, "Confirm Message", MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
            {
                return false;
            }

            if (0 == PNIndex) //SP-210
            {
                PN = 50801;

                // The property is changed before the write. If the write fails, the UI keeps
                // "SP-210" even though the device did not accept it.
                SysDeviceName = "SP-210";
                if (!(await SetSystemDeviceName()))
                {
                    return false;
                }

                // Runs only after the name write succeeds, so a failed name write leaves the
                // product number on the device unchanged.
                return await SetPNNumber(PN);
            }

            return false;

        }

        /// <summary>
        /// Writes the product number. On success it rereads the system record so SysProductNumber,
        /// ProductId and the strings match the device. It returns true whatever that reread
        /// returns.
        /// </summary>
        public async Task<bool> SetPNNumber(UInt32 PN)
        {
            if (await _sfcMaster.SysSetProductNumber(PN))
            {
                Message += Environment.NewLine + "Set PN success!";
                await GetSystemParameters();
                return true;
            }
            else
            {
                Message += Environment.NewLine + "Set PN failed!";
                return false;
            }
        }

        // get system parameters of sp-210
        public async Task<bool> GetSystemParameters()
        {
            // Returns false with no log line when the master is missing, unlike a failed read,
            // which logs a message.
            if (null == _sfcMaster)
                return false;

            bool rc = false;

            // A null record means the read failed. In that case every system property keeps its
            // previous value.
            SysParameter para = await _sfcMaster.GetSystemParametersAsync();
            if (null == para)
            {
                Message += Environment.NewLine + "Read system parameter failed!";
            }
            else
            {
                Message += Environment.NewLine + "Read system parameter success!";

                SysRunStatus = para.RunStatus;
                SysCommStatus = para.CommStatus;
                SysCalibStatus = para.CalibStatus;
                SysConfigStatus = para.ConfigStatus;
                SysProductNumber = (uint)para.ProductNumber;
                UInt32 PN = SysProductNumber;
                // The product number is cast straight to the base ProductId enum, so a number with
                // no named member still becomes that enum value.
                ProductId = (ProductId)PN;
                // The device sends fixed-length char arrays padded with NUL. Each string is cut at
                // the first NUL, so for example the chars S P - 2 1 0 followed by NULs become
                // "SP-210". An array with no NUL is kept whole.
                SysDeviceName = new String(para.DeviceName);
                int index = SysDeviceName.IndexOf('\0');
                if (-1 != index)
                {
                    SysDeviceName = SysDeviceName.Substring(0, index); //remove null char
                }

                SysSerial = new String(para.Serial);
                index = SysSerial.IndexOf('\0');
                if (-1 != index)
                {
                    SysSerial = SysSerial.Substring(0, index); //remove null char
                }

                SysHardVersion = new String(para.HardVersion);
                index = SysHardVersion.IndexOf('\0');
                if (-1 != index)
                {
                    SysHardVersion = SysHardVersion.Substring(0, index);
                }

                SysSoftVersion = new String(para.SoftVersion);
                index = SysSoftVersion.IndexOf('\0');
                if (-1 != index)
                {
                    SysSoftVersion = SysSoftVersion.Substring(0, index);
                }
                // Copies every entry of the device's Rsv into SysRsv at the same index.
                for (int i = 0; i < para.Rsv.Length; i++)
                {
                    SysRsv[i] = (ushort)para.Rsv[i];
                }

                // Success is fixed here, before the timer reads. A failed power-off or screen-off
                // read is logged but does not change the return value.
                rc = true;

                UInt16 tmp = await _sfcMaster.GetPowerOffTimeAsync();
                // A zero power-off time is treated as a failed read. The screen-off time is read
                // only after a nonzero power-off time, and a zero screen-off reply is likewise
                // left unapplied.
                if (0 != tmp)
                {
                    PowerOffTime = tmp;
                    Message += Environment.NewLine + "Read power off time success!";
                    tmp = await _sfcMaster.GetScreenOffTimeAsync();
                    if (0 != tmp)
                    {
                        ScreenOffTime = tmp;
                        Message += Environment.NewLine + "Read screen off time success!";
                        tmp = await _sfcMaster.GetScreenOffTimeAsync();
                    }
                }
                else
                {
                    Message += Environment.NewLine + "Read power off time failed!";
                }
            }

            return rc;
        }

        #endregion

        #region bleach parameters

        /// <summary>
        /// Maps a raw ADC channel to the UI list index. For example, channel 2 (S420) gives 3 and
        /// channel 0 (T420) gives 2. Channel 1 (T365) and any unknown channel give 0.
        /// </summary>
        public int GetLedIndexFromCh(ushort LedCh)
        {
            switch (LedCh)
            {
                case ADC_CH_S365:
                    return 1;
                case ADC_CH_T420:
                    return 2;
                case ADC_CH_S420:
                    return 3;
            }
            return 0;
        }

        /// <summary>
        /// Inverse of GetLedIndexFromCh. Indices 1 to 3 map back to S365, T420 and S420. Index 0,
        /// negative indices and indices above 3 all give T365, so an unset list selection writes
        /// T365.
        /// </summary>
        public ushort GetLedChFromIndex(int Index)
        {
            switch (Index)
            {
                case 1:
                    return ADC_CH_S365;
                case 2:
                    return ADC_CH_T420;
                case 3:
                    return ADC_CH_S420;
            }
            return ADC_CH_T365;
        }
        /// <summary>
        /// Returns the gain code unchanged for codes 0 to 7. Any other code becomes 7, so an
        /// out-of-range value from the device appears as the highest gain.
        /// </summary>
        public int GetIndexFromPGA(ushort PGA)
        {
            switch (PGA)
            {
                case PGA_GAIN_1:
                    return 0;
                case PGA_GAIN_2:
                    return 1;
                case PGA_GAIN_5:
                    return 2;
                case PGA_GAIN_10:
                    return 3;
                case PGA_GAIN_20:
                    return 4;
                case PGA_GAIN_50:
                    return 5;
                case PGA_GAIN_100:
                    return 6;
                case PGA_GAIN_200:
                    return 7;
            }
            return 7;
        }

        /// <summary>
        /// Returns the index unchanged for 0 to 6. Every other index, including -1 from an empty
        /// list selection, becomes the highest gain code 7.
        /// </summary>
        public ushort GetPGAFromIndex(int Index)
        {
            switch (Index)
            {
                case 0:
                    return PGA_GAIN_1;
                case 1:
                    return PGA_GAIN_2;
                case 2:
                    return PGA_GAIN_5;
                case 3:
                    return PGA_GAIN_10;
                case 4:
                    return PGA_GAIN_20;
                case 5:
                    return PGA_GAIN_50;
                case 6:
                    return PGA_GAIN_100;
            }
            return PGA_GAIN_200;
        }

        public async Task<bool> GetBleachParameters()
        {
            if (null == _sfcMaster)
                return false;

            // Stays false unless the master returns a record.
            bool rc = false;

            // Para is replaced by the device's record only when the read succeeds. A failed
            // read keeps the previous record.
            var para = await _sfcMaster.SP210GetColorPara();

            if (null == para)
            {
                Message += Environment.NewLine + "Read bleach parameter failed!";
            }
            else
            {
                // Keeps the returned object as Para. Later SetBleachParameters calls edit and send
                // this same object.
                Para = para;
                Message += Environment.NewLine + "Read bleach parameter success!";

                CT365 = Para.CT365;
                CS365 = Para.CS365;
                CT420 = Para.CT420;
                CS420 = Para.CS420;

                // For each channel and gain, both the raw value and the UI index are refreshed.
                // The raw fields then match Para until the next set converts the indices back.
                LowLedCh = Para.LowLedCh;
                LowLedChIndex = GetLedIndexFromCh(LowLedCh);
                HighLedCh = Para.HighLedCh;
                HighLedChIndex = GetLedIndexFromCh(HighLedCh);
                LowPGA = Para.LowPGA;
                LowPGAIndex = GetIndexFromPGA(LowPGA);
                HighPGA = Para.HighPGA;
                HighPGAIndex = GetIndexFromPGA(HighPGA);

                Min = Para.Min;
                Max = Para.Max;
                DefLowDP1 = Para.DefLowDP1;
                DefLowDP2 = Para.DefLowDP2;
                DefHighDP1 = Para.DefHighDP1;
                DefHighDP2 = Para.DefHighDP2;
                SwitchAbsLimit = Para.SwitchAbsLimit;
                LowDP1 = Para.LowDP1;
                LowDP2 = Para.LowDP2;
                HighDP1 = Para.HighDP1;
                HighDP2 = Para.HighDP2;

                // The calibration and measurement values are copied as stored on the device, with
                // no scaling.
                LowCalDIZeroAD = Para.LowCalDIZeroAD;
                HighCalDIZeroAD = Para.HighCalDIZeroAD;
                LowCalSolution1AD = Para.LowCalSolution1AD;
                LowCalSolution1Absb = Para.LowCalSolution1Absb;
                LowCalTemperatureC = Para.LowCalTemperatureC;
                HighCalSolution1AD = Para.HighCalSolution1AD;
                HighCalSolution1Absb = Para.HighCalSolution1Absb;
                HighCalSolution2AD = Para.HighCalSolution2AD;
                HighCalSolution2Absb = Para.HighCalSolution2Absb;
                HighCalTemperatureC = Para.HighCalTemperatureC;

                LowMeasureZeroAd = Para.LowMeasureZeroAd;
                LowMeasureReadAd = Para.LowMeasureReadAd;
                LowMeasureAbsb = Para.LowMeasureAbsb;;
                LowMeasureTemperatureC = Para.LowMeasureTemperatureC;
                HighMeasureZeroAd = Para.HighMeasureZeroAd;
                HighMeasureReadAd = Para.HighMeasureReadAd;
                HighMeasureAbsb = Para.HighMeasureAbsb;
                HighMeasureTemperatureC = Para.HighMeasureTemperatureC;

                rc = true;
            }

            return rc;
        }

        /// <summary>
        /// Copies the bound properties into Para in place and sends the whole record. It returns
        /// the master's bool and logs it. Nothing is reread, so the UI shows the sent values rather
        /// than a device confirmation.
        /// </summary>
        public async Task<bool> SetBleachParameters()
        {
            if (null == _sfcMaster)
                return false;

            Para.CT365 = CT365;
            Para.CS365 = CS365;
            Para.CT420 = CT420;
            Para.CS420 = CS420;

            // The raw channel and gain fields are rebuilt from the UI indices before being stored.
            // A channel the index mapping cannot express, such as an unknown code read earlier, is
            // therefore written back as T365.
            LowLedCh = GetLedChFromIndex(LowLedChIndex);
            Para.LowLedCh = LowLedCh;
            HighLedCh = GetLedChFromIndex(HighLedChIndex);
            Para.HighLedCh = HighLedCh;
            LowPGA = GetPGAFromIndex(LowPGAIndex);
            Para.LowPGA = LowPGA;
            HighPGA = GetPGAFromIndex(HighPGAIndex);
            Para.HighPGA = HighPGA;

            Para.Min = Min;
            Para.Max = Max;
            Para.DefLowDP1 = DefLowDP1;
            Para.DefLowDP2 = DefLowDP2;
            Para.DefHighDP1 = DefHighDP1;
            Para.DefHighDP2 = DefHighDP2;
            Para.SwitchAbsLimit = SwitchAbsLimit;
            Para.LowDP1 = LowDP1;
            Para.LowDP2 = LowDP2;
            Para.HighDP1 = HighDP1;
            Para.HighDP2 = HighDP2;

            Para.LowCalDIZeroAD = LowCalDIZeroAD;
            Para.HighCalDIZeroAD = HighCalDIZeroAD;
            Para.LowCalSolution1AD = LowCalSolution1AD;
            Para.LowCalSolution1Absb = LowCalSolution1Absb;
            Para.LowCalTemperatureC = LowCalTemperatureC;
            Para.HighCalSolution1AD = HighCalSolution1AD;
            Para.HighCalSolution1Absb = HighCalSolution1Absb;
            Para.HighCalSolution2AD = HighCalSolution2AD;
            Para.HighCalSolution2Absb = HighCalSolution2Absb;
            Para.HighCalTemperatureC = HighCalTemperatureC;

            Para.LowMeasureZeroAd = LowMeasureZeroAd;
            Para.LowMeasureReadAd = LowMeasureReadAd;
            Para.LowMeasureAbsb = LowMeasureAbsb; ;
            Para.LowMeasureTemperatureC = LowMeasureTemperatureC;
            Para.HighMeasureZeroAd = HighMeasureZeroAd;
            Para.HighMeasureReadAd = HighMeasureReadAd;
            Para.HighMeasureAbsb = HighMeasureAbsb;
            Para.HighMeasureTemperatureC = HighMeasureTemperatureC;

            bool ret = await _sfcMaster.SP210SetColorPara(Para, 0);

            if (!ret)
            {
                Message += Environment.NewLine + "Set bleach parameter failed!";
            }
            else
            {
                Message += Environment.NewLine + "Set bleach parameter success!";
            }

            return ret;
        }
        #endregion

        #region temperature parameters
        /// <summary>
        /// Returns false and logs a message when the master returns null. On success it replaces
        /// Temp and refreshes every temperature property, including the 16 reserved bytes.
        /// </summary>
        public async Task<bool> GetTemperatureParameters()
        {
            if (null == _sfcMaster)
                return false;

            // Temp is replaced by the device's record only when the read succeeds. A failed
            // read keeps the previous record.
            var temp = await _sfcMaster.GetTemperatureParameters();

            if (null == temp)
            {
                Message += Environment.NewLine + "Read temperature parameter failed!";
                return false;
            }
            else
            {
                Temp = temp;
                Message += Environment.NewLine + "Read temperature parameter success!";

                TemperatureTempK = Temp.TempK;
                TemperatureTempB = Temp.TempB;
                TemperatureRx = Temp.TempRx;
                TemperatureR0 = Temp.R0;
                TemperatureRtda = Temp.RtdA;
                // Shifts the device's Unit down by one for display; SetTemperatureParameters
                // reverses the shift.
                TemperatureUnit = (ushort)(Temp.Unit - 1);
                TemperatureFactor = Temp.Factor;

                // Copies the first 16 reserved entries, casting each to byte.
                for (int i = 0; i < TemperatureRsv.Length; i++)
                {
                    TemperatureRsv[i] = (byte)Temp.Rsv[i];
                }

                return true;
            }
        }

        /// <summary>
        /// Writes the bound temperature properties into the current Temp object and sends it. The
        /// master's reply string is appended to the log. Nothing is reread here;
        /// TemperatureCalResultWrite rereads after calling this.
        /// </summary>
        public async Task SetTemperatureParameters()
        {
            Temp.TempK = TemperatureTempK;
            Temp.TempB = TemperatureTempB;
            Temp.TempRx = TemperatureRx;
            Temp.R0 = TemperatureR0;
            Temp.RtdA = TemperatureRtda;
            // Adds back the 1 removed on read, so a displayed 0 is written as device Unit 1.
            Temp.Unit = (ushort)(TemperatureUnit + 1);
            Temp.Factor = TemperatureFactor;

            // Loops over Temp.Rsv.Length while indexing the 16-byte TemperatureRsv, so the
            // record's array must not be longer than 16.
            for (int i = 0; i < Temp.Rsv.Length; i++)
            {
                Temp.Rsv[i] = TemperatureRsv[i];
            }

            string rc = await _sfcMaster.SetTemperatureParameter(Temp);
            Message += Environment.NewLine + "Write temperature parameters " + rc;
        }

        /// <summary>
        /// The command parameter must be an integer string; Int32.Parse throws on anything else
        /// before the master is checked. "1" stores the first value as TemperatureCalR0, "2" as
        /// TemperatureCalR1, and any other number only logs the reading.
        /// </summary>
        public async Task ReadTemperature(string r)
        {
            int sel = Int32.Parse(r);

            if (null == _sfcMaster)
                return;

            // Expects at least two values: index 0 is stored for calibration, and index 1 is
            // converted from Fahrenheit for the log.
            float[] res = await _sfcMaster.ReadTemperature();

            if (null == res)
            {
                Message += Environment.NewLine + "Read temperature failed!";
            }
            else
            {
                Message += Environment.NewLine + "Read temperature success!";

                if (1 == sel)
                {
                    TemperatureCalR0 = res[0];
                }
                else if (2 == sel)
                {
                    TemperatureCalR1 = res[0];
                }

                // Multiplies by about 5/9 after subtracting 32. For example, a second value of 77
                // gives 0.5555... × 45 = 25.0 in the log.
                double temperature = 0.555555555555 * (res[1] - 32.0f); //F -> C
                Message += Environment.NewLine + "R:" + res[0] + "\tT:" + temperature;
            }

        }

        /// <summary>
        /// Computes TemperatureCalRtda from the two calibration readings, the user-entered T1 and
        /// the fixed Tcr constant, using CMin.resolve_Ra. When TemperatureCalR0 is 0, nothing is
        /// computed or logged and the previous TemperatureCalRtda stays.
        /// </summary>
        public void TemperatureCaculate()
        {
            double R0,R1,T1;

            double Tcr = -5.8019e-07;

            R0 = TemperatureCalR0;
            R1 = TemperatureCalR1;
            T1 = TemperatureCalT1;

            if (0 != R0)
            {
                CMin cmin = new CMin();
                double Rtda = cmin.resolve_Ra(R0, R1, T1, Tcr);
                // The double result is narrowed to float for the bound property. The log line
                // prints the double before narrowing.
                TemperatureCalRtda = (float)Rtda;
                Message += Environment.NewLine + "R0:" + TemperatureCalR0 + "\tRtda:" + Rtda;
            }

        }

        /// <summary>
        /// Rereads the record first so every other field comes from the device. It then overwrites
        /// only R0 and Rtda with the calibration results, writes, and rereads. If the first read
        /// came after the assignments, it would overwrite the calibration values. If the first read
        /// fails, nothing is written.
        /// </summary>
        public async Task TemperatureCalResultWrite()
        {
            if (await GetTemperatureParameters())
            {
                TemperatureR0 = TemperatureCalR0;
                TemperatureRtda = TemperatureCalRtda;
                await SetTemperatureParameters();
                // The final read refreshes the properties from what the device actually stored
                // after the write.
                await GetTemperatureParameters();
            }
        }

        /// <summary>
        /// Builds one CSV calibration row and logs whether the base helper accepted it. R0 and Rtda
        /// come from the device-side properties, which hold the calibration results only after
        /// TemperatureCalResultWrite has run. R1 comes from the calibration field.
        /// </summary>
        public void TemperatureSaveInfo()
        {
            CsvTemperatureCal csvS = new CsvTemperatureCal();

            csvS.PN = SysProductNumber;
            csvS.SN = SysSerial;
            // Reads the MAC from the master directly; this line requires a non-null _sfcMaster.
            csvS.MAC = _sfcMaster.macAddress;
            csvS.R0 = TemperatureR0;
            csvS.R1 = TemperatureCalR1;
            csvS.Rtda = TemperatureRtda;
            csvS.time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

            if (!CsvTemperatureCalAddOne(csvS))
            {
                Message += Environment.NewLine + "Temperature info save failed!";
            }
            else
            {
                Message += Environment.NewLine + "Temperature info save success!";
            }
        }
        #endregion

    }
}
