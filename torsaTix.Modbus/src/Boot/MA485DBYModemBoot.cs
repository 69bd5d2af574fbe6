/*
 * Starts a YMODEM upload by sending 'U' without reading a reply, waiting two seconds, then reading
 * one byte. isUser is ignored, and only 'C' counts as success.
 */
using Modbus.IO;
using System;
using System.Threading.Tasks;

namespace torsaTix.Modbus.Boot
{
    public class MA485DBYmodemBoot: YModemBoot
    {
        public MA485DBYmodemBoot(IStreamResource stream) : base(stream)
        { }

        protected override async Task<bool> StartYmodemAsync(bool isUser)
        {
            byte[] cmdBuffer = new byte[1] { (byte)'U' };
            await StreamResource.WriteReadAsync(cmdBuffer, 0);
            await Task.Delay(2000);
            var response = await StreamResource.WriteReadAsync(null, 1);
            return response != null && response[0]=='C';
        }
    }
}
