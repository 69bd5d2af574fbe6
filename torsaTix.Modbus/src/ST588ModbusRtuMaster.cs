/*
 * Acts as a Modbus RTU master for a probe that reports PTSA and TAG channels. Readings come from a
 * 10-register block at 46000, which ParseReading turns into floats. Calibration, factory reset and
 * analog-output settings work by writing values or command codes, mostly to register 43005,
 * pausing, and then reading a status register back as an ST588CalResult. Each operation catches
 * its own exceptions and logs them, returning ERR_UNKNOWN or false instead of throwing.
 */
using System;
using System.Threading.Tasks;
using torsaTix.Mldp;
using torsaTix.Model;
using Modbus.Data;
using Modbus.Device;
using Modbus.IO;
using Modbus.Utility;

namespace torsaTix.Modbus
{
    public class ST588ModbusRtuMaster : ProbeModbusMaster
    {
        public ST588ModbusRtuMaster(ProductId id, IStreamResource streamResource, byte slaveAddress, string mac)
            : base(id, streamResource, slaveAddress, mac)
        {
        }

        public override ushort GetCalCmdReg()
        {
            throw new NotImplementedException();
        }

        public override ushort GetConcentrationReg()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// ParseReading decodes indices 0-3 and 6-9 of this block; indices 4 and 5 are not decoded.
        /// </summary>
        public override ushort GetReadingLength()
        {
            return 10;
        }

        public override ushort GetReadingReg()
        {
            return 46000;
        }

        public override ProbeReading ParseReading(ushort[] res)
        {
            // GetSingle takes the high word first, so the second register of each pair is the high
            // word: PTSA uses res[1] as high and res[0] as low. If res has fewer than 10 elements,
            // indexing throws.
            ProbeReading r = new ProbeReading(productid)
            {
                Data =
                {
                    ["PTSA"] = ModbusUtility.GetSingle(res[1], res[0]),
                    ["PTSA_mA"] = ModbusUtility.GetSingle(res[3], res[2]),
                    ["TAG"] = ModbusUtility.GetSingle(res[7], res[6]),
                    ["TAG_mA"] = ModbusUtility.GetSingle(res[9], res[8]),
                }
            };
            // The single headline Reading comes from the TAG channel, not PTSA.
            r.Reading = r.Data["TAG"];

            return r;
        }

        public async Task<ST588CalResult> PTSA_ZeroCal()
        {
            // Stays ERR_UNKNOWN if any step throws, since the catch only logs.
            var result = ST588CalResult.ERR_UNKNOWN;
            try
            {
                // Command 3 starts the PTSA zero. The status from 48049 is cast straight to the
                // enum, so a raw value with no named member passes through unchanged.
                await WriteMultipleRegisters(43005, (ushort) 3);
                await Task.Delay(100);
                var res = await ReadMultipleRegisters(48049, 1);
                result = (ST588CalResult) res[0];
            }
            catch (Exception ex)
            {
                LogUtil.Info(ex.Message);
            }

            return result;
        }

        public async Task<ST588CalResult> PTSA_SlopeCal(float sample)
        {
            var result = ST588CalResult.ERR_UNKNOWN;

            try
            {
                // The sample is written before command 4 so the device has it when the slope
                // starts. The 1000 ms wait is longer than the 100 ms used for a zero.
                await WriteMultipleRegisters(44001, sample);
                await Task.Delay(100);
                await WriteMultipleRegisters(43005, (ushort) 4);
                await Task.Delay(1000);
                var res = await ReadMultipleRegisters(48049, 1);
                result = (ST588CalResult) res[0];
            }
            catch (Exception ex)
            {
                LogUtil.Info(ex.Message);
            }

            return result;
        }

        public async Task<ST588CalResult> TAG_ZeroCal()
        {
            var result = ST588CalResult.ERR_UNKNOWN;

            try
            {
                // TAG zero uses command 5 and reads its status from 48050, not 48049.
                await WriteMultipleRegisters(43005, (ushort) 5);
                await Task.Delay(100);
                var res = await ReadMultipleRegisters(48050, 1);
                result = (ST588CalResult) res[0];
            }
            catch (Exception ex)
            {
                LogUtil.Info(ex.Message);
            }

            return result;
        }

        public async Task<ST588CalResult> TAG_ZeroCalAdv()
        {
            var result = ST588CalResult.ERR_UNKNOWN;
            try
            {
                // Copies register 48037 into 48032 without sending a command. OK means only that
                // both transfers finished without an exception; it is not a status read from the
                // device.
                var res = await ReadMultipleRegisters(48037, 1);
                await WriteMultipleRegisters(48032, res[0]);
                result = ST588CalResult.OK;
            }
            catch (Exception ex)
            {
                LogUtil.Info(ex.Message);
            }

            return result;
        }

        public async Task<ST588CalResult> TAG_SlopeCal(float sample)
        {
            var result = ST588CalResult.ERR_UNKNOWN;

            try
            {
                // Mirrors PTSA_SlopeCal, but uses sample register 44003, command 6 and status
                // register 48050.
                await WriteMultipleRegisters(44003, sample);
                await Task.Delay(100);
                await WriteMultipleRegisters(43005, (ushort) 6);
                await Task.Delay(1000);
                var res = await ReadMultipleRegisters(48050, 1);
                result = (ST588CalResult) res[0];
            }
            catch (Exception ex)
            {
                LogUtil.Info(ex.Message);
            }

            return result;
        }

        public async Task<bool> PTSA_Set4To20mAValue(float data)
        {
            try
            {
                // For ST588 the float is cast to ushort, which drops the fraction (12.7 is written
                // as 12) and goes to 48017. Other products get the full float at 43001.
                if (productid == ProductId.ST588)
                {
                    await WriteMultipleRegisters(48017, (ushort) data);
                }
                else
                {
                    await WriteMultipleRegisters(43001, data);
                }
            }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
                // Unlike the calibration methods, this logs the whole exception text including the
                // stack trace and reports failure as false.
                return false;
            }

            return true;
        }

        public async Task<bool> TAG_Set4To20mAValue(float data)
        {
            try
            {
                if (productid == ProductId.ST588)
                {
                    // Same split as the PTSA version, using registers 48018 and 43008.
                    await WriteMultipleRegisters(48018, (ushort) data);
                }
                else
                {
                    await WriteMultipleRegisters(43008, data);
                }
            }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
                return false;
            }

            return true;
        }

        public async Task<ST588CalResult> RestoreFactoryParameter()
        {
            var result = ST588CalResult.ERR_UNKNOWN;
            try
            {
                // Code 103 goes first to 41039 and then to the command register 43005, with a 100
                // ms pause after each. The result is read from 41002.
                await WriteMultipleRegisters(41039, (ushort) 103);
                await Task.Delay(100);
                await WriteMultipleRegisters(43005, (ushort) 103);
                await Task.Delay(100);
                var res = await ReadMultipleRegisters(41002, 1);
                result = (ST588CalResult) res[0];
            }
            catch (Exception ex)
            {
                LogUtil.Info(ex.Message);
            }
            return result;
        }

        public override ushort GetResultReg()
        {
            throw new NotImplementedException();
        }

        public override ushort GetSlopeCalCommand(string param = null)
        {
            throw new NotImplementedException();
        }
    }
}
