/*
 * Reads and writes an EM400 parameter block as one run of holding registers starting at 43000,
 * using the Modbus read and write calls inherited from SP700ModbusRtuMaster. GetParameters fetches
 * the block and hands it to EM400Parameter.Parse. SetParameters packs the same fields back into a
 * register array in a fixed order and writes it in a single request. Both methods take the block
 * length from EM400Parameter.GetRegLength, so the read size, the write size and the packing layout
 * must stay in step with that class.
 */
using System;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions.Contracts;
using torsaTix.Model;
using torsaTix.Mldp;
using torsaTix.Tcp;
using Modbus.IO;

namespace torsaTix.Modbus
{
    /// <summary>
    /// Adds EM400 parameter read and write on top of the SP700 master; the constructor passes the
    /// stream, slave address and mac straight to the base.
    /// </summary>
    public class EM400ModbusRtuMaster : SP700ModbusRtuMaster
    {
        const ushort EM400ParaReg = 43000;
        /// <summary>
        /// Set once per instance from GetRegLength; it is both the expected read length and the
        /// size of the array written back.
        /// </summary>
        ushort EM400ParaRegNum = EM400Parameter.GetRegLength();
        public EM400ModbusRtuMaster(IStreamResource streamResource, byte slaveAddress, string mac) : base(streamResource, slaveAddress, mac)
        {
        }

        /// <summary>
        /// Returns null instead of throwing when the read fails, times out or returns a block of
        /// the wrong size, so callers must check for null.
        /// </summary>
        public async Task<EM400Parameter> GetParameters()
        {
            EM400Parameter parameter = null;
            ushort startAddress = EM400ParaReg;
            ushort numberOfPoints = EM400ParaRegNum;
            try
            {
                var registers = await ReadHoldingRegistersAsync(SlaveAddress, startAddress, numberOfPoints);
                // A reply whose length differs from the requested count is discarded, leaving
                // parameter null.
                if (registers != null && registers.Length == EM400ParaRegNum)
                {
                    parameter = new EM400Parameter();
                    parameter.Parse(registers);
                }
            }
            catch (TaskCanceledException) { }
            catch (System.IO.IOException) { }
            catch (Exception) { }
            return parameter;
        }

        /// <summary>
        /// Builds the full register image and writes it in one request, returning the string
        /// "success" or "failed". The packing runs before the try, so a null parameter or
        /// sub-object, fewer than four AutoCurrent entries or a register length below 94 throws to
        /// the caller instead of yielding "failed".
        /// </summary>
        public async Task<string> SetParameters(EM400Parameter parameter)
        {
            byte[] bytes;
            ushort startAddress = EM400ParaReg;
            var registers = new ushort[EM400ParaRegNum];

            // Register 0 carries Rsv1 in its high byte and IsSystemParameter in its low byte; for
            // example Rsv1 = 0 and IsSystemParameter = 1 give 0x0001.
            registers[0] = (ushort)((parameter.Rsv1 << 8) + parameter.IsSystemParameter);
            registers[1] = parameter.ParameterVersion;

            // Each field packed this way takes two registers, low word first. BitConverter gives
            // bytes in host order, so on a little-endian host 0x12345678 yields bytes 78 56 34 12,
            // register n = 0x5678 and register n+1 = 0x1234. The same pattern repeats for every
            // two-register field below.
            bytes = System.BitConverter.GetBytes(parameter.Cond.TempCp);
            registers[2] = (ushort)((bytes[1] << 8) + bytes[0]);
            registers[3] = (ushort)((bytes[3] << 8) + bytes[2]);
            bytes = System.BitConverter.GetBytes(parameter.Cond.Rg1);
            registers[4] = (ushort)((bytes[1] << 8) + bytes[0]);
            registers[5] = (ushort)((bytes[3] << 8) + bytes[2]);
            bytes = System.BitConverter.GetBytes(parameter.Cond.Rg2);
            registers[6] = (ushort)((bytes[1] << 8) + bytes[0]);
            registers[7] = (ushort)((bytes[3] << 8) + bytes[2]);
            bytes = System.BitConverter.GetBytes(parameter.Cond.Rg3);
            registers[8] = (ushort)((bytes[1] << 8) + bytes[0]);
            registers[9] = (ushort)((bytes[3] << 8) + bytes[2]);
            bytes = System.BitConverter.GetBytes(parameter.Cond.Rg4);
            registers[10] = (ushort)((bytes[1] << 8) + bytes[0]);
            registers[11] = (ushort)((bytes[3] << 8) + bytes[2]);
            bytes = System.BitConverter.GetBytes(parameter.Cond.Cond_K);
            registers[12] = (ushort)((bytes[1] << 8) + bytes[0]);
            registers[13] = (ushort)((bytes[3] << 8) + bytes[2]);
            bytes = System.BitConverter.GetBytes(parameter.Cond.SampleRX1);
            registers[14] = (ushort)((bytes[1] << 8) + bytes[0]);
            registers[15] = (ushort)((bytes[3] << 8) + bytes[2]);
            bytes = System.BitConverter.GetBytes(parameter.Cond.SampleRX2);
            registers[16] = (ushort)((bytes[1] << 8) + bytes[0]);
            registers[17] = (ushort)((bytes[3] << 8) + bytes[2]);
            bytes = System.BitConverter.GetBytes(parameter.Cond.SampleRX3);
            registers[18] = (ushort)((bytes[1] << 8) + bytes[0]);
            registers[19] = (ushort)((bytes[3] << 8) + bytes[2]);
            bytes = System.BitConverter.GetBytes(parameter.Cond.SampleRX4);
            registers[20] = (ushort)((bytes[1] << 8) + bytes[0]);
            registers[21] = (ushort)((bytes[3] << 8) + bytes[2]);
            bytes = System.BitConverter.GetBytes(parameter.Cond.Cond_B);
            registers[22] = (ushort)((bytes[1] << 8) + bytes[0]);
            registers[23] = (ushort)((bytes[3] << 8) + bytes[2]);
            bytes = System.BitConverter.GetBytes(parameter.Cond.Rlead);
            registers[24] = (ushort)((bytes[1] << 8) + bytes[0]);
            registers[25] = (ushort)((bytes[3] << 8) + bytes[2]);
            bytes = System.BitConverter.GetBytes(parameter.Cond.Intercept);
            registers[26] = (ushort)((bytes[1] << 8) + bytes[0]);
            registers[27] = (ushort)((bytes[3] << 8) + bytes[2]);

            // The Ptsa block continues at register 28: five two-register values fill 28 to 37,
            // then ten single-register values fill 38 to 47.
            bytes = System.BitConverter.GetBytes(parameter.Ptsa.f1);
            registers[28] = (ushort)((bytes[1] << 8) + bytes[0]);
            registers[29] = (ushort)((bytes[3] << 8) + bytes[2]);
            bytes = System.BitConverter.GetBytes(parameter.Ptsa.t1);
            registers[30] = (ushort)((bytes[1] << 8) + bytes[0]);
            registers[31] = (ushort)((bytes[3] << 8) + bytes[2]);
            bytes = System.BitConverter.GetBytes(parameter.Ptsa.t2);
            registers[32] = (ushort)((bytes[1] << 8) + bytes[0]);
            registers[33] = (ushort)((bytes[3] << 8) + bytes[2]);
            bytes = System.BitConverter.GetBytes(parameter.Ptsa.p1);
            registers[34] = (ushort)((bytes[1] << 8) + bytes[0]);
            registers[35] = (ushort)((bytes[3] << 8) + bytes[2]);
            bytes = System.BitConverter.GetBytes(parameter.Ptsa.p2);
            registers[36] = (ushort)((bytes[1] << 8) + bytes[0]);
            registers[37] = (ushort)((bytes[3] << 8) + bytes[2]);
            registers[38] = parameter.Ptsa.t365Di;
            registers[39] = parameter.Ptsa.s365Di;
            registers[40] = parameter.Ptsa.t420Di;
            registers[41] = parameter.Ptsa.s420Di;
            registers[42] = parameter.Ptsa.avgNum;
            registers[43] = parameter.Ptsa.cT365;
            registers[44] = parameter.Ptsa.cS365;
            registers[45] = parameter.Ptsa.cT420;
            registers[46] = parameter.Ptsa.cS420;
            registers[47] = parameter.Ptsa.MaxValue;

            // The temperature calibration pair occupies registers 48 to 51.
            bytes = System.BitConverter.GetBytes(parameter.Temperature.temp_k);
            registers[48] = (ushort)((bytes[1] << 8) + bytes[0]);
            registers[49] = (ushort)((bytes[3] << 8) + bytes[2]);
            bytes = System.BitConverter.GetBytes(parameter.Temperature.temp_b);
            registers[50] = (ushort)((bytes[1] << 8) + bytes[0]);
            registers[51] = (ushort)((bytes[3] << 8) + bytes[2]);

            // Registers 52 and 53 hold the user-defined conductivity; PtsaCalSolution and
            // CondCalSolution follow as single registers 54 and 55.
            bytes = System.BitConverter.GetBytes(parameter.UserDefineConductivity);
            registers[52] = (ushort)((bytes[1] << 8) + bytes[0]);
            registers[53] = (ushort)((bytes[3] << 8) + bytes[2]);
            registers[54] = parameter.PtsaCalSolution;
            registers[55] = parameter.CondCalSolution;

            bytes = System.BitConverter.GetBytes(parameter.temp_Rx);
            registers[56] = (ushort)((bytes[1] << 8) + bytes[0]);
            registers[57] = (ushort)((bytes[3] << 8) + bytes[2]);
            bytes = System.BitConverter.GetBytes(parameter.rxCorr);
            registers[58] = (ushort)((bytes[1] << 8) + bytes[0]);
            registers[59] = (ushort)((bytes[3] << 8) + bytes[2]);
            bytes = System.BitConverter.GetBytes(parameter.temp_R0);
            registers[60] = (ushort)((bytes[1] << 8) + bytes[0]);
            registers[61] = (ushort)((bytes[3] << 8) + bytes[2]);
            bytes = System.BitConverter.GetBytes(parameter.temp_RTDA);
            registers[62] = (ushort)((bytes[1] << 8) + bytes[0]);
            registers[63] = (ushort)((bytes[3] << 8) + bytes[2]);

            // The four AutoCurrent ranges fill registers 64 to 71 as Min, Max pairs.
            registers[64] = parameter.Ptsa2.AutoCurrent[0].Min;
            registers[65] = parameter.Ptsa2.AutoCurrent[0].Max;
            registers[66] = parameter.Ptsa2.AutoCurrent[1].Min;
            registers[67] = parameter.Ptsa2.AutoCurrent[1].Max;
            registers[68] = parameter.Ptsa2.AutoCurrent[2].Min;
            registers[69] = parameter.Ptsa2.AutoCurrent[2].Max;
            registers[70] = parameter.Ptsa2.AutoCurrent[3].Min;
            registers[71] = parameter.Ptsa2.AutoCurrent[3].Max;
            // Reserved words are copied from register 72 upward; 20 entries end at 91, just before
            // the fixed screen and power-off registers.
            for (var i = 0; i < parameter.Ptsa2.Rsv.Length; i++)
            {
                registers[72 + i] = parameter.Ptsa2.Rsv[i];
            }

            // Any index not assigned above keeps the array default of 0 when written.
            registers[92] = parameter.ScreenOffTime;
            registers[93] = parameter.PowerOffTime;

            string res = "failed";
            try
            {
                // Any exception from the write, including a timeout raised as
                // TaskCanceledException, leaves res as "failed".
                await WriteMultipleRegisters(SlaveAddress, startAddress, registers);
                res = "success";

            }
            catch (TaskCanceledException) { }
            catch (Exception) { }
            return res;
        }
    }
}
