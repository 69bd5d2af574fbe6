/*
 * Gives a typed Modbus RTU master for a family of instruments: each public method ties one device
 * feature to a fixed holding-register address and count, then reads or writes it through the
 * inherited ReadHoldingRegistersAsync and WriteMultipleRegisters calls. Most reads ask for N
 * registers, require exactly N back, and only then hand them to a model type's Parse; a short
 * reply, cancellation or other exception yields null. Writes build a register image first. On a
 * little-endian host each float takes two registers, low 16 bits first, and character or byte
 * arrays are packed two per register with the even element in the low byte. The image then goes
 * out in one request, and the outcome is reported as true/false or "success"/"failed". Several
 * addresses are shared by different instrument families with different layouts, so the caller must
 * choose the method that matches the instrument. A few methods let exceptions propagate, and
 * Sp700ColorRegNum is the one field reassigned after construction.
 */
using System;
using System.Threading.Tasks;
using Modbus.IO;
using Modbus.Utility;
using Acr.UserDialogs;
using torsaTix.Model;
using Modbus;
using torsaTix.Modbus.SubFuncCode;

namespace torsaTix.Modbus
{
    /// <summary>
    /// Builds instrument-specific operations on top of SpXXXModbusRtuMaster, from which
    /// SlaveAddress and the register read/write calls are inherited. Fields pair a start address
    /// (…Reg) with a register count (…RegNum). A count taken from a model type's GetLength is an
    /// instance field rather than a const, so it is computed once for each object when the object
    /// is built.
    /// </summary>
    public class SP700ModbusRtuMaster : SpXXXModbusRtuMaster
    {
        /// <summary>
        /// Not const because the value comes from SP710PtsaParameter2.GetLength() at construction;
        /// SP710GetPtsaParameters2 and SP710SetPtsaParameter2 both size their transfers with it, so
        /// reads and writes of that block stay the same length.
        /// </summary>
        private ushort Sp710Ptsa2RegNum = SP710PtsaParameter2.GetLength();  //PTSA Parameter2添加的流量系数值

        /// <summary>
        /// One register at 41038 holding 1 or 0. SP710EnableFlcn writes it and
        /// SP710GetFlcnModeStatus reads it back unchanged.
        /// </summary>
        private const ushort SP710EnableFlcnReg = 41038;    //使用流量系数恒压稳流
        private const ushort SP710EnableFlcnRegNum = 1;     //使用流量系数恒压稳流

        /// <summary>
        /// The SP700 and SP710 PTSA blocks start at the same address and have the same 41-register
        /// size. The SP710 image differs only from register 39 on, where it stores GateHys before
        /// the reserved words, so Rsv has one fewer slot there.
        /// </summary>
        private const ushort Sp700PtsaReg = 43000;
        private const ushort Sp700PtsaRegNum = 41;
        private const ushort Sp710PtsaReg = 43000;
        private const ushort Sp710PtsaRegNum = 41;
        /// <summary>
        /// 43500 is also Sp700CondTestDataReg. The two are read with different lengths and
        /// meanings, and nothing here checks which instrument is attached, so only the method for
        /// the instrument in use gives meaningful data.
        /// </summary>
        private const ushort Sp710Ptsa2Reg = 43500;

        /// <summary>
        /// SetLanguage writes this single register. The two wrappers send LanguageEnglish (0) or
        /// LanguageChinese (17), but any ushort can be passed to SetLanguage directly.
        /// </summary>
        public const ushort LanguageReg = 49100;
        public const ushort LanguageRegNum = 1;
        public const ushort LanguageChinese = 17;
        public const ushort LanguageEnglish = 0;

        /// <summary>
        /// Conductivity parameter block 44000–44040. The SP700 and SP600 methods both move 41
        /// registers here, but they put different contents into the last two: packed Rsv bytes for
        /// SP700, EnableBits and a single Rsv for SP600.
        /// </summary>
        private const ushort Sp700CondReg = 44000;
        private const ushort Sp700CondRegNum = 41;
        /// <summary>
        /// The 200 registers of conductivity test data are more than one request carries here, so
        /// GetCondTestData fetches them in 50-register pieces.
        /// </summary>
        private const ushort Sp700CondTestDataReg = 43500;
        private const ushort Sp700CondTestDataRegNum = 200;

        /// <summary>
        /// Temperature block 45000–45020 (21 registers). The hex addresses used later fall inside
        /// it: 0xAFD2 is 45010, the Unit slot, and 0xAFD5 is 45013, the first of the block's last
        /// eight registers.
        /// </summary>
        private const ushort Sp700TemperatureReg = 45000;
        private const ushort Sp700TemperatureRegNum = 21;

        /// <summary>
        /// pH/ORP block at 46000, read as 14 registers by GetpHORPParameters and written in full by
        /// SetpHORPParameter. SetpHStableLimit addresses it at offset 16.
        /// </summary>
        private const ushort Sp700pHORPReg = 46000;
        private const ushort Sp700pHORPRegNum = 14;
        /// <summary>
        /// SetpHORPSerialToE2 writes a single 0 here.
        /// </summary>
        private const ushort sp700pHORPWriteSerailToE2Reg = 49022;

        /// <summary>
        /// 360 registers of pH/ORP test data. GetpHORPTestData reads them as seven 50-register
        /// requests and a final one of 10.
        /// </summary>
        private const ushort Sp700pHORPTestDataReg = 44500;
        private const ushort Sp700pHORPTestDataRegNum = 360;

        /// <summary>
        /// The wireless pH/ORP module block at 42000 and the SP710 pH module block at 50000 are
        /// both parsed with SP700WirlesspHOrpModelParameter and sized by its GetLength, so the two
        /// share one layout at different addresses.
        /// </summary>
        private const ushort SP700WirelesspHORPModelReg = 42000;
        private ushort SP700WirelesspHORPModelRegNum = SP700WirlesspHOrpModelParameter.GetLength();
        /// <summary>
        /// The wired pH/ORP module block shares 50000 with SP710pHORPModelReg but is sized by
        /// SP700pHORPModelParameter instead, so the two getters can read different lengths from the
        /// same start.
        /// </summary>
        private const ushort Sp700pHORPModelReg = 50000;
        private ushort Sp700pHORPModelRegNum = SP700pHORPModelParameter.GetLength();
        /// <summary>
        /// Module command registers in the 49070–49088 range. Restore (49070) and the pH/ORP
        /// calibrations (49081 and 49082) are triggered by writing. Measurements (14 registers from
        /// 49072) and the R readout (7 from 49088) are taken by reading.
        /// </summary>
        private const ushort Sp700pHORPModelRestoreReg = 49070;
        private ushort Sp700pHORPModelRestoreRegNum = 1;
        private const ushort Sp700pHORPModelMeasurementsReg = 49072;
        private ushort Sp700pHORPModelMeasurementsRegNum = 14;
        private const ushort Sp700pHORPModelCalibpHReg = 49081;
        private const ushort Sp700pHORPModelCalibORPReg = 49082;
        private const ushort Sp700pHORPModelReadRReg = 49088;

        private const ushort SP710pHORPModelReg = 50000;
        private ushort SP710pHORPModelRegNum = SP700WirlesspHOrpModelParameter.GetLength();
        /// <summary>
        /// The SP710 pH module's system parameters sit 1000 registers above its model block and are
        /// parsed with SysParameter, sized once for each instance.
        /// </summary>
        private const ushort SP710pHORPModelSysReg = 51000;
        private ushort SP710pHORPModelSysRegNum = SysParameter.GetLength();
        /// <summary>
        /// Eight registers that GetSp710BondMac returns as raw words.
        /// </summary>
        private const ushort SP710BondMacReg = 49092;
        private ushort SP710BondMacNum = 8;

        /// <summary>
        /// SP700 fluorescein block: 29 registers at 46500. The SP710 fluorescein, SP710PP polymer
        /// and HM1700 turbidity methods all use 50500, each with its own layout and length.
        /// </summary>
        private const ushort Sp700FluoresceinReg = 46500;
        private const ushort Sp700FluoresceinRegNum = 29;
        private const ushort Sp710FluoresceinReg = 50500;

        private const ushort SP710PPPolymerReg = 50500;

        /// <summary>
        /// Starts at 33, but GetColorParameters and SetColorParameter reassign it from
        /// SP700ColorParameter.GetLength() on every call. Its value is therefore only certain to
        /// match that length after one of them has run.
        /// </summary>
        private const ushort Sp700ColorReg = 47000;
        private ushort Sp700ColorRegNum = 33;
        /// <summary>
        /// 47000 is shared by the SP700, SP600 and SP210 color blocks and by the SP200 slope table.
        /// For SP600 only the minimum length is read here, and its method records follow right
        /// after that minimum.
        /// </summary>
        private const ushort SP600ColorReg = 47000;
        private ushort SP600ColorRegNum = SP600ColorParameter.GetMinLength();

        /// <summary>
        /// Colorimetry command registers 49065–49069. The sample and slope steps both use 49068:
        /// ColorCalSetSample writes a float there and ColorCalSlope reads three registers from it.
        /// </summary>
        private const ushort Sp700ColorSetCurMethodReg = 49065;
        private const ushort Sp700ColorZeroCurMethodReg = 49066;
        private const ushort Sp700ColorCalBlankReg = 49067;
        private const ushort Sp700ColorCalSetSampleReg = 49068;
        private const ushort Sp700ColorCalSlopeReg = 49068;
        private const ushort Sp700ColorResumeDefaultReg = 49069;

        /// <summary>
        /// PowerOff sends its command by writing 1 here. The next register, 49084, starts the
        /// battery float that pHOrpModuleReadBattery reads.
        /// </summary>
        private const ushort Sp700PowerOffReg = 49083;
        private ushort Sp700PowerOffRegNum = 1;
        private const ushort Sp700pHORPModelReadBatteryReg = 49084;

        /// <summary>
        /// SP210 color curves lie back to back from 47000, one SP210ColorPara length each, and the
        /// curve index picks the slot.
        /// </summary>
        private const ushort SP210ColorReg = 47000;
        private ushort SP210ColorRegNum = SP210ColorPara.GetLength();

        /// <summary>
        /// SP200 keeps its color parameters at 45000 and its method records directly after them.
        /// For that reason SP200ColorMethodReg is derived as 45000 plus the parameter length
        /// instead of being a fixed constant.
        /// </summary>
        private const ushort SP200ColorParaReg = 45000;
        private ushort SP200ColorParaRegNum = SP200ColorPara.GetRegLength();


        /// <summary>
        /// Six LED records of SP200ColorLed.GetLength() registers each. This total must cover all
        /// six records for the split loops in the getter and setter to stay in range.
        /// </summary>
        private const ushort SP200ColorLedReg = 43000;
        private ushort SP200ColorLedRegNum = SP200ColorimetryLedInfo.GetLength();

        private ushort SP200ColorMethodReg = (ushort)(SP200ColorParaReg + SP200ColorPara.GetRegLength());
        private ushort SP200ColorMethodRegNum = SP200ColorMethod.GetRegLength();

        /// <summary>
        /// SP200AutoCurrentReg and SP200SaveParaAsFactoryReg are the same register, 41001, and the
        /// value written picks the action: 1 to 7 from SP200AutoCurrent, 10 from
        /// SP200SaveParaAsFactory.
        /// </summary>
        public ushort SP200AutoCurrentReg = 41001;
        public ushort SP200AutoCurrentRegNum = 1;

        /// <summary>
        /// Shares 47000 with the color blocks. Its length depends on how many methods the caller
        /// passes to SP200GetSlopeTable and SP200SetSlopeTable.
        /// </summary>
        private const ushort SP200SlopeTableReg = 47000;

        public ushort SP200SaveParaAsFactoryReg = 41001;
        public ushort SP200SaveParaAsFactoryRegNum = 1;

        /// <summary>
        /// Static, unlike the other count fields, so the length is computed once for the type
        /// rather than for each instance.
        /// </summary>
        private static ushort SP600Cond2Reg = 44500;
        private static ushort SP600Cond2RegNum = SP600ConductivityParameter2.GetLength();

        /// <summary>
        /// Passes the stream, slave address and mac straight to the base constructor. This class
        /// adds no state of its own beyond its register fields.
        /// </summary>
        public SP700ModbusRtuMaster(IStreamResource streamResource, byte slaveAddress, string mac) : base(streamResource, slaveAddress, mac)
        { }
        //for SP210
        public async Task<SP210ColorPara> SP210GetColorPara(int CurveIndex)
        {
            // Curves lie back to back. With a curve length of 73 registers, curve 2 would start at
            // 47000 + 146 = 47146. The ushort cast wraps if the product passes 65535.
            var regNum = SP210ColorRegNum;
            var address = (ushort)(SP210ColorReg + regNum * CurveIndex);
            SP210ColorPara parameter = null;
            try
            {
                var data = await ReadHoldingRegistersAsync(SlaveAddress, address, regNum);
                // A reply shorter or longer than requested counts as failure and leaves the result
                // null. Every exception is swallowed without logging here, so null is the only
                // failure signal the caller gets.
                if (data != null && data.Length == regNum)
                {
                    parameter = new SP210ColorPara();
                    parameter.Parse(data);
                }
            }
            catch (TaskCanceledException)
            { }
            catch (Exception)
            { }
            return parameter;
        }

        /// <summary>
        /// Returns true once the one-register write completes without an exception. A failure is
        /// logged and reported as false.
        /// </summary>
        public async Task<bool> SP710EnableFlcn(bool enable)      //使用流量系数恒压稳流
        {
            var success = false;
            var address = SP710EnableFlcnReg;
            var data = new ushort[SP710EnableFlcnRegNum];
            if (!enable)        //set 1 on/0 off
            {
                data[0] = 0;
            }
            else
            {
                data[0] = 1;
            }
            try
            {
                await WriteMultipleRegisters(SlaveAddress, address, data);
                success = true;
            }
            catch (Exception ex)
            {
                LogUtil.Info(ex);
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Returns the one-register array from 41038 as it came back, or null on a reply of the
        /// wrong length or a logged exception.
        /// </summary>
        public async Task<ushort[]> SP710GetFlcnModeStatus()      //使用流量系数恒压稳流
        {
            var address = SP710EnableFlcnReg;
            var num = SP710EnableFlcnRegNum;

            try
            {
                var data = await ReadHoldingRegistersAsync(SlaveAddress, address, num);
                if (data != null && data.Length == num)
                {
                    return data;
                }
            }
            catch (Exception ex)
            {
                LogUtil.Info(ex);
            }

            return null;
        }

        //for SP910
        public override async Task<SP910PtsaProduct> GetPtsaProduct()
        {
            // Reads the ten registers at 43023 that SetPtsaProduct writes, and parses them only if
            // all ten arrive.
            SP910PtsaProduct parameter = null;
            var address = (ushort)43023;
            var RegNum = (ushort)10;
            try
            {
                var data = await ReadHoldingRegistersAsync(SlaveAddress,
                    address, RegNum);
                if (data != null && data.Length == RegNum)
                {
                    parameter = new SP910PtsaProduct();
                    parameter.Parse(data);
                }
            }
            catch (TaskCanceledException)
            { }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }

            return parameter;
        }

        public override async Task SetPtsaProduct(SP910PtsaProduct ptsa, IProgressDialog progress)
        {
            // Ten registers: SetString fills them from index 0 with the product name, and
            // SetSingle places the factor from index 8.
            var data = new ushort[10];

            ModbusUtility.SetString(data, 0, 16, ptsa.ProductName);
            ModbusUtility.SetSingle(data, 8, ptsa.ProductFactor);

            try
            {
                // Progress goes to 10, 50 and 100 as each half is sent. A failure leaves it at the
                // last value reached and is only logged, so the caller gets neither an exception
                // nor a result.
                if (progress != null)
                {
                    progress.PercentComplete = 10;
                }
                // The image is sent as two five-register writes, 43023–43027 and then 43028–43032,
                // which together cover the ten registers GetPtsaProduct reads. The first write
                // uses the WriteMultipleRegisters overload without a slave address argument.
                var first = data.SubArray(0, 5);
                await WriteMultipleRegisters((ushort)43023, first);

                if (progress != null)
                {
                    progress.PercentComplete = 50;
                }
                var second = data.SubArray(5, 5);
                await WriteMultipleRegisters(SlaveAddress, (ushort)43028, second);

                if (progress != null)
                {
                    progress.PercentComplete = 100;
                }
            }
            catch (TaskCanceledException)
            { }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }
        }

        //for SP700
        public async Task<SP700PtsaParameter> GetPtsaParameters()
        {
            // Reads the 41-register SP700 PTSA block. All 41 registers must come back before
            // SP700PtsaParameter.Parse is called.
            SP700PtsaParameter parameter = null;
            var address = Sp700PtsaReg;
            var regNum = Sp700PtsaRegNum;
            try
            {
                var data = await ReadHoldingRegistersAsync(SlaveAddress, address, regNum);
                if (data != null && data.Length == regNum)
                {
                    parameter = new SP700PtsaParameter();
                    parameter.Parse(data);
                }
            }
            catch (TaskCanceledException)
            { }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }
            return parameter;
        }

        /// <summary>
        /// Any exception, cancellation included, yields false without logging.
        /// </summary>
        public async Task<bool> SetLanguage(ushort Value)
        {
            var address = LanguageReg;
            var data = new ushort[LanguageRegNum];
            data[0] = Value;
            try
            {
                await WriteMultipleRegisters(SlaveAddress, address, data);
                return true;
            }
            catch (Exception) { }

            return false;
        }

        /// <summary>
        /// This wrapper and SetLanguageChinese only pass their constant to SetLanguage and return
        /// its result.
        /// </summary>
        public async Task<bool> SetLanguageEnglish()
        {
            return await SetLanguage(LanguageEnglish);
        }

        public async Task<bool> SetLanguageChinese()
        {
            return await SetLanguage(LanguageChinese);
        }

        /// <summary>
        /// Builds the full 41-register image and writes it in one request, so every field of
        /// parameter is sent, not just changed ones. Layout: f1, t1 and t2 as floats at 0–5; nine
        /// single values at 6–14; MinRange, MaxRange, ColorThreshold and TurbThreshold as floats at
        /// 15–22; Name packed from 23; Ratio at 31–32; six single values at 33–38; Rsv from 39.
        /// </summary>
        public async Task<bool> SetPtsaParameter(SP700PtsaParameter parameter)
        {
            var address = Sp700PtsaReg;
            var data = new ushort[Sp700PtsaRegNum];
            // Each float becomes two registers with the low 16 bits first on a little-endian host.
            // For example, 1.0f is 0x3F800000, stored as bytes 00 00 80 3F, so data[0] = 0x0000
            // and data[1] = 0x3F80. The GetSingle(high, low) calls elsewhere in this class read
            // pairs back in the same order.
            var temp = BitConverter.GetBytes(parameter.f1);
            data[0] = (ushort)((temp[1] << 8) + temp[0]);
            data[1] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.t1);
            data[2] = (ushort)((temp[1] << 8) + temp[0]);
            data[3] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.t2);
            data[4] = (ushort)((temp[1] << 8) + temp[0]);
            data[5] = (ushort)((temp[3] << 8) + temp[2]);
            data[6] = parameter.t365Di;
            data[7] = parameter.s365Di;
            data[8] = parameter.t420Di;
            data[9] = parameter.s420Di;
            data[10] = parameter.cT365;
            data[11] = parameter.cS365;
            data[12] = parameter.cT420;
            data[13] = parameter.cS420;
            data[14] = parameter.Solution;
            temp = BitConverter.GetBytes(parameter.MinRange);
            data[15] = (ushort)((temp[1] << 8) + temp[0]);
            data[16] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.MaxRange);
            data[17] = (ushort)((temp[1] << 8) + temp[0]);
            data[18] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.ColorThreshold);
            data[19] = (ushort)((temp[1] << 8) + temp[0]);
            data[20] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.TurbThreshold);
            data[21] = (ushort)((temp[1] << 8) + temp[0]);
            data[22] = (ushort)((temp[3] << 8) + temp[2]);
            // Packs two elements per register with the even-indexed one in the low byte, so
            // 'A','B' gives 0x4241. An odd final element is not sent. Sixteen elements fill
            // registers 23–30 exactly, just before Ratio.
            for (var i = 0; i < (parameter.Name.Length / 2); i++)
            {
                data[23 + i] = (ushort)((parameter.Name[i * 2 + 1] << 8)
                    + parameter.Name[i * 2]);
            }
            temp = BitConverter.GetBytes(parameter.Ratio);
            data[31] = (ushort)((temp[1] << 8) + temp[0]);
            data[32] = (ushort)((temp[3] << 8) + temp[2]);
            data[33] = parameter.CalResult;
            data[34] = parameter.S365SwitchGate;
            data[35] = parameter.t365d;
            data[36] = parameter.s365d;
            data[37] = parameter.t420d;
            data[38] = parameter.s420d;
            // Rsv is copied from register 39, so it can hold at most two entries. The image is
            // built before the try block, so an index error here reaches the caller as an
            // exception rather than as a false result.
            for (var i = 0; i < parameter.Rsv.Length; i++)
            {
                data[39 + i] = parameter.Rsv[i];
            }
            // true only when the write completes. Cancellation gives false silently, and other
            // errors are logged first.
            var res = false;
            try
            {
                await WriteMultipleRegisters(SlaveAddress,
                    address, data);
                res = true;
            }
            catch (TaskCanceledException)
            { }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }
            return res;
        }

        // for SP700
        public async Task<bool> SetPtsaMaxValue(float MaxRange)
        {
            // 43017 is the MaxRange slot (data[17]–data[18]) of the block SetPtsaParameter writes,
            // so only that float changes. For example, 2.5f (0x40200000) goes out as 0x0000 and
            // then 0x4020.
            var address = (ushort)(Sp700PtsaReg + 17);
            var data = new ushort[2];
            var temp = BitConverter.GetBytes(MaxRange);

            data[0] = (ushort)((temp[1] << 8) + temp[0]);
            data[1] = (ushort)((temp[3] << 8) + temp[2]);

            var res = false;
            try
            {
                await WriteMultipleRegisters(SlaveAddress,
                    address, data);
                res = true;
            }
            catch (TaskCanceledException)
            { }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }
            return res;
        }

        /// <summary>
        /// Same address and 41-register count as GetPtsaParameters, but the registers are parsed
        /// with the SP710 layout.
        /// </summary>
        public async Task<SP710PtsaParameter> SP710GetPtsaParameters()
        {
            SP710PtsaParameter parameter = null;
            var address = Sp710PtsaReg;
            var regNum = Sp710PtsaRegNum;
            try
            {
                var data = await ReadHoldingRegistersAsync(SlaveAddress, address, regNum);
                if (data != null && data.Length == regNum)
                {
                    parameter = new SP710PtsaParameter();
                    parameter.Parse(data);
                }
            }
            catch (TaskCanceledException)
            { }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }
            return parameter;
        }

        /// <summary>
        /// Same layout as SetPtsaParameter through register 38. Register 39 holds GateHys, which
        /// leaves only register 40 for Rsv, so Rsv may hold at most one entry.
        /// </summary>
        public async Task<bool> SP710SetPtsaParameter(SP710PtsaParameter parameter)
        {
            var address = Sp710PtsaReg;
            var data = new ushort[Sp710PtsaRegNum];
            var temp = BitConverter.GetBytes(parameter.f1);
            data[0] = (ushort)((temp[1] << 8) + temp[0]);
            data[1] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.t1);
            data[2] = (ushort)((temp[1] << 8) + temp[0]);
            data[3] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.t2);
            data[4] = (ushort)((temp[1] << 8) + temp[0]);
            data[5] = (ushort)((temp[3] << 8) + temp[2]);
            data[6] = parameter.t365Di;
            data[7] = parameter.s365Di;
            data[8] = parameter.t420Di;
            data[9] = parameter.s420Di;
            data[10] = parameter.cT365;
            data[11] = parameter.cS365;
            data[12] = parameter.cT420;
            data[13] = parameter.cS420;
            data[14] = parameter.Solution;
            temp = BitConverter.GetBytes(parameter.MinRange);
            data[15] = (ushort)((temp[1] << 8) + temp[0]);
            data[16] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.MaxRange);
            data[17] = (ushort)((temp[1] << 8) + temp[0]);
            data[18] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.ColorThreshold);
            data[19] = (ushort)((temp[1] << 8) + temp[0]);
            data[20] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.TurbThreshold);
            data[21] = (ushort)((temp[1] << 8) + temp[0]);
            data[22] = (ushort)((temp[3] << 8) + temp[2]);
            for (var i = 0; i < (parameter.Name.Length / 2); i++)
            {
                data[23 + i] = (ushort)((parameter.Name[i * 2 + 1] << 8)
                    + parameter.Name[i * 2]);
            }
            temp = BitConverter.GetBytes(parameter.Ratio);
            data[31] = (ushort)((temp[1] << 8) + temp[0]);
            data[32] = (ushort)((temp[3] << 8) + temp[2]);
            data[33] = parameter.CalResult;
            data[34] = parameter.S365SwitchGate;
            data[35] = parameter.t365d;
            data[36] = parameter.s365d;
            data[37] = parameter.t420d;
            data[38] = parameter.s420d;
            data[39] = parameter.GateHys;
            for (var i = 0; i < parameter.Rsv.Length; i++)
            {
                data[40 + i] = parameter.Rsv[i];
            }
            var res = false;
            try
            {
                await WriteMultipleRegisters(SlaveAddress,
                    address, data);
                res = true;
            }
            catch (TaskCanceledException)
            { }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }
            return res;
        }

        /// <summary>
        /// Reads the second SP710 PTSA block at 43500, using the length
        /// SP710PtsaParameter2.GetLength() returned when this object was built.
        /// </summary>
        public async Task<SP710PtsaParameter2> SP710GetPtsaParameters2()
        {
            SP710PtsaParameter2 parameter = null;
            var address = Sp710Ptsa2Reg;
            var regNum = Sp710Ptsa2RegNum;
            try
            {
                var data = await ReadHoldingRegistersAsync(SlaveAddress, address, regNum);
                if (data != null && data.Length == regNum)
                {
                    parameter = new SP710PtsaParameter2();
                    parameter.Parse(data);
                }
            }
            catch (TaskCanceledException)
            { }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }
            return parameter;
        }

        public async Task<bool> SP710SetPtsaParameter2(SP710PtsaParameter2 parameter)
        {
            var address = Sp710Ptsa2Reg;
            var data = new ushort[Sp710Ptsa2RegNum];
            byte[] temp;

            // originScmp floats come first, two registers each, and gainIndexV floats follow at
            // offset 2 × gainIndexV.Length. With four entries in each, originScmp fills registers
            // 0–7 and gainIndexV fills 8–15.
            for (var i = 0; i < parameter.originScmp.Length; i++)
            {
                temp = BitConverter.GetBytes(parameter.originScmp[i]);
                data[2 * i] = (ushort)((temp[1] << 8) + temp[0]);
                data[2 * i + 1] = (ushort)((temp[3] << 8) + temp[2]);
            }

            int offset = parameter.gainIndexV.Length * 2;
            for (var i = 0; i < parameter.originScmp.Length; i++)
            {
                temp = BitConverter.GetBytes(parameter.gainIndexV[i]);
                data[2 * i + offset] = (ushort)((temp[1] << 8) + temp[0]);
                data[2 * i + offset + 1] = (ushort)((temp[3] << 8) + temp[2]);
            }

            var res = false;
            try
            {
                await WriteMultipleRegisters(SlaveAddress,
                    address, data);
                res = true;
            }
            catch (TaskCanceledException)
            { }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }
            return res;
        }

        /// <summary>
        /// Reads registers 43010–43013, the cT365, cS365, cT420 and cS420 slots of the PTSA block,
        /// in that order.
        /// </summary>
        public async Task<ushort[]> SP710GetPtsaCurrent()
        {
            var addr = (ushort)(Sp710PtsaReg + 10);
            var num = (ushort)4;
            try
            {
                var data = await ReadHoldingRegistersAsync(SlaveAddress,
                    addr, num);
                if (data != null && data.Length == num)
                {
                    return data;
                }
            }
            catch (TaskCanceledException)
            { }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }
            return null;
        }

        /// <summary>
        /// Channel names are matched exactly, case included: T365, S365, T420 and S420 map to
        /// 43010–43013, so "S420" writes to 43013. Any other string returns false without a
        /// request.
        /// </summary>
        public async Task<bool> SetPtsaCurrent(string Ch, ushort Current)
        {
            var addr = (ushort)(Sp710PtsaReg + 10);
            ushort offset;
            var data = new ushort[1];
            if (Ch == "T365")
            {
                offset = 0;
            }
            else if (Ch == "S365")
            {
                offset = 1;
            }
            else if (Ch == "T420")
            {
                offset = 2;
            }
            else if (Ch == "S420")
            {
                offset = 3;
            }
            else
            {
                return false;
            }

            addr += offset;
            data[0] = Current;
            var res = false;
            try
            {
                await WriteMultipleRegisters(SlaveAddress,
                    addr, data);
                res = true;
            }
            catch (TaskCanceledException)
            { }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }
            return res;
        }

        // for SP700
        public async Task<ConductivityUnit> GetCondUnit()
        {
            // 0xABFA is 44026, the Form slot of the conductivity block. The next two registers
            // hold TdsFactor, which GetSingle rebuilds with data[2] as the high word. Only
            // cancellation is caught here, so other failures reach the caller as exceptions.
            var addr = (ushort)0xABFA;
            var num = (ushort)3;
            try
            {
                var data = await ReadHoldingRegistersAsync(SlaveAddress, addr, num);
                if (data != null && data.Length == num)
                {
                    var unit = new ConductivityUnit();
                    unit.Form = data[0];
                    unit.TdsFactor = ModbusUtility.GetSingle(data[2], data[1]);
                    return unit;
                }
            }
            catch (TaskCanceledException)
            { }
            return null;
        }

        // for SP700
        public async Task SetCondUnit(ConductivityUnit condUnit,
            IProgressDialog progress)
        {
            // Writes Form and the TdsFactor float to 44026–44028, the same registers GetCondUnit
            // reads.
            var addr = (ushort)0xABFA;
            var data = new ushort[3];
            data[0] = condUnit.Form;
            ModbusUtility.SetSingle(data, 1, condUnit.TdsFactor);

            try
            {
                // Progress is set to 50 before the write and 100 after it, and cancellation sets
                // it to 101. Other exceptions are not caught, so they propagate with progress left
                // at 50.
                if (progress != null)
                {
                    progress.PercentComplete = 50;
                }
                await WriteMultipleRegisters(SlaveAddress, addr, data);
                if (progress != null)
                {
                    progress.PercentComplete = 100;
                }
            }
            catch (TaskCanceledException)
            {
                if (progress != null)
                {
                    progress.PercentComplete = 101;
                }
            }
        }

        // Conductivity reg defined
        // for SP700
        public async Task<SP700ConductivityParameter> GetCondParameters()
        {
            // Reads the 41-register conductivity block. On a reply of the wrong length or an error
            // the result stays null.
            SP700ConductivityParameter parameter = null;
            try
            {
                var data = await ReadHoldingRegistersAsync(SlaveAddress,
                    Sp700CondReg, Sp700CondRegNum);
                if (data != null && data.Length == Sp700CondRegNum)
                {
                    parameter = new SP700ConductivityParameter();
                    parameter.Parse(data);
                }
            }
            catch (TaskCanceledException)
            { }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }
            return parameter;
        }

        // for SP700
        public async Task<string> SetCondParameter(SP700ConductivityParameter parameter)
        {
            // Writes the whole 41-register block: Rg[0..3] and SampleRX[0..3] as floats at 0–15;
            // TempCp, CondK, Intercept, PowFactor and Rmeasure at 16–25; Form at 26; TdsFactor,
            // CondSolution and UserDefineCond at 27–32; the two end-point limits at 33–36; and
            // their two Solution values at 37–38.
            var data = new ushort[Sp700CondRegNum];
            var temp = BitConverter.GetBytes(parameter.Rg[0]);
            data[0] = (ushort)((temp[1] << 8) + temp[0]);
            data[1] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.Rg[1]);
            data[2] = (ushort)((temp[1] << 8) + temp[0]);
            data[3] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.Rg[2]);
            data[4] = (ushort)((temp[1] << 8) + temp[0]);
            data[5] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.Rg[3]);
            data[6] = (ushort)((temp[1] << 8) + temp[0]);
            data[7] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.SampleRX[0]);
            data[8] = (ushort)((temp[1] << 8) + temp[0]);
            data[9] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.SampleRX[1]);
            data[10] = (ushort)((temp[1] << 8) + temp[0]);
            data[11] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.SampleRX[2]);
            data[12] = (ushort)((temp[1] << 8) + temp[0]);
            data[13] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.SampleRX[3]);
            data[14] = (ushort)((temp[1] << 8) + temp[0]);
            data[15] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.TempCp);
            data[16] = (ushort)((temp[1] << 8) + temp[0]);
            data[17] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.CondK);
            data[18] = (ushort)((temp[1] << 8) + temp[0]);
            data[19] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.Intercept);
            data[20] = (ushort)((temp[1] << 8) + temp[0]);
            data[21] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.PowFactor);
            data[22] = (ushort)((temp[1] << 8) + temp[0]);
            data[23] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.Rmeasure);
            data[24] = (ushort)((temp[1] << 8) + temp[0]);
            data[25] = (ushort)((temp[3] << 8) + temp[2]);
            data[26] = parameter.Form;
            temp = BitConverter.GetBytes(parameter.TdsFactor);
            data[27] = (ushort)((temp[1] << 8) + temp[0]);
            data[28] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.CondSolution);
            data[29] = (ushort)((temp[1] << 8) + temp[0]);
            data[30] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.UserDefineCond);
            data[31] = (ushort)((temp[1] << 8) + temp[0]);
            data[32] = (ushort)((temp[3] << 8) + temp[2]);

            temp = BitConverter.GetBytes(parameter.CondEndingPointLimit);
            data[33] = (ushort)((temp[1] << 8) + temp[0]);
            data[34] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.CondEndingPointAbsLimit);
            data[35] = (ushort)((temp[1] << 8) + temp[0]);
            data[36] = (ushort)((temp[3] << 8) + temp[2]);
            data[37] = parameter.CondEndingPointLimitSolution;
            data[38] = parameter.CondEndingPointAbsLimitSolution;
            // Rsv is packed two elements per register from 39, with the even element in the low
            // byte. Four elements fill 39 and 40, the last two registers.
            for (var i = 0; i < (parameter.Rsv.Length / 2); i++)
            {
                data[39 + i] = (ushort)((parameter.Rsv[2 * i + 1] << 8)
                    + parameter.Rsv[2 * i]);
            }
            // The outcome is reported as the strings "success" or "failed" rather than a bool, so
            // callers compare text.
            var res = "failed";
            try
            {
                await WriteMultipleRegisters(SlaveAddress,
                    Sp700CondReg, data);
                res = "success";
            }
            catch (TaskCanceledException)
            { }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }
            return res;
        }

        // for SP600
        public async Task<SP600ConductivityParameter> SP600GetCondParameters()
        {
            // Reads the same 44000 block as GetCondParameters but parses it with the SP600 layout.
            SP600ConductivityParameter parameter = null;
            var address = Sp700CondReg;
            var num = Sp700CondRegNum;
            try
            {
                var data = await ReadHoldingRegistersAsync(SlaveAddress,
                    address, num);
                if (data != null && data.Length == num)
                {
                    parameter = new SP600ConductivityParameter();
                    parameter.Parse(data);
                }
            }
            catch (TaskCanceledException)
            { }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }
            return parameter;
        }

        // for SP600
        public async Task<bool> SP600SetCondParameter(SP600ConductivityParameter parameter)
        {
            // Same layout as SetCondParameter up to register 38. The last two registers carry
            // EnableBits and a single Rsv value instead of packed bytes, and the result is a bool.
            var address = Sp700CondReg;
            var data = new ushort[Sp700CondRegNum];
            var temp = BitConverter.GetBytes(parameter.Rg[0]);
            data[0] = (ushort)((temp[1] << 8) + temp[0]);
            data[1] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.Rg[1]);
            data[2] = (ushort)((temp[1] << 8) + temp[0]);
            data[3] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.Rg[2]);
            data[4] = (ushort)((temp[1] << 8) + temp[0]);
            data[5] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.Rg[3]);
            data[6] = (ushort)((temp[1] << 8) + temp[0]);
            data[7] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.SampleRX[0]);
            data[8] = (ushort)((temp[1] << 8) + temp[0]);
            data[9] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.SampleRX[1]);
            data[10] = (ushort)((temp[1] << 8) + temp[0]);
            data[11] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.SampleRX[2]);
            data[12] = (ushort)((temp[1] << 8) + temp[0]);
            data[13] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.SampleRX[3]);
            data[14] = (ushort)((temp[1] << 8) + temp[0]);
            data[15] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.TempCp);
            data[16] = (ushort)((temp[1] << 8) + temp[0]);
            data[17] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.CondK);
            data[18] = (ushort)((temp[1] << 8) + temp[0]);
            data[19] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.Intercept);
            data[20] = (ushort)((temp[1] << 8) + temp[0]);
            data[21] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.PowFactor);
            data[22] = (ushort)((temp[1] << 8) + temp[0]);
            data[23] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.Rmeasure);
            data[24] = (ushort)((temp[1] << 8) + temp[0]);
            data[25] = (ushort)((temp[3] << 8) + temp[2]);
            data[26] = parameter.Form;
            temp = BitConverter.GetBytes(parameter.TdsFactor);
            data[27] = (ushort)((temp[1] << 8) + temp[0]);
            data[28] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.CondSolution);
            data[29] = (ushort)((temp[1] << 8) + temp[0]);
            data[30] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.UserDefineCond);
            data[31] = (ushort)((temp[1] << 8) + temp[0]);
            data[32] = (ushort)((temp[3] << 8) + temp[2]);

            temp = BitConverter.GetBytes(parameter.CondEndingPointLimit);
            data[33] = (ushort)((temp[1] << 8) + temp[0]);
            data[34] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.CondEndingPointAbsLimit);
            data[35] = (ushort)((temp[1] << 8) + temp[0]);
            data[36] = (ushort)((temp[3] << 8) + temp[2]);
            data[37] = parameter.CondEndingPointLimitSolution;
            data[38] = parameter.CondEndingPointAbsLimitSolution;
            data[39] = parameter.EnableBits;
            data[40] = parameter.Rsv;

            var res = false;
            try
            {
                await WriteMultipleRegisters(SlaveAddress,
                    address, data);
                res = true;
            }
            catch (TaskCanceledException)
            { }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }
            return res;
        }

        /// <summary>
        /// Reads the second SP600 conductivity block at 44500, sized once for the type from
        /// SP600ConductivityParameter2.GetLength().
        /// </summary>
        public async Task<SP600ConductivityParameter2> SP600GetCondParameters2()
        {
            SP600ConductivityParameter2 parameter = null;
            var address = SP600Cond2Reg;
            var num = SP600Cond2RegNum;
            try
            {
                var data = await ReadHoldingRegistersAsync(SlaveAddress,
                    address, num);
                if (data != null && data.Length == num)
                {
                    parameter = new SP600ConductivityParameter2();
                    parameter.Parse(data);
                }
            }
            catch (TaskCanceledException)
            { }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }
            return parameter;
        }

        /// <summary>
        /// Writes Rs[0..3] at 0–7, Rp[0..3] at 8–15 and VolCompFactor[0..3] at 16–23, each float
        /// low word first. The array size comes from GetLength, so it must be at least 24 for these
        /// indexes.
        /// </summary>
        public async Task<bool> SP600SetCondParameter2(SP600ConductivityParameter2 parameter)
        {
            var address = SP600Cond2Reg;
            var data = new ushort[SP600Cond2RegNum];
            var temp = BitConverter.GetBytes(parameter.Rs[0]);
            data[0] = (ushort)((temp[1] << 8) + temp[0]);
            data[1] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.Rs[1]);
            data[2] = (ushort)((temp[1] << 8) + temp[0]);
            data[3] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.Rs[2]);
            data[4] = (ushort)((temp[1] << 8) + temp[0]);
            data[5] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.Rs[3]);
            data[6] = (ushort)((temp[1] << 8) + temp[0]);
            data[7] = (ushort)((temp[3] << 8) + temp[2]);

            temp = BitConverter.GetBytes(parameter.Rp[0]);
            data[8] = (ushort)((temp[1] << 8) + temp[0]);
            data[9] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.Rp[1]);
            data[10] = (ushort)((temp[1] << 8) + temp[0]);
            data[11] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.Rp[2]);
            data[12] = (ushort)((temp[1] << 8) + temp[0]);
            data[13] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.Rp[3]);
            data[14] = (ushort)((temp[1] << 8) + temp[0]);
            data[15] = (ushort)((temp[3] << 8) + temp[2]);

            temp = BitConverter.GetBytes(parameter.VolCompFactor[0]);
            data[16] = (ushort)((temp[1] << 8) + temp[0]);
            data[17] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.VolCompFactor[1]);
            data[18] = (ushort)((temp[1] << 8) + temp[0]);
            data[19] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.VolCompFactor[2]);
            data[20] = (ushort)((temp[1] << 8) + temp[0]);
            data[21] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.VolCompFactor[3]);
            data[22] = (ushort)((temp[1] << 8) + temp[0]);
            data[23] = (ushort)((temp[3] << 8) + temp[2]);

            var res = false;
            try
            {
                await WriteMultipleRegisters(SlaveAddress,
                    address, data);
                res = true;
            }
            catch (TaskCanceledException)
            { }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }
            return res;
        }

        /// <summary>
        /// Fetches the 200 registers in requests at 43500, 43550, 43600 and 43650, copying each
        /// piece into Reg at the matching offset. The result is all or nothing: any short reply or
        /// exception returns null and discards what was already read.
        /// </summary>
        public async Task<ushort[]> GetCondTestData()
        {
            var addr = Sp700CondTestDataReg;
            var num = Sp700CondTestDataRegNum;
            var Reg = new ushort[num];
            ushort sum = 0;
            while (sum < num)
            {
                var adr = (ushort)(addr + sum);
                // Each piece is the smaller of 50 and what remains, so with 200 in total every
                // piece is exactly 50.
                var num1 = (ushort)(num - sum > 50 ? 50 : (num - sum));
                try
                {
                    var data = await ReadHoldingRegistersAsync(SlaveAddress,
                        adr, num1);
                    if (data != null && data.Length == num1)
                    {
                        for (var i = 0; i < num1; i++)
                        {
                            Reg[sum + i] = data[i];
                        }
                        // sum advances only after a full piece is copied, so the next request
                        // starts exactly where the previous one ended.
                        sum += num1;
                        if (sum >= num)
                        {
                            return Reg;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
                catch (TaskCanceledException)
                {
                    return null;
                }
                catch (Exception)
                {
                    return null;
                }
            }
            return null;
        }

        // for SP700
        public async Task<bool> SetCondParaInTemp(ushort[] Reg)
        {
            // Writes the caller's array as it stands from 45013 (0xAFD5), the first of the
            // temperature block's last eight registers. The array's length decides how many
            // registers are written.
            var addr = (ushort)0xAFD5;
            var num = Reg.Length;
            var rc = false;
            try
            {
                await WriteMultipleRegisters(SlaveAddress,
                    addr, Reg);
                rc = true;
            }
            catch (TaskCanceledException)
            { }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }

            return rc;
        }

        // for SP700
        public async Task<float[]> GetCondParaInTemp()
        {
            // Reads 45013–45020 as four floats, each rebuilt from a pair with the odd register as
            // the high word. For example, Para[0] comes from data[1] (high) and data[0] (low).
            var addr = (ushort)0xAFD5;
            var num = (ushort)8;
            try
            {
                var data = await ReadHoldingRegistersAsync(SlaveAddress, addr, num);
                if (data != null && data.Length == num)
                {
                    var Para = new float[4];
                    Para[0] = ModbusUtility.GetSingle(data[1], data[0]);
                    Para[1] = ModbusUtility.GetSingle(data[3], data[2]);
                    Para[2] = ModbusUtility.GetSingle(data[5], data[4]);
                    Para[3] = ModbusUtility.GetSingle(data[7], data[6]);
                    return Para;
                }
            }
            catch (TaskCanceledException)
            { }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }
            return null;
        }

        // Temperature reg defined
        // for SP700
        public async Task<ushort> GetTemperatureUnit()
        {
            // 0xAFD2 is 45010, the register SetTemperatureUnit writes. There is no try block or
            // null check, so exceptions propagate and an empty reply throws when data[0] is read.
            var addr = (ushort)0xAFD2;
            var num = (ushort)1;

            var data = await ReadHoldingRegistersAsync(SlaveAddress,
                addr, num);
            return data[0];
        }

        // for SP700
        public async Task<SP700TemperatureParameter> GetTemperatureParameters()
        {
            // Reads the 21-register temperature block, the same layout SetTemperatureParameter
            // writes.
            SP700TemperatureParameter parameter = null;
            try
            {
                var data = await ReadHoldingRegistersAsync(SlaveAddress,
                    Sp700TemperatureReg, Sp700TemperatureRegNum);
                if (data != null && data.Length == Sp700TemperatureRegNum)
                {
                    parameter = new SP700TemperatureParameter();
                    parameter.Parse(data);
                }
            }
            catch (TaskCanceledException)
            { }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }
            return parameter;
        }

        // for SP700
        public async Task SetTemperatureUnit(ushort unit)
        {
            try
            {
                // 45010 is Sp700TemperatureReg + 10, which is the Unit slot (data[10]) in
                // SetTemperatureParameter. Failures are logged and passed on.
                await WriteSingleRegister(SlaveAddress,
                    (ushort)45010, unit);
            }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
                throw;
            }
        }

        // for SP700
        public async Task<string> SetTemperatureParameter(SP700TemperatureParameter parameter)
        {
            // Float layout: TempK at 0–1, TempB at 2–3, TempRx at 4–5, R0 at 6–7 and RtdA at 8–9.
            // Unit is the single register 10 (45010), and Factor occupies 11–12.
            var data = new ushort[Sp700TemperatureRegNum];
            var temp = BitConverter.GetBytes(parameter.TempK);
            data[0] = (ushort)((temp[1] << 8) + temp[0]);
            data[1] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.TempB);
            data[2] = (ushort)((temp[1] << 8) + temp[0]);
            data[3] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.TempRx);
            data[4] = (ushort)((temp[1] << 8) + temp[0]);
            data[5] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.R0);
            data[6] = (ushort)((temp[1] << 8) + temp[0]);
            data[7] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.RtdA);
            data[8] = (ushort)((temp[1] << 8) + temp[0]);
            data[9] = (ushort)((temp[3] << 8) + temp[2]);
            data[10] = parameter.Unit;
            temp = BitConverter.GetBytes(parameter.Factor);
            data[11] = (ushort)((temp[1] << 8) + temp[0]);
            data[12] = (ushort)((temp[3] << 8) + temp[2]);
            // Rsv bytes are packed two per register from 13, so up to 16 elements fill 13–20.
            // These are the same eight registers GetCondParaInTemp reads and SetCondParaInTemp
            // writes, so the two sets of calls overwrite each other's values.
            for (var i = 0; i < (parameter.Rsv.Length / 2); i++)
            {
                data[13 + i] = (ushort)((parameter.Rsv[2 * i + 1] << 8)
                    + parameter.Rsv[2 * i]);
            }
            var res = "failed";
            try
            {
                await WriteMultipleRegisters(SlaveAddress,
                    Sp700TemperatureReg, data);
                res = "success";
            }
            catch (TaskCanceledException)
            { }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }
            return res;
        }

        // pH/ORP reg defined
        // for SP700
        public async Task<SP700pHORPParameter> GetpHORPParameters()
        {
            // Reads 14 registers at 46000. Unlike most getters here, exceptions are dropped
            // without logging.
            SP700pHORPParameter parameter = null;
            try
            {
                var data = await ReadHoldingRegistersAsync(SlaveAddress,
                    Sp700pHORPReg, Sp700pHORPRegNum);
                if (data != null && data.Length == Sp700pHORPRegNum)
                {
                    parameter = new SP700pHORPParameter();
                    parameter.Parse(data);
                }
            }
            catch (TaskCanceledException)
            { }
            catch (Exception)
            {

            }
            return parameter;
        }

        /// <summary>
        /// Same start address as GetpHORPParameters, but the register count comes from
        /// SP710pHORPParameter.GetLength() on each call.
        /// </summary>
        public async Task<SP710pHORPParameter> Get710pHORPParameters()
        {
            SP710pHORPParameter parameter = null;
            var address = Sp700pHORPReg;
            var regCount = SP710pHORPParameter.GetLength();
            try
            {
                var data = await ReadHoldingRegistersAsync(SlaveAddress,
                    address, regCount);
                if (data != null && data.Length == regCount)
                {
                    parameter = new SP710pHORPParameter();
                    parameter.Parse(data);
                }
            }
            catch (TaskCanceledException)
            { }
            catch (Exception)
            { }
            return parameter;
        }

        // for SP700
        public async Task<string> SetpHORPParameter(SP700pHORPParameter parameter)
        {
            // Fills registers with a running offset: Serail bytes packed two per register, then
            // BaundMac the same way, then StableLimit100mV in the next single register. With 8
            // Serail and 8 BaundMac elements, these land in 0–3 and 4–7 and the limit in 8.
            // Registers after that are sent as 0.
            var data = new ushort[Sp700pHORPRegNum];
            var offset = 0;
            for (var i = 0; i < (parameter.Serail.Length / 2); i++)
            {
                data[offset + i] = (ushort)((parameter.Serail[2 * i + 1] << 8)
                    + parameter.Serail[2 * i]);
            }
            offset += parameter.Serail.Length / 2;
            for (var i = 0; i < (parameter.BaundMac.Length / 2); i++)
            {
                data[offset + i] = (ushort)((parameter.BaundMac[2 * i + 1] << 8)
                    + parameter.BaundMac[2 * i]);
            }
            offset += parameter.BaundMac.Length / 2;
            data[offset] = parameter.StableLimit100mV;

            var res = "failed";
            try
            {
                await WriteMultipleRegisters(SlaveAddress,
                    Sp700pHORPReg, data);
                res = "success";
            }
            catch (TaskCanceledException)
            { }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }
            return res;
        }

        // for SP700
        public async Task<bool> SetpHStableLimit(float StableLimitmV)
        {
            // Writes a float to 46016–46017, low word first. Any failure, cancellation included,
            // gives false without logging.
            var addr = (ushort)(Sp700pHORPReg + 16);
            var data = new ushort[2];
            var temp = BitConverter.GetBytes(StableLimitmV);
            data[0] = (ushort)((temp[1] << 8) + temp[0]);
            data[1] = (ushort)((temp[3] << 8) + temp[2]);
            try
            {
                await WriteMultipleRegisters(SlaveAddress,
                    addr, data);
                return true;
            }
            catch (TaskCanceledException)
            { }
            catch (Exception)
            { }

            return false;
        }

        // for SP700
        public async Task<string> SetpHORPSerialToE2()
        {
            // Writes a single 0 to 49022 and reports "success" or "failed".
            var addr = sp700pHORPWriteSerailToE2Reg;
            var data = new ushort[1];
            data[0] = 0;

            var res = "failed";
            try
            {
                await WriteMultipleRegisters(SlaveAddress,
                    addr, data);
                res = "success";
            }
            catch (TaskCanceledException)
            { }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }
            return res;
        }

        // for SP700
        public async Task<ushort[]> GetpHORPTestData()
        {
            // Uses the same all-or-nothing 50-register loop as GetCondTestData, over 360 registers
            // from 44500: seven full pieces, then a last read of 10 at 44850.
            var addr = Sp700pHORPTestDataReg;
            var num = Sp700pHORPTestDataRegNum;
            var Reg = new ushort[num];
            ushort sum = 0;
            while (sum < num)
            {
                var adr = (ushort)(addr + sum);
                var num1 = (ushort)(num - sum > 50 ? 50 : (num - sum));
                try
                {
                    var data = await ReadHoldingRegistersAsync(SlaveAddress,
                        adr, num1);
                    if (data != null && data.Length == num1)
                    {
                        for (var i = 0; i < num1; i++)
                        {
                            Reg[sum + i] = data[i];
                        }
                        sum += num1;
                        if (sum >= num)
                        {
                            return Reg;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
                catch (TaskCanceledException)
                {
                    return null;
                }
                catch (Exception)
                {
                    return null;
                }
            }
            return null;
        }

        // for pH/ORP wireless module
        public async Task<SP700WirlesspHOrpModelParameter> GetWirelesspHORPModelParameters()
        {
            // Reads the wireless module block at 42000, using the length computed for this
            // instance.
            SP700WirlesspHOrpModelParameter parameter = null;
            try
            {
                var data = await ReadHoldingRegistersAsync(SlaveAddress,
                    SP700WirelesspHORPModelReg, SP700WirelesspHORPModelRegNum);
                if (data != null && data.Length == SP700WirelesspHORPModelRegNum)
                {
                    parameter = new SP700WirlesspHOrpModelParameter();
                    parameter.Parse(data);
                }
            }
            catch (TaskCanceledException)
            { }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }
            return parameter;
        }

        // for pH/ORP wireless module
        public async Task<bool> SetWirelesspHORPModelParameters(SP700WirlesspHOrpModelParameter parameter)
        {
            // Fills 28 registers: thirteen two-register values and two single values. The order is
            // TimeStamp, the acid and base pH gains and intercepts, orpSlope, orpSolution and the
            // pH 7/4/10 calibration voltages at 0–19, BTLEConfigFlag at 20, BatteryLowVoltage10 at
            // 21, then the three RTD values at 22–27. GetSetLength() must therefore be at least
            // 28.
            var address = SP700WirelesspHORPModelReg;
            var count = SP700WirlesspHOrpModelParameter.GetSetLength();
            var Reg = new ushort[count];

            var temp = BitConverter.GetBytes(parameter.TimeStamp);
            Reg[0] = (ushort)((temp[1] << 8) + temp[0]);
            Reg[1] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.pHGainAcid);
            Reg[2] = (ushort)((temp[1] << 8) + temp[0]);
            Reg[3] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.pHInterceptAcid);
            Reg[4] = (ushort)((temp[1] << 8) + temp[0]);
            Reg[5] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.pHGainBase);
            Reg[6] = (ushort)((temp[1] << 8) + temp[0]);
            Reg[7] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.pHInterceptBase);
            Reg[8] = (ushort)((temp[1] << 8) + temp[0]);
            Reg[9] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.orpSlope);
            Reg[10] = (ushort)((temp[1] << 8) + temp[0]);
            Reg[11] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.orpSolution);
            Reg[12] = (ushort)((temp[1] << 8) + temp[0]);
            Reg[13] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.pH7CalibVoltage);
            Reg[14] = (ushort)((temp[1] << 8) + temp[0]);
            Reg[15] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.pH4CalibVoltage);
            Reg[16] = (ushort)((temp[1] << 8) + temp[0]);
            Reg[17] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.pH10CalibVoltage);
            Reg[18] = (ushort)((temp[1] << 8) + temp[0]);
            Reg[19] = (ushort)((temp[3] << 8) + temp[2]);
            Reg[20] = parameter.BTLEConfigFlag;
            Reg[21] = parameter.BatteryLowVoltage10;
            temp = BitConverter.GetBytes(parameter.TempRtdCurrent);
            Reg[22] = (ushort)((temp[1] << 8) + temp[0]);
            Reg[23] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.TempR0);
            Reg[24] = (ushort)((temp[1] << 8) + temp[0]);
            Reg[25] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.TempRtda);
            Reg[26] = (ushort)((temp[1] << 8) + temp[0]);
            Reg[27] = (ushort)((temp[3] << 8) + temp[2]);

            var res = false;
            try
            {
                // The image is sent two registers per request, with 50 ms between requests; no
                // pause follows the last pair. 28 registers take 14 writes at 42000, 42002 … 42026
                // and 13 pauses. A failure stops the loop and returns false, leaving the earlier
                // pairs already written on the device.
                for (var i = 0; i < Reg.Length;)
                {
                    int count1;
                    if (Reg.Length - i > 2)
                    { count1 = 2; }
                    else
                    { count1 = Reg.Length - i; }
                    var data = new ushort[count1];
                    for (var j = 0; j < count1; j++)
                    {
                        data[j] = Reg[i + j];
                    }
                    var adr = (ushort)(address + i);
                    await WriteMultipleRegisters(SlaveAddress,
                        adr, data);
                    i += count1;
                    if (i < Reg.Length)
                    { await Task.Delay(50); }
                }
                res = true;
            }
            catch (TaskCanceledException)
            { }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }
            return res;
        }

        // for pH/ORP wireless module
        public async Task<bool> ClearWirelesspHORPModelRunTime()
        {
            // Targets the last two registers of the wireless block. If its length were 30, zeros
            // would go to 42028 and 42029.
            var addr = SP700WirelesspHORPModelReg;
            addr += (ushort)(SP700WirelesspHORPModelRegNum - 2);
            var data = new ushort[2];
            data[0] = 0;
            data[1] = 0;
            var res = false;
            try
            {
                await WriteMultipleRegisters(SlaveAddress,
                    addr, data);
                res = true;
            }
            catch (TaskCanceledException)
            { }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }
            return res;
        }

        // for pH/ORP module (100-900mV)
        public async Task<SP700pHORPModelParameter> GetpHORPModelParameters()
        {
            // Reads the wired module block at 50000, sized for this instance from
            // SP700pHORPModelParameter.GetLength().
            SP700pHORPModelParameter parameter = null;
            try
            {
                var data = await ReadHoldingRegistersAsync(SlaveAddress,
                    Sp700pHORPModelReg, Sp700pHORPModelRegNum);
                if (data != null && data.Length == Sp700pHORPModelRegNum)
                {
                    parameter = new SP700pHORPModelParameter();
                    parameter.Parse(data);
                }
            }
            catch (TaskCanceledException)
            { }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }
            return parameter;
        }

        // for pH/ORP module (100-900mV)
        public async Task<bool> SetpHORPModelPN(uint PN)
        {
            // Overwrites only the first two registers of that block with PN, low word first. For
            // example, 123456 (0x0001E240) becomes 0xE240 and then 0x0001. Failures return false
            // without logging.
            var data = new ushort[2];
            var temp = BitConverter.GetBytes(PN);
            data[0] = (ushort)((temp[1] << 8) + temp[0]);
            data[1] = (ushort)((temp[3] << 8) + temp[2]);

            var rc = false;
            var address = Sp700pHORPModelReg;
            try
            {
                await WriteMultipleRegisters(SlaveAddress,
                    address, data);
                rc = true;
            }
            catch (TaskCanceledException)
            { }
            catch (Exception)
            { }

            return rc;
        }

        // for pH/ORP module (100-900mV)
        public async Task<bool> RestorepHORPModelParameters()
        {
            // Writes 1 to 49070 and returns true only after the write completes.
            var data = new ushort[Sp700pHORPModelRestoreRegNum];
            data[0] = 1;
            try
            {
                await WriteMultipleRegisters(SlaveAddress,
                    Sp700pHORPModelRestoreReg, data);
                return true;
            }
            catch (TaskCanceledException)
            { }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }
            return false;
        }
        // for pH/ORP module (100-900mV)
        public async Task<ushort[]> MeasurepHOrpModule()
        {
            // Returns the 14 registers from 49072 as raw words for the caller to decode, or null
            // on a reply of the wrong length or an error.
            var addr = Sp700pHORPModelMeasurementsReg;
            var num = Sp700pHORPModelMeasurementsRegNum;
            try
            {
                var data = await ReadHoldingRegistersAsync(SlaveAddress,
                    addr, num);
                if (data != null && data.Length == num)
                {
                    return data;
                }
            }
            catch (TaskCanceledException)
            { }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }
            return null;
        }
        // for pH/ORP module (100-900mV)
        public async Task<ushort[]> pHOrpModuleCalibpH(float pH)
        {
            // Works in two phases. The pH value is written as a float to 49081–49082. After a
            // fixed one-second wait, three registers are read back from 49081, and only a
            // three-register reply is returned. A failed write or read returns null without
            // logging.
            var addr = Sp700pHORPModelCalibpHReg;
            ushort num = 2;
            var data = new ushort[num];
            var temp = BitConverter.GetBytes(pH);
            data[0] = (ushort)((temp[1] << 8) + temp[0]);
            data[1] = (ushort)((temp[3] << 8) + temp[2]);
            try
            {
                await WriteMultipleRegisters(SlaveAddress,
                    addr, data);
                // The read-back happens only after this fixed pause, so a successful call takes at
                // least one second.
                await Task.Delay(1000);
                num = 3;
                // The read-back has its own try, so a read failure after a successful write still
                // returns null instead of propagating.
                try
                {
                    var recData = await ReadHoldingRegistersAsync(SlaveAddress,
                        addr, num);
                    if (recData != null && recData.Length == num)
                    {
                        return recData;
                    }
                }
                catch (TaskCanceledException)
                { }
                catch (Exception)
                { }
            }
            catch (TaskCanceledException)
            { }
            catch (Exception)
            { }
            return null;
        }
        // for pH/ORP module (100-900mV)
        public async Task<ushort[]> pHOrpModuleCalibORP(float ORP)
        {
            // Same write, wait and read-back sequence as pHOrpModuleCalibpH, starting at 49082
            // instead.
            var addr = Sp700pHORPModelCalibORPReg;
            ushort num = 2;
            var data = new ushort[num];
            var temp = BitConverter.GetBytes(ORP);

            data[0] = (ushort)((temp[1] << 8) + temp[0]);
            data[1] = (ushort)((temp[3] << 8) + temp[2]);
            try
            {
                await WriteMultipleRegisters(SlaveAddress,
                    addr, data);
                await Task.Delay(1000);
                num = 3;
                try
                {
                    var recData = await ReadHoldingRegistersAsync(SlaveAddress,
                        addr, num);
                    if (recData != null && recData.Length == num)
                    {
                        return recData;
                    }
                }
                catch (TaskCanceledException)
                { }
                catch (Exception)
                { }
            }
            catch (TaskCanceledException)
            { }
            catch (Exception)
            { }
            return null;
        }
        // for pH/ORP module (100-900mV)
        public async Task<ushort[]> pHOrpModuleReadR()
        {
            // Reads seven raw registers from 49088. Errors are swallowed and give null.
            var addr = Sp700pHORPModelReadRReg;
            ushort num = 7;
            try
            {
                var data = await ReadHoldingRegistersAsync(SlaveAddress,
                    addr, num);
                if (data != null && data.Length == num)
                {
                    return data;
                }
            }
            catch (TaskCanceledException)
            { }
            catch (Exception)
            { }
            return null;
        }

        // for SP710pH module
        public async Task<SP700WirlesspHOrpModelParameter> GetSp710pHORPModelParameters()
        {
            // Parses the SP710 pH module block at 50000 with the wireless module's parameter type
            // and with the length computed at construction.
            SP700WirlesspHOrpModelParameter parameter = null;
            var address = SP710pHORPModelReg;
            var count = SP710pHORPModelRegNum;
            try
            {
                var data = await ReadHoldingRegistersAsync(SlaveAddress,
                    address, count);
                if (data != null && data.Length == count)
                {
                    parameter = new SP700WirlesspHOrpModelParameter();
                    parameter.Parse(data);
                }
            }
            catch (TaskCanceledException)
            { }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }

            return parameter;
        }
        // for SP710pH module
        public async Task<SysParameter> GetSp710pHORPModelSysParameters()
        {
            // Reads SysParameter from 51000, using the length computed when this object was built.
            SysParameter parameter = null;
            var address = SP710pHORPModelSysReg;
            var count = SP710pHORPModelSysRegNum;
            try
            {
                var data = await ReadHoldingRegistersAsync(SlaveAddress,
                    address, count);
                if (data != null && data.Length == count)
                {
                    parameter = new SysParameter();
                    parameter.Parse(data);
                }
            }
            catch (TaskCanceledException)
            { }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }
            return parameter;
        }
        /// <summary>
        /// Returns the eight registers at 49092 as they came back, or null.
        /// </summary>
        public async Task<ushort[]> GetSp710BondMac()
        {
            var addr = SP710BondMacReg;
            var num = SP710BondMacNum;
            try
            {
                var data = await ReadHoldingRegistersAsync(SlaveAddress,
                    addr, num);
                if (data != null && data.Length == num)
                {
                    return data;
                }
            }
            catch (TaskCanceledException)
            { }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }
            return null;
        }
        // for SP700 series fluorescein module
        public async Task<SP700BFluoresceinParameter> GetFluoresceinParameters()
        {
            // Reads the 29-register SP700 fluorescein block at 46500.
            SP700BFluoresceinParameter parameter = null;
            try
            {
                var data = await ReadHoldingRegistersAsync(SlaveAddress,
                    Sp700FluoresceinReg, Sp700FluoresceinRegNum);
                if (data != null && data.Length == Sp700FluoresceinRegNum)
                {
                    parameter = new SP700BFluoresceinParameter();
                    parameter.Parse(data);
                }
            }
            catch (TaskCanceledException)
            { }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }
            return parameter;
        }

        // for SP700 series fluorescein module
        public async Task<string> SetFluoresceinParameter(SP700BFluoresceinParameter parameter)
        {
            // Layout: Slope[0..2] at 0–5 and Offset[0..2] at 6–11 as floats, then s470Di[0..2] at
            // 12–14, cS470[0..2] at 15–17, the low/mid/high auto-current minimum and maximum at
            // 18–23, ChangeLimit[0..2] at 24–26 and Rsv from 27. Rsv may therefore hold at most
            // two entries.
            var data = new ushort[Sp700FluoresceinRegNum];
            var temp = BitConverter.GetBytes(parameter.Slope[0]);
            data[0] = (ushort)((temp[1] << 8) + temp[0]);
            data[1] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.Slope[1]);
            data[2] = (ushort)((temp[1] << 8) + temp[0]);
            data[3] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.Slope[2]);
            data[4] = (ushort)((temp[1] << 8) + temp[0]);
            data[5] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.Offset[0]);
            data[6] = (ushort)((temp[1] << 8) + temp[0]);
            data[7] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.Offset[1]);
            data[8] = (ushort)((temp[1] << 8) + temp[0]);
            data[9] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.Offset[2]);
            data[10] = (ushort)((temp[1] << 8) + temp[0]);
            data[11] = (ushort)((temp[3] << 8) + temp[2]);
            data[12] = parameter.s470Di[0];
            data[13] = parameter.s470Di[1];
            data[14] = parameter.s470Di[2];
            data[15] = parameter.cS470[0];
            data[16] = parameter.cS470[1];
            data[17] = parameter.cS470[2];
            data[18] = parameter.LowAutoCurrentMin;
            data[19] = parameter.LowAutoCurrentMax;
            data[20] = parameter.MidAutoCurrentMin;
            data[21] = parameter.MidAutoCurrentMax;
            data[22] = parameter.HighAutoCurrentMin;
            data[23] = parameter.HighAutoCurrentMax;

            data[24] = parameter.ChangeLimit[0];
            data[25] = parameter.ChangeLimit[1];
            data[26] = parameter.ChangeLimit[2];
            for (var i = 0; i < parameter.Rsv.Length; i++)
            {
                data[27 + i] = parameter.Rsv[i];
            }
            var res = "failed";
            try
            {
                await WriteMultipleRegisters(SlaveAddress,
                    Sp700FluoresceinReg, data);
                res = "success";
            }
            catch (TaskCanceledException)
            { }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }
            return res;
        }

        /// <summary>
        /// Reads the SP710 fluorescein block at 50500, using the length
        /// SP710FluoresceinParameter.GetLength() gives on each call.
        /// </summary>
        public async Task<SP710FluoresceinParameter> Get710FluoresceinParameters()
        {
            SP710FluoresceinParameter parameter = null;
            var address = Sp710FluoresceinReg;
            var count = SP710FluoresceinParameter.GetLength();
            try
            {
                var data = await ReadHoldingRegistersAsync(SlaveAddress,
                    address, count);
                if (data != null && data.Length == count)
                {
                    parameter = new SP710FluoresceinParameter();
                    parameter.Parse(data);
                }
            }
            catch (TaskCanceledException)
            { }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }
            return parameter;
        }

        /// <summary>
        /// Rewrites only the first ten registers of the block: the name packed into 0–7 and the
        /// ratio float into 8–9, the same places Set710FluoresceinParameter uses. name needs at
        /// least 16 elements, and it is read before the try, so a shorter array throws to the
        /// caller.
        /// </summary>
        public async Task<string> Set710FluoresceinNameAndRatio(char[] name, float ratio)
        {
            var addr = Sp710FluoresceinReg;
            var data = new ushort[10];
            for (var i = 0; i < 8; i++)
            {
                data[i] = (ushort)((name[2 * i + 1] << 8)
                    + name[2 * i]);
            }
            var temp = BitConverter.GetBytes(ratio);
            data[8] = (ushort)((temp[1] << 8) + temp[0]);
            data[9] = (ushort)((temp[3] << 8) + temp[2]);
            var res = "failed";
            try
            {
                await WriteMultipleRegisters(SlaveAddress,
                    addr, data);
                res = "success";
            }
            catch (TaskCanceledException)
            { }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }
            return res;
        }

        /// <summary>
        /// Uses the SP700 fluorescein layout moved up by ten registers to make room for the name
        /// and ratio: Slope at 10–15, Offset at 16–21, s470Di at 22–24, cS470 at 25–27, the
        /// auto-current limits at 28–33, ChangeLimit at 34–36 and Rsv from 37. cS470 thus sits at
        /// 50525–50527, the registers Get710FlcnCurrent and Set710FlcnCurrent address.
        /// </summary>
        public async Task<string> Set710FluoresceinParameter(SP710FluoresceinParameter parameter)
        {
            var addr = Sp710FluoresceinReg;
            var data = new ushort[SP710FluoresceinParameter.GetLength()];
            for (var i = 0; i < 8; i++)
            {
                data[i] = (ushort)((parameter.Name[2 * i + 1] << 8)
                    + parameter.Name[2 * i]);
            }
            var temp = BitConverter.GetBytes(parameter.Ratio);
            data[8] = (ushort)((temp[1] << 8) + temp[0]);
            data[9] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.Slope[0]);
            data[10] = (ushort)((temp[1] << 8) + temp[0]);
            data[11] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.Slope[1]);
            data[12] = (ushort)((temp[1] << 8) + temp[0]);
            data[13] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.Slope[2]);
            data[14] = (ushort)((temp[1] << 8) + temp[0]);
            data[15] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.Offset[0]);
            data[16] = (ushort)((temp[1] << 8) + temp[0]);
            data[17] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.Offset[1]);
            data[18] = (ushort)((temp[1] << 8) + temp[0]);
            data[19] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.Offset[2]);
            data[20] = (ushort)((temp[1] << 8) + temp[0]);
            data[21] = (ushort)((temp[3] << 8) + temp[2]);
            data[22] = parameter.s470Di[0];
            data[23] = parameter.s470Di[1];
            data[24] = parameter.s470Di[2];
            data[25] = parameter.cS470[0];
            data[26] = parameter.cS470[1];
            data[27] = parameter.cS470[2];
            data[28] = parameter.LowAutoCurrentMin;
            data[29] = parameter.LowAutoCurrentMax;
            data[30] = parameter.MidAutoCurrentMin;
            data[31] = parameter.MidAutoCurrentMax;
            data[32] = parameter.HighAutoCurrentMin;
            data[33] = parameter.HighAutoCurrentMax;

            data[34] = parameter.ChangeLimit[0];
            data[35] = parameter.ChangeLimit[1];
            data[36] = parameter.ChangeLimit[2];
            for (var i = 0; i < parameter.Rsv.Length; i++)
            {
                data[37 + i] = parameter.Rsv[i];
            }

            var res = "failed";
            try
            {
                await WriteMultipleRegisters(SlaveAddress,
                    addr, data);
                res = "success";
            }
            catch (TaskCanceledException)
            { }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }
            return res;
        }

        /// <summary>
        /// Reads the three registers from offset 25, which hold cS470[0..2] in
        /// Set710FluoresceinParameter's layout. Set710FlcnCurrent names them low, mid and high.
        /// </summary>
        public async Task<ushort[]> Get710FlcnCurrent()   //流量系数电流控制
        {
            ushort[] data = null;
            var addr = (ushort)(Sp710FluoresceinReg + 25);     //50525
            var num = (ushort)3;

            try
            {
                data = await ReadHoldingRegistersAsync(SlaveAddress,
                    addr, num);
                if (data != null && data.Length == num)
                {
                    return data;
                }
            }
            catch (TaskCanceledException)
            { }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }
            return null;
        }

        /// <summary>
        /// Only Low/low, Mid/mid and High/high are accepted, mapping to 50525, 50526 and 50527, so
        /// ("mid", 900) writes 900 to 50526. Other spellings, such as "LOW", return false without a
        /// request.
        /// </summary>
        public async Task<bool> Set710FlcnCurrent(string Ch, ushort Current)   //流量系数电流控制
        {
            var addr = (ushort)(Sp710FluoresceinReg + 25);
            ushort offset;
            if ((Ch == "Low") || (Ch == "low"))
            {
                offset = 0;
            }
            else if ((Ch == "Mid") || (Ch == "mid"))
            {
                offset = 1;
            }
            else if ((Ch == "High") || (Ch == "high"))
            {
                offset = 2;
            }
            else
            {
                return false;
            }

            addr += offset;
            var data = new ushort[1];
            data[0] = Current;

            try
            {
                await WriteMultipleRegisters(SlaveAddress,
                    addr, data);
                return true;
            }
            catch (TaskCanceledException)
            { }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// Reads the polymer block at 50500, the same address the SP710 fluorescein and HM1700
        /// methods use. Which layout applies is up to the caller.
        /// </summary>
        public async Task<SP710PPPolymerParameter> SP710PPGetPolymerPara()
        {
            SP710PPPolymerParameter parameter = null;
            var address = SP710PPPolymerReg;
            var count = SP710PPPolymerParameter.GetLength();
            try
            {
                var data = await ReadHoldingRegistersAsync(SlaveAddress,
                    address, count);
                if (data != null && data.Length == count)
                {
                    parameter = new SP710PPPolymerParameter();
                    parameter.Parse(data);
                }
            }
            catch (TaskCanceledException)
            { }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }
            return parameter;
        }

        /// <summary>
        /// Name goes in 0–7 and Ratio in 8–9, as in the fluorescein layout. Slope, Offset, Min and
        /// Max follow as floats at 10–17, then Cs470, PGAIndex, Cals470DI and Cals470d as single
        /// registers 18–21, and Rsv from 22. The loop reads exactly 16 Name elements.
        /// </summary>
        public async Task<bool> SP710PPSetPolymerPara(SP710PPPolymerParameter parameter)
        {
            var address = SP710PPPolymerReg;
            var data = new ushort[SP710PPPolymerParameter.GetLength()];
            for (var i = 0; i < 8; i++)
            {
                data[i] = (ushort)((parameter.Name[2 * i + 1] << 8)
                    + parameter.Name[2 * i]);
            }
            var temp = BitConverter.GetBytes(parameter.Ratio);
            data[8] = (ushort)((temp[1] << 8) + temp[0]);
            data[9] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.Slope);
            data[10] = (ushort)((temp[1] << 8) + temp[0]);
            data[11] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.Offset);
            data[12] = (ushort)((temp[1] << 8) + temp[0]);
            data[13] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.Min);
            data[14] = (ushort)((temp[1] << 8) + temp[0]);
            data[15] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.Max);
            data[16] = (ushort)((temp[1] << 8) + temp[0]);
            data[17] = (ushort)((temp[3] << 8) + temp[2]);
            data[18] = parameter.Cs470;
            data[19] = parameter.PGAIndex;
            data[20] = parameter.Cals470DI;
            data[21] = parameter.Cals470d;
            for (var i = 0; i < parameter.Rsv.Length; i++)
            {
                data[22 + i] = parameter.Rsv[i];
            }

            var res = false;
            try
            {
                await WriteMultipleRegisters(SlaveAddress,
                    address, data);
                res = true;
            }
            catch (TaskCanceledException)
            { }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }
            return res;
        }

        /// <summary>
        /// Reads the HM1700 turbidity layout from 50500, with HM1700TurbidityParameter.GetLength()
        /// registers.
        /// </summary>
        public async Task<HM1700TurbidityParameter> GetHM1700TurbParameters()
        {
            HM1700TurbidityParameter parameter = null;
            var address = Sp710FluoresceinReg;
            var count = HM1700TurbidityParameter.GetLength();
            try
            {
                var data = await ReadHoldingRegistersAsync(SlaveAddress,
                    address, count);
                if (data != null && data.Length == count)
                {
                    parameter = new HM1700TurbidityParameter();
                    parameter.Parse(data);
                }
            }
            catch (TaskCanceledException)
            { }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }
            return parameter;
        }

        /// <summary>
        /// CalSolution[0..2] fill 0–5 and MaxValue fills 6–7, with s470PGA and Rsv1 in registers 8
        /// and 9. From register 10 on the layout matches Set710FluoresceinParameter, so the
        /// turbidity cS470 values also land at 50525–50527.
        /// </summary>
        public async Task<bool> SetHM1700TurbParameter(HM1700TurbidityParameter parameter)
        {
            var addr = Sp710FluoresceinReg;
            var data = new ushort[HM1700TurbidityParameter.GetLength()];

            var res = false;
            byte[] temp;
            temp = BitConverter.GetBytes(parameter.CalSolution[0]);
            data[0] = (ushort)((temp[1] << 8) + temp[0]);
            data[1] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.CalSolution[1]);
            data[2] = (ushort)((temp[1] << 8) + temp[0]);
            data[3] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.CalSolution[2]);
            data[4] = (ushort)((temp[1] << 8) + temp[0]);
            data[5] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.MaxValue);
            data[6] = (ushort)((temp[1] << 8) + temp[0]);
            data[7] = (ushort)((temp[3] << 8) + temp[2]);
            data[8] = parameter.s470PGA;
            data[9] = parameter.Rsv1;//For align, use Rsv1 to replace
            temp = BitConverter.GetBytes(parameter.Slope[0]);
            data[10] = (ushort)((temp[1] << 8) + temp[0]);
            data[11] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.Slope[1]);
            data[12] = (ushort)((temp[1] << 8) + temp[0]);
            data[13] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.Slope[2]);
            data[14] = (ushort)((temp[1] << 8) + temp[0]);
            data[15] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.Offset[0]);
            data[16] = (ushort)((temp[1] << 8) + temp[0]);
            data[17] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.Offset[1]);
            data[18] = (ushort)((temp[1] << 8) + temp[0]);
            data[19] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.Offset[2]);
            data[20] = (ushort)((temp[1] << 8) + temp[0]);
            data[21] = (ushort)((temp[3] << 8) + temp[2]);
            data[22] = parameter.s470Di[0];
            data[23] = parameter.s470Di[1];
            data[24] = parameter.s470Di[2];
            data[25] = parameter.cS470[0];
            data[26] = parameter.cS470[1];
            data[27] = parameter.cS470[2];
            data[28] = parameter.LowAutoCurrentMin;
            data[29] = parameter.LowAutoCurrentMax;
            data[30] = parameter.MidAutoCurrentMin;
            data[31] = parameter.MidAutoCurrentMax;
            data[32] = parameter.HighAutoCurrentMin;
            data[33] = parameter.HighAutoCurrentMax;
            data[34] = parameter.ChangeLimit[0];
            data[35] = parameter.ChangeLimit[1];
            data[36] = parameter.ChangeLimit[2];
            for (var i = 0; i < parameter.Rsv.Length; i++)
            {
                data[37 + i] = parameter.Rsv[i];
            }
            try
            {
                await WriteMultipleRegisters(SlaveAddress, addr, data);
                res = true;
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }
            return res;
        }

        /// <summary>
        /// Each index selects a record of SP700ColorParameter.GetLength() registers. With a length
        /// of 33, index 2 reads from 47000 + 66 = 47066. As a side effect, the computed length is
        /// stored in the shared Sp700ColorRegNum field.
        /// </summary>
        public async Task<SP700ColorParameter> GetColorParameters(ushort index)
        {
            SP700ColorParameter parameter = null;
            Sp700ColorRegNum = SP700ColorParameter.GetLength();
            var address = Sp700ColorReg;
            address += (ushort)(Sp700ColorRegNum * index);
            try
            {
                var data = await ReadHoldingRegistersAsync(SlaveAddress,
                    address, Sp700ColorRegNum);
                if (data != null && data.Length == Sp700ColorRegNum)
                {
                    parameter = new SP700ColorParameter();
                    parameter.Parse(data);
                }
            }
            catch (TaskCanceledException)
            { }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }
            return parameter;
        }

        /// <summary>
        /// Finds the record exactly as GetColorParameters does, so reading, editing and writing the
        /// same index lands on the same registers.
        /// </summary>
        public async Task<bool> SetColorParameter(SP700ColorParameter parameter,
            ushort index)
        {
            Sp700ColorRegNum = SP700ColorParameter.GetLength();
            var address = Sp700ColorReg;
            address += (ushort)(Sp700ColorRegNum * index);
            var data = new ushort[Sp700ColorRegNum];
            // MethodId goes in 0 and Name is packed from 1 (12 elements fill 1–6), with AdChannel
            // at 7. Time entries run from 8 (three fit before ZeroValue at 11), and SampleValue is
            // at 12. Max, Slope, Intercept, DefSlope, DefIntercept and Absb follow as floats at
            // 13–24, then UnitId at 25 and Rsv from 26.
            data[0] = parameter.MethodId;
            for (var i = 0; i < (parameter.Name.Length / 2); i++)
            {
                data[1 + i] = (ushort)((parameter.Name[i * 2 + 1] << 8)
                    + parameter.Name[i * 2]);
            }
            data[7] = parameter.AdChannel;
            for (var i = 0; i < parameter.Time.Length; i++)
            {
                data[8 + i] = parameter.Time[i];
            }
            data[11] = parameter.ZeroValue;
            data[12] = parameter.SampleValue;
            var temp = BitConverter.GetBytes(parameter.Max);
            data[13] = (ushort)((temp[1] << 8) + temp[0]);
            data[14] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.Slope);
            data[15] = (ushort)((temp[1] << 8) + temp[0]);
            data[16] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.Intercept);
            data[17] = (ushort)((temp[1] << 8) + temp[0]);
            data[18] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.DefSlope);
            data[19] = (ushort)((temp[1] << 8) + temp[0]);
            data[20] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.DefIntercept);
            data[21] = (ushort)((temp[1] << 8) + temp[0]);
            data[22] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(parameter.Absb);
            data[23] = (ushort)((temp[1] << 8) + temp[0]);
            data[24] = (ushort)((temp[3] << 8) + temp[2]);
            data[25] = parameter.UnitId;
            for (var i = 0; i < parameter.Rsv.Length; i++)
            {
                data[26 + i] = parameter.Rsv[i];
            }

            var res = false;
            try
            {
                await WriteMultipleRegisters(SlaveAddress, address, data);
                res = true;
            }
            catch (TaskCanceledException)
            { }
            catch (Exception)
            { }
            return res;
        }

        /// <summary>
        /// Reads only the minimum SP600 color length from 47000. Method records are fetched
        /// separately by SP600GetColorMethod.
        /// </summary>
        public async Task<SP600ColorParameter> SP600GetColorPara()
        {
            var address = SP600ColorReg;
            var num = SP600ColorRegNum;
            SP600ColorParameter parameter = null;
            try
            {
                var data = await ReadHoldingRegistersAsync(SlaveAddress,
                    address, num);
                if (data != null && data.Length == num)
                {
                    parameter = new SP600ColorParameter();
                    parameter.Parse(data);
                }
            }
            catch (TaskCanceledException)
            { }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }
            return parameter;
        }

        /// <summary>
        /// Writes the caller's array as it stands from 47008, so its length decides how many
        /// registers are set. Any failure gives false without logging.
        /// </summary>
        public async Task<bool> SP600SetColorCurrent(ushort[] Current)
        {
            var addr = (ushort)(SP600ColorReg + 8);
            try
            {
                await WriteMultipleRegisters(SlaveAddress,
                    addr, Current);
                return true;
            }
            catch (TaskCanceledException)
            { }
            catch (Exception)
            { }

            return false;
        }

        /// <summary>
        /// Method records start right after the minimum parameter length: address = 47000 +
        /// GetMinLength() + index × GetLength(). If those lengths were 10 and 30, index 1 would
        /// start at 47040.
        /// </summary>
        public async Task<SP600ColorMethod> SP600GetColorMethod(ushort index)
        {
            SP600ColorMethod parameter = null;
            var address = SP600ColorReg;
            address += SP600ColorParameter.GetMinLength();
            address += (ushort)(index * SP600ColorMethod.GetLength());
            var num = SP600ColorMethod.GetLength();
            try
            {
                var data = await ReadHoldingRegistersAsync(SlaveAddress,
                    address, num);
                if (data != null && data.Length == num)
                {
                    parameter = new SP600ColorMethod();
                    parameter.Parse(data);
                }
            }
            catch (TaskCanceledException)
            { }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }
            return parameter;
        }

        public async Task<bool> SP600SetColorMethod(SP600ColorMethod method, ushort index)
        {
            var address = SP600ColorReg;
            address += SP600ColorParameter.GetMinLength();
            address += (ushort)(index * SP600ColorMethod.GetLength());
            var data = new ushort[SP600ColorMethod.GetLength()];

            // A running offset packs the fields in order, so their places follow from the array
            // lengths: MethodId, the Name and Form byte pairs, AdChannel, each Time entry,
            // ZeroValue, SampleValue, six two-register floats, UnitId and then Rsv. The total must
            // not exceed SP600ColorMethod.GetLength(), or an index exception is thrown before any
            // write.
            var offset = 0;
            data[offset++] = method.MethodId;
            for (var i = 0; i < (method.Name.Length / 2); i++)
            {
                data[offset++] = (ushort)((method.Name[i * 2 + 1] << 8)
                    + method.Name[i * 2]);
            }
            for (var i = 0; i < (method.Form.Length / 2); i++)
            {
                data[offset++] = (ushort)((method.Form[i * 2 + 1] << 8)
                    + method.Form[i * 2]);
            }
            data[offset++] = method.AdChannel;
            for (var i = 0; i < method.Time.Length; i++)
            {
                data[offset++] = method.Time[i];
            }
            data[offset++] = method.ZeroValue;
            data[offset++] = method.SampleValue;
            var temp = BitConverter.GetBytes(method.Max);
            data[offset++] = (ushort)((temp[1] << 8) + temp[0]);
            data[offset++] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(method.Slope);
            data[offset++] = (ushort)((temp[1] << 8) + temp[0]);
            data[offset++] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(method.Intercept);
            data[offset++] = (ushort)((temp[1] << 8) + temp[0]);
            data[offset++] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(method.DefSlope);
            data[offset++] = (ushort)((temp[1] << 8) + temp[0]);
            data[offset++] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(method.DefIntercept);
            data[offset++] = (ushort)((temp[1] << 8) + temp[0]);
            data[offset++] = (ushort)((temp[3] << 8) + temp[2]);
            temp = BitConverter.GetBytes(method.Absb);
            data[offset++] = (ushort)((temp[1] << 8) + temp[0]);
            data[offset++] = (ushort)((temp[3] << 8) + temp[2]);
            data[offset++] = method.UnitId;
            for (var i = 0; i < method.Rsv.Length; i++)
            {
                data[offset++] = method.Rsv[i];
            }

            var res = false;
            try
            {
                await WriteMultipleRegisters(SlaveAddress, address, data);
                res = true;
            }
            catch (TaskCanceledException)
            { }
            catch (Exception)
            { }
            return res;
        }

        /// <summary>
        /// Writes the method id to 49065. Failures give false without logging.
        /// </summary>
        public async Task<bool> ColorimetrySetCurMethod(ushort MethodID)
        {
            var res = false;
            var data = new ushort[1];
            var addr = Sp700ColorSetCurMethodReg;
            data[0] = MethodID;
            res = false;
            try
            {
                await WriteMultipleRegisters(SlaveAddress,
                    addr, data);
                res = true;
            }
            catch (TaskCanceledException)
            { }
            catch (Exception)
            { }

            return res;
        }

        /// <summary>
        /// Reads seven registers from 49065, which reaches up to 49071 and covers the other
        /// colorimetry command registers. Only a null reply is rejected, so a short array can be
        /// returned.
        /// </summary>
        public async Task<ushort[]> ColoremetryReadCurMethod()
        {
            var addr = Sp700ColorSetCurMethodReg;
            var num = (ushort)7;
            try
            {
                var data = await ReadHoldingRegistersAsync(SlaveAddress,
                    addr, num);
                if (data != null)
                {
                    return data;
                }
            }
            catch (TaskCanceledException)
            { }
            catch (Exception)
            { }
            return null;
        }

        /// <summary>
        /// Zeroing is started by reading three registers at 49066. The reply is returned without a
        /// length check.
        /// </summary>
        public async Task<ushort[]> ColorZeroCurMethod()
        {
            var addr = Sp700ColorZeroCurMethodReg;
            try
            {
                var data = await ReadHoldingRegistersAsync(SlaveAddress,
                    addr, 3);
                if (data != null)
                {
                    return data;
                }
            }
            catch (TaskCanceledException)
            { }
            catch (Exception)
            { }
            return null;
        }

        /// <summary>
        /// Blank calibration is likewise a three-register read, here at 49067, and the reply is
        /// returned raw.
        /// </summary>
        public async Task<ushort[]> ColorCalBlack()
        {
            var addr = Sp700ColorCalBlankReg;
            try
            {
                var data = await ReadHoldingRegistersAsync(SlaveAddress,
                    addr, 3);
                if (data != null)
                {
                    return data;
                }
            }
            catch (TaskCanceledException)
            { }
            catch (Exception)
            { }
            return null;
        }

        /// <summary>
        /// Writes the sample float to 49068–49069, low word first. ColorCalSlope reads from the
        /// same register.
        /// </summary>
        public async Task<bool> ColorCalSetSample(float sample)
        {
            var res = false;
            var data = new ushort[2];
            var addr = Sp700ColorCalSetSampleReg;
            var temp = BitConverter.GetBytes(sample);
            data[0] = (ushort)((temp[1] << 8) + temp[0]);
            data[1] = (ushort)((temp[3] << 8) + temp[2]);
            res = false;
            try
            {
                await WriteMultipleRegisters(SlaveAddress,
                    addr, data);
                res = true;
            }
            catch (TaskCanceledException)
            { }
            catch (Exception)
            { }

            return res;
        }

        /// <summary>
        /// Reads three registers from 49068, the address ColorCalSetSample writes to. The raw reply
        /// is returned if it is not null.
        /// </summary>
        public async Task<ushort[]> ColorCalSlope()
        {
            var addr = Sp700ColorCalSlopeReg;
            try
            {
                var data = await ReadHoldingRegistersAsync(SlaveAddress,
                    addr, 3);
                if (data != null)
                {
                    return data;
                }
            }
            catch (TaskCanceledException)
            { }
            catch (Exception)
            { }
            return null;
        }

        /// <summary>
        /// Reads five registers from 49069 and returns them raw.
        /// </summary>
        public async Task<ushort[]> ColorCalResumeDefault()
        {
            var addr = Sp700ColorResumeDefaultReg;
            try
            {
                var data = await ReadHoldingRegistersAsync(SlaveAddress,
                    addr, 5);
                if (data != null)
                {
                    return data;
                }
            }
            catch (TaskCanceledException)
            { }
            catch (Exception)
            { }
            return null;
        }

        /// <summary>
        /// Writes 1 to 49083. true means the write request completed.
        /// </summary>
        public async Task<bool> PowerOff()
        {
            var data = new ushort[Sp700PowerOffRegNum];
            data[0] = 1;
            try
            {
                await WriteMultipleRegisters(SlaveAddress,
                    Sp700PowerOffReg, data);
                return true;
            }
            catch (TaskCanceledException)
            { }
            catch (Exception)
            { }

            return false;
        }

        /// <summary>
        /// Rebuilds one float from 49084 and 49085, with the second register as the high word. The
        /// reply length is not checked, but a reply shorter than two registers throws on data[1],
        /// which the catch turns into null.
        /// </summary>
        public async Task<float[]> pHOrpModuleReadBattery()
        {
            var addr = Sp700pHORPModelReadBatteryReg;
            ushort num = 2;
            try
            {
                var data = await ReadHoldingRegistersAsync(SlaveAddress,
                    addr, num);
                if (data != null)
                {
                    var recData = new float[1];
                    recData[0] = ModbusUtility.GetSingle(data[1], data[0]);
                    return recData;
                }
            }
            catch (TaskCanceledException)
            { }
            catch (Exception)
            { }
            return null;
        }

        /// <summary>
        /// Sends a sub-function request with the datalog function code, the value 0x0018 and no
        /// payload. A SlaveException from the device is ignored, but any other exception,
        /// cancellation included, propagates.
        /// </summary>
        public async Task FinishDatalogTransfer()
        {
            try
            {
                await ExecuteSubFuncCodeRequest(SubFuncCodeRequest.DatalogFuncCode,
                         (ushort)0x0018, null);
            }
            catch (SlaveException)
            {

                //ignore slave error
            }
        }

        //for SP210
        public async Task<SP210ColorPara> SP210GetColorPara()
        {
            // Reads 73 registers from 47000, which is the curve at index 0 of the indexed
            // overload's addressing.
            var addr = SP210ColorReg;
            var num = (ushort)73;
            SP210ColorPara para = null;
            try
            {
                var data = await ReadHoldingRegistersAsync(SlaveAddress,
                    addr, num);
                if (data != null && data.Length == num)
                {
                    para = new SP210ColorPara();
                    para.Parse(data);
                }
            }
            catch (TaskCanceledException)
            { }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }
            return para;
        }

        // for SP210
        public async Task<bool> SP210SetColorPara(SP210ColorPara para, int CurveIndex = 0)
        {
            // What goes out is BackParse's array, whatever its length. It is written to 47000 +
            // SP210ColorRegNum × CurveIndex, the same slot SP210GetColorPara(CurveIndex) reads.
            var res = false;

            ushort addr;
            var num = SP210ColorRegNum;
            addr = (ushort)(SP210ColorReg + num * CurveIndex);

            var data = new ushort[num];
            data = para.BackParse();

            res = false;
            try
            {
                await WriteMultipleRegisters(SlaveAddress, addr, data);
                res = true;
            }
            catch (TaskCanceledException)
            { }
            catch (Exception) { }

            return res;
        }

        // for SP200
        public async Task<SP200ColorPara> SP200GetColorPara()
        {
            // Reads the SP200 parameter block at 45000, sized by SP200ColorPara.GetRegLength().
            ushort addr = SP200ColorParaReg;
            ushort num = SP200ColorParaRegNum;
            SP200ColorPara para = null;
            try
            {
                ushort[] data = await ReadHoldingRegistersAsync(SlaveAddress,
                    addr, num);
                if (data != null && data.Length == num)
                {
                    para = new SP200ColorPara();
                    para.Parse(data);
                }
            }
            catch (TaskCanceledException)
            { }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }
            return para;
        }

        // for SP200
        public async Task<bool> SP200SetColorPara(SP200ColorPara para)
        {
            // Unlike SP210SetColorPara, this checks the BackParse result: a null or wrongly sized
            // array returns false without any write.
            var res = false;

            ushort addr = SP200ColorParaReg;
            ushort num = SP200ColorParaRegNum;

            ushort[] data = para.BackParse();
            if (data == null || data.Length != num)
            {
                return false;
            }
            res = false;
            try
            {
                await WriteMultipleRegisters(SlaveAddress,
                    addr, data);
                res = true;
            }
            catch (TaskCanceledException)
            { }
            catch (Exception) { }

            return res;
        }

        // for SP200
        public async Task<SP200ColorMethod[]> SP200GetColorMethod(ushort MethodNum)
        {
            // Reads MethodNum records back to back, one request per record, starting right after
            // the parameter block. A bad reply or an exception ends the loop. The returned array
            // always has MethodNum slots, but entries from the failure on stay null.
            var addr = SP200ColorMethodReg;
            var num = SP200ColorMethodRegNum;
            SP200ColorMethod para = null;
            var list = new SP200ColorMethod[MethodNum];           
            try
            {
                for (int i = 0; i < MethodNum; i++)
                {
                    var data = await ReadHoldingRegistersAsync(SlaveAddress,
                        addr, num);
                    if (data != null && data.Length == num)
                    {
                        para = new SP200ColorMethod();
                        para.Parse(data);
                        list[i] = new SP200ColorMethod();
                        list[i] = para;
                        addr += num;
                    }
                    else
                    {
                        break;
                    }
                }
            }
            catch (TaskCanceledException)
            { }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }
            return list;
        }

        // for SP200
        public async Task<bool> SP200SetColorMethod(SP200ColorMethod[] parameter)
        {
            // Records are written one per request, starting at the end of the parameter block. If
            // a record's BackParse array is null or the wrong size, the method returns false at
            // once, after any earlier records have already been written.
            var res = false;

            ushort addr = SP200ColorMethodReg;
            var allWritten = true;
            ushort num = SP200ColorMethodRegNum;

            for (int i = 0; i < parameter.Length; i++)
            {
                var data = parameter[i].BackParse();
                if (data == null || data.Length != num)
                {
                    return false;
                }
                res = false;
                try
                {
                    await WriteMultipleRegisters(SlaveAddress,
                        addr, data);
                    res = true;
                }
                catch (TaskCanceledException)
                { }
                catch (Exception) { }
                allWritten &= res;
                // The address always moves forward, even after a failed write. The return value
                // is true only if every record was written.
                addr += num;
            }
            return res && allWritten;
        }

        // for SP200
        public async Task<SP200ColorimetryLedInfo> SP200GetColorLedInfo()
        {
            // A full-length reply is split into six slices of SP200ColorLed.GetLength() registers,
            // each parsed into LedInfos[i]; with slices of 10, LED index 3 comes from
            // data[30..39]. LedInfos must already have six slots.
            var addr = SP200ColorLedReg;
            var num = SP200ColorLedRegNum;
            SP200ColorimetryLedInfo para = null;
            try
            {
                var data = await ReadHoldingRegistersAsync(SlaveAddress,
                    addr, num);
                if (data != null && data.Length == num)
                {
                    para = new SP200ColorimetryLedInfo();
                    for (int i = 0; i < 6; i++)
                    {
                        var dataLed = new ushort[SP200ColorLed.GetLength()];
                        for (int j = 0; j < dataLed.Length; j++)
                        {
                            dataLed[j] = data[i * dataLed.Length + j];
                        }
                        para.LedInfos[i] = new SP200ColorLed();
                        para.LedInfos[i].Parse(dataLed);
                    }
                }
            }
            catch (TaskCanceledException)
            { }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }
            return para;
        }

        // for SP200
        public async Task<bool> SP200SetColorLedInfo(SP200ColorimetryLedInfo para)
        {
            // Each LED slice holds LedNum, PdCh, Current, AutoMin, AutoMax, pd_dark and pd_ad in
            // its first seven registers, with Rsv after them. All six slices are sent in one
            // write.
            var res = false;

            ushort addr = SP200ColorLedReg;
            ushort num = SP200ColorLedRegNum;

            var data = new ushort[num];

            for (int i = 0; i < 6; i++)
            {
                data[i * SP200ColorLed.GetLength()] = para.LedInfos[i].LedNum;
                data[i * SP200ColorLed.GetLength() + 1] = para.LedInfos[i].PdCh;
                data[i * SP200ColorLed.GetLength() + 2] = para.LedInfos[i].Current;
                data[i * SP200ColorLed.GetLength() + 3] = para.LedInfos[i].AutoMin;
                data[i * SP200ColorLed.GetLength() + 4] = para.LedInfos[i].AutoMax;
                data[i * SP200ColorLed.GetLength() + 5] = para.LedInfos[i].pd_dark;
                data[i * SP200ColorLed.GetLength() + 6] = para.LedInfos[i].pd_ad;
                for (int j = 0; j < para.LedInfos[i].Rsv.Length; j++)
                {
                    data[i * SP200ColorLed.GetLength() + 7 + j]
                        = para.LedInfos[i].Rsv[j];
                }
            }
            res = false;
            try
            {
                await WriteMultipleRegisters(SlaveAddress, addr, data);
                res = true;
            }
            catch (TaskCanceledException)
            { }
            catch (Exception) { }

            return res;
        }

        // for SP200
        public async Task<bool> SP200AutoCurrent(ushort LedNum)
        {
            // LedNum is clamped into 1–7 before it is written, so 0 becomes 1 and 9 becomes 7.
            var res = false;

            if (LedNum > 7)
            {
                LedNum = 7;
            }
            else if (LedNum < 1)
            {
                LedNum = 1;
            }

            var addr = SP200AutoCurrentReg;
            var data = new ushort[SP200AutoCurrentRegNum];
            data[0] = LedNum;

            res = false;
            try
            {
                await WriteMultipleRegisters(SlaveAddress,
                    addr, data);
                res = true;
            }
            catch (TaskCanceledException)
            { }
            catch (Exception) { }

            return res;
        }

        // for SP200
        public async Task<bool> SP200SaveParaAsFactory()
        {
            // Writes 10 to 41001, the same register SP200AutoCurrent writes with values 1–7.
            var res = false;

            var addr = SP200SaveParaAsFactoryReg;
            var data = new ushort[SP200SaveParaAsFactoryRegNum];
            data[0] = 10;

            res = false;
            try
            {
                await WriteMultipleRegisters(SlaveAddress,
                    addr, data);
                res = true;
            }
            catch (TaskCanceledException)
            { }
            catch (Exception) { }

            return res;
        }

        /// <summary>
        /// The register count depends on MethodNum through SP200SlopeTable.GetRegLength, and Parse
        /// receives the same MethodNum to split the reply.
        /// </summary>
        public async Task<SP200SlopeTable> SP200GetSlopeTable(ushort MethodNum)
        {
            SP200SlopeTable para = null;
            var addr = SP200SlopeTableReg;
            var num = SP200SlopeTable.GetRegLength(MethodNum);
            try
            {
                var data = await ReadHoldingRegistersAsync(SlaveAddress,
                    addr, num);
                if (data != null && data.Length == num)
                {
                    para = new SP200SlopeTable();
                    para.Parse(data, MethodNum);
                    return para;
                }
            }
            catch (TaskCanceledException)
            { }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }
            return para;
        }

        /// <summary>
        /// Writes BackParse(MethodNum) from 47000 without a length check, so the number of
        /// registers written is whatever BackParse produces for that MethodNum.
        /// </summary>
        public async Task<bool> SP200SetSlopeTable(SP200SlopeTable para,
            ushort MethodNum)
        {
            var res = false;

            var addr = SP200SlopeTableReg;

            var data = para.BackParse(MethodNum);

            res = false;
            try
            {
                await WriteMultipleRegisters(SlaveAddress,
                    addr, data);
                res = true;
            }
            catch (TaskCanceledException)
            { }
            catch (Exception) { }

            return res;
        }

    }
}
