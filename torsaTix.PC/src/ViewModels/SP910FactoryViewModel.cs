/*
 * Holds the bindable state and commands for an SP910 factory tab and runs colorimetry and export
 * steps through the `_sfcMaster` object. Each step reports its progress by appending a line to
 * `Message`. Every property setter compares the new value with the stored one and returns early,
 * so `RaisePropertyChanged` fires only on a real change. The colorimetry methods each await one
 * `_sfcMaster` call and treat a null reply as failure. A reply whose first element is nonzero also
 * counts as failure; otherwise the remaining registers are printed, with float values built from
 * two registers by `ModbusUtility.GetSingle`. `SP910ParameterSave` first loads the method lists
 * when they are empty, then copies the view model's values into a `CsvSP910Para` and writes it
 * with `ExcelSP910ParaSave` only when the style is "excel".
 */
using Acr.UserDialogs;
using Modbus.Utility;
using SubFuncCode = torsaTix.Modbus.SubFuncCode;
using MvvmCross.Plugin.File;
using OxyPlot.Series;
using ReactiveUI;
using ReactiveUI.Legacy;
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using torsaTix.Model;
using torsaTix.Modbus;
using torsaTix.Modbus.SubFuncCode;
using torsaTix.Rn4020;

namespace torsaTix.PC.ViewModels
{
    internal partial class SP910FactoryViewModel : ModebusDeviceTabCsvViewModel
    {
        #region add properties

        #region bt le reboot

        /// <summary>
        /// Running text log for the user. The methods shown only ever append to it with a "\r\n"
        /// separator and never clear it, so it grows with every step taken.
        /// </summary>
        public string Message
        {
            get => message;
            set
            {
                // The static `string.Equals` is an ordinal comparison that treats two nulls as
                // equal, so assigning null over null raises no notification.
                if (string.Equals(message, value))
                    return;
                message = value;
                // `nameof` keeps the notified name in step with the property if it is renamed, so
                // bindings keep receiving updates.
                RaisePropertyChanged(nameof(Message));
            }
        }

        /// <summary>
        /// Command properties follow one pattern: assigning a new command instance notifies
        /// bindings, and assigning the instance already held does nothing.
        /// </summary>
        public ReactiveCommand RebootBTLECommand
        {
            get => rebootBTLECommand;
            set
            {
                // The static `object.Equals` returns true for two nulls and otherwise defers to
                // the command's own `Equals`, so in most cases only replacement by a different
                // instance is reported.
                if (Equals(rebootBTLECommand, value))
                    return;
                rebootBTLECommand = value;
                RaisePropertyChanged(nameof(RebootBTLECommand));
            }
        }
        #endregion

        /// <summary>
        /// Same notify-on-change pattern; the command held here is the one expected to lead to
        /// `SP910ParameterSave`, which takes a style string choosing the output format.
        /// </summary>
        public ReactiveCommand SP910ParaSaveCommand
        {
            get => sp910ParaSaveCommand;
            set
            {
                if (Equals(sp910ParaSaveCommand, value))
                    return;
                sp910ParaSaveCommand = value;
                RaisePropertyChanged(nameof(SP910ParaSaveCommand));
            }
        }
        #region WorkStatus
        /// <summary>
        /// Text describing the device's working state; like the other string properties, it
        /// notifies only when the ordinal value changes.
        /// </summary>
        public string WorkStatus
        {
            get => workStatus;
            set
            {
                if (string.Equals(workStatus, value))
                    return;
                workStatus = value;
                RaisePropertyChanged(nameof(WorkStatus));
            }
        }

        public ReactiveCommand SetWorkStatusCommand
        {
            get => setWorkStatusCommand;
            set
            {
                if (Equals(setWorkStatusCommand, value))
                    return;
                setWorkStatusCommand = value;
                RaisePropertyChanged(nameof(SetWorkStatusCommand));
            }
        }

        public ReactiveCommand GetWorkStatusCommand
        {
            get => getWorkStatusCommand;
            set
            {
                if (Equals(getWorkStatusCommand, value))
                    return;
                getWorkStatusCommand = value;
                RaisePropertyChanged(nameof(GetWorkStatusCommand));
            }
        }

        /// <summary>
        /// The China and foreign parameter commands are separate instances with separate backing
        /// fields, so each can be replaced on its own without touching the other.
        /// </summary>
        public ReactiveCommand SetChinaParaCommand
        {
            get => setChinaParaCommand;
            set
            {
                if (Equals(setChinaParaCommand, value))
                    return;
                setChinaParaCommand = value;
                RaisePropertyChanged(nameof(SetChinaParaCommand));
            }
        }

        public ReactiveCommand SetForeignParaCommand
        {
            get => setForeignParaCommand;
            set
            {
                if (Equals(setForeignParaCommand, value))
                    return;
                setForeignParaCommand = value;
                RaisePropertyChanged(nameof(SetForeignParaCommand));
            }
        }
        #endregion

        #region SP910 System Parameters

        /// <summary>
        /// System-parameter commands, one per device setting; each setter is independent, so
        /// replacing one command never notifies for another.
        /// </summary>
        public ReactiveCommand SysSetSerialCommand
        {
            get => sysSetSerialCommand;
            set
            {
                if (Equals(sysSetSerialCommand, value))
                    return;
                sysSetSerialCommand = value;
                RaisePropertyChanged(nameof(SysSetSerialCommand));
            }
        }

        public ReactiveCommand SysSetHardVersionCommand
        {
            get => sysSetHardVersionCommand;
            set
            {
                if (Equals(sysSetHardVersionCommand, value))
                    return;
                sysSetHardVersionCommand = value;
                RaisePropertyChanged(nameof(SysSetHardVersionCommand));
            }
        }

        public ReactiveCommand SysSetDeviceNameCommand
        {
            get => sysSetDeviceNameCommand;
            set
            {
                if (Equals(sysSetDeviceNameCommand, value))
                    return;
                sysSetDeviceNameCommand = value;
                RaisePropertyChanged(nameof(SysSetDeviceNameCommand));
            }
        }

        public ReactiveCommand SysSetBrareliaFlagCommand
        {
            get => sysSetBrareliaFlagCommand;
            set
            {
                if (Equals(sysSetBrareliaFlagCommand, value))
                    return;
                sysSetBrareliaFlagCommand = value;
                RaisePropertyChanged(nameof(SysSetBrareliaFlagCommand));
            }
        }

        public ReactiveCommand SysSetScreenOffTimeCommand
        {
            get => sysSetScreenOffTimeCommand;
            set
            {
                if (Equals(sysSetScreenOffTimeCommand, value))
                    return;
                sysSetScreenOffTimeCommand = value;
                RaisePropertyChanged(nameof(SysSetScreenOffTimeCommand));
            }
        }

        public ReactiveCommand SysSetPowerOffTimeCommand
        {
            get => sysSetPowerOffTimeCommand;
            set
            {
                if (Equals(sysSetPowerOffTimeCommand, value))
                    return;
                sysSetPowerOffTimeCommand = value;
                RaisePropertyChanged(nameof(SysSetPowerOffTimeCommand));
            }
        }

        public ReactiveCommand SysSetPNCommand
        {
            get => sysSetPNCommand;
            set
            {
                if (Equals(sysSetPNCommand, value))
                    return;
                sysSetPNCommand = value;
                RaisePropertyChanged(nameof(SysSetPNCommand));
            }
        }

        /// <summary>
        /// Read command for the system parameters; it is stored and notified the same way as the
        /// set commands.
        /// </summary>
        public ReactiveCommand SysReadCommand
        {
            get => sysReadCommand;
            set
            {
                if (Equals(sysReadCommand, value))
                    return;
                sysReadCommand = value;
                RaisePropertyChanged(nameof(SysReadCommand));
            }
        }

        /// <summary>
        /// The factory-default command follows the same equality check, so reassigning the same
        /// instance does not refresh its binding.
        /// </summary>
        public ReactiveCommand SysFactoryDefaultCommand
        {
            get => sysFactoryDefaultCommand;
            set
            {
                if (Equals(sysFactoryDefaultCommand, value))
                    return;
                sysFactoryDefaultCommand = value;
                RaisePropertyChanged(nameof(SysFactoryDefaultCommand));
            }
        }

        public ReactiveCommand SysSetSP910Command
        {
            get => sysSetSP910Command;
            set
            {
                if (Equals(sysSetSP910Command, value))
                    return;
                sysSetSP910Command = value;
                RaisePropertyChanged(nameof(SysSetSP910Command));
            }
        }


        /// <summary>
        /// The block-bodied getter behaves the same as the expression-bodied ones above; only the
        /// returned field differs.
        /// </summary>
        public ReactiveCommand SysSetSP910CTCommand
        {
            get
            {
                return sysSetSP910CTCommand;
            }
            set
            {
                if (Equals(sysSetSP910CTCommand, value))
                    return;
                sysSetSP910CTCommand = value;
                RaisePropertyChanged(nameof(SysSetSP910CTCommand));
            }
        }

        public ReactiveCommand SysSetSP910DRASANIXCommand
        {
            get
            {
                return sysSetSP910DRASANIXCommand;
            }
            set
            {
                if (Equals(sysSetSP910DRASANIXCommand, value))
                    return;
                sysSetSP910DRASANIXCommand = value;
                RaisePropertyChanged(nameof(SysSetSP910DRASANIXCommand));
            }
        }
        

        public ReactiveCommand SysSetSP910CRESTCommand
        {
            get
            {
                return sysSetSP910CRESTCommand;
            }
            set
            {
                if (Equals(sysSetSP910CRESTCommand, value))
                    return;
                sysSetSP910CRESTCommand = value;
                RaisePropertyChanged(nameof(SysSetSP910CRESTCommand));
            }
        }


        public ReactiveCommand SysSetSP910USCommand
        {
            get
            {
                return sysSetSP910USCommand;
            }
            set
            {
                if (Equals(sysSetSP910USCommand, value))
                    return;
                sysSetSP910USCommand = value;
                RaisePropertyChanged(nameof(SysSetSP910USCommand));
            }
        }

        public ReactiveCommand SysSetDeviceTypeCommand
        {
            get
            {
                return sysSetDeviceTypeCommand;
            }
            set
            {
                if (Equals(sysSetDeviceTypeCommand, value))
                    return;
                sysSetDeviceTypeCommand = value;
                RaisePropertyChanged(nameof(SysSetDeviceTypeCommand));
            }
        }

        #endregion

        #region SP910

        /// <summary>
        /// Product number stored as `uint`; `SP910ParameterSave` copies it into the `PN` field of
        /// the export record.
        /// </summary>
        public uint SysProductNumber
        {
            get { return sysProductNumber; }
            set
            {
                if (sysProductNumber == value)
                    return;
                sysProductNumber = value;
                RaisePropertyChanged(nameof(SysProductNumber));
            }
        }

        /// <summary>
        /// Device name text; its current value is copied into the export record's `SysDeviceName`.
        /// </summary>
        public string SysDeviceName
        {
            get { return sysDeviceName; }
            set
            {
                if (string.Equals(sysDeviceName, value))
                    return;
                sysDeviceName = value;
                RaisePropertyChanged(nameof(SysDeviceName));
            }
        }

        /// <summary>
        /// Serial number text that becomes the export record's `SN`.
        /// </summary>
        public string SysSerial
        {
            get { return sysSerial; }
            set
            {
                if (string.Equals(sysSerial, value))
                    return;
                sysSerial = value;
                RaisePropertyChanged(nameof(SysSerial));
            }
        }

        public string SysHardVersion
        {
            get { return sysHardVersion; }
            set
            {
                if (string.Equals(sysHardVersion, value))
                    return;
                sysHardVersion = value;
                RaisePropertyChanged(nameof(SysHardVersion));
            }
        }

        /// <summary>
        /// Software version string, exported unchanged as `SysSoftVersion`.
        /// </summary>
        public string SysSoftVersion
        {
            get { return sysSoftVersion; }
            set
            {
                if (string.Equals(sysSoftVersion, value))
                    return;
                sysSoftVersion = value;
                RaisePropertyChanged(nameof(SysSoftVersion));
            }
        }

        /// <summary>
        /// The raw type code and `SysDeviceTypeIndex` below have separate backing fields; setting
        /// one here does not update or notify the other.
        /// </summary>
        public ushort SysDeviceType
        {
            get { return sysDeviceType; }
            set
            {
                if (sysDeviceType == value)
                    return;
                sysDeviceType = value;
                RaisePropertyChanged(nameof(SysDeviceType));
            }
        }

        /// <summary>
        /// Selection index kept as an `int`, distinct from the `ushort` type code above; nothing in
        /// this class converts between them.
        /// </summary>
        public int SysDeviceTypeIndex
        {
            get { return sysDeviceTypeIndex; }
            set
            {
                if (sysDeviceTypeIndex == value)
                    return;
                sysDeviceTypeIndex = value;
                RaisePropertyChanged(nameof(SysDeviceTypeIndex));
            }
        }

        public string SysParaVersion
        {
            get { return sysParaVersion; }
            set
            {
                if (string.Equals(sysParaVersion, value))
                    return;
                sysParaVersion = value;
                RaisePropertyChanged(nameof(SysParaVersion));
            }
        }

        /// <summary>
        /// Screen-off time as a `ushort`, so the value range is 0 to 65535; `SP910ParameterSave`
        /// exports it as `ScreenOffTime`.
        /// </summary>
        public ushort SysScreenOffTime
        {
            get { return sysScreenOffTime; }
            set
            {
                if (sysScreenOffTime == value)
                    return;
                sysScreenOffTime = value;
                RaisePropertyChanged(nameof(SysScreenOffTime));
            }
        }

        /// <summary>
        /// Power-off time, also a `ushort` (0 to 65535), exported as `PowerOffTime`.
        /// </summary>
        public ushort SysPowerOffTime
        {
            get { return sysPowerOffTime; }
            set
            {
                if (sysPowerOffTime == value)
                    return;
                sysPowerOffTime = value;
                RaisePropertyChanged(nameof(SysPowerOffTime));
            }
        }

        /// <summary>
        /// Menu label strings follow; each notifies only when its ordinal text changes.
        /// </summary>
        public string DeskMenuPtsaName
        {
            get { return deskMenuPtsaName; }
            set
            {
                if (string.Equals(deskMenuPtsaName, value))
                    return;
                deskMenuPtsaName = value;
                RaisePropertyChanged(nameof(DeskMenuPtsaName));
            }
        }

        public string DeskMenuFlcnName
        {
            get { return deskMenuFlcnName; }
            set
            {
                if (string.Equals(deskMenuFlcnName, value))
                    return;
                deskMenuFlcnName = value;
                RaisePropertyChanged(nameof(DeskMenuFlcnName));
            }
        }

        public string DeskMenuColorName
        {
            get { return deskMenuColorName; }
            set
            {
                if (string.Equals(deskMenuColorName, value))
                    return;
                deskMenuColorName = value;
                RaisePropertyChanged(nameof(DeskMenuColorName));
            }
        }

        public string DeskMenuTurbName
        {
            get { return deskMenuTurbName; }
            set
            {
                if (string.Equals(deskMenuTurbName, value))
                    return;
                deskMenuTurbName = value;
                RaisePropertyChanged(nameof(DeskMenuTurbName));
            }
        }

        public string DeskMenuPowerName
        {
            get { return deskMenuPowerName; }
            set
            {
                if (string.Equals(deskMenuPowerName, value))
                    return;
                deskMenuPowerName = value;
                RaisePropertyChanged(nameof(DeskMenuPowerName));
            }
        }

        public string DeskMenuAbsbName
        {
            get { return deskMenuAbsbName; }
            set
            {
                if (string.Equals(deskMenuAbsbName, value))
                    return;
                deskMenuAbsbName = value;
                RaisePropertyChanged(nameof(DeskMenuAbsbName));
            }
        }

        public string DeskMenuCalName
        {
            get { return deskMenuCalName; }
            set
            {
                if (string.Equals(deskMenuCalName, value))
                    return;
                deskMenuCalName = value;
                RaisePropertyChanged(nameof(DeskMenuCalName));
            }
        }

        public string DeskMenuSysName
        {
            get { return deskMenuSysName; }
            set
            {
                if (string.Equals(deskMenuSysName, value))
                    return;
                deskMenuSysName = value;
                RaisePropertyChanged(nameof(DeskMenuSysName));
            }
        }

        #region Colorimetry Functions

        /// <summary>
        /// Starts the automatic LED current routine, polls the system parameters until the run
        /// status shows 0 or 1 or the time budget runs out, then reads the routine's result word.
        /// </summary>
        public async Task ColorAutoCurrent()
        {
            // When the start request returns false, nothing is polled or read and only the start
            // failure is logged.
            if (await _sfcMaster.ColorimetryAutoCurrent())
            {
                Message = Message + "\r\n" + "Start Colorimetry AutoCurrent success!";

                // Counter of elapsed waiting time in milliseconds; it counts only the delays, not
                // the time each parameter request takes.
                int timcout = 0;
                Message = Message + "\r\n" + "Waiting...";
                // With the 20000 ms budget and 2000 ms steps, the loop polls at most ten times
                // (counter 0, 2000, …, 18000) before giving up.
                while (timcout < 20000)
                {
                    var paras = await _sfcMaster.GetSystemParametersAsync();
                    // A null parameter reply is not treated as failure; the loop simply waits and
                    // polls again.
                    if (paras != null)
                    {
                        // Run status 0 or 1 ends the wait early; any other status keeps the loop
                        // waiting.
                        if ((paras.RunStatus == 0) || (paras.RunStatus == 1))
                        {
                            break;
                        }
                    }
                    await Task.Delay(2000);
                    timcout += 2000;
                }

               // The result is read whether the loop ended on a matching status or on the time
               // budget.
               var data=await _sfcMaster.ColorimetryReadAutoCurrentResult();

                if (data != null)
                {
                    // A result word of 0 means success; the LED information is then refreshed
                    // through `GetColorimetryLedInfo` before success is logged.
                    if (data[0] == 0)
                    {
                        await GetColorimetryLedInfo();
                        Message = Message + "\r\n" + "Colorimetry AutoCurrent success!";
                    }
                    else
                    {
                        // For a nonzero word, the low byte holds the error kind and the high byte
                        // holds the LED number. Example: 0x0301 has low byte 1 and high byte 3,
                        // giving "LED 3 too low!".
                        if ((data[0] & 0x00FF) == 0x0001)
                        {
                            Message = Message + "\r\n" + "LED " + (data[0] >> 8).ToString() + " too low!";
                        }
                        else if ((data[0] & 0x00FF) == 0x0002)
                        {
                            Message = Message + "\r\n" + "LED " + (data[0] >> 8).ToString() + " too high!";
                        }
                        // Any other low byte adds no LED detail, but every nonzero word still ends
                        // with the failure line.
                        Message = Message + "\r\n" + "Colorimetry AutoCurrent failed!";
                    }
                }
                else
                {
                    Message = Message + "\r\n" + "Colorimetry AutoCurrent failed!";
                }
            }
            else
            {
                Message = Message + "\r\n" + "Start Colorimetry AutoCurrent failed!";
            }
        }

        /// <summary>
        /// Sends the current `ColorCurMethodID` to the device and logs whether the write was
        /// accepted.
        /// </summary>
        public async Task SetColorCurMethod()
        {
            Message = Message + "\r\n" + "Set current method...";
            if (await _sfcMaster.ColorimetrySetCurMethod(ColorCurMethodID))
            {
                Message = Message + "\r\n" + "Set current method success!";
            }
            else
            {
                Message = Message + "\r\n" + "Set current method failed!";
            }
        }

        /// <summary>
        /// Runs a zero on the current method. Element 0 of the reply is the status, and elements 1
        /// and 2 are printed raw as the dark and AD readings.
        /// </summary>
        public async Task ColorZeroCurMethod()
        {
            var paras = await _sfcMaster.ColorZeroCurMethod();

            if (paras != null)
            {
                // Only a status of exactly 0 counts as success; any other value skips the readings
                // entirely.
                if (paras[0] == 0)
                {
                    Message = Message + "\r\n" + "Colorimetry zero success!";
                    Message = Message + "\r\n" + "Dark: " + paras[1].ToString() + ", AD: " + paras[2].ToString();
                }
                else
                {
                    Message = Message + "\r\n" + "Colorimetry zero failed!";
                }
            }
            else
            {
                Message = Message + "\r\n" + "Colorimetry zero failed!";
            }
        }

        /// <summary>
        /// Measures with the current method. The reply carries the status, the dark and AD
        /// readings, and then two floats in registers 3–4 and 5–6.
        /// </summary>
        public async Task ColorMeasureCurMethod()
        {
            var paras = await _sfcMaster.ColoremetryReadCurMethod();

            if (paras != null)
            {
                if (paras[0] == 0)
                {
                    Message = Message + "\r\n" + "Colorimetry measure success!";
                    Message = Message + "\r\n" + "Dark: " + paras[1].ToString() + ", AD: " + paras[2].ToString();
                    // `GetSingle` takes the high-order word first, so the higher index is passed
                    // first. Example: `paras[3]` = 0x0000 and `paras[4]` = 0x3F80 form 0x3F800000,
                    // which is 1.0f.
                    var abs = ModbusUtility.GetSingle(paras[4], paras[3]);
                    // The measured value uses the same word order, with `paras[6]` as the high
                    // word and `paras[5]` as the low word.
                    var val=ModbusUtility.GetSingle(paras[6], paras[5]);
                    Message = Message + "\r\n" + "abs: " + abs.ToString()+", Value: "+val.ToString();
                }
                else
                {
                    Message = Message + "\r\n" + "Colorimetry measure failed!";
                }
            }
            else
            {
                Message = Message + "\r\n" + "Colorimetry measure failed!";
            }
        }


        /// <summary>
        /// Calibrates the blank through `ColorCalBlack`; on status 0 the DP2 value is rebuilt from
        /// registers 1 (low) and 2 (high).
        /// </summary>
        public async Task ColorCalBlank()
        {
            var paras = await _sfcMaster.ColorCalBlack();

            if (paras != null)
            {
                if (paras[0] == 0)
                {
                    Message = Message + "\r\n" + "Colorimetry calibrate blank success!";
                    var dp2 = ModbusUtility.GetSingle(paras[2], paras[1]);
                    Message = Message + "\r\n" + "DP2: " + dp2.ToString();
                }
                else
                {
                    Message = Message + "\r\n" + "Colorimetry calibrate blank failed!";
                }
            }
            else
            {
                Message = Message + "\r\n" + "Colorimetry calibrate blank failed!";
            }
        }

        /// <summary>
        /// Writes `ColorCalSampleValue` to the device as the sample value used by the slope
        /// calibration; only a true/false outcome is reported.
        /// </summary>
        public async Task ColorSetSample()
        {
            if (await _sfcMaster.ColorCalSetSample(ColorCalSampleValue))
            {
                Message = Message + "\r\n" + "Colorimetry set sample value success!";
            }
            else
            {
                Message = Message + "\r\n" + "Colorimetry set sample value failed!";
            }
        }

        /// <summary>
        /// Calibrates the slope; on status 0 the DP1 value is rebuilt from registers 1 (low) and 2
        /// (high), the same order used for the blank.
        /// </summary>
        public async Task ColorCalSlope()
        {
            var paras = await _sfcMaster.ColorCalSlope();

            if (paras != null)
            {
                if (paras[0] == 0)
                {
                    Message = Message + "\r\n" + "Colorimetry calibrate slope success!";
                    var dp1 = ModbusUtility.GetSingle(paras[2], paras[1]);
                    Message = Message + "\r\n" + "DP1: " + dp1.ToString();
                }
                else
                {
                    Message = Message + "\r\n" + "Colorimetry calibrate slope failed!";
                }
            }
            else
            {
                Message = Message + "\r\n" + "Colorimetry calibrate slope failed!";
            }
        }

        /// <summary>
        /// Restores the default calibration and prints both coefficients the device returns.
        /// </summary>
        public async Task ColorCalResumeDefault()
        {
            var paras = await _sfcMaster.ColorCalResumeDefault();

            if (paras != null)
            {
                if (paras[0] == 0)
                {
                    Message = Message + "\r\n" + "Colorimetry resume default success!";
                    // DP1 comes from registers 1–2 and DP2 from registers 3–4, each pair passed to
                    // `GetSingle` as high word then low word.
                    var dp1 = ModbusUtility.GetSingle(paras[2], paras[1]);
                    Message = Message + "\r\n" + "DP1: " + dp1.ToString();
                    var dp2 = ModbusUtility.GetSingle(paras[4], paras[3]);
                    Message = Message + "\r\n" + "DP2: " + dp2.ToString();
                }
                else
                {
                    Message = Message + "\r\n" + "Colorimetry resume default failed!";
                }
            }
            else
            {
                Message = Message + "\r\n" + "Colorimetry resume default failed!";
            }
        }

        #endregion
        #endregion
        #endregion

        /// <summary>
        /// Builds a complete parameter record from the view model's current values and writes it
        /// out. Only the style "excel" performs a write; every other style ends in the failure
        /// message.
        /// </summary>
        public async Task SP910ParameterSave(string style)
        {
            CsvSP910Para sp910para = new CsvSP910Para();
            // The default colorimetry method list is loaded only when empty; a list that already
            // holds entries is not refreshed before export.
            if (ColorimetryDefaultMethodList.Count <= 0)
            {
               await GetColorDefaultMethod();
            }
            // The double-wavelength method list is loaded only when empty, in the same way.
            if(ColorDoubleMethodList.Count<=0) {
                await GetDColorMethod();
            }

            Message = Message + "\r\n" + "Start save parameters...";
            // The short delay yields before the copying starts; it adds no data to the record.
            await Task.Delay(10);
            sp910para.PN = SysProductNumber;
            sp910para.SN = SysSerial;
            // The MAC address is read straight from `_sfcMaster`, not from a bound property, so it
            // reflects whatever the master last stored.
            sp910para.MAC = _sfcMaster.macAddress;
            // Local time in a 24-hour format with no time-zone part, so records written in
            // different zones cannot be ordered by this field alone.
            sp910para.time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            sp910para.SysDeviceName = SysDeviceName;
            sp910para.SysHardVersion = SysHardVersion;
            sp910para.SysSoftVersion = SysSoftVersion;
            sp910para.PowerOffTime = SysPowerOffTime;
            sp910para.ScreenOffTime = SysScreenOffTime;
            var tmp = SubFuncCode.ModbusRtuSfcMaster.SysBrareliaFlag;
            // The flag is exported as the label "CT" when it matches SysBrareliaFlag. Any other
            // value becomes "NonCT".
            sp910para.SysIsBrarelia = SysIsBrarelia == (tmp) ? "CT" : "NonCT";

            // PTSA values are copied field by field. Each LED gets its number, current and
            // photodiode number, followed by the range limits and the auto-current bounds for each
            // channel.
            sp910para.Ptsa.Slope = PtsaSlope;
            sp910para.Ptsa.T1 = PtsaT1;
            sp910para.Ptsa.T2 = PtsaT2;
            sp910para.Ptsa.T365Di = PtsaT365Di;
            sp910para.Ptsa.S365Di = PtsaS365Di;
            sp910para.Ptsa.T420Di = PtsaT420Di;
            sp910para.Ptsa.S420Di = PtsaS420Di;
            sp910para.Ptsa.T365LedNum = PtsaLedt365Num;
            sp910para.Ptsa.T365LedCurrent = PtsacT365;
            sp910para.Ptsa.T365LedPdNum = PtsaLedt365PdNum;
            sp910para.Ptsa.S365LedNum = PtsaLeds365Num;
            sp910para.Ptsa.S365LedCurrent = PtsacS365;
            sp910para.Ptsa.S365LedPdNum = PtsaLeds365PdNum;
            sp910para.Ptsa.T420LedNum = PtsaLedt420Num;
            sp910para.Ptsa.T420LedCurrent = PtsacT420;
            sp910para.Ptsa.T420LedPdNum = PtsaLedt420PdNum;
            sp910para.Ptsa.S420LedNum = PtsaLeds420Num;
            sp910para.Ptsa.S420LedCurrent = PtsacS420;
            sp910para.Ptsa.S420LedPdNum = PtsaLeds420PdNum;
            sp910para.Ptsa.MinRange = PtsaMinValue;
            sp910para.Ptsa.MaxRange = PtsaMaxValue;
            sp910para.Ptsa.ColorLimit = PtsaColorLimit;
            sp910para.Ptsa.TurbLimit = PtsaTurbLimit;
            sp910para.Ptsa.SProductName = PtsaProductName;
            sp910para.Ptsa.ProductFactor = PtsaProductFactor;
            sp910para.Ptsa.T365AutoCurrentMin = PtsaT365AutoCurrentMin;
            sp910para.Ptsa.T365AutoCurrentMax = PtsaT365AutoCurrentMax;
            sp910para.Ptsa.S365AutoCurrentMin = PtsaS365AutoCurrentMin;
            sp910para.Ptsa.S365AutoCurrentMax = PtsaS365AutoCurrentMax;
            sp910para.Ptsa.T420AutoCurrentMin = PtsaT420AutoCurrentMin;
            sp910para.Ptsa.T420AutoCurrentMax = PtsaT420AutoCurrentMax;
            sp910para.Ptsa.S420AutoCurrentMin = PtsaS420AutoCurrentMin;
            sp910para.Ptsa.S420AutoCurrentMax = PtsaS420AutoCurrentMax;

            // The first fluorescein group holds the low and mid range settings, plus the shared
            // LED, photodiode, range, name and factor values.
            sp910para.Flcn1.SlopeLow = FluoresceinSlopeLow;
            sp910para.Flcn1.OffsetLow = FluoresceinOffsetLow;
            sp910para.Flcn1.S470DiLow = Fluoresceins470DiLow;
            sp910para.Flcn1.LedNum = FluoresceinLedNum;
            sp910para.Flcn1.PdNum = FluoresceinPdNum;
            sp910para.Flcn1.Cs470Low = FluoresceincS470Low;
            sp910para.Flcn1.Min = FluoresceinMin;
            sp910para.Flcn1.Max = FluoresceinMax;
            // The name is converted into a character array sized by the length of the `Name` array
            // that the new record already holds, so that array must exist before this line. The
            // plain string is also kept in `SName`.
            sp910para.Flcn1.Name = ModbusUtility.ConvertStringToChar(FluoresceinProductName, sp910para.Flcn1.Name.Length);
            sp910para.Flcn1.SName = FluoresceinProductName;
            sp910para.Flcn1.Factor = FluoresceinFactor;
            sp910para.Flcn1.AutoMinLow = FluoresceinAutoMinLow;
            sp910para.Flcn1.AutoMaxLow = FluoresceinAutoMaxLow;
            sp910para.Flcn1.SlopeMid = FluoresceinSlopeMid;
            sp910para.Flcn1.OffsetMid = FluoresceinOffsetMid;
            sp910para.Flcn1.Cs470Mid = FluoresceincS470Mid;
            sp910para.Flcn1.S470DiMid = Fluoresceins470DiMid;

            // The second fluorescein group holds the high range settings, the three change limits,
            // and the mid and high auto-current bounds.
            sp910para.Flcn2.Cs470High = FluoresceincS470High;
            sp910para.Flcn2.S470DiHigh = Fluoresceins470DiHigh;
            sp910para.Flcn2.SlopeHigh = FluoresceinSlopeHigh;
            sp910para.Flcn2.OffsetHigh = FluoresceinOffsetHigh;
            sp910para.Flcn2.ChangeLimitLow = FluoresceinChangeLimitLow;
            sp910para.Flcn2.ChangeLimitMid = FluoresceinChangeLimitMid;
            sp910para.Flcn2.ChangeLimitHigh = FluoresceinChangeLimitHigh;
            sp910para.Flcn2.AutoMinMid = FluoresceinAutoMinMid;
            sp910para.Flcn2.AutoMaxMid = FluoresceinAutoMaxMid;
            sp910para.Flcn2.AutoMinHigh = FluoresceinAutoMinHigh;
            sp910para.Flcn2.AutoMaxHigh = FluoresceinAutoMaxHigh;

            // Turbidity keeps separate low and high values for slope, offset, LED, photodiode,
            // current, calibration limit, auto bounds and DI.
            sp910para.Turb.SlopeLow = TurbiditySlopeLow;
            sp910para.Turb.OffsetLow = TurbidityOffsetLow;
            sp910para.Turb.SlopeHigh = TurbiditySlopeHigh;
            sp910para.Turb.OffsetHigh = TurbidityOffsetHigh;
            sp910para.Turb.Min = TurbidityMin;
            sp910para.Turb.Max = TurbidityMax;
            sp910para.Turb.ChangeLimit = TurbidityChangeLimit;
            sp910para.Turb.LedNumLow = TurbidityLedNumLow;
            sp910para.Turb.LedNumHigh = TurbidityLedNumHigh;
            sp910para.Turb.PdNumLow = TurbidityPdNumLow;
            sp910para.Turb.PdNumHigh = TurbidityPdNumHigh;
            sp910para.Turb.LedCurrentLow = TurbidityLedCurrentLow;
            sp910para.Turb.LedCurrentHigh = TurbidityLedCurrentHigh;
            sp910para.Turb.CalLimitLow = TurbidityCalLimitLow;
            sp910para.Turb.CalLimitHigh = TurbidityCalLimitHigh;
            sp910para.Turb.AutoMinLow = TurbidityAutoMinLow;
            sp910para.Turb.AutoMaxLow = TurbidityAutoMaxLow;
            sp910para.Turb.AutoMinHigh = TurbidityAutoMinHigh;
            sp910para.Turb.AutoMaxHigh = TurbidityAutoMaxHigh;
            sp910para.Turb.DiLow = TurbidityDiLow;
            sp910para.Turb.DiHigh = TurbidityDiHigh;

            // LED auto-current, current and LED-to-PD mapping are taken only from
            // `ColorimetryPara1`.
            sp910para.ColorLedAutoCurrent = ColorimetryPara1.LedAutoCurrent;
            sp910para.ColorLedCurrent = ColorimetryPara1.LedCurrent;
            sp910para.ColorLedToPdMap = ColorimetryPara1.LedToPdMap;

            // The single-method count is the length of the first method array plus the `Num` of
            // the second block. Example: 8 plus 3 gives 11 entries.
            sp910para.Color1Num = ColorimetryPara1.ColorMethod.Length + ColorimetryPara2.Num;
            sp910para.Color1 = new SP910Method[sp910para.Color1Num];
            for (int i = 0; i < (sp910para.Color1Num); i++)
            {
                // Indices below the first array's length copy from `ColorimetryPara1`. Later
                // indices are shifted into `ColorimetryPara2`; with 8 first entries, index 9 reads
                // `ColorimetryPara2.ColorMethod[1]`.
                if (i < ColorimetryPara1.ColorMethod.Length)
                {
                    sp910para.Color1[i] = ColorimetryPara1.ColorMethod[i];
                }
                else
                {
                    // This index must stay below the second array's length, so
                    // `ColorimetryPara2.Num` may not exceed that array's size or the loop throws.
                    sp910para.Color1[i] = ColorimetryPara2.ColorMethod[i - ColorimetryPara1.ColorMethod.Length];
                }
            }
            // The count comes from `Num`, not from the array length. The array itself is assigned
            // by reference, so the record shares it with `DColorimetryPara3`.
            sp910para.Color2Num = DColorimetryPara3.Num;
            sp910para.Color2 = DColorimetryPara3.DColorMethod;

            bool ret = false;
            // The comparison is ordinal and case-sensitive, so "Excel" or an empty style writes
            // nothing and reports failure.
            if (style == "excel")
            {
                ret = ExcelSP910ParaSave(sp910para);
            }

            // The result comes only from `ExcelSP910ParaSave`'s return value; an unwritten record
            // is reported the same way as a failed write.
            if (!ret)
            {
                Message = Message + "\r\n" + "Parameters save failed!";
            }
            else
            {
                Message = Message + "\r\n" + "Parameters save success!";
            }
        }
        
    }
}
