/*
 * Drives a probe over Modbus RTU: it reads measurements, runs slope calibrations, and reads and
 * writes a fixed map of ST590 and PTSA registers. RequestReadingAsyc picks a path from the current
 * productid. Two product values get hard-coded register reads, and every other one goes through
 * the ModbusRtuReading helper, which calls back into the subclass's register getters and
 * ParseReading. SlopCalibrateAsync first writes the calibration concentration, scaled by product,
 * Version and HardVer, then hands the command from GetSlopeCalCommand to CalibrateAsync, which
 * writes it and interprets the device's answer. productid and Version are mutable state read at
 * call time, so changing them alters later parsing and calibration without rebuilding anything.
 * The ST590 helpers catch and log exceptions from their Modbus calls and report failure as null,
 * false or "Failed!".
 */
using System;
using System.Threading.Tasks;
using Modbus.Extensions.Enron;
using Modbus.IO;
using Modbus.Utility;
using Plugin.BLE.Abstractions.Contracts;
using torsaTix.Model;
using torsaTix.Mldp;
using torsaTix.Modbus;

namespace torsaTix.Modbus
{
    /// <summary>
    /// Extends the boot-capable RTU master with reading, calibration and ST590 register access;
    /// subclasses supply register addresses and command codes through the abstract getters below.
    /// </summary>
    public abstract class ProbeModbusMaster : ProbeBootModbusRtuMaster, IModbusRtuReading
    {
        protected ProductId productid;
        /// <summary>
        /// Handles the reading for every product that RequestReadingAsyc does not handle itself.
        /// </summary>
        protected ModbusRtuReading RtuReading;

        protected ProbeModbusMaster(ProductId id, IStreamResource streamResource, byte slaveAddress, string mac)
            : base(streamResource, slaveAddress, mac)
        {
            this.productid = id;

            // The getters are passed as method groups on this, so they dispatch virtually and the
            // helper calls the subclass overrides even though it is created in the base
            // constructor; ParseReading reads the productid field at call time, not at this point.
            RtuReading = new ModbusRtuReading(
                    this,
                    getReadingReg: GetReadingReg,
                    getReadingLength: GetReadingLength,
                    parseReading: ParseReading,
                    getReading1Reg: GetReading1Reg,
                    getReading1Length: GetReading1Length
                );
        }

        /// <summary>
        /// Only the field changes; RtuReading keeps its callbacks, and they see the new value on
        /// their next call because ParseReading and all product checks read productid each time.
        /// </summary>
        public void SetProductId(ProductId id)
        {
            productid = id;
        }

        /// <summary>
        /// Firmware level compared with 0x8D, 0x95 and 0x96 in ParseReading and SlopCalibrateAsync.
        /// It starts at 0 and is set by callers, so an unset Version takes the below-threshold
        /// paths, e.g. ST423222 calibration values are then divided by 100.
        /// </summary>
        public int Version { get; set; }

        private async Task<ProbeReading> readST590_500()
        {
            // The reading is tagged with the fixed product value 0xc5ff rather than with
            // productid.
            var reading = new ProbeReading((ProductId)0xc5ff);
            // The three reads run one after another. The float helpers return null when they fail,
            // so the [0] indexing below then throws NullReferenceException out of this method; the
            // probe check returns false instead of failing.
            float[] _590reading = await ST590GetValue();
            float[] _500reading = await ST590PTSAGetValue();
            bool extensionProbeIsConnected = await IsST590HasExtensionProbe();
            // Only element [0] of each one-element array is used.
            reading.Data["590Reading"] = _590reading[0];
            reading.Data["500Reading"] = _500reading[0];
            // IsST590HasExtensionProbe reports true when register 43020 reads 0, stored as 1.0f; a
            // failed check is stored as 0.0f, the same as a missing probe.
            if (extensionProbeIsConnected)
            { reading.Data["IsSt500Connected"] = 1.0f; }
            else
            { reading.Data["IsSt500Connected"] = 0.0f; }
            return reading;
        }

        private async Task<ProbeReading> ReadSt723()
        {
            var reading = new ProbeReading((ProductId)0xcf72);
            // Four floats are requested from 46000; the second one is not stored, and the others
            // go to Cond, Temp and PcbTemp.
            float[] response = await ReadMultipleFloats((ushort)46000, 4);
            reading.Data["Cond"] = response[0];
            reading.Data["Temp"] = response[2];
            reading.Data["PcbTemp"] = response[3];
            return reading;
        }

        public async Task<ProbeReading> RequestReadingAsyc()
        {
            // The two hard-coded product checks come before the generic path; 0xcf72 is compared
            // as a raw number, matching the value ReadSt723 tags its reading with.
            if ((int)ProductId.ST590_ST500xx == ((int)productid))
            {
                return await readST590_500();
            }

            if (0xcf72 == ((int)productid))
            {
                return await ReadSt723();
            }
            // All other products read through ModbusRtuReading, which uses the subclass's register
            // getters and ParseReading.
            return await RtuReading.RequestReadingAsyc();
        }

        /// <summary>
        /// Subclasses that don't override these two pass 0 as register and length to
        /// ModbusRtuReading.
        /// </summary>
        public virtual ushort GetReading1Reg() { return 0; }

        public virtual ushort GetReading1Length() { return 0; }

        public abstract ushort GetReadingReg();

        public abstract ushort GetReadingLength();

        /// <summary>
        /// Decodes the first two registers as one float, with register 1 as the high word and
        /// register 0 as the low word; a response with fewer than two entries throws
        /// IndexOutOfRangeException.
        /// </summary>
        public virtual ProbeReading ParseReading(ushort[] response)
        {
            var reading = new ProbeReading(productid)
            {
                Reading = ModbusUtility.GetSingle(response[1], response[0])
            };
            // Two products are scaled by 100 above a firmware level, with different bounds:
            // ST423211 from Version 0x95, ST522211 only from 0x97. At Version 0x96 a reading of
            // 0.5 becomes 50 for the first and stays 0.5 for the second.
            if ((int)ProductId.ST423211 == (int)productid && Version >= 0x95)
            {
                reading.Reading *= 100;
            }

            if ((int)ProductId.ST522211 == (int)productid && Version > 0x96)
            {
                reading.Reading *= 100;
            }
            return reading;
        }

        /// <summary>
        /// A product present in ProductConfig takes only the configured branch, even if the product
        /// checks below would also match it. A product that matches no branch writes no
        /// concentration but is still calibrated.
        /// </summary>
        public virtual async Task<CalibrationResult> SlopCalibrateAsync(float ptsa, string param)
        {
            bool timedout = false;
            try
            {
                var productConfigs = ProductConfig.ProductConfigs;
                if (productConfigs.ContainsKey(productid))
                {
                    var productConfig = productConfigs[productid];
                    // A configured product whose CalType is not "float" writes nothing here and
                    // goes straight to the command step.
                    if(productConfig.CalType == "float" )
                    {
                        if ((int)ProductId.ST423222 == (int)productid )
                        {
                            // ST423222 at Version 0x95 or below gets the value divided by 100,
                            // e.g. 250 is written as 2.5; from 0x96 on it is written unchanged.
                            if(this.Version <= 0x95)
                            {
                                ptsa /= 100f;
                            }
                        }

                        // The configured register is used here, not GetConcentrationReg.
                        await WriteMultipleRegisters((ushort)productConfig.CalConcentrationReg, ptsa);
                    }
                    
                }
                else if (productid.IsFloatCal())
                {
                    // Same ST423222 rule as in the configured branch, so both paths write the same
                    // value.
                    if ((int)ProductId.ST423222 == (int)productid)
                    {
                        if (this.Version <= 0x95)
                        {
                            ptsa /= 100f;
                        }
                    }
                    else if ((int) ProductId.ST423211 == (int) productid || (int) ProductId.ST522211 == (int) productid)
                    {
                        // ST423211 and ST522211 are divided by 100 from Version 0x8D, a lower
                        // bound than ParseReading's 0x95 and 0x97 for the same products. At
                        // Version 0x90 the calibration value is scaled here, but readings are not.
                        if (this.Version >= 0x8D)
                        {
                            ptsa /= 100f;
                        }
                    }

                    await WriteMultipleRegisters(GetConcentrationReg(), ptsa);
                }
                else if (productid.IsST500xx())
                {
                    // The cast drops the fraction, so 12.7 is written as 12.
                    await WriteMultipleRegisters(GetConcentrationReg(), (ushort)ptsa);
                }
                else if (productid.IsSt71X())
                {
                    if ((int) ProductId.ST722 == (int) productid || (int) ProductId.ST723 == (int) productid)
                    {
                        // ST722 and ST723 get the value divided by 1000, e.g. 1413 is written as
                        // 1.413.
                        await WriteMultipleRegisters(GetConcentrationReg(), ptsa/1000.0f);
                    }
                    else
                    {
                        // Other ST71X units depend on HardVer. From 0x1f the float goes to the
                        // fixed register 44010; below it, a truncated ushort goes to
                        // GetConcentrationReg.
                        if (this.HardVer >= 0x1f)
                        {
                            await WriteMultipleRegisters((ushort)44010, ptsa);
                        }
                        else
                        {
                            await WriteMultipleRegisters(GetConcentrationReg(), (ushort)ptsa);
                        }
                    }
                }
            }
            catch (TaskCanceledException)
            {
                timedout = true;
            }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
                return CalibrationResult.Fail();
            }
            
            
            // A timeout stops calibration here. Any other exception while writing the
            // concentration is logged and also stops calibration before the command is sent.
            if(timedout){
                return CalibrationResult.Fail();
            }

            // Reached after a successful write or when no branch wrote anything; the param string
            // is handed to the subclass to choose the command code.
            return await CalibrateAsync(GetSlopeCalCommand(param)); 
        }

        public abstract ushort GetConcentrationReg();

        public abstract ushort GetCalCmdReg();

        public abstract ushort GetSlopeCalCommand(string param = null);

        public abstract ushort GetResultReg();
        //定制st590获取PN号
        public async Task<uint[]> ST590GetPN()
        {
            // Reads two registers from 41004 and joins them into one uint with register 1 as the
            // high word, e.g. [0x0001, 0x0002] gives 0x00020001, returned as a one-element array.
            const ushort startAddr = 41004;
            const ushort Num = 2;

            // Like the ST590 helpers below, this catches and logs any exception from the read, so
            // a transport error and a reply of the wrong length both reach the caller as null.
            try
            {
               ushort[] PN = await ReadMultipleRegisters(startAddr, Num);
                if (PN != null && PN.Length == Num)
                {
                    return new uint[] { ModbusUtility.GetUInt32(PN[1], PN[0]) };
                }
            }
            catch (Exception e)
            {
                CalibrationResult.Fail();
                LogUtil.Info(e.ToString());
            }
            return null;
        }

        //是否有扩展探头
        public async Task<bool> IsST590HasExtensionProbe()
        {
            // True only when register 43020 reads 0. Any other value, a short reply or an
            // exception gives false, so a failed read cannot be told apart from a missing probe.
            const ushort startAddr = 43020;
            const ushort Num = 1;

            try
            {
                ushort[] _500Valuge = await ReadMultipleRegisters(startAddr, Num);
                if (_500Valuge != null && _500Valuge.Length == Num)
                {
                    if (_500Valuge[0] == 0)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                CalibrationResult.Fail();
                LogUtil.Info(e.ToString());
            }
            return false;
        }

        //st590获取sn
        public async Task<string> ST590GetSN()
        {
            // The serial number occupies the eight registers 41014 to 41021, directly followed by
            // the hardware version block at 41022 and the software version block at 41030.
            const ushort startAddr = 41014;
            const ushort Num = 8;

            try
            {
                ushort[] SN = await ReadMultipleRegisters(startAddr, Num);
                if (SN != null && SN.Length == Num)
                {
                    // Each byte becomes one char unchanged, with no text encoding applied, and
                    // ConvertCharToString turns the char array into the returned string.
                    byte[] bSn = ModbusUtility.GetAsciiBytes(SN, (ushort)0, (ushort)SN.Length);
                    char[] cSn = new char[bSn.Length];
                    for (int i = 0; i < bSn.Length; i++)
                    {
                        cSn[i] = (char)bSn[i];
                    }
                    string sSN = ModbusUtility.ConvertCharToString(cSn);

                    return sSN;
                }
            }
            catch (Exception e)
            {
                CalibrationResult.Fail();
                LogUtil.Info(e.ToString());
            }
            return null;
        }

        //st590写sn
        public async Task<bool> ST590SetSN(string SN)
        {
            const ushort startAddr = 41014;
            const ushort Num = 8;
            // ConvertStringToChar is asked for 16 chars. The loop then pads the array with NUL up
            // to 16 or cuts it there, so a longer input is truncated to its first 16 chars.
            char[] cSN = ModbusUtility.ConvertStringToChar(SN, Num * 2);
            ushort[] sn = new ushort[Num];

            char[] cs = new char[Num * 2];
            for (int i = 0; i < cs.Length; i++)
            {
                if (i < cSN.Length)
                {
                    cs[i] = cSN[i];
                }
                else
                {
                    cs[i] = (char)0;
                }
            }
            // Two chars go into each register, with the second char in the high byte: "AB" gives
            // 0x4241 in the first register. A char above 0xFF spills into the other char's byte.
            for (int i = 0; i < sn.Length; i++)
            {
                sn[i] = (ushort)((cs[(i * 2) + 1] << 8) + cs[(i * 2) + 0]);
            }

            try
            {
                await WriteMultipleRegisters(startAddr, sn);
                return true;
            }
            catch (Exception e)
            {
                CalibrationResult.Fail();
                LogUtil.Info(e.ToString());
                return false;
            }
        }

        public async Task<string> ST590GetHardVer()
        {
            // Same decoding as ST590GetSN, applied to the block 41022 to 41029.
            const ushort startAddr = 41022;
            const ushort Num = 8;

            try
            {
                ushort[] HardVer = await ReadMultipleRegisters(startAddr, Num);
                if (HardVer != null && HardVer.Length == Num)
                {
                    byte[] bsNameVer = ModbusUtility.GetAsciiBytes(HardVer, (ushort)0, (ushort)HardVer.Length);
                    char[] sNameVer = new char[bsNameVer.Length];
                    for (int i = 0; i < bsNameVer.Length; i++)
                    {
                        sNameVer[i] = (char)bsNameVer[i];
                    }
                    return ModbusUtility.ConvertCharToString(sNameVer);
                }
            }
            catch (Exception e)
            {
                CalibrationResult.Fail();
                LogUtil.Info(e.ToString());
            }
            return null;
        }

        public async Task<bool> ST590SetHardVer(string sHardVer)
        {
            const ushort startAddr = 41022;
            const ushort Num = 8;
            // Packs the string exactly like ST590SetSN, into 41022 to 41029.
            char[] cHardVer = ModbusUtility.ConvertStringToChar(sHardVer, Num * 2);
            ushort[] hardVer = new ushort[Num];

            char[] cs = new char[Num * 2];
            for (int i = 0; i < cs.Length; i++)
            {
                if (i < cHardVer.Length)
                {
                    cs[i] = cHardVer[i];
                }
                else
                {
                    cs[i] = (char)0;
                }
            }
            for (int i = 0; i < hardVer.Length; i++)
            {
                hardVer[i] = (ushort)((cs[(i * 2) + 1] << 8) + cs[(i * 2) + 0]);
            }

            try
            {
                await WriteMultipleRegisters(startAddr, hardVer);
                return true;
            }
            catch (Exception e)
            {
                CalibrationResult.Fail();
                LogUtil.Info(e.ToString());
                return false;
            }
        }

        //st590获取软件版本
        public async Task<string> ST590GetSoftVer()
        {
            // Same decoding as ST590GetSN, applied to 41030 to 41037.
            const ushort startAddr = 41030;
            const ushort Num = 8;

            try
            {
                ushort[] SoftVer = await ReadMultipleRegisters(startAddr, Num);
                if (SoftVer != null && SoftVer.Length == Num)
                {
                    byte[] bsNameVer = ModbusUtility.GetAsciiBytes(SoftVer, (ushort)0, (ushort)SoftVer.Length);
                    char[] sNameVer = new char[bsNameVer.Length];
                    for (int i = 0; i < bsNameVer.Length; i++)
                    {
                        sNameVer[i] = (char)bsNameVer[i];
                    }
                    return ModbusUtility.ConvertCharToString(sNameVer);
                }
            }
            catch (Exception e)
            {
                CalibrationResult.Fail();
                LogUtil.Info(e.ToString());
            }
            return null;
        }

        //获取st590最大值
        public async Task<ushort[]> ST590GetMaxValue()
        {
            // Returns the raw one-register array from 48009; ST590SetMaxValue and ST590SetmASpan
            // both write this same register.
            const ushort startAddr = 48009;
            const ushort Num = 1;

            try
            {
                ushort[] maxValue = await ReadMultipleRegisters(startAddr, Num);
                if (maxValue != null && maxValue.Length == Num)
                {
                    return maxValue;
                }
            }
            catch (Exception e)
            {
                CalibrationResult.Fail();
                LogUtil.Info(e.ToString());
            }
            return null;
        }

        //设置st590最大值
        public async Task<bool> ST590SetMaxValue(ushort MaxValue)
        {
            // The value is written to 48009 as given, with no range check.
            const ushort startAddr = 48009;
            const ushort Num = 1;
            ushort[] maxValue = new ushort[Num];
            maxValue[0] = MaxValue;
            try
            {
                await WriteMultipleRegisters(startAddr, maxValue);
                return true;
            }
            catch (Exception e)
            {
                CalibrationResult.Fail();
                LogUtil.Info(e.ToString());
                return false;
            }
        }

        //st590获取值
        public async Task<float[]> ST590GetValue()
        {
            // Reads a float from 46000 and 46001, with 46001 as the high word, and wraps it in a
            // one-element array; readST590_500 indexes [0] without a null check.
            const ushort startAddr = 46000;
            const ushort Num = 2;

            try
            {
                ushort[] _500Valuge = await ReadMultipleRegisters(startAddr, Num);
                if (_500Valuge != null && _500Valuge.Length == Num)
                {
                    return new float[] { ModbusUtility.GetSingle(_500Valuge[1], _500Valuge[0]) };
                }
            }
            catch (Exception e)
            {
                CalibrationResult.Fail();
                LogUtil.Info(e.ToString());
            }
            return null;
        }

        //st590获取电流
        public async Task<float[]> ST590GetCurrentmA()
        {
            // Same decoding as ST590GetValue, from the next two registers, 46002 and 46003.
            const ushort startAddr = 46002;
            const ushort Num = 2;

            try
            {
                ushort[] currents = await ReadMultipleRegisters(startAddr, Num);
                if (currents != null && currents.Length == Num)
                {
                    return new float[] { ModbusUtility.GetSingle(currents[1], currents[0]) };
                }
            }
            catch (Exception e)
            {
                CalibrationResult.Fail();
                LogUtil.Info(e.ToString());
            }
            return null;
        }

        //获取st590的寄存器参数
        public async Task<ushort[]> ST590GetParas()
        {
            // Returns the twelve raw registers 48010 to 48021; any reply length other than 12
            // gives null.
            const ushort startAddr = 48010;
            const ushort Num = 12;

            try
            {
                ushort[] paras = await ReadMultipleRegisters(startAddr, Num);
                if (paras != null && paras.Length == Num)
                {
                    return paras;
                }
            }
            catch (Exception e)
            {
                CalibrationResult.Fail();
                LogUtil.Info(e.ToString());
            }
            return null;
        }

        //设置st590的寄存器参数
        public async Task<bool> ST590SetParas(ushort[] Paras)
        {
            const ushort startAddr = 48010;
            const ushort maxLen = 12;
            ushort Num;

            // More than 12 values are refused before any I/O. Fewer are written from 48010 onward
            // and later registers are not written, e.g. 3 values write 48010 to 48012. A null
            // array throws here, outside the try.
            if (Paras.Length > maxLen)
            {
                return false;
            }
            Num = (ushort)Paras.Length;
            ushort[] paras = new ushort[Num];
            for (int i = 0; i < Num; i++)
            {
                paras[i] = Paras[i];
            }

            try
            {
                await WriteMultipleRegisters(startAddr, paras);
                return true;
            }
            catch (Exception e)
            {
                CalibrationResult.Fail();
                LogUtil.Info(e.ToString());
                return false;
            }
        }

        //st590获取斜率参数（最多8个寄存器）
        public async Task<float[]> ST590GetSlopeParas()
        {
            // Reads 48001 to 48008 and decodes four floats, each pair taking its odd-offset
            // register as the high word.
            const ushort startAddr = 48001;
            const ushort Num = 8;

            try
            {
                ushort[] paras = await ReadMultipleRegisters(startAddr, Num);
                if (paras != null && paras.Length == Num)
                {
                    float[] sParas = new float[Num / 2];

                    for (int i = 0; i < (Num / 2); i++)
                    {
                        sParas[i] = ModbusUtility.GetSingle(paras[(2 * i) + 1], paras[(2 * i) + 0]);
                    }
                    return sParas;
                }
            }
            catch (Exception e)
            {
                CalibrationResult.Fail();
                LogUtil.Info(e.ToString());
            }
            return null;
        }

        //st590设置斜率参数（最多8个寄存器）
        public async Task<bool> ST590SetSlopeParas(float[] Paras)
        {
            const ushort startAddr = 48001;
            const ushort maxNum = 8;
            ushort Num;

            if (Paras.Length > (maxNum * 2))
            {
                return false;
            }
            // Num is twice the float count, e.g. 4 floats become 8 registers from 48001, which is
            // the block ST590GetSlopeParas reads.
            Num = (ushort)(Paras.Length * 2);
            ushort[] paras = new ushort[Num];
            for (int i = 0; i < Paras.Length; i++)
            {
                // BitConverter uses the host's byte order. On a little-endian host, 1.0f yields
                // bytes 00 00 80 3F, so the first register gets 0x0000 and the second 0x3F80, the
                // low-word-first order ST590GetSlopeParas reads back.
                byte[] bytes = BitConverter.GetBytes(Paras[i]);
                paras[2 * i] = (ushort)((bytes[1] << 8) + bytes[0]);
                paras[2 * i + 1] = (ushort)((bytes[3] << 8) + bytes[2]);
            }

            try
            {
                await WriteMultipleRegisters(startAddr, paras);
                return true;
            }
            catch (Exception e)
            {
                CalibrationResult.Fail();
                LogUtil.Info(e.ToString());
                return false;
            }
        }

        //获取st590校准返回结果
        public async Task<string> ST590GetCalResult()
        {
            // Register 48030 holds a bit field. 0 gives "success"; otherwise the code is followed
            // by one text per set bit 0x2, 0x4 and 0x8, so 6 gives "Error: 6!  S420 too low! Over
            // range!". Other bits show only in the number.
            const ushort startAddr = 48030;
            const ushort Num = 1;

            try
            {
                ushort[] _500Valuge = await ReadMultipleRegisters(startAddr, Num);
                if (_500Valuge != null && _500Valuge.Length == Num)
                {
                    string sResult = "success";
                    if (_500Valuge[0] == 0)
                    {
                        return sResult;
                    }
                    else
                    {
                        sResult = "Error: " + _500Valuge[0].ToString() + "! ";
                        if ((_500Valuge[0] & 0x0002) != 0) { sResult += " S420 too low!"; }
                        if ((_500Valuge[0] & 0x0004) != 0) { sResult += " Over range!"; }
                        if ((_500Valuge[0] & 0x0008) != 0) { sResult += " S365 too low!"; }
                        return sResult;
                    }
                }
            }
            catch (Exception e)
            {
                CalibrationResult.Fail();
                LogUtil.Info(e.ToString());
            }
            // A short reply and a caught exception both end here, so callers get the text
            // "Failed!" rather than an exception.
            return "Failed!";
        }

        //st590校准DI
        public async Task<bool> ST590CalibrateDI()
        {
            // Register 44004 takes command codes: this method writes 4, ST590CalibrateSlope 3,
            // ST590PtsaCalDI 10, ST590PtsaCalSlope 11, and ST590PTSASetLedCurrents 13 after its
            // data write.
            const ushort startAddr = 44004;
            const ushort Num = 1;
            ushort[] cmd = new ushort[Num];
            cmd[0] = 4;

            try
            {
                await WriteMultipleRegisters(startAddr, cmd);
                return true;
            }
            catch (Exception e)
            {
                CalibrationResult.Fail();
                LogUtil.Info(e.ToString());
                return false;
            }
        }

        //设置st590校准液（浓度和单位）
        public async Task<bool> ST590SetCalSolution(ushort Solution)
        {
            // The value goes unchanged to the single register 44005; this class does no check or
            // encoding of it.
            const ushort startAddr = 44005;
            const ushort Num = 1;
            ushort[] solution = new ushort[Num];
            solution[0] = Solution;

            try
            {
                await WriteMultipleRegisters(startAddr, solution);
                return true;
            }
            catch (Exception e)
            {
                CalibrationResult.Fail();
                LogUtil.Info(e.ToString());
                return false;
            }
        }

        //st590斜率校准
        public async Task<bool> ST590CalibrateSlope()
        {
            // Writes code 3 to the command register 44004 and reports only whether that write went
            // through.
            const ushort startAddr = 44004;
            const ushort Num = 1;
            ushort[] cmd = new ushort[Num];
            cmd[0] = 3;

            try
            {
                await WriteMultipleRegisters(startAddr, cmd);
                return true;
            }
            catch (Exception e)
            {
                CalibrationResult.Fail();
                LogUtil.Info(e.ToString());
                return false;
            }
        }

        //PTSA最大值
        public async Task<ushort[]> ST590PTSAGetMaxValue()
        {
            // Register 44013 sits between the two float groups of the PTSA slope block; the PTSA
            // slope methods read past it and never write it.
            const ushort startAddr = 44013;
            const ushort Num = 1;

            try
            {
                ushort[] paras = await ReadMultipleRegisters(startAddr, Num);
                if (paras != null && paras.Length == Num)
                {
                    return paras;
                }
            }
            catch (Exception e)
            {
                CalibrationResult.Fail();
                LogUtil.Info(e.ToString());
            }
            return null;
        }

        //设置PTSA最大值
        public async Task<bool> ST590PTSASetMaxValue(ushort MaxValue)
        {
            // Writes 44013 alone, leaving the PTSA slope floats on both sides untouched.
            const ushort startAddr = 44013;
            const ushort Num = 1;
            ushort[] paras = new ushort[Num];
            paras[0] = MaxValue;
            try
            {
                await WriteMultipleRegisters(startAddr, paras);
                return true;
            }
            catch (Exception e)
            {
                CalibrationResult.Fail();
                LogUtil.Info(e.ToString());
                return false;
            }
        }

        //获取PTSA的Dark电流
        public async Task<ushort[]> ST590PTSAGetDark()
        {
            // Raw one-register value from 48044, or null on failure.
            const ushort startAddr = 48044;
            const ushort Num = 1;

            try
            {
                ushort[] dark = await ReadMultipleRegisters(startAddr, Num);
                if (dark != null && dark.Length == Num)
                {
                    return dark;
                }
            }
            catch (Exception e)
            {
                CalibrationResult.Fail();
                LogUtil.Info(e.ToString());
            }
            return null;
        }

        //获取PTSA读数
        public async Task<float[]> ST590PTSAGetValue()
        {
            // Float from 44006 and 44007, high word second, as a one-element array; readST590_500
            // stores its [0] as 500Reading.
            const ushort startAddr = 44006;
            const ushort Num = 2;

            try
            {
                ushort[] _500Valuge = await ReadMultipleRegisters(startAddr, Num);
                if (_500Valuge != null && _500Valuge.Length == Num)
                {
                    return new float[] { ModbusUtility.GetSingle(_500Valuge[1], _500Valuge[0]) };
                }
            }
            catch (Exception e)
            {
                CalibrationResult.Fail();
                LogUtil.Info(e.ToString());
            }
            return null;
        }

        //获取PTSA对应的电流值
        public async Task<float[]> ST590PTSAGetmACurrent()
        {
            // Float from 48042 and 48043, decoded like ST590GetValue.
            const ushort startAddr = 48042;
            const ushort Num = 2;

            try
            {
                ushort[] current = await ReadMultipleRegisters(startAddr, Num);
                if (current != null && current.Length == Num)
                {
                    return new float[] { ModbusUtility.GetSingle(current[1], current[0]) };
                }
            }
            catch (Exception e)
            {
                CalibrationResult.Fail();
                LogUtil.Info(e.ToString());
            }
            return null;
        }

        //获取PTSA参数
        public async Task<ushort[]> ST590PTSAGetParas()
        {
            // Eight raw registers, 48034 to 48041, returned undecoded.
            const ushort startAddr = 48034;
            const ushort Num = 8;

            try
            {
                ushort[] paras = await ReadMultipleRegisters(startAddr, Num);
                if (paras != null && paras.Length == Num)
                {
                    return paras;
                }
            }
            catch (Exception e)
            {
                CalibrationResult.Fail();
                LogUtil.Info(e.ToString());
            }
            return null;
        }

        //获取PTSA和LED的电流（PTSA前两个，led后两个）
        public async Task<ushort[]> ST590PTSAGetPTSACurrents()
        {
            // This and ST590PTSAGetLedCurrents read the same four registers 43016 to 43019 and
            // return the whole block; the caller takes the half it needs.
            const ushort startAddr = 43016;
            const ushort Num = 4;

            try
            {
                ushort[] currents = await ReadMultipleRegisters(startAddr, Num);
                if (currents != null && currents.Length == Num)
                {
                    return currents;
                }
            }
            catch (Exception e)
            {
                CalibrationResult.Fail();
                LogUtil.Info(e.ToString());
            }
            return null;
        }

        //获取LED的电流值（PTSA前两个，led后两个）
        public async Task<ushort[]> ST590PTSAGetLedCurrents()
        {
            // Identical to ST590PTSAGetPTSACurrents.
            const ushort startAddr = 43016;
            const ushort Num = 4;

            try
            {
                ushort[] currents = await ReadMultipleRegisters(startAddr, Num);
                if (currents != null && currents.Length == Num)
                {
                    return currents;
                }
            }
            catch (Exception e)
            {
                CalibrationResult.Fail();
                LogUtil.Info(e.ToString());
            }
            return null;
        }

        //设置LED的电流值
        public async Task<bool> ST590PTSASetLedCurrents(ushort[] Currents)
        {
            const ushort startAddr = 43016;
            ushort Num = 4;

            // At most four values are written from 43016: extra entries are ignored, and a shorter
            // array writes only its own length. A null array throws here, outside the try.
            if (Currents.Length < Num) { Num = (ushort)Currents.Length; }
            ushort[] currents = new ushort[Num];
            for (int i = 0; i < Num; i++)
            {
                currents[i] = Currents[i];
            }

            bool bResult = false;
            try
            {
                await WriteMultipleRegisters(startAddr, currents);
                bResult = true;
            }
            catch (Exception e)
            {
                CalibrationResult.Fail();
                LogUtil.Info(e.ToString());
                return false;
            }

            // Code 13 goes to the command register 44004 only after the data write succeeded; a
            // failure of either write returns false.
            if (true == bResult)
            {
                //导入完成，发送命令
                currents = new ushort[] { 13 };   //发送命令

                try
                {
                    await WriteMultipleRegisters(44004, currents);
                    bResult = true;
                }
                catch (Exception e)
                {
                    CalibrationResult.Fail();
                    LogUtil.Info(e.ToString());
                    return false;
                }
            }
            return bResult;

        }

        //st500获取PTSA的斜率校准
        public async Task<float[]> ST590PTSAGetSlopeParas()
        {
            // Reads 44009 to 44015 and returns three floats out of register order: [0] from
            // 44014-44015, [1] from 44009-44010, [2] from 44011-44012. Register 44013, the PTSA
            // maximum, is read but not decoded.
            const ushort startAddr = 44009;
            const ushort Num = 7;

            try
            {
                ushort[] paras = await ReadMultipleRegisters(startAddr, Num);
                if (paras != null && paras.Length == Num)
                {
                    float[] sParas = new float[3];
                    sParas[0] = ModbusUtility.GetSingle(paras[6], paras[5]);
                    sParas[1] = ModbusUtility.GetSingle(paras[1], paras[0]);
                    sParas[2] = ModbusUtility.GetSingle(paras[3], paras[2]);
                    return sParas;
                }
            }
            catch (Exception e)
            {
                CalibrationResult.Fail();
                LogUtil.Info(e.ToString());
            }
            return null;
        }

        //st590设置PTSA的斜率校准
        public async Task<bool> ST590PTSASetSlopeParas(float[] Paras)
        {
            const ushort startAddr = 44009;
            ushort Num = 4;
            bool bResult = false;

            // Takes exactly three floats, in the order ST590PTSAGetSlopeParas returns them; any
            // other length returns false before any I/O.
            if (Paras.Length != 3)
            {
                return false;
            }

            ushort[] paras = new ushort[Num];
            // Paras[1] and Paras[2] go to 44009 to 44012, low word first as in ST590SetSlopeParas,
            // without touching 44013.
            for (int i = 0; i < 2; i++)
            {
                byte[] bytes = BitConverter.GetBytes(Paras[i + 1]);
                paras[2 * i] = (ushort)((bytes[1] << 8) + bytes[0]);
                paras[2 * i + 1] = (ushort)((bytes[3] << 8) + bytes[2]);
            }
            try
            {
                await WriteMultipleRegisters(startAddr, paras);
                bResult = true;
            }
            catch (Exception e)
            {
                CalibrationResult.Fail();
                LogUtil.Info(e.ToString());
            }

            const ushort startAddr1 = 44014;
            Num = 2;
            // Paras[0] goes to 44014 and 44015 only if the first write succeeded. The result is
            // true only when both writes went through, and a failed second write leaves the first
            // two floats already written.
            if (true == bResult)
            {
                paras = new ushort[Num];
                byte[] bytes = BitConverter.GetBytes(Paras[0]);
                paras[0] = (ushort)((bytes[1] << 8) + bytes[0]);
                paras[1] = (ushort)((bytes[3] << 8) + bytes[2]);
                bResult = false;
                try
                {
                    await WriteMultipleRegisters(startAddr1, paras);
                    bResult = true;
                }
                catch (Exception e)
                {
                    CalibrationResult.Fail();
                    LogUtil.Info(e.ToString());
                }
            }
            return bResult;
        }

        //st590 PTSA校准DI
        public async Task<bool> ST590PtsaCalDI()
        {
            const ushort startAddr = 44004;
            const ushort Num = 1;
            ushort[] cmd = new ushort[Num];
            cmd[0] = 10;

            try
            {
                await WriteMultipleRegisters(startAddr, cmd);
                return true;
            }
            catch (Exception e)
            {
                CalibrationResult.Fail();
                LogUtil.Info(e.ToString());
                return false;
            }
        }

        //设置st590校准液（浓度和单位）
        public async Task<bool> ST590PTSASetCalSolution(ushort Solution)
        {
            const ushort startAddr = 44008;
            const ushort Num = 1;
            ushort[] solution = new ushort[Num];
            solution[0] = Solution;

            try
            {
                await WriteMultipleRegisters(startAddr, solution);
                return true;
            }
            catch (Exception e)
            {
                CalibrationResult.Fail();
                LogUtil.Info(e.ToString());
                return false;
            }
        }

        //st590 PTSA斜率校准
        public async Task<bool> ST590PtsaCalSlope()
        {
            const ushort startAddr = 44004;
            const ushort Num = 1;
            ushort[] cmd = new ushort[Num];
            cmd[0] = 11;

            try
            {
                await WriteMultipleRegisters(startAddr, cmd);
                return true;
            }
            catch (Exception e)
            {
                CalibrationResult.Fail();
                LogUtil.Info(e.ToString());
                return false;
            }
        }

        //获取st590校准返回结果
        public async Task<string> ST590PtsaGetCalResult()
        {
            // Same reporting as ST590GetCalResult, but on 44021 and with bits 0x100 to 0x1000;
            // e.g. 0x0300 gives "Error: 768!  PTSA_SLP_OVER_RANGE! PTSA_SLP_BELOW_RANGE!".
            const ushort startAddr = 44021;
            const ushort Num = 1;

            try
            {
                ushort[] _500Valuge = await ReadMultipleRegisters(startAddr, Num);
                if (_500Valuge != null && _500Valuge.Length == Num)
                {
                    string sResult = "success";
                    if (_500Valuge[0] == 0)
                    {
                        return sResult;
                    }
                    else
                    {
                        sResult = "Error: " + _500Valuge[0].ToString() + "! ";
                        if ((_500Valuge[0] & 0x0100) != 0) { sResult += " PTSA_SLP_OVER_RANGE!"; }
                        if ((_500Valuge[0] & 0x0200) != 0) { sResult += " PTSA_SLP_BELOW_RANGE!"; }
                        if ((_500Valuge[0] & 0x0400) != 0) { sResult += " PTSA_SLP_TOO_LOW!"; }
                        if ((_500Valuge[0] & 0x0800) != 0) { sResult += " PTSA_BLK_TUBING_FOULED!"; }
                        if ((_500Valuge[0] & 0x1000) != 0) { sResult += " PTSA_BLK_READING_TOO_HIGH!"; }
                        return sResult;
                    }
                }
            }
            catch (Exception e)
            {
                CalibrationResult.Fail();
                LogUtil.Info(e.ToString());
            }
            return "Failed!";
        }

        //按需量程时设置560的量程
        public async Task<bool> ST590SetmASpan(ushort _20mAConc)
        {
            // Writes the same register 48009 as ST590SetMaxValue; the value is sent unchanged.
            const ushort startAddr = 48009;
            const ushort Num = 1;
            ushort[] paras = new ushort[Num];
            paras[0] = _20mAConc;

            try
            {
                await WriteMultipleRegisters(startAddr, paras);
                return true;
            }
            catch (Exception e)
            {
                LogUtil.Info(e.ToString());
                return false;
            }
        }

        public async Task<CalibrationResult> CalibrateAsync(ushort calCmd)
        {
            // Waits 2 s, writes calCmd to GetCalCmdReg, waits another 1 s, and then decides the
            // result by product.
            await Task.Delay(2000);
            var ret = CalibrationResult.Success();

            try
            {
                // A failed write only marks the result as failed; the method still goes on to read
                // the result register.
                await WriteMultipleRegisters(GetCalCmdReg(), calCmd);
            }
            catch (Exception ex)
            {
                ret = CalibrationResult.Fail();
                LogUtil.Info(ex.ToString());
            }
            // For ST500xx products whose result at this point is InvalidCalValue, the device's own
            // result register decides, through GetCalibrateResultAsync.
            if (productid.IsST500xx() && ret.CalResult == CalResult.InvalidCalValue)
            {
                await Task.Delay(1000);
                return await GetCalibrateResultAsync();
            }

            await Task.Delay(1000);
            // Register 41002 is read for every other product, and exceptions from this read are
            // not caught here; only K1 and ST71X products use its value.
            ushort calRes = await ReadSingleRegister(41002);
            if ((int)ProductId.K1 == (int)productid)
            {
                // K1 codes: 1 is success, 2 is failure with "Invalid Cal Value", and anything else
                // is failure. The register overrides the write outcome, so a failed write followed
                // by a 1 still reports success.
                if (calRes == 1)
                {
                    ret = CalibrationResult.Success();
                }
                else if (calRes == 2)
                {
                    ret = CalibrationResult.Fail();
                    ret.Message = "Invalid Cal Value";
                }
                else
                {
                    ret = CalibrationResult.Fail();
                }
            }
            else if (productid.IsSt71X())
            {
                // ST71X codes are shifted by one compared with K1: 2 is success, 3 is an invalid
                // value, and anything else is failure.
                if (calRes == 2)
                {
                    ret = CalibrationResult.Success();
                }
                else if (calRes == 3)
                {
                    ret = CalibrationResult.Fail();
                    ret.Message = "Invalid Cal Value";
                }
                else
                {
                    ret = CalibrationResult.Fail();
                }
            }
            // Other products return the write outcome: Success unless the command write threw.
            return ret;
        }


        public virtual async Task<CalibrationResult> GetCalibrateResultAsync()
        {
            // Starts from Fail, reads one register at GetResultReg and wraps it with productid in
            // a CalibrationResult. Only TaskCanceledException is caught, so a timeout returns Fail
            // while other exceptions reach the caller.
            var calResult = CalibrationResult.Fail();

            try
            {
                ushort[] result = await ReadHoldingRegistersAsync(SlaveAddress, GetResultReg(), 1);
                // A reply of any length other than one leaves the Fail result.
                if (1 == result.Length)
                {
                    calResult = new CalibrationResult(productid, result[0]);
                }
            }
            catch (TaskCanceledException) { }

            return calResult;
        }

        public async Task SetSerialNum(string sn) 
        {
            // Writes a 16-char string into the serial-number registers 41014 to 41021, the block
            // ST590GetSN reads; unlike ST590SetSN, exceptions are not caught here.
            ushort[] snArr = new ushort[8];
            ModbusUtility.SetString(snArr, 0, 16, sn);
            await WriteMultipleRegisters(41014, snArr);
            // RT1xx products also get the value 0x0b in register 43000 after the serial number is
            // written.
            if (productid.IsRt1xx())
            {
                await WriteMultipleRegisters(43000, (ushort)0x0b);
            }
            var snRrr = ModbusUtility.GetString(await ReadMultipleRegisters(41014, 8), 0, 8);
        }

    }
}
