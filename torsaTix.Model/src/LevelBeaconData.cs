/*
 * Decodes level-sensor beacon payloads in layers. LsBeaconData reads the unit and payload version
 * on top of the common header. Two subclasses then read the measurement bytes: Lsp100BeaconData
 * for one product family, and LevelBeaconData in a layout chosen by the version byte.
 * LevelSensor.GetBeaconData decrypts a raw payload and builds a LevelBeaconData from it.
 */
using System;

namespace torsaTix.Model
{
    public class LsBeaconData : BeaconData
    {
        public MetricUnit Unit;
        public int BeaconDataVersion;
        public byte ErrorCode;
        public LsBeaconData(byte[] data) : base(data)
        {
            // Inch/gallon is the default; only unit codes 16, 17 or 18 replace it.
            Unit = MetricUnit.InchGallon;
            if (data.Length > 18)
            {
                byte unitnum = data[18];
                // The four LSP products carry the unit code at byte 17 instead of byte 18.
                if (PN == ProductId.LSP100 || PN == ProductId.LSP200 || PN == ProductId.LSP300 || PN == ProductId.LSP101)
                {
                    unitnum = data[17];
                }
                if (unitnum == 16 || unitnum == 17 || unitnum == 18)
                {
                    Unit = (MetricUnit)unitnum;
                }               
                // The version stays 0 when the payload has 18 bytes or fewer.
                BeaconDataVersion = data[19];
            }
        }
    }

    public class Lsp100BeaconData : LsBeaconData
    {
        public UInt16 Level;
        public float LeftVolume;
        public float UsedVolume;
        public byte Current;

        public Lsp100BeaconData(byte[] data) : base(data)
        {
            if (data.Length >= 16)
            {
                Level = BitConverter.ToUInt16(data, 8);

                // Left volume adds the 16-bit value at bytes 10–11 to byte 12 times 65535, then
                // divides by 10000; e.g. 20000 and 0 give 2. Used volume repeats this at bytes
                // 13–15.
                LeftVolume = BitConverter.ToUInt16(data, 10);
                LeftVolume += data[12] * 65535;
                LeftVolume /= 10000;

                UsedVolume = BitConverter.ToUInt16(data, 13);
                UsedVolume += data[15] * 65535;
                UsedVolume /= 10000;

                Current = data[16];
            }
        }
    }

    public class LevelBeaconData : LsBeaconData
    {
        public UInt16 Distance;
        public float BucketArea;
        public UInt16 BucketHeight;
        public UInt16 FullGap;
        public UInt16 Level;
        public float RemainingVolume;
        public float UsedVolume;

        public LevelBeaconData(byte[] data):base(data)
        {
            // Version 0 carries bucket geometry with the area in thousandths. Version 1 carries
            // level and volumes in tenths, e.g. 1234 becomes 123.4. Any other version reads the
            // same fields unscaled.
            if (BeaconDataVersion == 0)
            {
                Distance = BitConverter.ToUInt16(data, 8);
                BucketArea = BitConverter.ToUInt16(data, 10) / 1000f;
                BucketHeight = BitConverter.ToUInt16(data, 12);
                FullGap = BitConverter.ToUInt16(data, 14);
            }
            else if(BeaconDataVersion == 1)
            {
                Distance = BitConverter.ToUInt16(data, 8);
                Level = BitConverter.ToUInt16(data, 10);
                RemainingVolume = BitConverter.ToUInt16(data, 12) / 10f;
                UsedVolume = BitConverter.ToUInt16(data, 14) / 10f;
            }
            else
            {
                Distance = BitConverter.ToUInt16(data, 8);
                Level = BitConverter.ToUInt16(data, 10);
                RemainingVolume = BitConverter.ToUInt16(data, 12);
                UsedVolume = BitConverter.ToUInt16(data, 14); 
            }
        }
    }

    public class LevelSensor
    {
        /// <summary>
        /// Decrypt returns null for input that is not 22 bytes, and in that case null is
        /// returned.
        /// </summary>
        public static LevelBeaconData GetBeaconData(byte[] encrypt)
        {
            var data = BeaconData.DecryptBeaconData(encrypt);
            if (data == null)
            {
                return null;
            }
            return new LevelBeaconData(data);
        }
    }

}
