/*
 * Reads the corrosion fields of a decrypted beacon payload: a float at bytes 8–11 and three 16-bit
 * values scaled down by 100, e.g. a raw pitting of 2550 becomes 25.5.
 */
using System;

namespace torsaTix.Model
{
    public class CorrosionBeaconData : BeaconData
    {
        public float Corrosion, Pitting, Temperature, Corrosion_mA;
        public byte Error;
        public CorrosionBeaconData(byte[] data) : base(data)
        {
            Corrosion = BitConverter.ToSingle(data, 8);
            Pitting = BitConverter.ToUInt16(data, 12)/100f;
            Temperature = BitConverter.ToUInt16(data, 14)/100f;
            Error = data[17];
            Corrosion_mA = BitConverter.ToUInt16(data, 18)/100f;
        }
    }
}
