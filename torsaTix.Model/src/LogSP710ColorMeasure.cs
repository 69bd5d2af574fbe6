/*
 * Decodes a color-method log record from a register response and formats its value with a unit.
 * Parse checks the length and type byte. It then reads the method id, value, method name, raw AD
 * counts, several floats and the unit text from fixed payload offsets, and finishes with a CRC
 * check over the first 31 registers. The private SName and SUnit strings it leaves behind feed
 * GetDisplayValue, which GetInfo and GetFactoryInfo build on.
 */
using System;
using Modbus.Utility;

namespace torsaTix.Model
{
    public class LogSP710ColorMeasure
    {
        public ushort Index =0;
        public UInt32 Time;

        public ushort MethodID=0;
        public char[] MethodName = new char[12];
        public float Value=0;
        public char[] Unit = new char[8];
        public ushort ZeroAD;
        public ushort SampleAD;
        public float absb;
        public float DP1;
        public float DP2;
        public byte Humidity;
        public float BatteryVoltage;
        public ushort Crc16;

        public const byte Type = 0x56;
        public ushort CustomId;
        public ushort FacilityId;
        public ushort SystemId;
        public ushort SampleId;

        private string SName = "";
        /// <summary>
        /// Starts as mg/L, so display text carries a unit even before Parse runs or when the record
        /// sends none.
        /// </summary>
        private string SUnit = "mg/L";

        public bool Parse(ushort[] response)
        {
            // Fewer than 32 registers cannot supply registers 0–2 plus the 29 payload registers,
            // so the record fails untouched.
            if (response.Length < 32)
                return false;
            Index = response[0];
            Time = ModbusUtility.GetUInt32(response[2], response[1]);
            byte[] datav = ModbusUtility.GetAsciiBytes(response, 3, 29);
            byte type = datav[0];
            if (type != LogSP710ColorMeasure.Type)
            {
                return false;
            }
            CustomId = (ushort)((datav[2] << 8) + datav[1]);
            FacilityId = (ushort)((datav[4] << 8) + datav[3]);
            SystemId = (ushort)((datav[6] << 8) + datav[5]);
            SampleId = (ushort)((datav[8] << 8) + datav[7]);
            // The two-byte method id sits at bytes 9–10, which pushes the value float to bytes
            // 11–14.
            MethodID = BitConverter.ToUInt16(datav, 9);
            
            Value = BitConverter.ToSingle(datav, 11);
            // Bytes 15–26 fill the 12-char method name, one byte per char.
            for (int i = 0; i < MethodName.Length; i++)
            {
                MethodName[i] = (char)datav[15 + i];
            }

            SName = ModbusUtility.ConvertCharToString(MethodName);
            ZeroAD = BitConverter.ToUInt16(datav, 27);
            SampleAD = BitConverter.ToUInt16(datav, 29);
            absb = BitConverter.ToSingle(datav, 31);
            DP1 = BitConverter.ToSingle(datav, 35);
            DP2 = BitConverter.ToSingle(datav, 39);
            for (int i = 0; i < Unit.Length; i++)
            {
                Unit[i] = (char)datav[43 + i];
            }
            // A zero first unit byte means no unit text, so mg/L is used; otherwise bytes 43–50
            // are converted.
            if (Unit[0] == 0)
            {
                SUnit = "mg/L";
            }
            else
            {
                SUnit = ModbusUtility.ConvertCharToString(Unit);
            }

            Humidity = (byte)datav[51];
            BatteryVoltage = BitConverter.ToSingle(datav, 52);
            Crc16 = (ushort)((datav[57] << 8) + datav[56]);
            // The CRC over the first 31 registers is checked last, so on failure the fields and
            // SName/SUnit already hold this record's values.
            byte[] crcCheck = ModbusUtility.CalculateCrc(ModbusUtility.GetAsciiBytes(response, 0, 31));
            if (crcCheck[0] != (byte)(Crc16 & 0xff) || crcCheck[1] != (byte)(Crc16 >> 8 & 0xff))
            {
                return false;
            }
            return true;
        }

        public string GetDisplayValue()
        {
            string info = "";
            // For example, SName "Fe", Value 0.25 and SUnit "mg/L" give "Fe: 0.25 mg/L"; the
            // number is formatted with the current culture.
            info = SName + ": " + Value.ToString() + " " + SUnit;
            return info;
        }

        public string GetInfo()
        {
            string info = "";
            info += GetDisplayValue();
            return info;
        }

        public string GetFactoryInfo()
        {
            string info = "";
            
            
            info += GetInfo();
            // Raw diagnostics follow the display text after a semicolon and two spaces.
            info += ";  " + "ID:" + MethodID.ToString() + ", ZeroAD:" + ZeroAD.ToString() + ", SampleAD:" + SampleAD.ToString();
            info += ", absb:" + absb.ToString();
            info = info + ", DP1:" + DP1.ToString() +", DP2:" + DP2.ToString();
            return info;
        }

    }
}
