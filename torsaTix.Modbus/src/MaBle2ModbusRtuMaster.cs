/*
 * Extends the SpXXX RTU master with a parameter block starting at holding register 43000, a
 * function register at 44004, and helpers that read a 32-bit integer or a float from two
 * registers. GetPara reads the whole block and hands it to MaBle2Para.Parse, and SetPara converts
 * a MaBle2Para back to registers and writes them in one request. Reboot requests go through
 * WriteFuncReg, which writes a single command code. Every method catches its own exceptions and
 * returns false or null instead of throwing; it logs all of them except cancellations.
 */
using System;
using System.Threading.Tasks;
using Modbus.IO;
using torsaTix.Model;

namespace torsaTix.Modbus
{
    public class MaBle2ModbusRtuMaster : SpXXXModbusRtuMaster
    {
        public const UInt16 ParaRegAddr = 43000;
        /// <summary>
        /// Instance field taken from MaBle2Para.GetLength when the object is built. GetPara and
        /// SetPara both require exactly this many registers, so it must agree with what Parse and
        /// ConvertToReg produce.
        /// </summary>
        public UInt16 ParaRegNum = MaBle2Para.GetLength();

        public const UInt16 FuncRegAddr = 44004;
        public const ushort FuncRegNum = 1;
        /// <summary>
        /// Command codes written to the function register: RebootCPU sends 2 and RebootRN4870 sends
        /// 9.
        /// </summary>
        public const UInt16 Func_CPU_Reboot = 2;
        public const UInt16 Func_Btle_Reboot = 9;

        public MaBle2ModbusRtuMaster(IStreamResource streamResource, byte slaveAddress, string mac) : base(streamResource, slaveAddress, mac)
        {
        }

        /// <summary>
        /// Writes one command value to register 44004 with a multiple-register write. Returns true
        /// only when the write completes. Returns false on cancellation without logging, and false
        /// on any other exception after logging it.
        /// </summary>
        public async Task<bool> WriteFuncReg(ushort RegValue)
        {
            UInt16 writeReg = FuncRegAddr;
            UInt16[] writeRegValue = { RegValue };

            bool res = false;
            try
            {
                //写功能寄存器
                await WriteMultipleRegisters(SlaveAddress, writeReg, writeRegValue);
                res = true;
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception e)
            {
                LogUtil.Info(e.ToString());
            }
            return res;
        }

        public async Task<bool> RebootRN4870()
        {
            return (await WriteFuncReg(Func_Btle_Reboot));
        }

        public async Task<bool> RebootCPU()
        {
            return (await WriteFuncReg(Func_CPU_Reboot));
        }

        public async Task<MaBle2Para> GetPara()
        {
            MaBle2Para parameter = null;
            UInt16 readReg = ParaRegAddr;
            UInt16 regCount = ParaRegNum;

            try
            {
                // Reads the whole parameter block in one request, so the device must expose all
                // ParaRegNum registers contiguously from 43000.
                ushort[] registers = await ReadHoldingRegistersAsync(SlaveAddress, readReg, regCount);
                // A null or short reply leaves parameter null, so callers get null both for a
                // failed read and for a length mismatch.
                if (registers != null && registers.Length == regCount)
                {
                    parameter = new MaBle2Para();
                    parameter.Parse(registers);
                }
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception e)
            {
                LogUtil.Info(e.ToString());
            }
            return parameter;
        }

        public async Task<bool> SetPara(MaBle2Para parameter)
        {
            UInt16 writeReg = ParaRegAddr;

            UInt16 regCount = ParaRegNum;
            // The instance converts the object passed to it, which is normally itself.
            ushort[] registers = parameter.ConvertToReg(parameter);
            // A conversion of the wrong size is rejected before the bus is touched, and this false
            // looks the same as a failed write.
            if (registers.Length != regCount) return false;

            bool res = false;
            try
            {
                await WriteMultipleRegisters(SlaveAddress, writeReg, registers);
                res = true;
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception e)
            {
                LogUtil.Info(e.ToString());
            }
            return res;
        }

        public async Task<uint[]> ReadUint32(ushort ModbusAddr, ushort RegAddr)
        {
            // RegAddr is treated as 1-based and turned into the 0-based protocol address, so
            // RegAddr 1 reads from register 0.
            ushort startReg = (ushort)(RegAddr - 1);
            ushort len = 2;
            // The slave address is cast to a byte, so only the low 8 bits of ModbusAddr are used.
            byte slave = (byte)ModbusAddr;

            try
            {
                ushort[] registers = await ReadHoldingRegistersAsync(slave, startReg, len);
                if (registers != null && registers.Length == len)
                {
                    uint[] value = new uint[1];
                    // The low word comes first. For registers {0x5678, 0x1234}, the high word
                    // 0x1234 is shifted to 0x12340000 and 0x5678 is added, giving 0x12345678.
                    value[0] = registers[1];
                    value[0] <<= 16;
                    value[0] += registers[0];

                    // Wrapped in a one-element array so that null can signal failure.
                    return value;
                }
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception e)
            {
                LogUtil.Info(e.ToString());
            }

            return null;
        }

        public async Task<float[]> ReadFloat(ushort ModbusAddr, ushort RegAddr)
        {
            ushort startReg = (ushort)(RegAddr - 1);
            ushort len = 2;
            byte slave = (byte)ModbusAddr;

            try
            {
                ushort[] registers = await ReadHoldingRegistersAsync(slave, startReg, len);
                if (registers != null && registers.Length == len)
                {
                    float[] value = new float[1];
                    // GetSingle takes the high word first, so registers[1] is passed as the high
                    // half, matching the low-word-first order of ReadUint32.
                    value[0] = global::Modbus.Utility.ModbusUtility.GetSingle(registers[1], registers[0]);

                    return value;
                }
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception e)
            {
                LogUtil.Info(e.ToString());
            }

            return null;
        }
    }
}
