/*
 * Talks to a device boot menu over a raw stream. Commands go through SendCmdAsync, which sends the
 * command byte, discards a BootMenuLength-byte reply, then sends the same byte again and returns
 * only the second reply. That reply is decoded as version text or a YMODEM start acknowledgment.
 */
using Modbus.IO;
using System;
using System.Text;
using System.Threading.Tasks;

namespace torsaTix.Modbus.Boot
{
    public class BootMenuTransport : StreamTransport
    {
        const int BootMenuLength = 203;

        public BootMenuTransport(IStreamResource streamResource) : base(streamResource)
        { }

        public async Task<string> GetVerisonAsync()
        {
            byte funcCode = 0x3F;
            byte[] response = await SendCmdAsync(funcCode, BootMenuLength);

            // The 203-byte reply holds two 14-byte text fields at offsets 0 and 16. Trailing NULs
            // are trimmed before the two are joined by one space.
            string appVersion = Encoding.UTF8.GetString(response, 0, 14);
            string bootVersion = Encoding.UTF8.GetString(response, 16, 14);
            return appVersion.TrimEnd('\0') + " " + bootVersion.TrimEnd('\0');
        }

        public async Task<bool> StartYmodemAsync(bool user=true)
        {
            byte funcCode = 0x31;
            if (!user)
                funcCode = 0x30;

            byte[] response = await SendCmdAsync(funcCode, 1);
            // Accepts only a single 'C', the byte a YMODEM receiver sends to start a transfer.
            return response != null && response.Length == 1 && response[0] == 'C';
        }

        protected async Task<byte[]> SendCmdAsync(byte cmd, int responseLen)
        {
            byte[] cmdBuffer = new byte[1] { cmd };
            await StreamResource.WriteReadAsync(cmdBuffer, BootMenuLength);
            return await StreamResource.WriteReadAsync(cmdBuffer, responseLen);
        }

        internal async Task<string> GetDownloadResult()
        {
            // Writes nothing and reads 18 bytes. CR and LF are trimmed from both ends of the
            // decoded text.
            var result = await StreamResource.WriteReadAsync(null, 18);
            return Encoding.UTF8.GetString(result, 0, result.Length).Trim('\n','\r');
        }
    }
}
