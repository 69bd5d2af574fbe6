/*
 * Talks Modbus to ST540 probes. It supplies the reading address and length that the
 * ProbeModbusMaster base uses, decodes the returned block into a ProbeReading, and does zero and
 * slope calibration, current-output mode setting and factory reset through direct register writes.
 * The base hooks for the concentration, calibration-command and result registers and for the slope
 * command throw NotSupportedException, so any caller that asks this class for them fails. The
 * calibration and reset routines each write a command, wait 100 ms, then read one status register
 * and cast it to ST588CalResult. On an exception they return 0xFFFD cast to that type.
 */
using Modbus.IO;
using Modbus.Utility;
using System;
using System.Threading.Tasks;
using torsaTix.Model;

namespace torsaTix.Modbus
{
    public class ST540SSModbusRtuMaster : ProbeModbusMaster
    {

        public ST540SSModbusRtuMaster(ProductId id, IStreamResource streamResource, byte slaveAddress, string mac) : base(id, streamResource, slaveAddress, mac)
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
            return 0x000A;
        }

        public override ushort GetReadingReg()
        {
            return 0xB3B0;
        }

        /// <summary>
        /// res[1] is passed as the high-order word, so each float is stored low word first. NDSA
        /// comes from registers 0–1 and NDSA_mA from registers 2–3. The other six of the ten
        /// registers read are not used. Reading repeats the NDSA value.
        /// </summary>
        public override ProbeReading ParseReading(ushort[] res)
        {
            ProbeReading pr = new ProbeReading(productid);
            pr.Data["NDSA"] = ModbusUtility.GetSingle(res[1], res[0]);
            pr.Data["NDSA_mA"] = ModbusUtility.GetSingle(res[3], res[2]);
            pr.Reading = pr.Data["NDSA"];
            return pr;
        }
        /// <summary>
        /// ST540零点校准
        /// </summary>
        /// <returns>校准结果</returns>
        public async Task<ST588CalResult> ZeroCal()
        {
            // This value is returned unchanged if the write or the read throws.
            ushort[] res = { 0xFFFD };
            try
            {
                // Command 3 on 0xA7CD starts the zero calibration, and the status is then read
                // from 0xBB9E.
                await WriteMultipleRegisters(0xA7CD, 3);
                await Task.Delay(100);
                res = await ReadMultipleRegisters(0xBB9E, 1);
            }
            catch (Exception e)
            {
                LogUtil.Info(e.Message);
            
            }

            return (ST588CalResult)res[0];
        }
        /// <summary>
        /// ST540斜率校准
        /// </summary>
        /// <param name="sample">测量值</param>
        /// <returns>校准结果</returns>
        public async Task<ST588CalResult> SlopeCal(float sample) 
        {
            ushort[] res = { 0xFFFD };
            try
            {
                // The sample value must be written as a float to 0xABE1 before command 4 starts
                // the slope calibration.
                await WriteMultipleRegisters(0xABE1, sample);
                await Task.Delay(100);
                await WriteMultipleRegisters(0xA7CD, 4);
                await Task.Delay(100);
                res = await ReadMultipleRegisters(0xBB9E, 1);
            }
            catch (Exception e)
            {
                LogUtil.Info(e.Message);
            }

            return (ST588CalResult)res[0];
        }


        /// <summary>
        /// 设置4-20mA
        /// </summary>
        /// <param name="data">1为4-20mA，0为0-20mA</param>
        /// <returns>是否写入成功</returns>
        public async Task<bool> Set4To20mAValue(ushort data)
        {
            try
            {
                // Returns true once the write completes. Per the doc comment, 1 selects 4–20 mA
                // and 0 selects 0–20 mA.
                await WriteMultipleRegisters(0xBB89, data);
                return true;
            }
            catch (Exception e)
            {
                LogUtil.Info(e.ToString());
                return false;
            }
        }

        ///<summary>
        ///恢复出厂设置
        ///</summary>
        ///<returns>恢复结果</returns>
        public async Task<ST588CalResult> RestoreFactoryParameter()
        {
            ushort[] res = { 0xFFFD };
            try
            {
                // Writes 0x67 to 0xA04F and then to the command register 0xA7CD, then reads the
                // result from 0xA02A instead of the calibration status register.
                await WriteMultipleRegisters(0xA04F, 0x67);
                await Task.Delay(100);
                await WriteMultipleRegisters(0xA7CD, 0x67);
                await Task.Delay(100);
                res = await ReadMultipleRegisters(0xA02A, 1);
            }
            catch (Exception e)
            {
                LogUtil.Info(e.Message);
            }

            return (ST588CalResult)res[0];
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
