/*
 * Decodes a polymer-measurement log record from a register response and turns it into status and
 * display strings. Parse checks the length and type byte and copies fixed-offset fields out of the
 * byte payload. It ends with a CRC check, and the fields it sets are what every formatting method
 * reads. GetErrorMessage turns the ErrorCode bit flags into text, and GetDisplayValue caps the
 * reading at PolymerMaxRange. GetInfo joins those two strings, and GetFactoryInfo extends that
 * with calibration values.
 */
using System;
using Modbus.Utility;

namespace torsaTix.Model
{
    public class LogSP380PPPolymerMeasure
    {
        public ushort Index = 0;
        public UInt32 Time;

        public char[] ProductName = new char[16];
        public float PolymerValue = 0;
        public float ProductFactor = 0;
        public float PolymerMaxRange = 0;        
        public byte ErrorCode = 0;
        public ushort t365d;
        public ushort s365d;
        public ushort t420d;
        public ushort s420d;
        public byte Humidity;
        public float BatteryVoltage;
        public byte[] Rsv = new byte[5];
        public ushort Crc16;
        public const byte Type = 0x76; 
        public ushort CustomId;
        public ushort FacilityId;
        public ushort SystemId;
        public ushort SampleId;

        public string SProductName = "";

        /// <summary>
        /// Bit flags within ErrorCode; several can be set at once, and each set flag adds its own
        /// phrase in GetErrorMessage.
        /// </summary>
        public const byte ErrorColor = 0x01;
        public const byte ErrorTurbidity = 0x02;
        public const byte ErrorOver = 0x04;
        public const byte ErrorUnder = 0x08;

        /// <summary>
        /// Parse data from dvo message.
        /// </summary>
        /// <param name="response">dvo message</param>
        /// <returns>success or not</returns>
        public bool Parse(ushort[] response)
        {
            // The 32-entry minimum covers registers 0–2 plus the 29 payload registers starting at
            // index 3.
            if (response.Length < 32)
                return false;
            Index = response[0];
            Time = ModbusUtility.GetUInt32(response[2], response[1]);
            byte[] datav = ModbusUtility.GetAsciiBytes(response, 3, 29);
            byte type = datav[0];
            // Only a payload whose first byte is 0x76 is accepted; Index and Time are already set
            // when this returns false.
            if (type != LogSP380PPPolymerMeasure.Type)
            {
                return false;
            }
            CustomId = (ushort)((datav[2] << 8) + datav[1]);
            FacilityId = (ushort)((datav[4] << 8) + datav[3]);
            SystemId = (ushort)((datav[6] << 8) + datav[5]);
            SampleId = (ushort)((datav[8] << 8) + datav[7]);
            // Fields are packed without alignment: the float starts at byte 9, right after the
            // four two-byte ids in bytes 1–8.
            PolymerValue = BitConverter.ToSingle(datav, 9);
            // Each payload byte becomes one char, so bytes 13–28 fill the 16-char name.
            for (int i = 0; i < ProductName.Length; i++)
            {
                ProductName[i] = (char)datav[13 + i];
            }

            SProductName = ModbusUtility.ConvertCharToString(ProductName);
            ProductFactor = BitConverter.ToSingle(datav, 29);
            PolymerMaxRange = BitConverter.ToSingle(datav, 33);
            ErrorCode = datav[37];
            t365d = BitConverter.ToUInt16(datav, 38);
            s365d = BitConverter.ToUInt16(datav, 40);
            t420d = BitConverter.ToUInt16(datav, 42);
            s420d = BitConverter.ToUInt16(datav, 44);
            for (int i = 0; i < Rsv.Length; i++)
            {
                Rsv[i] = (byte)datav[45 + i];
            }

            Humidity = (byte)datav[51];
            BatteryVoltage = BitConverter.ToSingle(datav, 52);
            // Stored CRC, low byte at 56 and high byte at 57.
            Crc16 = (ushort)((datav[57] << 8) + datav[56]);
            // The CRC covers the first 31 registers and is compared only after all fields are
            // assigned, so a failed check returns false with the new values already in place.
            byte[] crcCheck = ModbusUtility.CalculateCrc(ModbusUtility.GetAsciiBytes(response, 0, 31));
            if (crcCheck[0] != (byte)(Crc16 & 0xff) || crcCheck[1] != (byte)(Crc16 >> 8 & 0xff))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Appends a phrase for each set flag in a fixed order, joins them with commas and adds one
        /// '!' at the end. For example, 0x05 gives "Color too high,Over range!", while 0 gives an
        /// empty string. Bits above 0x08 produce no text.
        /// </summary>
        public static string GetErrorMessage(byte error)
        {
            string info = "";
            if ((error & ErrorColor) != 0)
            {
                if (info.Length > 0) info += ",";
                info += "Color too high";
            }
            if ((error & ErrorTurbidity) != 0)
            {
                if (info.Length > 0) info += ",";
                info += "Turbidity too high";
            }
            if ((error & ErrorOver) != 0)
            {
                if (info.Length > 0) info += ",";
                info += "Over range";
            }
            if ((error & ErrorUnder) != 0)
            {
                if (info.Length > 0) info += ",";
                info += "Under range";
            }
            if (info.Length > 0)
            {
                info += "!";
            }
            return info;
        }

        public string GetErrorMessage()
        {
            return GetErrorMessage(ErrorCode);
        }

        public string GetDisplayValue()
        {
            string info = "";
            float value;
            // A reading above PolymerMaxRange shows the range with '>': a value of 12.5 with a max
            // of 10 gives "name: >10 ppm". A NaN value fails this comparison and also takes the
            // capped branch.
            if ((PolymerValue <= PolymerMaxRange))
            {

                value = PolymerValue;
                info = SProductName + ": " + value.ToString() + " ppm";
            }
            else
            {
                value = PolymerMaxRange;
                info = SProductName + ": >" + value.ToString() + " ppm";
            }
            
            return info;
        }

        public string GetInfo()
        {
            // The space is added even when there is no error text, so the result then starts with
            // a blank.
            string info = "";

            info += GetErrorMessage();
            info += " ";
            info += GetDisplayValue();
            return info;
        }

        public string GetFactoryInfo()
        {
            string info = "";

            // Factory text is GetInfo followed by the factor, the range and the raw t365d, s365d,
            // t420d and s420d counts.
            info += GetInfo();
            info += ", Factor:" + ProductFactor.ToString();
            info += ", Max:" + PolymerMaxRange.ToString();
            info += ", t365d:" + t365d.ToString();
            info += ", s365d:" + s365d.ToString();
            info += ", t420d:" + t420d.ToString();
            info += ", s420d:" + s420d.ToString();
            return info;
        }

       
    }
}
