/*
 * Drives an ST772 probe over Modbus. It supplies the register addresses that the ProbeModbusMaster
 * base needs and decodes the 33-register reading block into named values. The calibration and
 * setup methods share one pattern: write any parameter registers, write a command code to register
 * 43005, then poll result register 41002 once per second until it becomes nonzero. Every register
 * access goes through the inherited WriteMultipleRegisters and ReadMultipleRegisters. Most of the
 * async methods catch failures, log them and return a failure value instead of throwing.
 */
using System;
using Modbus.Utility;
using System.Threading.Tasks;
using Modbus.IO;
using torsaTix.Model;

namespace torsaTix.Modbus
{
    public class ST772ModbusBleMaster : ProbeModbusMaster
    {
        /// <summary>
        /// Product id kept at construction; ParseReading checks it to decide whether the DO value
        /// is scaled.
        /// </summary>
        ProductId Current;
        public ST772ModbusBleMaster(ProductId id, IStreamResource streamResource, byte slaveAddress, string mac) : base(id, streamResource, slaveAddress, mac)
        {
            Current = id;
        }

        public override ushort GetCalCmdReg()
        {
            return 43005;
        }

        public override ushort GetConcentrationReg() { throw new NotImplementedException(); }

        public override ushort GetReadingLength()
        {
            return 33;
        }
        public override ushort GetReadingReg()
        {
            return 46000;
        }

        public override ushort GetReading1Reg()
        {
            return 44037;
        }
        public override ushort GetReading1Length()
        {
            return 1;
        }

        /// <summary>
        /// Expects res to be the block read from 46000 with at least 32 entries, since index 31 is
        /// the highest one used. Each value spans two registers and is passed with the higher index
        /// first. For example, Temperature comes from res[9] and res[8], the same two words that
        /// ReadDOTemperature fetches from 46008.
        /// </summary>
        public override ProbeReading ParseReading(ushort[] res)
        {
            ProbeReading reading = new ProbeReading(productid);
            reading.Data["RedPhase"] = ModbusUtility.GetSingle(res[1], res[0]);
            reading.Data["BluePhase"] = ModbusUtility.GetSingle(res[3], res[2]);
            reading.Data["Temperature"] = ModbusUtility.GetSingle(res[9], res[8]);
            reading.Data["DOReading"] = ModbusUtility.GetSingle(res[11], res[10]);
            // For a ppb DO product the value is multiplied by 1000 in place, so a raw 0.25 is
            // stored as 250.
            if (Current.IsppbDO())
            {
                reading.Data["DOReading"] *= 1000;
            }
            reading.Data["PresValue"] = ModbusUtility.GetSingle(res[13], res[12]);
           
            reading.Data["PT100res"] = ModbusUtility.GetSingle(res[15], res[14]);
            reading.Data["RedMod"] = ModbusUtility.GetUInt32(res[21], res[20]);
            reading.Data["BlueMod"] = ModbusUtility.GetUInt32(res[23], res[22]);
            reading.Data["POValue"] = ModbusUtility.GetUInt32(res[31], res[30]);

            // Reading is assigned last so it carries the ppb scaling applied above.
            reading.Reading = reading.Data["DOReading"];
            return reading;
        }
        public override ushort GetResultReg()
        {
            return 41002;
        }
        public override ushort GetSlopeCalCommand(string param=null)
        {
            throw new NotImplementedException();
        }
        
        /// <summary>
        /// Writes command 8, then polls the result register up to 30 times at 1 s intervals. The
        /// first nonzero word is cast to ST772CalResult and returned. If the word stays zero for
        /// all 30 polls, the result remains InCalibration; any exception yields CommError.
        /// </summary>
        public async Task<ST772CalResult> DOCalibrateDI()
        {
            ST772CalResult calResult = ST772CalResult.InCalibration;
            try
            {
                await WriteMultipleRegisters(43005, (ushort)8);
                for (int i = 0; i < 30; i++)
                {
                    await Task.Delay(1000);
                    var res = await ReadMultipleRegisters(41002, 1);
                    if (res[0] != 0)
                    {
                        calResult = (ST772CalResult)res[0];
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                calResult = ST772CalResult.CommError;
                LogUtil.Info(e.ToString());
            }
            return calResult;
        }

        public async Task<bool> DOSetHumidityValue(float hum)
        {
            try
            {
                // Returns true only after a 500 ms pause following the write; on an exception it
                // logs and returns false.
                await WriteMultipleRegisters(44027, hum);
                await Task.Delay(500);
            }
            catch(Exception e)
            {
                LogUtil.Info(e.ToString());
                return false;
            }
            return true;
        }

        public async Task<ST772CalResult> DOCalibrateAir()
        {
            ST772CalResult calResult = ST772CalResult.InCalibration;
            try
            {
                // Only for ST772pDO is register 44029 set before the command is issued; other
                // products go straight to command 7.
                if (productid == ProductId.ST772pDO)
                {
                    await WriteMultipleRegisters(44029, 20f);//0-20%
                }
                await WriteMultipleRegisters(43005, (ushort)7);
                for (int i = 0; i < 30; i++)
                {
                    await Task.Delay(1000);
                    var res = await ReadMultipleRegisters(41002, 1);
                    if (res[0] != 0)
                    {
                        calResult = (ST772CalResult)res[0];
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                calResult = ST772CalResult.CommError;
                LogUtil.Info(e.ToString());
            }
            return calResult;
        }

        public async Task<ST772CalResult> DOCalibrateHighRange(float PO2)
        {
            ST772CalResult calResult = ST772CalResult.InCalibration;
            try
            {
                // The PO2 value is written before command 11, so it is already in place when the
                // command is issued.
                await WriteMultipleRegisters(44049, PO2);
                await WriteMultipleRegisters(43005, (ushort)11);
                for (int i = 0; i < 30; i++)
                {
                    await Task.Delay(1000);
                    var res = await ReadMultipleRegisters(41002, 1);
                    if (res[0] != 0)
                    {
                        calResult = (ST772CalResult)res[0];
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                calResult = ST772CalResult.CommError;
                LogUtil.Info(e.ToString());
            }
            return calResult;
        }

        public async Task SetDOErrorAndPO2Error(float v)
        {
            // There is no try/catch here, so a failed write throws to the caller, and a failure on
            // the first write skips the second.
            await WriteMultipleRegisters(43034, v);//DO组
            await WriteMultipleRegisters(44029, v);//PO2组
        }

        public async Task<float> ReadDOTemperature()
        {
            // 46008 and 46012 fall inside the 46000 reading block, matching res[8]/res[9] and
            // res[12]/res[13] in ParseReading. Each read fetches one value without reading all 33
            // registers.
            var res = await ReadMultipleRegisters(46008, 2);
            return ModbusUtility.GetSingle(res[1], res[0]);
        }

        public async Task<float> ReadDOPress()
        {
            var res = await ReadMultipleRegisters(46012, 2);
            return ModbusUtility.GetSingle(res[1], res[0]);
        }

        public async Task<bool> DOSetPOValue(float po)
        {
            try
            {
                await WriteMultipleRegisters(44043, po);
            }
            catch (Exception e)
            {
                LogUtil.Info(e.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same polling flow as DOCalibrateDI, using command 12.
        /// </summary>
        public async Task<ST772CalResult> DOCalibrateSlope()
        {
            ST772CalResult calResult = ST772CalResult.InCalibration;
            try
            {
                await WriteMultipleRegisters(43005, (ushort)12);
                for (int i = 0; i < 30; i++)
                {
                    await Task.Delay(1000);
                    var res = await ReadMultipleRegisters(41002, 1);
                    if (res[0] != 0)
                    {
                        calResult = (ST772CalResult)res[0];
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                calResult = ST772CalResult.CommError;
                LogUtil.Info(e.ToString());
            }
            return calResult;
        }

        public async Task<bool> DOSet4To20mAValue(float data)
        {
            try
            {
                // The value goes to 43006 first, then command 5 goes to 43005. No result register
                // is read, so true means only that both writes completed.
                await WriteMultipleRegisters(43006, data);
                await WriteMultipleRegisters(43005, (ushort)5);
            }
            catch (Exception e)
            {
                LogUtil.Info(e.ToString());
                return false;
            }
            return true;
        }

        public async Task<ST772CalResult> RestoreFactoryParameter()
        {
            // Starts as CommError so that value is returned if the write or read throws. Unlike
            // the calibration methods, it reads the result once after 1 s and casts it even when
            // it is zero.
            ST772CalResult calResult = ST772CalResult.CommError;
            try
            {
                await WriteMultipleRegisters(43005, (ushort)9);
                await Task.Delay(1000);
                var res = await ReadMultipleRegisters(41002, 1);
                calResult = (ST772CalResult)res[0];
            }
            catch (Exception e)
            {
                LogUtil.Info(e.Message);
            }
            return calResult;
        }
    }
}
