/*
 * Runs calibration, analog-output setup, factory restore and reading decoding for ST765 probes
 * over Modbus RTU, on top of the shared probe master base class. Each calibration method writes a
 * command code to register 44000, sometimes after writing a sample value first. It then polls
 * register 44001 once a second, up to five times, and returns the first value other than 1 as an
 * ST765CalResult. The productid field inherited from the base picks the register addresses and
 * command codes, so the Probe_ST765_CL variant and the other variants share one code path. The
 * getter overrides report where readings and calibration values live, and ParseReading turns the
 * raw register words into named values.
 */
using Modbus.Device;
using Modbus.IO;
using Modbus.Message;
using Modbus.Utility;
using System;
using System.Threading.Tasks;
using torsaTix.Model;

namespace torsaTix.Modbus
{
    //
    // 摘要:
    //     Modbus RTU master device.
    public class ST765ModbusRtuMaster : ProbeModbusMaster
    {
        //
        // 摘要:
        //     Prepare for 余氯 zero calibration
        // 返回结果:
        //     Task
        public async Task<ST765CalResult> CL_ZeroCalibrate()
        {
            // Any exception from the writes or reads is logged and turned into 0xFFFD, so callers
            // get a result code instead of a thrown error. Running out of polls gives 0xFFFE
            // instead.
            try
            {
                // The command code is 1 by default, and the Probe_ST765_CL variant uses 13 for the
                // same step.
                ushort cal_val = (ushort)(1);
                if(productid == ProductId.Probe_ST765_CL)
                {
                    cal_val = (ushort)(13);
                }

                await this.WriteMultipleRegisters(44000, cal_val);
                // The delay comes before every read, so the first check is made after about one
                // second and the last after about five. A value of 1 keeps the loop going, and any
                // other value is returned at once.
                for (int i = 0; i < 5; i++)
                {
                    await Task.Delay(1000);
                    ushort[] result = await this.ReadMultipleRegisters(44001, 1);
                    if (result[0] != 1)
                    {
                        return (ST765CalResult)result[0];
                    }
                }
                // This line is reached only when all five reads returned 1.
                return (ST765CalResult)0xFFFE;
            }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
                return (ST765CalResult)0xFFFD;
            }
        }

        //
        // 摘要:
        //     Prepare for 余氯 slope calibration
        // 返回结果:
        //     Task
        public async Task<ST765CalResult> CL_SlpoeCalibrate(float sample)
        {
            try
            {
                // The sample goes to 44028 with command 2, or to 45036 with command 14 on
                // Probe_ST765_CL. These pairs match GetConcentrationReg and GetSlopeCalCommand.
                ushort AddrReg = 44028;
                ushort cal_val = 2;
                if (productid == ProductId.Probe_ST765_CL)
                {
                    AddrReg = 45036;
                    cal_val = 14;
                }
                // The sample value is written before the command code. If the sample write throws,
                // no command is sent and 0xFFFD is returned.
                await this.WriteMultipleRegisters(AddrReg, sample);
                await this.WriteMultipleRegisters(44000, cal_val);
                for (int i = 0; i < 5; i++)
                {
                    await Task.Delay(1000);
                    ushort[] result = await this.ReadMultipleRegisters(44001, 1);
                    if (result[0] != 1)
                    {
                        return (ST765CalResult)result[0];
                    }
                }
                return (ST765CalResult)0xFFFE;
            }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
                return (ST765CalResult)0xFFFD;
            }
        }

        //
        // 摘要:
        //     Prepare for 二氧化氯 zero calibration
        // 返回结果:
        //     Task
        public async Task<ST765CalResult> Sul_ZeroCalibrate()
        {
            try
            {
                // The zero step for this channel uses the fixed code 15 and does not check the
                // product.
                await this.WriteMultipleRegisters(44000, (ushort)15);
                for (int i = 0; i < 5; i++)
                {
                    await Task.Delay(1000);
                    ushort[] result = await this.ReadMultipleRegisters(44001, 1);
                    if (result[0] != 1)
                    {
                        return (ST765CalResult)result[0];
                    }
                }
                return (ST765CalResult)0xFFFE;

            }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
                return (ST765CalResult)0xFFFD;
            }
        }

        //
        // 摘要:
        //     Prepare for 二氧化氯 slope calibration
        // 返回结果:
        //     Task
        public async Task<ST765CalResult> Sul_SlpoeCalibrate(float sample)
        {
            try
            {
                // The sample goes to the fixed register 45042 and command 16 follows, with no
                // product check.
                await this.WriteMultipleRegisters((ushort)45042, sample);
                await this.WriteMultipleRegisters(44000, (ushort)(16));
                for (int i = 0; i < 5; i++)
                {
                    await Task.Delay(1000);
                    ushort[] result = await this.ReadMultipleRegisters(44001, 1);
                    if (result[0] != 1)
                    {
                        return (ST765CalResult)result[0];
                    }
                }
                return (ST765CalResult)0xFFFE;

            }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
                return (ST765CalResult)0xFFFD;
            }
        }

        //
        // 摘要:
        //     Prepare for pH7 calibration
        // 返回结果:
        //     Task
        public async Task<ST765CalResult> pH_7Calibrate()
        {
            try
            {
                // The pH 7 step writes no sample, only command 3.
                await this.WriteMultipleRegisters(44000, (ushort)3);
                for (int i = 0; i < 5; i++)
                {
                    await Task.Delay(1000);
                    ushort[] result = await this.ReadMultipleRegisters(44001, 1);
                    if (result[0] != 1)
                    {
                        return (ST765CalResult)result[0];
                    }
                }
                return (ST765CalResult)0xFFFE;

            }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
                return (ST765CalResult)0xFFFD;
            }
        }

        //
        // 摘要:
        //     Prepare for 酸性 calibration
        // 返回结果:
        //     Task
        public async Task<ST765CalResult> pH_AcidCalibrate(float sample)
        {
            try
            {
                // Probe_ST765_CL takes the acid sample at 44018. Other products write it to 44028,
                // the same register the slope and alkaline samples use.
                ushort AddrReg = 44028;
                if (productid == ProductId.Probe_ST765_CL)
                {
                    AddrReg = 44018;
                }
                await this.WriteMultipleRegisters(AddrReg, sample);
                await this.WriteMultipleRegisters(44000, (ushort)4);
                for (int i = 0; i < 5; i++)
                {
                    await Task.Delay(1000);
                    ushort[] result = await this.ReadMultipleRegisters(44001, 1);
                    if (result[0] != 1)
                    {
                        return (ST765CalResult)result[0];
                    }
                }
                return (ST765CalResult)0xFFFE;

            }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
                return (ST765CalResult)0xFFFD;
            }
        }

        //
        // 摘要:
        //     Prepare for 碱性 calibration
        // 返回结果:
        //     Task
        public async Task<ST765CalResult> pH_AlkalineCalibrate(float sample)
        {
            try
            {
                // The alkaline sample always goes to 44028, whatever the product, before command
                // 5.
                await this.WriteMultipleRegisters(44028, sample);
                await this.WriteMultipleRegisters(44000, (ushort)5);
                for (int i = 0; i < 5; i++)
                {
                    await Task.Delay(1000);
                    ushort[] result = await this.ReadMultipleRegisters(44001, 1);
                    if (result[0] != 1)
                    {
                        return (ST765CalResult)result[0];
                    }
                }
                return (ST765CalResult)0xFFFE;
            }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
                return (ST765CalResult)0xFFFD;
            }
        }

        //
        // 摘要:
        //     余氯 param:
        //     data:
        public async Task<bool> CL_Set4To20mAValue(float data)
        {
            try
            {
                // The value goes to 43033, or to 43025 on Probe_ST765_CL, and then code 5 is
                // written to register 43035. The method returns true once both writes finish, and
                // nothing is read back to confirm.
                ushort AddrReg = 43033;
                if (productid == ProductId.Probe_ST765_CL)
                {
                    AddrReg = 43025;
                }

                await this.WriteMultipleRegisters(AddrReg, data);
                await this.WriteMultipleRegisters(43035, (ushort)5);
                return true;
            }
            catch(Exception ex)
            {
                LogUtil.Info(ex.ToString());
                return false;
            }
        }
        //
        // 摘要:
        //     二氧化氯 param:
        //     data:
        public async Task<bool> Sul_Set4To20mAValue(float data)
        {
            try
            {
                // This is the same 43035 code 5 sequence as CL_Set4To20mAValue, but the value goes
                // to the fixed register 43027.
                await this.WriteMultipleRegisters(43027, data);
                await this.WriteMultipleRegisters(43035, (ushort)5);
                return true;
            }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
                return false;
            }
        }
        //
        // 摘要:
        //     Restore the factory parameter
        // 返回结果:
        //     Task
        public async Task<ST765CalResult> RestoreFactoryParameter()
        {
            ST765CalResult result;
            try
            {
                // Factory restore writes code 7 to the 43035 register. It then makes one read of
                // 44001 after 100 ms instead of the five-try loop, so whatever value is there,
                // including 1, is returned.
                await this.WriteMultipleRegisters(43035, (ushort)7);
                await Task.Delay(100);
                ushort[] res = await this.ReadMultipleRegisters(44001, 1);
                result = (ST765CalResult)res[0];
            }
            catch (Exception ex)
            {
                // Only the exception message is logged here, while the calibration methods log the
                // full exception text.
                LogUtil.Info(ex.Message);
                return (ST765CalResult)0xFFFD;
            }
            return result;
        }

        //
        // 摘要:
        //     Initializes a new instance of the torsaTix.Modbus.ST765ModbusRtuMaster class.
        //
        // 参数:
        //   id:
        //     产品ID
        //
        //   streamResource:
        //
        //   slaveAddress:
        //     从机地址
        public ST765ModbusRtuMaster(ProductId id, IStreamResource streamResource, byte slaveAddress, string mac) : base(id, streamResource, slaveAddress, mac)
        {
        }

        /// <summary>
        /// This reads one word from 41000 with no exception handling, so a failed read propagates
        /// to the caller.
        /// </summary>
        public async Task<ushort> GetworkMode()
        {
            ushort[] res = await this.ReadMultipleRegisters(41000, 1);
            return res[0];
        }

        /// <summary>
        /// Probe_ST765_CL reads 32 words from the reading register and other products read 8.
        /// ParseReading indexes res according to the same product split.
        /// </summary>
        public override ushort GetReadingLength()
        {
            if (productid == ProductId.Probe_ST765_CL)
				return 32;
			return 8;
		}

		public override ushort GetReadingReg()
		{
            return 46002;
		}

        public override ushort GetReading1Length()
        {
            return 1;
        }

        public override ushort GetReading1Reg()
        {
            // 41000 is also the register GetworkMode reads.
            return 41000;
        }

        // Command, result and slope-sample registers as CL_SlpoeCalibrate uses them.
        public override ushort GetCalCmdReg() => 44000;

        public override ushort GetResultReg() => 44001;

        public override ushort GetConcentrationReg() => (ushort)(productid == ProductId.Probe_ST765_CL ? 45036 : 44028);

        /// <summary>
        /// The param argument is ignored, and the code depends only on productid.
        /// </summary>
        public override ushort GetSlopeCalCommand(string param = null) => (ushort)(productid == ProductId.Probe_ST765_CL ? 14 : 2);

		/// <summary>
		/// Each float is built from two adjacent words with ModbusUtility.GetSingle, which takes
		/// the higher index as the high-order word. For example, CL_ppm on Probe_ST765_CL uses
		/// res[23] as the high word and res[22] as the low word. Reading mirrors CL_ppm in both
		/// layouts.
		/// </summary>
		public override ProbeReading ParseReading(ushort[] res)
        {
            ProbeReading reading = new ProbeReading(productid);
            if (productid == ProductId.Probe_ST765_CL)
            {
                // In the Probe_ST765_CL layout, pH is at offsets 0–1, temperature at 2–3, CL_ppm
                // at 22–23 and Sulfite at 28–29, and the work mode is the raw word at 32.
                reading.Data["CL_ppm"] = ModbusUtility.GetSingle(res[23], res[22]);
                reading.Data["Sulfite"] = ModbusUtility.GetSingle(res[29], res[28]);
                reading.Data["pH"] = ModbusUtility.GetSingle(res[1], res[0]);
                reading.Data["Temperature"] = ModbusUtility.GetSingle(res[3], res[2]);
                reading.Reading = reading.Data["CL_ppm"];
                reading.WorkMode = res[32];
            }
            else
            {
                // In the layout for other products, CL_ppm is at 0–1, pH at 4–5, temperature at
                // 6–7 and the work mode at 8. No Sulfite key is set for these products.
                reading.Data["CL_ppm"] = ModbusUtility.GetSingle(res[1], res[0]);
                reading.Data["pH"] = ModbusUtility.GetSingle(res[5], res[4]);
                reading.Data["Temperature"] = ModbusUtility.GetSingle(res[7], res[6]);
                reading.Reading = reading.Data["CL_ppm"];
                reading.WorkMode = res[8];
            }
            return reading;
        }
	}
}
