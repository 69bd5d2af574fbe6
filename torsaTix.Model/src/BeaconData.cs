/*
 * Holds a decrypted beacon payload and reads its common header. BitConverter reads a 32-bit
 * product id at bytes 0–3, a serial at 4–7 and a battery byte at 16, all in machine byte order.
 * DecryptBeaconData produces the buffer these constructors expect.
 */
using System;

namespace torsaTix.Model
{
    public class BeaconData
    {
        public ProductId PN;
        public uint SN;
        public byte Battery;
        public readonly byte[] Data;
        public BeaconData(byte[] data)
        {
            Data = data;
            PN = (ProductId)BitConverter.ToUInt32(data, 0);
            SN = BitConverter.ToUInt32(data, 4);
            Battery = data[16];
        }

        public static byte[] DecryptBeaconData(byte[] encrypt)
        {
            if (encrypt.Length != 22)
                return null;

            // Byte 4 is the seed, and bytes 4–7 are copied unchanged. Every other byte below 20
            // has the seed subtracted with byte wraparound, and bytes 20 and 21 stay zero.
            var seed = encrypt[4];
            var buffer = new byte[22];
            for (var i = 0; i < 20; i++)
            {
                if (i >= 4 && i <= 7)
                {
                    buffer[i] = encrypt[i];
                }
                else
                {
                    buffer[i] = (byte)(encrypt[i] - seed);
                }
            }

            return buffer;
        }
    }   
}
