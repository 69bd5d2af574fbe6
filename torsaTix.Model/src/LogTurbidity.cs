/*
 * Decodes a turbidity log record from a register response and reports whether it carries an error.
 * Parse checks the length and type byte and reads the range, a four-byte error code, the value and
 * a voltage. It then copies the rest of the payload into Rsv and verifies the CRC over the first
 * 31 registers. GetErrorMessage reads the ErrorCode that Parse stored.
 */
using System;
using Modbus.Utility;

namespace torsaTix.Model
{
    public class LogTurbidity
    {
        public ushort Index = 0;
        public UInt32 Time;
        public float MaxRange = 0;
        public int ErrorCode = 0;
        public float Value = 0;
        public float Voltage = 0;
        public byte[] Rsv = new byte[31];
        public ushort Crc16 = 0;
        public const byte Type = 0x41;
        public ushort CustomId;
        public ushort FacilityId;
        public ushort SystemId;
        public ushort SampleId;

        public bool Parse(ushort[] response)
        {
            if (response.Length < 32)
                return false;            
            Index = response[0];
            Time = ModbusUtility.GetUInt32(response[2], response[1]);
            byte[] datav = ModbusUtility.GetAsciiBytes(response, 3, 29);
            byte type = datav[0];
            // Index and Time are already set when a payload whose first byte is not 0x41 is
            // rejected.
            if (type != LogTurbidity.Type)
            {
                return false;
            }
            CustomId = (ushort)((datav[2] << 8) + datav[1]);
            FacilityId = (ushort)((datav[4] << 8) + datav[3]);
            SystemId = (ushort)((datav[6] << 8) + datav[5]);
            SampleId = (ushort)((datav[8] << 8) + datav[7]);
            MaxRange = BitConverter.ToSingle(datav, 9);
            // The error code is a full four-byte int at bytes 13–16.
            ErrorCode = BitConverter.ToInt32(datav, 13);
            Value = BitConverter.ToSingle(datav, 17);
            Voltage = BitConverter.ToSingle(datav, 21);
            // Rsv takes the 31 bytes 25–55, everything before the stored CRC, so this record has
            // no humidity or battery fields.
            for (int i = 0; i < Rsv.Length; i++)
            {
                Rsv[i] = (byte)datav[25 + i];
            }
            Crc16 = (ushort)((datav[57] << 8) + datav[56]);
            byte[] crcCheck = ModbusUtility.CalculateCrc(ModbusUtility.GetAsciiBytes(response, 0, 31));
            // The comparison comes after all fields are assigned, so a mismatch returns false with
            // them already replaced.
            if (crcCheck[0] != (byte)(Crc16 & 0xff) || crcCheck[1] != (byte)(Crc16 >> 8 & 0xff))
            {
                return false;
            }
            return true;
        }

        public string GetErrorMessage(int error)
        {
            // Any nonzero code gives the same "error!"; only zero gives an empty string.
            if (error == 0)
                return "";
            
            return "error!";
        }

        public string GetErrorMessage()
        {
            return GetErrorMessage(ErrorCode);
        }
        
    }
}
