/*
 * Starts a YMODEM upload with the single byte 0x31 whatever isUser is. Success needs a 59-byte
 * reply whose last byte is 'C'.
 */
using Modbus.IO;
using System;
using System.Threading.Tasks;

namespace torsaTix.Modbus.Boot
{
    public class CR200YModemBoot : YModemBoot
    {
        public CR200YModemBoot(IStreamResource stream) : base(stream)
        { }

        protected override async Task<bool> StartYmodemAsync(bool isUser)
        {
            byte[] cmdBuffer = new byte[1] { 0x31 };
            var response = await StreamResource.WriteReadAsync(cmdBuffer, 59);
            return response != null && response.Length == 59 && response[58] == 'C';
        }
    }
}
