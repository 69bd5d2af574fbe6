/*
 * Drives an ST750 probe over Modbus RTU. It supplies its base class with the address and length of
 * the reading block, and turns those raw registers into a ProbeReading. It also runs zero and
 * slope calibration, a current-output write and a factory reset. The calibration and reset paths
 * write command register 43005, then read a status register back as an ST750CalResult. Every such
 * method catches any exception, logs it and reports failure rather than throwing.
 */
using System;
using System.Threading.Tasks;
using Modbus;
using Modbus.Extensions.Enron;
using Modbus.IO;
using Modbus.Utility;
using torsaTix.Model;
using torsaTix.Tcp;

namespace torsaTix.Modbus
{
    public class ST750ModbusRtuMaster : ProbeModbusMaster
    {
        public ST750ModbusRtuMaster(ProductId id, IStreamResource streamResource, byte slaveAddress, string mac) : base(id, streamResource, slaveAddress, mac) { }

        public override ushort GetCalCmdReg()
        {
            throw new NotImplementedException();
        }

        public override ushort GetConcentrationReg()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Number of registers in the reading block that starts at the address returned by
        /// GetReadingReg.
        /// </summary>
        public override ushort GetReadingLength()
        {
            return 10;
        }

        public override ushort GetReadingReg()
        {
            return 46000;
        }

        public override ushort GetResultReg()
        {
            throw new NotImplementedException();
        }

        public override ushort GetSlopeCalCommand(string param = null)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Needs at least four registers. Each float spans two registers with the low word first,
        /// so for res = {low, high, ...} res[1] goes to GetSingle as the high word.
        /// </summary>
        public override ProbeReading ParseReading(ushort[] res)
        {
            var reading = new ProbeReading(productid)
            {
                Data =
                {
                    ["MainReading"] = ModbusUtility.GetSingle(res[1],res[0]),
                    ["MainReading_mA"] = ModbusUtility.GetSingle(res[3],res[2]),
                }
            };
            // Reading holds only the main value; the mA value stays in Data alone.
            reading.Reading = reading.Data["MainReading"];
            return reading;
        }

        public async Task<ST750CalResult> ZeroCal()
        {
            try
            {
                // Command 3 is written, then the status is read from 48027 at once, with no delay.
                await this.WriteMultipleRegisters(43005, (ushort) 3);
                return (ST750CalResult) (await this.ReadMultipleRegisters(48027, 1))[0];
            }
            catch (Exception e)
            {
                // A communication failure and a device-reported CalError both return CalError, so
                // the caller cannot tell them apart.
                LogUtil.Info(e.Message);
            }
            return ST750CalResult.CalError;
        }

        public async Task<ST750CalResult> SlopeCal(float sample)
        {
            try
            {
                // The sample float is written before command 4 is issued, and a one-second delay
                // comes before the status is read from 48027.
                await this.WriteMultipleRegisters(44001, sample);
                await this.WriteMultipleRegisters(43005, (ushort)4);
                await Task.Delay(TimeSpan.FromSeconds(1));
                return (ST750CalResult)(await this.ReadMultipleRegisters(48027, 1))[0];
            }
            catch (Exception e)
            {
                LogUtil.Info(e.Message);
            }
            return ST750CalResult.CalError;
        }

        public async Task<bool> Set4To20mAValue(float data)
        {
            try
            {
                await this.WriteMultipleRegisters(43001, data);
            }
            catch (Exception e)
            {
                // The full exception text is logged here rather than only its message, and failure
                // is reported as false.
                LogUtil.Info(e.ToString());
                return false;
            }
            return true;
        }

        public async Task<ST750CalResult> RestoreFactoryParameter()
        {
            try
            {
                // Value 103 goes first to 41039 and then to the command register, 100 ms apart.
                // Unlike the calibration methods, the result is read from 41002 and not 48027.
                await this.WriteMultipleRegisters(41039, (ushort)103);
                await Task.Delay(TimeSpan.FromMilliseconds(100));
                await this.WriteMultipleRegisters(43005, (ushort)103);
                await Task.Delay(TimeSpan.FromMilliseconds(100));
                return (ST750CalResult)(await this.ReadMultipleRegisters(41002, 1))[0];
            }
            catch (Exception e)
            {
                LogUtil.Info(e.Message);
            }
            return ST750CalResult.CalError;
        }
    }
}
