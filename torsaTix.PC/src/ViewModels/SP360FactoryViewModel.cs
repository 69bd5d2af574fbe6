/*
 * Runs the factory tab for an SP360 device over Modbus RTU. Bound commands call an SP360-specific
 * master for work status, system parameters, power and screen off times and fluorescein
 * calibration, then copy the replies into properties that raise change notifications. Each device
 * call appends a line to Message, which builds up as a running log. OnLoaded reads work status,
 * system parameters and fluorescein parameters once, in that order, and SetFactoryDefault repeats
 * the same three reads after a successful reset. Fluorescein writes send whatever the properties
 * currently hold, and non-TCP devices also get a boot view model for firmware upgrade.
 */
namespace torsaTix.PC.ViewModels
{
    using torsaTix.Core;
    using System;
    using System.IO.Ports;
    using System.Reactive.Linq;
    using System.Reactive.Concurrency;
    using System.Windows;
    using torsaTix.Model;
    using torsaTix.Modbus;
    using ReactiveUI;
    using System.Reactive;
    using System.Threading.Tasks;


    public class SP360FactoryViewModel : ModbusDeviceTabViewModel
    {
        /// <summary>
        /// Typed view of the base class's ModbusRtuMaster, set once in the constructor and used by
        /// every device call in this class.
        /// </summary>
        SP360ModbusRtuMaster _sfcMaster;
        /// <summary>
        /// Backing field for BootViewModel; it stays null when the device is a TcpModbusRtuDevice,
        /// because only the other branch of the constructor assigns it.
        /// </summary>
        FileBootViewModel bootViewModel;
        /// <summary>
        /// Passes "Factory" as the first base constructor argument, along with the same device and
        /// product id.
        /// </summary>
        public SP360FactoryViewModel(ModbusRtuDevice modbusDevice, ProductId id)
            : base("Factory", modbusDevice, id)
        {
            // The as cast yields null when the base master isn't an SP360ModbusRtuMaster; the
            // constructor still completes, but each command then fails with a
            // NullReferenceException when it runs.
            _sfcMaster = ModbusRtuMaster as SP360ModbusRtuMaster;
            // Exact type comparison: a class derived from TcpModbusRtuDevice fails this test,
            // takes the else branch, and gets the upgrade area and a boot view model.
            if(modbusDevice.GetType() == typeof(TcpModbusRtuDevice))
            {
                // TCP connections hide the upgrade area, and no boot view model is created for
                // them.
                this.isSupportUprage = Visibility.Hidden;
            }
            else
            {
                this.isSupportUprage = Visibility.Visible;
                // The boot view model receives the same device and product id that this tab was
                // built with.
                BootViewModel = new SP400BootViewModel(modbusDevice, id);
                BootViewModel.Info = "App  Mode";
                BootViewModel.UpdateFirmwareViewModel.isUser = false;
            }
            // The selection arrives as the command parameter string: "1", "2" or "3" for low, mid
            // and high. int.Parse throws on a null or non-numeric string, and the command's
            // execution then fails with that exception.
            this.FluoresceinAutoCurrentCommand = ReactiveCommand.CreateFromTask<string>(async (selection) =>
            {
                int sel = int.Parse(selection);
                // Any parsed number, even one outside 1 to 3, is sent to the device before the
                // selection is checked below.
                string result = await _sfcMaster.FluoresceinAutoCurrent(sel);
                // The device's result text is appended after the level name; for a selection
                // outside 1 to 3, only a generic error line is logged and the result text isn't
                // shown.
                if (sel == 1)
                    Message += Environment.NewLine + "Fluorescein low auto current " + result;
                else if (sel == 2)
                    Message += Environment.NewLine + "Fluorescein mid auto current " + result;
                else if (sel == 3)
                    Message += Environment.NewLine + "Fluorescein high auto current " + result;
                else
                    Message += Environment.NewLine + "Unknow error";

                // Exact, case-sensitive match on "Success!". On success the fluorescein parameters
                // are read back, so the new current for the chosen level reaches its Current
                // property; any other reply leaves all properties as they were.
                if (result == "Success!")
                    await GetFluoresceinParameters();
                else
                    return;
            });
            // Uses the same numeric selection as the auto current command, but here any value
            // other than 1 or 2, including 0 or 7, is treated as high.
            this.FluoresceinReadAdCommand = ReactiveCommand.CreateFromTask<string>(async (selection) =>
            {
                int sel = int.Parse(selection);
                var result = await _sfcMaster.FluoresceinReadAd(sel);

                // A null reply means the read failed; otherwise result[0] and result[1] are
                // printed under the dark and AD column headers.
                if (result != null)
                {
                    if (sel == 1)
                        Message += Environment.NewLine + "Read fluorescein Low AD success!";
                    else if (sel == 2)
                        Message += Environment.NewLine + "Read fluorescein Mid AD success!";
                    else
                        Message += Environment.NewLine + "Read fluorescein High AD success!";

                    Message += Environment.NewLine + "dark\tAD\tCurrent";
                    // The current column comes from the FluoresceinCurrentN property, not from
                    // this read, so it shows whatever the last parameter read or user edit left
                    // there. For example, selection 2 after a read that returned cS470[1] = 120
                    // prints 120 in the third column.
                    ushort current;
                    if (sel == 1)
                        current = FluoresceinCurrent1;
                    else if (sel == 2)
                        current = FluoresceinCurrent2;
                    else
                        current = FluoresceinCurrent3;
                    Message += Environment.NewLine + result[0].ToString() + "\t" + result[1].ToString() + "\t" + current.ToString();
                }
                else
                {
                    // On failure, no dark, AD or current line is written.
                    if (sel == 1)
                        Message += Environment.NewLine + "Read fluorescein Low AD failed!";
                    else if (sel == 2)
                        Message += Environment.NewLine + "Read fluorescein Mid AD failed!";
                    else
                        Message += Environment.NewLine + "Read fluorescein High AD failed!";
                }
            });
            // These commands wrap the public methods below, so the view and OnLoaded run the same
            // code paths.
            this.FluoresceinReadCommand = ReactiveCommand.CreateFromTask(GetFluoresceinParameters);
            this.FluoresceinWriteCommand = ReactiveCommand.CreateFromTask(SetFluoresceinParameters);
            // SetWorkStatus receives the command parameter string unchanged, for example
            // "factory".
            this.SetWorkStatusCommand = ReactiveCommand.CreateFromTask<string>(SetWorkStatus);
            this.GetWorkStatusCommand = ReactiveCommand.CreateFromTask(GetWorkStatus);
            this.SysSetSerialCommand = ReactiveCommand.CreateFromTask(SetSystemSerial);
            this.SysReadCommand = ReactiveCommand.CreateFromTask(GetSystemParameters);
            this.SysFactoryDefaultCommand = ReactiveCommand.CreateFromTask(SetFactoryDefault);
            // Sends the current PowerOffTime value; the reply is logged, but the property isn't
            // read back from the device.
            this.SetPowerOffTimeCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                string result = await _sfcMaster.SetPowerOffTimeAsync(this.PowerOffTime);
                Message += Environment.NewLine +"Set power off time " + result;
            });
            // Same pattern for ScreenOffTime: the reply text is logged and the property keeps the
            // value that was sent.
            this.SetScreenOffTimeCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                string result = await _sfcMaster.SetScreenOffTimeAsync(this.ScreenOffTime);
                Message += Environment.NewLine + "Set screen off time " + result;
            });
        }

        /// <summary>
        /// Raises a change notification only when a different instance is assigned.
        /// </summary>
        public FileBootViewModel BootViewModel
        {
            get { return bootViewModel; }
            set
            {
                if (object.Equals(bootViewModel, value))
                {
                    return;
                }
                bootViewModel = value;
                this.RaisePropertyChanged(PropertyNames.BootViewModel);
            }
        }

        #region Factory

        /// <summary>
        /// Guards OnLoaded so the initial reads run once per view model, even if the view is loaded
        /// again.
        /// </summary>
        private bool _loaded = false;
        /// <summary>
        /// Because this is async void, the caller can't await it or catch its failures, and an
        /// exception from a device call is raised on the captured synchronization context. _loaded
        /// is set before the first await, so a second call while the first is still running returns
        /// at once.
        /// </summary>
        public async void OnLoaded()
        {
            if (!_loaded)
            {
                _loaded = true;
                // ConfigureAwait(true) resumes on the captured UI context, so the property setters
                // in these reads raise their notifications there. The three reads run one after
                // another and never overlap on the device.
                await GetWorkStatus().ConfigureAwait(true);
                await GetSystemParameters().ConfigureAwait(true);
                await GetFluoresceinParameters().ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Set work status
        /// </summary>
        /// <returns></returns>
        public async Task SetWorkStatus(string selection)
        {
            // The selection string is passed to the master as it is.
            string result = await _sfcMaster.SetWorkStatus(selection);
            Message += Environment.NewLine + "Set " + selection + " work status " + result;
            // Only the exact reply "OK!" updates WorkStatus. "factory" maps to the factory label,
            // and any other selection string, even an unexpected one, maps to the user label. On
            // any other reply, WorkStatus keeps its previous text.
            if (result == "OK!")
            {
                if (selection == "factory")
                    WorkStatus = "Factory work status!";
                else
                    WorkStatus = "User work status!";
            }
            
        }

        /// <summary>
        /// Get work status
        /// </summary>
        /// <returns></returns>
        public async Task GetWorkStatus()
        {
            string result = await _sfcMaster.GetWorkStatus();
            // WorkStatus takes the reply text unchanged, whatever it says.
            WorkStatus = result;
            Message += Environment.NewLine + "Work status: " + result;
        }

        public async Task SetFactoryDefault()
        {
            string result = await _sfcMaster.ParamLoadFactoryDefault();
            // The reply is logged with a "!" appended here.
            Message += Environment.NewLine + "Factory Default " + result + "!";
            // Compared exactly and case-sensitively with lowercase "success". Only then are all
            // three groups reread in the OnLoaded order, so the fields show the restored values.
            if (result == "success")
            {
                await GetWorkStatus().ConfigureAwait(true);
                await GetSystemParameters().ConfigureAwait(true);
                await GetFluoresceinParameters().ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Set device name
        /// </summary>
        /// <returns></returns>
        public async Task SetSystemDeviceName()
        {
            // Sends the current SysDeviceName text; a false reply is logged as a failure, and the
            // property keeps the text as typed.
            bool result = await _sfcMaster.SysSetDeviceName(this.SysDeviceName);
            if(result)
                Message += Environment.NewLine + "Set device name success!";
            else
                Message += Environment.NewLine + "Set device name failed!";
        }

        /// <summary>
        /// Set serial
        /// </summary>
        /// <returns></returns>
        public async Task SetSystemSerial()
        {
            // Sends SysSerial as it is currently bound; the text isn't trimmed or checked in this
            // method.
            bool result = await _sfcMaster.SysSetSerial(this.SysSerial);
            if(result)
                Message += Environment.NewLine +"Set serial success!";
            else
                Message += Environment.NewLine + "Set serial failed!";
        }

        /// <summary>
        /// Set hardversion
        /// </summary>
        /// <returns></returns>
        public async Task SetSystemHardversion()
        {
            // Sends SysHardVersion as bound; as with the other setters, only a success or failure
            // line is logged.
            bool result = await _sfcMaster.SysSetHardversion(this.SysHardVersion);
            if (result)
                Message += Environment.NewLine +"Set hardversion success!";
            else
                Message += Environment.NewLine + "Set hardversion failed!";
        }

        /// <summary>
        /// Get and Display parameters
        /// </summary>
        /// <returns></returns>
        public async Task GetSystemParameters()
        {
            // A null reply leaves every system field as it was and skips the power and screen off
            // reads.
            SysParameter result = await _sfcMaster.GetSystemParametersAsync();
            if (result == null)
            {
                Message += Environment.NewLine+"Read system parameter failed!";
                return;
            }
            Message += Environment.NewLine+"Read system parameter success!";
            // These four status values are plain fields, so assigning them raises no change
            // notification; only the properties assigned after them do.
            SysRunStatus = result.RunStatus;
            SysCommStatus = result.CommStatus;
            SysCalibStatus = result.CalibStatus;
            SysConfigStatus = result.ConfigStatus;
            SysProductNumber = result.ProductNumber;

            // Device strings arrive as char arrays, and each is cut at its first '\0'. For
            // example, {'S','P','\0','\0'} becomes "SP"; an array with no '\0' is kept whole.
            SysDeviceName = new string(result.DeviceName);
            int i = SysDeviceName.IndexOf('\0');
            if (i != -1)
            {
                SysDeviceName = SysDeviceName.Substring(0, i);
            }

            SysSerial = new string(result.Serial);
            i = SysSerial.IndexOf('\0');
            if (i != -1)
            {
                SysSerial = SysSerial.Substring(0, i);

            }
            SysHardVersion = new string(result.HardVersion);
            i = SysHardVersion.IndexOf('\0');
            if (i != -1)
            {
                SysHardVersion = SysHardVersion.Substring(0, i);
            }
            SysSoftVersion = new string(result.SoftVersion);
            i = SysSoftVersion.IndexOf('\0');
            if (i != -1)
            {
                SysSoftVersion = SysSoftVersion.Substring(0, i);
            }
            SysIsBrarelia = result.IsBrarelia;

            // Copies element by element into the existing SysRsv array, so the array instance
            // stays the same.
            for(int j = 0;j < result.Rsv.Length;j++)
                SysRsv[j] = result.Rsv[j];

            // Zero is treated as a failed read: PowerOffTime keeps its value and the screen off
            // time isn't requested. A device value of 0 therefore looks the same as a failure.
            ushort temp = await _sfcMaster.GetPowerOffTimeAsync();
            if (temp != 0)
            {
                PowerOffTime = temp;
                Message += Environment.NewLine+"Read power off time success!";
                temp = await _sfcMaster.GetScreenOffTimeAsync();
                // A zero screen off time is likewise skipped, but no failure message is logged for
                // it.
                if(temp != 0)
                {
                    ScreenOffTime = temp;
                    Message += Environment.NewLine + "Read screen off time success!";
                    temp = await _sfcMaster.GetScreenOffTimeAsync();
                }
            }
            else
            {
                Message += Environment.NewLine + "Read power off time failed!";
            }
        }

        /// <summary>
        /// Get fluorescein parameters
        /// </summary>
        /// <returns></returns>
        public async Task GetFluoresceinParameters()
        {
            // A null reply leaves all fluorescein fields unchanged.
            SP360FlcnParameter result = await _sfcMaster.GetFluoresceinParametersAsync();
            if (result == null)
            {
                Message += Environment.NewLine+"Read fluorescein parameter failed!";
                return;
            }
            Message += Environment.NewLine+"Read fluorescein parameter success!";
            // Array index i maps to property suffix i+1, so index 0 is the low level that
            // selection 1 uses in the commands. Each setter raises a notification only when its
            // value differs.
            FluoresceinSlope1 = result.slope[0];
            FluoresceinSlope2 = result.slope[1];
            FluoresceinSlope3 = result.slope[2];
            FluoresceinOffset1 = result.intercept[0];
            FluoresceinOffset2 = result.intercept[1];
            FluoresceinOffset3 = result.intercept[2];
            FluoresceinDi1 = result.s470di[0];
            FluoresceinDi2 = result.s470di[1];
            FluoresceinDi3 = result.s470di[2];
            FluoresceinCurrent1 = result.cS470[0];
            FluoresceinCurrent2 = result.cS470[1];
            FluoresceinCurrent3 = result.cS470[2];
            // AutoCurrentLimit holds a Min and a Max for each level; the view exposes them as six
            // separate properties.
            FluoresceinAutoCurrentLimitMin1 = result.AutoCurrentLimit[0].Min;
            FluoresceinAutoCurrentLimitMax1 = result.AutoCurrentLimit[0].Max;
            FluoresceinAutoCurrentLimitMin2 = result.AutoCurrentLimit[1].Min;
            FluoresceinAutoCurrentLimitMax2 = result.AutoCurrentLimit[1].Max;
            FluoresceinAutoCurrentLimitMin3 = result.AutoCurrentLimit[2].Min;
            FluoresceinAutoCurrentLimitMax3 = result.AutoCurrentLimit[2].Max;
            FluoresceinChangeLimit1 = result.ChangeLimit[0];
            FluoresceinChangeLimit2 = result.ChangeLimit[1];
            FluoresceinChangeLimit3 = result.ChangeLimit[2];
            // These three are single values, not per-level arrays.
            FluoresceinT365di = result.t365di;
            FluoresceinCt365 = result.ct365;
            FluoresceinCalSolution = result.CalSolution;
        }

        /// <summary>
        /// Set fluorescein parameters
        /// </summary>
        /// <returns></returns>
        public async Task SetFluoresceinParameters()
        {
            // Built fresh from the properties rather than from the last read, so every value the
            // view holds is sent; before any successful read, all of them are zero. The per-level
            // arrays must hold at least three entries after construction, or the indexing below
            // throws.
            SP360FlcnParameter param = new SP360FlcnParameter();
            param.slope[0] = FluoresceinSlope1;
            param.slope[1] = FluoresceinSlope2;
            param.slope[2] = FluoresceinSlope3;
            param.intercept[0] = FluoresceinOffset1;
            param.intercept[1] = FluoresceinOffset2;
            param.intercept[2] = FluoresceinOffset3;
            param.s470di[0] = FluoresceinDi1;
            param.s470di[1] = FluoresceinDi2;
            param.s470di[2] = FluoresceinDi3;
            param.cS470[0] = FluoresceinCurrent1;
            param.cS470[1] = FluoresceinCurrent2;
            param.cS470[2] = FluoresceinCurrent3;
            param.AutoCurrentLimit[0].Min = FluoresceinAutoCurrentLimitMin1;
            param.AutoCurrentLimit[0].Max = FluoresceinAutoCurrentLimitMax1;
            param.AutoCurrentLimit[1].Min = FluoresceinAutoCurrentLimitMin2;
            param.AutoCurrentLimit[1].Max = FluoresceinAutoCurrentLimitMax2;
            param.AutoCurrentLimit[2].Min = FluoresceinAutoCurrentLimitMin3;
            param.AutoCurrentLimit[2].Max = FluoresceinAutoCurrentLimitMax3;
            param.ChangeLimit[0] = FluoresceinChangeLimit1;
            param.ChangeLimit[1] = FluoresceinChangeLimit2;
            param.ChangeLimit[2] = FluoresceinChangeLimit3;
            param.t365di = FluoresceinT365di;
            param.ct365 = FluoresceinCt365;
            param.CalSolution = FluoresceinCalSolution;
            // A false reply is only logged. The properties keep their values either way, so a
            // repeated write sends the same set.
            bool result = await _sfcMaster.SetFluoresceinParametersAsync(param);
            if (!result)
                Message += Environment.NewLine + "Write Fluorescein parameters failed!";
            else
                Message += Environment.NewLine + "Write Fluorescein parameters success!";
            
        }

        #region UI Binding

        /// <summary>
        /// Each command property is assigned once in the constructor, and its setter notifies only
        /// when a different command instance is assigned.
        /// </summary>
        private ReactiveCommand sysSetSerialCommand;
        public ReactiveCommand SysSetSerialCommand
        {
            get { return sysSetSerialCommand; }
            set
            {
                if (object.Equals(sysSetSerialCommand, value))
                {
                    return;
                }
                sysSetSerialCommand = value;
                this.RaisePropertyChanged(PropertyNames.SysSetSerialCommand);
            }
        }
        private ReactiveCommand sysReadCommand;
        public ReactiveCommand SysReadCommand
        {
            get { return sysReadCommand; }
            set
            {
                if (object.Equals(sysReadCommand, value))
                {
                    return;
                }
                sysReadCommand = value;
                this.RaisePropertyChanged(PropertyNames.SysReadCommand);
            }
        }
        private ReactiveCommand sysFactoryDefaultCommand;
        public ReactiveCommand SysFactoryDefaultCommand
        {
            get { return sysFactoryDefaultCommand; }
            set
            {
                if (object.Equals(sysFactoryDefaultCommand, value))
                {
                    return;
                }
                sysFactoryDefaultCommand = value;
                this.RaisePropertyChanged(PropertyNames.SysFactoryDefaultCommand);
            }
        }
        private ReactiveCommand fluoresceinAutoCurrentCommand;
        public ReactiveCommand FluoresceinAutoCurrentCommand
        {
            get { return fluoresceinAutoCurrentCommand; }
            set
            {
                if (object.Equals(fluoresceinAutoCurrentCommand, value))
                {
                    return;
                }
                fluoresceinAutoCurrentCommand = value;
                this.RaisePropertyChanged(PropertyNames.FluoresceinAutoCurrentCommand);
            }
        }
        private ReactiveCommand fluoresceinReadCommand;
        public ReactiveCommand FluoresceinReadCommand
        {
            get { return fluoresceinReadCommand; }
            set
            {
                if (object.Equals(fluoresceinReadCommand, value))
                {
                    return;
                }
                fluoresceinReadCommand = value;
                this.RaisePropertyChanged(PropertyNames.FluoresceinReadCommand);
            }
        }
        private ReactiveCommand fluoresceinWriteCommand;
        public ReactiveCommand FluoresceinWriteCommand
        {
            get { return fluoresceinWriteCommand; }
            set
            {
                if (object.Equals(fluoresceinWriteCommand, value))
                {
                    return;
                }
                fluoresceinWriteCommand = value;
                this.RaisePropertyChanged(PropertyNames.FluoresceinWriteCommand);
            }
        }
        private ReactiveCommand fluoresceinReadAdCommand;
        public ReactiveCommand FluoresceinReadAdCommand
        {
            get { return fluoresceinReadAdCommand; }
            set
            {
                if (object.Equals(fluoresceinReadAdCommand, value))
                {
                    return;
                }
                fluoresceinReadAdCommand = value;
                this.RaisePropertyChanged(PropertyNames.FluoresceinReadAdCommand);
            }
        }
        private ReactiveCommand setWorkStatusCommand;
        public ReactiveCommand SetWorkStatusCommand
        {
            get { return setWorkStatusCommand; }
            set
            {
                if (object.Equals(setWorkStatusCommand, value))
                {
                    return;
                }
                setWorkStatusCommand = value;
                this.RaisePropertyChanged(PropertyNames.SetWorkStatusCommand);
            }
        }
        private ReactiveCommand getWorkStatusCommand;
        public ReactiveCommand GetWorkStatusCommand
        {
            get { return getWorkStatusCommand; }
            set
            {
                if (object.Equals(getWorkStatusCommand, value))
                {
                    return;
                }
                getWorkStatusCommand = value;
                this.RaisePropertyChanged(PropertyNames.GetWorkStatusCommand);
            }
        }
        private ReactiveCommand setPowerOffTimeCommand;
        public ReactiveCommand SetPowerOffTimeCommand
        {
            get { return setPowerOffTimeCommand; }
            set
            {
                if (object.Equals(setPowerOffTimeCommand, value))
                {
                    return;
                }
                setPowerOffTimeCommand = value;
                this.RaisePropertyChanged(PropertyNames.SetPowerOffTimeCommand);
            }
        }
        private ReactiveCommand setScreenOffTimeCommand;
        public ReactiveCommand SetScreenOffTimeCommand
        {
            get { return setScreenOffTimeCommand; }
            set
            {
                if (object.Equals(setScreenOffTimeCommand, value))
                {
                    return;
                }
                setScreenOffTimeCommand = value;
                this.RaisePropertyChanged(PropertyNames.SetScreenOffTimeCommand);
            }
        }

        // Sys Parameters
        public ushort SysRunStatus;
        public ushort SysCommStatus;
        public ushort SysCalibStatus;
        public ushort SysConfigStatus;
        uint sysProductNumber;
        /// <summary>
        /// Notifies only when the number changes, so rereading the same product number raises
        /// nothing.
        /// </summary>
        public uint SysProductNumber
        {
            get { return sysProductNumber; }
            set
            {
                if (sysProductNumber == value)
                    return;

                sysProductNumber = value;
                this.RaisePropertyChanged(PropertyNames.SysProductNumber);
            }
        }
        string sysDeviceName;
        public string SysDeviceName
        {
            get { return sysDeviceName; }
            set
            {
                // Ordinal comparison: a difference in case alone counts as a change and raises a
                // notification.
                if (string.Equals(sysDeviceName, value, StringComparison.Ordinal))
                {
                    return;
                }
                sysDeviceName = value;
                this.RaisePropertyChanged(PropertyNames.SysDeviceName);
            }
        }
        string sysSerial;
        public string SysSerial
        {
            get { return sysSerial; }
            set
            {
                if (string.Equals(sysSerial, value, StringComparison.Ordinal))
                {
                    return;
                }
                sysSerial = value;
                this.RaisePropertyChanged(PropertyNames.SysSerial);
            }
        }
        string sysHardVersion;
        public string SysHardVersion
        {
            get { return sysHardVersion; }
            set
            {
                if (string.Equals(sysHardVersion, value, StringComparison.Ordinal))
                {
                    return;
                }
                sysHardVersion = value;
                this.RaisePropertyChanged(PropertyNames.SysHardVersion);
            }
        }
        string sysSoftVersion;
        public string SysSoftVersion
        {
            get { return sysSoftVersion; }
            set
            {
                if (string.Equals(sysSoftVersion, value, StringComparison.Ordinal))
                {
                    return;
                }
                sysSoftVersion = value;
                this.RaisePropertyChanged(PropertyNames.SysSoftVersion);
            }
        }
        /// <summary>
        /// Fixed at seven entries and filled in place by GetSystemParameters.
        /// </summary>
        public ushort[] SysRsv = new ushort[7];
        public ushort SysIsBrarelia;
        ushort powerOffTime;
        /// <summary>
        /// GetSystemParameters never writes zero here, because a zero read counts as a failure.
        /// SetPowerOffTimeCommand sends whatever this currently holds.
        /// </summary>
        public ushort PowerOffTime
        {
            get { return powerOffTime; }
            set
            {
                if (powerOffTime == value)
                {
                    return;
                }
                powerOffTime = value;
                this.RaisePropertyChanged(PropertyNames.PowerOffTime);
            }
        }
        ushort screenOffTime;
        /// <summary>
        /// As with PowerOffTime, a zero read never lands here, and SetScreenOffTimeCommand sends
        /// the held value.
        /// </summary>
        public ushort ScreenOffTime
        {
            get { return screenOffTime; }
            set
            {
                if (screenOffTime == value)
                {
                    return;
                }
                screenOffTime = value;
                this.RaisePropertyChanged(PropertyNames.ScreenOffTime);
            }
        }
        
        // Fluorescein Parameters
        float fluoresceinSlope1;
        /// <summary>
        /// float compared with ==: NaN never equals itself, so assigning NaN raises a notification
        /// every time, while -0 and +0 compare equal and raise none.
        /// </summary>
        public float FluoresceinSlope1
        {
            get { return fluoresceinSlope1; }
            set
            {
                if (fluoresceinSlope1 == value)
                {
                    return;
                }
                fluoresceinSlope1 = value;
                this.RaisePropertyChanged(PropertyNames.FluoresceinSlope1);
            }
        }
        float fluoresceinSlope2;
        public float FluoresceinSlope2
        {
            get { return fluoresceinSlope2; }
            set
            {
                if (fluoresceinSlope2 == value)
                {
                    return;
                }
                fluoresceinSlope2 = value;
                this.RaisePropertyChanged(PropertyNames.FluoresceinSlope2);
            }
        }
        float fluoresceinSlope3;
        public float FluoresceinSlope3
        {
            get { return fluoresceinSlope3; }
            set
            {
                if (fluoresceinSlope3 == value)
                {
                    return;
                }
                fluoresceinSlope3 = value;
                this.RaisePropertyChanged(PropertyNames.FluoresceinSlope3);
            }
        }

        float fluoresceinOffset1;
        /// <summary>
        /// The three offsets are read from and written to the intercept array, with index 0 for
        /// Offset1.
        /// </summary>
        public float FluoresceinOffset1
        {
            get { return fluoresceinOffset1; }
            set
            {
                if (fluoresceinOffset1 == value)
                {
                    return;
                }
                fluoresceinOffset1 = value;
                this.RaisePropertyChanged(PropertyNames.FluoresceinOffset1);
            }
        }
        float fluoresceinOffset2;
        public float FluoresceinOffset2
        {
            get { return fluoresceinOffset2; }
            set
            {
                if (fluoresceinOffset2 == value)
                {
                    return;
                }
                fluoresceinOffset2 = value;
                this.RaisePropertyChanged(PropertyNames.FluoresceinOffset2);
            }
        }
        float fluoresceinOffset3;
        public float FluoresceinOffset3
        {
            get { return fluoresceinOffset3; }
            set
            {
                if (fluoresceinOffset3 == value)
                {
                    return;
                }
                fluoresceinOffset3 = value;
                this.RaisePropertyChanged(PropertyNames.FluoresceinOffset3);
            }
        }
        ushort fluoresceinDi1;
        /// <summary>
        /// The Di values map to the s470di array, with index 0 for Di1.
        /// </summary>
        public ushort FluoresceinDi1
        {
            get { return fluoresceinDi1; }
            set
            {
                if (fluoresceinDi1 == value)
                {
                    return;
                }
                fluoresceinDi1 = value;
                this.RaisePropertyChanged(PropertyNames.FluoresceinDi1);
            }
        }
        ushort fluoresceinDi2;
        public ushort FluoresceinDi2
        {
            get { return fluoresceinDi2; }
            set
            {
                if (fluoresceinDi2 == value)
                {
                    return;
                }
                fluoresceinDi2 = value;
                this.RaisePropertyChanged(PropertyNames.FluoresceinDi2);
            }
        }
        ushort fluoresceinDi3;
        public ushort FluoresceinDi3
        {
            get { return fluoresceinDi3; }
            set
            {
                if (fluoresceinDi3 == value)
                {
                    return;
                }
                fluoresceinDi3 = value;
                this.RaisePropertyChanged(PropertyNames.FluoresceinDi3);
            }
        }
        ushort fluoresceinCurrent1;
        /// <summary>
        /// Current1 to Current3 map to cS470. FluoresceinReadAdCommand prints these held values
        /// beside each AD reading, and a successful auto current refreshes them through the reread.
        /// </summary>
        public ushort FluoresceinCurrent1
        {
            get { return fluoresceinCurrent1; }
            set
            {
                if (fluoresceinCurrent1 == value)
                {
                    return;
                }
                fluoresceinCurrent1 = value;
                this.RaisePropertyChanged(PropertyNames.FluoresceinCurrent1);
            }
        }
        ushort fluoresceinCurrent2;
        public ushort FluoresceinCurrent2
        {
            get { return fluoresceinCurrent2; }
            set
            {
                if (fluoresceinCurrent2 == value)
                {
                    return;
                }
                fluoresceinCurrent2 = value;
                this.RaisePropertyChanged(PropertyNames.FluoresceinCurrent2);
            }
        }
        ushort fluoresceinCurrent3;
        public ushort FluoresceinCurrent3
        {
            get { return fluoresceinCurrent3; }
            set
            {
                if (fluoresceinCurrent3 == value)
                {
                    return;
                }
                fluoresceinCurrent3 = value;
                this.RaisePropertyChanged(PropertyNames.FluoresceinCurrent3);
            }
        }
        ushort fluoresceinAutoCurrentLimitMin1;
        /// <summary>
        /// Min and Max for level 1 map to AutoCurrentLimit[0].Min and .Max; each of the six limit
        /// properties is read and sent as an independent value.
        /// </summary>
        public ushort FluoresceinAutoCurrentLimitMin1
        {
            get { return fluoresceinAutoCurrentLimitMin1; }
            set
            {
                if (fluoresceinAutoCurrentLimitMin1 == value)
                {
                    return;
                }
                fluoresceinAutoCurrentLimitMin1 = value;
                this.RaisePropertyChanged(PropertyNames.FluoresceinAutoCurrentLimitMin1);
            }
        }
        ushort fluoresceinAutoCurrentLimitMax1;
        public ushort FluoresceinAutoCurrentLimitMax1
        {
            get { return fluoresceinAutoCurrentLimitMax1; }
            set
            {
                if (fluoresceinAutoCurrentLimitMax1 == value)
                {
                    return;
                }
                fluoresceinAutoCurrentLimitMax1 = value;
                this.RaisePropertyChanged(PropertyNames.FluoresceinAutoCurrentLimitMax1);
            }
        }
        ushort fluoresceinAutoCurrentLimitMin2;
        public ushort FluoresceinAutoCurrentLimitMin2
        {
            get { return fluoresceinAutoCurrentLimitMin2; }
            set
            {
                if (fluoresceinAutoCurrentLimitMin2 == value)
                {
                    return;
                }
                fluoresceinAutoCurrentLimitMin2 = value;
                this.RaisePropertyChanged(PropertyNames.FluoresceinAutoCurrentLimitMin2);
            }
        }
        ushort fluoresceinAutoCurrentLimitMax2;
        public ushort FluoresceinAutoCurrentLimitMax2
        {
            get { return fluoresceinAutoCurrentLimitMax2; }
            set
            {
                if (fluoresceinAutoCurrentLimitMax2 == value)
                {
                    return;
                }
                fluoresceinAutoCurrentLimitMax2 = value;
                this.RaisePropertyChanged(PropertyNames.FluoresceinAutoCurrentLimitMax2);
            }
        }
        ushort fluoresceinAutoCurrentLimitMin3;
        public ushort FluoresceinAutoCurrentLimitMin3
        {
            get { return fluoresceinAutoCurrentLimitMin3; }
            set
            {
                if (fluoresceinAutoCurrentLimitMin3 == value)
                {
                    return;
                }
                fluoresceinAutoCurrentLimitMin3 = value;
                this.RaisePropertyChanged(PropertyNames.FluoresceinAutoCurrentLimitMin3);
            }
        }
        ushort fluoresceinAutoCurrentLimitMax3;
        public ushort FluoresceinAutoCurrentLimitMax3
        {
            get { return fluoresceinAutoCurrentLimitMax3; }
            set
            {
                if (fluoresceinAutoCurrentLimitMax3 == value)
                {
                    return;
                }
                fluoresceinAutoCurrentLimitMax3 = value;
                this.RaisePropertyChanged(PropertyNames.FluoresceinAutoCurrentLimitMax3);
            }
        }
        ushort fluoresceinChangeLimit1;
        /// <summary>
        /// The three change limits map to ChangeLimit, with index 0 for level 1.
        /// </summary>
        public ushort FluoresceinChangeLimit1
        {
            get { return fluoresceinChangeLimit1; }
            set
            {
                if (fluoresceinChangeLimit1 == value)
                {
                    return;
                }
                fluoresceinChangeLimit1 = value;
                this.RaisePropertyChanged(PropertyNames.FluoresceinChangeLimit1);
            }
        }
        ushort fluoresceinChangeLimit2;
        public ushort FluoresceinChangeLimit2
        {
            get { return fluoresceinChangeLimit2; }
            set
            {
                if (fluoresceinChangeLimit2 == value)
                {
                    return;
                }
                fluoresceinChangeLimit2 = value;
                this.RaisePropertyChanged(PropertyNames.FluoresceinChangeLimit2);
            }
        }
        ushort fluoresceinChangeLimit3;
        public ushort FluoresceinChangeLimit3
        {
            get { return fluoresceinChangeLimit3; }
            set
            {
                if (fluoresceinChangeLimit3 == value)
                {
                    return;
                }
                fluoresceinChangeLimit3 = value;
                this.RaisePropertyChanged(PropertyNames.FluoresceinChangeLimit3);
            }
        }
        ushort fluoresceinT365di;
        /// <summary>
        /// T365di and Ct365 map to the single t365di and ct365 values of the parameter set.
        /// </summary>
        public ushort FluoresceinT365di
        {
            get { return fluoresceinT365di; }
            set
            {
                if (fluoresceinT365di == value)
                {
                    return;
                }
                fluoresceinT365di = value;
                this.RaisePropertyChanged(PropertyNames.FluoresceinT365di);
            }
        }
        ushort fluoresceinCt365;
        public ushort FluoresceinCt365
        {
            get { return fluoresceinCt365; }
            set
            {
                if (fluoresceinCt365 == value)
                {
                    return;
                }
                fluoresceinCt365 = value;
                this.RaisePropertyChanged(PropertyNames.FluoresceinCt365);
            }
        }
        ushort fluoresceinCalSolution;
        /// <summary>
        /// CalSolution is copied from the read and sent back unchanged unless edited.
        /// </summary>
        public ushort FluoresceinCalSolution
        {
            get { return fluoresceinCalSolution; }
            set
            {
                if (fluoresceinCalSolution == value)
                {
                    return;
                }
                fluoresceinCalSolution = value;
                this.RaisePropertyChanged(PropertyNames.FluoresceinCalSolution);
            }
        }
        /// <summary>
        /// Set in the constructor from the device type: Hidden for a TcpModbusRtuDevice and Visible
        /// otherwise.
        /// </summary>
        Visibility isSupport;
        public Visibility isSupportUprage
        {
            get { return isSupport; }
            set
            {
                if (isSupport == value)
                {
                    return;
                }
                isSupport = value;
                this.RaisePropertyChanged(PropertyNames.isSupportUprage);
            }
        }
        string workStatus;
        /// <summary>
        /// Shows either the raw reply from GetWorkStatus or a fixed label chosen by SetWorkStatus.
        /// </summary>
        public string WorkStatus
        {
            get { return workStatus; }
            set
            {
                if (string.Equals(workStatus, value, StringComparison.Ordinal))
                {
                    return;
                }
                workStatus = value;
                this.RaisePropertyChanged(PropertyNames.WorkStatus);
            }
        }
        #endregion
        #endregion
        /// <summary>
        /// Running log. Each device call appends a line that starts with Environment.NewLine, so
        /// the first append to the null message gives text that begins with a line break, and
        /// nothing in this class trims it.
        /// </summary>
        string message;
        public string Message
        {
            get { return message; }
            set
            {
                // An append always changes the text, so each one raises a notification; assigning
                // the same string again raises none.
                if (string.Equals(message, value, StringComparison.Ordinal))
                {
                    return;
                }
                message = value;
                this.RaisePropertyChanged(PropertyNames.Message);
            }
        }

    }
}
