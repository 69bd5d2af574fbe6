/*
 * Reads an SP910's system block, colorimetry LED data and method tables over Modbus into this view
 * model, and appends a success or failure line to Message for each read. The constructor binds
 * commands to the loaders here and to other operations. OnLoaded runs the loaders in a fixed order
 * (system, LEDs, default methods, 2-LED methods) and stops at the first failure. Each method
 * loader writes into a shared parameter object (ColorimetryPara1 or DColorimetryPara3) as it goes,
 * but replaces its bound list only after every item has been read.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using ReactiveUI;
using ReactiveUI.Legacy;
using torsaTix.Model;
using torsaTix.Modbus;

namespace torsaTix.PC.ViewModels
{
    // The backing fields, the constructor and what loading reads.
    partial class SP910FactoryViewModel
    {
        private ReactiveCommand colorAutoCurrentCommand, colorReadADCommand, readDColorMethodCommad, writeDColorMethodCommad, readTColorMethodCommad, writeTColorMethodCommad, color16mmTestCommand, color16mmShowAllCommand, color16mmSaveExcelCommand, rebootBTLECommand, sp910ParaSaveCommand, setWorkStatusCommand, getWorkStatusCommand, setChinaParaCommand, setForeignParaCommand, sysSetSerialCommand, sysSetHardVersionCommand, sysSetDeviceNameCommand, sysSetBrareliaFlagCommand, sysSetScreenOffTimeCommand, sysSetPowerOffTimeCommand, sysSetPNCommand, sysReadCommand, sysFactoryDefaultCommand, sysSetSP910Command, sysSetSP910CTCommand, sysSetSP910DRASANIXCommand, sysSetSP910CRESTCommand, sysSetSP910USCommand, sysSetDeviceTypeCommand;
        private UInt16 colorCurMethodID;
        private float colorCalSampleValue;
        private ReactiveList<Sp910ColorMethod_2LED> colorDoubleMethodList;
        private ReactiveList<Sp910ColorMethod_3LED> colorTMethodList;
        private int color16mmNum, sysDeviceTypeIndex;
        private Visibility isSupportUprage;
        private string message, workStatus, sysDeviceName, sysSerial, sysHardVersion, sysSoftVersion, sysParaVersion, deskMenuPtsaName, deskMenuFlcnName, deskMenuColorName, deskMenuTurbName, deskMenuPowerName, deskMenuAbsbName, deskMenuCalName, deskMenuSysName;
        private uint sysProductNumber;
        private ushort sysDeviceType, sysScreenOffTime, sysPowerOffTime;
        private SP910ModbusRtuMaster _sfcMaster;
        private bool _loaded = false;
        private ushort sysIsBrarelia;
        private float turbidityChangeLimit;
        /// <summary>
        /// These objects mirror the device's parameters. The loaders below fill them, so a partly
        /// failed read can leave them holding a mix of new and old entries.
        /// </summary>
        public SP910ColorimetryParameter1 ColorimetryPara1 = new SP910ColorimetryParameter1();
        public SP910ColorimetryParameter2 ColorimetryPara2 = new SP910ColorimetryParameter2();
        public SP910ColorimetryParameter3 DColorimetryPara3 = new SP910ColorimetryParameter3();
        public Color16mmAD[] Color16mmAD;

        public SP910FactoryViewModel(ModbusRtuDevice modbusDevice, ProductId id) : base("Factory", modbusDevice, id)
        {
            // The cast yields null when the master is not an SP910 master. In that case every
            // loader returns false and OnLoaded does nothing.
            _sfcMaster = ModbusRtuMaster as SP910ModbusRtuMaster;
            // The same loader methods serve both as these commands and as the steps of OnLoaded,
            // so a user can re-read any one table by hand.
            ReadColorLedCommad = ReactiveCommand.CreateFromTask(GetColorimetryLedInfo);
            ReadDefaultMethodCommad = ReactiveCommand.CreateFromTask(GetColorDefaultMethod);
            ReadDColorMethodCommad = ReactiveCommand.CreateFromTask(GetDColorMethod);
            ColorSetCurMethodCommand = ReactiveCommand.CreateFromTask(SetColorCurMethod);
            ColorZeroCurMethodCommand = ReactiveCommand.CreateFromTask(ColorZeroCurMethod);
            ColorMeasureCurMethodCommand = ReactiveCommand.CreateFromTask(ColorMeasureCurMethod);
            ColorCalBlankCommand = ReactiveCommand.CreateFromTask(ColorCalBlank);
            ColorSetSampleValueCommand = ReactiveCommand.CreateFromTask(ColorSetSample);
            ColorCalSlopeCommand = ReactiveCommand.CreateFromTask(ColorCalSlope);
            ColorSetDefaultCommand = ReactiveCommand.CreateFromTask(ColorCalResumeDefault);
            ColorAutoCurrentCommand = ReactiveCommand.CreateFromTask(ColorAutoCurrent);
            Color16mmTestCommand = ReactiveCommand.CreateFromTask(ColorTest16mm);
            Color16mmShowAllCommand = ReactiveCommand.Create(Color16mmShowAll);
            Color16mmSaveExcelCommand = ReactiveCommand.Create(Test16mmSaveAsExcel);
            SP910ParaSaveCommand = ReactiveCommand.CreateFromTask<string>(SP910ParameterSave);
        }

        /// <summary>
        /// The change notification is raised only when the value actually differs, so assigning an
        /// equal value does not refresh the bindings.
        /// </summary>
        public ushort SysIsBrarelia { get => sysIsBrarelia; set { if (sysIsBrarelia == value) return; sysIsBrarelia = value; RaisePropertyChanged(nameof(SysIsBrarelia)); } }
        public float TurbidityChangeLimit { get => turbidityChangeLimit; set { if (turbidityChangeLimit == value) return; turbidityChangeLimit = value; RaisePropertyChanged(nameof(TurbidityChangeLimit)); } }

        /// <summary>On the first load reads the system block and the colorimetry LED and method tables.</summary>
        public async void OnLoaded()
        {
            // The flag is set before the first await, so a second Loaded event that arrives during
            // the reads does not start them again. It stays set after a failure, so OnLoaded never
            // retries.
            if (_loaded || _sfcMaster == null) return;
            _loaded = true;
            var system = await _sfcMaster.GetSystemParametersAsync();
            Message += Environment.NewLine + "Read system parameter " + (system == null ? "failed!" : "success!");
            if (system == null) return;
            SysProductNumber = system.ProductNumber;
            // The device fields are NUL-padded character arrays. Splitting on NUL keeps the text
            // before the first one, so {'A','B','\0','\0'} gives "AB", and an array with no NUL is
            // kept whole.
            SysDeviceName = new string(system.DeviceName).Split('\0')[0];
            SysSerial = new string(system.Serial).Split('\0')[0];
            SysHardVersion = new string(system.HardVersion).Split('\0')[0];
            SysSoftVersion = new string(system.SoftVersion).Split('\0')[0];
            SysIsBrarelia = system.IsBrarelia;
            // Each later read runs only if the previous one returned true.
            if (await GetColorimetryLedInfo() == false) return;
            if (await GetColorDefaultMethod() == false) return;
            await GetDColorMethod();
        }

        public async Task<bool> GetColorimetryLedInfo()
        {
            var info = _sfcMaster == null ? null : await _sfcMaster.ColorimetryGetLedInfo();
            // The limit is null when the master is missing, the LED info read failed or the limit
            // read failed. Testing only the limit therefore covers all three cases, and info is
            // known to be non-null below.
            var limit = info == null ? null : await _sfcMaster.ColorimetryGetAutoCurrentLimit();
            Message += Environment.NewLine + "Read colorimetry LED info " + (limit == null ? "failed!" : "success!");
            if (limit == null) return false;
            ColorimetryPara1.LedCurrent = info.LedCurrent;
            ColorimetryPara1.LedToPdMap = info.LedToPdMap;
            ColorimetryPara1.LedAutoCurrent = limit;
            var list = new ReactiveList<Sp910ColorLed>();
            // Firmware LED numbers start at 1, so i + 1 is passed to the lookup, while Index keeps
            // the 0-based position. Numbers whose lookup gives an empty name are left out, so the
            // list can be shorter than LedCurrent. LedToPdMap and the limit array are indexed by
            // the same i.
            for (ushort i = 0; i < info.LedCurrent.Length; i++)
            {
                string wave = Sp910ColorLed.ColorimetryLedNumToWaveLen((ushort)(i + 1));
                if (wave == "") continue;
                list.Add(new Sp910ColorLed { Index = i, LedWave = wave, PdNum = info.LedToPdMap[i], LedCurrent = info.LedCurrent[i], AdMin = limit[i].Min, AdMax = limit[i].Max });
            }
            ColorimetryLedList = list;
            return true;
        }

        public async Task<bool> GetColorDefaultMethod()
        {
            if (_sfcMaster == null) return false;
            // The reported count is clamped to the array size so ColorMethod[i] cannot run past
            // its end. For example, a reported 40 with a 32-slot array reads only 32 methods.
            int num = Math.Min(await _sfcMaster.ColorimetryGetDefaultMethodNum(), ColorimetryPara1.ColorMethod.Length);
            var list = new ReactiveList<Sp910ColorMethod>();
            for (ushort i = 0; i < num; i++)
            {
                var m = await _sfcMaster.ColorimetryGetOneDefaultMethod(i);
                // On failure the bound list keeps its old contents, but ColorMethod slots before i
                // have already been overwritten.
                if (m == null) { Message += Environment.NewLine + "Read colorimetry method " + i + " failed!"; return false; }
                ColorimetryPara1.ColorMethod[i] = m;
                list.Add(new Sp910ColorMethod(i, m));
            }
            ColorimetryDefaultMethodList = list;
            Message += Environment.NewLine + "Read colorimetry method success!";
            return true;
        }

        public async Task<bool> GetDColorMethod()
        {
            if (_sfcMaster == null) return false;
            ushort num = await _sfcMaster.DColorGetDefaultMethodNum();
            // 0xFFFF marks a failed count read. It is tested before clamping, otherwise it would
            // turn into a full-array count.
            if (num == 0xFFFF) { Message += Environment.NewLine + "Read 2-LED method number failed!"; return false; }
            num = (ushort)Math.Min(num, DColorimetryPara3.DColorMethod.Length);
            var list = new ReactiveList<Sp910ColorMethod_2LED>();
            for (ushort i = 0; i < num; i++)
            {
                var m = await _sfcMaster.DColorGetOneDefaultMethod(i);
                if (m == null) { Message += Environment.NewLine + "Read 2-LED method " + i + " failed!"; return false; }
                DColorimetryPara3.DColorMethod[i] = m;
                list.Add(new Sp910ColorMethod_2LED(i, m));
            }
            // Num is set only after every method has been read, and it holds the clamped count.
            DColorimetryPara3.Num = num;
            ColorDoubleMethodList = list;
            Message += Environment.NewLine + "Read 2-LED method success!";
            return true;
        }
    }
}
