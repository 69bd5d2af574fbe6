/*
 * Backs a factory-settings tab that reads and writes a device's configuration through a Modbus RTU
 * master. It covers work status, system identity strings, power-off and screen-off times, product
 * number, LED drive settings, colour parameters, colour methods and an eight-pair slope table.
 * Each read takes a record from the master and copies its fields into bindable properties or
 * ReactiveList rows. Each write copies the edited values back into the record kept from the last
 * read, or into a new record, and sends it. Every step appends a line to Message, which serves as
 * a running log. OnLoaded runs the reads once in a fixed order, and a method write needs an
 * earlier method read to have filled ColorMethod.
 */
using Acr.UserDialogs;
using Modbus.Utility;
using MvvmCross.Plugin.File;
using ReactiveUI;
using ReactiveUI.Legacy;
using System;
using System.Linq;
using System.Threading.Tasks;
using torsaTix.Modbus;
using torsaTix.Model;
using System.Windows;
using Microsoft.CSharp;
using System.CodeDom.Compiler;

namespace torsaTix.PC.ViewModels
{
    /// <summary>
    /// The base class supplies ModbusRtuMaster, ProductId and the CSV save helper used here.
    /// Properties share one pattern: the setter returns early when the new value equals the old
    /// one, so PropertyChanged fires only on a real change. Strings compare ordinally, so "sp-210"
    /// and "SP-210" count as different values and both raise a notification.
    /// </summary>
    public class SP200FactoryViewModel : ModebusDeviceTabCsvViewModel
    {
        /// <summary>
        /// Typed view of the base class's master, taken with an as-cast in the constructor. It is
        /// null when the base master is some other type. The methods that test it then return
        /// without touching the device.
        /// </summary>
        private SP700ModbusRtuMaster _sfcMaster = null;
        /// <summary>
        /// Set on the first OnLoaded call so that the initial read sequence runs only once for the
        /// life of this view model.
        /// </summary>
        bool _loaded = false;
        string message;
        /// <summary>
        /// Running log shown to the user. Every operation appends Environment.NewLine plus a status
        /// text, so it only grows. While it is still null, the first append starts with a newline,
        /// because C# concatenates null as an empty string.
        /// </summary>
        public string Message { get => message; set { if (String.Equals(message, value, StringComparison.Ordinal)) return; message = value; this.RaisePropertyChanged(nameof(Message)); } }
        int tableIndex;
        public int TableIndex { get => tableIndex; set { if (tableIndex == value) return; tableIndex = value; this.RaisePropertyChanged(nameof(TableIndex)); } }
        string workStatus;
        /// <summary>
        /// Holds either the raw text returned by GetWorkStatus or a fixed sentence set by
        /// SetWorkStatus after an "OK!" reply.
        /// </summary>
        public string WorkStatus { get => workStatus; set { if (String.Equals(workStatus, value, StringComparison.Ordinal)) return; workStatus = value; this.RaisePropertyChanged(nameof(WorkStatus)); } }
        ReactiveCommand setWorkStatusCommand;
        /// <summary>
        /// Carries the view's string command parameter into SetWorkStatus. "factory" takes the
        /// factory branch and any other value takes the user branch.
        /// </summary>
        public ReactiveCommand SetWorkStatusCommand
        {
            get => setWorkStatusCommand;
            set { if (object.Equals(setWorkStatusCommand, value)) return; setWorkStatusCommand = value; this.RaisePropertyChanged(nameof(SetWorkStatusCommand)); }
        }

        ReactiveCommand getWorkStatusCommand;
        public ReactiveCommand GetWorkStatusCommand
        {
            get => getWorkStatusCommand;
            set { if (object.Equals(getWorkStatusCommand, value)) return; getWorkStatusCommand = value; this.RaisePropertyChanged(nameof(GetWorkStatusCommand)); }
        }

        ReactiveCommand sysSetSerialCommand;
        public ReactiveCommand SysSetSerialCommand
        {
            get => sysSetSerialCommand;
            set { if (object.Equals(sysSetSerialCommand, value)) return; sysSetSerialCommand = value; this.RaisePropertyChanged(nameof(SysSetSerialCommand)); }
        }
        ReactiveCommand sysSetHardVersionCommand;
        public ReactiveCommand SysSetHardVersionCommand
        {
            get => sysSetHardVersionCommand;
            set { if (object.Equals(sysSetHardVersionCommand, value)) return; sysSetHardVersionCommand = value; this.RaisePropertyChanged(nameof(SysSetHardVersionCommand)); }
        }
        ReactiveCommand sysSetDeviceNameCommand;
        public ReactiveCommand SysSetDeviceNameCommand
        {
            get => sysSetDeviceNameCommand;
            set { if (object.Equals(sysSetDeviceNameCommand, value)) return; sysSetDeviceNameCommand = value; this.RaisePropertyChanged(nameof(SysSetDeviceNameCommand)); }
        }
        ReactiveCommand sysReadCommand;
        public ReactiveCommand SysReadCommand
        {
            get => sysReadCommand;
            set { if (object.Equals(sysReadCommand, value)) return; sysReadCommand = value; this.RaisePropertyChanged(nameof(SysReadCommand)); }
        }
        /// <summary>
        /// Status words from the last system parameter read. These are plain fields, not notifying
        /// properties, so bindings are not told when GetSystemParameters overwrites them.
        /// </summary>
        public ushort SysRunStatus = 0;
        public ushort SysCommStatus = 0;
        public ushort SysCalibStatus = 0;
        public ushort SysConfigStatus = 0;
        /// <summary>
        /// Fixed at seven entries. GetSystemParameters copies the device's Rsv array into it
        /// element by element, so that array must hold no more than seven values.
        /// </summary>
        public ushort[] SysRsv = new ushort[7];
        uint sysProductNumber;
        /// <summary>
        /// Product number from the device. GetSystemParameters also casts it to ProductId for the
        /// base class, and SetPNNumber refreshes it after a write.
        /// </summary>
        public uint SysProductNumber { get => sysProductNumber; set { if (sysProductNumber == value) return; sysProductNumber = value; this.RaisePropertyChanged(nameof(SysProductNumber)); } }
        string sysDeviceName;
        /// <summary>
        /// Edited in the view and sent by SetSystemDeviceName. SetPN overwrites it before sending,
        /// so a name typed by the user is replaced on that path.
        /// </summary>
        public string SysDeviceName { get => sysDeviceName; set { if (String.Equals(sysDeviceName, value, StringComparison.Ordinal)) return; sysDeviceName = value; this.RaisePropertyChanged(nameof(SysDeviceName)); } }
        string sysSerial;
        public string SysSerial { get => sysSerial; set { if (String.Equals(sysSerial, value, StringComparison.Ordinal)) return; sysSerial = value; this.RaisePropertyChanged(nameof(SysSerial)); } }
        string sysHardVersion;
        public string SysHardVersion { get => sysHardVersion; set { if (String.Equals(sysHardVersion, value, StringComparison.Ordinal)) return; sysHardVersion = value; this.RaisePropertyChanged(nameof(SysHardVersion)); } }
        string sysSoftVersion;
        public string SysSoftVersion { get => sysSoftVersion; set { if (String.Equals(sysSoftVersion, value, StringComparison.Ordinal)) return; sysSoftVersion = value; this.RaisePropertyChanged(nameof(SysSoftVersion)); } }
        public ushort SysIsBrarelia = 0;

        ushort powerOffTime;
        /// <summary>
        /// Read during GetSystemParameters and sent by SetSysPowerOffTime. SetWorkStatus forces it
        /// to 60 when switching to user mode. A device reply of 0 counts as a failed read and
        /// leaves the previous value in place.
        /// </summary>
        public ushort PowerOffTime { get => powerOffTime; set { if (powerOffTime == value) return; powerOffTime = value; this.RaisePropertyChanged(nameof(PowerOffTime)); } }
        ushort screenOffTime;
        /// <summary>
        /// Read only after a nonzero power-off time, and sent by SetSysScreenOffTime. A reply of 0
        /// also counts as a failed read.
        /// </summary>
        public ushort ScreenOffTime { get => screenOffTime; set { if (screenOffTime == value) return; screenOffTime = value; this.RaisePropertyChanged(nameof(ScreenOffTime)); } }



        ReactiveCommand sysFactoryDefaultCommand;
        public ReactiveCommand SysFactoryDefaultCommand
        {
            get => sysFactoryDefaultCommand;
            set { if (object.Equals(sysFactoryDefaultCommand, value)) return; sysFactoryDefaultCommand = value; this.RaisePropertyChanged(nameof(SysFactoryDefaultCommand)); }
        }
        ReactiveCommand setPowerOffTimeCommand;
        public ReactiveCommand SetPowerOffTimeCommand
        {
            get => setPowerOffTimeCommand;
            set { if (object.Equals(setPowerOffTimeCommand, value)) return; setPowerOffTimeCommand = value; this.RaisePropertyChanged(nameof(SetPowerOffTimeCommand)); }
        }
        ReactiveCommand setScreenOffTimeCommand;
        public ReactiveCommand SetScreenOffTimeCommand
        {
            get => setScreenOffTimeCommand;
            set { if (object.Equals(setScreenOffTimeCommand, value)) return; setScreenOffTimeCommand = value; this.RaisePropertyChanged(nameof(SetScreenOffTimeCommand)); }
        }
        ReactiveCommand setPNCommand;
        public ReactiveCommand SetPNCommand
        {
            get => setPNCommand;
            set { if (object.Equals(setPNCommand, value)) return; setPNCommand = value; this.RaisePropertyChanged(nameof(SetPNCommand)); }
        }

        int pNIndex;
        /// <summary>
        /// Selection index for SetPN. Values of 6 or more are rejected before any prompt, and only
        /// 0 leads to a device write.
        /// </summary>
        public int PNIndex { get => pNIndex; set { if (pNIndex == value) return; pNIndex = value; this.RaisePropertyChanged(nameof(PNIndex)); } }

        ReactiveCommand saveParaAsFactoryCommand;
        public ReactiveCommand SaveParaAsFactoryCommand
        {
            get => saveParaAsFactoryCommand;
            set { if (object.Equals(saveParaAsFactoryCommand, value)) return; saveParaAsFactoryCommand = value; this.RaisePropertyChanged(nameof(SaveParaAsFactoryCommand)); }
        }

        ReactiveCommand parametersSaveCommand;
        public ReactiveCommand ParametersSaveCommand
        {
            get => parametersSaveCommand;
            set { if (object.Equals(parametersSaveCommand, value)) return; parametersSaveCommand = value; this.RaisePropertyChanged(nameof(ParametersSaveCommand)); }
        }

        ReactiveCommand saveParaAsCsvCommand;
        public ReactiveCommand SaveParaAsCsvCommand
        {
            get => saveParaAsCsvCommand;
            set { if (object.Equals(saveParaAsCsvCommand, value)) return; saveParaAsCsvCommand = value; this.RaisePropertyChanged(nameof(SaveParaAsCsvCommand)); }
        }

        ReactiveList<SP200ColorLed> colorimetryLedList;
        /// <summary>
        /// Editable LED rows, one per LedInfos entry, with Index equal to the entry's array
        /// position. GetColorLedInfo refills this list in place, and SetColorLedInfo copies its
        /// editable columns back.
        /// </summary>
        public ReactiveList<SP200ColorLed> ColorimetryLedList { get => colorimetryLedList; set { if (object.Equals(ColorimetryLedList, value)) return; colorimetryLedList = value; this.RaisePropertyChanged(nameof(ColorimetryLedList)); } }
        ReactiveCommand readColorLedCommad;
        public ReactiveCommand ReadColorLedCommad
        {
            get => readColorLedCommad;
            set { if (object.Equals(readColorLedCommad, value)) return; readColorLedCommad = value; this.RaisePropertyChanged(nameof(ReadColorLedCommad)); }
        }
        ReactiveCommand writeColorLedCommand;
        public ReactiveCommand WriteColorLedCommand
        {
            get => writeColorLedCommand;
            set { if (object.Equals(writeColorLedCommand, value)) return; writeColorLedCommand = value; this.RaisePropertyChanged(nameof(WriteColorLedCommand)); }
        }

        ushort autoCurrentLedNum;
        /// <summary>
        /// Zero-based LED choice from the view. AutoCurrent adds one before sending.
        /// </summary>
        public ushort AutoCurrentLedNum { get => autoCurrentLedNum; set { if (autoCurrentLedNum == value) return; autoCurrentLedNum = value; this.RaisePropertyChanged(nameof(AutoCurrentLedNum)); } }


        /// <summary>
        /// Last LED record read from the device, replaced by GetColorLedInfo. SetColorLedInfo edits
        /// this same object and sends it, so any field not copied from the rows goes out with the
        /// value last read.
        /// </summary>
        public SP200ColorimetryLedInfo LedInfo = new SP200ColorimetryLedInfo();

        ReactiveCommand autoCurrentCommand;
        public ReactiveCommand AutoCurrentCommand
        {
            get => autoCurrentCommand;
            set { if (object.Equals(autoCurrentCommand, value)) return; autoCurrentCommand = value; this.RaisePropertyChanged(nameof(AutoCurrentCommand)); }
        }
        ReactiveCommand readColorParaCommand;
        public ReactiveCommand ReadColorParaCommand
        {
            get => readColorParaCommand;
            set { if (object.Equals(readColorParaCommand, value)) return; readColorParaCommand = value; this.RaisePropertyChanged(nameof(ReadColorParaCommand)); }
        }
        ReactiveCommand writeColorParaCommand;
        public ReactiveCommand WriteColorParaCommand
        {
            get => writeColorParaCommand;
            set { if (object.Equals(writeColorParaCommand, value)) return; writeColorParaCommand = value; this.RaisePropertyChanged(nameof(WriteColorParaCommand)); }
        }
        ReactiveCommand readColorMethodCommand;
        public ReactiveCommand ReadColorMethodCommand
        {
            get => readColorMethodCommand;
            set { if (object.Equals(readColorMethodCommand, value)) return; readColorMethodCommand = value; this.RaisePropertyChanged(nameof(ReadColorMethodCommand)); }
        }
        ReactiveCommand writeColorMethodCommand;
        public ReactiveCommand WriteColorMethodCommand
        {
            get => writeColorMethodCommand;
            set { if (object.Equals(writeColorMethodCommand, value)) return; writeColorMethodCommand = value; this.RaisePropertyChanged(nameof(WriteColorMethodCommand)); }
        }

        public ushort[] ColorRsv = new ushort[2];
        /// <summary>
        /// Colour parameter record. ReadColorPara replaces it with the object the master returns,
        /// and WriteColorPara updates it from the properties below before sending. The lengths of
        /// its unit arrays fix the width of the unit strings on write.
        /// </summary>
        public SP200ColorPara ColorPara = new SP200ColorPara();
        /// <summary>
        /// Method records from the last ReadColorMethod, null until then. Rows in
        /// ColorimetryMethodList point back into this array by Index, and WriteColorMethod edits
        /// these records in place before sending them.
        /// </summary>
        public SP200ColorMethod[] ColorMethod;

        ushort colorCurMethodId;
        /// <summary>
        /// Editable copies of ColorPara fields, together with the properties below down to
        /// ColorMethodNum. ReadColorPara fills them and WriteColorPara copies them back.
        /// </summary>
        public ushort ColorCurMethodId { get => colorCurMethodId; set { if (colorCurMethodId == value) return; colorCurMethodId = value; this.RaisePropertyChanged(nameof(ColorCurMethodId)); } }
        ushort colorLastMethodId;
        public ushort ColorLastMethodId { get => colorLastMethodId; set { if (colorLastMethodId == value) return; colorLastMethodId = value; this.RaisePropertyChanged(nameof(ColorLastMethodId)); } }
        ushort colorUnitIndex;
        public ushort ColorUnitIndex { get => colorUnitIndex; set { if (colorUnitIndex == value) return; colorUnitIndex = value; this.RaisePropertyChanged(nameof(ColorUnitIndex)); } }
        string colorsUnit0;
        public string ColorsUnit0 { get => colorsUnit0; set { if (String.Equals(colorsUnit0, value, StringComparison.Ordinal)) return; colorsUnit0 = value; this.RaisePropertyChanged(nameof(ColorsUnit0)); } }
        string colorsUnit1;
        public string ColorsUnit1 { get => colorsUnit1; set { if (String.Equals(colorsUnit1, value, StringComparison.Ordinal)) return; colorsUnit1 = value; this.RaisePropertyChanged(nameof(ColorsUnit1)); } }
        string colorsUnit2;
        public string ColorsUnit2 { get => colorsUnit2; set { if (String.Equals(colorsUnit2, value, StringComparison.Ordinal)) return; colorsUnit2 = value; this.RaisePropertyChanged(nameof(ColorsUnit2)); } }
        string colorsUnit3;
        public string ColorsUnit3 { get => colorsUnit3; set { if (String.Equals(colorsUnit3, value, StringComparison.Ordinal)) return; colorsUnit3 = value; this.RaisePropertyChanged(nameof(ColorsUnit3)); } }
        ushort colorMethodNum;
        /// <summary>
        /// Method count from the colour parameters. ReadColorMethod and both slope table calls pass
        /// it to the master. ReadSlopeTable treats 0 as not yet read and reads the colour
        /// parameters first.
        /// </summary>
        public ushort ColorMethodNum { get => colorMethodNum; set { if (colorMethodNum == value) return; colorMethodNum = value; this.RaisePropertyChanged(nameof(ColorMethodNum)); } }

        ReactiveList<SP200ColorMethodList> colorimetryMethodList;
        /// <summary>
        /// One row per non-null entry of ColorMethod, with each array element in its own column.
        /// For example, LedNum[0] to LedNum[5] become LedNum1 to LedNum6.
        /// </summary>
        public ReactiveList<SP200ColorMethodList> ColorimetryMethodList { get => colorimetryMethodList; set { if (object.Equals(ColorimetryMethodList, value)) return; colorimetryMethodList = value; this.RaisePropertyChanged(nameof(ColorimetryMethodList)); } }
        ReactiveCommand readSlopeTableCommand;
        public ReactiveCommand ReadSlopeTableCommand
        {
            get => readSlopeTableCommand;
            set { if (object.Equals(readSlopeTableCommand, value)) return; readSlopeTableCommand = value; this.RaisePropertyChanged(nameof(ReadSlopeTableCommand)); }
        }
        ReactiveCommand writeSlopeTableCommand;
        public ReactiveCommand WriteSlopeTableCommand
        {
            get => writeSlopeTableCommand;
            set { if (object.Equals(writeSlopeTableCommand, value)) return; writeSlopeTableCommand = value; this.RaisePropertyChanged(nameof(WriteSlopeTableCommand)); }
        }


        float colorTableSlope1;
        /// <summary>
        /// Eight slope and intercept pairs that mirror SP200SlopeTable's fields one to one.
        /// ReadSlopeTable fills them and WriteSlopeTable builds a new table from them.
        /// </summary>
        public float ColorTableSlope1 { get => colorTableSlope1; set { if (colorTableSlope1 == value) return; colorTableSlope1 = value; this.RaisePropertyChanged(nameof(ColorTableSlope1)); } }
        float colorTableIntercept1;
        public float ColorTableIntercept1 { get => colorTableIntercept1; set { if (colorTableIntercept1 == value) return; colorTableIntercept1 = value; this.RaisePropertyChanged(nameof(ColorTableIntercept1)); } }
        float colorTableSlope2;
        public float ColorTableSlope2 { get => colorTableSlope2; set { if (colorTableSlope2 == value) return; colorTableSlope2 = value; this.RaisePropertyChanged(nameof(ColorTableSlope2)); } }
        float colorTableIntercept2;
        public float ColorTableIntercept2 { get => colorTableIntercept2; set { if (colorTableIntercept2 == value) return; colorTableIntercept2 = value; this.RaisePropertyChanged(nameof(ColorTableIntercept2)); } }
        float colorTableSlope3;
        public float ColorTableSlope3 { get => colorTableSlope3; set { if (colorTableSlope3 == value) return; colorTableSlope3 = value; this.RaisePropertyChanged(nameof(ColorTableSlope3)); } }
        float colorTableIntercept3;
        public float ColorTableIntercept3 { get => colorTableIntercept3; set { if (colorTableIntercept3 == value) return; colorTableIntercept3 = value; this.RaisePropertyChanged(nameof(ColorTableIntercept3)); } }
        float colorTableSlope4;
        public float ColorTableSlope4 { get => colorTableSlope4; set { if (colorTableSlope4 == value) return; colorTableSlope4 = value; this.RaisePropertyChanged(nameof(ColorTableSlope4)); } }
        float colorTableIntercept4;
        public float ColorTableIntercept4 { get => colorTableIntercept4; set { if (colorTableIntercept4 == value) return; colorTableIntercept4 = value; this.RaisePropertyChanged(nameof(ColorTableIntercept4)); } }
        float colorTableSlope5;
        public float ColorTableSlope5 { get => colorTableSlope5; set { if (colorTableSlope5 == value) return; colorTableSlope5 = value; this.RaisePropertyChanged(nameof(ColorTableSlope5)); } }
        float colorTableIntercept5;
        public float ColorTableIntercept5 { get => colorTableIntercept5; set { if (colorTableIntercept5 == value) return; colorTableIntercept5 = value; this.RaisePropertyChanged(nameof(ColorTableIntercept5)); } }
        float colorTableSlope6;
        public float ColorTableSlope6 { get => colorTableSlope6; set { if (colorTableSlope6 == value) return; colorTableSlope6 = value; this.RaisePropertyChanged(nameof(ColorTableSlope6)); } }
        float colorTableIntercept6;
        public float ColorTableIntercept6 { get => colorTableIntercept6; set { if (colorTableIntercept6 == value) return; colorTableIntercept6 = value; this.RaisePropertyChanged(nameof(ColorTableIntercept6)); } }
        float colorTableSlope7;
        public float ColorTableSlope7 { get => colorTableSlope7; set { if (colorTableSlope7 == value) return; colorTableSlope7 = value; this.RaisePropertyChanged(nameof(ColorTableSlope7)); } }
        float colorTableIntercept7;
        public float ColorTableIntercept7 { get => colorTableIntercept7; set { if (colorTableIntercept7 == value) return; colorTableIntercept7 = value; this.RaisePropertyChanged(nameof(ColorTableIntercept7)); } }
        float colorTableSlope8;
        public float ColorTableSlope8 { get => colorTableSlope8; set { if (colorTableSlope8 == value) return; colorTableSlope8 = value; this.RaisePropertyChanged(nameof(ColorTableSlope8)); } }
        float colorTableIntercept8;
        public float ColorTableIntercept8 { get => colorTableIntercept8; set { if (colorTableIntercept8 == value) return; colorTableIntercept8 = value; this.RaisePropertyChanged(nameof(ColorTableIntercept8)); } }


        #region Construct, Initialize 
        /// <summary>
        /// Passes "Factory" and the device to the base, then takes the typed master before creating
        /// commands. Commands with a bool type argument wrap handlers returning Task&lt;bool&gt;
        /// and expose that result. The string one passes its command parameter through. The rest
        /// wrap plain Task handlers.
        /// </summary>
        public SP200FactoryViewModel(ModbusRtuDevice device, ProductId id)
            : base("Factory", device, id)
        {
            // The as-cast yields null instead of throwing when the base master is not an
            // SP700ModbusRtuMaster.
            _sfcMaster = ModbusRtuMaster as SP700ModbusRtuMaster;

            SetWorkStatusCommand = ReactiveCommand.CreateFromTask<string>(SetWorkStatus);
            GetWorkStatusCommand = ReactiveCommand.CreateFromTask(GetWorkStatus);
            // The command's result is GetSystemParameters' bool, which is true once the system
            // record itself was read.
            SysReadCommand = ReactiveCommand.CreateFromTask<bool>(GetSystemParameters);
            SysSetSerialCommand = ReactiveCommand.CreateFromTask(SetSystemSerial);
            SysSetHardVersionCommand = ReactiveCommand.CreateFromTask<bool>(SetSystemHardversion);
            SysSetDeviceNameCommand = ReactiveCommand.CreateFromTask<bool>(SetSystemDeviceName);
            SysFactoryDefaultCommand = ReactiveCommand.CreateFromTask(SetFactoryDefault);

            SetPowerOffTimeCommand = ReactiveCommand.CreateFromTask(SetSysPowerOffTime);
            SetScreenOffTimeCommand = ReactiveCommand.CreateFromTask(SetSysScreenOffTime);
            SetPNCommand = ReactiveCommand.CreateFromTask<bool>(SetPN);
            SaveParaAsFactoryCommand = ReactiveCommand.CreateFromTask<bool>(SaveParaAsFactory);
            SaveParaAsCsvCommand = ReactiveCommand.CreateFromTask(SP200ParameterSave);

            // Created here so the view has a list to bind before any read. GetColorLedInfo refills
            // this same instance rather than replacing it.
            ColorimetryLedList = new ReactiveList<SP200ColorLed>();
            ReadColorLedCommad = ReactiveCommand.CreateFromTask<bool>(GetColorLedInfo);
            WriteColorLedCommand = ReactiveCommand.CreateFromTask<bool>(SetColorLedInfo);

            AutoCurrentCommand = ReactiveCommand.CreateFromTask<bool>(AutoCurrent);
            ReadColorParaCommand = ReactiveCommand.CreateFromTask<bool>(ReadColorPara);
            WriteColorParaCommand = ReactiveCommand.CreateFromTask<bool>(WriteColorPara);
            ReadColorMethodCommand = ReactiveCommand.CreateFromTask<bool>(ReadColorMethod);
            WriteColorMethodCommand = ReactiveCommand.CreateFromTask<bool>(WriteColorMethod);
            ReadSlopeTableCommand = ReactiveCommand.CreateFromTask<bool>(ReadSlopeTable);
            WriteSlopeTableCommand = ReactiveCommand.CreateFromTask<bool>(WriteSlopeTable);

        }
        #endregion

        /// <summary>
        /// Runs the initial reads in order and stops at the first one that reports false.
        /// ReadColorMethod runs ReadColorPara first, so ColorMethodNum is already set when
        /// ReadSlopeTable runs; if that count is nonzero, the slope read skips a second colour
        /// parameter read. The work status read returns no result and is always followed by the
        /// system read. Being async void, it hands control back to its caller at the first await.
        /// </summary>
        public async void OnLoaded()
        {
            if (!_loaded)
            {
                // Set before the first await, so a repeat call made while the reads are still
                // running finds it true and does nothing.
                _loaded = true;
                await this.GetWorkStatus();
                if (!await this.GetSystemParameters()) return;
                if (!await GetColorLedInfo()) return;
                if (!await ReadColorMethod()) return;
                if (!await ReadSlopeTable()) return;
            }
        }


        /// <summary>
        /// Sends the chosen mode and logs the master's reply. Only the exact reply "OK!" updates
        /// WorkStatus. For a non-factory selection, that reply also sets PowerOffTime to 60 and
        /// writes it to the device.
        /// </summary>
        public async Task SetWorkStatus(string selection)
        {
            if (_sfcMaster == null) return;
            string s = await _sfcMaster.SetWorkStatus(selection);
            Message = Message + Environment.NewLine + "Set " + selection + "work status " + s;

            // Ordinal comparison with the exact reply. Any other text, including a change of case,
            // changes nothing beyond the log line.
            if (s == "OK!")
            {
                if (selection == "factory")
                    WorkStatus = "Factory work status!";
                else
                {
                    WorkStatus = "User work status!";
                    // Assigned before the call because SetSysPowerOffTime sends the current
                    // property value. If the value was already 60, no PropertyChanged fires, but
                    // the write is still sent.
                    PowerOffTime = 60;
                    await SetSysPowerOffTime();
                }
            }
        }
        /// <summary>
        /// Stores the master's reply in WorkStatus exactly as received and logs it. No reply text
        /// is checked here.
        /// </summary>
        public async Task GetWorkStatus()
        {
            if (_sfcMaster == null) return;
            string s = await _sfcMaster.GetWorkStatus();

            WorkStatus = s;
            Message = Message + Environment.NewLine + "Work status: " + s;
        }

        /// <summary>
        /// Asks the device to load its factory defaults. Only the exact reply "success" triggers a
        /// re-read of the work status to refresh the displayed mode.
        /// </summary>
        public async Task SetFactoryDefault()
        {
            string s = await _sfcMaster.ParamLoadFactoryDefault();
            Message = Message + Environment.NewLine + "Factory Default " + s + "!";
            if (s == "success")
            {
                await this.GetWorkStatus();
            }
        }

        /// <summary>
        /// Sends the current SysDeviceName and returns the master's result, logging success or
        /// failure. SetPN uses the returned value to decide whether to go on to the product number.
        /// </summary>
        public async Task<bool> SetSystemDeviceName()
        {
            if (await _sfcMaster.SysSetDeviceName(this.SysDeviceName))
            {
                Message = Message + Environment.NewLine + "Set device name success!";
                return true;
            }
            Message = Message + Environment.NewLine + "Set device name failed!";
            return false;
        }
        /// <summary>
        /// Follows the same pattern as the device name write but returns nothing, so a failure
        /// shows only in Message.
        /// </summary>
        public async Task SetSystemSerial()
        {
            if (await _sfcMaster.SysSetSerial(this.SysSerial))
            {
                Message = Message + Environment.NewLine + "Set serial success!";
            }
            else
            {
                Message = Message + Environment.NewLine + "Set serial failed!";
            }
        }
        /// <summary>
        /// Sends the current SysHardVersion string. The bool result is exposed through
        /// SysSetHardVersionCommand.
        /// </summary>
        public async Task<bool> SetSystemHardversion()
        {
            if (await _sfcMaster.SysSetHardversion(this.SysHardVersion))
            {
                Message = Message + Environment.NewLine + "Set hardversion success!";
                return true;
            }
            Message = Message + Environment.NewLine + "Set hardversion failed!";
            return false;
        }


        /// <summary>
        /// Sends the current ScreenOffTime and appends the master's text reply to the log
        /// unchecked, so the log line reads "Set screen off time " followed by that reply.
        /// </summary>
        public async Task SetSysScreenOffTime()
        {
            string s;
            s = await _sfcMaster.SetScreenOffTimeAsync(this.ScreenOffTime);
            Message = Message + Environment.NewLine + "Set screen off time " + s + "!";

        }

        /// <summary>
        /// Sends the current PowerOffTime and logs the reply unchecked. SetWorkStatus calls it
        /// after forcing the value to 60.
        /// </summary>
        public async Task SetSysPowerOffTime()
        {
            string s;
            s = await _sfcMaster.SetPowerOffTimeAsync(this.PowerOffTime);
            Message = Message + Environment.NewLine + "Set power off time " + s + "!";

        }

        /// <summary>
        /// For index 0, asks for confirmation, then writes the name "SP-210" followed by the fixed
        /// product number 50801. The name goes first; if that write fails, the product number is
        /// not sent and the method returns false. Cancel at the prompt also returns false.
        /// </summary>
        public async Task<bool> SetPN()
        {
            uint PN = 0;
            // Indexes 6 and above return false before the prompt is shown.
            if (this.PNIndex >= 6) return false;
            string s = "Reset device PN?";
            if (this.PNIndex == 0)
                s = "Set device as SP-210?";

            // MessageBox.Show blocks until the user answers. Cancel ends the method with false,
            // and OK continues.
            if (MessageBox.Show(s, "Confirm Message", MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                return false;

            if (this.PNIndex == 0)
            {
                PN = 50801;
                // Set on the property first because SetSystemDeviceName sends the current property
                // value.
                this.SysDeviceName = "SP-210";
                if (!await this.SetSystemDeviceName()) return false;
                // The final result is that of the product number write, which also re-reads the
                // system parameters on success.
                return await this.SetPNNumber(PN);

            }
            return false;
        }


        /// <summary>
        /// Writes the product number and, on success, re-reads all system parameters so that
        /// SysProductNumber and ProductId reflect the device. The returned true reports the write
        /// only, not whether the re-read succeeded.
        /// </summary>
        public async Task<bool> SetPNNumber(UInt32 PN)
        {
            if (await _sfcMaster.SysSetProductNumber(PN))
            {
                Message = Message + Environment.NewLine + "Set PN success!";
                await this.GetSystemParameters();
                return true;
            }
            Message = Message + Environment.NewLine + "Set PN failed!";
            return false;
        }

        /// <summary>
        /// Asks the device to store its current parameters as the factory set, then re-reads the
        /// system parameters on success. As with SetPNNumber, the result reflects only the save
        /// call.
        /// </summary>
        public async Task<bool> SaveParaAsFactory()
        {
            if (await _sfcMaster.SP200SaveParaAsFactory())
            {
                Message = Message + Environment.NewLine + "Save parameters as factory vesion success!";
                await this.GetSystemParameters();
                return true;
            }
            Message = Message + Environment.NewLine + "Save parameters as factory vesion failed!";
            return false;
        }

        /// <summary>
        /// Builds a CsvSP200Para record from the current state and hands it to the base class's
        /// CsvSP200ParaSave. Empty or null LED or method lists are read from the device first. If
        /// the LED read fails, the method read is skipped, but the save still runs with whatever
        /// lists are present.
        /// </summary>
        public async Task SP200ParameterSave()
        {
            CsvSP200Para csvSP200Para = new CsvSP200Para();
            // Starts true so the method read can run when the LED list was already filled and no
            // LED read took place.
            bool rc = true;
            if (ColorimetryLedList == null || ColorimetryLedList.Count <= 0)
                rc = await this.GetColorLedInfo();
            if (ColorimetryMethodList == null || ColorimetryMethodList.Count <= 0)
                if (rc)
                    rc = await this.ReadColorMethod();

            Message = Message + Environment.NewLine + "Start save parameters...";
            // Yields for about ten milliseconds before the blocking save call, giving the start
            // message a chance to appear.
            await Task.Delay(10);

            csvSP200Para.PN = SysProductNumber;
            csvSP200Para.SN = SysSerial;
            // The MAC comes from the master rather than from a property of this view model.
            csvSP200Para.MAC = _sfcMaster.macAddress;
            // Local clock time formatted with a 24-hour hour field and a four-digit year first.
            csvSP200Para.time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            csvSP200Para.SysDeviceName = SysDeviceName;
            csvSP200Para.SysHardVersion = SysHardVersion;
            csvSP200Para.SysSoftVersion = SysSoftVersion;
            csvSP200Para.PowerOffTime = PowerOffTime;
            csvSP200Para.ScreenOffTime = ScreenOffTime;
            if (csvSP200Para.LedInfo == null)
                csvSP200Para.LedInfo = new ReactiveList<SP200ColorLed>();
            // The record takes the view model's own list instance, not a copy. The same holds for
            // ColorPara and MethodList below, so the file reflects the objects as they are at save
            // time.
            csvSP200Para.LedInfo = ColorimetryLedList;
            csvSP200Para.ColorPara = new SP200ColorPara();
            csvSP200Para.ColorPara = ColorPara;
            csvSP200Para.MethodList = new ReactiveList<SP200ColorMethodList>();
            csvSP200Para.MethodList = ColorimetryMethodList;
            // The bool from the base save helper alone decides which of the two log lines is
            // written.
            if (!CsvSP200ParaSave(csvSP200Para))
            {
                Message = Message + Environment.NewLine + "Parameters save failed!";
            }
            else
            {
                Message = Message + Environment.NewLine + "Parameters save success!";
            }
        }


        /// <summary>
        /// Reads the system record, copies its status words, product number and four fixed-width
        /// strings, then reads the power-off and screen-off times. It returns true as soon as the
        /// system record was read. A failed timeout read adds only a log line.
        /// </summary>
        public async Task<bool> GetSystemParameters()
        {
            if (_sfcMaster == null) return false;
            bool rc = false;
            SysParameter sysParameter = await _sfcMaster.GetSystemParametersAsync();
            // A null record means the read failed. Nothing is copied, and every property keeps its
            // earlier value.
            if (sysParameter == null)
            {
                Message = Message + Environment.NewLine + "Read system parameter failed!";
                return false;
            }
            Message = Message + Environment.NewLine + "Read system parameter success!";

            SysRunStatus = sysParameter.RunStatus;
            SysCommStatus = sysParameter.CommStatus;
            SysCalibStatus = sysParameter.CalibStatus;
            SysConfigStatus = sysParameter.ConfigStatus;

            SysProductNumber = sysParameter.ProductNumber;
            // The product number doubles as the ProductId value. An enum cast does not check that
            // the number is a defined member, so an unknown number still converts.
            this.ProductId = (ProductId)SysProductNumber;
            // The device sends fixed-width char arrays padded with NUL, and each string is cut at
            // its first '\0'. For example, {'S','P','-','2','1','0','\0','\0'} becomes "SP-210".
            // An array with no NUL keeps its full width.
            SysDeviceName = new string(sysParameter.DeviceName);
            int nulIndex = SysDeviceName.IndexOf('\0');
            if (nulIndex != -1)
                SysDeviceName = SysDeviceName.Substring(0, nulIndex);
            SysSerial = new string(sysParameter.Serial);
            nulIndex = SysSerial.IndexOf('\0');
            if (nulIndex != -1)
                SysSerial = SysSerial.Substring(0, nulIndex);
            SysHardVersion = new string(sysParameter.HardVersion);
            nulIndex = SysHardVersion.IndexOf('\0');
            if (nulIndex != -1)
                SysHardVersion = SysHardVersion.Substring(0, nulIndex);
            SysSoftVersion = new string(sysParameter.SoftVersion);
            nulIndex = SysSoftVersion.IndexOf('\0');
            if (nulIndex != -1)
                SysSoftVersion = SysSoftVersion.Substring(0, nulIndex);


            // Copies into the existing seven-entry array element by element, so a longer Rsv would
            // throw IndexOutOfRangeException.
            for (int j = 0; j < sysParameter.Rsv.Length; j++)
                SysRsv[j] = sysParameter.Rsv[j];

            rc = true;
            ushort usTemp;

            // A reply of 0 counts as a failed read, so a real timeout of 0 is never shown. The
            // screen-off time is read only when the power-off read returned a nonzero value.
            usTemp = await _sfcMaster.GetPowerOffTimeAsync();
            if (usTemp != 0)
            {
                this.PowerOffTime = usTemp;
                Message = Message + Environment.NewLine + "Read power off time success!";
                usTemp = await _sfcMaster.GetScreenOffTimeAsync();
                if (usTemp != 0)
                {
                    this.ScreenOffTime = usTemp;
                    Message = Message + Environment.NewLine + "Read screen off time success!";
                    usTemp = await _sfcMaster.GetScreenOffTimeAsync();
                }
            }
            else
            {
                Message = Message + Environment.NewLine + "Read power off time failed!";
            }
            return rc;
        }




        /// <summary>
        /// Reads the LED record, replaces LedInfo with it and rebuilds ColorimetryLedList with one
        /// row per LedInfos entry. The list is cleared before the loop. A null entry partway
        /// through returns false with only the earlier rows present, while LedInfo already holds
        /// the new record.
        /// </summary>
        public async Task<bool> GetColorLedInfo()
        {
            if (_sfcMaster == null)
            {
                Message = Message + Environment.NewLine + "_sfcMaster is null!";
                return false;
            }
            // Recreated only if something set the list to null. Normally the constructor's
            // instance is cleared and reused, so existing bindings stay attached.
            if (ColorimetryLedList == null)
                ColorimetryLedList = new ReactiveList<SP200ColorLed>();
            SP200ColorimetryLedInfo ltemp = await _sfcMaster.SP200GetColorLedInfo();
            if (ltemp != null)
            {
                ColorimetryLedList.Clear();
                LedInfo = ltemp;
                for (int i = 0; i < ltemp.LedInfos.Length; i++)
                {
                    // The loop stops on the first null entry. For example, with entry 2 null, rows
                    // 0 and 1 stay in the list and the method returns false.
                    if (ltemp.LedInfos[i] == null)
                    {
                        Message = Message + Environment.NewLine + "Get led information failed!";
                        return false;
                    }
                    SP200ColorLed led = new SP200ColorLed();
                    led.Index = (ushort)i;
                    // The rows copy from LedInfo, which at this point is the same object as ltemp.
                    led.LedNum = LedInfo.LedInfos[i].LedNum;
                    led.PdNum = LedInfo.LedInfos[i].PdCh;
                    led.LedCurrent = LedInfo.LedInfos[i].Current;
                    led.AdMin = LedInfo.LedInfos[i].AutoMin;
                    led.AdMax = LedInfo.LedInfos[i].AutoMax;
                    // pd_dark and pd_ad are copied for display only. SetColorLedInfo does not
                    // write them back, so the record keeps the values read from the device.
                    led.pd_dark = LedInfo.LedInfos[i].pd_dark;
                    led.pd_ad = LedInfo.LedInfos[i].pd_ad;
                    ColorimetryLedList.Add(led);
                }
                Message = Message + Environment.NewLine + "Get led information success!";
                return true;
            }
            Message = Message + Environment.NewLine + "Get led information failed!";
            return false;
        }

        /// <summary>
        /// Copies the editable columns of each row back into LedInfo and sends the whole record.
        /// Rows are matched by list position, not by their Index, and the loop stops at the shorter
        /// of the two. For example, four LedInfos entries and six rows copy rows 0 to 3 only.
        /// </summary>
        public async Task<bool> SetColorLedInfo()
        {
            if (_sfcMaster == null)
            {
                Message = Message + Environment.NewLine + "_sfcMaster is null!";
                return false;
            }
            if (ColorimetryLedList == null)
            {
                // A null list is replaced with an empty one so later reads and bindings have an
                // instance, and nothing is sent.
                ColorimetryLedList = new ReactiveList<SP200ColorLed>();
                Message = Message + Environment.NewLine + "No led information!";
                return false;
            }

            for (int i = 0; i < LedInfo.LedInfos.Length && i < ColorimetryLedList.Count; i++)
            {
                LedInfo.LedInfos[i].LedNum = ColorimetryLedList[i].LedNum;
                LedInfo.LedInfos[i].PdCh = ColorimetryLedList[i].PdNum;
                LedInfo.LedInfos[i].Current = ColorimetryLedList[i].LedCurrent;
                LedInfo.LedInfos[i].AutoMin = ColorimetryLedList[i].AdMin;
                LedInfo.LedInfos[i].AutoMax = ColorimetryLedList[i].AdMax;
            }
            // The master receives the whole LedInfo record. Besides the edited columns, it holds
            // whatever was last read or the defaults of the initial SP200ColorimetryLedInfo.
            if (await _sfcMaster.SP200SetColorLedInfo(LedInfo))
            {
                Message = Message + Environment.NewLine + "Set led information success!";
                return true;
            }
            Message = Message + Environment.NewLine + "Set led information failed!";
            return false;
        }

        /// <summary>
        /// Starts the device's automatic current routine for one LED. Success means the start
        /// request was accepted, not that the routine has finished.
        /// </summary>
        public async Task<bool> AutoCurrent()
        {
            if (_sfcMaster == null)
            {
                Message = Message + Environment.NewLine + "_sfcMaster is null!";
                return false;
            }
            UInt16 LedNum;
            // Shifts the view's zero-based choice to the device's one-based number: 0 sends 1 and
            // 3 sends 4. The addition happens in int and is cast back, so 65535 would wrap to 0.
            LedNum = (UInt16)(this.AutoCurrentLedNum + 1);
            if (await _sfcMaster.SP200AutoCurrent(LedNum))
            {
                Message = Message + Environment.NewLine + "Start auto current success!";
                return true;
            }
            Message = Message + Environment.NewLine + "Start auto current failed!";
            return false;
        }

        /// <summary>
        /// Replaces ColorPara with the record the master returns and copies its ids, unit index,
        /// four unit strings and method count into properties. The record must carry at least four
        /// sUnit entries. On a null reply it logs failure and leaves everything as it was.
        /// </summary>
        public async Task<bool> ReadColorPara()
        {
            SP200ColorPara colorPara = await _sfcMaster.SP200GetColorPara();
            if (colorPara != null)
            {
                if (ColorPara == null)
                    ColorPara = new SP200ColorPara();
                // From here ColorPara is the master's object, so WriteColorPara edits and resends
                // that same instance.
                ColorPara = colorPara;
                this.ColorCurMethodId = colorPara.CurMethodId;
                this.ColorLastMethodId = colorPara.LastMethodId;
                this.ColorUnitIndex = colorPara.UnitIndex;
                this.ColorsUnit0 = colorPara.sUnit[0];
                this.ColorsUnit1 = colorPara.sUnit[1];
                this.ColorsUnit2 = colorPara.sUnit[2];
                this.ColorsUnit3 = colorPara.sUnit[3];
                this.ColorMethodNum = colorPara.MethodNum;

                Message = Message + Environment.NewLine + "Read Color information success!";
                return true;
            }
            Message = Message + Environment.NewLine + "Read Color information failed!";
            return false;
        }

        /// <summary>
        /// Copies the editable properties back into ColorPara and sends it. WriteColorPara runs on
        /// whatever ColorPara holds, so the unit arrays take their widths from the last read
        /// record, or from a new SP200ColorPara if none was read.
        /// </summary>
        public async Task<bool> WriteColorPara()
        {
            ColorPara.CurMethodId = ColorCurMethodId;
            ColorPara.LastMethodId = ColorLastMethodId;
            ColorPara.UnitIndex = ColorUnitIndex;
            // Each unit string is converted to a char array as wide as the array already in
            // ColorPara, so the record keeps its field widths.
            ColorPara.unit0 = ModbusUtility.ConvertStringToChar(this.ColorsUnit0, ColorPara.unit0.Length);
            ColorPara.unit1 = ModbusUtility.ConvertStringToChar(this.ColorsUnit1, ColorPara.unit1.Length);
            ColorPara.unit2 = ModbusUtility.ConvertStringToChar(this.ColorsUnit2, ColorPara.unit2.Length);
            ColorPara.unit3 = ModbusUtility.ConvertStringToChar(this.ColorsUnit3, ColorPara.unit3.Length);
            ColorPara.MethodNum = this.ColorMethodNum;

            if (await _sfcMaster.SP200SetColorPara(ColorPara))
            {
                Message = Message + Environment.NewLine + "Write Color information success!";
                return true;
            }
            Message = Message + Environment.NewLine + "Write Color information failed!";
            return false;
        }

        /// <summary>
        /// Reads the colour parameters first so ColorMethodNum holds the device's method count,
        /// then requests that many method records and builds one row per non-null record. If the
        /// parameter read fails, the method returns false before the list is touched.
        /// </summary>
        public async Task<bool> ReadColorMethod()
        {
            if (!await this.ReadColorPara()) return false;
            if (ColorimetryMethodList == null)
                ColorimetryMethodList = new ReactiveList<SP200ColorMethodList>();
            // Cleared before the method read, so a failed method read leaves the list empty.
            ColorimetryMethodList.Clear();

            // ColorMethod is replaced even when the read fails. A null result therefore also makes
            // a later WriteColorMethod stop with "No method!".
            ColorMethod = await _sfcMaster.SP200GetColorMethod(ColorMethodNum);
            if (ColorMethod != null)
            {
                for (int i = 0; i < ColorMethod.Length; i++)
                {
                    // Null records are skipped, but Index keeps the array position. If entry 2 is
                    // null, the rows carry Index 0, 1 and 3, and WriteColorMethod still finds each
                    // record.
                    if (ColorMethod[i] != null)
                    {
                        SP200ColorMethodList colorMethodList = new SP200ColorMethodList();

                        colorMethodList.Index = (ushort)i;
                        colorMethodList.methodId = ColorMethod[i].methodId;
                        colorMethodList.sName = ColorMethod[i].sName;
                        colorMethodList.Form_Count = ColorMethod[i].Form_Count;
                        colorMethodList.FormIndex = ColorMethod[i].FormIndex;
                        colorMethodList.form1 = ColorMethod[i].sForm1;
                        colorMethodList.form2 = ColorMethod[i].sForm2;
                        colorMethodList.form3 = ColorMethod[i].sForm3;
                        colorMethodList.form4 = ColorMethod[i].sForm4;
                        // Each record must hold at least four coefficients, six entries each for
                        // LedNum, PdCh, zeroPdValue, samplePdValue and absb, and three timeCount
                        // values, or these reads throw.
                        colorMethodList.formcoefficient1 = ColorMethod[i].formcoefficient[0];
                        colorMethodList.formcoefficient2 = ColorMethod[i].formcoefficient[1];
                        colorMethodList.formcoefficient3 = ColorMethod[i].formcoefficient[2];
                        colorMethodList.formcoefficient4 = ColorMethod[i].formcoefficient[3];
                        colorMethodList.LedChannelCount = ColorMethod[i].LedChannelCount;
                        colorMethodList.LedNum1 = ColorMethod[i].LedNum[0];
                        colorMethodList.LedNum2 = ColorMethod[i].LedNum[1];
                        colorMethodList.LedNum3 = ColorMethod[i].LedNum[2];
                        colorMethodList.LedNum4 = ColorMethod[i].LedNum[3];
                        colorMethodList.LedNum5 = ColorMethod[i].LedNum[4];
                        colorMethodList.LedNum6 = ColorMethod[i].LedNum[5];
                        colorMethodList.PdCh1 = ColorMethod[i].PdCh[0];
                        colorMethodList.PdCh2 = ColorMethod[i].PdCh[1];
                        colorMethodList.PdCh3 = ColorMethod[i].PdCh[2];
                        colorMethodList.PdCh4 = ColorMethod[i].PdCh[3];
                        colorMethodList.PdCh5 = ColorMethod[i].PdCh[4];
                        colorMethodList.PdCh6 = ColorMethod[i].PdCh[5];
                        colorMethodList.timeCount1 = ColorMethod[i].timeCount[0];
                        colorMethodList.timeCount2 = ColorMethod[i].timeCount[1];
                        colorMethodList.timeCount3 = ColorMethod[i].timeCount[2];
                        colorMethodList.zeroPdValue1 = ColorMethod[i].zeroPdValue[0];
                        colorMethodList.zeroPdValue2 = ColorMethod[i].zeroPdValue[1];
                        colorMethodList.zeroPdValue3 = ColorMethod[i].zeroPdValue[2];
                        colorMethodList.zeroPdValue4 = ColorMethod[i].zeroPdValue[3];
                        colorMethodList.zeroPdValue5 = ColorMethod[i].zeroPdValue[4];
                        colorMethodList.zeroPdValue6 = ColorMethod[i].zeroPdValue[5];
                        colorMethodList.samplePdValue1 = ColorMethod[i].samplePdValue[0];
                        colorMethodList.samplePdValue2 = ColorMethod[i].samplePdValue[1];
                        colorMethodList.samplePdValue3 = ColorMethod[i].samplePdValue[2];
                        colorMethodList.samplePdValue4 = ColorMethod[i].samplePdValue[3];
                        colorMethodList.samplePdValue5 = ColorMethod[i].samplePdValue[4];
                        colorMethodList.samplePdValue6 = ColorMethod[i].samplePdValue[5];
                        colorMethodList.max = ColorMethod[i].max;
                        colorMethodList.slope = ColorMethod[i].slope;
                        colorMethodList.intercept = ColorMethod[i].intercept;
                        colorMethodList.defSlope = ColorMethod[i].defSlope;
                        colorMethodList.defIntercept = ColorMethod[i].defIntercept;
                        colorMethodList.absb1 = ColorMethod[i].absb[0];
                        colorMethodList.absb2 = ColorMethod[i].absb[1];
                        colorMethodList.absb3 = ColorMethod[i].absb[2];
                        colorMethodList.absb4 = ColorMethod[i].absb[3];
                        colorMethodList.absb5 = ColorMethod[i].absb[4];
                        colorMethodList.absb6 = ColorMethod[i].absb[5];
                        colorMethodList.currentabsb = ColorMethod[i].currentabsb;
                        colorMethodList.sampleConcAbsbHigh = ColorMethod[i].sampleConcAbsbHigh;
                        colorMethodList.sampleConcAbsbLow = ColorMethod[i].sampleConcAbsbLow;
                        colorMethodList.AbsbHigh = ColorMethod[i].AbsbHigh;
                        colorMethodList.AbsbLow = ColorMethod[i].AbsbLow;
                        colorMethodList.absbresult = ColorMethod[i].absbresult;

                        ColorimetryMethodList.Add(colorMethodList);
                    }
                }
                Message = Message + Environment.NewLine + "Read Color methods success!";
                return true;
            }
            Message = Message + Environment.NewLine + "Read Color methods failed!";
            return false;
        }

        /// <summary>
        /// Copies every edited row back into its ColorMethod record, then sends the records.
        /// Nothing is sent until a method read has filled ColorMethod.
        /// </summary>
        public async Task<bool> WriteColorMethod()
        {
            if (ColorMethod == null)
            {
                Message = Message + Environment.NewLine + "No method!";
                return false;
            }
            // Each row is matched by its Index, the array position it was read from; rows past the
            // device array or on an empty entry are not copied.
            foreach (SP200ColorMethodList row in ColorimetryMethodList)
            {
                int i = row.Index;
                if (i >= ColorMethod.Length || ColorMethod[i] == null) continue;
                ColorMethod[i].methodId = row.methodId;
                ColorMethod[i].sName = row.sName;
                // The fixed-width name array is rebuilt from the edited sName at the width of the
                // existing array, so the record carries the new name at its own length.
                ColorMethod[i].name = ModbusUtility.ConvertStringToChar(this.ColorMethod[i].sName, ColorMethod[i].name.Length);
                ColorMethod[i].Form_Count = row.Form_Count;
                ColorMethod[i].FormIndex = row.FormIndex;
                ColorMethod[i].sForm1 = row.form1;
                ColorMethod[i].sForm2 = row.form2;
                ColorMethod[i].sForm3 = row.form3;
                ColorMethod[i].sForm4 = row.form4;
                ColorMethod[i].formcoefficient[0] = row.formcoefficient1;
                ColorMethod[i].formcoefficient[1] = row.formcoefficient2;
                ColorMethod[i].formcoefficient[2] = row.formcoefficient3;
                ColorMethod[i].formcoefficient[3] = row.formcoefficient4;
                ColorMethod[i].LedChannelCount = row.LedChannelCount;
                ColorMethod[i].LedNum[0] = row.LedNum1;
                ColorMethod[i].LedNum[1] = row.LedNum2;
                ColorMethod[i].LedNum[2] = row.LedNum3;
                ColorMethod[i].LedNum[3] = row.LedNum4;
                ColorMethod[i].LedNum[4] = row.LedNum5;
                ColorMethod[i].LedNum[5] = row.LedNum6;
                ColorMethod[i].PdCh[0] = row.PdCh1;
                ColorMethod[i].PdCh[1] = row.PdCh2;
                ColorMethod[i].PdCh[2] = row.PdCh3;
                ColorMethod[i].PdCh[3] = row.PdCh4;
                ColorMethod[i].PdCh[4] = row.PdCh5;
                ColorMethod[i].PdCh[5] = row.PdCh6;
                ColorMethod[i].timeCount[0] = row.timeCount1;
                ColorMethod[i].timeCount[1] = row.timeCount2;
                ColorMethod[i].timeCount[2] = row.timeCount3;
                ColorMethod[i].zeroPdValue[0] = row.zeroPdValue1;
                ColorMethod[i].zeroPdValue[1] = row.zeroPdValue2;
                ColorMethod[i].zeroPdValue[2] = row.zeroPdValue3;
                ColorMethod[i].zeroPdValue[3] = row.zeroPdValue4;
                ColorMethod[i].zeroPdValue[4] = row.zeroPdValue5;
                ColorMethod[i].zeroPdValue[5] = row.zeroPdValue6;
                ColorMethod[i].samplePdValue[0] = row.samplePdValue1;
                ColorMethod[i].samplePdValue[1] = row.samplePdValue2;
                ColorMethod[i].samplePdValue[2] = row.samplePdValue3;
                ColorMethod[i].samplePdValue[3] = row.samplePdValue4;
                ColorMethod[i].samplePdValue[4] = row.samplePdValue5;
                ColorMethod[i].samplePdValue[5] = row.samplePdValue6;
                ColorMethod[i].max = row.max;
                ColorMethod[i].slope = row.slope;
                ColorMethod[i].intercept = row.intercept;
                ColorMethod[i].defSlope = row.defSlope;
                ColorMethod[i].defIntercept = row.defIntercept;
                ColorMethod[i].absb[0] = row.absb1;
                ColorMethod[i].absb[1] = row.absb2;
                ColorMethod[i].absb[2] = row.absb3;
                ColorMethod[i].absb[3] = row.absb4;
                ColorMethod[i].absb[4] = row.absb5;
                ColorMethod[i].absb[5] = row.absb6;
                ColorMethod[i].currentabsb = row.currentabsb;
                ColorMethod[i].sampleConcAbsbHigh = row.sampleConcAbsbHigh;
                ColorMethod[i].sampleConcAbsbLow = row.sampleConcAbsbLow;
                ColorMethod[i].AbsbHigh = row.AbsbHigh;
                ColorMethod[i].AbsbLow = row.AbsbLow;
                ColorMethod[i].absbresult = row.absbresult;

            }
            Message = Message + Environment.NewLine + "Please wait...";
            // The read stops at its first failed record and leaves the rest null, so only the
            // records before it are sent. The write call's result decides what is reported.
            bool written = await _sfcMaster.SP200SetColorMethod(ColorMethod.TakeWhile(m => m != null).ToArray());

            // The logged outcome and the return value come only from the master's write result.
            if (written)
            {
                Message = Message + Environment.NewLine + "Write Color methods success!";
                return true;
            }
            Message = Message + Environment.NewLine + "Write Color methods failed!";
            return false;
        }

        /// <summary>
        /// Reads the slope table for ColorMethodNum methods and copies its eight slope and
        /// intercept pairs into properties. It returns false when the colour parameter read it
        /// needs fails or the table read returns null.
        /// </summary>
        public async Task<bool> ReadSlopeTable()
        {
            // A count of 0 is taken to mean the colour parameters are not read yet, so
            // ReadColorPara runs first. If the device really reports 0, the table is then
            // requested with 0.
            if (ColorMethodNum == 0)
                if (!await this.ReadColorPara()) return false;

            SP200SlopeTable slopeTable = await _sfcMaster.SP200GetSlopeTable(ColorMethodNum);

            if (slopeTable != null)
            {
                // On a null table these assignments are skipped, and the properties keep their
                // earlier values.
                this.ColorTableSlope1 = slopeTable.Slope1;
                this.ColorTableIntercept1 = slopeTable.Intercept1;
                this.ColorTableSlope2 = slopeTable.Slope2;
                this.ColorTableIntercept2 = slopeTable.Intercept2;
                this.ColorTableSlope3 = slopeTable.Slope3;
                this.ColorTableIntercept3 = slopeTable.Intercept3;
                this.ColorTableSlope4 = slopeTable.Slope4;
                this.ColorTableIntercept4 = slopeTable.Intercept4;
                this.ColorTableSlope5 = slopeTable.Slope5;
                this.ColorTableIntercept5 = slopeTable.Intercept5;
                this.ColorTableSlope6 = slopeTable.Slope6;
                this.ColorTableIntercept6 = slopeTable.Intercept6;
                this.ColorTableSlope7 = slopeTable.Slope7;
                this.ColorTableIntercept7 = slopeTable.Intercept7;
                this.ColorTableSlope8 = slopeTable.Slope8;
                this.ColorTableIntercept8 = slopeTable.Intercept8;
                Message = Message + Environment.NewLine + "Read Slope tables success!";
                return true;
            }
            Message = Message + Environment.NewLine + "Read Slope tables failed!";
            return false;
        }

        /// <summary>
        /// Builds a fresh table from the sixteen properties and sends it with the current
        /// ColorMethodNum, the same count the read used. No read is required first, so properties
        /// never filled go out as their current values, 0 by default.
        /// </summary>
        public async Task<bool> WriteSlopeTable()
        {
            SP200SlopeTable slopeTable = new SP200SlopeTable();
            slopeTable.Slope1 = this.ColorTableSlope1;
            slopeTable.Intercept1 = this.ColorTableIntercept1;
            slopeTable.Slope2 = this.ColorTableSlope2;
            slopeTable.Intercept2 = this.ColorTableIntercept2;
            slopeTable.Slope3 = this.ColorTableSlope3;
            slopeTable.Intercept3 = this.ColorTableIntercept3;
            slopeTable.Slope4 = this.ColorTableSlope4;
            slopeTable.Intercept4 = this.ColorTableIntercept4;
            slopeTable.Slope5 = this.ColorTableSlope5;
            slopeTable.Intercept5 = this.ColorTableIntercept5;
            slopeTable.Slope6 = this.ColorTableSlope6;
            slopeTable.Intercept6 = this.ColorTableIntercept6;
            slopeTable.Slope7 = this.ColorTableSlope7;
            slopeTable.Intercept7 = this.ColorTableIntercept7;
            slopeTable.Slope8 = this.ColorTableSlope8;
            slopeTable.Intercept8 = this.ColorTableIntercept8;
            // The master receives the method count next to the table. It is 0 if no colour
            // parameters have been read.
            if (await _sfcMaster.SP200SetSlopeTable(slopeTable, ColorMethodNum))
            {
                Message = Message + Environment.NewLine + "Write Slope tables success!";
                return true;
            }
            Message = Message + Environment.NewLine + "Write Slope tables failed!";
            return false;
        }
    }

}
