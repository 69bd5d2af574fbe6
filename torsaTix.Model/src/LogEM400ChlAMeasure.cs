using System;
using Modbus.Utility;

namespace torsaTix.Model
{
#if __PTSA__
    public class LogEM400ChlAMeasure
    {      
        public ushort Index;
        public uint Time;

        public char[] ProductName = new char[16];

        public const byte ErrorColor = 0x01;
        public const byte ErrorTurbidity = 0x02;
        public const byte ErrorOver = 0x04;
        public const byte ErrorUnder = 0x08;
        public const byte Type = 0x66;
        public ushort CustomId;  
        public ushort FacilityId;  
        public ushort SystemId;
        public ushort SampleId;
        public float PtsaValue;
        public string SProductName = "";
        public float ProductFactor;
        public float PtsaMaxRange;
        public byte ErrorCode;
        public ushort t365d;
        public ushort s365d;
        public ushort t420d;
        public ushort s420d;
        public byte[] Rsv = new byte[5];
        public byte Humidity;
        public float BatteryVoltage;
        public ushort Crc16;

        public bool Parse(ushort[] response)
        {
            if (response.Length < 32)
            {
                return false;
            }
            Index = response[0];
            Time = ModbusUtility.GetUInt32(response[2], response[1]);
            byte[] tagBack = (ModbusUtility.GetAsciiBytes(response, 3, 29));
            if(Type != tagBack[0])
            {
                return false;
            }
            CustomId = (ushort)((tagBack[2] << 8) + tagBack[1]);
            FacilityId = (ushort)((tagBack[4] << 8) + tagBack[3]);
            SystemId = (ushort)((tagBack[6] << 8) + tagBack[5]);
            SampleId = (ushort)((tagBack[8] << 8) + tagBack[7]);
            PtsaValue = BitConverter.ToSingle(tagBack, 9);
            for (int i = 0; i < ProductName.Length; i++)
            {
                ProductName[i] = (char)tagBack[13 + i];
            }
            SProductName = ModbusUtility.ConvertCharToString(ProductName);
            ProductFactor = BitConverter.ToSingle(tagBack, 29);
            PtsaMaxRange = BitConverter.ToSingle(tagBack, 33);
            ErrorCode = tagBack[37];
            t365d = BitConverter.ToUInt16(tagBack, 38);
            s365d = BitConverter.ToUInt16(tagBack, 40);
            t420d = BitConverter.ToUInt16(tagBack, 42);
            s420d = BitConverter.ToUInt16(tagBack, 44);
            for (int i = 0; i < Rsv.Length; i++)
            {
                Rsv[i] = tagBack[45 + i];
            }
            Humidity = tagBack[51];
            BatteryVoltage = BitConverter.ToSingle(tagBack, 52);
            Crc16 = (ushort)((tagBack[57] << 8) + tagBack[56]);
            byte[] Checksumbuffer = ModbusUtility.CalculateCrc(ModbusUtility.GetAsciiBytes(response, 0, 31));
            if (Checksumbuffer[0] != (Crc16 & 0xFF) || Checksumbuffer[1] != ((Crc16 >> 8) & 0xFF))
            {
                return false;
            }
            return true;
        }

        public static string GetErrorMessage(byte error)
        {
            string text = "";
            if ((error & ErrorColor) != 0)
            {
                if (text.Length > 0)
                {
                    text += ",";
                }
                text += "Color too high";
            }

            if ((error & ErrorTurbidity) != 0)
            {
                if (text.Length > 0)
                {
                    text += ",";
                }
                text += "Turbidity too high";
            }
            if ((error & ErrorOver) != 0)
            {
                if (text.Length > 0)
                {
                    text += ",";
                }
                text += "Over range";
            }
            if ((error & ErrorUnder) != 0)
            {
                if (text.Length > 0)
                {
                    text += ",";
                }
                text += "Under range";
            }
            if (text.Length > 0)
            {
                text += "!";
            }
            return text;
        }

        public string GetErrorMessage()
        {
            return GetErrorMessage(this.ErrorCode);
        }

        public string GetDisplayValue()
        {
            string text = "";
            if (PtsaValue <= PtsaMaxRange)
            {
                float fV = PtsaValue;
                text = SProductName + ": " + fV.ToString() + " ppb";
            }
            else
            {
                float fV = PtsaMaxRange;
                text = SProductName + ": >" + fV.ToString() + " ppb";
            }
            return text;
        }

        public string GetInfo()
        {
            string text = "";
           text += (GetErrorMessage() + " " + GetDisplayValue());
            return text;
        }

        public string GetFactoryInfo()
        {
            string text = "";
            text = GetInfo();
            text += ", Max:" + PtsaMaxRange.ToString();
            text += ", t365d:" + t365d.ToString();
            text += ", s365d:" + s365d.ToString();
            text += ", t420d:" + t420d.ToString();
            text += ", s420d:" + s420d.ToString();
            return text;
        }
    }
#endif
}
