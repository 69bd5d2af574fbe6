using System;
using System.Threading.Tasks;
using Modbus.IO;

namespace torsaTix.Modbus
{
	/// <summary>
	/// Every command goes through the base SendDataAsync with its own function code, a sequence or
	/// position byte, a payload length byte and the payload.
	/// </summary>
	public class ProbeBootModbusRtuMaster : ModbusRtuMaster
    {
        public ProbeBootModbusRtuMaster(IStreamResource streamResource,byte slaveAddress, string mac ) : base( streamResource, slaveAddress, mac)
		{

		}
        public async Task StartFirmwareUpdateMode(byte mode = 1)
        {
            byte f = 112;
            var res = await SendDataAsync(f, 2, 1, new byte[] { mode });
            if (res == null)//如果使能模式失败，尝试使用bootloader回复数据模式
            {
                // Waits four seconds before sending function 103 with no payload as the fallback
                // request.
                await Task.Delay(4000);
                await SendDataAsync(103, 0, 0, null);
            }
        }
        public async Task SendFirmwareVersionLenth(ushort version, uint length)
        {
            byte f = 113;
            // Packs both values little-endian, low byte first; for example version 0x0102 and
            // length 0x1000 give 02 01 00 10 00 00.
            byte[] data = new byte[] { (byte)(version), (byte)(version >> 8), (byte)(length),
                (byte)(length >> 8),(byte)(length >> 16),(byte)(length >> 24) };
            var res = await SendDataAsync(f, 0, 6, data);
            if (res == null)//如果使能模式失败，尝试使用bootloader回复数据模式
            {
                // Unlike the start command, this fallback is sent at once, with no delay.
                await SendDataAsync(103, 0, 0, null);
            }
        }

        public async Task SendFirmwareData(byte seq, byte length,byte[] hex)
        {
            byte f = 114;
            // Length is passed on as given and is not compared with hex.Length here.
            await SendDataAsync(f, seq, length, hex);
        }
        public async Task EndFirmwareData(byte seq)
        {
            byte f = 114;
            // Uses the same function 114 as data blocks, differing only by zero length and no
            // payload.
            await SendDataAsync(f, seq, 0, null);
        }
        public async Task SendVectorAddress(byte seq,ushort vector,ushort address)
        {
            byte f = 115;
            // Vector low, vector high, address low, address high.
            byte[] data = new byte[] { (byte)(vector), (byte)(vector >> 8), (byte)(address),
                (byte)(address >> 8)};
            await SendDataAsync(f, seq, 4, data);
        }
        public async Task ResetProbe(byte mode = 1)
        {
            byte f = 116;
            // The result of the call is not checked.
            await SendDataAsync(f, 0, 1, new byte[] { mode });
        }




    }
}
