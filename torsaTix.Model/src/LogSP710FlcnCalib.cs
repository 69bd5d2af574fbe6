using System;
using Modbus.Utility;

namespace torsaTix.Model
{
#if __FLORESCENCE__
    public class LogSP710FlcnCalib
    {
        public ushort Index;
        public uint Time;
        public const byte Type = 0x73;
        public ushort CustomId;
        public ushort FacilityId;
        public ushort SystemId;
        public ushort SampleId;
        public byte ErrorCode;
        public byte Sel;              
        float Solution;
        float Slope;                
        float Intercept;
        public ushort s470d1;
        public ushort s470d2;
        public byte[] Rsv = new byte[29];
        public ushort Crc16;

        public const byte FlcnSelLow = 0x00;	//< Low calibration
        public const byte FlcnSelMid = 0x01;	//< Middle calibration
        public const byte FlcnSelHigh = 0x02;	//< High calibration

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
            ErrorCode = tagBack[9];
            Sel = tagBack[10];
            Solution = BitConverter.ToSingle(tagBack, 11);
            Slope = BitConverter.ToSingle(tagBack, 15);
            Intercept = BitConverter.ToSingle(tagBack, 19);
            s470d1 = BitConverter.ToUInt16(tagBack, 23);
            s470d2 = BitConverter.ToUInt16(tagBack, 25);
            for (int i = 0; i < Rsv.Length; i++)
            {
                Rsv[i] = tagBack[27 + i];
            }
            Crc16 = (ushort)((tagBack[57] << 8) + tagBack[56]);
            byte[] Checksumbuffer = ModbusUtility.CalculateCrc(ModbusUtility.GetAsciiBytes(response, 0, 31));
            if (Checksumbuffer[0] != (Crc16 & 0xFF) || Checksumbuffer[1] != ((Crc16 >> 8) & 0xFF))
            {
                return false;
            }
            return true;
        }
        
        public string GetErrorMessage(byte sel,byte error)
        {
             string text = "";
            if(sel == FlcnSelLow)
            {
                text += "Low: ";
            }
            else if (sel == FlcnSelMid)
            {
                text += "Middle: ";
            }
            else if (sel == FlcnSelHigh)
            {
                text += "High: ";
            }
            else
            {
                text += "failed!";
                return text;
            }
            if (error == 0)
            {
                text += "success!";
            }
            else
            {
                text += "failed!";
            }

            return text;
        }

        public string GetErrorMessage()
        {
            return GetErrorMessage(this.Sel, this.ErrorCode);
        }

        public string GetCalibInfo()
        {
            string tmp = GetErrorMessage();
            string text = "" + tmp;
            text += "  ";
            text += "solution: " + Solution.ToString() + " ppb";
            return text;
        }

        public string GetFactoryCalibInfo()
        {
            string tmp = GetErrorMessage();
            string text = "" + tmp;                        
            text += "Solution:" + Solution.ToString();
            text += ", Slope:" + Slope.ToString();
            text += ", Intercept:" + Intercept.ToString();
            text += ", s470d1:" + s470d1.ToString();
            text += ", s470d2:" + s470d2.ToString();
            return text;
        }
    }
#endif
}
