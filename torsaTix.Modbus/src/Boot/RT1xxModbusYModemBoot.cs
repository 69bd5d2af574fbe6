/*
 * Prepares an RT1xx-family device for the YModem transfer that YModemBoot drives, over a Modbus
 * serial stream. On a ModbusStreamAdapter not flagged RN4020, StartYmodemAsync writes 10 to
 * register 43000 through the RTU master, switches to no parity, sends "qwe" one byte at a time and
 * reads the menu. Every path then waits 2 s, clears input, sends 0x31 and checks the reply.
 * EndResumeYmodemAsync drains the closing output and sends 0x33.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using Modbus;
using Plugin.BLE.Abstractions;
using torsaTix.Model;

namespace torsaTix.Modbus.Boot
{
    public class RT1xxModbusYModemBoot : YModemBoot
    {
        protected ModbusRtuMaster RtuMaster;

        public RT1xxModbusYModemBoot(ModbusRtuMaster master, global::Modbus.IO.IStreamResource stream) : base(stream)
        {
            RtuMaster = master;
        }


        protected override async Task<bool> StartYmodemAsync(bool isUser)
        {
            try
            {
                // Exceptions in the entry steps are swallowed, so the final handshake below still
                // runs.
                if (StreamResource is ModbusStreamAdapter streamAdapter && streamAdapter.IsRn4020 == false)  // RN 4020
                {
                    // Enter IapBoot Mode
                    int BootMenuLengthRequest = 200;
                    await RtuMaster.WritSingleRegister(43000, 10);
                    streamAdapter.SetNoParity();
                    await StreamResource.WriteReadAsync(null, 1, 0x00);//随便发送一个字节 ，激活slave，白写
                    await Task.Delay(500);//等待RN4020进入BOOT模式
                    byte[] qwe = System.Text.Encoding.UTF8.GetBytes("qwe");
                    await Task.Delay(500);//等待Slave发送完 打印数据
                    await StreamResource.WriteAsync(qwe, 0, 1, 0x00);
                    await Task.Delay(1);
                    await StreamResource.WriteAsync(qwe, 1, 1, 0x00);
                    await Task.Delay(1);
                    await StreamResource.WriteAsync(qwe, 2, 1, 0x00);
                    await Task.Delay(1000);//等待Slave emit process data
                    streamAdapter.DiscardInBuffer();

                    await StreamResource.WriteReadAsync(null, BootMenuLengthRequest, 0x00);
                }
            }
            catch (Exception)
            {
            }

            await Task.Delay(2000);
            StreamResource.DiscardInBuffer();

            byte[] abc = { 0x31 };
            byte[] request = await StreamResource.WriteReadAsync(abc, 62, 0x00);
            // Success needs exactly 62 bytes, with the last one 0x43, the YModem 'C' start
            // request.
            return (request != null) && (request.Length == 62) && (request[61] == 0x43);
        }

        protected override async Task<bool> EndResumeYmodemAsync(bool isUser)
        {
            // Reads 294 bytes of closing output and waits 5 s before sending 0x33; the result is
            // true whatever comes back.
            await StreamResource.WriteReadAsync(null, 294, 0x00);
            await Task.Delay(5000);

            byte[] b = { 0x33 };
            await StreamResource.WriteReadAsync(b, 0, 0x00);
            return true;
        }
    }
}
