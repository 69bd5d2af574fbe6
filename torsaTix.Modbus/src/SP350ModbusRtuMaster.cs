/*
 * Reads and writes the SP350 parameter block over Modbus RTU, using the holding-register calls
 * inherited from the SP700 master. GetParameters reads the whole block from 43000 and hands the
 * raw registers to SP350Parameter.Parse. SetParameters works the other way: it packs each field by
 * hand into fixed register positions and writes the whole block in one request.
 * PtsaWrtieAdvanceCalParameters rewrites six registers inside that same block. Exceptions from the
 * Modbus calls are caught inside each method, so a communication failure reaches callers only as a
 * null, false or "failed" result.
 */
using Modbus.Device;
using Modbus.IO;
using System;
using System.Threading.Tasks;
using System.Text;
using torsaTix.Model;

namespace torsaTix.Modbus
{
    public class SP350ModbusRtuMaster : SP700ModbusRtuMaster
    {
        /// <summary>
        /// Start of the parameter block. Its length comes from SP350Parameter.GetRegLength(), and
        /// both GetParameters and SetParameters start here, so the register indices in
        /// SetParameters are offsets from this address.
        /// </summary>
        const ushort Sp350ParaReg = 43000;//cond, version and paraflag
        /// <summary>
        /// 43028 is 43000 + 28, so these are the same registers that SetParameters fills from
        /// Ptsa.f1, t1 and t2 at indices 28 to 33 of the full block.
        /// </summary>
        const ushort Sp350AdvanceCalReg = 43028;// advance cal para
        /// <summary>
        /// Three floats at two registers each.
        /// </summary>
        const ushort Sp350AdvanceCalRegNum = 6;// advance cal para

        /// <summary>
        /// Initializes a new instance of the <see cref="SP350ModbusRtuMaster"/> class.
        /// </summary>
        /// <param name="streamResource">Stream resource.</param>
        public SP350ModbusRtuMaster(IStreamResource streamResource, byte slaveAddress, string mac)
            : base(streamResource, slaveAddress, mac)
        {
        }

        //get parameters
        public async Task<SP350Parameter> GetParameters()
        {
            // Stays null unless a full-length reply is parsed, so null is the one result for
            // cancellation, I/O errors, a null reply and a wrong-length reply.
            SP350Parameter sp350Para = null;
            ushort startAddress = Sp350ParaReg;
            ushort numRegister = SP350Parameter.GetRegLength();
            try
            {
                var regValues = await base.ReadHoldingRegistersAsync(this.SlaveAddress, startAddress, numRegister);
                if (null != regValues)
                {
                    // Parse only sees a reply whose length matches the layout exactly; any other
                    // length leaves the result null.
                    if (regValues.Length == numRegister)
                    {
                        sp350Para = new SP350Parameter();
                        sp350Para.Parse(regValues);
                    }
                }
            }
            catch (TaskCanceledException)
            {
            }
            catch (System.IO.IOException ioe)
            {
                // An IOException is logged with an extra line. As in the other catch branches, the
                // method then returns null.
                LogUtil.Info(ioe.ToString());
                LogUtil.Info("Connected disconnected!!");
            }
            catch (Exception e)
            {
                LogUtil.Info(e.ToString());
            }
            return sp350Para;
        }

        /// <summary>
        /// Builds the full register image in memory and sends it in a single write, so any slot not
        /// assigned below goes to the device as zero. The array is built before the try, so a null
        /// parameter, a null nested member or a reserved array too long for its slot throws to the
        /// caller instead of returning false.
        /// </summary>
        public async Task<bool> SetParameters(SP350Parameter parameter)
        {
            ushort startAddress = Sp350ParaReg;
            ushort[] regByte = new ushort[SP350Parameter.GetRegLength()];
            // Register 0 packs two byte fields, with Rsv1 in the high byte and IsSystemParameter
            // in the low byte; for example, Rsv1 = 0 and IsSystemParameter = 1 give 0x0001.
            regByte[0] = (ushort)((parameter.Rsv1 << 8)
                + parameter.IsSystemParameter);
            regByte[1] = (ushort)(parameter.ParameterVersion);

            // Each float takes two registers, low 16 bits first. BitConverter.GetBytes returns
            // host byte order, so on a little-endian host 1.0f (0x3F800000) gives bytes 00 00 80
            // 3F: register 2 becomes 0x0000 and register 3 becomes 0x3F80. The same packing
            // repeats for every float below.
            byte[] tmpData = BitConverter.GetBytes(parameter.Cond.TempCp);
            regByte[2] = (ushort)((tmpData[1] << 8) + tmpData[0]);
            regByte[3] = (ushort)((tmpData[3] << 8) + tmpData[2]);
            tmpData = BitConverter.GetBytes(parameter.Cond.Rg1);
            regByte[4] = (ushort)((tmpData[1] << 8) + tmpData[0]);
            regByte[5] = (ushort)((tmpData[3] << 8) + tmpData[2]);
            tmpData = BitConverter.GetBytes(parameter.Cond.Rg2);
            regByte[6] = (ushort)((tmpData[1] << 8) + tmpData[0]);
            regByte[7] = (ushort)((tmpData[3] << 8) + tmpData[2]);
            tmpData = BitConverter.GetBytes(parameter.Cond.Rg3);
            regByte[8] = (ushort)((tmpData[1] << 8) + tmpData[0]);
            regByte[9] = (ushort)((tmpData[3] << 8) + tmpData[2]);
            tmpData = BitConverter.GetBytes(parameter.Cond.Rg4);
            regByte[10] = (ushort)((tmpData[1] << 8) + tmpData[0]);
            regByte[11] = (ushort)((tmpData[3] << 8) + tmpData[2]);
            tmpData = BitConverter.GetBytes(parameter.Cond.Cond_K);
            regByte[12] = (ushort)((tmpData[1] << 8) + tmpData[0]);
            regByte[13] = (ushort)((tmpData[3] << 8) + tmpData[2]);
            tmpData = BitConverter.GetBytes(parameter.Cond.SampleRX1);
            regByte[14] = (ushort)((tmpData[1] << 8) + tmpData[0]);
            regByte[15] = (ushort)((tmpData[3] << 8) + tmpData[2]);
            tmpData = BitConverter.GetBytes(parameter.Cond.SampleRX2);
            regByte[16] = (ushort)((tmpData[1] << 8) + tmpData[0]);
            regByte[17] = (ushort)((tmpData[3] << 8) + tmpData[2]);
            tmpData = BitConverter.GetBytes(parameter.Cond.SampleRX3);
            regByte[18] = (ushort)((tmpData[1] << 8) + tmpData[0]);
            regByte[19] = (ushort)((tmpData[3] << 8) + tmpData[2]);
            tmpData = BitConverter.GetBytes(parameter.Cond.SampleRX4);
            regByte[20] = (ushort)((tmpData[1] << 8) + tmpData[0]);
            regByte[21] = (ushort)((tmpData[3] << 8) + tmpData[2]);
            tmpData = BitConverter.GetBytes(parameter.Cond.Cond_B);
            regByte[22] = (ushort)((tmpData[1] << 8) + tmpData[0]);
            regByte[23] = (ushort)((tmpData[3] << 8) + tmpData[2]);
            tmpData = BitConverter.GetBytes(parameter.Cond.Rlead);
            regByte[24] = (ushort)((tmpData[1] << 8) + tmpData[0]);
            regByte[25] = (ushort)((tmpData[3] << 8) + tmpData[2]);
            tmpData = BitConverter.GetBytes(parameter.Cond.Intercept);
            regByte[26] = (ushort)((tmpData[1] << 8) + tmpData[0]);
            regByte[27] = (ushort)((tmpData[3] << 8) + tmpData[2]);

            // Indices 28 to 33 (f1, t1, t2) are the registers that PtsaWrtieAdvanceCalParameters
            // also writes on its own at 43028.
            tmpData = BitConverter.GetBytes(parameter.Ptsa.f1);
            regByte[28] = (ushort)((tmpData[1] << 8) + tmpData[0]);
            regByte[29] = (ushort)((tmpData[3] << 8) + tmpData[2]);
            tmpData = BitConverter.GetBytes(parameter.Ptsa.t1);
            regByte[30] = (ushort)((tmpData[1] << 8) + tmpData[0]);
            regByte[31] = (ushort)((tmpData[3] << 8) + tmpData[2]);
            tmpData = BitConverter.GetBytes(parameter.Ptsa.t2);
            regByte[32] = (ushort)((tmpData[1] << 8) + tmpData[0]);
            regByte[33] = (ushort)((tmpData[3] << 8) + tmpData[2]);
            tmpData = BitConverter.GetBytes(parameter.Ptsa.p1);
            regByte[34] = (ushort)((tmpData[1] << 8) + tmpData[0]);
            regByte[35] = (ushort)((tmpData[3] << 8) + tmpData[2]);
            tmpData = BitConverter.GetBytes(parameter.Ptsa.p2);
            regByte[36] = (ushort)((tmpData[1] << 8) + tmpData[0]);
            regByte[37] = (ushort)((tmpData[3] << 8) + tmpData[2]);
            // From index 38 on, the PTSA fields take one register each instead of two.
            regByte[38] = (ushort)parameter.Ptsa.t365Di;
            regByte[39] = (ushort)parameter.Ptsa.s365Di;
            regByte[40] = (ushort)parameter.Ptsa.t420Di;
            regByte[41] = (ushort)parameter.Ptsa.s420Di;
            regByte[42] = parameter.Ptsa.avgNum;
            regByte[43] = parameter.Ptsa.cT365;
            regByte[44] = parameter.Ptsa.cS365;
            regByte[45] = parameter.Ptsa.cT420;
            regByte[46] = parameter.Ptsa.cS420;
            regByte[47] = parameter.Ptsa.rsv;//ptsa para end

            //temo
            tmpData = BitConverter.GetBytes(parameter.Temperature.temp_k);
            regByte[48] = (ushort)((tmpData[1] << 8) + tmpData[0]);
            regByte[49] = (ushort)((tmpData[3] << 8) + tmpData[2]);
            tmpData = BitConverter.GetBytes(parameter.Temperature.temp_b);
            regByte[50] = (ushort)((tmpData[1] << 8) + tmpData[0]);
            regByte[51] = (ushort)((tmpData[3] << 8) + tmpData[2]);
            tmpData = BitConverter.GetBytes(parameter.UserDefineConductivity);
            regByte[52] = (ushort)((tmpData[1] << 8) + tmpData[0]);
            regByte[53] = (ushort)((tmpData[3] << 8) + tmpData[2]);
            regByte[54] = (ushort)parameter.PtsaCalSolution;
            regByte[55] = (ushort)parameter.CondCalSolution;
            tmpData = BitConverter.GetBytes(parameter.temp_Rx);
            regByte[56] = (ushort)((tmpData[1] << 8) + tmpData[0]);
            regByte[57] = (ushort)((tmpData[3] << 8) + tmpData[2]);

            // Four min/max pairs fill indices 58 to 65, so AutoCurrent must have at least four
            // entries.
            regByte[58] = (ushort)parameter.Ptsa2.AutoCurrent[0].Min;
            regByte[59] = (ushort)parameter.Ptsa2.AutoCurrent[0].Max;
            regByte[60] = (ushort)parameter.Ptsa2.AutoCurrent[1].Min;
            regByte[61] = (ushort)parameter.Ptsa2.AutoCurrent[1].Max;
            regByte[62] = (ushort)parameter.Ptsa2.AutoCurrent[2].Min;
            regByte[63] = (ushort)parameter.Ptsa2.AutoCurrent[2].Max;
            regByte[64] = (ushort)parameter.Ptsa2.AutoCurrent[3].Min;
            regByte[65] = (ushort)parameter.Ptsa2.AutoCurrent[3].Max;
            // Rsv starts at index 66 and the next field is at 74, so eight values fit. Any further
            // value lands in slots that later assignments overwrite.
            for (int i = 0; i < parameter.Ptsa2.Rsv.Length; i++)
            {
                regByte[66 + i] = (ushort)parameter.Ptsa2.Rsv[i];
            }


            regByte[74] = (ushort)parameter.PtsaNameFlag;
            //Each register keeps two bytes(char)
            for (int i = 0; i < (parameter.PtsaName.Length / 2); i++)
            {
                // Two name elements share one register, with the second in the high byte, so a
                // name starting "AB" gives 0x4241 ('B' << 8 | 'A'). Only Length / 2 pairs are
                // written, so an odd last element is dropped. Indices 75 to 79 hold ten elements
                // before PtsaFactor at 80.
                regByte[75 + i] =
                    (ushort)((parameter.PtsaName[(i << 1) + 1] << 8) + (parameter.PtsaName[i << 1]));
            }
            tmpData = BitConverter.GetBytes(parameter.PtsaFactor);
            regByte[80] = (ushort)((tmpData[1] << 8) + tmpData[0]);
            regByte[81] = (ushort)((tmpData[3] << 8) + tmpData[2]);

            for (int i = 0; i < parameter.Rsv2.Length; i++)
            {
                // Rsv2 fills the rest of the block from index 82. It must fit in GetRegLength() -
                // 82 entries, or building the array throws before anything is sent.
                regByte[82 + i] = (ushort)parameter.Rsv2[i];
            }

            bool res = false;
            try
            {
                // One write-multiple request carries the whole image. Any exception, including a
                // cancelled task, is swallowed without a log entry and leaves the result false.
                await base.WriteMultipleRegisters(this.SlaveAddress, startAddress, regByte);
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

        /// <summary>
        /// Writes only f1, t1 and t2 as three two-register floats, with the same low-word-first
        /// packing as SetParameters, and reports the outcome as the string "success" or "failed"
        /// rather than a bool.
        /// </summary>
        public async Task<string> PtsaWrtieAdvanceCalParameters(float f1,float t1,float t2)
        {

            ushort startAddress = Sp350AdvanceCalReg;
            ushort[] regByte = new ushort[Sp350AdvanceCalRegNum];//6

            byte[] tmpData = BitConverter.GetBytes(f1);
            regByte[0] = (ushort)((tmpData[1] << 8) + tmpData[0]);
            regByte[1] = (ushort)((tmpData[3] << 8) + tmpData[2]);
            tmpData = BitConverter.GetBytes(t1);
            regByte[2] = (ushort)((tmpData[1] << 8) + tmpData[0]);
            regByte[3] = (ushort)((tmpData[3] << 8) + tmpData[2]);
            tmpData = BitConverter.GetBytes(t2);
            regByte[4] = (ushort)((tmpData[1] << 8) + tmpData[0]);
            regByte[5] = (ushort)((tmpData[3] << 8) + tmpData[2]);

            var res = "failed";
            try
            {
                await base.WriteMultipleRegisters(this.SlaveAddress, startAddress, regByte);
                res = "success";
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception e)
            {
                // Other exceptions are logged before "failed" is returned; a cancellation returns
                // "failed" without logging.
                LogUtil.Info(e.ToString());
            }
            return res;
        }
    }
}
