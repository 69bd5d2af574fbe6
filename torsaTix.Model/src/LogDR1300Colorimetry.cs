/*
 * Decodes one colorimetry log record, delivered as Modbus registers, into public fields and
 * formats its reading. Parse takes the index and time from the first three registers and turns the
 * 29 registers from index 3 into a byte payload. It then checks the payload's type byte, reads
 * fields at fixed byte offsets and finally compares a CRC over the first 31 registers with the
 * stored Crc16. GetDisplayValue reads only sName and Value, so it shows nothing useful until Parse
 * has filled them.
 */
using System;
using Modbus.Utility;

namespace torsaTix.Model
{
    public class LogDR1300Colorimetry
    {
        public ushort Index=0;
        public UInt32 Time;
        public char[] Name = new char[16];
        public float Value =0;
        public const byte Type = 0x86;
        public ushort CustomId;
        public ushort FacilityId;
        public ushort SystemId;
        public ushort SampleId;
        public byte Rsv1;
        public string sName;
        public float Slope = 0;
        public float Intercept = 0;
        public ushort ADRead;
        public ushort CalAD0;
        public float CalSo1;
        public ushort CalAD1;
        public float CalSo2;
        public ushort CalAD2;
        public byte[] Rsv = new byte[2];
        public ushort Crc16 = 0;

        public bool Parse(ushort[] response)
        {
            // Index 3 plus 29 payload registers needs 32 entries, so shorter input fails before
            // any field changes.
            if (response.Length < 32)
                return false;            
            Index = response[0];
            Time = ModbusUtility.GetUInt32(response[2], response[1]);
            byte[] datav = ModbusUtility.GetAsciiBytes(response, 3, 29);

            byte type = datav[0];
            // A wrong type byte returns false, but Index and Time have already been overwritten
            // from this response.
            if (type != LogDR1300Colorimetry.Type)
            {
                return false;
            }
            // Two-byte ids are taken low byte first: 0x34 at datav[1] and 0x12 at datav[2] give
            // CustomId 0x1234.
            CustomId = (ushort)((datav[2] << 8) + datav[1]);
            FacilityId = (ushort)((datav[4] << 8) + datav[3]);
            SystemId = (ushort)((datav[6] << 8) + datav[5]);
            SampleId = (ushort)((datav[8] << 8) + datav[7]);
            Rsv1 = (byte)datav[9];

            for (int i = 0; i < Name.Length; i++)
            {
                Name[i] = (char)datav[10 + i];
            }

            sName = ModbusUtility.ConvertCharToString(Name);

            // BitConverter reads four bytes in the host's byte order, so Value spans payload bytes
            // 26–29.
            Value = BitConverter.ToSingle(datav, 26);
            Slope = BitConverter.ToSingle(datav, 30);
            Intercept = BitConverter.ToSingle(datav, 34);
            ADRead = (ushort)((datav[39] << 8) + datav[38]);
            CalAD0 = (ushort)((datav[41] << 8) + datav[40]);
            CalSo1 = BitConverter.ToSingle(datav, 42);
            CalAD1 = (ushort)((datav[47] << 8) + datav[46]);
            CalSo2 = BitConverter.ToSingle(datav, 48);
            CalAD2 = (ushort)((datav[53] << 8) + datav[52]);
            for (int i = 0; i < Rsv.Length; i++)
            {
                Rsv[i] = (byte)datav[54 + i];
            }
            Crc16 = (ushort)((datav[57] << 8) + datav[56]);
            // The check runs after every field is assigned, so a false return still leaves the
            // decoded values in the fields.
            byte[] crcCheck = ModbusUtility.CalculateCrc(ModbusUtility.GetAsciiBytes(response, 0, 31));
            // The first computed byte must equal the stored low byte: Crc16 0xA1B2 requires
            // crcCheck[0] 0xB2 and crcCheck[1] 0xA1.
            if (crcCheck[0] != (byte)(Crc16 & 0xff) || crcCheck[1] != (byte)(Crc16 >> 8 & 0xff))
            {
                return false;
            }
            return true;
        }

        public string GetDisplayValue()
        {
            string info = "";
            info = sName + ": " + Value.ToString() + "ppm";
            return info;
        }

    }
}
