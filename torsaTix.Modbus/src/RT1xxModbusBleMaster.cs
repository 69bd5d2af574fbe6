/*
 * Drives one probe model over Modbus. It supplies the register map the base master uses for live
 * readings, decodes those readings into a ProbeReading, and sends device commands such as
 * calibration, parameter writes, factory reset, database clear and data export. Most commands
 * follow one pattern: write data registers, write a command code to register 43000, then poll a
 * status register once a second for up to 30 tries and cast the first non-zero value to
 * RT1xxCalResult. The command methods catch exceptions, log them through LogUtil.Info and report
 * ServerDeviceFailure, or "error" for the version read. The two CCD export methods have no catch
 * and let exceptions reach the caller. All traffic goes through the inherited read and write
 * helpers, so every call shares the base class's stream and slave address.
 */
using Modbus.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using torsaTix.Model;
using torsaTix.Mldp;
using Modbus.IO;

namespace torsaTix.Modbus
{
    /// <summary>
    /// RT200相关命令
    /// </summary>
    public class RT1xxModbusBleMaster : ProbeModbusMaster
    {
        #region 构造函数
        /// <summary>
        /// Hands every argument to ProbeModbusMaster unchanged; the constructor adds no logic of
        /// its own.
        /// </summary>
        public RT1xxModbusBleMaster(ProductId id, IStreamResource streamResource, byte slaveAddress, string mac)
            : base(id, streamResource, slaveAddress, mac)
        {
        }

        #endregion
        /// <summary>
        /// Register count that GetReading1Length reports for the block at 43029. Nothing in this
        /// class reassigns it, so it stays 6.
        /// </summary>
        ushort IsCustom = 6;
        #region ModbusReadMaster读探头寄存器
        public override ushort GetConcentrationReg()
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// ParseReading indexes up to res[58], so it needs at least 59 registers. A shorter array
        /// makes it throw IndexOutOfRangeException.
        /// </summary>
        public override ushort GetReadingLength()
        {
            return 59;
        }
        /// <summary>
        /// Length of the secondary block that starts at 43029, taken from IsCustom rather than a
        /// literal.
        /// </summary>
        public override ushort GetReading1Length()
        {
            return this.IsCustom;
        }
        public override ushort GetReading1Reg()
        {
            return 43029;
        }
        /// <summary>
        /// Start of the 59-register block described by GetReadingLength.
        /// </summary>
        public override ushort GetReadingReg()
        {
            return 46000;
        }
        public override ushort GetResultReg()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Builds a new ProbeReading on every call, so no values carry over from an earlier
        /// reading. Each float spans two registers and is built with the higher index passed first;
        /// for example, Edge comes from res[1] and res[0].
        /// </summary>
        public override ProbeReading ParseReading(ushort[] res)
        {
            ProbeReading r = new ProbeReading(this.productid);
            //充值Data属性，每次调用该方法都会重新解析出数据
            r.Data["Edge"] = ModbusUtility.GetSingle(res[1], res[0]);
            r.Data["Temperature"] = ModbusUtility.GetSingle(res[3], res[2]);
            r.Data["NdValue"] = ModbusUtility.GetSingle(res[5], res[4]);
            r.Data["PG_Conc"] = ModbusUtility.GetSingle(res[7], res[6]);
            r.Data["EG_Conc"] = ModbusUtility.GetSingle(res[9], res[8]);
            r.Data["ALV_Conc"] = ModbusUtility.GetSingle(res[11], res[10]);
            r.Data["BRIX_Conc"] = ModbusUtility.GetSingle(res[13], res[12]);
            // From here the pairs no longer start at even indices: 34–35, then 37–38 with 36
            // skipped, then 57–58. Indices 14–33 and 39–56 are not read at all.
            r.Data["ALVPLUS_Conc"] = ModbusUtility.GetSingle(res[35], res[34]);
            r.Data["GEO_Conc"] = ModbusUtility.GetSingle(res[38], res[37]);
            r.Data["GUSTOM_Conc"] = ModbusUtility.GetSingle(res[58], res[57]);
            // Reading is a copy of the NdValue float, so callers can use either one.
            r.Reading = r.Data["NdValue"];

            //添加工作模式属性
            if (res.Length > 60)
            {
                // Only arrays longer than 60 registers carry these trailing fields. res[59]
                // becomes WorkMode. The string built from the four registers starting at index 61
                // becomes a Data key with the fixed value 65535f, so callers find the version by
                // key, not by value.
                r.WorkMode = res[59];
                //获取版本号字符串
                r.Data[ModbusUtility.GetString(res, 61, 4)] = 65535f;
            }
            return r;
        }
        #endregion
        #region 探头相关命令

        public override ushort GetCalCmdReg()
        {
            throw new NotImplementedException();
        }

        public override ushort GetSlopeCalCommand(string param = null)
        {
            throw new NotImplementedException();
        }
        #endregion
        #region 探头校准

      
        
        /// <summary>
        /// Offsets the stored value instead of replacing it. It reads the float at 44001–44002,
        /// adds f and writes the sum back, so two calls with the same f apply the offset twice; for
        /// example, a stored 1.2 with f = 0.3 becomes about 1.5. It then sends command 11 and polls
        /// 41001 for about 30 seconds. If every poll reads zero, the result stays None.
        /// </summary>
        public async Task<RT1xxCalResult> MegCalibration(float f)
        {
            var result = RT1xxCalResult.None;
            try
            {
                // Format holds the two raw registers of the value currently stored at 44001.
                var Format = await ReadMultipleRegisters(44001,2);
                // Uses the same word order as ParseReading: the register at the higher address is
                // passed first.
                var temp = ModbusUtility.GetSingle(Format[1],Format[0]);
                // Writes the sum back through the inherited float overload, starting at the
                // address that was just read.
                await WriteMultipleRegisters(44001, f + temp);
                // The command goes out only after the new value is written, so the device acts on
                // the updated value.
                await WriteMultipleRegisters(43000, 11);//进入校准模式
                // Each pass waits before it reads, so the first status check comes about one
                // second after the command. Only a non-zero status ends the loop early.
                for (int i = 0; i < 30; i++)
                {
                    await Task.Delay(1000);
                    ushort[] res = await ReadMultipleRegisters(41001, 1);
                    if (res[0] != 0)
                    {
                        // The raw status is cast without a range check. A code that matches no
                        // named RT1xxCalResult member still comes back as that number.
                        result = (RT1xxCalResult)res[0];
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failed read, write or poll ends up here. The offset write may already have
                // happened, so the device value can be changed even when this result is reported.
                result = RT1xxCalResult.ServerDeviceFailure;
                LogUtil.Info(ex.ToString());
            }
            return result;
        }

        /// <summary>
        /// Same read-add-write, command 11 and polling sequence as MegCalibration, applied to the
        /// float at 44003–44004.
        /// </summary>
        public async Task<RT1xxCalResult> MpgCalibration(float f)
        {
            var result = RT1xxCalResult.None;
            try
            {
                var Format = await ReadMultipleRegisters(44003, 2);
                var temp = ModbusUtility.GetSingle(Format[1], Format[0]);
                await WriteMultipleRegisters(44003, f + temp);
                await WriteMultipleRegisters(43000, 11);//进入校准模式
                for (int i = 0; i < 30; i++)
                {
                    await Task.Delay(1000);
                    ushort[] res = await ReadMultipleRegisters(41001, 1);
                    if (res[0] != 0)
                    {
                        result = (RT1xxCalResult)res[0];
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                result = RT1xxCalResult.ServerDeviceFailure;
                LogUtil.Info(ex.ToString());
            }
            return result;
        }

        /// <summary>
        /// Same offset-then-poll sequence as MegCalibration, applied to the float at 44005–44006.
        /// </summary>
        public async Task<RT1xxCalResult> AlvCalibration(float f)
        {
            var result = RT1xxCalResult.None;
            try
            {
                var Format = await ReadMultipleRegisters(44005, 2);
                var temp = ModbusUtility.GetSingle(Format[1], Format[0]);
                await WriteMultipleRegisters(44005, f + temp);
                await WriteMultipleRegisters(43000, 11);//进入校准模式
                for (int i = 0; i < 30; i++)
                {
                    await Task.Delay(1000);
                    ushort[] res = await ReadMultipleRegisters(41001, 1);
                    if (res[0] != 0)
                    {
                        result = (RT1xxCalResult)res[0];
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                result = RT1xxCalResult.ServerDeviceFailure;
                LogUtil.Info(ex.ToString());
            }
            return result;
        }

        /// <summary>
        /// Same offset-then-poll sequence, applied to the float at 44019–44020.
        /// </summary>
        public async Task<RT1xxCalResult> AlvPlusCalibration(float f)
        {
            var result = RT1xxCalResult.None;
            try
            {
                var Format = await ReadMultipleRegisters(44019, 2);
                var temp = ModbusUtility.GetSingle(Format[1], Format[0]);
                await WriteMultipleRegisters(44019, f + temp);
                await WriteMultipleRegisters(43000, 11);//进入校准模式
                for (int i = 0; i < 30; i++)
                {
                    await Task.Delay(1000);
                    ushort[] res = await ReadMultipleRegisters(41001, 1);
                    if (res[0] != 0)
                    {
                        result = (RT1xxCalResult)res[0];
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                result = RT1xxCalResult.ServerDeviceFailure;
                LogUtil.Info(ex.ToString());
            }
            return result;
        }

        /// <summary>
        /// Same offset-then-poll sequence, applied to the float at 44007–44008.
        /// </summary>
        public async Task<RT1xxCalResult> BrixCalibration(float f)
        {
            var result = RT1xxCalResult.None;
            try
            {
                var Format = await ReadMultipleRegisters(44007, 2);
                var temp = ModbusUtility.GetSingle(Format[1], Format[0]);
                await WriteMultipleRegisters(44007, f + temp);
                await WriteMultipleRegisters(43000, 11);//进入校准模式
                for (int i = 0; i < 30; i++)
                {
                    await Task.Delay(1000);
                    ushort[] res = await ReadMultipleRegisters(41001, 1);
                    if (res[0] != 0)
                    {
                        result = (RT1xxCalResult)res[0];
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                result = RT1xxCalResult.ServerDeviceFailure;
                LogUtil.Info(ex.ToString());
            }
            return result;
        }

        /// <summary>
        /// Same offset-then-poll sequence, applied to the float at 44043–44044.
        /// </summary>
        public async Task<RT1xxCalResult> GeoCalibration(float f)
        {
            var result = RT1xxCalResult.None;
            try
            {
                var Format = await ReadMultipleRegisters(44043, 2);
                var temp = ModbusUtility.GetSingle(Format[1], Format[0]);
                await WriteMultipleRegisters(44043, f + temp);
                await WriteMultipleRegisters(43000, 11);//进入校准模式
                for (int i = 0; i < 30; i++)
                {
                    await Task.Delay(1000);
                    ushort[] res = await ReadMultipleRegisters(41001, 1);
                    if (res[0] != 0)
                    {
                        result = (RT1xxCalResult)res[0];
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                result = RT1xxCalResult.ServerDeviceFailure;
                LogUtil.Info(ex.ToString());
            }
            return result;
        }

        /// <summary>
        /// Same offset-then-poll sequence, applied to the float at 44045–44046.
        /// </summary>
        public async Task<RT1xxCalResult> CustomCalibration(float f)
        {
            var result = RT1xxCalResult.None;
            try
            {
                var Format = await ReadMultipleRegisters(44045, 2);
                var temp = ModbusUtility.GetSingle(Format[1], Format[0]);
                await WriteMultipleRegisters(44045, f + temp);
                await WriteMultipleRegisters(43000, 11);//进入校准模式
                for (int i = 0; i < 30; i++)
                {
                    await Task.Delay(1000);
                    ushort[] res = await ReadMultipleRegisters(41001, 1);
                    if (res[0] != 0)
                    {
                        result = (RT1xxCalResult)res[0];
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                result = RT1xxCalResult.ServerDeviceFailure;
                LogUtil.Info(ex.ToString());
            }
            return result;
        }

        /// <summary>
        /// 空气校准，目标值为0
        /// </summary>
        /// <returns></returns>
        public async Task<RT1xxCalResult> AirCalibration()
        {
            var result = RT1xxCalResult.None;
            try
            {
                //寄存器43000设置为13，进入空气校准模式
                await WriteMultipleRegisters(43000, 13);
                // Unlike the other commands, this method polls 41002 instead of 41001. It writes
                // no data register first, only the command code.
                for (int i = 0; i < 30; i++)
                {
                    await Task.Delay(1000);
                    ushort[] res = await ReadMultipleRegisters(41002, 1);

                    // Accepts only status 1 or 2. Any other non-zero value is ignored and polling
                    // goes on, so if 30 polls never see 1 or 2 the result stays None.
                    if (res[0] != 0 && (res[0] == 1 || res[0] == 2))
                    {
                        result = (RT1xxCalResult)res[0];
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                result = RT1xxCalResult.ServerDeviceFailure;
                LogUtil.Info(ex.ToString());
            }
            return result;
        }


        /// <summary>
        /// The name is packed into 4 registers, so it must fit in 8 ASCII bytes. Non-ASCII
        /// characters are encoded as '?'. An odd final byte is paired with a zero byte, so it is
        /// copied too. Unused registers stay zero.
        /// </summary>
        public async Task<RT1xxCalResult> AddCustomFluid(string name)
        {
            RT1xxCalResult result = RT1xxCalResult.None;
            try
            {
                // Four registers hold eight bytes. A longer name pushes i past 3, the array write
                // throws IndexOutOfRangeException, and the catch reports ServerDeviceFailure
                // before anything is sent. A null name also ends in the catch, because
                // Encoding.GetBytes(string) throws on null.
                ushort[] data = new ushort[4];
                byte[] nameBytes = ASCIIEncoding.ASCII.GetBytes(name);
                // For example, "ABC" (3 bytes) grows to 4, so the loop below runs twice.
                if (nameBytes.Length % 2 != 0)
                {
                    Array.Resize(ref nameBytes, nameBytes.Length + 1);
                }
                for (int i = 0; i < nameBytes.Length / 2; i++)
                {
                    // BitConverter uses the host byte order. On a little-endian host the first
                    // character of each pair goes into the low byte, which is the same
                    // low-byte-first order ReadVersion uses to read text.
                    data[i] = BitConverter.ToUInt16(nameBytes, i * 2);
                }
                // All four registers are written in one call starting at 43031, whatever the name
                // length.
                await WriteMultipleRegisters(43031, data);
                // Success only means the write returned. No status register is polled for this
                // command.
                result = RT1xxCalResult.Success;
            }
            catch (Exception ex)
            {
                result = RT1xxCalResult.ServerDeviceFailure;
                LogUtil.Info(ex.ToString());
            }
            return result;
        }
        /// <summary>
        /// 出厂设置
        /// </summary>
        /// <returns></returns>
        public async Task<RT1xxCalResult> RestoreFactorySettings()
        {
            var result = RT1xxCalResult.None;
            try
            {
                // Uses the single-register write with command 4, then polls 41001 the same way as
                // the calibrations. A reset that reports no status within about 30 seconds returns
                // None.
                await WritSingleRegister(43000, 4);
                for (int i = 0; i < 30; i++)
                {
                    await Task.Delay(1000);
                    ushort[] res = await ReadMultipleRegisters(41001, 1);
                    if (res[0] != 0)
                    {
                        result = (RT1xxCalResult)res[0];
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                result = RT1xxCalResult.ServerDeviceFailure;
                LogUtil.Info(ex.ToString());
            }
            return result;
        }
        /// <summary>
        /// 数据库清空
        /// </summary>
        /// <returns></returns>
        public async Task<RT1xxCalResult> ClearDataBase()
        {
            var result = RT1xxCalResult.None;
            try
            {
                // Command 8 is written and no status is polled, so Success only confirms that the
                // write completed.
                await WritSingleRegister(43000, 8);
              
            }
            catch (Exception ex)
            {
                result = RT1xxCalResult.ServerDeviceFailure;
                LogUtil.Info(ex.ToString());
                return result;
            }
            return RT1xxCalResult.Success;
        }

        #endregion

        #region 探头参数设置
        /// <summary>
        /// 浓度范围，
        /// </summary>
        /// <returns></returns>
        public async Task<RT1xxCalResult> SettingParameterRange(ushort startaddress, float f)
        {
            var result = RT1xxCalResult.None;
            try
            {
                // Writes f as an absolute value at the caller's address, unlike the calibration
                // methods, which add to the stored value. It then sends command 11 and polls 41001
                // like them.
                await WriteMultipleRegisters(startaddress, f);
                await WriteMultipleRegisters(43000, 11);//进入校准模式

                for (int i = 0; i < 30; i++)
                {
                    await Task.Delay(1000);
                    ushort[] res = await ReadMultipleRegisters(41001, 1);

                    if (res[0] != 0)
                    {
                        result = (RT1xxCalResult)res[0];
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                result = RT1xxCalResult.ServerDeviceFailure;
                LogUtil.Info(ex.ToString());
            }
            return result;
        }
        public async Task<RT1xxCalResult> SettingParameterRange(ushort [] startaddress, float [] f)
        {
            var result = RT1xxCalResult.None;
            try
            {
                // Addresses and values are paired by index, and the loop length comes from
                // startaddress. A shorter f array throws, possibly after some values were already
                // written, and the catch reports ServerDeviceFailure. Extra entries in f are
                // ignored. Every value is written before the single command 11.
                for (int i = 0; i < startaddress.Length; i++)
                {
                    await WriteMultipleRegisters(startaddress[i], f[i]);
                }
                await WriteMultipleRegisters(43000, 11);//进入校准模式

                for (int i = 0; i < 30; i++)
                {
                    await Task.Delay(1000);
                    ushort[] res = await ReadMultipleRegisters(41001, 1);

                    if (res[0] != 0)
                    {
                        result = (RT1xxCalResult)res[0];
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                result = RT1xxCalResult.ServerDeviceFailure;
                LogUtil.Info(ex.ToString());
            }
            return result;
        }
        public async Task<RT1xxCalResult> SettingParameterRange(ushort startaddress, float[] f)
        {
            var result = RT1xxCalResult.None;
            try
            {
                // Sends all floats in f in one write starting at startaddress, then one command 11
                // and the usual polling.
                await WriteMultipleRegisters(startaddress, f);
                await WriteMultipleRegisters(43000, 11);//进入校准模式

                for (int i = 0; i < 30; i++)
                {
                    await Task.Delay(1000);
                    ushort[] res = await ReadMultipleRegisters(41001, 1);

                    if (res[0] != 0)
                    {
                        result = (RT1xxCalResult)res[0];
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                result = RT1xxCalResult.ServerDeviceFailure;
                LogUtil.Info(ex.ToString());
            }
            return result;
        }


        #endregion


        public async Task<RT1xxCalResult> ExportFile(UInt32 Num)
        {
            var result = RT1xxCalResult.None;
            try
            {
                // Splits Num into its low and high 16-bit words. For example, 0x00012345 gives
                // {0x2345, 0x0001}, written low word first to 43040–43041.
                var regValue1 = (UInt16)Num;
                var regValue2 = (UInt16)(Num >> 16);
                ushort[] temp = new ushort[] { regValue1, regValue2 };
                await WriteMultipleRegisters(43040, temp);
                // The 500 ms pause separates the argument write from command 3 sent to 43000.
                await Task.Delay(500);
                await WriteMultipleRegisters(43000, 3);
                // Success only means both writes returned. No status is polled, so the export's
                // outcome is not checked here.
                result = RT1xxCalResult.Success;
            }
            catch (Exception ex)
            {
                result = RT1xxCalResult.ServerDeviceFailure;
                LogUtil.Info(ex.ToString());
            }
            return result;
        }
        public async Task<RT1xxCalResult> ExportMultipleFile(UInt32 Num)
        {
            var result = RT1xxCalResult.None;
            try
            {
                // On a little-endian host the four byte shifts rebuild Num unchanged. The register
                // pair is then the same low-then-high split as in ExportFile; for example,
                // 0x00012345 gives {0x2345, 0x0001}.
                byte[] value = BitConverter.GetBytes(Num);
                UInt32 temp = 0;
                temp += ((UInt32)value[3] << 24);
                temp += ((UInt32)value[2] << 16);
                temp += ((UInt32)value[1] << 8);
                temp += value[0];
                // 先调整地位
                ushort regValue1 = (ushort)(temp & 0xffff);
                // 再调整高位
                ushort regValue2 = (ushort)(temp >> 16 & 0xffff);
                ushort[] temp1 = new ushort[] { regValue1, regValue2 };
                await WriteMultipleRegisters(43040, temp1);
                await Task.Delay(500);
                // Uses the same argument registers and delay as ExportFile; only the command code,
                // 24, differs.
                await WriteMultipleRegisters(43000, 24);
                result = RT1xxCalResult.Success;
            }
            catch (Exception ex)
            {
                result = RT1xxCalResult.ServerDeviceFailure;
                LogUtil.Info(ex.ToString());
            }
            return result;
        }
        public async Task<RT1xxCalResult> ExportFile_PC(UInt32 Num)
        {
            var result = RT1xxCalResult.None;
            try
            {

                //Server端先识别数据再返回数据
                byte[] value = BitConverter.GetBytes(Num);
                // Same byte rebuild and word split as ExportMultipleFile; only the command code,
                // 6, differs.
                UInt32 temp = 0;
                temp += ((UInt32)value[3] << 24);
                temp += ((UInt32)value[2] << 16);
                temp += ((UInt32)value[1] << 8);
                temp += value[0];
                // 先调整地位
                ushort regValue1 = (ushort)(temp & 0xffff);
                // 再调整高位
                ushort regValue2 = (ushort)(temp >> 16 & 0xffff);
                ushort[] temp1 = new ushort[] { regValue1, regValue2 };
                await WriteMultipleRegisters(43040, temp1);
                await Task.Delay(500);
                await WriteMultipleRegisters(43000, 6);
                result = RT1xxCalResult.Success;
            }
            catch (Exception ex)
            {
                result = RT1xxCalResult.ServerDeviceFailure;
                LogUtil.Info(ex.ToString());
            }
            return result;
        }
        public async Task<string> ReadVersion()
        {
            string result = "";
            try
            {
                //解析出当前探头的固件版本
                ushort[] res_v = await ReadMultipleRegisters(41030, 8);
                // Eight registers give 16 characters, low byte before high byte within each
                // register. For example, a register holding 0x4241 gives 'A' then 'B'.
                char[] charArray = new char[res_v.Length * 2];
                //每2个字节倒过来读。key是utf-8格式
                for (int i = 0; i < res_v.Length; i++)
                {
                    charArray[i * 2] = (char)(res_v[i] & 0xff);
                    charArray[i * 2 + 1] = (char)((res_v[i] >> 8) & 0xff);
                }
                // Every NUL is removed wherever it occurs, so zero padding does not show up in the
                // returned text. On failure the caller gets "error" rather than an empty string.
                result = new string(charArray).Replace("\0","");
            }
            catch (Exception ex)
            {
                result = "error";
                LogUtil.Info(ex.ToString());
            }
            return result;
        }


        public async Task<RT1xxCalResult> ReceivedLiveCCDCommand()
        {
            var result = RT1xxCalResult.None;
            try
            {
                // Sends command 12, then runs the standard 30-poll wait on 41001. The polled
                // status is the return value.
                await WriteMultipleRegisters(43000, 12);
                //Server端先识别数据再返回数据
                for (int i = 0; i < 30; i++)
                {
                    await Task.Delay(1000);
                    ushort[] res = await ReadMultipleRegisters(41001, 1);

                    if (res[0] != 0)
                    {
                        result = (RT1xxCalResult)res[0];
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                result = RT1xxCalResult.ServerDeviceFailure;
                LogUtil.Info(ex.ToString());
            }
            return result;
        }
        public async Task<RT1xxCalResult> ReceivedAirCCDCommand()
        {
            var result = RT1xxCalResult.None;
            try
            {
                // Same as ReceivedLiveCCDCommand but with command 14.
                await WriteMultipleRegisters(43000, 14);
                //Server端先识别数据再返回数据
                for (int i = 0; i < 30; i++)
                {
                    await Task.Delay(1000);
                    ushort[] res = await ReadMultipleRegisters(41001, 1);

                    if (res[0] != 0)
                    {
                        result = (RT1xxCalResult)res[0];
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                result = RT1xxCalResult.ServerDeviceFailure;
                LogUtil.Info(ex.ToString());
            }
            return result;
        }


        // CCD数据导出
        public async Task<ushort[]> ExportCCDFile()
        {
            // Reads in chunks of at most 100 registers, calling base.ReadHoldingRegisters directly
            // with this.SlaveAddress. The banks at 47000, 48000, 49000 and 50000 each give 5 × 100
            // + 12 = 512 registers, and the bank at 51000 gives 4 × 100 + 52 = 452. The array
            // therefore holds 2500 values in read order. There is no catch, so a failed read
            // throws to the caller and the data read so far is lost.
            List<ushort> CCDdata = new List<ushort>();
            CCDdata.AddRange(await base.ReadHoldingRegisters(this.SlaveAddress, 47000, 100));
            CCDdata.AddRange(await base.ReadHoldingRegisters(this.SlaveAddress, 47100, 100));
            CCDdata.AddRange(await base.ReadHoldingRegisters(this.SlaveAddress, 47200, 100));
            CCDdata.AddRange(await base.ReadHoldingRegisters(this.SlaveAddress, 47300, 100));
            CCDdata.AddRange(await base.ReadHoldingRegisters(this.SlaveAddress, 47400, 100));
            CCDdata.AddRange(await base.ReadHoldingRegisters(this.SlaveAddress, 47500, 12));

            CCDdata.AddRange(await base.ReadHoldingRegisters(this.SlaveAddress, 48000, 100));
            CCDdata.AddRange(await base.ReadHoldingRegisters(this.SlaveAddress, 48100, 100));
            CCDdata.AddRange(await base.ReadHoldingRegisters(this.SlaveAddress, 48200, 100));
            CCDdata.AddRange(await base.ReadHoldingRegisters(this.SlaveAddress, 48300, 100));
            CCDdata.AddRange(await base.ReadHoldingRegisters(this.SlaveAddress, 48400, 100));
            CCDdata.AddRange(await base.ReadHoldingRegisters(this.SlaveAddress, 48500, 12));

            CCDdata.AddRange(await base.ReadHoldingRegisters(this.SlaveAddress, 49000, 100));
            CCDdata.AddRange(await base.ReadHoldingRegisters(this.SlaveAddress, 49100, 100));
            CCDdata.AddRange(await base.ReadHoldingRegisters(this.SlaveAddress, 49200, 100));
            CCDdata.AddRange(await base.ReadHoldingRegisters(this.SlaveAddress, 49300, 100));
            CCDdata.AddRange(await base.ReadHoldingRegisters(this.SlaveAddress, 49400, 100));
            CCDdata.AddRange(await base.ReadHoldingRegisters(this.SlaveAddress, 49500, 12));

            CCDdata.AddRange(await base.ReadHoldingRegisters(this.SlaveAddress, 50000, 100));
            CCDdata.AddRange(await base.ReadHoldingRegisters(this.SlaveAddress, 50100, 100));
            CCDdata.AddRange(await base.ReadHoldingRegisters(this.SlaveAddress, 50200, 100));
            CCDdata.AddRange(await base.ReadHoldingRegisters(this.SlaveAddress, 50300, 100));
            CCDdata.AddRange(await base.ReadHoldingRegisters(this.SlaveAddress, 50400, 100));
            CCDdata.AddRange(await base.ReadHoldingRegisters(this.SlaveAddress, 50500, 12));

            CCDdata.AddRange(await base.ReadHoldingRegisters(this.SlaveAddress, 51000, 100));
            CCDdata.AddRange(await base.ReadHoldingRegisters(this.SlaveAddress, 51100, 100));
            CCDdata.AddRange(await base.ReadHoldingRegisters(this.SlaveAddress, 51200, 100));
            CCDdata.AddRange(await base.ReadHoldingRegisters(this.SlaveAddress, 51300, 100));
            CCDdata.AddRange(await base.ReadHoldingRegisters(this.SlaveAddress, 51400, 52));

            return CCDdata.ToArray();
        }
        public async Task<ushort[]> ExportRT200CCDFile()
        {
            // Starts with the same 2500 registers as ExportCCDFile, read in the same order and
            // with the same exception behaviour.
            List<ushort> CCDdata = new List<ushort>();
            CCDdata.AddRange(await base.ReadHoldingRegisters(this.SlaveAddress, 47000, 100));
            CCDdata.AddRange(await base.ReadHoldingRegisters(this.SlaveAddress, 47100, 100));
            CCDdata.AddRange(await base.ReadHoldingRegisters(this.SlaveAddress, 47200, 100));
            CCDdata.AddRange(await base.ReadHoldingRegisters(this.SlaveAddress, 47300, 100));
            CCDdata.AddRange(await base.ReadHoldingRegisters(this.SlaveAddress, 47400, 100));
            CCDdata.AddRange(await base.ReadHoldingRegisters(this.SlaveAddress, 47500, 12));

            CCDdata.AddRange(await base.ReadHoldingRegisters(this.SlaveAddress, 48000, 100));
            CCDdata.AddRange(await base.ReadHoldingRegisters(this.SlaveAddress, 48100, 100));
            CCDdata.AddRange(await base.ReadHoldingRegisters(this.SlaveAddress, 48200, 100));
            CCDdata.AddRange(await base.ReadHoldingRegisters(this.SlaveAddress, 48300, 100));
            CCDdata.AddRange(await base.ReadHoldingRegisters(this.SlaveAddress, 48400, 100));
            CCDdata.AddRange(await base.ReadHoldingRegisters(this.SlaveAddress, 48500, 12));

            CCDdata.AddRange(await base.ReadHoldingRegisters(this.SlaveAddress, 49000, 100));
            CCDdata.AddRange(await base.ReadHoldingRegisters(this.SlaveAddress, 49100, 100));
            CCDdata.AddRange(await base.ReadHoldingRegisters(this.SlaveAddress, 49200, 100));
            CCDdata.AddRange(await base.ReadHoldingRegisters(this.SlaveAddress, 49300, 100));
            CCDdata.AddRange(await base.ReadHoldingRegisters(this.SlaveAddress, 49400, 100));
            CCDdata.AddRange(await base.ReadHoldingRegisters(this.SlaveAddress, 49500, 12));

            CCDdata.AddRange(await base.ReadHoldingRegisters(this.SlaveAddress, 50000, 100));
            CCDdata.AddRange(await base.ReadHoldingRegisters(this.SlaveAddress, 50100, 100));
            CCDdata.AddRange(await base.ReadHoldingRegisters(this.SlaveAddress, 50200, 100));
            CCDdata.AddRange(await base.ReadHoldingRegisters(this.SlaveAddress, 50300, 100));
            CCDdata.AddRange(await base.ReadHoldingRegisters(this.SlaveAddress, 50400, 100));
            CCDdata.AddRange(await base.ReadHoldingRegisters(this.SlaveAddress, 50500, 12));

            CCDdata.AddRange(await base.ReadHoldingRegisters(this.SlaveAddress, 51000, 100));
            CCDdata.AddRange(await base.ReadHoldingRegisters(this.SlaveAddress, 51100, 100));
            CCDdata.AddRange(await base.ReadHoldingRegisters(this.SlaveAddress, 51200, 100));
            CCDdata.AddRange(await base.ReadHoldingRegisters(this.SlaveAddress, 51300, 100));
            CCDdata.AddRange(await base.ReadHoldingRegisters(this.SlaveAddress, 51400, 52));

            // Appends 512 registers from 53000, 512 from 54000 and 124 (100 + 24) from 55000, for
            // 3648 values in all. The 52000 range is not read.
            CCDdata.AddRange(await base.ReadHoldingRegisters(this.SlaveAddress, 53000, 100));
            CCDdata.AddRange(await base.ReadHoldingRegisters(this.SlaveAddress, 53100, 100));
            CCDdata.AddRange(await base.ReadHoldingRegisters(this.SlaveAddress, 53200, 100));
            CCDdata.AddRange(await base.ReadHoldingRegisters(this.SlaveAddress, 53300, 100));
            CCDdata.AddRange(await base.ReadHoldingRegisters(this.SlaveAddress, 53400, 100));
            CCDdata.AddRange(await base.ReadHoldingRegisters(this.SlaveAddress, 53500, 12));

            CCDdata.AddRange(await base.ReadHoldingRegisters(this.SlaveAddress, 54000, 100));
            CCDdata.AddRange(await base.ReadHoldingRegisters(this.SlaveAddress, 54100, 100));
            CCDdata.AddRange(await base.ReadHoldingRegisters(this.SlaveAddress, 54200, 100));
            CCDdata.AddRange(await base.ReadHoldingRegisters(this.SlaveAddress, 54300, 100));
            CCDdata.AddRange(await base.ReadHoldingRegisters(this.SlaveAddress, 54400, 100));
            CCDdata.AddRange(await base.ReadHoldingRegisters(this.SlaveAddress, 54500, 12));

            CCDdata.AddRange(await base.ReadHoldingRegisters(this.SlaveAddress, 55000, 100));
            CCDdata.AddRange(await base.ReadHoldingRegisters(this.SlaveAddress, 55100, 24));

            return CCDdata.ToArray();
        }
    }
}
