/*
 * Modbus RTU master for one probe model: it reads a four-register turbidity reading starting at
 * register 46000 and runs calibration and factory-reset commands. Each calibration routine may
 * first write a value, then writes a command code to register 43005, waits, and reads one status
 * register at 41002 as an LT635CalResult. Errors are logged and returned as NoResult instead of
 * being thrown. The base members for calibration command, concentration, result and slope
 * registers throw NotSupportedException.
 */
using System;
using System.Threading.Tasks;
using torsaTix.Model;
using Modbus.IO;
using Modbus.Utility;

namespace torsaTix.Modbus
{
    public class LT635ModbusRtuMaster : ProbeModbusMaster
    {
        public LT635ModbusRtuMaster(ProductId id, IStreamResource streamResource, byte slaveAddress, string mac) : base(id, streamResource, slaveAddress, mac)
        {
        }

        public override ushort GetCalCmdReg()
        {
            throw new NotSupportedException();
        }

        public override ushort GetConcentrationReg()
        {
            throw new NotSupportedException();
        }

        public override ushort GetReadingLength()
        {
            return 4;
        }

        public override ushort GetReadingReg()
        {
            return 46000;
        }

        /// <summary>
        /// Each float spans two registers, and the higher-index register goes first to GetSingle,
        /// so res needs at least four values. res[0..1] become Turb and res[2..3] become Turb_mA,
        /// and Turb is also used as the main Reading.
        /// </summary>
        public override ProbeReading ParseReading(ushort[] res)
        {
            var reading = new ProbeReading(productid);
            reading.Data["Turb"] = ModbusUtility.GetSingle(res[1], res[0]);
            reading.Data["Turb_mA"] = ModbusUtility.GetSingle(res[3], res[2]);
            reading.Reading = reading.Data["Turb"];
            return reading;
        }

        public override ushort GetResultReg()
        {
            throw new NotSupportedException();
        }

        public override ushort GetSlopeCalCommand(string param = null)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Writes the sample to 44004 and then command 0x19 to 43005. The delays give the device
        /// time to take the value and finish before its status is read.
        /// </summary>
        public async Task<LT635CalResult> MidRangeCal(float sample)
        {
            LT635CalResult ret = LT635CalResult.NoResult;
            try
            {
                await WriteMultipleRegisters(44004, sample);
                await Task.Delay(100);
                await WriteMultipleRegisters(43005, 0x19);
                await Task.Delay(1000);
                var rets = await ReadMultipleRegisters(41002, 1);
                // The raw register value is cast directly, so a status outside the enum's named
                // values passes through as a plain number.
                ret = (LT635CalResult)rets[0];
                
            }
            catch (Exception ex)
            {
                LogUtil.Info(ex.Message);
            }
            return ret;
        }

        /// <summary>
        /// Same sequence as MidRangeCal, but the sample goes to 44008 and the command is 0x1a.
        /// </summary>
        public async Task<LT635CalResult> HighRangeCal(float sample)
        {
            LT635CalResult ret = LT635CalResult.NoResult;
            try
            {
                await WriteMultipleRegisters(44008, sample);
                await Task.Delay(100);
                await WriteMultipleRegisters(43005, 0x1a);
                await Task.Delay(1000);
                var rets = await ReadMultipleRegisters(41002, 1);
                ret = (LT635CalResult)rets[0];
            }
            catch (Exception ex)
            {
                LogUtil.Info(ex.Message);
            }
            return ret;
        }

        public async Task<LT635CalResult> PureWaterCal()
        {
            LT635CalResult ret = LT635CalResult.NoResult;
            try
            {
                // PRODUCT_LT635_CR uses command 0x18 and other variants use 3; no sample value is
                // written first.
                if (productid == ProductId.PRODUCT_LT635_CR)
                {
                    await WriteMultipleRegisters(43005, 0x18);
                }
                else
                {
                    //5 cal purewater
                    await WriteMultipleRegisters(43005, 3);
                }
                await Task.Delay(1000);
                var rets = await ReadMultipleRegisters(41002, 1);
                ret = (LT635CalResult)rets[0];
            }
            catch (Exception ex)
            {
                LogUtil.Info(ex.Message);
            }
            return ret;
        }

        public async Task<LT635CalResult> RestoreFactoryParameter()
        {
            LT635CalResult ret = LT635CalResult.NoResult;
            try
            {
                // Writes 103 to register 41039 and waits a second before sending the same code as
                // a command to 43005.
                await WriteMultipleRegisters(41039, 103);
                await Task.Delay(1000);
                await WriteMultipleRegisters(43005, 103);
                await Task.Delay(1000);
                var rets = await ReadMultipleRegisters(41002, 1);
                ret = (LT635CalResult)rets[0];
            }
            catch (Exception ex)
            {
                LogUtil.Info(ex.Message);
            }
            return ret;
        }
    }
}
