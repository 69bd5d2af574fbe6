/*
 * Maps an SP400 device's 104-word parameter block at 43000 to and from SP400Parameter over Modbus
 * RTU, and also sets the device clock through a register outside that block. GetParameters reads
 * and parses the whole block, and SetParameters writes it back in one request. The log-flag,
 * advanced-calibration and temperature-unit calls each write a slice inside the same block, so a
 * later full write overwrites what they set. Floats are sent as two words, low half first. Most
 * calls turn failures into null, false or "failed", while GetTemperatureUnit and
 * SetTemperatureUnit let exceptions reach the caller.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Modbus.IO;
using torsaTix.Model;

namespace torsaTix.Modbus
{
    public class SP400ModbusRtuMaster : SP700ModbusRtuMaster
    {
        const UInt16 Sp400ParaReg = 43000;
        /// <summary>
        /// Sets both the read length and the size SetParameters fills; indices 0 to 103 map to
        /// registers 43000 to 43103.
        /// </summary>
        const UInt16 Sp400ParaRegNum = 104;
        /// <summary>
        /// Offset 96 of the parameter block, the same word SetParameters fills from LogFlag.
        /// </summary>
        const UInt16 Sp400SetLogStatusReg = 43096;
        const UInt16 Sp400SetLogStatusRegNum = 1;
        /// <summary>
        /// Offset 28 of the block, where SetParameters places Ptsa f1, t1 and t2 in six words.
        /// </summary>
        const UInt16 Sp400AdvanceCalReg = 43028;
        const UInt16 Sp400AdvanceCalRegNum = 6;

        public SP400ModbusRtuMaster(IStreamResource streamResource, byte slaveAddress, string mac) : base(streamResource,slaveAddress, mac)
        {

        }
        public async Task<SP400Parameter> GetParameters()
        {
            SP400Parameter parameter = null;
            try
            {
                ushort[] regValues = await ReadHoldingRegistersAsync(SlaveAddress, Sp400ParaReg, Sp400ParaRegNum);
                // A null or short reply leaves parameter null. Cancellation returns null silently,
                // while I/O and other errors are logged first.
                if (regValues != null && regValues.Length == Sp400ParaRegNum)
                {
                    parameter = new SP400Parameter();
                    parameter.Parse(regValues);
                }
            }
            catch (TaskCanceledException)
            {

            }
            catch (IOException ex)
            {
                LogUtil.Info(ex.ToString());
                LogUtil.Info("Connected disconnected!!");
            }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }
            return parameter;
        }
        public async Task<bool> SetSystemDateTime()
        {
            try
            {
                ushort[] writeDatas = new ushort[3];
                // Seconds from the Unix epoch to the current local clock time, since DateTime.Now
                // is local and the epoch value carries no time zone. The result is truncated to an
                // unsigned 32-bit count.
                uint i = (uint)(DateTime.Now - new DateTime(1970, 1, 1)).TotalSeconds;
          
                // Unlike the floats, this count goes high word first, so 0x12345678 becomes 0x1234
                // then 0x5678. The third word is never assigned and is sent as zero.
                writeDatas[0] = (ushort)(i >> 16);
                writeDatas[1] = (ushort)(i);

                // Register 49006 lies outside the parameter block, and this call passes no slave
                // address, unlike the others here.
                await WriteMultipleRegisters(49006, writeDatas);
                return true;
            }
            catch (TaskCanceledException)
            {

            }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }
            return false;
        }
        public async Task<bool> SetParameters(SP400Parameter parameter)
        {
            Byte[] value;
            // Same size as Sp400ParaRegNum, so index n goes to register 43000 + n.
            ushort[] dv = new ushort[104];
             
            // Rsv1 goes in the high byte and IsSystemParameter in the low byte, so 0 and 1 give
            // 0x0001.
            dv[0] = (UInt16)((parameter.Rsv1 << 8) + parameter.IsSystemParameter);
            dv[1] = (UInt16)parameter.ParameterVersion;
            
            // Each float goes out as its raw bytes in two words, lower 16 bits first. On a
            // little-endian machine 2.0f (bytes 00 00 00 40) gives 0x0000 then 0x4000. Every float
            // in this method follows the same pattern.
            value = BitConverter.GetBytes(parameter.Cond.TempCp);
            dv[2] = (ushort)((value[1] << 8) + value[0]);
            dv[3] = (ushort)((value[3] << 8) + value[2]);

            value = BitConverter.GetBytes(parameter.Cond.Rg1);
            dv[4] = (ushort)((value[1] << 8) + value[0]);
            dv[5] = (ushort)((value[3] << 8) + value[2]);

            value = BitConverter.GetBytes(parameter.Cond.Rg2);
            dv[6] = (ushort)((value[1] << 8) + value[0]);
            dv[7] = (ushort)((value[3] << 8) + value[2]);

            value = BitConverter.GetBytes(parameter.Cond.Rg3);
            dv[8] = (ushort)((value[1] << 8) + value[0]);
            dv[9] = (ushort)((value[3] << 8) + value[2]);

            value = BitConverter.GetBytes(parameter.Cond.Rg4);
            dv[10] = (ushort)((value[1] << 8) + value[0]);
            dv[11] = (ushort)((value[3] << 8) + value[2]);

            value = BitConverter.GetBytes(parameter.Cond.Cond_K);
            dv[12] = (ushort)((value[1] << 8) + value[0]);
            dv[13] = (ushort)((value[3] << 8) + value[2]);

            value = BitConverter.GetBytes(parameter.Cond.SampleRX1);
            dv[14] = (ushort)((value[1] << 8) + value[0]);
            dv[15] = (ushort)((value[3] << 8) + value[2]);

            value = BitConverter.GetBytes(parameter.Cond.SampleRX2);
            dv[16] = (ushort)((value[1] << 8) + value[0]);
            dv[17] = (ushort)((value[3] << 8) + value[2]);

            value = BitConverter.GetBytes(parameter.Cond.SampleRX3);
            dv[18] = (ushort)((value[1] << 8) + value[0]);
            dv[19] = (ushort)((value[3] << 8) + value[2]);

            value = BitConverter.GetBytes(parameter.Cond.SampleRX4);
            dv[20] = (ushort)((value[1] << 8) + value[0]);
            dv[21] = (ushort)((value[3] << 8) + value[2]);

            value = BitConverter.GetBytes(parameter.Cond.Cond_B);
            dv[22] = (ushort)((value[1] << 8) + value[0]);
            dv[23] = (ushort)((value[3] << 8) + value[2]);

            value = BitConverter.GetBytes(parameter.Cond.Rlead);
            dv[24] = (ushort)((value[1] << 8) + value[0]);
            dv[25] = (ushort)((value[3] << 8) + value[2]);

            value = BitConverter.GetBytes(parameter.Cond.Intercept);
            dv[26] = (ushort)((value[1] << 8) + value[0]);
            dv[27] = (ushort)((value[3] << 8) + value[2]);

            // The Ptsa floats f1, t1 and t2 at indices 28 to 33 are the same words
            // PtsaWrtieAdvanceCalParameters writes on its own.
            value = BitConverter.GetBytes(parameter.Ptsa.f1);
            dv[28] = (ushort)((value[1] << 8) + value[0]);
            dv[29] = (ushort)((value[3] << 8) + value[2]);
            
            value = BitConverter.GetBytes(parameter.Ptsa.t1);
            dv[30] = (ushort)((value[1] << 8) + value[0]);
            dv[31] = (ushort)((value[3] << 8) + value[2]);

            value = BitConverter.GetBytes(parameter.Ptsa.t2);
            dv[32] = (ushort)((value[1] << 8) + value[0]);
            dv[33] = (ushort)((value[3] << 8) + value[2]);

            value = BitConverter.GetBytes(parameter.Ptsa.p1);
            dv[34] = (ushort)((value[1] << 8) + value[0]);
            dv[35] = (ushort)((value[3] << 8) + value[2]);

            value = BitConverter.GetBytes(parameter.Ptsa.p2);
            dv[36] = (ushort)((value[1] << 8) + value[0]);
            dv[37] = (ushort)((value[3] << 8) + value[2]);

            dv[38] = parameter.Ptsa.t365Di;
            dv[39] = parameter.Ptsa.s365Di;
            dv[40] = parameter.Ptsa.t420Di;
            dv[41] = parameter.Ptsa.s420Di;
            dv[42] = parameter.Ptsa.avgNum;
            dv[43] = parameter.Ptsa.cT365;
            dv[44] = parameter.Ptsa.cS365;
            dv[45] = parameter.Ptsa.cT420;
            dv[46] = parameter.Ptsa.cS420;
            dv[47] = parameter.Ptsa.rsv;

            value = BitConverter.GetBytes(parameter.Temperature.temp_k);
            dv[48] = (ushort)((value[1] << 8) + value[0]);
            dv[49] = (ushort)((value[3] << 8) + value[2]);

            value = BitConverter.GetBytes(parameter.Temperature.temp_b);
            dv[50] = (ushort)((value[1] << 8) + value[0]);
            dv[51] = (ushort)((value[3] << 8) + value[2]);

            value = BitConverter.GetBytes(parameter.UserDefineConductivity);
            dv[52] = (ushort)((value[1] << 8) + value[0]);
            dv[53] = (ushort)((value[3] << 8) + value[2]);
            dv[54] = parameter.PtsaCalSolution;
            dv[55] = parameter.CondCalSolution;

            value = BitConverter.GetBytes(parameter.temp_Rx);
            dv[56] = (ushort)((value[1] << 8) + value[0]);
            dv[57] = (ushort)((value[3] << 8) + value[2]);
            
            // Four AutoCurrent pairs are read by fixed index, so the array must hold at least four
            // entries or this throws before anything is sent.
            dv[58] = parameter.Ptsa2.AutoCurrent[0].Min;
            dv[59] = parameter.Ptsa2.AutoCurrent[0].Max;
            dv[60] = parameter.Ptsa2.AutoCurrent[1].Min;
            dv[61] = parameter.Ptsa2.AutoCurrent[1].Max;
            dv[62] = parameter.Ptsa2.AutoCurrent[2].Min;
            dv[63] = parameter.Ptsa2.AutoCurrent[2].Max;
            dv[64] = parameter.Ptsa2.AutoCurrent[3].Min;
            dv[65] = parameter.Ptsa2.AutoCurrent[3].Max;
            // Reserved words start at 66, and eight slots remain before temp_R0 at index 74.
            for (int i = 0; i < parameter.Ptsa2.Rsv.Length; i++)
            {
                dv[66 + i] = parameter.Ptsa2.Rsv[i];
            }

            value = BitConverter.GetBytes(parameter.Temperature2.temp_R0);
            dv[74] = (ushort)((value[1] << 8) + value[0]);
            dv[75] = (ushort)((value[3] << 8) + value[2]);

            value = BitConverter.GetBytes(parameter.Temperature2.temp_RTDA);
            dv[76] = (ushort)((value[1] << 8) + value[0]);
            dv[77] = (ushort)((value[3] << 8) + value[2]);

            // Index 78 is the register GetTemperatureUnit and SetTemperatureUnit address as 43078.
            // Reserved words follow from 79, leaving seven slots before nPow at 86.
            dv[78] = (ushort)(parameter.Temperature2.unit);
            for (int i = 0; i < parameter.Temperature2.Rsv.Length; i++)
            {
                dv[79 + i] = parameter.Temperature2.Rsv[i];
            }

            value = BitConverter.GetBytes(parameter.Cond2.nPow);
            dv[86] = (ushort)((value[1] << 8) + value[0]);
            dv[87] = (ushort)((value[3] << 8) + value[2]);

            for (int i = 0; i < parameter.Cond2.Rsv.Length; i++)
            {
                dv[88 + i] = parameter.Cond2.Rsv[i];
            }
            // Index 96 is the register Sp400EnableLog writes alone; the remaining reserved words
            // fill 97 to 103.
            dv[96] = (ushort)(parameter.LogFlag);

            for (int i = 0; i < parameter.Rsv2.Length; i++)
            {
                dv[97 + i] = parameter.Rsv2[i];
            }
            // Every failure of the write, including cancellation, is swallowed without logging and
            // returns false.
            Boolean res = false;
            try
            {
                await WriteMultipleRegisters(SlaveAddress, Sp400ParaReg, dv);
                res = true;
            }
            catch (TaskCanceledException)
            {
                
            }
            catch (Exception)
            {
                
            }
            return res;
        }

        public async Task<ushort> GetTemperatureUnit()
        {
            // Exceptions from the read reach the caller, and only the first word of the reply is
            // used.
            var data = await ReadHoldingRegistersAsync(SlaveAddress, 43078, 1);
            return data[0];
        }

        /// <summary>
        /// Every exception is logged and passed on, so the caller can tell whether the unit was changed.
        /// </summary>
        public async Task SetTemperatureUnit(ushort unit)
        {
            try
            {
                await WriteSingleRegister(SlaveAddress, 43078, unit);
            }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
                // A bare throw rethrows with the original stack trace intact.
                throw;
            }
        }
        public async Task<Boolean> Sp400EnableLog(ushort LogFlag)
        {
            UInt16 reg = Sp400SetLogStatusReg;
            UInt16[] dv = new UInt16[Sp400SetLogStatusRegNum];

            // One word, written through the multi-register call, replacing LogFlag's slot in the
            // full block.
            dv[0] = LogFlag;
            Boolean res = false;

            try
            {
                await WriteMultipleRegisters(SlaveAddress, reg, dv);
                res = true;
            }
            catch (TaskCanceledException)
            {

            }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }
            return res;
        }
        public async Task<string> PtsaWrtieAdvanceCalParameters(float f1, float t1, float t2)
        {
            Byte[] value;
            // Six words for three floats, each low half first as in SetParameters, written from
            // register 43028.
            ushort[] dv = new ushort[Sp400AdvanceCalRegNum];

            value = BitConverter.GetBytes(f1);
            dv[0] = (ushort)((value[1] << 8) + value[0]);
            dv[1] = (ushort)((value[3] << 8) + value[2]);

            value = BitConverter.GetBytes(t1);
            dv[2] = (ushort)((value[1] << 8) + value[0]);
            dv[3] = (ushort)((value[3] << 8) + value[2]);

            value = BitConverter.GetBytes(t2);
            dv[4] = (ushort)((value[1] << 8) + value[0]);
            dv[5] = (ushort)((value[3] << 8) + value[2]);

            // Returns "failed" on cancellation or any error, logging only the failures that are
            // not cancellations.
            String res = "failed";
            try
            {
                await WriteMultipleRegisters(SlaveAddress, Sp400AdvanceCalReg, dv);
                res = "success";
            }
            catch (TaskCanceledException)
            {

            }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }
            return res;
        }
    }
}
