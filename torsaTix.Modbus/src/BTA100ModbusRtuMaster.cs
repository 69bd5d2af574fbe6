/*
 * Reads and writes the BTA100 parameter block as one contiguous run of holding registers starting
 * at 43000, using the base master's ReadHoldingRegistersAsync and WriteMultipleRegisters. GetPara
 * reads BTA100.GetLength() registers and hands them to BTA100.Parse only when the full count comes
 * back. SetPara packs the object's byte arrays and numbers back into a register array of that same
 * length. Both methods swallow task cancellation silently, log any other exception, and report
 * failure as null or false instead of throwing.
 */
using System;
using System.Threading.Tasks;
using torsaTix.Model;
using Modbus.Device;
using Modbus.IO;
using Modbus.Utility;
using System.IO.Ports;

namespace torsaTix.Modbus
{
    public class BTA100ModbusRtuMaster : SpXXXModbusRtuMaster
    {
        /// <summary>
        /// Base register of the parameter block; reads and writes both start here, so the register
        /// layout used by SetPara must match what BTA100.Parse expects.
        /// </summary>
        ushort BTA100ParaReg = 43000;
        /// <summary>
        /// SetPara writes BTLEWorkMode into the high byte of register 34 of the block, so a mode
        /// value must fit in one byte.
        /// </summary>
        public enum BTLE_WORK_MODE
        {
            BTLE_Stop = 0,
            BTLE_Perphral = 1,	
            BTLE_Cetral = 2,
            BTLE_Observer= 3,
        }

        public BTA100ModbusRtuMaster(IStreamResource streamResource, byte slaveAddress, string mac) :
              base(streamResource, slaveAddress, mac)
        {
        }

        public async Task<BTA100> GetPara()
        {
            BTA100 parameter = null;
            ushort add = BTA100ParaReg;
            ushort count =BTA100.GetLength();
            try
            {
                ushort[] result = await ReadHoldingRegistersAsync(SlaveAddress, add, count);
                // A null or short reply leaves parameter null, so callers get null for both a
                // failed read and a partial one.
                if (result != null && result.Length == count)
                {
                    parameter = new BTA100();
                    parameter.Parse(result);
                }
            }
            catch (TaskCanceledException tce)
            {
            }
            catch (System.Exception ec)
            {
                LogUtil.Info(ec.ToString());
            }
            return parameter;
        }
        public async Task<bool> SetPara(BTA100 parameter)
        {
            ushort add = BTA100ParaReg;
            ushort[] sets = new ushort[BTA100.GetLength()];
            // Packs two bytes per register with the odd-index byte high: bytes 0x12, 0x34 become
            // 0x3412. An odd trailing byte is dropped, because the loop runs Length / 2 times.
            for (int j = 0; j < parameter.BTLEMac.Length / 2; j++)
            {
                sets[j] = (ushort)((parameter.BTLEMac[j * 2 + 1] << 8) + parameter.BTLEMac[j * 2]);
            }
            for (int j = 0; j < parameter.BTLEVersion.Length / 2; j++)
            {
                // Version starts at register offset 8, device name at 16 and device MAC at 24, so
                // each byte field gets eight registers (16 bytes) in the block.
                sets[8 + j] = (ushort)((parameter.BTLEVersion[j * 2 + 1] << 8) + parameter.BTLEVersion[j * 2]);
            }
            for (int j = 0; j < parameter.DeviceName.Length / 2; j++)
            {
                sets[16 + j] = (ushort)((parameter.DeviceName[j * 2 + 1] << 8) + parameter.DeviceName[j * 2]);
            }
            for (int j = 0; j < parameter.DeviceMac.Length / 2; j++)
            {
                sets[24 + j] = (ushort)((parameter.DeviceMac[j * 2 + 1] << 8) + parameter.DeviceMac[j * 2]);
            }
            sets[32] = parameter.DAC4mA;
            sets[33] = parameter.DAC20mA;
            // Rsv goes in the low byte and the work mode in the high byte: Rsv 0 with mode 2 gives
            // 0x0200.
            sets[34] = (ushort)((parameter.Rsv) + (parameter.BTLEWorkMode << 8));
            bool res = false;
            try
            {
                await WriteMultipleRegisters(SlaveAddress, add, sets);
                // Set only when the write finishes without an exception; a cancelled or failed
                // write returns false.
                res = true;
            }
            catch (TaskCanceledException tce)
            {
            }
            catch (System.Exception ec)
            {
                LogUtil.Info(ec.ToString());
            }
            return res;
        }

    }
}
