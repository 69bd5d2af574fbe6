/*
 * Enters the bootloader of an ST588-family device over a Modbus serial stream for a YModem
 * transfer run by YModemBoot. Entry writes 10 to register 43005, drops parity and raises the read
 * timeout. It then sends "abc" one byte at a time and 0x31, clearing the input buffer between
 * steps; errors are only logged. Success is judged by the length of the next read.
 * EndResumeYmodemAsync logs the closing output and sends 0x33.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using Modbus;
using Plugin.BLE.Abstractions;
using torsaTix.Model;

namespace torsaTix.Modbus.Boot
{
    public class ST588ModbusYModemBoot : YModemBoot
    {
        protected ModbusRtuMaster RtuMaster;

        public ST588ModbusYModemBoot(ModbusRtuMaster master, global::Modbus.IO.IStreamResource stream) : base(stream)
        {
            RtuMaster = master;
        }


        protected override async Task<bool> StartYmodemAsync(bool isUser)
        {
            try
            {
                if (StreamResource is ModbusStreamAdapter streamAdapter && streamAdapter.IsRn4020 == false)  // RN 4020
                {
                    streamAdapter.DiscardInBuffer();
                    await RtuMaster.WritSingleRegister(43005, 10);
                    streamAdapter.SetNoParity();
                    // Nothing in this class restores ReadTimeout afterwards, so the 5000 value
                    // stays for the rest of the transfer.
                    streamAdapter.ReadTimeout = 5000;
                    await StreamResource.WriteReadAsync(null, 70, 0x00);//随便发送一个字节 ，激活slave，白写
                    await Task.Delay(300);
                    byte[] abc = System.Text.Encoding.UTF8.GetBytes("abc");
                    streamAdapter.DiscardInBuffer();
                    await Task.Delay(10);
                    await StreamResource.WriteAsync(abc, 0, 1, 0x00);
                    await Task.Delay(10);
                    await StreamResource.WriteAsync(abc, 1, 1, 0x00);
                    await Task.Delay(10);
                    await StreamResource.WriteAsync(abc, 2, 1, 0x00);
                    await StreamResource.WriteReadAsync(null, 350, 0x00);
                    await Task.Delay(3000);
                    streamAdapter.DiscardInBuffer();

                    byte[] aa = { 0x31 };
                    // 0x31 is written without a read; its reply is collected by the 58-byte read
                    // after the try block. For other stream types, that read runs with nothing
                    // sent first.
                    await StreamResource.WriteAsync(aa, 0, 1, 0x00);
                    streamAdapter.DiscardInBuffer();
                    await Task.Delay(100);
                }
            }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }

            byte[] resp = await StreamResource.WriteReadAsync(null, 58, 0x00);
            // Only the count is checked: 58 or more bytes pass whatever their content, with no
            // test for 'C' as the sibling classes make.
            return resp.Length >= 58;
        }

        protected override async Task<bool> EndResumeYmodemAsync(bool isUser)
        {
            var x = await StreamResource.WriteReadAsync(null, 355, 0x00);
            LogUtil.Info(Encoding.UTF8.GetString(x, 0, x.Length));

            byte[] b = { 0x33 };
            await StreamResource.WriteReadAsync(b, 0, 0x00);
            return true;
        }
    }
}
