/*
 * Drives a factory tab for a level sensor: each command wraps an async method that talks to the
 * device through a LevelModbusBleMaster taken from the base class's ModbusRtuMaster. A method
 * checks that master, awaits one or a few device calls, copies the replies into bindable
 * properties or builds a write from them, and appends a success or failure line to Message. Writes
 * send whatever the properties hold, so a read normally comes first; OnLoaded runs the first reads
 * once. The volume table lives both in the displayed VolumeList and in the VolumeListTable array,
 * and the read, write, add and delete methods rebuild one from the other.
 */
using Acr.UserDialogs;
using Microsoft.Win32;
using ReactiveUI;
using ReactiveUI.Legacy;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using System.Text;
using System.Threading.Tasks;
using torsaTix.Model;
using torsaTix.Modbus;

namespace torsaTix.PC.ViewModels
{
    /// <summary>
    /// Derives from ModebusDeviceTabCsvViewModel, which supplies ModbusRtuMaster and
    /// CsvLevelSensorParaSave; all device traffic in this class goes through the _sfcMaster field
    /// set from that master.
    /// </summary>
    public class LevelSensorFactoryViewModel : ModebusDeviceTabCsvViewModel
    {
        /// <summary>
        /// Set on the first OnLoaded call, before any await, so the initial read sequence runs at
        /// most once per instance, even if OnLoaded is called again while that sequence is still
        /// running.
        /// </summary>
        private bool _loaded = false;

        /// <summary>
        /// Null when the base master is not a LevelModbusBleMaster, because the constructor uses an
        /// as cast. Every device method then returns at once, either with no message or with false.
        /// </summary>
        private LevelModbusBleMaster _sfcMaster;

        /// <summary>
        /// Each command property raises PropertyChanged only when a different instance is assigned;
        /// the constructor assigns the commands that wrap the device methods further down.
        /// </summary>
        private ReactiveCommand _SysSetSerialCommand;
        public ReactiveCommand SysSetSerialCommand
        {
            get => _SysSetSerialCommand;
            set => this.RaiseAndSetIfChanged(ref _SysSetSerialCommand, value);
        }

        private ReactiveCommand _SysSetDeviceNameCommand;
        public ReactiveCommand SysSetDeviceNameCommand
        {
            get => _SysSetDeviceNameCommand;
            set => this.RaiseAndSetIfChanged(ref _SysSetDeviceNameCommand, value);
        }

        private ReactiveCommand _SysReadCommand;
        public ReactiveCommand SysReadCommand
        {
            get => _SysReadCommand;
            set => this.RaiseAndSetIfChanged(ref _SysReadCommand, value);
        }

        private ReactiveCommand _SysSetScreenOffTimeCommand;
        public ReactiveCommand SysSetScreenOffTimeCommand
        {
            get => _SysSetScreenOffTimeCommand;
            set => this.RaiseAndSetIfChanged(ref _SysSetScreenOffTimeCommand, value);
        }

        private ReactiveCommand _SysSetPowerOffTimeCommand;
        public ReactiveCommand SysSetPowerOffTimeCommand
        {
            get => _SysSetPowerOffTimeCommand;
            set => this.RaiseAndSetIfChanged(ref _SysSetPowerOffTimeCommand, value);
        }

        private ReactiveCommand _SysSetmACommand;
        public ReactiveCommand SysSetmACommand
        {
            get => _SysSetmACommand;
            set => this.RaiseAndSetIfChanged(ref _SysSetmACommand, value);
        }

        private ReactiveCommand _SysCancelmACommand;
        public ReactiveCommand SysCancelmACommand
        {
            get => _SysCancelmACommand;
            set => this.RaiseAndSetIfChanged(ref _SysCancelmACommand, value);
        }

        private ReactiveCommand _SysRestoreFactoryCommand;
        public ReactiveCommand SysRestoreFactoryCommand
        {
            get => _SysRestoreFactoryCommand;
            set => this.RaiseAndSetIfChanged(ref _SysRestoreFactoryCommand, value);
        }

        private ReactiveCommand _SysSetFactoryParaCommand;
        public ReactiveCommand SysSetFactoryParaCommand
        {
            get => _SysSetFactoryParaCommand;
            set => this.RaiseAndSetIfChanged(ref _SysSetFactoryParaCommand, value);
        }

        private ReactiveCommand _SaveParaAsCsvCommand;
        public ReactiveCommand SaveParaAsCsvCommand
        {
            get => _SaveParaAsCsvCommand;
            set => this.RaiseAndSetIfChanged(ref _SaveParaAsCsvCommand, value);
        }

        /// <summary>
        /// Plain fields, so setting them raises no PropertyChanged; GetSystemParameters fills them
        /// from the system parameter block and nothing else in this class reads them.
        /// </summary>
        public ushort SysRunStatus;
        public ushort SysCommStatus;
        public ushort SysCalibStatus;
        public ushort SysConfigStatus;
        /// <summary>
        /// Fixed at seven elements. GetSystemParameters copies Rsv into it element by element, so
        /// the array keeps its identity; an Rsv longer than seven would throw
        /// IndexOutOfRangeException.
        /// </summary>
        public ushort[] SysRsv = new ushort[7];

        private UInt32 _SysProductNumber;
        /// <summary>
        /// [Browsable(false)] keeps these properties out of property-grid style browsing while
        /// bindings still see them; each setter raises PropertyChanged only when the new value
        /// differs from the old one.
        /// </summary>
        [Browsable(false)]
        public UInt32 SysProductNumber
        {
            get => _SysProductNumber;
            set => this.RaiseAndSetIfChanged(ref _SysProductNumber, value);
        }

        /// <summary>
        /// SysDeviceName, SysSerial, SysHardVersion and SysSoftVersion come from fixed-length char
        /// arrays cut at the first '\0'. SetSystemDeviceName, SetSystemSerial and
        /// SetSystemHardversion send the strings back exactly as they stand in the properties.
        /// </summary>
        private string _SysDeviceName;
        [Browsable(false)]
        public string SysDeviceName
        {
            get => _SysDeviceName;
            set => this.RaiseAndSetIfChanged(ref _SysDeviceName, value);
        }

        private string _SysSerial;
        [Browsable(false)]
        public string SysSerial
        {
            get => _SysSerial;
            set => this.RaiseAndSetIfChanged(ref _SysSerial, value);
        }
        
        private string _SysHardVersion;
        [Browsable(false)]
        public string SysHardVersion
        {
            get => _SysHardVersion;
            set => this.RaiseAndSetIfChanged(ref _SysHardVersion, value);
        }

        private string _SysSoftVersion;
        [Browsable(false)]
        public string SysSoftVersion
        {
            get => _SysSoftVersion;
            set => this.RaiseAndSetIfChanged(ref _SysSoftVersion, value);
        }

        /// <summary>
        /// Plain field copied from IsBrarelia in GetSystemParameters; nothing else in this class
        /// reads or writes it.
        /// </summary>
        public UInt16 SysIsBrarelia;

        /// <summary>
        /// Both times are read by GetSystemParameters, where a reported 0 counts as a failed read,
        /// and are written separately by SetSysPowerOffTime and SetSysScreenOffTime.
        /// </summary>
        private UInt16 _SysPowerOffTime;
        [Browsable(false)]
        public UInt16 SysPowerOffTime
        {
            get => _SysPowerOffTime;
            set => this.RaiseAndSetIfChanged(ref _SysPowerOffTime, value);
        }

        private UInt16 _SysScreenOffTime;
        [Browsable(false)]
        public UInt16 SysScreenOffTime
        {
            get => _SysScreenOffTime;
            set => this.RaiseAndSetIfChanged(ref _SysScreenOffTime, value);
        }

        /// <summary>
        /// Value passed to SetmAAsync by SetmA. It is only sent and never read back from the
        /// device, so it shows the last value typed rather than the device's state.
        /// </summary>
        private float _DACmA;
        [Browsable(false)]
        public float DACmA
        {
            get => _DACmA;
            set => this.RaiseAndSetIfChanged(ref _DACmA, value);
        }

        /// <summary>
        /// Filled by GetCommParameters from one CommParameters reply. Only ModbusAddr is written
        /// back, through SetModbusAddr; the data bits, stop bits, parity text and baud rate are
        /// display only here.
        /// </summary>
        private ushort _ModbusAddr;
        [Browsable(false)]
        public UInt16 ModbusAddr
        {
            get => _ModbusAddr;
            set => this.RaiseAndSetIfChanged(ref _ModbusAddr, value);
        }

        private ushort _ModbusCommDataBits;
        [Browsable(false)]
        public ushort ModbusCommDataBits
        {
            get => _ModbusCommDataBits;
            set => this.RaiseAndSetIfChanged(ref _ModbusCommDataBits, value);
        }

        private ushort _ModbusCommStopBits;
        [Browsable(false)]
        public ushort ModbusCommStopBits
        {
            get => _ModbusCommStopBits;
            set => this.RaiseAndSetIfChanged(ref _ModbusCommStopBits, value);
        }

        private string _ModbusCommParity;
        [Browsable(false)]
        public string ModbusCommParity
        {
            get => _ModbusCommParity;
            set => this.RaiseAndSetIfChanged(ref _ModbusCommParity, value);
        }

        private UInt32 _ModbusCommBaudrate;
        [Browsable(false)]
        public UInt32 ModbusCommBaudrate
        {
            get => _ModbusCommBaudrate;
            set => this.RaiseAndSetIfChanged(ref _ModbusCommBaudrate, value);
        }

        private ReactiveCommand _SetModbusAddrCommand;
        public ReactiveCommand SetModbusAddrCommand
        {
            get => _SetModbusAddrCommand;
            set => this.RaiseAndSetIfChanged(ref _SetModbusAddrCommand, value);
        }

        private ReactiveCommand _ModbusCommReadCommand;
        public ReactiveCommand ModbusCommReadCommand
        {
            get => _ModbusCommReadCommand;
            set => this.RaiseAndSetIfChanged(ref _ModbusCommReadCommand, value);
        }

        /// <summary>
        /// The properties from MeasureResult to VGAGAIN mirror fields of LevelSensorParameters one
        /// to one: GetSensorParameters fills all of them and SetSensorParameters sends all of them
        /// back in a single SetParameters call.
        /// </summary>
        private UInt32 _MeasureResult;
        [Browsable(false)]
        public UInt32 MeasureResult
        {
            get => _MeasureResult;
            set => this.RaiseAndSetIfChanged(ref _MeasureResult, value);
        }
        private float _SectionalArea;
        [Browsable(false)]
        public float SectionalArea
        {
            get => _SectionalArea;
            set => this.RaiseAndSetIfChanged(ref _SectionalArea, value);
        }
        private float _BucketMaxHeight;
        [Browsable(false)]
        public float BucketMaxHeight
        {
            get => _BucketMaxHeight;
            set => this.RaiseAndSetIfChanged(ref _BucketMaxHeight, value);
        }
        private float _BucketMinHeight;
        [Browsable(false)]
        public float BucketMinHeight
        {
            get => _BucketMinHeight;
            set => this.RaiseAndSetIfChanged(ref _BucketMinHeight, value);
        }
        private UInt16 _Hex4mA;
        [Browsable(false)]
        public UInt16 Hex4mA
        {
            get => _Hex4mA;
            set => this.RaiseAndSetIfChanged(ref _Hex4mA, value);
        }
        private UInt16 _Hex20mA;
        [Browsable(false)]
        public UInt16 Hex20mA
        {
            get => _Hex20mA;
            set => this.RaiseAndSetIfChanged(ref _Hex20mA, value);
        }
        private UInt16 _LowDistance;
        [Browsable(false)]
        public UInt16 LowDistance
        {
            get => _LowDistance;
            set => this.RaiseAndSetIfChanged(ref _LowDistance, value);
        }
        private UInt16 _HighDistance;
        [Browsable(false)]
        public UInt16 HighDistance
        {
            get => _HighDistance;
            set => this.RaiseAndSetIfChanged(ref _HighDistance, value);
        }
        private UInt16 _MeasurePeriod;
        [Browsable(false)]
        public UInt16 MeasurePeriod
        {
            get => _MeasurePeriod;
            set => this.RaiseAndSetIfChanged(ref _MeasurePeriod, value);
        }
        private UInt16 _FilterStrength;
        [Browsable(false)]
        public UInt16 FilterStrength
        {
            get => _FilterStrength;
            set => this.RaiseAndSetIfChanged(ref _FilterStrength, value);
        }
        private UInt16 _CurrentDirection;
        [Browsable(false)]
        public UInt16 CurrentDirection
        {
            get => _CurrentDirection;
            set => this.RaiseAndSetIfChanged(ref _CurrentDirection, value);
        }
        /// <summary>
        /// The three calibration lengths are also written one at a time by SetFristCalPoint,
        /// SetSecondCalPoint and SetThirdCalPoint, while the three real lengths are refreshed
        /// separately by GetCalRealPoint.
        /// </summary>
        private UInt32 _FirstCalibPointLength;
        [Browsable(false)]
        public UInt32 FirstCalibPointLength
        {
            get => _FirstCalibPointLength;
            set => this.RaiseAndSetIfChanged(ref _FirstCalibPointLength, value);
        }
        private UInt32 _SecondCalibPointLength;
        [Browsable(false)]
        public UInt32 SecondCalibPointLength
        {
            get => _SecondCalibPointLength;
            set => this.RaiseAndSetIfChanged(ref _SecondCalibPointLength, value);
        }
        private UInt32 _ThirdCalibPointLength;
        [Browsable(false)]
        public UInt32 ThirdCalibPointLength
        {
            get => _ThirdCalibPointLength;
            set => this.RaiseAndSetIfChanged(ref _ThirdCalibPointLength, value);
        }
        private UInt32 _FirstCalibPointRealLength;
        [Browsable(false)]
        public UInt32 FirstCalibPointRealLength
        {
            get => _FirstCalibPointRealLength;
            set => this.RaiseAndSetIfChanged(ref _FirstCalibPointRealLength, value);
        }
        private UInt32 _SecondCalibPointRealLength;
        [Browsable(false)]
        public UInt32 SecondCalibPointRealLength
        {
            get => _SecondCalibPointRealLength;
            set => this.RaiseAndSetIfChanged(ref _SecondCalibPointRealLength, value);
        }
        private UInt32 _ThirdCalibPointRealLength;
        [Browsable(false)]
        public UInt32 ThirdCalibPointRealLength
        {
            get => _ThirdCalibPointRealLength;
            set => this.RaiseAndSetIfChanged(ref _ThirdCalibPointRealLength, value);
        }
        private UInt16 _DeadZone;
        [Browsable(false)]
        public UInt16 DeadZone
        {
            get => _DeadZone;
            set => this.RaiseAndSetIfChanged(ref _DeadZone, value);
        }
        private UInt16 _VGAGAIN;
        [Browsable(false)]
        public UInt16 VGAGAIN
        {
            get => _VGAGAIN;
            set => this.RaiseAndSetIfChanged(ref _VGAGAIN, value);
        }

        /// <summary>
        /// Filled by GetSensorParameters and never sent back. IsBTLEOpen holds the text ON or OFF,
        /// and BTLEWorkMode holds whatever GetBTLEWorkMode returns for the block.
        /// </summary>
        private string _BTLEMac;
        [Browsable(false)]
        public string BTLEMac
        {
            get => _BTLEMac;
            set => this.RaiseAndSetIfChanged(ref _BTLEMac, value);
        }

        private string _BTLEVersion;
        [Browsable(false)]
        public string BTLEVersion
        {
            get => _BTLEVersion;
            set => this.RaiseAndSetIfChanged(ref _BTLEVersion, value);
        }

        private string _IsBTLEOpen;
        [Browsable(false)]
        public string IsBTLEOpen
        {
            get => _IsBTLEOpen;
            set => this.RaiseAndSetIfChanged(ref _IsBTLEOpen, value);
        }

        private string _BTLEWorkMode;
        [Browsable(false)]
        public string BTLEWorkMode
        {
            get => _BTLEWorkMode;
            set => this.RaiseAndSetIfChanged(ref _BTLEWorkMode, value);
        }

        /// <summary>
        /// Sent together with rsv by SetIsTurnOffWhenFailed, which goes on to write UnitFlag only
        /// when this write succeeds.
        /// </summary>
        private byte _IsTurnOffWhenFailed;
        [Browsable(false)]
        public byte IsTurnOffWhenFailed
        {
            get => _IsTurnOffWhenFailed;
            set => this.RaiseAndSetIfChanged(ref _IsTurnOffWhenFailed, value);
        }

        /// <summary>
        /// Plain field that carries the device's value from GetSensorParameters back into
        /// SetIsTurnOffWhenFailed. Nothing in this class edits it, so before any read it is sent as
        /// 0.
        /// </summary>
        public byte rsv;

        /// <summary>
        /// Raw unit value from the device. UnitFlagIndex is its position among the three Unit_Flag
        /// constants for a selector, and SetUnitFlag turns the index back into the raw value before
        /// sending it.
        /// </summary>
        private UInt16 _UnitFlag;
        [Browsable(false)]
        public UInt16 UnitFlag
        {
            get => _UnitFlag;
            set => this.RaiseAndSetIfChanged(ref _UnitFlag, value);
        }

        private int _UnitFlagIndex;
        [Browsable(false)]
        public int UnitFlagIndex
        {
            get => _UnitFlagIndex;
            set => this.RaiseAndSetIfChanged(ref _UnitFlagIndex, value);
        }

        /// <summary>
        /// Copied from the sensor parameters on read and never written back.
        /// </summary>
        private float _DisWithUnit;

        [Browsable(false)]
        public float DisWithUnit
        {
            get => _DisWithUnit;
            set => this.RaiseAndSetIfChanged(ref _DisWithUnit, value);
        }
        
        /// <summary>
        /// These are the only three unit values this class maps. GetSensorParameters maps any other
        /// raw value to index 0, so writing it back afterwards stores Unit_Flag_Inch_Gal instead of
        /// the unknown value.
        /// </summary>
        public const byte Unit_Flag_Inch_Gal = 0x10;
        public const byte Unit_Flag_m_L = 0x11;
        public const byte Unit_Flag_cm_L = 0x12;

        private ReactiveCommand _ReadCommand;
        public ReactiveCommand ReadCommand
        {
            get => _ReadCommand;
            set => this.RaiseAndSetIfChanged(ref _ReadCommand, value);
        }

        private ReactiveCommand _WriteCommand;
        public ReactiveCommand WriteCommand
        {
            get => _WriteCommand;
            set => this.RaiseAndSetIfChanged(ref _WriteCommand, value);
        }

        private ReactiveCommand _SetTimeCommand;
        public ReactiveCommand SetTimeCommand
        {
            get => _SetTimeCommand;
            set => this.RaiseAndSetIfChanged(ref _SetTimeCommand, value);
        }

        private ReactiveCommand _WriteCalFirstPonitCommand;
        public ReactiveCommand WriteCalFirstPonitCommand
        {
            get => _WriteCalFirstPonitCommand;
            set => this.RaiseAndSetIfChanged(ref _WriteCalFirstPonitCommand, value);
        }
        private ReactiveCommand _WriteCalSecondPonitCommand;
        public ReactiveCommand WriteCalSecondPonitCommand
        {
            get => _WriteCalSecondPonitCommand;
            set => this.RaiseAndSetIfChanged(ref _WriteCalSecondPonitCommand, value);
        }
        private ReactiveCommand _WriteCalThirdPonitCommand;
        public ReactiveCommand WriteCalThirdPonitCommand
        {
            get => _WriteCalThirdPonitCommand;
            set => this.RaiseAndSetIfChanged(ref _WriteCalThirdPonitCommand, value);
        }
        private ReactiveCommand _ReadCalRealPonitCommand;
        public ReactiveCommand ReadCalRealPonitCommand
        {
            get => _ReadCalRealPonitCommand;
            set => this.RaiseAndSetIfChanged(ref _ReadCalRealPonitCommand, value);
        }

        private ReactiveCommand _SetIsTurnOffSensorCommand;
        public ReactiveCommand SetIsTurnOffSensorCommand
        {
            get => _SetIsTurnOffSensorCommand;
            set => this.RaiseAndSetIfChanged(ref _SetIsTurnOffSensorCommand, value);
        }

        /// <summary>
        /// MainBoardFirmVersion is text built by GetMainBoardFirmVersion. The two hardware version
        /// halves are the upper and lower 16 bits of one 32-bit word, and they are written back in
        /// low-then-high order.
        /// </summary>
        private string _MainBoardFirmVersion;
        [Browsable(false)]
        public string MainBoardFirmVersion
        {
            get => _MainBoardFirmVersion;
            set => this.RaiseAndSetIfChanged(ref _MainBoardFirmVersion, value);
        }

        private ushort _MainBoardHardVersion1;
        [Browsable(false)]
        public ushort MainBoardHardVersion1
        {
            get => _MainBoardHardVersion1;
            set => this.RaiseAndSetIfChanged(ref _MainBoardHardVersion1, value);
        }

        private ushort _MainBoardHardVersion2;
        [Browsable(false)]
        public ushort MainBoardHardVersion2
        {
            get => _MainBoardHardVersion2;
            set => this.RaiseAndSetIfChanged(ref _MainBoardHardVersion2, value);
        }

        private uint _MainBoardStatus;
        [Browsable(false)]
        public uint MainBoardStatus
        {
            get => _MainBoardStatus;
            set => this.RaiseAndSetIfChanged(ref _MainBoardStatus, value);
        }

        /// <summary>
        /// Carried in the second element of the two-word array that GetMainBoardVGA reads and
        /// SetMainBoardVGA writes.
        /// </summary>
        private ushort _MainBoardVGA;
        [Browsable(false)]
        public ushort MainBoardVGA
        {
            get => _MainBoardVGA;
            set => this.RaiseAndSetIfChanged(ref _MainBoardVGA, value);
        }

        /// <summary>
        /// Each slope, intercept and filter ratio is read from the first element of the array the
        /// master returns and is written back as a single value.
        /// </summary>
        private float _MainBoardSlope1;
        [Browsable(false)]
        public float MainBoardSlope1
        {
            get => _MainBoardSlope1;
            set => this.RaiseAndSetIfChanged(ref _MainBoardSlope1, value);
        }

        private float _MainBoardIntercept1;
        [Browsable(false)]
        public float MainBoardIntercept1
        {
            get => _MainBoardIntercept1;
            set => this.RaiseAndSetIfChanged(ref _MainBoardIntercept1, value);
        }
        private float _MainBoardSlope2;
        [Browsable(false)]
        public float MainBoardSlope2
        {
            get => _MainBoardSlope2;
            set => this.RaiseAndSetIfChanged(ref _MainBoardSlope2, value);
        }

        private float _MainBoardIntercept2;
        [Browsable(false)]
        public float MainBoardIntercept2
        {
            get => _MainBoardIntercept2;
            set => this.RaiseAndSetIfChanged(ref _MainBoardIntercept2, value);
        }

        private uint _MainBoardFilterRatio;
        [Browsable(false)]
        public uint MainBoardFilterRatio
        {
            get => _MainBoardFilterRatio;
            set => this.RaiseAndSetIfChanged(ref _MainBoardFilterRatio, value);
        }

        /// <summary>
        /// Each main board value has its own read and write command pair, so these values move one
        /// at a time, unlike the sensor block, which is read and written whole.
        /// </summary>
        private ReactiveCommand _ReadMainBoardFirmVersionCommand;
        public ReactiveCommand ReadMainBoardFirmVersionCommand
        {
            get => _ReadMainBoardFirmVersionCommand;
            set => this.RaiseAndSetIfChanged(ref _ReadMainBoardFirmVersionCommand, value);
        }
        private ReactiveCommand _ReadMainBoardHardVersionCommand;
        public ReactiveCommand ReadMainBoardHardVersionCommand
        {
            get => _ReadMainBoardHardVersionCommand;
            set => this.RaiseAndSetIfChanged(ref _ReadMainBoardHardVersionCommand, value);
        }
        private ReactiveCommand _WriteMainBoardHardVersionCommand;
        public ReactiveCommand WriteMainBoardHardVersionCommand
        {
            get => _WriteMainBoardHardVersionCommand;
            set => this.RaiseAndSetIfChanged(ref _WriteMainBoardHardVersionCommand, value);
        }
        private ReactiveCommand _ReadMainBoardReadStatusCommand;
        public ReactiveCommand ReadMainBoardReadStatusCommand
        {
            get => _ReadMainBoardReadStatusCommand;
            set => this.RaiseAndSetIfChanged(ref _ReadMainBoardReadStatusCommand, value);
        }
        private ReactiveCommand _ReadMainBoardVGACommand;
        public ReactiveCommand ReadMainBoardVGACommand
        {
            get => _ReadMainBoardVGACommand;
            set => this.RaiseAndSetIfChanged(ref _ReadMainBoardVGACommand, value);
        }
        private ReactiveCommand _WriteMainBoardVGACommand;
        public ReactiveCommand WriteMainBoardVGACommand
        {
            get => _WriteMainBoardVGACommand;
            set => this.RaiseAndSetIfChanged(ref _WriteMainBoardVGACommand, value);
        }
        private ReactiveCommand _ReadMainBoardSlope1Command;
        public ReactiveCommand ReadMainBoardSlope1Command
        {
            get => _ReadMainBoardSlope1Command;
            set => this.RaiseAndSetIfChanged(ref _ReadMainBoardSlope1Command, value);
        }
        private ReactiveCommand _WriteMainBoardSlope1Command;
        public ReactiveCommand WriteMainBoardSlope1Command
        {
            get => _WriteMainBoardSlope1Command;
            set => this.RaiseAndSetIfChanged(ref _WriteMainBoardSlope1Command, value);
        }
        private ReactiveCommand _ReadMainBoardIntercept1Command;
        public ReactiveCommand ReadMainBoardIntercept1Command
        {
            get => _ReadMainBoardIntercept1Command;
            set => this.RaiseAndSetIfChanged(ref _ReadMainBoardIntercept1Command, value);
        }
        private ReactiveCommand _WriteMainBoardIntercept1Command;
        public ReactiveCommand WriteMainBoardIntercept1Command
        {
            get => _WriteMainBoardIntercept1Command;
            set => this.RaiseAndSetIfChanged(ref _WriteMainBoardIntercept1Command, value);
        }
        private ReactiveCommand _ReadMainBoardSlope2Command;
        public ReactiveCommand ReadMainBoardSlope2Command
        {
            get => _ReadMainBoardSlope2Command;
            set => this.RaiseAndSetIfChanged(ref _ReadMainBoardSlope2Command, value);
        }
        private ReactiveCommand _WriteMainBoardSlope2Command;
        public ReactiveCommand WriteMainBoardSlope2Command
        {
            get => _WriteMainBoardSlope2Command;
            set => this.RaiseAndSetIfChanged(ref _WriteMainBoardSlope2Command, value);
        }
        private ReactiveCommand _ReadMainBoardIntercept2Command;
        public ReactiveCommand ReadMainBoardIntercept2Command
        {
            get => _ReadMainBoardIntercept2Command;
            set => this.RaiseAndSetIfChanged(ref _ReadMainBoardIntercept2Command, value);
        }
        private ReactiveCommand _WriteMainBoardIntercept2Command;
        public ReactiveCommand WriteMainBoardIntercept2Command
        {
            get => _WriteMainBoardIntercept2Command;
            set => this.RaiseAndSetIfChanged(ref _WriteMainBoardIntercept2Command, value);
        }
        private ReactiveCommand _ReadMainBoardFilterRatioCommand;
        public ReactiveCommand ReadMainBoardFilterRatioCommand
        {
            get => _ReadMainBoardFilterRatioCommand;
            set => this.RaiseAndSetIfChanged(ref _ReadMainBoardFilterRatioCommand, value);
        }
        private ReactiveCommand _WriteMainBoardFilterRatioCommand;
        public ReactiveCommand WriteMainBoardFilterRatioCommand
        {
            get => _WriteMainBoardFilterRatioCommand;
            set => this.RaiseAndSetIfChanged(ref _WriteMainBoardFilterRatioCommand, value);
        }
        private ReactiveCommand _MainBoardLoadFactoryParaCommand;
        public ReactiveCommand MainBoardLoadFactoryParaCommand
        {
            get => _MainBoardLoadFactoryParaCommand;
            set => this.RaiseAndSetIfChanged(ref _MainBoardLoadFactoryParaCommand, value);
        }
        private ReactiveCommand _MainBoardSetAsFactoryParaCommand;
        public ReactiveCommand MainBoardSetAsFactoryParaCommand
        {
            get => _MainBoardSetAsFactoryParaCommand;
            set => this.RaiseAndSetIfChanged(ref _MainBoardSetAsFactoryParaCommand, value);
        }
        /// <summary>
        /// Marker value: when VolumeListEnable equals it, the volume table is shown as enabled, and
        /// any other value is shown as disabled.
        /// </summary>
        public const ushort VolumeEnableFlag = 0x5AA5;

        /// <summary>
        /// Plain field holding the last enable word read or written; SetVolumeListEnableFlag
        /// toggles it and GetVolumeListinfo overwrites it from the device.
        /// </summary>
        public ushort VolumeListEnable;

        /// <summary>
        /// SVolumeEnable shows the current state and SEnableVolumeButtontContent shows the opposite
        /// action, so an enabled table gives Enable and Disable. Before any read, the button text
        /// starts as Enable.
        /// </summary>
        [Browsable(false)]
        public string SVolumeEnable { get => _SVolumeEnable; set => this.RaiseAndSetIfChanged(ref _SVolumeEnable, value); }
        private string _SVolumeEnable;

        [Browsable(false)]
        public string SEnableVolumeButtontContent { get => _SEnableVolumeButtontContent; set => this.RaiseAndSetIfChanged(ref _SEnableVolumeButtontContent, value); }
        private string _SEnableVolumeButtontContent = "Enable";

        /// <summary>
        /// Number of volume list item.
        /// </summary>
        [Browsable(false)]
        public ushort VolumeListItemNum
        {
            get => _volumeListItemNum;
            set => this.RaiseAndSetIfChanged(ref _volumeListItemNum, value);
        }
        private ushort _volumeListItemNum;

        /// <summary>
        /// List of volume list
        /// </summary>
        [Browsable(false)]
        public ReactiveList<VolumeListItem> VolumeList
        {
            get => _volumeList;
            set => this.RaiseAndSetIfChanged(ref _volumeList, value);
        }
        /// <summary>
        /// Created once in the constructor and afterwards only cleared and refilled, so bindings
        /// keep the same list instance. Its items carry 1-based No values for display.
        /// </summary>
        private ReactiveList<VolumeListItem> _volumeList;

        /// <summary>
        /// Array mirror of VolumeList in device row form. The read, write, add and delete methods
        /// rebuild it, and deleting the last remaining row sets it to null.
        /// </summary>
        public LeveleSensorVolumeListItem[] VolumeListTable;
        
        private ReactiveCommand _ReadVolumeInfoCommand;
        public ReactiveCommand ReadVolumeInfoCommand
        {
            get => _ReadVolumeInfoCommand;
            set => this.RaiseAndSetIfChanged(ref _ReadVolumeInfoCommand, value);
        }

        /// <summary>
        /// EnableVolumeListCommand toggles rather than sets, so its effect depends on the last
        /// VolumeListEnable value read or written.
        /// </summary>
        private ReactiveCommand _EnableVolumeListCommand;
        public ReactiveCommand EnableVolumeListCommand
        {
            get => _EnableVolumeListCommand;
            set => this.RaiseAndSetIfChanged(ref _EnableVolumeListCommand, value);
        }

        public ReactiveList<VolumeListItem> ColorimetryDefaultMethodList
        {
            get => _colorimetryDefaultMethodList;
            set => this.RaiseAndSetIfChanged(ref _colorimetryDefaultMethodList, value);
        }
        private ReactiveList<VolumeListItem> _colorimetryDefaultMethodList;
        private ReactiveCommand _ReadVolumeListCommand;
        public ReactiveCommand ReadVolumeListCommand
        {
            get => _ReadVolumeListCommand;
            set => this.RaiseAndSetIfChanged(ref _ReadVolumeListCommand, value);
        }

        private ReactiveCommand _WriteVolumeListCommand;
        public ReactiveCommand WriteVolumeListCommand
        {
            get => _WriteVolumeListCommand;
            set => this.RaiseAndSetIfChanged(ref _WriteVolumeListCommand, value);
        }

        private ReactiveCommand _VolumeListAddOneCommand;
        public ReactiveCommand VolumeListAddOneCommand
        {
            get => _VolumeListAddOneCommand;
            set => this.RaiseAndSetIfChanged(ref _VolumeListAddOneCommand, value);
        }

        private ReactiveCommand _VolumeListDeleteOneCommand;
        public ReactiveCommand VolumeListDeleteOneCommand
        {
            get => _VolumeListDeleteOneCommand;
            set => this.RaiseAndSetIfChanged(ref _VolumeListDeleteOneCommand, value);
        }

        private ReactiveCommand _ReadMeasureInfoCommand;
        public ReactiveCommand ReadMeasureInfoCommand
        {
            get => _ReadMeasureInfoCommand;
            set => this.RaiseAndSetIfChanged(ref _ReadMeasureInfoCommand, value);
        }

        /// <summary>
        /// Live measurement values, filled only by GetMeasureInfo and never written to the device.
        /// </summary>
        [Browsable(false)]
        public float MeasureDis { get => _MeasureDis; set => this.RaiseAndSetIfChanged(ref _MeasureDis, value); }
        private float _MeasureDis;

        [Browsable(false)]
        public float MeasureLevel { get => _MeasureLevel; set => this.RaiseAndSetIfChanged(ref _MeasureLevel, value); }
        private float _MeasureLevel;

        [Browsable(false)]
        public float MeasureVolume { get => _MeasureVolume; set => this.RaiseAndSetIfChanged(ref _MeasureVolume, value); }
        private float _MeasureVolume;

        [Browsable(false)]
        public float MeasureUsageVolume { get => _MeasureUsageVolume; set => this.RaiseAndSetIfChanged(ref _MeasureUsageVolume, value); }
        private float _MeasureUsageVolume;

        [Browsable(false)]
        public float MeasureCurrentHex { get => _MeasureCurrentHex; set => this.RaiseAndSetIfChanged(ref _MeasureCurrentHex, value); }
        private float _MeasureCurrentHex;

        [Browsable(false)]
        public float MeasureCurrentmA { get => _MeasureCurrentmA; set => this.RaiseAndSetIfChanged(ref _MeasureCurrentmA, value); }
        private float _MeasureCurrentmA;

        /// <summary>
        /// Running log shown to the user. Every operation appends a line prefixed with
        /// Environment.NewLine, so the text starts with a line break and grows with each call;
        /// nothing in this class clears it.
        /// </summary>
        private string _Message;
        [Browsable(false)]
        public string Message { get => _Message; set => this.RaiseAndSetIfChanged(ref _Message, value); }

        /// <summary>
        /// Passes Factory, the device and the product id to the base, then builds the commands.
        /// Commands made with CreateFromTask&lt;bool&gt; emit the wrapped method's bool result, and
        /// the others only complete. ReactiveUI keeps a command from running again while it is
        /// executing, but different commands are not serialized against each other here, and they
        /// all share _sfcMaster.
        /// </summary>
        public LevelSensorFactoryViewModel(ModbusRtuDevice modbusDevice, ProductId id) : base("Factory", modbusDevice, id)
        {
            // With an as cast, a master of another type leaves _sfcMaster null instead of
            // throwing, so the tab still opens but no device method does anything.
            _sfcMaster = ModbusRtuMaster as LevelModbusBleMaster;

            // SysReadCommand exposes GetSystemParameters' bool as its result, so a subscriber can
            // tell a failed read from a successful one.
            SysReadCommand = ReactiveCommand.CreateFromTask<bool>(async () => {
                return await GetSystemParameters();
            });
            SysSetSerialCommand = ReactiveCommand.CreateFromTask(async () => {
                await SetSystemSerial();
            });
            SysSetDeviceNameCommand = ReactiveCommand.CreateFromTask(async () => {
                await SetSystemDeviceName();
            });
            SysSetScreenOffTimeCommand = ReactiveCommand.CreateFromTask(async () => {
                await SetSysScreenOffTime();
            });
            SysSetPowerOffTimeCommand = ReactiveCommand.CreateFromTask(async () => {
                await SetSysPowerOffTime();
            });
            SysSetmACommand = ReactiveCommand.CreateFromTask(async () => {
                await SetmA();
            });
            SysCancelmACommand = ReactiveCommand.CreateFromTask(async () => {
                await CancelmA();
            });
            // SetTimeCommand reuses SetSysTime, the same method OnLoaded runs last.
            SetTimeCommand = ReactiveCommand.CreateFromTask(async () => {
                await SetSysTime();
            });

            SysRestoreFactoryCommand = ReactiveCommand.CreateFromTask(async () => {
                await SysRestorFactoryPara();
            });

            SysSetFactoryParaCommand = ReactiveCommand.CreateFromTask(async () => {
                await SysSetFactoryPara();
            });

            // The command result is the CSV save outcome, which is false also when any of the
            // preceding reads fail.
            SaveParaAsCsvCommand = ReactiveCommand.CreateFromTask<bool>(async () => {
                return await SaveParaAsCsv();
            });

            ModbusCommReadCommand = ReactiveCommand.CreateFromTask(async () => {
                await GetCommParameters();
            });
            SetModbusAddrCommand = ReactiveCommand.CreateFromTask(async () => {
                await SetModbusAddr();
            });

            ReadCommand = ReactiveCommand.CreateFromTask(async () => {
                await GetSensorParameters();
            });
            WriteCommand = ReactiveCommand.CreateFromTask(async () => {
                await SetSensorParameters();
            });
            WriteCalFirstPonitCommand = ReactiveCommand.CreateFromTask(async () => {
                await SetFristCalPoint();
            });
            WriteCalSecondPonitCommand = ReactiveCommand.CreateFromTask(async () => {
                await SetSecondCalPoint();
            });
            WriteCalThirdPonitCommand = ReactiveCommand.CreateFromTask(async () => {
                await SetThirdCalPoint();
            });
            ReadCalRealPonitCommand = ReactiveCommand.CreateFromTask(async () => {
                await GetCalRealPoint();
            });
            SetIsTurnOffSensorCommand = ReactiveCommand.CreateFromTask(async () => {
                await SetIsTurnOffWhenFailed();
            });
            
            ReadMainBoardFirmVersionCommand = ReactiveCommand.CreateFromTask(async () => {
                await GetMainBoardFirmVersion();
            });
            ReadMainBoardHardVersionCommand = ReactiveCommand.CreateFromTask(async () => {
                await GetMainBoardHardVersion();
            });
            WriteMainBoardHardVersionCommand = ReactiveCommand.CreateFromTask(async () => {
                await SetMainBoardHardVersion();
            });
            ReadMainBoardReadStatusCommand = ReactiveCommand.CreateFromTask(async () => {
                await GetMainBoardStatus();
            });
            ReadMainBoardVGACommand = ReactiveCommand.CreateFromTask(async () => {
                await GetMainBoardVGA();
            });
            WriteMainBoardVGACommand = ReactiveCommand.CreateFromTask(async () => {
                await SetMainBoardVGA();
            });
            ReadMainBoardSlope1Command = ReactiveCommand.CreateFromTask(async () => {
                await GetMainBoardSlope1();
            });
            WriteMainBoardSlope1Command = ReactiveCommand.CreateFromTask(async () => {
                await SetMainBoardSlope1();
            });
            ReadMainBoardIntercept1Command = ReactiveCommand.CreateFromTask(async () => {
                await GetMainBoardIntercept1();
            });
            WriteMainBoardIntercept1Command = ReactiveCommand.CreateFromTask(async () => {
                await SetMainBoardIntercept1();
            });
            ReadMainBoardSlope2Command = ReactiveCommand.CreateFromTask(async () => {
                await GetMainBoardSlope2();
            });
            WriteMainBoardSlope2Command = ReactiveCommand.CreateFromTask(async () => {
                await SetMainBoardSlope2();
            });
            ReadMainBoardIntercept2Command = ReactiveCommand.CreateFromTask(async () => {
                await GetMainBoardIntercept2();
            });
            WriteMainBoardIntercept2Command = ReactiveCommand.CreateFromTask(async () => {
                await SetMainBoardIntercept2();
            });
            ReadMainBoardFilterRatioCommand = ReactiveCommand.CreateFromTask(async () => {
                await GetMainBoardFilterRatio();
            });
            WriteMainBoardFilterRatioCommand = ReactiveCommand.CreateFromTask(async () => {
                await SetMainBoardFilterRatio();
            });
            MainBoardLoadFactoryParaCommand = ReactiveCommand.CreateFromTask(async () => {
                await LoadMainBoardFactoryPara();
            });
            MainBoardSetAsFactoryParaCommand = ReactiveCommand.CreateFromTask(async () => {
                await SetAsMainBoardFactoryPara();
            });

            // The volume read, write and info commands all yield bool results;
            // EnableVolumeListCommand yields none.
            ReadVolumeInfoCommand = ReactiveCommand.CreateFromTask<bool>(async () => {
               return await GetVolumeListinfo();
            });

            ReadVolumeListCommand = ReactiveCommand.CreateFromTask<bool>(async () => {
                return await GetVolumeList();
            });

            WriteVolumeListCommand = ReactiveCommand.CreateFromTask<bool>(async () => {
                return await SetVolumeList();
            });
            EnableVolumeListCommand = ReactiveCommand.CreateFromTask(async () => {
                await SetVolumeListEnableFlag();
            });
            // Created after the commands but before any of them can run. GetVolumeList,
            // SetVolumeList and the add and delete methods dereference it without checking for
            // null.
            VolumeList = new ReactiveList<VolumeListItem>();

            ReadMeasureInfoCommand = ReactiveCommand.CreateFromTask<bool>(async () => {
                return await GetMeasureInfo();
            });
        }

        /// <summary>
        /// async void, so it can be hooked to a load event; an exception from an awaited step
        /// surfaces on the caller's synchronization context instead of being returned. The four
        /// steps run in order, and none checks the previous result, so a failed system read still
        /// goes on to the comm read, the sensor read and the clock write.
        /// </summary>
        public async void OnLoaded()
        {
            if (_loaded == false)
            {
                _loaded = true;

                await GetSystemParameters();

                await GetCommParameters();

                await GetSensorParameters();

                await SetSysTime();
            }
        }

        /// <summary>
        /// Sends SysDeviceName as edited and reads nothing back, so the property keeps the new name
        /// even when the device rejects it; only Message shows the outcome.
        /// </summary>
        public async Task SetSystemDeviceName()
        {
            if (_sfcMaster == null)
                return;
            
            if (await _sfcMaster.SysSetDeviceName(SysDeviceName))
            {
                Message += Environment.NewLine + $"Set device name success!";
            }
            else
            {
                Message += Environment.NewLine + $"Set device name failed!";
            }
        }

        /// <summary>
        /// Same pattern for the serial string; a failed write leaves SysSerial holding the unsent
        /// text.
        /// </summary>
        public async Task SetSystemSerial()
        {
            if (_sfcMaster == null)
                return;

            if (await _sfcMaster.SysSetSerial(SysSerial))
            {
                Message += Environment.NewLine + $"Set serial success!";
            }
            else
            {
                Message += Environment.NewLine + $"Set serial failed!";
            }
        }

        /// <summary>
        /// Sends SysHardVersion as it stands in the property, with the same one-line report.
        /// </summary>
        public async Task SetSystemHardversion()
        {
            if (_sfcMaster == null)
                return;

            if (await _sfcMaster.SysSetHardversion(SysHardVersion))
            {
                Message += Environment.NewLine + $"Set hardversion success!";
            }
            else
            {
                Message += Environment.NewLine + $"Set hardversion failed!";
            }
        }
        /// <summary>
        /// SetSystemDateTime takes no argument here, so the value sent is chosen inside the master.
        /// The method only reports the result.
        /// </summary>
        public async Task SetSysTime()
        {
            if (_sfcMaster == null)
                return;

            if (await _sfcMaster.SetSystemDateTime())
            {
                Message += Environment.NewLine + $"Set Date&Time success!";
            }
            else
            {
                Message += Environment.NewLine + $"Set Date&Time failed!";
            }
        }

        /// <summary>
        /// Only the success flag is reported; no property is changed or reread afterwards.
        /// </summary>
        public async Task SysSetFactoryPara()
        {
            if (_sfcMaster == null)
                return;

            if (await _sfcMaster.SysSetFactoryPara())
            {
                Message += Environment.NewLine + $"Set Parameter as factory success!";
            }
            else
            {
                Message += Environment.NewLine + $"Set Parameter as factory failed!";
            }
        }
        /// <summary>
        /// Refreshes the Sys properties first, because the CSV record is filled from them rather
        /// than from a fresh read. It then reads the sensor and comm blocks directly, without
        /// copying them into this view model. Any failed read returns false before the save. There
        /// is no explicit master check: GetSystemParameters returns false when _sfcMaster is null,
        /// so the later dereferences run only when a master exists.
        /// </summary>
        public async Task<bool> SaveParaAsCsv()
        {
            if (await GetSystemParameters() == false)
            {
                return false;
            }

            // p.Para gets the block as the device reports it, not the edited properties, so values
            // changed on the tab but not yet written are not in the file.
            LevelSensorParameters tmpParameter = await _sfcMaster.GetParameters();
            if (tmpParameter == null)
            {
                Message += Environment.NewLine + $"Read sensor parameters failed!";
                return false;
            }

            // Read again here even if GetCommParameters ran earlier, so the file reflects the
            // device at save time.
            CommParameters com = await _sfcMaster.ReadCommParameters();
            if (com == null)
            {
                Message += Environment.NewLine + $"Read Comm parameters failed!";
                return false;
            }

            CsvLevelSensorPara p = new CsvLevelSensorPara();
            // PN, SN and the names come from properties that GetSystemParameters has just
            // overwritten, so any unsent edit to them is gone by this point.
            p.PN = SysProductNumber;
            p.SN = SysSerial;
            // macAddress is taken from the master itself, not from the BTLEMac property.
            p.MAC = _sfcMaster.macAddress;
            // Local time of the save, formatted as year-month-day with a 24-hour clock.
            p.time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            p.SysDeviceName = SysDeviceName;
            p.SysHardVersion = SysHardVersion;
            p.SysSoftVersion = SysSoftVersion;
            p.PowerOffTime = SysPowerOffTime;
            p.ScreenOffTime = SysScreenOffTime;
            p.Para = tmpParameter;
            p.comm = com;

            // CsvLevelSensorParaSave comes from the base class; its bool is both reported in
            // Message and returned.
            bool needSave = CsvLevelSensorParaSave(p);
            if (needSave == false)
            {
                Message += Environment.NewLine + $"Parameters save failed!";
            }
            else
            {
                Message += Environment.NewLine + $"Parameters save success!";
            }

            return needSave;
        }

        /// <summary>
        /// Only reports the result. The view model's properties keep their old values until a read
        /// command runs again.
        /// </summary>
        public async Task SysRestorFactoryPara()
        {
            if (_sfcMaster == null)
                return;

            if (await _sfcMaster.SysRestoryFactoryPara())
            {
                Message += Environment.NewLine + $"Restore factory parameter success!";
            }
            else
            {
                Message += Environment.NewLine + $"Restore factory parameter failed!";
            }
        }
        /// <summary>
        /// SetmA sends DACmA through SetmAAsync, and CancelmA calls CancelmAAsync with no value;
        /// both only report success or failure.
        /// </summary>
        public async Task SetmA()
        {
            if (_sfcMaster == null)
                return;

            if (await _sfcMaster.SetmAAsync(DACmA))
            {
                Message += Environment.NewLine + $"Set 4~20mA success!";
            }
            else
            {
                Message += Environment.NewLine + $"Set 4~20mA failed!";
            }
        }
        public async Task CancelmA()
        {
            if (_sfcMaster == null)
                return;

            if (await _sfcMaster.CancelmAAsync())
            {
                Message += Environment.NewLine + $"Cancel 4~20mA success!";
            }
            else
            {
                Message += Environment.NewLine + $"Cancel 4~20mA failed!";
            }
        }

        /// <summary>
        /// Reads the system block, then the power-off time, then the screen-off time, returning
        /// false at the first failure. Properties already set and messages already added stay in
        /// place, so a false result can still leave the Sys properties updated from the first
        /// reply.
        /// </summary>
        public async Task<bool> GetSystemParameters()
        {
            if (_sfcMaster == null)
                return false;

            SysParameter parameter = await _sfcMaster.GetSystemParametersAsync();
            if (parameter == null)
            {
                Message += Environment.NewLine + $"Read system parameter failed!";
                return false;
            }

            // Added before the two time reads, so a success line can be followed by a failure line
            // and a false result.
            Message += Environment.NewLine + $"Read system parameter success!";

            SysRunStatus = parameter.RunStatus;
            SysCommStatus = parameter.CommStatus;
            SysCalibStatus = parameter.CalibStatus;
            SysConfigStatus = parameter.ConfigStatus;
            SysProductNumber = parameter.ProductNumber;
            // new string over a fixed-length char array keeps the trailing '\0' padding. Cutting
            // at the first '\0' keeps only the text; for example, A, B, '\0', '\0' becomes AB. An
            // array with no '\0' is kept whole.
            SysDeviceName = new string(parameter.DeviceName);
            int index = SysDeviceName.IndexOf('\0');
            if (index != -1)
            {
                SysDeviceName = SysDeviceName.Substring(0, index);
            }
            SysSerial = new string(parameter.Serial);
            index = SysSerial.IndexOf('\0');
            if (index != -1)
            {
                SysSerial = SysSerial.Substring(0, index);
            }
            SysHardVersion = new string(parameter.HardVersion);
            index = SysHardVersion.IndexOf('\0');
            if (index != -1)
            {
                SysHardVersion = SysHardVersion.Substring(0, index);
            }
            SysSoftVersion = new string(parameter.SoftVersion);
            index = SysSoftVersion.IndexOf('\0');
            if (index != -1)
            {
                SysSoftVersion = SysSoftVersion.Substring(0, index);
            }
            SysIsBrarelia = parameter.IsBrarelia;
            // Copies element by element into the seven-element SysRsv.
            for (int i = 0; i < parameter.Rsv.Length; i++)
            {
                SysRsv[i] = parameter.Rsv[i];
            }

            // A 0 result is the failure signal here, so a device reporting a real time of 0 is
            // treated as a failed read, and the method returns before reading the screen-off time.
            ushort tmp = await _sfcMaster.GetPowerOffTimeAsync();
            if (tmp != 0)
            {
                SysPowerOffTime = tmp;
                Message += Environment.NewLine + $"Read power off time success!";
            }
            else
            {
                Message += Environment.NewLine + $"Read power off time failed!";
                return false;
            }
            tmp = await _sfcMaster.GetScreenOffTimeAsync();
            if (tmp != 0)
            {
                SysScreenOffTime = tmp;
                Message += Environment.NewLine + $"Read screen off time success!";
            }
            else
            {
                Message += Environment.NewLine + $"Read screen off time failed!";
                return false;
            }
            tmp = await _sfcMaster.GetScreenOffTimeAsync();

            return true;
        }

        public async Task SetSysScreenOffTime()
        {
            if (_sfcMaster == null)
                return;
            // The master returns the text to report rather than a bool, and it goes into the
            // message unchanged.
            string str = await _sfcMaster.SetScreenOffTimeAsync(SysScreenOffTime);
            Message += Environment.NewLine + $"Set screen off time {str}!";
        }
        public async Task SetSysPowerOffTime()
        {
            if (_sfcMaster == null)
                return;
            string str = await _sfcMaster.SetPowerOffTimeAsync(SysPowerOffTime);
            Message += Environment.NewLine + $"Set power off time {str}!";
        }

        /// <summary>
        /// On failure the comm properties keep their previous values and only the failure line is
        /// added.
        /// </summary>
        public async Task GetCommParameters()
        {
            if (_sfcMaster == null)
                return;

            CommParameters com = await _sfcMaster.ReadCommParameters();
            if (com != null)
            {
                ModbusAddr = com.ModbusAddr;
                ModbusCommDataBits = com.DataBits;
                ModbusCommStopBits = com.StopBits;
                ModbusCommParity = com.SParity;
                ModbusCommBaudrate = com.Baudrate;
                Message += Environment.NewLine + $"Read Comm parameters success!";
            }
            else
            {
                Message += Environment.NewLine + $"Read Comm parameters failed!";
            }
        }

        /// <summary>
        /// Writes only the address; the other serial settings shown on the tab are read-only here.
        /// </summary>
        public async Task SetModbusAddr()
        {
            if (_sfcMaster == null)
                return;

            if (await _sfcMaster.SetModbusAddr(ModbusAddr))
            {
                Message += Environment.NewLine + $"Set modbus address success!";
            }
            else
            {
                Message += Environment.NewLine + $"Set modbus address failed!";
            }
        }

        /// <summary>
        /// On failure every sensor property keeps its earlier value. On success all of them are
        /// overwritten from a single LevelSensorParameters block, so edits not yet written are
        /// lost.
        /// </summary>
        public async Task GetSensorParameters()
        {
            if (_sfcMaster == null)
                return;

            LevelSensorParameters tmpParameter =await _sfcMaster.GetParameters();
            if (tmpParameter == null)
            {
                Message += Environment.NewLine + $"Read sensor parameters failed!";
            }
            else
            {
                Message += Environment.NewLine + $"Read sensor parameters success!";
                MeasureResult = tmpParameter.MeasureResult;
                SectionalArea = tmpParameter.SectionalArea;
                BucketMaxHeight = tmpParameter.BucketMaxHeight;
                BucketMinHeight = tmpParameter.BucketMinHeight;
                Hex4mA = tmpParameter.Hex4mA;
                Hex20mA = tmpParameter.Hex20mA;
                LowDistance = tmpParameter.LowDistance;
                HighDistance = tmpParameter.HighDistance;
                MeasurePeriod = tmpParameter.MeasurePeriod;
                FilterStrength = tmpParameter.FilterStrength;
                CurrentDirection = tmpParameter.CurrentDirection;
                FirstCalibPointLength = tmpParameter.FirstCalibPointLength;
                SecondCalibPointLength = tmpParameter.SecondCalibPointLength;
                ThirdCalibPointLength = tmpParameter.ThirdCalibPointLength;
                FirstCalibPointRealLength = tmpParameter.FirstCalibPointRealLength;
                SecondCalibPointRealLength = tmpParameter.SecondCalibPointRealLength;
                ThirdCalibPointRealLength = tmpParameter.ThirdCalibPointRealLength;
                DeadZone = tmpParameter.DeadZone;
                VGAGAIN = tmpParameter.VGAGAIN;

                // Same '\0' trimming as for the system strings.
                BTLEMac = new string(tmpParameter.BTLEMac);
                int index = BTLEMac.IndexOf('\0');
                if (index != -1)
                {
                    BTLEMac = BTLEMac.Substring(0, index);
                }
                BTLEVersion = new string(tmpParameter.BTLEVersion);
                index = BTLEVersion.IndexOf('\0');
                if (index != -1)
                {
                    BTLEVersion = BTLEVersion.Substring(0, index);
                }
                // Any nonzero byte counts as ON.
                if(tmpParameter.IsBTLEOpen != 0)
                {
                    IsBTLEOpen = "ON";
                }
                else
                {
                    IsBTLEOpen = "OFF";
                }
                BTLEWorkMode = tmpParameter.GetBTLEWorkMode();

                IsTurnOffWhenFailed = tmpParameter.IsTurnOffWhenFailed;
                rsv = tmpParameter.rsv;

                UnitFlag = tmpParameter.UnitFlag;
                // Example: a raw 0x12 selects index 2, 0x11 selects index 1, and both 0x10 and any
                // unknown value select index 0.
                if (UnitFlag == Unit_Flag_m_L)
                    UnitFlagIndex = 1;
                else if (UnitFlag == Unit_Flag_cm_L)
                    UnitFlagIndex = 2;
                else
                    UnitFlagIndex = 0;

                DisWithUnit = tmpParameter.DisWithUnit;
            }
        }

        /// <summary>
        /// Copies the 19 properties from MeasureResult to VGAGAIN into a new LevelSensorParameters
        /// and sends it. The Bluetooth fields, IsTurnOffWhenFailed, rsv, UnitFlag and DisWithUnit
        /// are not set on it here; IsTurnOffWhenFailed, rsv and UnitFlag have their own writes in
        /// SetIsTurnOffWhenFailed and SetUnitFlag.
        /// </summary>
        public async Task SetSensorParameters()
        {
            LevelSensorParameters parameter = new LevelSensorParameters();

            parameter.MeasureResult = MeasureResult;
            parameter.SectionalArea = SectionalArea;
            parameter.BucketMaxHeight = BucketMaxHeight;
            parameter.BucketMinHeight = BucketMinHeight;
            parameter.Hex4mA = Hex4mA;
            parameter.Hex20mA = Hex20mA;
            parameter.LowDistance = LowDistance;
            parameter.HighDistance = HighDistance;
            parameter.MeasurePeriod = MeasurePeriod;
            parameter.FilterStrength = FilterStrength;
            parameter.CurrentDirection = CurrentDirection;
            parameter.FirstCalibPointLength = FirstCalibPointLength;
            parameter.SecondCalibPointLength = SecondCalibPointLength;
            parameter.ThirdCalibPointLength = ThirdCalibPointLength;
            parameter.FirstCalibPointRealLength = FirstCalibPointRealLength;
            parameter.SecondCalibPointRealLength = SecondCalibPointRealLength;
            parameter.ThirdCalibPointRealLength = ThirdCalibPointRealLength;
            parameter.DeadZone = DeadZone;
            parameter.VGAGAIN = VGAGAIN;


            // The block is built before this check, so with no master the method returns without
            // sending anything and without a message.
            if (_sfcMaster == null)
                return;

            if (await _sfcMaster.SetParameters(parameter))
            {
                Message += Environment.NewLine + $"Set sensor parameters success!";
            }
            else
            {
                Message += Environment.NewLine + $"Set sensor parameters failed!";
            }
        }

        /// <summary>
        /// One command writes two things: IsTurnOffWhenFailed with rsv, then the unit through
        /// SetUnitFlag. The unit write runs only after the first write succeeds, so a failure there
        /// skips it.
        /// </summary>
        public async Task SetIsTurnOffWhenFailed()
        {
            if (_sfcMaster == null)
                return;
            // rsv goes back exactly as GetSensorParameters read it, or as 0 if no read has run.
            if (await _sfcMaster.SetIsTurnOffWhenFailed(IsTurnOffWhenFailed,rsv))
            {
                Message += Environment.NewLine + $"Set turn off sensor success!";
                await SetUnitFlag();
                
            }
            else
            {
                Message += Environment.NewLine + $"Set turn off sensor failed!";
            }
        }
        /// <summary>
        /// Maps UnitFlagIndex back to a raw value: indexes 0, 1 and 2 give Unit_Flag_Inch_Gal,
        /// Unit_Flag_m_L and Unit_Flag_cm_L. Any other index leaves UnitFlag as it was and sends
        /// that value.
        /// </summary>
        public async Task SetUnitFlag()
        {
            if (_sfcMaster == null)
                return;
            if (UnitFlagIndex == 0)
                UnitFlag = Unit_Flag_Inch_Gal;
            else if (UnitFlagIndex == 1)
                UnitFlag = Unit_Flag_m_L;
            else if (UnitFlagIndex == 2)
                UnitFlag = Unit_Flag_cm_L;

            if (await _sfcMaster.SetUnitFlag(UnitFlag))
            {
                Message += Environment.NewLine + $"Set Unit success!";
            }
            else
            {
                Message += Environment.NewLine + $"Set Unit failed!";
            }
        }

        /// <summary>
        /// Each of the three calibration writes sends only its own length. The real lengths are not
        /// refreshed, so GetCalRealPoint must be run to see them.
        /// </summary>
        public async Task SetFristCalPoint()
        {
            if (_sfcMaster == null)
                return;
            if (await _sfcMaster.SetFirstCalPoint(FirstCalibPointLength))
            {
                Message += Environment.NewLine + "Set first calibrate length success!";
            }
            else
            {
                Message += Environment.NewLine + "Set first calibrate length failed!";
            }
        }

        public async Task SetSecondCalPoint()
        {
            if (_sfcMaster == null)
                return;
            if (await _sfcMaster.SetSecondCalPoint(SecondCalibPointLength))
            {
                Message += Environment.NewLine + "Set second calibrate length success!";
            }
            else
            {
                Message += Environment.NewLine + "Set second calibrate length failed!";
            }
        }

        public async Task SetThirdCalPoint()
        {
            if (_sfcMaster == null)
                return;
            if (await _sfcMaster.SetThirdCalPoint(ThirdCalibPointLength))
            {
                Message += Environment.NewLine + "Set third calibrate length success!";
            }
            else
            {
                Message += Environment.NewLine + "Set third calibrate length failed!";
            }
        }

        public async Task GetCalRealPoint()
        {
            if (_sfcMaster == null)
                return;
            // Expects at least three elements, in the order first, second, third; a shorter array
            // would throw on indexing.
            uint[] software = await _sfcMaster.GetCalRealPoint();
            if (software == null)
            {
                Message += Environment.NewLine + "Read calibrate point real length failed!";
            }
            else
            {
                Message += Environment.NewLine + "Read calibrate point real length success!";

                FirstCalibPointRealLength = software[0];
                SecondCalibPointRealLength = software[1];
                ThirdCalibPointRealLength = software[2];
            }
        }



        /// <summary>
        /// A null reply leaves MainBoardFirmVersion unchanged and only logs the failure.
        /// </summary>
        public async Task GetMainBoardFirmVersion()
        {
            if (_sfcMaster == null)
                return;
            uint[] software = await _sfcMaster.GetMainBoardFirmVersion();
            if (software == null)
            {
                Message += Environment.NewLine + "Read main board firmware version failed!";
            }
            else
            {
                Message += Environment.NewLine + "Read main board firmware version success!";

                // BitConverter.GetBytes uses the host byte order; on a little-endian PC, bytes[3]
                // is the most significant byte. For example, 0x0102000A gives the bytes 0A 00 02
                // 01 and the text v1.2r10, where the low 16 bits form the number after r.
                byte[] bytes = BitConverter.GetBytes(software[0]);
                MainBoardFirmVersion = "v" + bytes[3].ToString() + "." + bytes[2].ToString() + "r" + ((ushort)((bytes[1] << 8) + bytes[0])).ToString();
            }
        }

        public async Task GetMainBoardHardVersion()
        {
            if (_sfcMaster == null)
                return;
            uint[] software = await _sfcMaster.GetMainBoardHardVersion();
            if (software == null)
            {
                Message += Environment.NewLine + "Read main board hardware version failed!";
            }
            else
            {
                Message += Environment.NewLine + "Read main board hardware version success!";

                // With the same byte order, bytes 3 and 2 form the upper 16 bits
                // (MainBoardHardVersion1) and bytes 1 and 0 form the lower 16 bits
                // (MainBoardHardVersion2). For example, 0x00030007 gives 3 and 7.
                byte[] bytes = BitConverter.GetBytes(software[0]);

                MainBoardHardVersion1 = (ushort)((bytes[3] << 8) + bytes[2]);
                MainBoardHardVersion2 = (ushort)((bytes[1] << 8) + bytes[0]);
            }
        }

        public async Task SetMainBoardHardVersion()
        {
            if (_sfcMaster == null)
                return;
            // Low half first: with 3 and 7 from the read example, the array is 7 then 3, the
            // reverse of the property order.
            ushort[] software = new ushort[2] { MainBoardHardVersion2, MainBoardHardVersion1 };

            if (!await _sfcMaster.SetMainBoardHardVersion(software))
            {
                Message += Environment.NewLine + "Set main board hardware version failed!";
            }
            else
            {
                Message += Environment.NewLine + "Set main board hardware version success!";
            }
        }

        public async Task GetMainBoardStatus()
        {
            if (_sfcMaster == null)
                return;
            uint[] software = await _sfcMaster.GetMainBoardStatus();
            if (software == null)
            {
                Message += Environment.NewLine + "Read main board status failed!";
            }
            else
            {
                Message += Environment.NewLine + "Read main board status success!";

                // Stores the first word as a raw number; no bits are decoded here.
                MainBoardStatus = software[0];
            }
        }



        public async Task GetMainBoardVGA()
        {
            if (_sfcMaster == null)
                return;
            ushort[] software = await _sfcMaster.GetMainBoardVGA();
            if (software == null)
            {
                Message += Environment.NewLine + "Read main board VGA failed!";
            }
            else
            {
                Message += Environment.NewLine + "Read main board VGA success!";

                // The value comes from the second element, and the first is ignored.
                MainBoardVGA = software[1];
            }
        }

        public async Task SetMainBoardVGA()
        {
            if (_sfcMaster == null)
                return;
            // The first element is sent as 0 and the value goes in the second, matching where
            // GetMainBoardVGA reads it.
            ushort[] software = new ushort[2] { 0, MainBoardVGA };

            if (!await _sfcMaster.SetMainBoardVGA(software))
            {
                Message += Environment.NewLine + "Write main board VGA failed!";
            }
            else
            {
                Message += Environment.NewLine + "Write main board VGA success!";
            }
        }

        public async Task GetMainBoardSlope1()
        {
            if (_sfcMaster == null)
                return;
            // The slope and intercept reads take the first element of the returned float array;
            // the matching writes send the property alone.
            float[] software = await _sfcMaster.GetMainBoardSlope1();
            if (software == null)
            {
                Message += Environment.NewLine + "Read main board slope1 failed!";
            }
            else
            {
                Message += Environment.NewLine + "Read main board slope1 success!";

                MainBoardSlope1 = software[0];
            }
        }

        public async Task SetMainBoardSlope1()
        {
            if (_sfcMaster == null)
                return;
            if (!await _sfcMaster.SetMainBoardSlope1(MainBoardSlope1))
            {
                Message += Environment.NewLine + "Write main board slope1 failed!";
            }
            else
            {
                Message += Environment.NewLine + "Write main board slope1 success!";
            }
        }

        public async Task GetMainBoardIntercept1()
        {
            if (_sfcMaster == null)
                return;
            float[] software = await _sfcMaster.GetMainBoardIntercept1();
            if (software == null)
            {
                Message += Environment.NewLine + "Read main board Intercept1 failed!";
            }
            else
            {
                Message += Environment.NewLine + "Read main board Intercept1 success!";

                MainBoardIntercept1 = software[0];
            }
        }

        public async Task SetMainBoardIntercept1()
        {
            if (_sfcMaster == null)
                return;
            if (!await _sfcMaster.SetMainBoardIntercept1(MainBoardIntercept1))
            {
                Message += Environment.NewLine + "Write main board Intercept1 failed!";
            }
            else
            {
                Message += Environment.NewLine + "Write main board Intercept1 success!";
            }
        }



        public async Task GetMainBoardSlope2()
        {
            if (_sfcMaster == null)
                return;
            float[] software = await _sfcMaster.GetMainBoardSlope2();
            if (software == null)
            {
                Message += Environment.NewLine + "Read main board slope2 failed!";
            }
            else
            {
                Message += Environment.NewLine + "Read main board slope2 success!";

                MainBoardSlope2 = software[0];
            }
        }

        public async Task SetMainBoardSlope2()
        {
            if (_sfcMaster == null)
                return;
            if (!await _sfcMaster.SetMainBoardSlope2(MainBoardSlope2))
            {
                Message += Environment.NewLine + "Write main board slope2 failed!";
            }
            else
            {
                Message += Environment.NewLine + "Write main board slope2 success!";
            }
        }

        public async Task GetMainBoardIntercept2()
        {
            if (_sfcMaster == null)
                return;
            float[] software = await _sfcMaster.GetMainBoardIntercept2();
            if (software == null)
            {
                Message += Environment.NewLine + "Read main board Intercept2 failed!";
            }
            else
            {
                Message += Environment.NewLine + "Read main board Intercept2 success!";

                MainBoardIntercept2 = software[0];
            }
        }

        public async Task SetMainBoardIntercept2()
        {
            if (_sfcMaster == null)
                return;
            if (!await _sfcMaster.SetMainBoardIntercept2(MainBoardIntercept2))
            {
                Message += Environment.NewLine + "Write main board Intercept2 failed!";
            }
            else
            {
                Message += Environment.NewLine + "Write main board Intercept2 success!";
            }
        }



        public async Task GetMainBoardFilterRatio()
        {
            if (_sfcMaster == null)
                return;
            // Same pattern with a uint array: the first element becomes MainBoardFilterRatio.
            uint[] software = await _sfcMaster.GetMainBoardFilterRatio();
            if (software == null)
            {
                Message += Environment.NewLine + "Read main board filter ration failed!";
            }
            else
            {
                Message += Environment.NewLine + "Read main board filter ration success!";

                MainBoardFilterRatio = software[0];
            }
        }

        public async Task SetMainBoardFilterRatio()
        {
            if (_sfcMaster == null)
                return;
            if (!await _sfcMaster.SetMainBoardFilterRatio(MainBoardFilterRatio))
            {
                Message += Environment.NewLine + "Write main board filter ratio failed!";
            }
            else
            {
                Message += Environment.NewLine + "Write main board filter ratio success!";
            }
        }

        /// <summary>
        /// Report only. The main board properties are not reread, so the read commands must be run
        /// to see the loaded values.
        /// </summary>
        public async Task LoadMainBoardFactoryPara()
        {
            if (_sfcMaster == null)
                return;
            if (!await _sfcMaster.LoadMainBoardFactoryPara())
            {
                Message += Environment.NewLine + "Load Main board factory parameter failed!";
            }
            else
            {
                Message += Environment.NewLine + "Load Main board factory parameter success!";
            }
        }

        /// <summary>
        /// Report only, like the load; no property changes here.
        /// </summary>
        public async Task SetAsMainBoardFactoryPara()
        {
            if (_sfcMaster == null)
                return;
            if (!await _sfcMaster.SetAsMainBoardFactoryPara())
            {
                Message += Environment.NewLine + "Set Main board's Current parameter as factory parameter failed!";
            }
            else
            {
                Message += Environment.NewLine + "Set Main board's Current parameter as factory parameter success!";
            }
        }


        /// <summary>
        /// In the reply, the first word is the enable word and the second is the row count. Both
        /// labels are set from the enable word, and a null reply leaves the enable word, labels and
        /// count unchanged.
        /// </summary>
        public async Task<bool> GetVolumeListinfo()
        {
            if (_sfcMaster == null)
                return false;
            ushort[] dataList;
            dataList = await _sfcMaster.GetVolumeListInfo();
            if (dataList != null)
            {
                VolumeListEnable = dataList[0];
                if (VolumeListEnable == VolumeEnableFlag)
                {
                    SVolumeEnable = "Enable";
                    SEnableVolumeButtontContent = "Disable";
                }
                else
                {
                    SVolumeEnable = "Disable";
                    SEnableVolumeButtontContent = "Enable";
                }

                VolumeListItemNum = dataList[1];
                Message += Environment.NewLine + "Get volume list information success!";
                return true;
            }
            Message += Environment.NewLine + "Get volume list information failed!";
            return false;
        }
        /// <summary>
        /// Flips the local enable word before writing: VolumeEnableFlag becomes 0, and any other
        /// value becomes VolumeEnableFlag. On success it rereads the info so the labels follow the
        /// device. On failure the field keeps the flipped value while the labels stay as before.
        /// </summary>
        public async Task SetVolumeListEnableFlag()
        {
            if (_sfcMaster == null)
                return;
            string s;
            if (VolumeListEnable == VolumeEnableFlag)
            {
                VolumeListEnable = 0x0000;
                s = "Disable";
            }
            else
            {
                VolumeListEnable = VolumeEnableFlag;
                s = "Enable";
            }

            // On success, GetVolumeListinfo also resets VolumeListEnable to what the device
            // reports.
            if (await _sfcMaster.SetVolumeListEnableFlag(VolumeListEnable))
            {
                Message += Environment.NewLine + s + "volume list success!";
                await GetVolumeListinfo();
            }
            else
            {
                Message += Environment.NewLine + s + "volume list failed!";
            }
        }
        /// <summary>
        /// Read volume list.
        /// </summary>
        /// <returns></returns>
        public async Task<bool> GetVolumeList()
        {
            // Gets the row count from the info read, which also covers the null master check, and
            // then fetches one row per request. The display list is cleared before the loop, so a
            // failure partway through leaves it holding only the rows read so far and
            // VolumeListTable only partly filled.
            if(await GetVolumeListinfo() == false)
            {
                return false;
            }

            // Sized from the count just read; a count of 0 gives an empty table and list and still
            // reports success.
            VolumeListTable = new LeveleSensorVolumeListItem[VolumeListItemNum];
            VolumeList.Clear();

            for (int i=0; i< VolumeListItemNum; i++)
            {
                // A null reply for any row stops the whole read with false; element 0 of each
                // reply is the row.
                LeveleSensorVolumeListItem[] tmp = await _sfcMaster.GetVolumeList(i, 1);
                if (tmp == null)
                {
                    Message += Environment.NewLine + "Read volume list failed!";
                    return false;
                }
                VolumeListTable[i] = new LeveleSensorVolumeListItem();
                VolumeListTable[i] = tmp[0];
                //新增一项
                VolumeListItem item = new VolumeListItem();
                // No is 1-based for display, while the device index i is 0-based.
                item.No = i + 1;
                item.Height = VolumeListTable[i].Height;
                item.Volume = VolumeListTable[i].Volume;
                VolumeList.Add(item);
            }

            Message += Environment.NewLine + "Read volume list success!";
            return true;
        }
        /// <summary>
        /// Write volume list, but not enabled.
        /// </summary>
        /// <returns></returns>
        public async Task<bool> SetVolumeList()
        {
            // Writes in three steps: a count of 0, all rows from index 0 in one WriteVolumeList
            // call, then the real count. A failure at the second or third step returns false with
            // the device count left at 0. For example, five rows send 0, then rows 0 to 4, then 5.
            if (_sfcMaster == null)
                return false;
            //如果列表为空，则写0个个数，避免上位机没有删除任何项但点下载也会导致写入数据错误
            if(VolumeList.Count <= 0)
            {
                // An empty list writes only a count of 0; no rows are sent.
                VolumeListItemNum = 0;
                if (await _sfcMaster.SetVolumeListItemNum(VolumeListItemNum) == false)
                {
                    Message += Environment.NewLine + $"Write volume list number failed!";
                    return false;
                }
                Message += Environment.NewLine + $"Write volume list number success!"; ;
                return true;
            }

            //先暂时禁止用户的容积表数据生效
            VolumeListItemNum = 0;
            if (await _sfcMaster.SetVolumeListItemNum(VolumeListItemNum) == false)
            {
                Message += Environment.NewLine + $"Write volume list number failed!";
                return false;
            }

            // Rebuilt from VolumeList, so edits made in the grid are what gets written.
            VolumeListTable = new LeveleSensorVolumeListItem[VolumeList.Count];
            for (int i = 0; i < VolumeList.Count; i++)
            {
                VolumeListTable[i] = new LeveleSensorVolumeListItem();
                VolumeListTable[i].Height = VolumeList[i].Height;
                VolumeListTable[i].Volume = VolumeList[i].Volume;
            }
            //批量写
            if(await _sfcMaster.WriteVolumeList(0, VolumeListTable) == false)
            {
                Message += Environment.NewLine + $"Write volume list failed!";
                return false;
            }
            //写完之后，发送有效的列表总个数
            VolumeListItemNum = (ushort)VolumeList.Count;
            if (await _sfcMaster.SetVolumeListItemNum(VolumeListItemNum) == false)
            {
                Message += Environment.NewLine + $"Write volume list number failed!";
                return false;
            }
            Message += Environment.NewLine + $"Write volume list number success!";
            return true;
        }

        /// <summary>
        /// Works only on local data; nothing reaches the device until SetVolumeList. An empty list
        /// or an out-of-range index does nothing. Otherwise every row except the one at index is
        /// copied into a shorter array, and VolumeList is rebuilt with No renumbered. For example,
        /// rows numbered 1, 2, 3 with index 1 leave the former rows 1 and 3, now numbered 1 and 2.
        /// </summary>
        public void VolumeListDeleteOne(int index)
        {
            if (VolumeList.Count==0)
            {
                return;
            }
            //异常集无法删除
            if (index >= VolumeList.Count || index < 0)
            {
                return;
            }
            //列表中的最后一个无需删除
            if (VolumeList.Count == 1)
            {
                VolumeList.Clear();
                // Deleting the only row sets VolumeListTable to null rather than to an empty
                // array.
                VolumeListTable = null;
                return;
            }
            //缓存
            LeveleSensorVolumeListItem[] temp = new LeveleSensorVolumeListItem[VolumeList.Count - 1];
            //复制index之前的
            for (int i = 0; i < index; i++)
            {
                // Rows before index keep their positions, and rows after it move down one place
                // into temp[i-1].
                temp[i] = new LeveleSensorVolumeListItem();
                temp[i].Height = VolumeList[i].Height;
                temp[i].Volume = VolumeList[i].Volume;
            }
            for (int i = index + 1; i < VolumeList.Count; i++)
            {
                temp[i-1] = new LeveleSensorVolumeListItem();
                temp[i-1].Height = VolumeList[i].Height;
                temp[i-1].Volume = VolumeList[i].Volume;
            }
            
            // Copied into a new array of the same length, so VolumeListTable ends with the same
            // rows as temp.
            VolumeListTable = new LeveleSensorVolumeListItem[temp.Length];
            for (int i = 0; i < temp.Length; i++)
            {
                VolumeListTable[i] = new LeveleSensorVolumeListItem();
                VolumeListTable[i] = temp[i];
            }

            VolumeList.Clear();
            for (int i = 0; i < VolumeListTable.Length; i++)
            {
                VolumeListItem item = new VolumeListItem();
                item.No = i + 1;
                item.Height = VolumeListTable[i].Height;
                item.Volume = VolumeListTable[i].Volume;
                VolumeList.Add(item);
            }
        }

        /// <summary>
        /// Local only, like delete. An empty list gets one row with height 1 and volume 1.
        /// Otherwise the new row goes right after index and starts with that row's height and
        /// volume; a negative index means after the last row, and an index at or past the count
        /// does nothing. For example, rows A, B, C with index 0 become A, A, B, C, numbered 1 to 4.
        /// </summary>
        public void VolumeListAddOne(int index)
        {
            if (VolumeList.Count == 0)
            {
                VolumeListTable = new LeveleSensorVolumeListItem[1];
                VolumeListTable[0] = new LeveleSensorVolumeListItem();
                VolumeListTable[0].Height = 1;
                VolumeListTable[0].Volume = 1;

                VolumeListItem m1 = new VolumeListItem();
                m1.No = 1;
                m1.Height = VolumeListTable[0].Height;
                m1.Volume = VolumeListTable[0].Volume;
                VolumeList.Add(m1);
                return;
            }
            //传入负数，则添加到附后
            if (index < 0)
            {
                // Example: with three rows, a negative index becomes 2, so a copy of the last row
                // is appended.
                index = VolumeList.Count - 1;
            }
            // An index at or beyond the list length is ignored.
            if (VolumeList.Count <= index && VolumeList.Count != 0)
            {
                return ;
            }
            //新建一个缓存
            LeveleSensorVolumeListItem[] temp = new LeveleSensorVolumeListItem[VolumeList.Count + 1];
            //复制[0,index]
            for (int i = 0; i <= index; i++)
            {
                // Rows 0 to index are copied in place; the inserted row goes at index+1, and rows
                // after index shift up by one into i+1.
                temp[i] = new LeveleSensorVolumeListItem();
                temp[i].Height = VolumeList[i].Height;
                temp[i].Volume = VolumeList[i].Volume;
            }
            //插入[index+1]
            temp[index + 1] = new LeveleSensorVolumeListItem();
            // The inserted row takes the contents of the row at index.
            temp[index + 1] = temp[index];
            //复制(index,VolumeList.Count-1]
            for (int i = index + 1; i < VolumeList.Count; i++)
            {
                temp[i + 1] = new LeveleSensorVolumeListItem();
                temp[i + 1].Height = VolumeList[i].Height;
                temp[i + 1].Volume = VolumeList[i].Volume;
            }
            //转移至容积表
            VolumeListTable = new LeveleSensorVolumeListItem[temp.Length];
            for (int i = 0; i < temp.Length; i++)
            {
                VolumeListTable[i] = new LeveleSensorVolumeListItem();
                VolumeListTable[i] = temp[i];
            }

            //改变显示内容，最后更改，避免实时刷新
            VolumeList.Clear();
            // New VolumeListItem objects are created with No numbered from 1, so any item objects
            // held from before the call are no longer in the list.
            for (int i = 0; i < VolumeListTable.Length; i++)
            {
                VolumeListItem item = new VolumeListItem();
                item.No = i + 1;
                item.Height = VolumeListTable[i].Height;
                item.Volume = VolumeListTable[i].Volume;
                VolumeList.Add(item);
            }
        }


        /// <summary>
        /// Copies six values from one LevelSensorMeasureInfo reply. On failure the six measurement
        /// properties keep their previous values.
        /// </summary>
        public async Task<bool> GetMeasureInfo()
        {
            if (_sfcMaster == null)
                return false;
            LevelSensorMeasureInfo tempMeasureInfo;
            tempMeasureInfo = await _sfcMaster.GetMeasureInfo();
            if (tempMeasureInfo == null)
            {
                Message += Environment.NewLine + $"Read measure datas failed!";
                return false;
            }

            MeasureDis = tempMeasureInfo.Distance;
            MeasureLevel = tempMeasureInfo.Level;
            MeasureVolume = tempMeasureInfo.Volume;
            MeasureUsageVolume = tempMeasureInfo.UsageVolume;
            MeasureCurrentHex = tempMeasureInfo.CurrentHex;
            MeasureCurrentmA = tempMeasureInfo.CurrentmA;

            Message += Environment.NewLine + $"Read measure datas success!";
            return true;
        }
    }
}
