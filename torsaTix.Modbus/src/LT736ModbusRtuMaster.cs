/*
 * Modbus RTU master for one probe type that reads turbidity as two floats and runs calibration
 * steps by register writes. Each calibration method writes a float standard value into its own
 * register, pauses, writes a command code into register 43005, pauses again, then reads status
 * register 41002 and casts it to ST736CalResult. Any exception in these steps is logged and
 * returned as MBUS_OTHER_FAIL instead of propagating. Several inherited register getters throw
 * NotImplementedException, so any caller that uses them on this class gets that exception.
 */
using System;
using Modbus.Device;
using Modbus.Utility;
using torsaTix.Model;
using System.Threading.Tasks;
using Modbus.IO;
using torsaTix.Mldp;

namespace torsaTix.Modbus
{
    public class LT736ModbusRtuMaster : ProbeModbusMaster
    {
        public LT736ModbusRtuMaster(ProductId id, IStreamResource streamResource, byte slaveAddress, string mac) : base(id, streamResource,slaveAddress,mac)
        {
        }

        public override ushort GetCalCmdReg() => throw new NotImplementedException();

        public override ushort GetConcentrationReg() => throw new NotImplementedException();

        /// <summary>
        /// Four registers hold two 32-bit floats of two 16-bit words each, which ParseReading
        /// unpacks.
        /// </summary>
        public override ushort GetReadingLength() => 4;

        public override ushort GetReadingReg() => 46000;

        public override ProbeReading ParseReading(ushort[] res)
        {
            ProbeReading reading = new ProbeReading(this.productid);
            // ModbusUtility.GetSingle takes the high-order word first, so res[1] is the high word
            // and res[0] the low word of turbidity.
            reading.Data["Turb"] = ModbusUtility.GetSingle(res[1], res[0]);
            // The same word order applies to the milliamp value in res[2] and res[3].
            reading.Data["Turb_mA"] = ModbusUtility.GetSingle(res[3], res[2]);
            // The headline Reading is the turbidity value, not the milliamp one.
            reading.Reading = reading.Data["Turb"];
            return reading;
        }

        public override ushort GetResultReg() => throw new NotImplementedException();

        public override ushort GetSlopeCalCommand(string param = null) => throw new NotImplementedException();

        /// <summary>
        /// Writes the sample to 44002 with command code 3; Mid1 uses 44004 and code 5, Mid2 uses
        /// 44006 and code 6, High uses 44008 and code 4.
        /// </summary>
        public async Task<ST736CalResult> LowSlopeCal(float sample)
        {
            ST736CalResult calrst;
            try
            {
                await this.WriteMultipleRegisters(44002, sample);
                await Task.Delay(100);
                await this.WriteMultipleRegisters(43005, 3);
                // The status register is read only after this 1000 ms pause following the command
                // write.
                await Task.Delay(1000);
                var rst = await this.ReadMultipleRegisters(41002, 1);
                // The raw register value is cast directly, so a number with no matching enum
                // member still yields an ST736CalResult without error.
                calrst = (ST736CalResult)rst[0];
            }
            catch (Exception e)
            {
                // Only the message is logged, and every failure becomes the same MBUS_OTHER_FAIL
                // result.
                LogUtil.Info(e.Message);
                calrst = ST736CalResult.MBUS_OTHER_FAIL;
            }
            return calrst;
        }

        public async Task<ST736CalResult> Mid1SlopeCal(float sample)
        {
            ST736CalResult calrst;
            try
            {
                await this.WriteMultipleRegisters(44004, sample);
                await Task.Delay(100);
                await this.WriteMultipleRegisters(43005, 5);
                await Task.Delay(1000);
                var rst = await this.ReadMultipleRegisters(41002, 1);
                calrst = (ST736CalResult)rst[0];
            }
            catch (Exception e)
            {
                LogUtil.Info(e.Message);
                calrst = ST736CalResult.MBUS_OTHER_FAIL;
            }
            return calrst;
        }

        public async Task<ST736CalResult> Mid2SlopeCal(float sample)
        {
            ST736CalResult calrst;
            try
            {
                await this.WriteMultipleRegisters(44006, sample);
                await Task.Delay(100);
                await this.WriteMultipleRegisters(43005, 6);
                await Task.Delay(1000);
                var rst = await this.ReadMultipleRegisters(41002, 1);
                calrst = (ST736CalResult)rst[0];
            }
            catch (Exception e)
            {
                LogUtil.Info(e.Message);
                calrst = ST736CalResult.MBUS_OTHER_FAIL;
            }
            return calrst;
        }

        public async Task<ST736CalResult> HighSlopeCal(float sample)
        {
            ST736CalResult calrst;
            try
            {
                await this.WriteMultipleRegisters(44008, sample);
                await Task.Delay(100);
                await this.WriteMultipleRegisters(43005, 4);
                await Task.Delay(1000);
                var rst = await this.ReadMultipleRegisters(41002, 1);
                calrst = (ST736CalResult)rst[0];
            }
            catch (Exception e)
            {
                LogUtil.Info(e.Message);
                calrst = ST736CalResult.MBUS_OTHER_FAIL;
            }
            return calrst;
        }

        /// <summary>
        /// Returns true once the write completes and false on any exception, logging the full
        /// exception text.
        /// </summary>
        public async Task<bool> Set4To20mAValue(float data)
        {
            try
            {
                await this.WriteMultipleRegisters(43001, data);
            }
            catch (Exception e)
            {
                LogUtil.Info(e.ToString());
                return false;
            }
            return true;
        }

        public async Task<ST736CalResult> RestoreFactoryParameter()
        {
            ST736CalResult calrst;
            try
            {
                // Code 103 goes first to 41039 and then, after a 1000 ms pause, to the command
                // register 43005.
                await this.WriteMultipleRegisters(41039, 103);
                await Task.Delay(1000);
                await this.WriteMultipleRegisters(43005, 103);
                await Task.Delay(1000);
                var rst = await this.ReadMultipleRegisters(41002, 1);
                calrst = (ST736CalResult)rst[0];
            }
            catch (Exception e)
            {
                LogUtil.Info(e.Message);
                calrst = ST736CalResult.MBUS_OTHER_FAIL;
            }
            return calrst;
        }
    }
}
