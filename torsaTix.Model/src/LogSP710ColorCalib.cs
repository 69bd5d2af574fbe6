using System;
using Modbus.Utility;

namespace torsaTix.Model
{
#if __COLOR__
    public class LogSP710ColorCalib
    {        
        public ushort Index;
        public uint Time;
        public const byte Type = 0xA3;
        public ushort CustomId;  
        public ushort FacilityId;  
        public ushort SystemId;
        public ushort SampleId;
        public ushort MethodID;
        public byte CalType;        
        public byte ErrorCode;
        public float Value;
        public char[] Name = new char[12];
        private string SName = "";
        public ushort ZeroAD;
        public ushort SampleAD;
        public float absb;
        public float DP1;
        public float DP2;
        public char[] Unit = new char[8];
        private string SUnit = "mg/L";
        public byte[] Rsv = new byte[3];
        public ushort Crc16;
        public const byte ColorCalibTypeBlank = 0x01;
        public const byte COlorCalibTypeSlope = 0x02;


        public bool Parse(ushort[] response)
        {
            if (response.Length < 32)
            {
                return false;
            }
            Index = response[0];
            Time = ModbusUtility.GetUInt32(response[2], response[1]);
            byte[] tagBack = (ModbusUtility.GetAsciiBytes(response, 3, 29));
            if (Type != tagBack[0])
            {
                return false;
            }
            CustomId = (ushort)((tagBack[2] << 8) + tagBack[1]);
            FacilityId = (ushort)((tagBack[4] << 8) + tagBack[3]);
            SystemId = (ushort)((tagBack[6] << 8) + tagBack[5]);
            SampleId = (ushort)((tagBack[8] << 8) + tagBack[7]);
            MethodID = BitConverter.ToUInt16(tagBack, 9);
            CalType = tagBack[11];
            ErrorCode = tagBack[12];
            Value = BitConverter.ToSingle(tagBack, 13);
            for (int i = 0; i < Name.Length; i++)
            {
                Name[i] = (char)tagBack[17 + i];
            }
            SName = ModbusUtility.ConvertCharToString(Name);
            ZeroAD = BitConverter.ToUInt16(tagBack, 29);
            SampleAD = BitConverter.ToUInt16(tagBack, 31);
            absb = BitConverter.ToSingle(tagBack, 33); 
            DP1 = BitConverter.ToSingle(tagBack, 37); 
            DP2 = BitConverter.ToSingle(tagBack, 41);
            for (int i = 0; i < Unit.Length; i++)
            {
                Unit[i] = (char)tagBack[45 + i];
            }            
            if (Unit[0] == 0)
            {
                SUnit = "mg/L";
            }
            else
            {
                SUnit = ModbusUtility.ConvertCharToString(Unit);
            }
            for (int i = 0; i < Rsv.Length; i++)
            {
                Rsv[i] = tagBack[53 + i];
            }
            Crc16 = (ushort)((tagBack[57] << 8) + tagBack[56]);
            byte[] Checksumbuffer = ModbusUtility.CalculateCrc(ModbusUtility.GetAsciiBytes(response, 0, 31));
            if (Checksumbuffer[0] != (Crc16 & 0xFF) || Checksumbuffer[1] != ((Crc16 >> 8) & 0xFF))
            {
                return false;
            }
            return true;
        }

        public string GetErrorMessage(byte Type,byte error)
        {
            string text = "";
            if (Type == ColorCalibTypeBlank)
            {
                text += "Blank: ";
            }
            else if (Type == COlorCalibTypeSlope)
            {
                text += "Slope: ";
            }
            if (error == 0)
            {
                text += "Success!";
            }
            else
            {
                text += "Failed!";
                if(error == 1)
                {
                    text += " Solution error!";
                }
                else if (error == 2)
                {
                    text += " Absorbance error!";
                }
            }

            return text;
        }

        public string GetErrorMessage()
        {
            return GetErrorMessage(this.CalType, this.ErrorCode);
        }

        public string GetCalibInfo()
        {
            string text = "";
            text += GetErrorMessage();
            if (CalType == COlorCalibTypeSlope)
            {
                text += "  ";
                text += SName + ": ";
                text += "Solution:" + Value.ToString() + " " + SUnit;
            }
            return text;
        }

        public string GetFactoryCalibInfo()
        {
            string text = "";
            text += GetCalibInfo();
            if (CalType == COlorCalibTypeSlope)
            {
                text += ", ";                
            }
            
            text += "ZeroAD:" + ZeroAD.ToString();
            if (CalType == COlorCalibTypeSlope)            
            {
                text += ", SampleAD:" + SampleAD.ToString();
                text += ", absb:" + absb.ToString();
            }
            text += ", DP1:" + DP1.ToString();
            text += ", DP2:" + DP2.ToString();
            return text;
        }
    }
#endif
}
