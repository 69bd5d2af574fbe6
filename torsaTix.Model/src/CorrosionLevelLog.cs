/*
 * Decodes fixed-size binary log records from level and corrosion sensors into public fields.
 * LOG_N, LOG_Measure and LSP100Log read 32-byte records: Index and TimeStamp are little-endian
 * 32-bit values at bytes 0–3 and 4–7, a type byte is at 8, a read flag at 9, the payload starts at
 * byte 10, a battery byte is at 29 and a little-endian CRC is at 30–31. None of them checks that
 * CRC. LOG_Measure and LSP100Log inherit Index and TimeStamp from CorrosionLevelLog and override
 * its Parse, so callers can hold either one as the base type. CorrosionLog reads a shorter 16-byte
 * layout with no type byte.
 */
using System;

namespace torsaTix.Model
{
    /// <summary>
    /// Holds one 32-byte record and keeps its 19 payload bytes raw rather than decoding them.
    /// </summary>
    public class LOG_N
    {
        public uint Index;
        public uint TimeStamp;
        public byte Type;
        public byte ReadFlag;
        public byte[] Data = new byte[19];
        public byte Battery;
        public ushort Crc;

        /// <summary>
        /// A response shorter than 32 bytes returns with every field left as it was, so a reused
        /// instance keeps the previous record's values; bytes after 31 are ignored.
        /// </summary>
        public void Parse(byte[] response)
        {
            if (response.Length < GetLogLength())
                return;
            // Builds Index from byte 3 down to byte 0, shifting 8 bits each step, so byte 0 ends
            // up least significant: bytes 01 02 00 00 give 0x0201 = 513.
            Index = response[3];
            Index <<= 8;
            Index |= response[2];
            Index <<= 8;
            Index |= response[1];
            Index <<= 8;
            Index |= response[0];

            TimeStamp = response[7];
            TimeStamp <<= 8;
            TimeStamp |= response[6];
            TimeStamp <<= 8;
            TimeStamp |= response[5];
            TimeStamp <<= 8;
            TimeStamp |= response[4];
            Type = response[8];
            ReadFlag = response[9];
            // Copies bytes 10 through 28, stopping just before the battery byte at 29.
            for (int i = 0; i < Data.Length; i++)
                Data[i] = response[i + 10];
            Battery = response[29];
            // Byte 31 becomes the high byte of Crc and byte 30 the low byte.
            Crc = response[31];
            Crc <<= 8;
            Crc |= response[30];
        }

        public static int GetLogLength()
        {
            return 32;
        }
    }

    public class CorrosionLevelLog
    {
        public uint Index;
        public uint TimeStamp;

        /// <summary>
        /// Empty in the base class, so calling it on a plain CorrosionLevelLog leaves Index and
        /// TimeStamp unchanged.
        /// </summary>
        public virtual void Parse(byte[] response)
        {
        }
    }

    public class LOG_Measure : CorrosionLevelLog
    {
        public byte Type;
        public byte ReadFlag;
        public float BucketMinHeight;
        public float BucketMaxHeight;
        public float SectionArea;
        public uint MeasureResult;
        public byte[] Rsv = new byte[3];
        public byte Battery;
        public ushort Crc;

        public override void Parse(byte[] response)
        {
            if (response.Length < GetLogLength())
                return;
            // The type byte is read and checked before anything else, so a record of another type
            // returns with only Type overwritten.
            Type = response[8];
            if (Type != GetMeasureType())
                return;
            Index = response[3];
            Index <<= 8;
            Index |= response[2];
            Index <<= 8;
            Index |= response[1];
            Index <<= 8;
            Index |= response[0];

            TimeStamp = response[7];
            TimeStamp <<= 8;
            TimeStamp |= response[6];
            TimeStamp <<= 8;
            TimeStamp |= response[5];
            TimeStamp <<= 8;
            TimeStamp |= response[4];
            ReadFlag = response[9];
            // BitConverter reads these four-byte values in the host's byte order (see
            // BitConverter.IsLittleEndian), whereas Index and TimeStamp are assembled
            // little-endian by hand.
            BucketMinHeight = BitConverter.ToSingle(response, 10);
            BucketMaxHeight = BitConverter.ToSingle(response, 14);
            SectionArea = BitConverter.ToSingle(response, 18);
            MeasureResult = BitConverter.ToUInt32(response, 22);
            // Rsv fills bytes 26–28, the gap between the value at 22–25 and the battery byte.
            for (int i = 0; i < Rsv.Length; i++)
                Rsv[i] = response[i + 26];
            Battery = response[29];
            Crc = response[31];
            Crc <<= 8;
            Crc |= response[30];
        }
        public static byte GetMeasureType()
        {
            return (byte)0x10;
        }

        public static int GetLogLength()
        {
            return 32;
        }
    }

    public class LSP100Log : CorrosionLevelLog
    {
        public byte Type;
        public byte ReadFlag;
        public float Level;
        public float Volume;
        public float Usage;
        public float Temperature;
        public byte[] Rsv = new byte[3];
        public byte Battery10;
        public ushort Crc;

        public override void Parse(byte[] response)
        {
            if (response.Length < GetLogLength())
                return;
            Type = response[8];
            if (Type != GetMeasureType())
                return;
            Index = response[3];
            Index <<= 8;
            Index |= response[2];
            Index <<= 8;
            Index |= response[1];
            Index <<= 8;
            Index |= response[0];

            TimeStamp = response[7];
            TimeStamp <<= 8;
            TimeStamp |= response[6];
            TimeStamp <<= 8;
            TimeStamp |= response[5];
            TimeStamp <<= 8;
            TimeStamp |= response[4];
            ReadFlag = response[9];
            // Uses the same layout and early type check as LOG_Measure, with the four floats at
            // 10, 14, 18 and 22.
            Level = BitConverter.ToSingle(response, 10);
            Volume = BitConverter.ToSingle(response, 14);
            Usage = BitConverter.ToSingle(response, 18);
            Temperature = BitConverter.ToSingle(response, 22);
            for (int i = 0; i < Rsv.Length; i++)
                Rsv[i] = response[i + 26];
            Battery10 = response[29];
            Crc = response[31];
            Crc <<= 8;
            Crc |= response[30];
        }
        public static byte GetMeasureType()
        {
            return (byte)0x10;
        }

        public static int GetLogLength()
        {
            return 32;
        }
    }

    public class CorrosionLog : CorrosionLevelLog
    {
        public float General;
        public float Localized;
        public ushort Temp100;
        public ushort Battery100;

        public override void Parse(byte[] response)
        {
            // There is no length check: an array shorter than 16 bytes makes BitConverter throw
            // instead of returning. Index is never set here.
            TimeStamp = BitConverter.ToUInt32(response, 0);
            General = BitConverter.ToSingle(response, 4);
            Localized = BitConverter.ToSingle(response, 8);
            Temp100 = BitConverter.ToUInt16(response, 12);
            Battery100 = BitConverter.ToUInt16(response, 14);
        }
    }
}
