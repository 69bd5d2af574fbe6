/*
 * Drives factory setup, measurement, calibration and test logging for an SP700 pH/ORP module over
 * Modbus RTU, using a device-specific master taken from the base view model. Each command wraps an
 * async method. The method sends one or a few requests, decodes the returned registers, copies
 * values into bindable properties and appends status lines to Message, which therefore grows as a
 * running log. GetSystemParameters, GetParameters, MeasurepH918 and CalibORP add their results to
 * one shared calibration record, and SaveCalibPara writes that record out as a CSV row.
 * StartTestData polls measurements once a second into arrays until StopTestData sets a shared
 * flag, then saves them as one CSV record.
 */
namespace torsaTix.PC.ViewModels
{
    using System;
    using ReactiveUI;
    using torsaTix.Model;
    using torsaTix.Modbus;
    using global::Modbus.Utility;
    using System.Reactive.Linq;
    using System.Reactive.Concurrency;
    using System.Threading.Tasks;

    /// <summary>
    /// SP700 pH/ORP factory view model.
    /// </summary>
    public partial class SP700pHOrpFactoryViewModel : ModebusDeviceTabCsvViewModel
    {
        #region private members

        /// <summary>
        /// Device-specific master, obtained by casting the base class's ModbusRtuMaster with 'as'.
        /// It is null when that master is of another type. Several methods check for null and then
        /// send nothing and log nothing.
        /// </summary>
        private SP700ModbusRtuMaster _sfcMaster;
        /// <summary>
        /// Set by the first OnLoaded call, so the initial device read happens only once per view
        /// model instance even if the view is loaded again.
        /// </summary>
        bool _loaded;

        //
        // Summary:
        //     Indicates: to stop get test data
        private bool gStopTestDataFlag = false;

        /// <summary>
        /// Backing field for the running log. Every operation appends a newline and one or more
        /// lines of text rather than replacing what is there.
        /// </summary>
        private string _message;
        private ReactiveCommand _startTestDataCommand;
        private ReactiveCommand _stopTestDataCommand;
        private ReactiveCommand _sysSetSerialCommand;
        private ReactiveCommand _sysSetDeviceNameCommand;
        private ReactiveCommand _sysReadCommand;
        private ReactiveCommand _powerOffCommand;
        private ReactiveCommand _setNormalPNCommand;
        private ReactiveCommand _setUSPNCommand;
        private ReactiveCommand _sysSetHardVersionCommand;
        private ReactiveCommand _batteryCommand;
        private ReactiveCommand _measureCommand;
        private ReactiveCommand _measurepH918Command;
        private ReactiveCommand _calibpHCommand;
        private ReactiveCommand _calibORPCommand;
        private ReactiveCommand _readRCommand;
        private ReactiveCommand _saveCalibParaCommand;
        /// <summary>
        /// Solution value typed in for ORP calibration. CalibORP sends it to the device and, after
        /// a successful calibration, stores it as OrpSolution in the calibration record.
        /// </summary>
        private float _orpCalibpSolution;

        /// <summary>
        /// These four status words are copied from the last successful system read. They are plain
        /// public fields, so assigning them raises no property change notification.
        /// </summary>
        public ushort SysRunStatus;

        public ushort SysCommStatus;

        public ushort SysCalibStatus;

        public ushort SysConfigStatus;

        /// <summary>
        /// Product number from the last system read. SetPNNormal and SetPNUS write it on the device
        /// and then re-read it. It is also copied into the calibration record as PN.
        /// </summary>
        private uint _sysProductNumber;

        private string _sysDeviceName;

        /// <summary>
        /// Serial with its NUL padding trimmed. The same string becomes SN in the calibration
        /// record and in the test-data record.
        /// </summary>
        private string _sysSerial;

        private string _sysHardVersion;

        private string _sysSoftVersion;
        /// <summary>
        /// Copied unchanged from the system read; nothing in this class interprets it.
        /// </summary>
        public ushort SysIsBrarelia;

        private ReactiveCommand _paraReadCommand;
        private ReactiveCommand _paraWriteCommand;
        private ReactiveCommand _clearRunTimeCommand;
        private ReactiveCommand _setPowerOffTimeCommand;
        #endregion

        /// <summary>
        /// Timestamp from the last parameter read. SetParameters sends it back exactly as it was
        /// read.
        /// </summary>
        public uint TimeStamp;

        private float _pHAcidSlope;
        private float _pHAcidIntercept;
        private float _pHBaseSlope;
        private float _pHBaseIntercept;
        private float _orpSlope;
        private float _orpSolution;
        /// <summary>
        /// Starts at zero and changes only through the pH7Voltage property. GetParameters fills
        /// pH7CalibVoltage, not this field.
        /// </summary>
        private float _pH7Voltage = 0f;
        private float _pH7CalibVoltage;
        private float _pH4CalibVoltage;
        private float _pH10CalibVoltage;
        private ushort _btleConfigFlag;
        /// <summary>
        /// This field and the temperature RTD fields below are filled by GetParameters and sent
        /// back by SetParameters without being interpreted here.
        /// </summary>
        private ushort _batteryLowVoltage10;
        private float _tempRtdCurrent;
        private float _tempR0;
        private float _tempRtda;
        /// <summary>
        /// Plain public field, so GetParameters updates it without a change notification.
        /// SetParameters still sends it back.
        /// </summary>
        public ushort BTLEWorkMode;

        /// <summary>
        /// Battery voltage, run time and power-off time all come from the parameter read. Of these,
        /// SetParameters sends back only BatteryVoltage. Run time is cleared with ClearRunTime and
        /// power-off time is written with SetSysPowerOffTime.
        /// </summary>
        private ushort _batteryVoltage;
        private uint _runTimeSec;
        private ushort _powerOffTime;

        /// <summary>
        /// Calibration record shared across methods. GetSystemParameters fills PN and SN, and
        /// GetParameters fills the pH voltages, slopes, intercepts and ORP slope and solution.
        /// MeasurepH918 adds pH918Value and CalibORP adds its ORP results. SaveCalibPara saves
        /// whatever the record holds at that moment, so the order in which these run decides its
        /// contents.
        /// </summary>
        private pHorpCalibPara pHOrpCalibPara = new pHorpCalibPara();

        /// <summary>
        /// Reserved words from the system read, copied index by index in GetSystemParameters into
        /// this seven-entry array.
        /// </summary>
        public ushort[] SysRsv = new ushort[7];

        /// <summary>
        /// Initializes a new instance of the <see cref="SP700pHOrpFactoryViewModel"/> class
        /// </summary>
        /// <param name="modbusDevice"></param>
        /// <param name="id"></param>
        public SP700pHOrpFactoryViewModel(ModbusRtuDevice modbusDevice, ProductId id)
            : base("Factory", modbusDevice, id)
        {
            //factory
            this._sfcMaster = ModbusRtuMaster as SP700ModbusRtuMaster;

            // Each method becomes a ReactiveCommand. ReactiveUI keeps one command from starting
            // again while its own task is still running, but different commands can run at the
            // same time and use the same master.
            SysReadCommand = ReactiveCommand.CreateFromTask(GetSystemParameters);
            SysSetSerialCommand = ReactiveCommand.CreateFromTask(SetSystemSerial);
            SysSetDeviceNameCommand = ReactiveCommand.CreateFromTask(SetSystemDeviceName);
            SetNormalPNCommand = ReactiveCommand.CreateFromTask(SetPNNormal);
            SetUSPNCommand = ReactiveCommand.CreateFromTask(SetPNUS);
            SetPowerOffTimeCommand = ReactiveCommand.CreateFromTask(SetSysPowerOffTime);
            SysSetHardVersionCommand = ReactiveCommand.CreateFromTask(SetSystemHardversion);
            MeasureCommand = ReactiveCommand.CreateFromTask(Measure);
            MeasurepH918Command = ReactiveCommand.CreateFromTask(MeasurepH918);
            CalibpHCommand = ReactiveCommand.CreateFromTask<String>(CalibpH);
            CalibORPCommand = ReactiveCommand.CreateFromTask(CalibORP);
            ReadRCommand = ReactiveCommand.CreateFromTask(ReadR);
            // SaveCalibPara runs synchronously because it only builds a row and hands it to the
            // base CSV helper.
            SaveCalibParaCommand = ReactiveCommand.Create(SaveCalibPara);
            // GetParameters returns a bool, so this command's output is whether the parameter read
            // succeeded.
            ParaReadCommand = ReactiveCommand.CreateFromTask<bool>(GetParameters);
            ParaWriteCommand = ReactiveCommand.CreateFromTask(SetParameters);
            ClearRunTimeCommand = ReactiveCommand.CreateFromTask(ClearRunTime);
            PowerOffCommand = ReactiveCommand.CreateFromTask(PowerOff);
            BatteryCommand = ReactiveCommand.CreateFromTask(ReadBattery);
            StartTestDataCommand = ReactiveCommand.CreateFromTask(StartTestData);
            // StopTestData is synchronous and is a separate command from StartTestDataCommand. It
            // can therefore run while the logging loop is awaiting a measurement or its one-second
            // delay.
            StopTestDataCommand = ReactiveCommand.Create(StopTestData);
        }

        #region functions

        /// <summary>
        /// Called when [loaded].
        /// </summary>
        /// <returns></returns>
        public async void OnLoaded()
        {
            // Guard so the initial reads happen only on the first load.
            if (!this._loaded)
            {
                this._loaded = true;
                // System parameters are read first and parameters second, each awaited so their
                // requests do not overlap on the master. The first read also puts PN and SN into
                // the calibration record.
                await this.GetSystemParameters();
                await this.GetParameters();
            }
        }

        /// <summary>
        /// SetSystemDeviceName
        /// </summary>
        public async Task SetSystemDeviceName()
        {
            // Sends the text currently bound to SysDeviceName. On success the system parameters
            // are re-read, so the displayed name becomes whatever the device now reports, trimmed
            // of padding.
            var ret = await this._sfcMaster.SysSetDeviceName(SysDeviceName);
            if (ret == true)
            {
                this.Message = this.Message + Environment.NewLine + "Set device name success!";
                //refresh system parameters
                await this.GetSystemParameters();
            }
            else
            {
                this.Message = this.Message + Environment.NewLine + "Set device name failed!";
            }
        }

        /// <summary>
        /// set system serial
        /// </summary>
        public async Task SetSystemSerial()
        {
            // Sends the bound serial. A successful write is followed by a re-read, which also
            // refreshes SN in the calibration record.
            var ret = await this._sfcMaster.SysSetSerial(this.SysSerial);
            if (ret == true)
            {
                this.Message = this.Message + Environment.NewLine + "Set serial success!";
                //refresh system parameters
                await this.GetSystemParameters();
            }
            else
            {
                this.Message = this.Message + Environment.NewLine + "Set serial failed!";
            }
        }

        /// <summary>
        /// SetPNNormal
        /// </summary>
        public async Task SetPNNormal()
        {
            // Writes a fixed product number; SetPNUS differs only in the constant it sends. After
            // a successful write the system re-read updates SysProductNumber and the PN in the
            // calibration record.
            uint PN = 0xc48b;//50315
            var ret = await this._sfcMaster.SysSetProductNumber(PN);
            if (ret == true)
            {
                this.Message = this.Message + Environment.NewLine + "Set product number success!";
                //refresh system parameters
                await this.GetSystemParameters();
            }
            else
            {
                this.Message = this.Message + Environment.NewLine + "Set product number failed!";
            }
        }

        /// <summary>
        /// SetPNUS
        /// </summary>
        public async Task SetPNUS()
        {
            uint PN = 0xc48f;//50319
            var ret = await this._sfcMaster.SysSetProductNumber(PN);
            if (ret == true)
            {
                this.Message = this.Message + Environment.NewLine + "Set product number success!";
                //refresh system parameters
                await this.GetSystemParameters();
            }
            else
            {
                this.Message = this.Message + Environment.NewLine + "Set product number failed!";
            }
        }

        /// <summary>
        /// set system hard version
        /// </summary>
        public async Task SetSystemHardversion()
        {
            // Sends the bound hardware version text and, on success, re-reads the system
            // parameters so the shown value is the device's.
            var ret = await this._sfcMaster.SysSetHardversion(this.SysHardVersion);
            if (ret == true)
            {
                this.Message = this.Message + Environment.NewLine + "Set hardversion success!";
                //refresh system parameters
                await this.GetSystemParameters();
            }
            else
            {
                this.Message = this.Message + Environment.NewLine + "Set hardversion failed!";
            }
        }

        /// <summary>
        /// Get all system parameter
        /// </summary>
        /// <returns></returns>
        public async Task GetSystemParameters()
        {
            // With no device master the method returns without sending anything or logging a
            // message.
            if (this._sfcMaster == null)
            {
            }
            else
            {
                var para = await this._sfcMaster.GetSystemParametersAsync();
                // A null result means the read failed. Only a failure line is logged, and the
                // previously displayed values stay as they were.
                if (para == null)
                {
                    this.Message = this.Message + Environment.NewLine + "Read system parameter failed!";
                }
                else
                {
                    this.Message = this.Message + Environment.NewLine + "Read system parameter success!";

                    this.SysRunStatus = para.RunStatus;
                    this.SysCommStatus = para.CommStatus;
                    this.SysCalibStatus = para.CalibStatus;
                    this.SysConfigStatus = para.ConfigStatus;
                    this.SysProductNumber = para.ProductNumber;
                    // Text fields arrive as fixed-size char arrays padded with NUL. Each is cut at
                    // the first '\0': a buffer holding ABC followed by NULs becomes "ABC", and one
                    // with no NUL is kept whole. Assigning the padded string first and then the
                    // trimmed one can raise two change notifications.
                    this.SysDeviceName = new string(para.DeviceName);

                    int index = SysDeviceName.IndexOf('\0');
                    if (index != -1)
                    {
                        SysDeviceName = SysDeviceName.Substring(0, index);
                    }

                    this.SysSerial = new string(para.Serial);
                    index = this.SysSerial.IndexOf('\0');
                    if (index != -1)
                    {
                        this.SysSerial = this.SysSerial.Substring(0, index);
                    }

                    this.SysHardVersion = new string(para.HardVersion);
                    index = SysHardVersion.IndexOf('\0');
                    if (index != -1)
                    {
                        SysHardVersion = SysHardVersion.Substring(0, index);
                    }

                    this.SysSoftVersion = new string(para.SoftVersion);
                    index = SysSoftVersion.IndexOf('\0');
                    if (index != -1)
                    {
                        SysSoftVersion = SysSoftVersion.Substring(0, index);
                    }
                    this.SysIsBrarelia = para.IsBrarelia;

                    // Copies each reserved word by index from the reply into SysRsv.
                    for (int i = 0; i < para.Rsv.Length; i++)
                    {
                        this.SysRsv[i] = para.Rsv[i];
                    }

                    // Product number and trimmed serial go into the calibration record, so a later
                    // SaveCalibPara row carries the device identity.
                    pHOrpCalibPara.PN = this.SysProductNumber;
                    pHOrpCalibPara.SN = this.SysSerial;
                }
            }
        }

        /// <summary>
        /// Measure pH/Orp
        /// </summary>
        public async Task Measure()
        {
            // No master means no request and no message.
            if (this._sfcMaster == null)
            {
            }
            else
            {
                //读取数据
                var para = await this._sfcMaster.MeasurepHOrpModule();
                // Null means the module gave no usable reply. A non-null reply carries a result
                // code in word 0, where 0 means success and any other value is logged as a
                // failure.
                if (para == null)
                {
                    this.Message = this.Message + Environment.NewLine + "Measure pH/Orp failed!";
                }
                else
                {
                    if (para[0] == 0)
                    {
                        this.Message = this.Message + Environment.NewLine + "Measure pH/ Orp success!";
                        // Word 1 is a status word. The values 6 and 8 add temperature warnings,
                        // but the readings are still decoded and shown after them.
                        ushort Status = para[1];
                        if (Status == 6)
                        {
                            this.Message = this.Message + Environment.NewLine + "Temperature over range!";
                        }
                        else if (Status == 8)
                        {
                            this.Message = this.Message + Environment.NewLine + "Temperature nan error!";
                        }
                        // Each float spans two registers. ModbusUtility.GetSingle takes the
                        // high-order word first, so passing the higher index first means the
                        // device sends the low word first. The layout is: words 2-3 Temp100Res,
                        // 4-5 TempC, 6-7 pH voltage, 8-9 pH, 10-11 ORP voltage and 12-13 ORP.
                        float Temp100Res = ModbusUtility.GetSingle(para[3], para[2]);
                        float TempC = ModbusUtility.GetSingle(para[5], para[4]);
                        this.Message = this.Message + Environment.NewLine + "Temp100Res: "+Temp100Res.ToString()+"\tTempC:"+ TempC.ToString()+"C";
                        float pHVoltage = ModbusUtility.GetSingle(para[7], para[6]);
                        float pH = ModbusUtility.GetSingle(para[9], para[8]);
                        this.Message = this.Message + Environment.NewLine + "pHVoltage: " + pHVoltage.ToString() + "\tpH:" + pH.ToString();
                        float OrpVoltage = ModbusUtility.GetSingle(para[11], para[10]);
                        float Orp = ModbusUtility.GetSingle(para[13], para[12]);
                        this.Message = this.Message + Environment.NewLine + "OrpVoltage: " + OrpVoltage.ToString() + "\tOrp:" + Orp.ToString();
                    }
                    else
                    {
                        this.Message = this.Message + Environment.NewLine + "Measure pH/Orp failed!";
                    }
                }
            }
        }

        /// <summary>
        /// Measure pH9.18
        /// </summary>
        public async Task MeasurepH918()
        {
            // Takes the same measurement as Measure with the same register layout. It logs only
            // the pH voltage and pH, and keeps the pH reading as pH918Value in the calibration
            // record.
            if (this._sfcMaster == null)
            {
            }
            else
            {
                //读取数据
                var para = await this._sfcMaster.MeasurepHOrpModule();
                if (para == null)
                {
                    this.Message = this.Message + Environment.NewLine + "Measure pH 9.18 failed!";
                }
                else
                {
                    if (para[0] == 0)
                    {
                        this.Message = this.Message + Environment.NewLine + "Measure pH 9.18 success!";
                        float Temp100Res = ModbusUtility.GetSingle(para[3], para[2]);
                        float TempC = ModbusUtility.GetSingle(para[5], para[4]);
                        float pHVoltage = ModbusUtility.GetSingle(para[7], para[6]);
                        float pH = ModbusUtility.GetSingle(para[9], para[8]);
                        this.Message = this.Message + Environment.NewLine + "pHVoltage: " + pHVoltage.ToString() + "\tpH:" + pH.ToString();
                        // Stored for the next calibration save; a later call overwrites it.
                        pHOrpCalibPara.pH918Value = pH;
                        float OrpVoltage = ModbusUtility.GetSingle(para[11], para[10]);
                        float Orp = ModbusUtility.GetSingle(para[13], para[12]);

                    }
                    else
                    {
                        this.Message = this.Message + Environment.NewLine + "Measure pH/Orp failed!";
                    }
                }
            }
        }

        /// <summary>
        /// CalibORP
        /// </summary>
        public async Task CalibORP()
        {
            // The bound ORP solution value is what the device calibrates against. The local
            // variable is named pH but holds that solution value throughout.
            float pH = this.ORPCalibpSolution;
            //调用校准
            var ret = await this._sfcMaster.pHOrpModuleCalibORP(pH);
            // Null means no reply. Otherwise word 0 is the calibration result: 0 is success, 1
            // means the solution is too high and 2 too low. Any other value produces only the
            // generic failure lines.
            if (ret != null)
            {
                if (ret[0] == 0)
                {
                   
                    this.Message = this.Message + Environment.NewLine + "Calibrate ORP" + pH.ToString() + " success!";

                    // Words 1-2 hold the ORP voltage measured during calibration, decoded with the
                    // higher index as the high word, as in Measure.
                    float Orp = ModbusUtility.GetSingle(ret[2], ret[1]);
                    this.Message = this.Message + Environment.NewLine + "ORP Voltage: " + Orp.ToString() +" V";
                    // The parameters are re-read before anything is recorded, so OrpSlope holds
                    // the value the device stores after calibrating. The result of this read
                    // decides whether the follow-up measurement runs.
                    bool retpara = await this.GetParameters();
                    {
                        // wait read Orp Slope return
                        if (retpara == false)
                        {
                            // Leaving here means no ORP result from this calibration is added to
                            // the calibration record; it keeps whatever ORP values it had before.
                            return;
                        }
                        // after get parameters, delay 200ms can make success
                        await Task.Delay(200);
                        // get ORP , pH Voltage
                        var Orpret = await this._sfcMaster.MeasurepHOrpModule();
                        // This follow-up measurement supplies the ORP value recorded for the
                        // calibration. Its reply has the same layout and result code as Measure.
                        if (Orpret == null)
                        {
                            this.Message = this.Message + Environment.NewLine + "Measure pH/Orp failed!";
                        }
                        else
                        {
                            if(Orpret[0] == 0)
                            {
                                this.Message = this.Message + Environment.NewLine + "Measure pH/ Orp success!";
                                ushort Status = Orpret[1];
                                if (Status == 6)
                                {
                                    this.Message = this.Message + Environment.NewLine + "Temperature over range!";
                                }
                                else if (Status == 8)
                                {
                                    this.Message = this.Message + Environment.NewLine + "Temperature nan error!";
                                }
                                float Temp100Res = ModbusUtility.GetSingle(Orpret[3], Orpret[2]);
                                float TempC = ModbusUtility.GetSingle(Orpret[5], Orpret[4]);
                                this.Message = this.Message + Environment.NewLine + "Temp100Res: " + Temp100Res.ToString() + "\tTempC:" + TempC.ToString() + "C";
                                // Orp is reused for the ORP voltage of the new reading, replacing
                                // the voltage returned by the calibration request.
                                Orp = ModbusUtility.GetSingle(Orpret[11], Orpret[10]);
                                float OrpVal = ModbusUtility.GetSingle(Orpret[13], Orpret[12]);
                                this.Message = this.Message + Environment.NewLine + "OrpVoltage: " + Orp.ToString() + "\tOrp:" + OrpVal.ToString();
                                // GetParameters has just written the device's OrpSolution into the
                                // record, and this line replaces it with the entered solution
                                // value. The measured ORP and the freshly read slope are stored
                                // next to it.
                                pHOrpCalibPara.OrpSolution = pH;
                                pHOrpCalibPara.OrpValue = OrpVal;
                                pHOrpCalibPara.OrpSlope = this.OrpSlope;
                            }
                            else
                            {
                                this.Message = this.Message + Environment.NewLine + "Measure pH/Orp failed!";
                            }
                        }
                     }
                }
                else
                {
                    this.Message = this.Message + Environment.NewLine + "Calibrate ORP" + pH.ToString() + " failed!";
                    // On a rejected calibration the voltage words are still decoded and logged
                    // before the reason line.
                    float Orp = ModbusUtility.GetSingle(ret[2], ret[1]);
                    this.Message = this.Message + Environment.NewLine + "ORP Voltage: " + Orp.ToString() + " V";
                    if (ret[0] == 1)
                    {
                        this.Message = this.Message + Environment.NewLine + "Solution too high!";
                    }
                    else if (ret[0] == 2)
                    {
                        this.Message = this.Message + Environment.NewLine + "Solution too low!";
                    }
                }
               
            }
            else
            {
                this.Message = this.Message + Environment.NewLine + "Calibrate pH" + pH.ToString() + " failed!";
            }
        }

        /// <summary>
        /// ReadR
        /// </summary>
        public async Task ReadR()
        {
            // Reply word 0 is the result code, 0 meaning success. Words 1-2, 3-4 and 5-6 hold V1,
            // V2 and R, each decoded with the higher index as the high word.
            var ret = await this._sfcMaster.pHOrpModuleReadR();
            if (ret != null)
            {
                if (ret[0] == 0)
                {

                    this.Message = this.Message + Environment.NewLine + "Read pH resistance success!";

                    // V1 and V2 are labelled in mV in the log; R is shown without a unit.
                    float V1 = ModbusUtility.GetSingle(ret[2], ret[1]);
                    this.Message = this.Message + Environment.NewLine + "V1: " + V1.ToString() + " mV";
                   
                    float V2 = ModbusUtility.GetSingle(ret[4], ret[3]);
                    this.Message = this.Message + Environment.NewLine + "V2: " + V2.ToString() + " mV";

                    float R = ModbusUtility.GetSingle(ret[6], ret[5]);
                    this.Message = this.Message + Environment.NewLine + "R : " + R.ToString();

                }
                else
                {
                    this.Message = this.Message + Environment.NewLine + "Read pH resistance failed!";
                }

            }
            else
            {
                this.Message = this.Message + Environment.NewLine + "Read pH resistance failed!";
            }
        }

        /// <summary>
        /// get all parameter
        /// </summary>
        /// <returns></returns>
        public async Task<bool> GetParameters()
        {
            // Returns false without a message when there is no master, and false with a message
            // when the read fails. CalibORP depends on this result to decide whether to continue.
            if (this._sfcMaster == null)
            {
                return false;
            }
            else
            {
                var para = await this._sfcMaster.GetWirelesspHORPModelParameters();
                if (para == null)
                {
                    this.Message = this.Message + Environment.NewLine + "Rread pH/ Orp parameters failed!";
                    return false;
                }

                // Each device field is copied into its property. Property setters raise change
                // notifications only for values that differ from the current ones.
                this.TimeStamp = para.TimeStamp;

                this.pHAcidSlope = para.pHGainAcid;
                this.pHAcidIntercept = para.pHInterceptAcid;
                this.pHBaseSlope = para.pHGainBase;
                this.pHBaseIntercept = para.pHInterceptBase;

                this.OrpSlope = para.orpSlope;
                this.OrpSolution = para.orpSolution;

                this.pH7CalibVoltage = para.pH7CalibVoltage;
                this.pH4CalibVoltage = para.pH4CalibVoltage;
                this.pH10CalibVoltage = para.pH10CalibVoltage;
                this.BTLEConfigFlag = para.BTLEConfigFlag;
                this.BatteryLowVoltage10 = para.BatteryLowVoltage10;
                this.TempRtdCurrent = para.TempRtdCurrent;
                this.TempR0 = para.TempR0;
                this.TempRtda = para.TempRtda;
                this.BTLEWorkMode = para.BTLEWorkMode;
                this.BatteryVoltage = para.BatteryVoltage;
                this.RunTimeSec = para.RunTime;
                this.PowerOffTime = para.PowerOffTime;
                // save to pHOrpCalibPara
                this.pHOrpCalibPara.pH4Voltage = this.pH4CalibVoltage;
                // Calibration voltages, slopes, intercepts and ORP values are mirrored into the
                // calibration record, so SaveCalibPara can save them without another device read.
                this.pHOrpCalibPara.pH7Voltage = this.pH7CalibVoltage;
                this.pHOrpCalibPara.pH10Voltage = this.pH10CalibVoltage;
                this.pHOrpCalibPara.pHAcidIntercept = this.pHAcidIntercept;
                this.pHOrpCalibPara.pHAcidSlope = this.pHAcidSlope;
                this.pHOrpCalibPara.pHBaseIntercept = this.pHBaseIntercept;
                this.pHOrpCalibPara.pHBaseSlope = this.pHBaseSlope;
                this.pHOrpCalibPara.OrpSlope = this.OrpSlope;
                this.pHOrpCalibPara.OrpSolution = this.OrpSolution;
                this.Message = this.Message + Environment.NewLine + "Rread pH/ Orp parameters success!";
                return true;
            }
        }

        /// <summary>
        /// set  parameters
        /// </summary>
        public async Task SetParameters()
        {
            if (this._sfcMaster == null)
            {
            }
            else
            {
                // The write is built from the current property values, so edits made in the view
                // are what get sent. If GetParameters has never succeeded, the fields still hold
                // their defaults, such as zero for the floats.
                SP700WirlesspHOrpModelParameter para = new SP700WirlesspHOrpModelParameter();
                para.TimeStamp = this.TimeStamp;
                para.pHGainAcid = this.pHAcidSlope;
                para.pHInterceptAcid = this.pHAcidIntercept;
                para.pHGainBase = this.pHBaseSlope;
                para.pHInterceptBase = this.pHBaseIntercept;
                para.orpSlope = this.OrpSlope;
                para.orpSolution = this.OrpSolution;
                para.pH7CalibVoltage = this.pH7CalibVoltage;
                para.pH4CalibVoltage = this.pH4CalibVoltage;
                para.pH10CalibVoltage = this.pH10CalibVoltage;
                para.BTLEConfigFlag = this.BTLEConfigFlag;
                para.BatteryLowVoltage10 = this.BatteryLowVoltage10;
                para.TempRtdCurrent = this.TempRtdCurrent;
                para.TempR0 = this.TempR0;
                para.TempRtda = this.TempRtda;
                para.BTLEWorkMode = this.BTLEWorkMode;
                para.BatteryVoltage = this.BatteryVoltage;

                // RunTimeSec and PowerOffTime are not placed in this parameter block; ClearRunTime
                // and SetSysPowerOffTime handle them.
                var ret = await this._sfcMaster.SetWirelesspHORPModelParameters(para);
                if (ret == true)
                {
                    this.Message = this.Message + Environment.NewLine + "Write pH/ Orp parameters success!";
                }
                else
                {
                    this.Message = this.Message + Environment.NewLine + "Write pH/ Orp parameters failed!";
                }
            }
        }

        /// <summary>
        /// ClearRunTime
        /// </summary>
        public async Task ClearRunTime()
        {
            if (this._sfcMaster == null)
            {
            }
            else
            {
                // Only a message records the outcome. RunTimeSec keeps its old value until the
                // next parameter read.
                var ret = await this._sfcMaster.ClearWirelesspHORPModelRunTime();
                if (ret == true)
                {
                    this.Message = this.Message + Environment.NewLine + "Clear run time success!";
                }
                else
                {
                    this.Message = this.Message + Environment.NewLine + "Clear run time failed!";
                }
            }
        }

        /// <summary>
        /// PowerOff
        /// </summary>
        public async Task PowerOff()
        {
            // The result is reported only in Message; no property changes.
            var ret = await this._sfcMaster.PowerOff();
            if (ret == true)
            {
                this.Message = this.Message + Environment.NewLine + "Power off success!";
            }
            else
            {
                this.Message = this.Message + Environment.NewLine + "Power off failed!";
            }
        }

        /// <summary>
        /// ReadBattery
        /// </summary>
        public async Task ReadBattery()
        {
            // Only the first element of the reply is logged, with a V suffix. A null reply means
            // the read failed.
            var BatteryVol = await this._sfcMaster.pHOrpModuleReadBattery(); ;
            if (BatteryVol != null)
            {
                this.Message = this.Message + Environment.NewLine + "Battery voltage: " + BatteryVol[0].ToString() + "V";
            }
            else
            {
                this.Message = this.Message + Environment.NewLine + "Read battery failed!";
            }
        }

        /// <summary>
        /// SavepHCalibInfo to csv file
        /// </summary>
        public void SaveCalibPara()
        {
            // Each save builds a new row from the current calibration record, the local time
            // formatted as yyyy-MM-dd HH:mm:ss and the master's MAC address.
            CsvpHorpCalibPara one = new CsvpHorpCalibPara();
            one.para = pHOrpCalibPara;
            one.time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            one.MAC = this._sfcMaster.macAddress;
            // The base CSV helper returns false on failure. The failure is reported in Message and
            // not retried.
            var ret = this.CsvpHORPCalAddOne(one);
            if (ret == false)
            {
                this.Message = this.Message + Environment.NewLine + "pH/ORP calibrate info save failed!";
            }
            else
            {
                this.Message = this.Message + Environment.NewLine + "pH/ORP calibrate info save success!";
            }
        }

        /// <summary>
        /// SetSysPowerOffTime
        /// </summary>
        public async Task SetSysPowerOffTime()
        {
            // The returned value is appended as text, so the log reads "Set power off time "
            // followed by that value and "!" instead of a fixed success or failure word.
            var ret =await this._sfcMaster.SetPowerOffTimeAsync(this.PowerOffTime);
            this.Message = this.Message + Environment.NewLine + "Set power off time "+ ret+"!";
        }

        /// <summary>
        /// StartTestData
        /// </summary>
        public async Task StartTestData()
        {
            // MaxNum caps a run at 600000 samples. At one sample per second plus measurement time,
            // that is at least about 6.9 days of logging.
            int Count = 0;
            int MaxNum = 600000;
            // Six float arrays of MaxNum entries are allocated up front: 600000 × 4 bytes = 2.4 MB
            // each, about 14.4 MB in all. Only the first DataNum entries get filled.
            CsvpHModelMeasureData one = new CsvpHModelMeasureData();
            this.Message = this.Message + Environment.NewLine + "Start test data!";
            await Task.Delay(10);
            // PN, SN, name and version strings come from the properties, so they reflect the last
            // GetSystemParameters result.
            one.PN = this.SysProductNumber;
            one.SN = this.SysSerial;
            one.MAC = this._sfcMaster.macAddress;
            one.time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            one.SysDeviceName = this.SysDeviceName;
            one.SysHardVersion = this.SysHardVersion;
            one.SysSoftVersion = this.SysSoftVersion;
            one.pHValue = new float[MaxNum];
            one.pHVoltage = new float[MaxNum];
            one.OrpValue = new float[MaxNum];
            one.OrpVoltage = new float[MaxNum];
            one.Temp100Res = new float[MaxNum];
            one.TempC = new float[MaxNum];
            // Reset at the start so a stop requested during an earlier run does not end this one
            // immediately.
            this.gStopTestDataFlag = false;
            // The loop ends on a stop request, on reaching MaxNum, on a missing master, on a null
            // reply or on a non-zero result code. In every case the samples gathered so far are
            // saved after the loop.
            while ((this.gStopTestDataFlag == false) && (Count < MaxNum))
            {
                if (this._sfcMaster == null)
                {
                    break;
                }
                var para = await this._sfcMaster.MeasurepHOrpModule();
                if (para == null)
                {
                    this.Message = this.Message + Environment.NewLine + "Measure pH/Orp failed!";
                    break;
                }
                // Same reply layout as Measure: word 0 is the result code, word 1 the status, and
                // words 2-13 hold six floats, two registers each.
                if (para[0] == 0)
                {
                    ushort Stautus = para[1];
                    if (Stautus == 6)
                    {
                        this.Message = this.Message + Environment.NewLine + "Temperature over range!";
                    }
                    else if (Stautus == 8)
                    {
                        this.Message = this.Message + Environment.NewLine + "Temperature nan error!";
                    }

                    float Temp100Res = ModbusUtility.GetSingle(para[3], para[2]);
                    float TempC = ModbusUtility.GetSingle(para[5], para[4]);
                    
                    // Samples are stored at index Count, which advances only after a successful
                    // reading, so the filled part of each array has no gaps.
                    one.Temp100Res[Count] = Temp100Res;
                    one.TempC[Count] = TempC;
                    
                    
                    float pHVoltage = ModbusUtility.GetSingle(para[7], para[6]);
                    float pH = ModbusUtility.GetSingle(para[9], para[8]);
                    one.pHVoltage[Count] = pHVoltage;
                    one.pHValue[Count] = pH;

                    float OrpVoltage = ModbusUtility.GetSingle(para[11], para[10]);
                    float Orp = ModbusUtility.GetSingle(para[13], para[12]);
                    one.OrpVoltage[Count] = OrpVoltage;
                    one.OrpValue[Count] = Orp;

                    // The column header is appended only before the first sample of a run.
                    if(Count==0)
                    {
                        this.Message = this.Message + Environment.NewLine + "pH\t\tpHVoltage\tOrp\t\tOrpVoltage\tTemp100Res\tTempC";
                    }
                    // Each reading is logged with three decimals; for example, a pH of 7.0126 is
                    // shown as 7.013.
                    this.Message = this.Message + Environment.NewLine + pH.ToString("F3") + "\t\t" + pHVoltage.ToString("F3") + "\t\t" + Orp.ToString("F3") + "\t" + OrpVoltage.ToString("F3") + "\t\t" + Temp100Res.ToString("F3") +"\t\t"+ TempC.ToString("F3");

                }
                else
                {
                    this.Message = this.Message + Environment.NewLine + "Measure pH/Orp failed!";
                    break;
                }
                Count++;
                // Checking the flag here skips the one-second wait when Stop was pressed during
                // the measurement. A stop pressed during the delay is seen at the loop condition
                // instead.
                if (this.gStopTestDataFlag == true)
                {
                    break;
                }
                await Task.Delay(1000);        //delay 1s
            }
            // DataNum records how many entries are valid. For example, stopping after three
            // readings saves DataNum 3, while the arrays are still sized MaxNum.
            one.DataNum = Count;
            if (this.CsvpHOrpTestDataSave(one) == false)
            {
                this.Message = this.Message + Environment.NewLine + "pH/ORP test data save failed!";
            }
            else
            {
                this.Message = this.Message + Environment.NewLine + "pH/ORP test data save success!";
            }

        }

        /// <summary>
        /// StopTestData
        /// </summary>
        public void StopTestData()
        {
            // Only sets the shared flag. StartTestData notices it after its current measurement or
            // delay, so its final save still runs.
            this.gStopTestDataFlag = true;
        }
        /// <summary>
        /// data inof
        /// </summary>
        public string Message
        {
            get { return _message; }
            set
            {
                // String.Equals compares by value. Appending a newline and text always produces a
                // different string, so every log append raises a notification.
                if (String.Equals(this._message, value))
                {
                    return;
                }
                this._message = value;
                this.RaisePropertyChanged(nameof(Message));
            }
        }

        /// <summary>
        /// Get StartTestData
        /// </summary>
        public ReactiveCommand StartTestDataCommand
        {
            get { return this._startTestDataCommand; }
            set
            {
                // Every command property follows this pattern: an assignment equal to the current
                // command is ignored, otherwise PropertyChanged is raised. In this class they are
                // assigned only in the constructor.
                if (Equals(this._startTestDataCommand, value))
                {
                    return;
                }
                this._startTestDataCommand = value;
                this.RaisePropertyChanged(nameof(StartTestDataCommand));
            }
        }

        /// <summary>
        /// Get StopTestData
        /// </summary>
        public ReactiveCommand StopTestDataCommand
        {
            get { return this._stopTestDataCommand; }
            set
            {
                if (Equals(this._stopTestDataCommand, value))
                {
                    return;
                }
                this._stopTestDataCommand = value;
                this.RaisePropertyChanged(nameof(StopTestDataCommand));
            }
        }

        /// <summary>
        /// Get the SetSerial
        /// </summary>
        public ReactiveCommand SysSetSerialCommand
        {
            get { return this._sysSetSerialCommand; }
            set
            {
                if (Equals(this._sysSetSerialCommand, value))
                {
                    return;
                }
                this._sysSetSerialCommand = value;
                this.RaisePropertyChanged(nameof(SysSetSerialCommand));
            }
        }

        /// <summary>
        /// Get the SetDeviceName
        /// </summary>
        public ReactiveCommand SysSetDeviceNameCommand
        {
            get { return this._sysSetDeviceNameCommand; }
            set
            {
                if (Equals(this._sysSetDeviceNameCommand, value))
                {
                    return;
                }
                this._sysSetDeviceNameCommand = value;
                this.RaisePropertyChanged(nameof(SysSetDeviceNameCommand));
            }
        }

        /// <summary>
        /// Get the ReadSysPara
        /// </summary>
        public ReactiveCommand SysReadCommand
        {
            get { return this._sysReadCommand; }
            set
            {
                if (Equals(this._sysReadCommand, value))
                {
                    return;
                }
                this._sysReadCommand = value;
                this.RaisePropertyChanged(nameof(SysReadCommand));
            }
        }

        /// <summary>
        /// Get the PowerOff
        /// </summary>
        public ReactiveCommand PowerOffCommand
        {
            get { return this._powerOffCommand; }
            set
            {
                if (Equals(this._powerOffCommand, value))
                {
                    return;
                }
                this._powerOffCommand = value;
                this.RaisePropertyChanged(nameof(PowerOffCommand));
            }
        }

        public ReactiveCommand SetNormalPNCommand
        {
            get { return this._setNormalPNCommand; }
            set
            {
                if (Equals(this._setNormalPNCommand, value))
                {
                    return;
                }
                this._setNormalPNCommand = value;
                this.RaisePropertyChanged(nameof(SetNormalPNCommand));
            }
        }

        public ReactiveCommand SetUSPNCommand
        {
            get { return this._setUSPNCommand; }
            set
            {
                if (Equals(this._setUSPNCommand, value))
                {
                    return;
                }
                this._setUSPNCommand = value;
                this.RaisePropertyChanged(nameof(SetUSPNCommand));
            }
        }

        public ReactiveCommand SysSetHardVersionCommand
        {
            get { return this._sysSetHardVersionCommand; }
            set
            {
                if (Equals(this._sysSetHardVersionCommand, value))
                {
                    return;
                }
                this._sysSetHardVersionCommand = value;
                this.RaisePropertyChanged(nameof(SysSetHardVersionCommand));
            }
        }

        /// <summary>
        /// ReadBattery
        /// </summary>
        public ReactiveCommand BatteryCommand
        {
            get { return this._batteryCommand; }
            set
            {
                if (Equals(this._batteryCommand, value))
                {
                    return;
                }
                this._batteryCommand = value;
                this.RaisePropertyChanged(nameof(BatteryCommand));
            }
        }

        /// <summary>
        /// Measure
        /// </summary>
        public ReactiveCommand MeasureCommand
        {
            get { return this._measureCommand; }
            set
            {
                if (Equals(this._measureCommand, value))
                {
                    return;
                }
                this._measureCommand = value;
                this.RaisePropertyChanged(nameof(MeasureCommand));
            }
        }

        public ReactiveCommand MeasurepH918Command
        {
            get { return this._measurepH918Command; }
            set
            {
                if (Equals(this._measurepH918Command, value))
                {
                    return;
                }
                this._measurepH918Command = value;
                this.RaisePropertyChanged(nameof(MeasurepH918Command));
            }
        }

        public ReactiveCommand CalibpHCommand
        {
            get { return this._calibpHCommand; }
            set
            {
                if (Equals(this._calibpHCommand, value))
                {
                    return;
                }
                this._calibpHCommand = value;
                this.RaisePropertyChanged(nameof(CalibpHCommand));
            }
        }

        public ReactiveCommand CalibORPCommand
        {
            get { return this._calibORPCommand; }
            set
            {
                if (Equals(this._calibORPCommand, value))
                {
                    return;
                }
                this._calibORPCommand = value;
                this.RaisePropertyChanged(nameof(CalibORPCommand));
            }
        }

        public ReactiveCommand ReadRCommand
        {
            get { return this._readRCommand; }
            set
            {
                if (Equals(this._readRCommand, value))
                {
                    return;
                }
                this._readRCommand = value;
                this.RaisePropertyChanged(nameof(ReadRCommand));
            }
        }

        /// <summary>
        /// save calib para
        /// </summary>
        public ReactiveCommand SaveCalibParaCommand
        {
            get { return this._saveCalibParaCommand; }
            set
            {
                if (Equals(this._saveCalibParaCommand, value))
                {
                    return;
                }
                this._saveCalibParaCommand = value;
                this.RaisePropertyChanged(nameof(SaveCalibParaCommand));
            }
        }

        /// <summary>
        /// Get the ORPCalibpSolution
        /// </summary>
        public float ORPCalibpSolution
        {
            get { return this._orpCalibpSolution; }
            set
            {
                // Floats are compared with ==. Assigning NaN always counts as a change, because
                // NaN never equals itself.
                if (this._orpCalibpSolution == value)
                {
                    return;
                }
                this._orpCalibpSolution = value;
                this.RaisePropertyChanged(nameof(ORPCalibpSolution));
            }
        }

        /// <summary>
        /// Get the SysProductNumber
        /// </summary>
        public uint SysProductNumber
        {
            get { return this._sysProductNumber; }
            set
            {
                // Set from the system read and used for both the calibration record and the
                // test-data record.
                if (this._sysProductNumber == value)
                {
                    return;
                }
                this._sysProductNumber = value;
                this.RaisePropertyChanged(nameof(SysProductNumber));
            }
        }

        /// <summary>
        /// Get the SysDeviceName
        /// </summary>
        public string SysDeviceName
        {
            get { return this._sysDeviceName; }
            set
            {
                // The static String.Equals treats two nulls as equal, so assigning null to an
                // already-null name raises nothing.
                if (String.Equals(this._sysDeviceName, value))
                {
                    return;
                }
                this._sysDeviceName = value;
                this.RaisePropertyChanged(nameof(SysDeviceName));
            }
        }

        /// <summary>
        /// Get the Serial
        /// </summary>
        public string SysSerial
        {
            get { return this._sysSerial; }
            set
            {
                // Used both as the value sent by SetSystemSerial and as the target of the trimmed
                // serial read back from the device.
                if (String.Equals(this._sysSerial, value))
                {
                    return;
                }
                this._sysSerial = value;
                this.RaisePropertyChanged(nameof(SysSerial));
            }
        }

        /// <summary>
        /// Get the SysHardVersion
        /// </summary>
        public string SysHardVersion
        {
            get { return this._sysHardVersion; }
            set
            {
                // Holds the text sent by SetSystemHardversion and the trimmed value read back by
                // GetSystemParameters.
                if (String.Equals(this._sysHardVersion, value))
                {
                    return;
                }
                this._sysHardVersion = value;
                this.RaisePropertyChanged(nameof(SysHardVersion));
            }
        }

        /// <summary>
        /// Get the SysSoftVersion
        /// </summary>
        public string SysSoftVersion
        {
            get { return this._sysSoftVersion; }
            set
            {
                // Only filled from the device; no method here writes it.
                if (String.Equals(this._sysSoftVersion, value))
                {
                    return;
                }
                this._sysSoftVersion = value;
                this.RaisePropertyChanged(nameof(SysSoftVersion));
            }
        }

        /// <summary>
        /// Get the ParaRead
        /// </summary>
        public ReactiveCommand ParaReadCommand
        {
            get { return this._paraReadCommand; }
            set
            {
                if (Equals(this._paraReadCommand, value))
                {
                    return;
                }
                this._paraReadCommand = value;
                this.RaisePropertyChanged(nameof(ParaReadCommand));
            }
        }

        /// <summary>
        /// Get the PararWrite
        /// </summary>
        public ReactiveCommand ParaWriteCommand
        {
            get { return this._paraWriteCommand; }
            set
            {
                if (Equals(this._paraWriteCommand, value))
                {
                    return;
                }
                this._paraWriteCommand = value;
                this.RaisePropertyChanged(nameof(ParaWriteCommand));
            }
        }

        /// <summary>
        /// Get the ClearRunTime
        /// </summary>
        public ReactiveCommand ClearRunTimeCommand
        {
            get { return this._clearRunTimeCommand; }
            set
            {
                if (Equals(this._clearRunTimeCommand, value))
                {
                    return;
                }
                this._clearRunTimeCommand = value;
                this.RaisePropertyChanged(nameof(ClearRunTimeCommand));
            }
        }

        public ReactiveCommand SetPowerOffTimeCommand
        {
            get { return this._setPowerOffTimeCommand; }
            set
            {
                if (Equals(this._setPowerOffTimeCommand, value))
                {
                    return;
                }
                this._setPowerOffTimeCommand = value;
                this.RaisePropertyChanged(nameof(SetPowerOffTimeCommand));
            }
        }

        /// <summary>
        /// Get the pHAcidSlope
        /// </summary>
        public float pHAcidSlope
        {
            get { return this._pHAcidSlope; }
            set
            {
                // Filled from pHGainAcid and sent back under the same name by SetParameters; also
                // mirrored into the calibration record.
                if (this._pHAcidSlope == value)
                {
                    return;
                }
                this._pHAcidSlope = value;
                this.RaisePropertyChanged(nameof(pHAcidSlope));
            }
        }

        /// <summary>
        /// Get the pHAcidIntercept
        /// </summary>
        public float pHAcidIntercept
        {
            get { return this._pHAcidIntercept; }
            set
            {
                // Filled from pHInterceptAcid and sent back under that name; mirrored into the
                // calibration record.
                if (this._pHAcidIntercept == value)
                {
                    return;
                }
                this._pHAcidIntercept = value;
                this.RaisePropertyChanged(nameof(pHAcidIntercept));
            }
        }

        /// <summary>
        /// Get the pHBaseSlope
        /// </summary>
        public float pHBaseSlope
        {
            get { return this._pHBaseSlope; }
            set
            {
                // Filled from pHGainBase and sent back under that name; mirrored into the
                // calibration record.
                if (this._pHBaseSlope == value)
                {
                    return;
                }
                this._pHBaseSlope = value;
                this.RaisePropertyChanged(nameof(pHBaseSlope));
            }
        }

        /// <summary>
        /// Get the pHBaseIntercept
        /// </summary>
        public float pHBaseIntercept
        {
            get { return this._pHBaseIntercept; }
            set
            {
                // Filled from pHInterceptBase and sent back under that name; mirrored into the
                // calibration record.
                if (this._pHBaseIntercept == value)
                {
                    return;
                }
                this._pHBaseIntercept = value;
                this.RaisePropertyChanged(nameof(pHBaseIntercept));
            }
        }

        /// <summary>
        /// Get the OrpSlope
        /// </summary>
        public float OrpSlope
        {
            get { return this._orpSlope; }
            set
            {
                // CalibORP reads this right after its parameter re-read and copies it into the
                // calibration record.
                if (this._orpSlope == value)
                {
                    return;
                }
                this._orpSlope = value;
                this.RaisePropertyChanged(nameof(OrpSlope));
            }
        }

        /// <summary>
        /// Get the OrpSolution
        /// </summary>
        public float OrpSolution
        {
            get { return this._orpSolution; }
            set
            {
                // The device's stored ORP solution. The calibration record takes this value on
                // each parameter read, until a successful CalibORP replaces it with the entered
                // solution.
                if (this._orpSolution == value)
                {
                    return;
                }
                this._orpSolution = value;
                this.RaisePropertyChanged(nameof(OrpSolution));
            }
        }

        /// <summary>
        /// Get the pH7Voltage
        /// </summary>
        public float pH7Voltage
        {
            get { return this._pH7Voltage; }
            set
            {
                // This property is the only thing that changes _pH7Voltage; it is not part of the
                // parameter read or write.
                if (this._pH7Voltage == value)
                {
                    return;
                }
                this._pH7Voltage = value;
                this.RaisePropertyChanged(nameof(pH7Voltage));
            }
        }

        /// <summary>
        /// Get the pH7CalibVoltage
        /// </summary>
        public float pH7CalibVoltage
        {
            get { return this._pH7CalibVoltage; }
            set
            {
                // Mirrored into the calibration record as pH7Voltage by GetParameters, and sent
                // back by SetParameters.
                if (this._pH7CalibVoltage == value)
                {
                    return;
                }
                this._pH7CalibVoltage = value;
                this.RaisePropertyChanged(nameof(pH7CalibVoltage));
            }
        }

        /// <summary>
        /// Get the pH4CalibVoltage
        /// </summary>
        public float pH4CalibVoltage
        {
            get { return this._pH4CalibVoltage; }
            set
            {
                // Mirrored into the calibration record as pH4Voltage by GetParameters.
                if (this._pH4CalibVoltage == value)
                {
                    return;
                }
                this._pH4CalibVoltage = value;
                this.RaisePropertyChanged(nameof(pH4CalibVoltage));
            }
        }

        /// <summary>
        /// Get the pH10CalibVoltage
        /// </summary>
        public float pH10CalibVoltage
        {
            get { return this._pH10CalibVoltage; }
            set
            {
                // Mirrored into the calibration record as pH10Voltage by GetParameters.
                if (this._pH10CalibVoltage == value)
                {
                    return;
                }
                this._pH10CalibVoltage = value;
                this.RaisePropertyChanged(nameof(pH10CalibVoltage));
            }
        }

        /// <summary>
        /// Get the BTLEConfigFlag
        /// </summary>
        public ushort BTLEConfigFlag
        {
            get { return this._btleConfigFlag; }
            set
            {
                // Round-trips through GetParameters and SetParameters without being interpreted
                // here.
                if (this._btleConfigFlag == value)
                {
                    return;
                }
                this._btleConfigFlag = value;
                this.RaisePropertyChanged(nameof(BTLEConfigFlag));
            }
        }

        /// <summary>
        /// Get the BatteryLowVoltage10
        /// </summary>
        public ushort BatteryLowVoltage10
        {
            get { return this._batteryLowVoltage10; }
            set
            {
                // Round-trips through the parameter read and write unchanged unless edited in the
                // view.
                if (this._batteryLowVoltage10 == value)
                {
                    return;
                }
                this._batteryLowVoltage10 = value;
                this.RaisePropertyChanged(nameof(BatteryLowVoltage10));
            }
        }

        /// <summary>
        /// Get the TempRtdCurrent
        /// </summary>
        public float TempRtdCurrent
        {
            get { return this._tempRtdCurrent; }
            set
            {
                // Round-trips through the parameter read and write along with TempR0 and TempRtda.
                if (this._tempRtdCurrent == value)
                {
                    return;
                }
                this._tempRtdCurrent = value;
                this.RaisePropertyChanged(nameof(TempRtdCurrent));
            }
        }

        /// <summary>
        /// Get the TempR0
        /// </summary>
        public float TempR0
        {
            get { return this._tempR0; }
            set
            {
                if (this._tempR0 == value)
                {
                    return;
                }
                this._tempR0 = value;
                this.RaisePropertyChanged(nameof(TempR0));
            }
        }

        /// <summary>
        /// Get the TempRtda
        /// </summary>
        public float TempRtda
        {
            get { return this._tempRtda; }
            set
            {
                if (this._tempRtda == value)
                {
                    return;
                }
                this._tempRtda = value;
                this.RaisePropertyChanged(nameof(TempRtda));
            }
        }

        /// <summary>
        /// Get the BatteryVoltage
        /// </summary>
        public ushort BatteryVoltage
        {
            get { return this._batteryVoltage; }
            set
            {
                // Filled by the parameter read and sent back by SetParameters. ReadBattery logs
                // its own reading without storing it here.
                if (this._batteryVoltage == value)
                {
                    return;
                }
                this._batteryVoltage = value;
                this.RaisePropertyChanged(nameof(BatteryVoltage));
            }
        }

        /// <summary>
        /// Get the RunTimeSec
        /// </summary>
        public uint RunTimeSec
        {
            get { return this._runTimeSec; }
            set
            {
                // Filled from para.RunTime. ClearRunTime clears it on the device, but this value
                // changes only on the next GetParameters.
                if (this._runTimeSec == value)
                {
                    return;
                }
                this._runTimeSec = value;
                this.RaisePropertyChanged(nameof(RunTimeSec));
            }
        }

        /// <summary>
        /// Get the PowerOffTime
        /// </summary>
        public ushort PowerOffTime
        {
            get { return this._powerOffTime; }
            set
            {
                // Bound input for SetSysPowerOffTime, refreshed by GetParameters; SetParameters
                // does not send it.
                if (this._powerOffTime == value)
                {
                    return;
                }
                this._powerOffTime = value;
                this.RaisePropertyChanged(nameof(PowerOffTime));
            }
        }
        #endregion
    }
}
