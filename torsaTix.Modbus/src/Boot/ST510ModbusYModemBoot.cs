/*
 * Enters the bootloader of an ST510-family device over a Modbus serial stream for a YModem
 * transfer run by YModemBoot. When the stream is a ModbusStreamAdapter not flagged RN4020, it
 * writes 2 to register 44003, drops parity, then reads and logs the banner. It then sends "abc" in
 * one write and logs the menu; failures there are only logged. Every path then sends 0x31 and
 * needs 59 bytes ending in 'C'. EndResumeYmodemAsync logs 315 bytes of closing output, sends 0x33
 * and always reports success.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using Modbus;
using Plugin.BLE.Abstractions;
using torsaTix.Model;

namespace torsaTix.Modbus.Boot
{
    public class ST510ModbusYModemBoot : YModemBoot
    {
        protected ModbusRtuMaster RtuMaster;

        public ST510ModbusYModemBoot(ModbusRtuMaster master, global::Modbus.IO.IStreamResource stream) : base(stream)
        {
            RtuMaster = master;
        }


        protected override async Task<bool> StartYmodemAsync(bool isUser)
        {
            try
            {
                if (StreamResource is ModbusStreamAdapter streamAdapter && streamAdapter.IsRn4020 == false)  // RN 4020
                {

                    // Enter IapBoot Mode
                    await RtuMaster.WritSingleRegister(44003, 2);
                    streamAdapter.SetNoParity();
                    await Task.Delay(1000);//等待RN4020进入BOOT模式

                    var a = await StreamResource.WriteReadAsync(null, 86, 0x00);
                    LogUtil.Info(Encoding.UTF8.GetString(a, 0, a.Length));

                    byte[] txBuffer = Encoding.UTF8.GetBytes("abc");
                    var b = await StreamResource.WriteReadAsync(txBuffer, 823, 0x00);

                    LogUtil.Info(Encoding.UTF8.GetString(b, 0, b.Length));
                }
            }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }

            byte[] abc = { 0x31 };
            byte[] request = await StreamResource.WriteReadAsync(abc, 59, 0x00);
            // request[58] is the last of the 59 bytes, so a short or null reply fails before it is
            // indexed.
            return (request != null) && (request.Length == 59) && (request[58] == 0x43);
        }

        protected override async Task<bool> EndResumeYmodemAsync(bool isUser)
        {
            var x = await StreamResource.WriteReadAsync(null, 315, 0x00);
            LogUtil.Info(Encoding.UTF8.GetString(x, 0, x.Length));

            byte[] b = { 0x33 };
            await StreamResource.WriteReadAsync(b, 0, 0x00);
            return true;
        }
    }
}
