/*
 * Exposes device operations of a Modbus RTU slave as async methods on top of
 * SfcbootModbusRtuMaster. Two transports are used: plain holding-register reads and
 * multiple-register writes at fixed addresses declared below, and ExecuteSubFuncCodeRequest for
 * the cl file, firmware upgrade, datalog and level-log exchanges. Many measurement methods follow
 * a write-command, fixed-delay, read-back sequence on the same address, and several poll a result
 * register where 0xFFFF means busy. Most methods catch exceptions, log them with LogUtil.Info and
 * return a sentinel (null, false, -1, "failed"), so callers must check results rather than rely on
 * exceptions. The only target is the base class's SlaveAddress, which no method here changes.
 */
using Modbus.IO;
using Modbus.Utility;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using torsaTix.Model;
using torsaTix.Model.Solrario;
using torsaTix.Model.SubFuncCode;

namespace torsaTix.Modbus.SubFuncCode
{
    public class ModbusRtuSfcMaster : SfcbootModbusRtuMaster
    {
        /// <summary>
        /// Register map for the methods below: each Reg constant is a start address and its RegNum
        /// partner is the count of 16-bit registers read or written there. Several addresses serve
        /// as both command register (written) and result register (read back).
        /// </summary>
        public const ushort WorkStatusReg = 49000;
        private const ushort SysPNReg = 41004;
        private const ushort SysPNRegNum = 2;
        protected const ushort SysDeviceNameReg = 41006;
        protected const ushort SysDeviceNameRegNum = 8;
        private const ushort SysSerialReg = 41014;
        private const ushort SysSerialRegNum = 8;
        private const ushort SysHardvesionReg = 41022;
        private const ushort SysHardvesionRegNum = 8;
        private const ushort SysSP800DeviceTypeReg = 41040;
        private const ushort SysSP800DeviceTypeRegNum = 1;
        private const ushort SysBrareliaFlagReg = 41038;
        private const ushort SysBrareliaFlagRegNum = 1;
        /// <summary>
        /// Static and writable, so a change made through any instance affects what every instance
        /// writes in SysSetCtFlag.
        /// </summary>
        public static ushort SysBrareliaFlag = 42330;
        /// <summary>
        /// The 46-register block read by GetSystemParametersAsync spans 41000 to 41045, so it
        /// covers the product number (41004), device name (41006), serial (41014), hardware version
        /// (41022), flag (41038) and device type (41040) registers that the setters below write
        /// individually.
        /// </summary>
        private const ushort SysReg = 41000;
        private const ushort SysRegNum = 46;
        private const ushort SysEnableTurbModeReg = 49085;
        private const ushort SysEnableTurbModeRegNum = 1;
        /// <summary>
        /// SysGetIsTurbModelEnable reports enabled only when the register holds exactly this value;
        /// any other nonzero value reads back as disabled.
        /// </summary>
        private const ushort EnableTurbFlag = 9337;
        private const ushort SysSaveParaAsFactoryReg = 49095;
        private const ushort SysSaveParaAsFactoryRegNum = 1;
        public const ushort CommReg = 42000;
        /// <summary>
        /// Instance field rather than a constant, so it is evaluated by
        /// CommParameters.GetRegLength() when each instance is created, and ReadCommParameters
        /// requires a reply of exactly this many registers.
        /// </summary>
        public ushort CommRegNum = CommParameters.GetRegLength();
        public const ushort FactoryDefaultReg = 49001;
        public const ushort RebootBTLEReg = 49056;
        public const ushort SetupDefaultReg = 49014;
        public const ushort PtsaAutoCurrentReg = 49005;
        public const ushort PtsaReadAutoCurrentResult = 49026;
        public const ushort PtsaReadAdReg = 49009;
        public const ushort PtsaReadAdRegNum = 8;
        public const ushort PtsaAdvCalReg = 49020;
        public const ushort PtsaAdvCalRegNum = 40;
        private const ushort PtsaShieldCheckReg = 49034;
        private const ushort PtsaShieldCheckRegNum = 2;
        public const ushort PtsaReadReg = 49057;
        public const ushort PtsaCalZeroReg = 49058;
        public const ushort PtsaCalSolutionReg = 49059;
        public const ushort PtsaStartTestDataReg = 49089;
        public const ushort PtsaStartTestDataRegNum = 1;
        public const ushort PtsaReadTestDataReg = 49090;
        public const ushort PtsaReadS365DataReg = 49091;
        private const ushort PtsaControlMeasureReg = 49093;
        /// <summary>
        /// Instance field that sizes the one-register array written by PtsaEnableMeasure.
        /// </summary>
        private ushort PtsaControlMeasureRegNum = 1;
        public const ushort FluoresceinAutoCurrentLowReg = 49023;
        public const ushort FluoresceinAutoCurrentMidReg = 49036;
        public const ushort FluoresceinAutoCurrentHighReg = 49038;
        public const ushort FluoresceinReadAdLowReg = 49018;
        public const ushort FluoresceinReadAdMidReg = 49037;
        public const ushort FluoresceinReadAdHighReg = 49039;
        public const ushort FluoresceinReadAutoCurrentResult = 49027;
        public const ushort FlcnReadReg = 49060;
        public const ushort FlcnCalZeroReg = 49061;
        public const ushort FlcnCalLowSolutionReg = 49062;
        public const ushort FlcnCalMidSolutionReg = 49063;
        public const ushort FlcnCalHighSolutionReg = 49064;
        public const ushort ColorimetryReadADReg = 49011;
        public const ushort ColorimetryAutoCurrentReg = 49010;
        public const ushort ColorimetryReadAutoCurrentResultReg = 49030;
        public const ushort TurbidityReadAdReg = 49013;
        public const ushort TurbidityAutoCurrentLowReg = 49024;
        public const ushort TurbidityAutoCurrentHighReg = 49025;
        public const ushort TurbidityReadAutoCurrentLowResultReg = 49028;
        public const ushort TurbidityReadAutoCurrentHighResultReg = 49029;
        public const ushort TurbidityReadReg = 49052;
        public const ushort TurbidityCalZeroReg = 49053;
        public const ushort TurbidityCalSample1Reg = 49054;
        public const ushort TurbidityCalSample2Reg = 49055;
        public const ushort ConductivityCalReg = 49019;
        public const ushort ConductivityCalRegWriteNum = 1;
        public const ushort ConductivityCalRegReadNum = 2;
        public const ushort CondCalibReg = 49075;
        public const ushort SetCondCalSolutionRegNum = 2;
        public const ushort CalCondRegNum = 2;
        public const ushort CondMeasurebReg = 49076;
        public const ushort CondMeasurebRegNum = 3;
        public const ushort pHCalibReg = 49077;
        public const ushort SetpHCalSolutionRegNum = 1;
        public const ushort CalpHRegNum = 2;
        public const ushort pHMeasurebReg = 49078;
        public const ushort pHMeasurebRegNum = 3;
        public const ushort OrpCalibReg = 49079;
        public const ushort SetOrpCalSolutionRegNum = 1;
        public const ushort CalOrpRegNum = 2;
        public const ushort OrpMeasurebReg = 49080;
        public const ushort OrpMeasurebRegNum = 3;
        public const ushort ReadBootVersionReg = 49025;
        private const ushort FuncPowerOffTimeReg = 49032;
        private const ushort FuncPowerOffTimeRegNum = 1;
        private const ushort FuncScreenOffTimeReg = 49033;
        private const ushort FuncScreenOffTimeRegNum = 1;
        private const ushort FuncReadTemperatureReg = 49071;
        private const ushort FuncReadTemperatureRegRegNum = 4;
        /// <summary>
        /// Passed straight to ExecuteSubFuncCodeRequest as the function code for the level-log
        /// exchanges, where the other sub-function methods use constants from SubFuncCodeRequest.
        /// </summary>
        private const byte LevelLogFuncCode = 71;

        /// <summary>
        /// Used by ReadDatalogRecord to turn a record index into a byte offset inside a datalog
        /// file: offset = index * 64 + 20, so record 3 starts at byte 212.
        /// </summary>
        protected readonly int DatalogHeaderSize = 20;
        protected readonly int DatalogRecordSize = 64;

        /// <summary>
        /// Adds no setup of its own; stream, slave address and mac are handled by the base class.
        /// </summary>
        public ModbusRtuSfcMaster(IStreamResource streamResource, byte slaveAddress, string mac)
            : base(streamResource, slaveAddress, mac)
        {
        }

        #region 穿墙线电导率测量

        /// <summary>
        /// Asks for the count with the cl function's get-number sub-function and no payload. Only a
        /// Modbus slave exception is caught; other exceptions reach the caller.
        /// </summary>
        public async Task<int> ReadClNumber()
        {
            try
            {
                var response = await ExecuteSubFuncCodeRequest(SubFuncCodeRequest.ClFuncCode, (ushort)SubFuncCodeRequest.ClFuncCode1.FunctionGetNumberID, null);
                if (response == null)
                {
                    return -1;
                }

                // The count is a 32-bit value taken with NetworkEndian.ToUInt32 starting at byte 1
                // of the reply, so byte 0 of DataBytes is not part of it.
                return (int)NetworkEndian.ToUInt32(response.DataBytes, 1);
            }
            catch (global::Modbus.SlaveException)
            {
                return -1;
            }
        }

        /// <summary>
        /// Sends the index as the request payload and leaves decoding of the reply to ParseClFile;
        /// null means no reply or a slave exception.
        /// </summary>
        public async Task<ClFile> ReadClFile(int index)
        {
            try
            {
                var response = await ExecuteSubFuncCodeRequest(SubFuncCodeRequest.ClFuncCode,
                                                               (ushort)SubFuncCodeRequest.ClFuncCode1.FunctionGetFileID,
                                                               new SubFuncCodeRequestData(index));
                if (response == null)
                {
                    return null;
                }

                return response.ParseClFile();
            }
            catch (global::Modbus.SlaveException)
            {
                return null;
            }
        }

        /// <summary>
        /// Begins a configuration exchange on the cl function code; StartClWrite, WriteClFile and
        /// EndClWrite send its begin, set-file and end sub-functions, and the caller is responsible
        /// for issuing them in that sequence. Each reports success only when a reply arrived with
        /// ErrorCode 0.
        /// </summary>
        public async Task<bool> StartClWrite()
        {
            try
            {
                var response = await ExecuteSubFuncCodeRequest(SubFuncCodeRequest.ClFuncCode,
                                                               (ushort)SubFuncCodeRequest.ClFuncCode1.FunctionConfigBeginID,
                                                               null);
                if (response == null)
                {
                    return false;
                }

                return response.ErrorCode == 0;
            }
            catch (global::Modbus.SlaveException)
            {
                return false;
            }
        }

        /// <summary>
        /// Sends one cl file, serialised by SubFuncCodeRequestData, with the set-file sub-function;
        /// false on no reply, a nonzero ErrorCode or a slave exception.
        /// </summary>
        public async Task<bool> WriteClFile(ClFile clFile)
        {
            try
            {
                var response = await ExecuteSubFuncCodeRequest(SubFuncCodeRequest.ClFuncCode, (ushort)SubFuncCodeRequest.ClFuncCode1.FunctionSetFileID, new SubFuncCodeRequestData(clFile));
                if (response == null)
                {
                    return false;
                }

                return response.ErrorCode == 0;
            }
            catch (global::Modbus.SlaveException)
            {
                return false;
            }
        }

        /// <summary>
        /// Sends the end sub-function that closes the exchange opened by StartClWrite.
        /// </summary>
        public async Task<bool> EndClWrite()
        {
            try
            {
                var response = await ExecuteSubFuncCodeRequest(SubFuncCodeRequest.ClFuncCode, (ushort)SubFuncCodeRequest.ClFuncCode1.FunctionConfigEndID, null);
                if (response == null)
                {
                    return false;
                }

                return response.ErrorCode == 0;
            }
            catch (global::Modbus.SlaveException)
            {
                return false;
            }
        }

        #endregion 穿墙线电导率测量

        #region 固件升级

        /// <summary>
        /// 返回值说明：
        /// 返回0 - 获取文件信息失败
        /// 返回1 - 当前工作在Boot状态，可以升级；
        /// 返回2 - 当前工作在App状态，可以升级；
        /// </summary>
        public async Task<uint> GetUpdateFileInfo(char[] fileName, uint fileSize)
        {
            //在Boot状态还是App状态
            uint state = 0;

            // The 36-byte request is zero-filled on creation, so a name shorter than 32 chars is
            // padded with zero bytes and a longer one is cut at 32. Each char is cast to byte,
            // keeping only its low 8 bits.
            byte[] requestData = new byte[36];
            //文件名 32字节
            for (int i = 0; i < 32 && i < fileName.Length; i++)
            {
                requestData[i] = (byte)fileName[i];
            }
            //文件长度，以字节为单位，32位整数
            requestData[32] = (byte)(fileSize);
            // Size goes in little-endian order, lowest byte first: 0x00012345 is stored as 45 23
            // 01 00 in bytes 32 to 35.
            requestData[33] = (byte)(fileSize >> 8);
            requestData[34] = (byte)(fileSize >> 16);
            requestData[35] = (byte)(fileSize >> 24);

            try
            {
                var response = await ExecuteSubFuncCodeRequest(SubFuncCodeRequest.UpgradeFuncCode,
                                                               (ushort)SubFuncCodeRequest.UpgradeFuncCode1.FunctionUpdateDownload,
                                                               new SubFuncCodeRequestData(requestData));
                if (response == null)
                {
                    return 0;
                }

                // The state is read from the first four reply bytes, lowest byte first. On a slave
                // exception state is still 0, so the caller sees the same 0 as a missing reply.
                state = response.DataBytes[0] + ((uint)response.DataBytes[1] << 8) +
                    ((uint)response.DataBytes[2] << 16) + ((uint)response.DataBytes[3] << 24);
                return state;
            }
            catch (global::Modbus.SlaveException)
            {
                return state;
            }
        }

        #endregion 固件升级

        /// <summary>
        /// 1：出厂模式；0：用户模式
        /// </summary>
        public async Task<string> SetWorkStatus(string workStatus)
        {
            // Only the exact, case-sensitive string "factory" writes 1; any other value, including
            // null, writes 0 (user mode).
            var InstrumentReg = new ushort[1];
            if (workStatus == "factory")
            {
                InstrumentReg[0] = 1;
            }
            else
            {
                InstrumentReg[0] = 0;
            }
            try
            {
                await WriteMultipleRegisters(SlaveAddress, WorkStatusReg, InstrumentReg);
            }
            catch (Exception e)
            {
                LogUtil.Info(e);
                return "failed";
            }
            return "OK!";
        }

        public async Task<string> GetWorkStatus()
        {
            ushort[] response;
            try
            {
                // Any nonzero value in the register is reported as factory status, not just 1.
                response = await ReadHoldingRegistersAsync(SlaveAddress, WorkStatusReg, (ushort)1);
            }
            catch (Exception e)
            {
                LogUtil.Info(e);
                return "failed";
            }
            if (response[0] != 0)
            {
                return "Factory work status!";
            }
            return "User work status!";
        }

        public async Task<bool> SysSetProductNumber(uint PN)
        {
            bool rc = false;

            // BitConverter.GetBytes follows the host byte order; on a little-endian host regs[0]
            // gets the low 16 bits and regs[1] the high 16 bits, so 0x00012345 is written as
            // 0x2345 then 0x0001.
            var regs = new ushort[SysPNRegNum];
            byte[] bytes = BitConverter.GetBytes(PN);
            regs[0] = (ushort)((bytes[1] << 8) + bytes[0]);
            regs[1] = (ushort)((bytes[3] << 8) + bytes[2]);

            try
            {
                await WriteMultipleRegisters(SlaveAddress, SysPNReg, regs);
                rc = true;
            }
            catch (Exception e)
            {
                LogUtil.Info(e);
                rc = false;
            }

            return rc;
        }

        public async Task<bool> SysSetDeviceName(string deviceName)
        {
            bool rc = false;

            // deviceName must not be null: ToCharArray runs before the try, so a null argument
            // throws to the caller instead of returning false.
            var regs = new ushort[SysDeviceNameRegNum];
            char[] chars = deviceName.ToCharArray();
            char[] temp = new char[16];

            // Normalises the text to exactly 16 chars, cutting longer names and padding shorter
            // ones with '\0', to fill the 8 registers.
            for (int i = 0; i < 16; ++i)
            {
                if (i < chars.Length)
                    temp[i] = chars[i];
                else
                    temp[i] = '\0';
            }

            // Packs two chars per register with the even-index char in the low byte and the
            // odd-index char in the high byte, so "AB" becomes 0x4241. The packing assumes every
            // char fits in one byte.
            for (int i = 0; i < 8; ++i)
            {
                regs[i] = temp[i * 2 + 1];
                regs[i] <<= 8;
                regs[i] += temp[i * 2];
            }

            try
            {
                await WriteMultipleRegisters(SlaveAddress, SysDeviceNameReg, regs);
                rc = true;
            }
            catch (Exception e)
            {
                LogUtil.Info(e);
                rc = false;
            }

            return rc;
        }

        /// <summary>
        /// Same 16-char, two-chars-per-register packing as SysSetDeviceName, written to the serial
        /// registers; a null serial throws before the try.
        /// </summary>
        public async Task<bool> SysSetSerial(string serial)
        {
            bool res = false;
            var regs = new ushort[SysSerialRegNum];
            char[] chars = serial.ToCharArray();
            char[] temp = new char[16];

            for (int i = 0; i < 16; ++i)
            {
                if (i < chars.Length)
                    temp[i] = chars[i];
                else
                    temp[i] = '\0';
            }

            for (int i = 0; i < 8; ++i)
            {
                regs[i] = temp[i * 2 + 1];
                regs[i] <<= 8;
                regs[i] += temp[i * 2];
            }
            try
            {
                await WriteMultipleRegisters(SlaveAddress, SysSerialReg, regs);
                res = true;
            }
            catch (Exception excepiton)
            {
                LogUtil.Info(excepiton);
            }

            return res;
        }

        /// <summary>
        /// Same 16-char packing as SysSetDeviceName, written to the hardware version registers that
        /// SysGetHardVersion reads back.
        /// </summary>
        public async Task<bool> SysSetHardversion(string hardversion)
        {
            bool rc = false;

            var regs = new ushort[SysHardvesionRegNum];
            char[] chars = hardversion.ToCharArray();
            char[] temp = new char[16];

            for (int i = 0; i < 16; ++i)
            {
                if (i < chars.Length)
                    temp[i] = chars[i];
                else
                    temp[i] = '\0';
            }

            for (int i = 0; i < 8; ++i)
            {
                regs[i] = temp[i * 2 + 1];
                regs[i] <<= 8;
                regs[i] += temp[i * 2];
            }

            try
            {
                await WriteMultipleRegisters(SlaveAddress, SysHardvesionReg, regs);
                rc = true;
            }
            catch (Exception e)
            {
                LogUtil.Info(e);
                rc = false;
            }

            return rc;
        }

        public async Task<string> SysGetHardVersion()
        {
            string Hard = null;

            ushort startAddress = SysHardvesionReg;
            ushort numberOfPoints = SysHardvesionRegNum;

            try
            {
                // A reply of any length other than 8 registers leaves the result null, as does any
                // exception; conversion to text is delegated to ModbusUtility.
                ushort[] response = await ReadHoldingRegistersAsync(SlaveAddress, startAddress, numberOfPoints);

                if (response != null && response.Length == numberOfPoints)
                {
                    byte[] buf = ModbusUtility.GetAsciiBytes(response, 0, numberOfPoints);
                    char[] temp = new char[buf.Length];
                    for (int i = 0; i < buf.Length; ++i)
                    {
                        temp[i] = (char)buf[i];
                    }
                    Hard = ModbusUtility.ConvertCharToString(temp);
                }
            }
            catch (Exception e)
            {
                LogUtil.Info(e);
                Hard = null;
            }

            return Hard;
        }

        public async Task<bool> SysSP800SetDeviceType(ushort DeviceType)
        {
            bool rc = false;

            ushort reg = SysSP800DeviceTypeReg;
            var regs = new ushort[SysSP800DeviceTypeRegNum];

            regs[0] = DeviceType;

            try
            {
                await WriteMultipleRegisters(SlaveAddress, reg, regs);
                rc = true;
            }
            catch (Exception e)
            {
                LogUtil.Info(e);
                rc = false;
            }

            return rc;
        }

        /// <summary>
        /// Wraps the answer in a one-element array so that null can mean the hardware version could
        /// not be read, separate from a plain false.
        /// </summary>
        public async Task<bool[]> IsSP400SeriesNewVersion()
        {
            string Hardver = await SysGetHardVersion();
            if (Hardver == null)
                return null;

            bool[] isSP900Series = new bool[1];
            isSP900Series[0] = false;
            // True only when the version text starts with 'v' or 'V' followed by a digit: "V2.1"
            // gives true, while "2.1", "vx" and "v" give false. The length check keeps the
            // second-character test from indexing past a one-char string.
            if (Hardver.Length >= 2 && (Hardver[0] == 'v' || Hardver[0] == 'V'))
            {
                if ('0' <= Hardver[1] && Hardver[1] <= '9')
                {
                    isSP900Series[0] = true;
                }
            }
            return isSP900Series;
        }

        /// <summary>
        /// True writes the constant SysBrareliaFlag to the flag register, and false writes 0.
        /// SysBrareliaFlag is a mutable public static, so whatever value it currently holds is the
        /// one written.
        /// </summary>
        public async Task<bool> SysSetCtFlag(bool isBrarelia)
        {
            bool res = false;
            var regs = new ushort[SysBrareliaFlagRegNum];
            if (isBrarelia)
            {
                regs[0] = SysBrareliaFlag;
            }
            else
            {
                regs[0] = 0;
            }
            try
            {
                await WriteMultipleRegisters(SlaveAddress, SysBrareliaFlagReg, regs);
                res = true;
            }
            catch (Exception exception)
            {
                LogUtil.Info(exception);
            }

            return res;
        }

        public async Task<SysParameter> GetSystemParametersAsync()
        {
            SysParameter parameter = null;
            try
            {
                // Reads the whole system block in one request and parses it only if exactly 46
                // registers came back. Cancellation returns null without logging, while other
                // exceptions are logged.
                ushort[] Reg = await ReadHoldingRegistersAsync(SlaveAddress, SysReg, SysRegNum);
                if (Reg != null && Reg.Length == SysRegNum)
                {
                    parameter = new SysParameter();
                    parameter.Parse(Reg);
                }
            }
            catch (TaskCanceledException)
            {
            }

            catch (Exception e)
            {
                LogUtil.Info(e.ToString());
            }

            return parameter;
        }

        /// <summary>
        /// Writes EnableTurbFlag to enable and 0 to disable; SysGetIsTurbModelEnable reads the same
        /// register back.
        /// </summary>
        public async Task<bool> SysEnableTurbModel(bool Enable)
        {
            bool res = false;
            var regs = new ushort[SysEnableTurbModeRegNum];
            ushort addr = SysEnableTurbModeReg;
            if (Enable)
            {
                regs[0] = EnableTurbFlag;
            }
            else
            {
                regs[0] = 0;
            }
            try
            {
                await WriteMultipleRegisters(SlaveAddress, addr, regs);
                res = true;
            }
            catch (Exception exception)
            {
                LogUtil.Info(exception);
            }

            return res;
        }

        /// <summary>
        /// Returns a one-element array, or null when the read fails, is cancelled or returns a
        /// wrong length, so a failed read is not mistaken for "disabled".
        /// </summary>
        public async Task<bool[]> SysGetIsTurbModelEnable()
        {
            bool[] res = null;
            ushort addr = SysEnableTurbModeReg;
            ushort num = SysEnableTurbModeRegNum;
            try
            {
                ushort[] Reg = await ReadHoldingRegistersAsync(SlaveAddress, addr, num);
                if (Reg != null && Reg.Length == num)
                {
                    res = new bool[SysEnableTurbModeRegNum];
                    if (Reg[0] == EnableTurbFlag)
                    {
                        res[0] = true;
                    }
                    else
                    {
                        res[0] = false;
                    }
                }
            }
            catch (TaskCanceledException)
            {
            }

            catch (Exception e)
            {
                LogUtil.Info(e.ToString());
            }

            return res;
        }

        /// <summary>
        /// Writes 1 to the save-as-factory register; true only means the write went through, not
        /// that the device finished saving.
        /// </summary>
        public async Task<bool> SysSaveParaAsFactory()
        {
            bool res = false;
            var regs = new ushort[SysSaveParaAsFactoryRegNum];
            ushort addr = SysSaveParaAsFactoryReg;
            regs[0] = 1;
            try
            {
                await WriteMultipleRegisters(SlaveAddress, addr, regs);
                res = true;
            }
            catch (Exception exception)
            {
                LogUtil.Info(exception);
            }

            return res;
        }

        public async Task<CommParameters> ReadCommParameters(bool isRadarSensor)
        {
            ushort startAddress = CommReg;
            ushort numberOfPoints = CommRegNum;
            CommParameters parameter = null;
            try
            {
                // Reads CommRegNum registers from 42000 and lets CommParameters.Parse interpret
                // them, with isRadarSensor passed through to the parser.
                ushort[] Reg = await ReadHoldingRegistersAsync(SlaveAddress, startAddress, numberOfPoints);
                if (Reg != null && Reg.Length == numberOfPoints)
                {
                    parameter = new CommParameters();
                    parameter.Parse(Reg,isRadarSensor);
                }
            }
            catch (TaskCanceledException)
            {
            }

            catch (Exception e)
            {
                LogUtil.Info(e.ToString());
            }

            return parameter;
        }

        /// <summary>
        /// Writes the new address into the first communication register (42000). SlaveAddress is
        /// not changed here, so later requests from this instance still go to the old address.
        /// </summary>
        public async Task<bool> SetModbusAddr(ushort Addr)
        {
            bool res = false;
            ushort addr = CommReg;
            var regs = new ushort[1];
            regs[0] = Addr;
            try
            {
                await WriteMultipleRegisters(SlaveAddress, addr, regs);
                res = true;
            }
            catch (Exception exception)
            {
                LogUtil.Info(exception);
            }

            return res;
        }

        public async Task<bool> Set_Parity_Baud(string Parity, string Baud)
        {
            bool res = false;
            // Parity sits at CommReg + 3 (42003) and the baud rate in the two registers after it
            // (42004 and 42005).
            ushort prot = (ushort)(CommReg + 3);
            var regs = new ushort[1];
            // Baud is parsed before the try, so a non-numeric or out-of-range string throws to the
            // caller. The low 16 bits go first: "115200" (0x1C200) is written as 0xC200 then
            // 0x0001.
            var _baud = new ushort[2] { (ushort)uint.Parse(Baud), (ushort)(uint.Parse(Baud) >> 16) };
            regs[0] = 2;
            // "Odd" maps to 1 and "Even" to 2, and every other string, including null, maps to 3;
            // the initial 2 is always overwritten.
            if (Parity == "Odd")
            {
                regs[0] = 1;
            }
            else if (Parity == "Even")
            {
                regs[0] = 2;
            }
            else
            {
                regs[0] = 3;
            }
            try
            {
                // Parity and baud are two separate writes, so if the second fails the parity
                // change has already been applied while the method returns false.
                await WriteMultipleRegisters(SlaveAddress, prot, regs);
                await WriteMultipleRegisters(SlaveAddress, (ushort)(prot + 1), _baud);

                res = true;
            }
            catch (Exception exception)
            {
                LogUtil.Info(exception);
            }

            return res;
        }

        /// <summary>
        /// Writes 1 to the factory-default register; the returned "success" only confirms the
        /// write.
        /// </summary>
        public async Task<string> ParamLoadFactoryDefault()
        {
            ushort addr = FactoryDefaultReg;
            var regs = new ushort[1];
            regs[0] = 1;
            try
            {
                await WriteMultipleRegisters(SlaveAddress, addr, regs);
                return "success";
            }
            catch (Exception exception)
            {
                LogUtil.Info(exception);
                return "failed!";
            }
        }

        /// <summary>
        /// Writes 1 to the BTLE reboot register and reports only whether that write succeeded.
        /// </summary>
        public async Task<bool> RebootBTLE()
        {
            ushort addr = RebootBTLEReg;
            var regs = new ushort[1];
            regs[0] = 1;
            try
            {
                await WriteMultipleRegisters(SlaveAddress, addr, regs);
                return true;
            }
            catch (Exception exception)
            {
                LogUtil.Info(exception);
            }
            return false;
        }

        /// <summary>
        /// Writes 1 to the setup-default register and returns "success" or "failed!".
        /// </summary>
        public async Task<string> SetupDefault()
        {
            ushort addr = SetupDefaultReg;
            var regs = new ushort[1];
            regs[0] = 1;
            try
            {
                await WriteMultipleRegisters(SlaveAddress, addr, regs);
                return "success";
            }
            catch (Exception exception)
            {
                LogUtil.Info(exception);
                return "failed!";
            }
        }

        /// <summary>
        /// Shared by the Ptsa, Ndsa and Hst readers, which pass selector 1, 2 or 3. It writes the
        /// selector to 49009, waits 1.5 s, then reads 8 registers back from that same address. A
        /// failed write returns null before any wait.
        /// </summary>
        private async Task<ushort[]> FluorescenceReadAd(ushort value)
        {
            var regs = new ushort[1];
            try
            {
                regs[0] = value;

                await WriteMultipleRegisters(SlaveAddress, PtsaReadAdReg, regs);
            }
            catch (Exception e)
            {
                LogUtil.Info(e);
                return null;
            }

            // The result register is not polled, so this fixed wait is all that separates the
            // command from the read-back.
            await Task.Delay(1500);
            try
            {
                return await ReadHoldingRegistersAsync(SlaveAddress, PtsaReadAdReg, PtsaReadAdRegNum);
            }
            catch (Exception e)
            {
                LogUtil.Info(e);
                return null;
            }
        }

        public async Task<ushort[]> PtsaReadAd()
        {
            return await FluorescenceReadAd(1);
        }

        public async Task<ushort[]> NdsaReadAd()
        {
            return await FluorescenceReadAd(2);
        }

        public async Task<ushort[]> HstReadAd()
        {
            return await FluorescenceReadAd(3);
        }

        /// <summary>
        /// Only indices 0 to 9 are accepted; 10 or more returns "failed" without touching the
        /// device. The index is written to 49020, followed by a 100 ms pause.
        /// </summary>
        public async Task<string> PtsaAdvCal(ushort num)
        {
            if (num >= 10)
            {
                return "failed";
            }
            var regs = new ushort[1];
            regs[0] = num;
            try
            {
                await WriteMultipleRegisters(SlaveAddress, PtsaAdvCalReg, regs);
                await Task.Delay(100);
            }
            catch (Exception e)
            {
                LogUtil.Info(e);
                return "failed";
            }
            return "success";
        }

        public async Task<ushort[]> PtsaReadAdvCalResult()
        {
            try
            {
                // Reads the 40-register result block at the same address that PtsaAdvCal writes
                // its index to.
                return await ReadHoldingRegistersAsync(SlaveAddress, PtsaAdvCalReg, PtsaAdvCalRegNum);
            }
            catch (Exception e)
            {
                LogUtil.Info(e);
                return null;
            }
        }

        /// <summary>
        /// Writes the selector (1, 2 or 3 from the public wrappers) to 49005, waits 1 s, then polls
        /// 49026 up to 10 times at 1 s intervals. A result of 0 is success, 0xFFFF means still
        /// running, and any other value is decoded into an error text. Read exceptions count
        /// against the same 10-attempt limit, and only the last one is logged.
        /// </summary>
        private async Task<string> FluorescenceAutoCurrent(ushort value)
        {
            var regs = new ushort[1];
            regs[0] = value;
            try
            {
                await WriteMultipleRegisters(SlaveAddress, PtsaAutoCurrentReg, regs);
                await Task.Delay(1000);
            }
            catch (Exception e)
            {
                LogUtil.Info(e);
                return "failed!";
            }

            int Count = 0;
            while (Count < 10)
            {
                try
                {
                    var Reg = await ReadHoldingRegistersAsync(SlaveAddress, PtsaReadAutoCurrentResult, (ushort)1);
                    if (Reg[0] == 0)
                    {
                        return "success!";
                    }
                    if (Reg[0] != 0xFFFF)
                    {
                        string outMsg = null;
                        // The high byte names the channel: for example 0x0302 gives "cT420 " here
                        // and, with low byte 2, "cT420 too high!" below.
                        switch (Reg[0] >> 8)
                        {
                            case 1:
                                outMsg = "cT365 ";
                                break;

                            case 2:
                                outMsg = "cS365 ";
                                break;

                            case 3:
                                outMsg = "cT420 ";
                                break;

                            case 4:
                                outMsg = "cS420 ";
                                break;

                            default:
                                outMsg = "unknown error!";
                                break;
                        }

                        // The cast keeps only the low byte, which carries the direction of the
                        // error.
                        byte temp = (byte)Reg[0];
                        switch (temp)
                        {
                            case 1:
                                outMsg += "too low!";
                                break;

                            case 2:
                                outMsg += "too high!";
                                break;

                            // An unknown low byte replaces the whole message, dropping any channel
                            // text chosen above.
                            default:
                                outMsg = "unknow error!";
                                break;
                        }
                        return outMsg;
                    }
                    else
                    {
                        await Task.Delay(1000);
                        Count++;
                        // The tenth busy poll ends the loop and reports failure.
                        if (Count >= 10)
                        {
                            return "failed!";
                        }
                    }
                }
                catch (Exception e)
                {
                    Count++;
                    await Task.Delay(1000);
                    if (Count >= 10)
                    {
                        LogUtil.Info(e);
                        return "failed";
                    }
                }
            }
            return "success!";
        }

        public async Task<string> PtsaAutoCurrent()
        {
            return await FluorescenceAutoCurrent(1);
        }

        public async Task<string> NdsaAutoCurrent()
        {
            return await FluorescenceAutoCurrent(2);
        }

        public async Task<string> HstAutoCurrent()
        {
            return await FluorescenceAutoCurrent(3);
        }

        public async Task<float> PtsaShieldCheck()
        {
            try
            {
                // Combines two registers into a float, passing the second register read as
                // GetSingle's first argument and the first as its second. This matches the
                // low-word-first layout the float setters in this class produce. A failure returns
                // -1, which a caller cannot tell apart from a genuine reading of -1.
                var Reg = await ReadHoldingRegistersAsync(SlaveAddress, PtsaShieldCheckReg, PtsaShieldCheckRegNum);
                if (Reg == null)
                    return -1;

                return ModbusUtility.GetSingle(Reg[1], Reg[0]);
            }
            catch (Exception e)
            {
                LogUtil.Info(e);
                return -1;
            }
        }

        public async Task<ushort[]> PtsaReadValue()
        {
            try
            {
                // Reads three registers starting at 49057; the method only reads and never writes.
                return await ReadHoldingRegistersAsync(SlaveAddress, PtsaReadReg, (ushort)3);
            }
            catch (Exception e)
            {
                LogUtil.Info(e);
                return null;
            }
        }

        public async Task<ushort[]> PtsaCalZero()
        {
            try
            {
                // Zero calibration here only issues a read of 5 registers from 49058, which spans
                // 49058 to 49062 and so also covers the Ptsa solution and Flcn registers.
                return await ReadHoldingRegistersAsync(SlaveAddress, PtsaCalZeroReg, (ushort)5);
            }
            catch (Exception e)
            {
                LogUtil.Info(e);
                return null;
            }
        }

        public async Task<bool> PtsaSetCalSolution(float Solution)
        {
            var regs = new ushort[2];
            // Same low-word-first split as SysSetProductNumber: on a little-endian host 1.0f
            // (0x3F800000) is written as 0x0000 then 0x3F80. The 100 ms pause follows the write.
            byte[] bytes = BitConverter.GetBytes(Solution);
            regs[0] = (ushort)((bytes[1] << 8) + bytes[0]);
            regs[1] = (ushort)((bytes[3] << 8) + bytes[2]);
            bool res = false;
            try
            {
                await WriteMultipleRegisters(SlaveAddress, PtsaCalSolutionReg, regs);
                await Task.Delay(100);
                res = true;
            }
            catch (Exception exception)
            {
                LogUtil.Info(exception);
            }

            return res;
        }

        public async Task<ushort[]> PtsaReadCalSolution()
        {
            try
            {
                // Reads 5 registers from the solution register, 49059 to 49063.
                return await ReadHoldingRegistersAsync(SlaveAddress, PtsaCalSolutionReg, (ushort)5);
            }
            catch (Exception e)
            {
                LogUtil.Info(e);
                return null;
            }
        }

        public async Task<bool> PtsaStartTestData()
        {
            // Writes 1 to 49089; the buffered data is then fetched page by page by
            // PtsaReadTestData.
            ushort addr = PtsaStartTestDataReg;
            var regs = new ushort[PtsaStartTestDataRegNum];
            regs[0] = 1;
            bool res = false;
            try
            {
                await WriteMultipleRegisters(SlaveAddress, addr, regs);
                res = true;
            }
            catch (Exception exception)
            {
                LogUtil.Info(exception);
            }

            return res;
        }

        /// <summary>
        /// Fetches a fixed 150 values in pages of at most 50. For each page, the start offset is
        /// written to 49090 and then that many registers are read from the same address, giving
        /// offsets 0, 50 and 100. Any failed write or read returns null and discards the pages
        /// already collected.
        /// </summary>
        public async Task<ushort[]> PtsaReadTestData()
        {
            ushort addr = PtsaReadTestDataReg;
            ushort offset = 0;
            ushort sum = 150;
            var Reg = new ushort[1];
            var Data = new ushort[sum];
            bool res = false;
            while (offset < sum)
            {
                Reg[0] = offset;
                try
                {
                    await WriteMultipleRegisters(SlaveAddress, addr, Reg);
                    res = true;
                }
                catch (Exception exception)
                {
                    LogUtil.Info(exception);
                    return null;
                }
                if (!res)
                    break;

                ushort num;
                if (sum - offset > 50)
                    num = 50;
                else
                    num = (ushort)(sum - offset);
                try
                {
                    ushort[] response = await ReadHoldingRegistersAsync(SlaveAddress, addr, num);
                    // A reply shorter than num throws inside the try and also ends in null.
                    for (int i = 0; i < num; ++i)
                        Data[offset + i] = response[i];
                    offset += num;
                }
                catch (Exception e)
                {
                    LogUtil.Info(e);
                    return null;
                }
            }
            if (!res)
                return null;
            return Data;
        }

        /// <summary>
        /// Same paging as PtsaReadTestData, but the total comes from the caller: 120 is fetched as
        /// pages of 50, 50 and 20. A DataNum of 0 skips the loop and returns null rather than an
        /// empty array.
        /// </summary>
        public async Task<ushort[]> PtsaReadS365Data(ushort DataNum)
        {
            ushort addr = PtsaReadS365DataReg;
            ushort offset = 0;
            ushort sum = DataNum;
            var Reg = new ushort[1];
            var Data = new ushort[sum];
            bool res = false;
            while (offset < sum)
            {
                Reg[0] = offset;
                try
                {
                    await WriteMultipleRegisters(SlaveAddress, addr, Reg);
                    res = true;
                }
                catch (Exception exception)
                {
                    LogUtil.Info(exception);
                    return null;
                }
                if (!res)
                    break;
                ushort num;
                if (sum - offset > 50)
                    num = 50;
                else
                    num = (ushort)(sum - offset);
                try
                {
                    ushort[] response = await ReadHoldingRegistersAsync(SlaveAddress, addr, num);
                    for (int i = 0; i < num; ++i)
                        Data[offset + i] = response[i];
                    offset += num;
                }
                catch (Exception e)
                {
                    LogUtil.Info(e);
                    return null;
                }
            }
            if (!res)
                return null;
            return Data;
        }

        /// <summary>
        /// Writes 1 to enable and 0 to disable measurement; true only means the write succeeded.
        /// </summary>
        public async Task<bool> PtsaEnableMeasure(bool enable)
        {
            ushort addr = PtsaControlMeasureReg;
            var regs = new ushort[PtsaControlMeasureRegNum];
            if (enable)
            {
                regs[0] = 1;
            }
            else
            {
                regs[0] = 0;
            }
            bool rc = false;
            try
            {
                await WriteMultipleRegisters(SlaveAddress, addr, regs);
                rc = true;
            }
            catch (Exception e)
            {
                LogUtil.Info(e);
            }
            return rc;
        }

        /// <summary>
        /// sel 1, 2 or 3 selects the low, mid or high register; any other value returns null
        /// without I/O. The method writes 1 there, waits 1 s, then reads 2 registers back from the
        /// same address.
        /// </summary>
        public async Task<ushort[]> FluoresceinReadAd(int sel)
        {
            if (sel != 1 && sel != 2 && sel != 3)
            {
                return null;
            }
            ushort address;
            if (sel == 1)
                address = FluoresceinReadAdLowReg;
            else if (sel == 2)
                address = FluoresceinReadAdMidReg;
            else
                address = FluoresceinReadAdHighReg;
            var regs = new ushort[1];
            try
            {
                regs[0] = 1;
                await WriteMultipleRegisters(SlaveAddress, address, regs);
            }
            catch (Exception e)
            {
                LogUtil.Info(e);
                return null;
            }
            await Task.Delay(1000);
            try
            {
                return await ReadHoldingRegistersAsync(SlaveAddress, address, (ushort)2);
            }
            catch (Exception e)
            {
                LogUtil.Info(e);
                return null;
            }
        }

        /// <summary>
        /// Each range has its own trigger register, but all three report through the shared result
        /// register 49027. After the trigger the method waits 100 ms plus 1000 ms, then polls: 0, 1
        /// and 2 give fixed texts, and 0xFFFF waits 1 s and polls again.
        /// </summary>
        public async Task<string> FluoresceinAutoCurrent(int sel)
        {
            if (sel != 1 && sel != 2 && sel != 3)
            {
                return "failed!";
            }
            var regs = new ushort[1];
            regs[0] = 1;
            ushort controlAddr = 0;
            try
            {
                if (sel == 1)
                    controlAddr = FluoresceinAutoCurrentLowReg;
                else if (sel == 2)
                    controlAddr = FluoresceinAutoCurrentMidReg;
                else if (sel == 3)
                    controlAddr = FluoresceinAutoCurrentHighReg;
                try
                {
                    await WriteMultipleRegisters(SlaveAddress, controlAddr, regs);
                    await Task.Delay(100);
                }
                catch (Exception e)
                {
                    LogUtil.Info(e);
                    return "failed";
                }
                await Task.Delay(1000);

                int Count = 0;
                while (Count < 10)
                {
                    try
                    {
                        var result = await ReadHoldingRegistersAsync(SlaveAddress, FluoresceinReadAutoCurrentResult, (ushort)1);
                        if (result[0] == 0)
                        {
                            return "Success!";
                        }
                        else if (result[0] == 1)
                        {
                            return "Too Low!";
                        }
                        else if (result[0] == 2)
                        {
                            return "Too High!";
                        }
                        else if (result[0] == 0xFFFF)
                        {
                            await Task.Delay(1000);
                            Count++;
                            // After the tenth busy read Count is 10, so the loop condition stops
                            // polling and the method falls through to its final "failed!".
                            if (Count > 10)
                            {
                                return "failed!";
                            }
                        }
                        else
                        {
                            // An unexpected result code leaves the loop and reports failure.
                            break;
                        }
                    }
                    catch (Exception e)
                    {
                        // Read exceptions and busy replies share Count, so a mix of the two also
                        // ends polling after ten attempts in total.
                        Count++;
                        await Task.Delay(1000);
                        if (Count >= 10)
                        {
                            LogUtil.Info(e);
                            return "failed";
                        }
                    }
                }
            }
            catch (global::Modbus.SlaveException e)
            {
                LogUtil.Info(e);
                return "failed";
            }
            return "failed!";
        }

        public async Task<ushort[]> FlcnReadValue()
        {
            try
            {
                // Reads three registers at 49060 with no preceding command.
                return await ReadHoldingRegistersAsync(SlaveAddress, FlcnReadReg, (ushort)3);
            }
            catch (Exception e)
            {
                LogUtil.Info(e);
                return null;
            }
        }

        public async Task<ushort[]> FlcnCalZero()
        {
            try
            {
                // Zero calibration here is only a 4-register read from 49061, spanning 49061 to
                // 49064.
                return await ReadHoldingRegistersAsync(SlaveAddress, FlcnCalZeroReg, (ushort)4);
            }
            catch (Exception e)
            {
                LogUtil.Info(e);
                return null;
            }
        }

        public async Task<bool> FlcnSetCalLowSolution(float Solution)
        {
            var regs = new ushort[2];
            // Float split low word first, as in PtsaSetCalSolution, written to the low-solution
            // register and followed by a 100 ms pause.
            byte[] bytes = BitConverter.GetBytes(Solution);
            regs[0] = (ushort)((bytes[1] << 8) + bytes[0]);
            regs[1] = (ushort)((bytes[3] << 8) + bytes[2]);
            try
            {
                await WriteMultipleRegisters(SlaveAddress, FlcnCalLowSolutionReg, regs);
                await Task.Delay(100);
            }
            catch (Exception e)
            {
                LogUtil.Info(e);
                return false;
            }
            return true;
        }

        public async Task<ushort[]> FlcnReadCalLowSolution()
        {
            try
            {
                // Reads 4 registers starting at the low-solution register, which also covers the
                // mid and high solution registers after it.
                return await ReadHoldingRegistersAsync(SlaveAddress, FlcnCalLowSolutionReg, (ushort)4);
            }
            catch (Exception e)
            {
                LogUtil.Info(e);
                return null;
            }
        }

        public async Task<bool> FlcnSetCalMidSolution(float Solution)
        {
            var regs = new ushort[2];
            // Same float packing and 100 ms pause, written to the mid-solution register.
            byte[] bytes = BitConverter.GetBytes(Solution);
            regs[0] = (ushort)((bytes[1] << 8) + bytes[0]);
            regs[1] = (ushort)((bytes[3] << 8) + bytes[2]);
            try
            {
                await WriteMultipleRegisters(SlaveAddress, FlcnCalMidSolutionReg, regs);
                await Task.Delay(100);
            }
            catch (Exception e)
            {
                LogUtil.Info(e);
                return false;
            }
            return true;
        }

        public async Task<ushort[]> FlcnReadCalMidSolution()
        {
            try
            {
                return await ReadHoldingRegistersAsync(SlaveAddress, FlcnCalMidSolutionReg, (ushort)4);
            }
            catch (Exception e)
            {
                LogUtil.Info(e);
                return null;
            }
        }

        public async Task<bool> FlcnSetCalHighSolution(float Solution)
        {
            var regs = new ushort[2];
            // Same float packing and 100 ms pause, written to the high-solution register.
            byte[] bytes = BitConverter.GetBytes(Solution);
            regs[0] = (ushort)((bytes[1] << 8) + bytes[0]);
            regs[1] = (ushort)((bytes[3] << 8) + bytes[2]);
            try
            {
                await WriteMultipleRegisters(SlaveAddress, FlcnCalHighSolutionReg, regs);
                await Task.Delay(100);
            }
            catch (Exception e)
            {
                LogUtil.Info(e);
                return false;
            }
            return true;
        }

        public async Task<ushort[]> FlcnReadCalHighSolution()
        {
            try
            {
                return await ReadHoldingRegistersAsync(SlaveAddress, FlcnCalHighSolutionReg, (ushort)4);
            }
            catch (Exception e)
            {
                LogUtil.Info(e);
                return null;
            }
        }

        public async Task<ushort[]> ColorimetryReadAd()
        {
            var regs = new ushort[1];
            try
            {
                // Writes 0 as the command, waits 6 s with no polling, then reads 22 registers back
                // from the same address.
                regs[0] = 0;
                await WriteMultipleRegisters(SlaveAddress, ColorimetryReadADReg, regs);
            }
            catch (Exception e)
            {
                LogUtil.Info(e);
                return null;
            }
            await Task.Delay(6 * 1000);
            try
            {
                return await ReadHoldingRegistersAsync(SlaveAddress, ColorimetryReadADReg, (ushort)22);
            }
            catch (Exception e)
            {
                LogUtil.Info(e);
                return null;
            }
        }

        /// <summary>
        /// Only starts the adjustment; the outcome is read separately with
        /// ColorimetryReadAutoCurrentResult, which here does no waiting or polling.
        /// </summary>
        public async Task<bool> ColorimetryAutoCurrent()
        {
            var regs = new ushort[1];
            try
            {
                regs[0] = 0;
                await WriteMultipleRegisters(SlaveAddress, ColorimetryAutoCurrentReg, regs);
                return true;
            }
            catch (Exception e)
            {
                LogUtil.Info(e);
                return false;
            }
        }

        public async Task<ushort[]> ColorimetryReadAutoCurrentResult()
        {
            var regs = new ushort[1];
            try
            {
                regs[0] = 0;
                // Reads the single result register 49030 once.
                return await ReadHoldingRegistersAsync(SlaveAddress, ColorimetryReadAutoCurrentResultReg, (ushort)1);
            }
            catch (Exception e)
            {
                LogUtil.Info(e);
                return null;
            }
        }

        public async Task<ushort[]> TurbidityReadAd()
        {
            var regs = new ushort[1];
            ushort readAdReg = TurbidityReadAdReg;
            try
            {
                // Writes 1 to 49013, waits 1 s, then reads 4 registers from the same address.
                regs[0] = 1;
                await WriteMultipleRegisters(SlaveAddress, readAdReg, regs);
            }
            catch (Exception e)
            {
                LogUtil.Info(e);
                return null;
            }
            await Task.Delay(1000);
            try
            {
                return await ReadHoldingRegistersAsync(SlaveAddress, readAdReg, (ushort)4);
            }
            catch (Exception e)
            {
                LogUtil.Info(e);
                return null;
            }
        }

        /// <summary>
        /// Only sel 1 (low) and 2 (high) are accepted. Trigger and result registers are picked as
        /// matching pairs, 49024 with 49028 and 49025 with 49029. Polling then follows the same
        /// rules as FluoresceinAutoCurrent.
        /// </summary>
        public async Task<string> TurbidityAutoCurrent(int sel)
        {
            if (sel != 1 && sel != 2)
            {
                return "failed!";
            }
            var regs = new ushort[1];
            regs[0] = 1;
            try
            {
                ushort autoCurrentReg;
                if (sel == 1)
                    autoCurrentReg = TurbidityAutoCurrentLowReg;
                else if (sel == 2)
                    autoCurrentReg = TurbidityAutoCurrentHighReg;
                else
                    autoCurrentReg = 0;
                try
                {
                    await WriteMultipleRegisters(SlaveAddress, autoCurrentReg, regs);
                    await Task.Delay(100);
                }
                catch (Exception e)
                {
                    LogUtil.Info(e);
                    return "failed";
                }
                await Task.Delay(1000);

                int Count = 0;
                ushort autoResultReg;
                if (sel == 1)
                    autoResultReg = TurbidityReadAutoCurrentLowResultReg;
                else if (sel == 2)
                    autoResultReg = TurbidityReadAutoCurrentHighResultReg;
                else
                    autoResultReg = 0;

                while (Count < 10)
                {
                    try
                    {
                        var result = await ReadHoldingRegistersAsync(SlaveAddress, autoResultReg, (ushort)1);
                        if (result[0] == 0)
                        {
                            return "Success!";
                        }
                        else if (result[0] == 1)
                        {
                            return "Too Low!";
                        }
                        else if (result[0] == 2)
                        {
                            return "Too High!";
                        }
                        else if (result[0] == 0xFFFF)
                        {
                            await Task.Delay(1000);
                            Count++;
                            // As in FluoresceinAutoCurrent, the tenth busy read makes Count 10,
                            // ending the loop and reaching the final "failed!".
                            if (Count > 10)
                            {
                                return "failed!";
                            }
                        }
                        else
                        {
                            // An unexpected code ends polling and reports failure.
                            break;
                        }
                    }
                    catch (Exception e)
                    {
                        Count++;
                        await Task.Delay(1000);
                        if (Count >= 10)
                        {
                            LogUtil.Info(e);
                            return "failed";
                        }
                    }
                }
            }
            catch (global::Modbus.SlaveException e)
            {
                LogUtil.Info(e);
                return "failed";
            }
            return "failed!";
        }

        public async Task<ushort[]> TurbidityReadValue()
        {
            try
            {
                // Reads two registers from 49052.
                return await ReadHoldingRegistersAsync(SlaveAddress, TurbidityReadReg, (ushort)2);
            }
            catch (Exception e)
            {
                LogUtil.Info(e);
                return null;
            }
        }

        public async Task<ushort[]> TurbidityCalZero()
        {
            try
            {
                // Issues only a 3-register read starting at 49053.
                return await ReadHoldingRegistersAsync(SlaveAddress, TurbidityCalZeroReg, (ushort)3);
            }
            catch (Exception e)
            {
                LogUtil.Info(e);
                return null;
            }
        }

        public async Task<bool> TurbiditySetCalSample1(float Sample1)
        {
            var regs = new ushort[2];
            // Float split low word first, written to 49054 and followed by a 100 ms pause.
            byte[] bytes = BitConverter.GetBytes(Sample1);
            regs[0] = (ushort)((bytes[1] << 8) + bytes[0]);
            regs[1] = (ushort)((bytes[3] << 8) + bytes[2]);
            try
            {
                await WriteMultipleRegisters(SlaveAddress, TurbidityCalSample1Reg, regs);
                await Task.Delay(100);
            }
            catch (Exception e)
            {
                LogUtil.Info(e);
                return false;
            }
            return true;
        }

        public async Task<ushort[]> TurbidityReadCalSample1()
        {
            try
            {
                // Reads 3 registers from 49054, which span 49054 to 49056 and so overlap the
                // sample-2 register.
                return await ReadHoldingRegistersAsync(SlaveAddress, TurbidityCalSample1Reg, (ushort)3);
            }
            catch (Exception e)
            {
                LogUtil.Info(e);
                return null;
            }
        }

        public async Task<bool> TurbiditySetCalSample2(float Sample2)
        {
            var regs = new ushort[2];
            // Same float packing and 100 ms pause, written to 49055.
            byte[] bytes = BitConverter.GetBytes(Sample2);
            regs[0] = (ushort)((bytes[1] << 8) + bytes[0]);
            regs[1] = (ushort)((bytes[3] << 8) + bytes[2]);
            try
            {
                await WriteMultipleRegisters(SlaveAddress, TurbidityCalSample2Reg, regs);
                await Task.Delay(100);
            }
            catch (Exception e)
            {
                LogUtil.Info(e);
                return false;
            }
            return true;
        }

        public async Task<ushort[]> TurbidityReadCalSample2()
        {
            try
            {
                return await ReadHoldingRegistersAsync(SlaveAddress, TurbidityCalSample2Reg, (ushort)3);
            }
            catch (Exception e)
            {
                LogUtil.Info(e);
                return null;
            }
        }

        public async Task<float> ConductivityCalResistor(int sel)
        {
            float result = -1.0f;
            var regs = new ushort[1];
            // The selector is cast to ushort, so values outside 0 to 65535 wrap before being
            // written.
            regs[0] = (ushort)sel;
            try
            {
                try
                {
                    await WriteMultipleRegisters(SlaveAddress, ConductivityCalReg, regs);
                    await Task.Delay(100);
                }
                catch (Exception e)
                {
                    LogUtil.Info(e);
                    return -1.0f;
                }
                // After the write the method waits 100 ms and then 1000 ms more before polling the
                // same register as a two-register float.
                await Task.Delay(1000);

                int Count = 0;
                while (Count < 20)
                {
                    try
                    {
                        ushort[] TempReg = await ReadHoldingRegistersAsync(SlaveAddress, ConductivityCalReg, (ushort)2);
                        result = ModbusUtility.GetSingle(TempReg[1], TempReg[0]);
                        // -1.0f means the result is not ready yet; these re-reads happen back to
                        // back with no delay. The eleventh consecutive -1.0f makes Count 11 and
                        // returns -1.0f.
                        if (result == -1.0f)
                        {
                            Count++;
                            if (Count > 10)
                            {
                                return -1.0f;
                            }
                        }
                        else
                        {
                            return result;
                        }
                    }
                    catch (Exception e)
                    {
                        // Exceptions add to the same Count, with a 1 s delay each, and give up
                        // once Count reaches 10.
                        Count++;
                        await Task.Delay(1000);
                        if (Count >= 10)
                        {
                            LogUtil.Info(e);
                            return -1.0f;
                        }
                    }
                }
            }
            catch (global::Modbus.SlaveException e)
            {
                LogUtil.Info(e);
                return -1.0f;
            }
            return result;
        }

        public async Task<bool> SetCondCalSolution(float Solution)
        {
            bool result = false;
            ushort addr = CondCalibReg;
            var regs = new ushort[2];
            // Same low-word-first float split as the other solution setters, but with no pause
            // after the write.
            byte[] sol = System.BitConverter.GetBytes(Solution);
            regs[0] = (ushort)((sol[1] << 8) + sol[0]);
            regs[1] = (ushort)((sol[3] << 8) + sol[2]);
            try
            {
                await WriteMultipleRegisters(SlaveAddress, addr, regs);
                result = true;
            }
            catch (Exception e)
            {
                LogUtil.Info(e);
            }
            return result;
        }

        public async Task<ushort[]> CalibrateCond()
        {
            ushort addr = CondCalibReg;
            ushort num = CalCondRegNum;
            try
            {
                // Reads 2 registers from the conductivity calibration register; null on exception.
                ushort[] Reg = await ReadHoldingRegistersAsync(SlaveAddress, addr, num);
                if (Reg != null)
                {
                    return Reg;
                }
            }
            catch (Exception e)
            {
                LogUtil.Info(e);
            }
            return null;
        }

        public async Task<ushort[]> MeasureCond()
        {
            ushort addr = CondMeasurebReg;
            ushort num = CondMeasurebRegNum;
            try
            {
                // Reads 3 registers from 49076 and returns them unparsed.
                ushort[] Reg = await ReadHoldingRegistersAsync(SlaveAddress, addr, num);
                if (Reg != null)
                {
                    return Reg;
                }
            }
            catch (Exception e)
            {
                LogUtil.Info(e);
            }
            return null;
        }

        /// <summary>
        /// pH and ORP take the solution as a single ushort register rather than a float.
        /// </summary>
        public async Task<bool> SetpHCalSolution(ushort Solution)
        {
            bool result = false;
            ushort addr = pHCalibReg;
            var regs = new ushort[1];
            regs[0] = Solution;
            try
            {
                await WriteMultipleRegisters(SlaveAddress, addr, regs);
                result = true;
            }
            catch (Exception e)
            {
                LogUtil.Info(e);
            }
            return result;
        }

        public async Task<ushort[]> CalibratepH()
        {
            ushort addr = pHCalibReg;
            ushort num = CalpHRegNum;
            try
            {
                // Reads 2 registers from the pH calibration register; the caller interprets them.
                ushort[] Reg = await ReadHoldingRegistersAsync(SlaveAddress, addr, num);
                if (Reg != null)
                {
                    return Reg;
                }
            }
            catch (Exception e)
            {
                LogUtil.Info(e);
            }
            return null;
        }

        public async Task<ushort[]> MeasurepH()
        {
            ushort addr = pHMeasurebReg;
            ushort num = pHMeasurebRegNum;
            try
            {
                // Reads 3 registers from 49078; null on exception.
                ushort[] Reg = await ReadHoldingRegistersAsync(SlaveAddress, addr, num);
                if (Reg != null)
                {
                    return Reg;
                }
            }
            catch (Exception e)
            {
                LogUtil.Info(e);
            }
            return null;
        }

        /// <summary>
        /// Writes the ORP solution value as one register to 49079.
        /// </summary>
        public async Task<bool> SetOrpCalSolution(ushort Solution)
        {
            bool result = false;
            ushort addr = OrpCalibReg;
            var regs = new ushort[1];
            regs[0] = Solution;
            try
            {
                await WriteMultipleRegisters(SlaveAddress, addr, regs);
                result = true;
            }
            catch (Exception e)
            {
                LogUtil.Info(e);
            }
            return result;
        }

        public async Task<ushort[]> CalibrateOrp()
        {
            ushort addr = OrpCalibReg;
            ushort num = CalOrpRegNum;
            try
            {
                // Reads 2 registers from the ORP calibration register.
                ushort[] Reg = await ReadHoldingRegistersAsync(SlaveAddress, addr, num);
                if (Reg != null)
                {
                    return Reg;
                }
            }
            catch (Exception e)
            {
                LogUtil.Info(e);
            }
            return null;
        }

        public async Task<ushort[]> MeasureOrp()
        {
            ushort addr = OrpMeasurebReg;
            ushort num = OrpMeasurebRegNum;
            try
            {
                // Reads 3 registers from 49080; null on exception.
                ushort[] Reg = await ReadHoldingRegistersAsync(SlaveAddress, addr, num);
                if (Reg != null)
                {
                    return Reg;
                }
            }
            catch (Exception e)
            {
                LogUtil.Info(e);
            }
            return null;
        }

        public async Task<ushort[]> ReadBootVersion()
        {
            ushort[] response = null;
            try
            {
                // Returns the raw one-register array, or null when the read throws.
                response = await ReadHoldingRegistersAsync(SlaveAddress, ReadBootVersionReg, (ushort)1);
            }
            catch (Exception e)
            {
                LogUtil.Info(e);
            }
            return response;
        }

        public async Task<ushort> GetPowerOffTimeAsync()
        {
            ushort Reg = 0;

            try
            {
                // A failed or cancelled read returns 0, which cannot be told apart from a stored
                // time of 0; cancellation is not logged.
                ushort[] response = await ReadHoldingRegistersAsync(SlaveAddress, FuncPowerOffTimeReg, FuncPowerOffTimeRegNum);
                Reg = response[0];
            }
            catch (TaskCanceledException)
            {
            }

            catch (Exception e)
            {
                LogUtil.Info(e.ToString());
            }

            return Reg;
        }

        public async Task<string> SetPowerOffTimeAsync(ushort Time)
        {
            string res = "failed";
            var regs = new ushort[1];
            regs[0] = Time;
            try
            {
                // Returns "failed" on any exception; cancellation skips the log entry.
                await WriteMultipleRegisters(SlaveAddress, FuncPowerOffTimeReg, regs);
                res = "success";
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception e)
            {
                LogUtil.Info(e.ToString());
            }

            return res;
        }

        public async Task<ushort> GetScreenOffTimeAsync()
        {
            ushort Reg = 0;

            try
            {
                // Same convention as GetPowerOffTimeAsync: failure yields 0.
                ushort[] response = await ReadHoldingRegistersAsync(SlaveAddress, FuncScreenOffTimeReg, FuncScreenOffTimeRegNum);
                Reg = response[0];
            }
            catch (TaskCanceledException)
            {
            }

            catch (Exception e)
            {
                LogUtil.Info(e.ToString());
            }

            return Reg;
        }

        public async Task<string> SetScreenOffTimeAsync(ushort Time)
        {
            string res = "failed";
            var regs = new ushort[1];
            regs[0] = Time;
            try
            {
                // Writes the screen-off time as one register; "success" only confirms the write.
                await WriteMultipleRegisters(SlaveAddress, FuncScreenOffTimeReg, regs);
                res = "success";
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception e)
            {
                LogUtil.Info(e.ToString());
            }

            return res;
        }

        public async Task<DatalogFileInfo> ReadDatalogInfo()
        {
            try
            {
                // Sends the datalog read-info sub-function with payload 0. Slave exceptions and
                // cancellation return null, while other exceptions reach the caller.
                var response = await ExecuteSubFuncCodeRequest(SubFuncCodeRequest.DatalogFuncCode, (ushort)SubFuncCodeRequest.DatalogFuncCode1.FunctionReadInfo, new SubFuncCodeRequestData(0));
                if (response == null)
                {
                    return null;
                }

                return response.ParseDatalogInfo();
            }
            catch (global::Modbus.SlaveException)
            {
                return null;
            }
            catch (TaskCanceledException)
            {
                return null;
            }
        }

        public async Task<bool> ClearDatalog()
        {
            try
            {
                // The reply is not inspected, so true is returned even when no reply came back;
                // only a slave exception or cancellation gives false.
                await ExecuteSubFuncCodeRequest(SubFuncCodeRequest.DatalogFuncCode, (ushort)SubFuncCodeRequest.DatalogFuncCode1.FunctionFileClear, new SubFuncCodeRequestData(0));
                return true;
            }
            catch (global::Modbus.SlaveException)
            {
                return false;
            }
            catch (TaskCanceledException)
            {
                return false;
            }
        }

        public async Task<DatalogFileNames> ReadDatalogFileNames(DatalogFileInfo fileInfo)
        {
            DatalogFileNames fileNames = new DatalogFileNames();
            // Caps each request so the names in one reply total at most 122 bytes. With NameLength
            // 16, packMax is 7 and 20 files are fetched as 7, 7 and 6. NameLength must be between
            // 1 and 122 for at least one name to fit a request.
            int packMax = 122 / fileInfo.NameLength;
            int Num = 0;
            while (Num < fileInfo.FileNumber)
            {
                int pack;
                if ((fileInfo.FileNumber - Num) > packMax)
                {
                    pack = packMax;
                }
                else
                {
                    pack = (fileInfo.FileNumber - Num);
                }

                try
                {
                    // Start index and count are each sent as two bytes, high byte first.
                    var data = new SubFuncCodeRequestData(new byte[] { (byte)(Num / 256), (byte)(Num % 256), (byte)(pack / 256), (byte)(pack % 256) });
                    var replyLen = pack * fileInfo.NameLength;
                    var response = await ExecuteSubFuncCodeRequest(SubFuncCodeRequest.DatalogFuncCode, (ushort)SubFuncCodeRequest.DatalogFuncCode1.FunctionFileListRead, data, replyLen);
                    if (response != null)
                    {
                        for (int i = 0; i < pack; ++i)
                        {
                            // Each name occupies a fixed NameLength slot, decoded as UTF-8 with
                            // trailing NUL padding trimmed.
                            string str = (Encoding.UTF8.GetString(response.DataBytes, (int)(i * fileInfo.NameLength), (int)fileInfo.NameLength)).TrimEnd('\0');
                            fileNames.FileNames.Add(str);
                        }
                    }
                }
                catch (global::Modbus.SlaveException)
                {
                    return null;
                }
                // Num advances even when a reply was null, so a missing pack leaves those names
                // out instead of retrying; a slave exception discards everything and returns null.
                Num += pack;
            }
            return fileNames;
        }

        public async Task<ushort> ReadDatalogFileLogCount(string fileName, int fileNameLen)
        {
            // Allocates 2 + fileNameLen + 1 bytes and lets FromFileName fill them. The expected
            // reply length is 2, read back as one UInt16, with 0 when there is no reply. There is
            // no catch, so exceptions reach the caller.
            var data = new SubFuncCodeRequestData(new byte[2 + fileNameLen + 1]);
            data.FromFileName(fileNameLen, fileName);
            var response = await ExecuteSubFuncCodeRequest(SubFuncCodeRequest.DatalogFuncCode, (ushort)SubFuncCodeRequest.DatalogFuncCode1.FunctionFileLogCountRead, data, 2);
            if (response != null)
            {
                return response.ToUInt16();
            }

            return 0;
        }

        /// <summary>
        /// Issues one request per record in sequence. A record that fails or is not recognised is
        /// logged and skipped, so the list can hold fewer than recordCount entries, and positions
        /// then no longer match record indices. A count of zero or less returns an empty list.
        /// </summary>
        public async Task<List<DatalogRecord>> ReadDatalog(ushort fileIndex, int recordStart, int recordCount, bool fluorescein)
        {
            List<DatalogRecord> datalogRecords = new List<DatalogRecord>();
            for (int recordIndex = recordStart; recordIndex < recordStart + recordCount; recordIndex++)
            {
                DatalogRecord DL = await ReadDatalogRecord(fileIndex, recordIndex, fluorescein);
                if (DL == null)
                {
                    LogUtil.Info("!!DATA LOG NOT RECOGNIZED!!");
                    continue;
                }
                datalogRecords.Add(DL);
            }
            return datalogRecords;
        }

        public async Task<DatalogRecord> ReadDatalogRecord(ushort fileIndex, int recordIndex, bool fluorescein)
        {
            // The 10-byte payload holds the file index at byte 0, the byte offset at 2 and the
            // record length at 6. Record 5 asks for 64 bytes from offset 5 * 64 + 20 = 340, and
            // the reply is expected to be 66 bytes.
            SubFuncCodeRequestData data = new SubFuncCodeRequestData(new byte[10]);
            data.FromUInt16(0, fileIndex);
            data.FromInt32(2, (recordIndex) * DatalogRecordSize + DatalogHeaderSize);
            data.FromInt32(6, DatalogRecordSize);
            try
            {
                SubFuncCodeResponseData response = await ExecuteSubFuncCodeRequest(SubFuncCodeRequest.DatalogFuncCode, (ushort)SubFuncCodeRequest.DatalogFuncCode1.FunctionLogRead, data, DatalogRecordSize + 2);
                if (response != null)
                {
                    return response.ParseDataLogRecord(fluorescein);
                }
                return null;
            }
            catch (Exception)
            {
                // Every exception, not just slave exceptions, turns into null, which ReadDatalog
                // then skips.
                return null;
            }
        }

        public async Task DeleteFile(string fileName)
        {
            // The buffer is sized from the char count plus one byte and filled by FromFileName. No
            // reply data is expected, and exceptions reach the caller.
            var data = new SubFuncCodeRequestData(new byte[fileName.Length + 1]);
            data.FromFileName(fileName.ToString());

            await ExecuteSubFuncCodeRequest(SubFuncCodeRequest.DatalogFuncCode, (ushort)SubFuncCodeRequest.DatalogFuncCode1.FunctionFileDelete, data, 0);
        }

        public async Task<float[]> ReadTemperature()
        {
            ushort addr = FuncReadTemperatureReg;
            ushort num = FuncReadTemperatureRegRegNum;
            ushort[] Reg = null;
            float[] temperature = null;
            try
            {
                Reg = await ReadHoldingRegistersAsync(SlaveAddress, addr, num);
                if (Reg != null)
                {
                    temperature = new float[2];
                    // Four registers make two floats, each from a register pair with the second
                    // register passed to GetSingle first, as in PtsaShieldCheck. A non-null reply
                    // shorter than 4 registers throws inside the try and yields null.
                    temperature[0] = ModbusUtility.GetSingle(Reg[1], Reg[0]);
                    temperature[1] = ModbusUtility.GetSingle(Reg[3], Reg[2]);
                }
            }
            catch (Exception e)
            {
                LogUtil.Info(e);
            }
            return temperature;
        }

        public async Task<LevelLogInfo> ReadLevelLogInfor()
        {
            // Uses function code 71 directly, expects 14 reply bytes and has no catch, so
            // transport or slave errors reach the caller.
            var response = await ExecuteSubFuncCodeRequest(LevelLogFuncCode,
                                                           (ushort)SubFuncCodeRequest.LevelLogFuncCode1.FunctionInfoID, new SubFuncCodeRequestData(0), 14);

            if (response == null)
            {
                return null;
            }

            LevelLogInfo result = new LevelLogInfo();
            // Count is the 4-byte NetworkEndian value at offset 0, and ItemLength the 2-byte value
            // at offset 4; the remaining reply bytes are not read.
            result.Count = (int)NetworkEndian.ToUInt32(response.DataBytes, 0);
            result.ItemLength = (short)NetworkEndian.ToUInt16(response.DataBytes, 4);
            return result;
        }

        public async Task<byte[]> ReadLevelLogs(int index, int count, int itemLength)
        {
            var data = new SubFuncCodeRequestData(new byte[8]);
            data.FromInt32(0, index);
            data.FromInt32(4, count);

            // The reply is one leading byte followed by count items of itemLength bytes: 5 items
            // of 12 bytes give 61 bytes.
            var replyLen = 1 + itemLength * count;
            var response = await ExecuteSubFuncCodeRequest(LevelLogFuncCode,
                                                           (ushort)SubFuncCodeRequest.LevelLogFuncCode1.FunctionDataID,
                                                           data,
                                                           replyLen);

            if (response != null)
            {
                // Logs the whole raw reply as dash-separated hex before validating it.
                LogUtil.Info(BitConverter.ToString(response.DataBytes));

                // A reply shorter than expected returns null. Otherwise the leading byte is
                // dropped and exactly itemLength * count bytes are copied, so for 5 items of 12
                // bytes the result holds reply bytes 1 to 60.
                if (response.DataBytes.Length >= 1 + itemLength * count)
                {
                    byte[] result = new byte[itemLength * count];
                    for (int i = 0; i < itemLength * count; ++i)
                    {
                        result[i] = response.DataBytes[1 + i];
                    }
                    return result;
                }
            }
            return null;
        }
    }
}
