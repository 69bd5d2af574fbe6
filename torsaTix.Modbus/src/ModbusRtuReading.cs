/*
 * Reads a probe measurement from one or two register blocks through a ModbusRtuMaster, then
 * converts the raw words with a supplied parser. Register addresses, lengths and the parser are
 * delegates given at construction and called on each request, so their values can change between
 * reads. A failed reading comes back as null. The exception is a timeout on a simulator stream
 * with a corrosion master, which yields a synthetic CorrosionReading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Modbus;
using Modbus.Device;
using Modbus.IO;
using torsaTix.Model;

namespace torsaTix.Modbus
{
    public class ModbusRtuReading : IModbusRtuReading
    {
        /// <summary>
        /// i is only read in this class, so it stays 0; it seeds random and scales the simulated
        /// values.
        /// </summary>
        static int i = 0;
        static Random random = new Random(i);
        protected ModbusRtuMaster RtuMaster;
        protected Func<ushort> GetReadingReg;
        protected Func<ushort> GetReadingLength;
        protected Func<ushort> GetReading1Reg;
        protected Func<ushort> GetReading1Length;
        protected Func<ushort[], ProbeReading> ParseReading;

        public ModbusRtuReading(ModbusRtuMaster rtuMaster,
            Func<ushort> getReadingReg, Func<ushort> getReadingLength,
            Func<ushort[], ProbeReading> parseReading,
        Func<ushort> getReading1Reg, Func<ushort> getReading1Length)
        {
            RtuMaster = rtuMaster;
            GetReadingReg = getReadingReg;
            GetReadingLength = getReadingLength;
            ParseReading = parseReading;
            GetReading1Reg = getReading1Reg;
            GetReading1Length = getReading1Length;
        }

        public async Task<ProbeReading> RequestReadingAsyc()
        {
            ProbeReading reading = null;
            try
            {
                // A second block length of 0 means a single read. Otherwise both blocks are read
                // in turn and joined, first block then second, before parsing.
                if (GetReading1Length() == 0)
                {
                    var registers = await RtuMaster.ReadMultipleRegisters(GetReadingReg(), GetReadingLength());
                    if (registers.Length == GetReadingLength())
                    {
                        reading = ParseReading(registers);
                    }
                }
                else
                {
                    var registers = await RtuMaster.ReadMultipleRegisters(GetReadingReg(), GetReadingLength());
                    var registers1 = await RtuMaster.ReadMultipleRegisters(GetReading1Reg(), GetReading1Length());
                    List<ushort> registerList = new List<ushort>();
                    registerList.AddRange(registers);
                    registerList.AddRange(registers1);
                    // The joined length must equal the sum of both requested lengths, or the
                    // reading stays null.
                    if (registerList.Count == (GetReadingLength() + GetReading1Length()))
                    {
                        reading = ParseReading(registerList.ToArray());
                    }
                }
            }
            catch (SlaveException) { }
            catch (TaskCanceledException)
            {
                if (RtuMaster.Transport.StreamResource.Simulator)
                {
                    if (RtuMaster is CorrosionModbusRtuMaster)
                    {
                        // With i at 0, the simulated corrosion value is 3.5 plus 0.00 to 0.09 and
                        // pitting is 70 plus 0.0 to 0.9. The mA fields map these linearly onto 4
                        // to 20 mA over ranges of 0 to 5 and 0 to 120, so 3.5 gives 15.2 mA and 70
                        // gives about 13.33 mA.
                        float corrosionReading = 3.5f * (1 - 0.02f * i) + ((float)(random.Next(10))) / 100;
                        float pittingReading = 70 * (1 - 0.01f * i) + ((float)(random.Next(10))) / 10;
                        reading = new CorrosionReading(ProductId.ModbusRtu)
                        {
                            Reading = corrosionReading,
                            Corrosion_mA = corrosionReading / 5 * 16 + 4,
                            Pitting = pittingReading,
                            Pitting_mA = pittingReading / 120 * 16 + 4,
                            Temperature = 20,
                        };
                    }
                }
            }
            return reading;
        }
    }
}
