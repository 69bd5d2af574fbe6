/*
 * Drives ST500-series probes over a Modbus link. It picks per-product register addresses and
 * command codes for the generic reading and calibration routines of the ProbeModbusMaster base,
 * and adds product-specific operations: local zero and slope calibration, factory reset,
 * current-output span, and parameter and system block reads. Each method branches on the productid
 * field from the base. Addresses come from the static registers below, from
 * ProductConfig.ProductConfigs when the product is listed there, or from literals inside a branch.
 * For ST525 products the local zero calibration stores a four-register block at 0x03F8, and
 * SlopCalibrateAsync later reads that block back as its reference set.
 */
using Modbus.Utility;
using System;

using System.Threading.Tasks;
using torsaTix.Model;
using torsaTix.Tcp;
using torsaTix.Mldp;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using Plugin.BLE.Abstractions;
using Acr.UserDialogs;
using Modbus.IO;
using System.Reactive.Subjects;

namespace torsaTix.Modbus
{
    public class ST500ModbusBleMaster : ProbeModbusMaster
    {
        public ST500ModbusBleMaster(ProductId id, IStreamResource streamResource, byte slaveAddress,string mac) 
            : base(id, streamResource, slaveAddress,mac)
        {
        }

        /// <summary>
        /// These addresses are used when a product has no specific branch and no ProductConfig
        /// entry. The trailing numbers are the decimal forms, and those in brackets are block
        /// lengths.
        /// </summary>
        private static ushort ConcentrationReg = 0x401;//1025
        private static ushort _concentrationRegSt731 = 0x3F9;// 1009 
        private static ushort CalReg = 0x400;//1024
        private static ushort ResultReg = 0x406;//1030
        /// <summary>
        /// Start of the 22-register system block read by Request500SystemAsync.
        /// </summary>
        public static ushort SysReg = 0x407; //1031 (22)
        /// <summary>
        /// Set20mASpanAsync writes 2 here after changing the span. RestoreFactoryParameter writes
        /// the same address 0x0413 as a literal.
        /// </summary>
        public static ushort ResetReg = 0x0413; //1043 (1)
        /// <summary>
        /// Start of the 32-register block read by RequestPtsaParameterAsync. The ST525 slope
        /// calibration also writes its new slope as a float at this address.
        /// </summary>
        public static ushort PtsaReg = 0x3E7;// 999 (32)
        private static ushort mARange = 0x03F7;// 1015

        /// <summary>
        /// The checks run in a fixed order: the ST731 family, then ST532, then any ProductConfig
        /// entry, then the 0x401 default. A product matched by an earlier branch never reaches its
        /// ProductConfig entry.
        /// </summary>
        public override ushort GetConcentrationReg()
        {
            if (productid == ProductId.ST731_XDO||
                productid == ProductId.ST731_XPH_P||
                productid == ProductId.ST731_XPH_W||
                productid == ProductId.ST731_XPH_FDA||
                productid == ProductId.ST731_XCL)
            {
                return _concentrationRegSt731;
            }
            else if (productid == ProductId.ST532)
            {
                return 0x04_19;
            }
            else if (ProductConfig.ProductConfigs.ContainsKey(productid))
            {
                return (ushort)ProductConfig.ProductConfigs[productid].CalConcentrationReg;
            }
            else
            {
                return ConcentrationReg;
            }
        }

        /// <summary>
        /// Uses the ProductConfig command register when the product is configured, otherwise 0x400.
        /// </summary>
        public override ushort GetCalCmdReg()
        {
            if (ProductConfig.ProductConfigs.ContainsKey(productid))
            {
                return (ushort)ProductConfig.ProductConfigs[productid].CalCommandReg;
            }
            else
            {
                return CalReg;
            }
        }

        /// <summary>
        /// 仅斜率：ST532为3，'低位'写入3；'中位'写入5；'高位'写入6
        /// 仅斜率：其余为3
        /// </summary>
        /// <param name="param">校准点</param>
        /// <returns></returns>
        public override ushort GetSlopeCalCommand(string param = null)
        {
            // For example, ST532 with "Mid" returns 5. Any other text, including null, falls
            // through to 3, the same as for every other product.
            if (productid == ProductId.ST532)
            {
                if (param == "Low") return 0x3;
                if (param == "Mid") return 0x5;
                if (param == "High") return 0x6;
            }
            return 0x3;
        }

        public override ushort GetResultReg()
        {
            return ResultReg;
        }

        public override ushort GetReadingReg()
        {
            // ST532 and ST531 read from 0x03F3, ST525_NG and NH read from 0xB3B0, and all others
            // read from 0x03ED. GetReadingLength reports 2 registers for each of them.
            if (productid == ProductId.ST532 ||
                productid == ProductId.ST531)
                return 0x03F3;  //pH mv
            if (productid == ProductId.ST525_NG || productid== ProductId.ST525_NH)
                return 0xB3B0;
            return 0x03ED;
        }

        public override ushort GetReadingLength()
        {
            return 2;
        }


        /// <summary>
        /// The ST525 family uses the register-level routine below. Other products go to the base
        /// CalibrateAsync with command 4.
        /// </summary>
        public Task<CalibrationResult> ZeroCalibrateAsync()
        {
            if(productid.IsSt525X()) return LocalZeroCalibrateAsync();
            return CalibrateAsync(0x4);
        }
        protected async Task<CalibrationResult> LocalZeroCalibrateAsync()
        {
            // Waits one second before any register access.
            await Task.Delay(1000);
            CalibrationResult res = CalibrationResult.Fail();
            try
            {
                // ST525_NG and NH write command 3 to 0xA7CD, then poll 0xBBA2 up to 30 times with
                // no pause between reads. The first value of zero or less counts as success. If
                // none appears, res is still Fail when the loop ends.
                if (productid == ProductId.ST525_NG || productid == ProductId.ST525_NH)
                {
                    await WriteMultipleRegisters(0xa7cd, 3);// 3 ：485 4：寄存器
                    for (int i = 0; i < 30; i++)
                    {
                        int v= await ReadSingleRegister(0xBBA2);
                        if (v <= 0)
                        {
                            return CalibrationResult.Success();
                        }
                    }
                }
                else
                {
                    // Copies the four registers at 0x03FC onto 0x03F8. This saves the current
                    // values as the reference set that the slope calibration divides by.
                    var c = await ReadMultipleRegisters(0x03fc, 4);
                    await WriteMultipleRegisters(0x3F8, c);
                    res = CalibrationResult.Success();
                }

                    
            }
            catch (Exception e)
            {
                // Any exception from the reads or writes turns into a failed result.
                return CalibrationResult.Fail();
            }
            return res;
        }

        public override async Task<CalibrationResult> SlopCalibrateAsync(float sampleConc, string param)
        {
            // Only the ST525 family uses the formula below. Other products go to the base routine.
            if(!productid.IsSt525X()) return await base.SlopCalibrateAsync(sampleConc, param);

            bool timedout = false;
            try
            {
                var x = await ReadMultipleRegisters(0x03fc, 4);
                float t365 = x[0];
                float s365 = x[1];
                float t420 = x[2];
                float s420 = x[3];

                var y = await ReadMultipleRegisters(0x03F8, 4);
                float t365Di = y[0];
                float s365Di = y[1];
                float t420Di = y[2];
                float s420Di = y[3];

                var z = await ReadMultipleFloats(0x03e9, 2);
                float t = z[0];
                float u = z[1];

                // The four current values are divided by their stored references, and t and u are
                // floats read from 0x03E9. For example, take sampleConc 2, every ratio 1 except
                // s365/s365Di = 2, and t = u = 0.5. The numerator is 2 × (1 + 0.5 + 0.5) = 4 and
                // the denominator is 2 − 1 = 1, so the new slope is 4. It is written as a float to
                // 0x3E7.
                double newSlop = (sampleConc * (t365 / t365Di + t * s420 / s420Di + u * (t420 / t420Di) / (s420 / s420Di))) / ((s365 / s365Di) - 1d);
                await WriteMultipleRegisters(0x3e7, (float)newSlop);
            }
            catch (TaskCanceledException)
            {
                // A timeout is not logged, but it still returns Fail.
                timedout = true;
            }
            catch (Exception e)
            {
                LogUtil.Info(e.ToString());
                return CalibrationResult.Fail();
            }

            if (timedout) return CalibrationResult.Fail();

            return CalibrationResult.Success();
        }

        ///<summary>
        /// 恢复出厂设置
        /// </summary>
        public async Task<ST500CalibrationResult> RestoreFactoryParameter()
        {
            try
            {
                // Writes 0x10 to the reset register and waits two seconds so the probe can finish
                // before the status is read.
                await WriteMultipleRegisters(0x0413, 0x10);
                
                await Task.Delay(2000);

                // The status register depends on the product: 0x041E for the listed ST525
                // variants, 0x0406 for ST500_LDO_SIM and 0xA02E for all others. The raw value is
                // cast straight to ST500CalibrationResult.
                if (productid==ProductId.ST525_NE || productid == ProductId.ST525_NF || productid == ProductId.ST525_NI||productid==ProductId.ST525_NJ
                    || productid== ProductId.ST525_MG || productid == ProductId.ST525_MF)
                {
                    var x = await ReadMultipleRegisters(0x041E, 1);
                        return (ST500CalibrationResult)x[0];
                }
                else if (productid == ProductId.ST500_LDO_SIM)
                {
                    var x = await ReadMultipleRegisters(0x0406, 1);
                    return (ST500CalibrationResult)x[0];
                }
                else
                {
                    var x1 = await ReadMultipleRegisters(0xA02E, 1);
                    return (ST500CalibrationResult)x1[0];
                }
            }
            catch (Exception e)
            {
                LogUtil.Info(e.Message);
            }
            // Reached only when an exception was caught.
            return ST500CalibrationResult.ST500_CAL_FAIL;
        }

        public async Task<bool> Set20mASpanAsync(ushort span)
        {
            try
            {
                // Writes the span to 0x03F7, waits one second, then writes 2 to the reset
                // register. Any exception returns false.
                await WriteMultipleRegisters(mARange, span);
                await Task.Delay(1000);
                await WriteMultipleRegisters(ResetReg, 2);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        public async Task<ST500PtsaParameter> RequestPtsaParameterAsync()
        {
            ST500PtsaParameter parameter = null;

            try
            {
                // The read layout depends on the product. ST525_ND and ST525_NG/NH read a float
                // from 0xB3B2 plus 12 or 22 registers and use different parsers. Other products
                // read the 32-register block at PtsaReg.
                if (productid == ProductId.ST525_ND)
                {
                    var x = await ReadSingleFloat(0xB3B2);
                    var y = await ReadMultipleRegisters(0xBB8A, 12); //48010

                    // The parser runs only when the exact register count came back. Otherwise
                    // parameter stays null.
                    if (y != null && y.Length == 12)
                    {
                        parameter = new ST500PtsaParameter();
                        parameter.Parse(x, y);
                    }
                }
                else if(productid == ProductId.ST525_NG || productid == ProductId.ST525_NH)
                {
                    var x = await ReadSingleFloat(0xB3B2);
                    var y = await ReadMultipleRegisters(0xBB84, 22); //48004

                    if (y != null && y.Length == 22)
                    {
                        parameter = new ST500PtsaParameter();
                        parameter.ST525HRParse(x, y);
                    }
                }
                else if (productid == ProductId.ST731_XDI || productid == ProductId.ST731_XDO || productid == ProductId.ST525_NA)
                {
                    var y = await ReadHoldingRegistersAsync(SlaveAddress, PtsaReg, 32); //999 (32)

                    if (y != null && y.Length == 32)
                    {
                        parameter = new ST500PtsaParameter();
                        parameter.Parse(y);
                    }

                    // For ST731_XDI, XDO and ST525_NA, the slope is set from the float read at
                    // 0x3E7, the first address of the block just parsed.
                    var s = await ReadSingleFloat(0x3e7); //999 斜率
                    parameter.slope = s;
                }
                else
                {
                    var y = await ReadHoldingRegistersAsync(SlaveAddress, PtsaReg, 32); //999 (32)

                    if (y != null && y.Length == 32)
                    {
                        parameter = new ST500PtsaParameter();
                        parameter.Parse(y);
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
            // Null on timeout, on any exception or on a short read.
            return parameter;
        }

        public async Task<ST500System> Request500SystemAsync()
        {
            ST500System system = null;
            try
            {
                var x = await ReadHoldingRegistersAsync(SlaveAddress, SysReg, 22); //SysReg (22)
                // Parses only when all 22 registers came back. Otherwise it returns null, and it
                // also returns null on timeout or error.
                if (x.Length == 22)
                {
                    system = new ST500System();
                    system.Parse(x);
                }
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception e)
            {
                LogUtil.Info(e.ToString());
            }

            return system;
        }
    }
}
