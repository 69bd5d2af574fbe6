/*
 * Talks to a BTAX00 module through two register areas: one Modbus address register at 42000, and a
 * parameter area at 43000. The first register of the parameter area holds the online device count,
 * and fixed-stride device records follow it. Each getter reads holding registers and returns null
 * unless exactly the requested count came back; each setter returns true only if its write
 * completed. Cancellation is always swallowed. Other exceptions are logged by the count and device
 * reads but dropped silently by the address read and write.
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
    public class BTAX00ModbusRtuMaster : SpXXXModbusRtuMaster
    {
        //BTAX00模块偏移YY地址
        ushort BTAX00ModbusAddrReg = 42000;
        ushort BTAX00ParaReg = 43000;
        /// <summary>
        /// Register stride between device records; it is public, so a caller can change it, and
        /// GetOneDevice uses it to find each record.
        /// </summary>
        public ushort BTAX00DeviceMaxSize = 46;
        public async Task<ushort[]> GetModbusAddr()
        {
            ushort add = BTAX00ModbusAddrReg; ;
            ushort count = 1;
            try
            {
                ushort[] result = await ReadHoldingRegistersAsync(SlaveAddress, add, count);
                if (result != null && result.Length == count)
                {
                    // The address comes back as a one-element array rather than a value; null
                    // means the read failed.
                    return result;
                }
            }
            catch (TaskCanceledException tce)
            {
            }
            catch (System.Exception ec)
            {
            }
            return null;
        }
        public async Task<bool> SetModbusAddr(ushort ModbusAddr)
        {
            ushort add = BTAX00ModbusAddrReg;
            ushort[] value = new ushort[1];
            value[0] = ModbusAddr;
            bool res = false;
            try
            {
                // The single address register is written with a multiple-register write of length
                // one.
                await WriteMultipleRegisters(SlaveAddress, add, value);
                res = true;
            }
            catch (TaskCanceledException tce)
            {
            }
            catch (System.Exception ec)
            {
            }
            return res;
        }
        public async Task<ushort[]> GetOnlineDeviceNum()
        {
            // The count shares the block's base register, which is why GetOneDevice skips one
            // register before the first record.
            ushort add =BTAX00ParaReg;
            ushort count = 1;
            try
            {
                ushort[] result = await ReadHoldingRegistersAsync(SlaveAddress, add, count);
                if (result != null && result.Length == count)
                {
                    return result;
                }
            }
            catch (TaskCanceledException tce)
            {
            }
            catch (System.Exception ec)
            {
                LogUtil.Info(ec.ToString());
            }
            return null;
        }

        public async Task<BTAX00_DEVICE> GetOneDevice(ushort Index)
        {
            ushort addOffset = Index;
            // Index 2 gives offset 92, so the read starts at 43000 + 1 + 92 = 43093.
            addOffset = (ushort)(BTAX00DeviceMaxSize * addOffset );
            ushort add =BTAX00ParaReg;
            add++;  //有效参数数量
            add += addOffset;
            // The read length comes from BTAX00_DEVICE.GetLength(), not from the stride, so the
            // two can differ.
            ushort count = BTAX00_DEVICE.GetLength();
            try
            {
                ushort[] result = await ReadHoldingRegistersAsync(SlaveAddress, add, count);
                if (result != null && result.Length == count)
                {
                    BTAX00_DEVICE parameter = new BTAX00_DEVICE();
                    parameter.Parse(result);
                    return parameter;
                }
            }
            catch (TaskCanceledException tce)
            {
            }
            catch (System.Exception ec)
            {
                LogUtil.Info(ec.ToString());
            }
            return null;
        }

        public BTAX00ModbusRtuMaster(IStreamResource streamResource, byte slaveAddress, string mac) :
              base(streamResource, slaveAddress, mac)
        {
        }
    }
}
