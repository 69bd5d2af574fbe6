/*
 * Drives ST725 probes over Modbus RTU for live readings, slope calibration, setting the 4–20 mA
 * output and factory reset. SCT_ST725_53114 differs throughout: it scales values by 1000 and uses
 * other registers. The base's register and command getters throw NotSupportedException, so the
 * calibration and reset methods here use literal registers.
 */
using System;
using System.Threading.Tasks;
using Modbus.Utility;
using Modbus.IO;
using torsaTix.Model;

namespace torsaTix.Modbus
{
    public class ST725ModbusRtuMaster : ProbeModbusMaster
    {
        /// <summary>
        /// Set once from the constructor id. The 53114 branches test this field, while
        /// ParseReading's ProbeReading is built from productid.
        /// </summary>
        ProductId CurrentId;
        public ST725ModbusRtuMaster(ProductId id, IStreamResource streamResource, byte slaveAddress, string mac) : base(id, streamResource, slaveAddress,mac)
        {
            CurrentId = id;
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
            return 6;
        }

        public override ushort GetReadingReg()
        {
            return 46000;
        }

        /// <summary>
        /// Reads floats from registers 0–1 (main) and 4–5 (temperature). For 53114 the main value
        /// is divided by 1000, so a raw 1500 becomes 1.5. Reading copies the already scaled main
        /// value.
        /// </summary>
        public override ProbeReading ParseReading(ushort[] res)
        {
            var p = new ProbeReading(productid);
            p.Data["MainReading"] = ModbusUtility.GetSingle(res[1], res[0]);
            if(CurrentId == ProductId.SCT_ST725_53114)
            {
                p.Data["MainReading"] /= 1000f;
            }

            p.Data["Temp"] = ModbusUtility.GetSingle(res[5], res[4]);
            p.Reading = p.Data["MainReading"];
            return p;
        }

        /// <summary>
        /// Writes the standard value, waits 1 s, sends command 1 to 44003, waits 1 s, then reads
        /// the result up to three times with no pause. Only a result of 1 is accepted. Any other
        /// value, or an exception, returns Undefined.
        /// </summary>
        public async Task<ST725CalResult> SlopeCaliration(float uS)
        {
            var ret = ST725CalResult.Undefined;
            try
            {
                ushort concentrationReg = 44028, calCmdReg = 44003, calCmd = 1, resultreg = 41002;
                if (CurrentId == ProductId.SCT_ST725_53114)
                {
                    concentrationReg = 44010;
                    calCmdReg = 44003;
                    calCmd = 1;
                    resultreg = 41002;
                    // 53114 takes the value ×1000 at 44010, so 1.413 is written as 1413.
                    uS = uS * 1000;
                }
                
                await this.WriteMultipleRegisters(concentrationReg, uS);
                await Task.Delay(1000);
                await this.WriteMultipleRegisters(calCmdReg, calCmd);
                await Task.Delay(1000);

                for (int i = 0; i < 3; i++)
                {
                    var res = await this.ReadMultipleRegisters(resultreg, 1);
                    if (res[0] == 1)
                    {
                        ret = (ST725CalResult)res[0];
                        break;
                    }
                }

            }
            catch (Exception e)
            {
                LogUtil.Info(e.ToString());
            }
            return ret;
        }
        /// <summary>
        /// For 53114, data × 1000 is truncated to an integer and written to 45003, so 12.5 becomes
        /// 12500. Other products get the float at 43001. Returns false only when a write throws.
        /// </summary>
        public async Task<bool> Set4To20mAValue(float data)
        {
            try
            {
                ushort reg = 43001;
                uint val = 0;
                if (CurrentId == ProductId.SCT_ST725_53114)
                {
                    reg = 45003;
                    val = (uint)(data * 1000);
                    await this.WriteMultipleRegisters(reg, val);
                    return true;
                }
                await this.WriteMultipleRegisters(reg, data);
            }
            catch (Exception e)
            {
                LogUtil.Info(e.ToString());
                return false;
            }
            return true;

        }
        /// <summary>
        /// Writes 103 to 41039, then to 44003, and reads 41002 after 200 ms. It returns Undefined
        /// if anything throws.
        /// </summary>
        public async Task<ST725CalResult> RestoreFactoryParameter()
        {
            var ret = ST725CalResult.Undefined;
            try
            {
                await this.WriteMultipleRegisters(41039, (ushort)103);
                await Task.Delay(100);
                await this.WriteMultipleRegisters(44003, (ushort)103);
                await Task.Delay(200);
                var res = await this.ReadMultipleRegisters(41002, 1);
                ret = (ST725CalResult)res[0];
            }
            catch (Exception e)
            {
                LogUtil.Info(e.Message);
            }
            return ret;
        }

        public override ushort GetResultReg()
        {
            throw new NotSupportedException();
        }

        public override ushort GetSlopeCalCommand(string param = null)
        {
            throw new NotSupportedException();
        }
    }
}
