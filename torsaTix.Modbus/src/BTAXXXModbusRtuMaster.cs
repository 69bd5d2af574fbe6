/*
 * Drives a BTAXXX module over Modbus RTU through fixed holding-register addresses. These cover the
 * Modbus address (42000) and the parameter block (43000), which holds the work mode, bound MAC and
 * name slots, and CR settings. They also cover the scan area (44000), the online device records
 * (45000) and the DAC output command (49074). Every operation is one read or one multi-register
 * write through the base master. Reads return null on a short reply or an exception; writes return
 * true only if no exception was raised. Scanning runs in order: StartScan writes 1 to 44000,
 * GetScanDeviceNum reads the count at 44001, and GetScanDevice reads 18-register records from
 * 44002.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using torsaTix.Model;
using Modbus.Device;
using Modbus.IO;
using Modbus.Utility;
using System.IO.Ports;

namespace torsaTix.Modbus
{
    public class BTAXXXModbusRtuMaster : SpXXXModbusRtuMaster
    {
        ushort BTAXXXModbusAddrReg = 42000;
        ushort BTAXXXParaReg = 43000;
        /// <summary>
        /// Public values a caller can pass to SetBTLEWorkMode.
        /// </summary>
        public ushort BTLE_Perphral = 1;	
        public ushort BTLE_Observer = 3;
        /// <summary>
        /// Lies inside the block GetPara reads from 43000, so a later GetPara reflects what was
        /// written here.
        /// </summary>
        ushort BTAXXXBTLEWorkModeReg = 43016; //设置寄存器
        ushort BTAXXXSetDACOutputReg = 49074;
        /// <summary>
        /// Bound MAC slots are eight registers each from 43019, so four slots end at 43050, just
        /// before the name slots at 43051.
        /// </summary>
        ushort BTAXXXBTLEBoundMacReg = 43019;   //设置寄存器
        ushort BTAXXXBTLEBoundNameReg = 43051;  //设置寄存器
        ushort BTAXXXBTLEBoundCRFlagReg = 43087;    //设置寄存器
        /// <summary>
        /// An array of four registers written here ends at 43086, just before the CR flag register
        /// at 43087.
        /// </summary>
        ushort BTAXXXBTLEBoundCRLocalizdMaxReg = 43083; //设置寄存器
        ushort BTAXXXStartScanReg = 44000;  //设置寄存器
        ushort BTAXXXScanDeviceNumReg = 44001;
        ushort BTAXXXScanDeviceListReg = 44002;
        ushort BTAXXXOnlineReg = 45000;

        public BTAXXXModbusRtuMaster(IStreamResource streamResource, byte slaveAddress, string mac) :
              base(streamResource, slaveAddress, mac)
        {
        }

        /// <summary>
        /// Same single-register read as BTAX00ModbusRtuMaster: a one-element array on success, null
        /// otherwise, and exceptions are not logged.
        /// </summary>
        public async Task<ushort[]> GetModbusAddr()
        {
            ushort add = BTAXXXModbusAddrReg; ;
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
            }
            return null;
        }
        public async Task<bool> SetModbusAddr(ushort ModbusAddr)
        {
            ushort add = BTAXXXModbusAddrReg;
            ushort[] value = new ushort[1];
            value[0] = ModbusAddr;
            bool res = false;
            try
            {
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
        public async Task<BTAXXX_Para> GetPara()
        {
            BTAXXX_Para parameter = null;
            ushort add = BTAXXXParaReg;
            ushort count = BTAXXX_Para.GetLength();
            try
            {
                ushort[] result = await ReadHoldingRegistersAsync(SlaveAddress, add, count);
                if (result != null && result.Length == count)
                {
                    parameter = new BTAXXX_Para();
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
        /// <summary>
        /// The value is written as given with no range check; compare it with BTLE_Perphral and
        /// BTLE_Observer.
        /// </summary>
        public async Task<bool> SetBTLEWorkMode(ushort WorkMode)
        {
            ushort add = BTAXXXBTLEWorkModeReg;
            ushort[] value = new ushort[1];
            value[0] = WorkMode;
            bool res = false;
            try
            {
                await WriteMultipleRegisters(SlaveAddress, add, value);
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
        /// <summary>
        /// Sends a four-register command: on/off flag, channel index, then the current as a float
        /// split across two registers.
        /// </summary>
        public async Task<bool> SetDACOutput(bool IsOn, int Index, float Current)
        {
            ushort add = BTAXXXSetDACOutputReg; ;
            ushort[] data = new ushort[4];
            if (IsOn)
            {
                data[0] = 1;
                data[1] = (ushort)Index;
                // On a little-endian machine tmp[0] is the lowest byte, so data[2] holds the low
                // word and data[3] the high word: 12.0f (0x41400000) gives data[2] = 0x0000 and
                // data[3] = 0x4140.
                byte[] tmp = System.BitConverter.GetBytes(Current);
                data[2] = (ushort)((tmp[1] << 8) + tmp[0]);
                data[3] = (ushort)((tmp[3] << 8) + tmp[2]);
            }
            else
            {
                // Turning off leaves registers 2 and 3 at zero, so no current value is sent.
                data[0] = 0;
                data[1] = (ushort)Index;
            }
            bool res = false;
            try
            {
                await WriteMultipleRegisters(SlaveAddress, add, data);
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
        public async Task<bool> SetBoundMac(int sel, string Mac)
        {
            ushort add = BTAXXXBTLEBoundMacReg;
            // Each slot is eight registers: sel 1 writes from 43027.
            add=(ushort)(add+sel * 8);
            ushort cnt = 8;
            // The loop below reads indices 0 to 15, so tmp must have at least 16 elements.
            char[] tmp = ModbusUtility.ConvertStringToChar(Mac, 16);
            ushort[] data = new ushort[cnt];
            for (int i = 0; i < cnt; i++)
            {
                // Each register holds two characters with the second in the high byte: "AB" gives
                // 0x4241. The ushort shift keeps only the low byte of the high-side character.
                data[i] = tmp[i * 2 + 1];
                data[i] <<= 8;
                data[i] += tmp[i * 2];
            }
            bool res = false;
            try
            {
                await WriteMultipleRegisters(SlaveAddress, add, data);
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
        public async Task<bool> SetBoundName(int sel, string Name)
        {
            ushort add = BTAXXXBTLEBoundNameReg;
            // Name slots are also eight registers: sel 0 starts at 43051 and sel 1 at 43059.
            add = (ushort)(add + sel * 8);
            ushort cnt = 8;
            char[] tmp = ModbusUtility.ConvertStringToChar(Name, 16);
            ushort[] data = new ushort[cnt];
            for (int i = 0; i < cnt; i++)
            {
                data[i] = tmp[i*2+1];
                data[i]<<= 8;
                data[i]+=tmp[i*2];
            }
            bool res = false;
            try
            {
                await WriteMultipleRegisters(SlaveAddress, add, data);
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
        public async Task<bool> SetBoundCRFlag(ushort flag)
        {
            ushort add = BTAXXXBTLEBoundCRFlagReg;
            ushort[] value = new ushort[1];
            value[0] = flag;
            bool res = false;
            try
            {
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
        public async Task<bool> SetBoundCRLocalizdMax(ushort[] Max)
        {
            ushort add = BTAXXXBTLEBoundCRLocalizdMaxReg;
            ushort cnt = (ushort)Max.Length; ;
            bool res = false;
            try
            {
                // Writes as many registers as Max holds, starting at 43083, with no length check.
                await WriteMultipleRegisters(SlaveAddress, add, Max);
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
        public async Task<bool> StartScan()
        {
            ushort add = BTAXXXStartScanReg;
            ushort[] value = new ushort[1];
            // Only the value 1 is ever written to the scan register.
            value[0] = 1;
            bool res = false;
            try
            {
                await WriteMultipleRegisters(SlaveAddress, add, value);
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
        public async Task<ushort[]> GetScanDeviceNum()
        {
            ushort add = BTAXXXScanDeviceNumReg;
            ushort count = 1;
            try
            {
                ushort[] result = await ReadHoldingRegistersAsync(SlaveAddress, add, count);
                if (result != null && result.Length == count)
                {
                    // The count is returned as a one-element array; GetScanDevice indexes records
                    // from 0 up to that count minus one.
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
        //获取一个设备参数，18个寄存器
        public async Task<ushort[]> GetScanDevice(int index)
        {
            ushort addroft = 18;
            ushort add = BTAXXXScanDeviceListReg;
            // Records are 18 registers each, returned raw without parsing: index 3 reads 44056 to
            // 44073.
            add = (ushort)(add + addroft * index);
            ushort count = 18;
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
        public async Task<BTAXXX_OnlinDevice> GetOnlineDevice(int index)
        {
            BTAXXX_OnlinDevice parameter = null;
            ushort count = BTAXXX_OnlinDevice.GetLength();
            ushort add = BTAXXXOnlineReg;
            // The stride equals the record length, so records sit back to back from 45000; index 2
            // starts at 45000 + 2 × GetLength().
            add = (ushort)(add + count * index);
            try
            {
                ushort[] result = await ReadHoldingRegistersAsync(SlaveAddress, add, count);
                if (result != null && result.Length == count)
                {
                    parameter = new BTAXXX_OnlinDevice();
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
            // Reached only on failure, with parameter still null.
            return parameter;
        }
    }
}
