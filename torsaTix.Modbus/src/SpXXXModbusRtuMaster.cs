/*
 * Shared base for the SP-series RTU masters: it fixes the product block address and the command
 * register, and offers overridable placeholders for reading and writing the product. It also sets
 * the device clock and reads or writes the eight-register device name. Each network method here
 * catches cancellation quietly, logs any other exception, and returns a failure value (false or an
 * empty string) instead of throwing.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Modbus.IO;
using Modbus.Utility;
using torsaTix.Model;
using torsaTix.Modbus.SubFuncCode;

namespace torsaTix.Modbus
{
    public abstract class SpXXXModbusRtuMaster : ModbusRtuSfcMaster
    {
        #region Paramters

        /// <summary>
        /// Start of the product block; SP910OILModbusRtuMaster reuses it as SP910OILReg.
        /// </summary>
        protected const ushort Sp910PtsaReg = 43000;

        protected const ushort Sp910PtsaRegNum = 52;

        // Named by pH_ORP_ItemViewModel (SoftReset written with 10); 43005 is the command register the boot entries write 10 to.
        public enum CommandRegister : ushort { SoftReset = 43005 }

        #endregion

        public SpXXXModbusRtuMaster(IStreamResource streamResource, byte slaveAddress, string mac)
            : base(streamResource, slaveAddress, mac)
        {
        }

        /// <summary>
        /// The base returns a null Task reference, not a completed task, so a caller on a class
        /// that does not override it must test for null before awaiting.
        /// </summary>
        public virtual Task<SP910PtsaProduct> GetPtsaProduct()
        {
            return null;
        }

        /// <summary>
        /// The default only yields once and does nothing with ptsa or progress.
        /// </summary>
        public virtual async Task SetPtsaProduct(SP910PtsaProduct ptsa, IProgressDialog progress)
        {
            await Task.Yield();
        }

        public async Task<bool> SetSystemDateTime()
        {
            try
            {
                ushort[] regs = new ushort[3];
                // Seconds since the Unix epoch, taken from local DateTime.Now and truncated to
                // uint. The value is sent high word first, so 0x12345678 becomes regs[0] = 0x1234
                // and regs[1] = 0x5678. This is the opposite word order from the BitConverter
                // packing in SP910OILModbusRtuMaster. regs[2] stays zero but is still written.
                TimeSpan ts = DateTime.Now - new DateTime(1970, 1, 1);
                uint value = (uint)ts.TotalSeconds;
                regs[0] = (ushort)(value >> 16);
                regs[1] = (ushort)value;
                // This overload takes no slave address argument, unlike the other writes here.
                await this.WriteMultipleRegisters((ushort)49006, regs);
                return true;
            }
            catch (System.Threading.Tasks.TaskCanceledException)
            {
                return false;
            }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }
            return false;
        }

        #region Device Name

        public async Task<string> ReadDeviceName()
        {
            try
            {
                var regs = await ReadHoldingRegistersAsync(this.SlaveAddress, SysDeviceNameReg, SysDeviceNameRegNum);
                // Only an eight-register reply is decoded; any other reply, a cancellation or an
                // error yields string.Empty.
                if (regs != null && regs.Length == 8)
                {
                    return ModbusUtility.GetString(regs, 0, 8);
                }
            }
            catch (System.Threading.Tasks.TaskCanceledException)
            {
            }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }
            return string.Empty;
        }

        public async Task<bool> SetDeviceName(string name)
        {
            ushort[] regs = new ushort[8];
            // Names longer than eight characters are cut to eight before packing. A null name
            // throws here, outside the try.
            ModbusUtility.SetString(regs, 0, 8, name.Substring(0, Math.Min(name.Length, 8)));
            try
            {
                // The eight registers go out as two four-register writes, the second at the fixed
                // address 41010. If the first write fails, the second is skipped; if the second
                // fails, the first half has already been written.
                ushort[] regPart1 = SubArrayHelper.SubArray(regs, 0, 4);
                await WriteMultipleRegisters(this.SlaveAddress, SysDeviceNameReg, regPart1);

                ushort[] regPart2 = SubArrayHelper.SubArray(regs, 4, 4);
                await this.WriteMultipleRegisters(this.SlaveAddress, 41010, regPart2);
                return true;
            }
            catch (System.Threading.Tasks.TaskCanceledException)
            {
            }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }
            return false;
        }
        #endregion
    }
}
