using System;
using Modbus.Utility;

namespace torsaTix.Model
{
#if __ORP__
    public class LogSP710ORPCalib
    {      
        public ushort Index;
        public uint Time;
        public const byte Type = 0x93;
        public ushort CustomId;  
        public ushort FacilityId;  
        public ushort SystemId;
        public ushort SampleId;
        public byte ErrorCode;
        public float Solution;
        public float ORPVoltage;
        public float Slope;        
        public byte[] Rsv = new byte[34];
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
            if (Type != tagBack[0])
            {
                return false;
            }
            CustomId = (ushort)((tagBack[2] << 8) + tagBack[1]);
            FacilityId = (ushort)((tagBack[4] << 8) + tagBack[3]);
            SystemId = (ushort)((tagBack[6] << 8) + tagBack[5]);
            SampleId = (ushort)((tagBack[8] << 8) + tagBack[7]);
            ErrorCode = tagBack[9];
            Solution = BitConverter.ToSingle(tagBack, 10);
            ORPVoltage = BitConverter.ToSingle(tagBack, 14);
            Slope = BitConverter.ToSingle(tagBack, 18);
            for (int i = 0; i < Rsv.Length; i++)
            {
                Rsv[i] = tagBack[22 + i];
            }
            Crc16 = (ushort)((tagBack[57] << 8) + tagBack[56]);
            byte[] Checksumbuffer = ModbusUtility.CalculateCrc(ModbusUtility.GetAsciiBytes(response, 0, 31));
            if (Checksumbuffer[0] != (Crc16 & 0xFF) || Checksumbuffer[1] != ((Crc16 >> 8) & 0xFF))
            {
                return false;
            }
            return true;
        }

        public string GetErrorMessage(byte error)
        {
            string text = "";
            if (error == 0)
            {
                text += "Success! ";
            }
            else
            {                
                text += "Failed! ";
            }
            return text;
        }

        public string GetErrorMessage()
        {
            return GetErrorMessage(this.ErrorCode);
        }

        public string GetCalibInfo()
        {
            string tmp = GetErrorMessage();
            string text = "" + tmp;
            text += "  ";
            text += "Solution: " + Solution.ToString();
            return text;
        }

        public string GetFactoryCalibInfo()
        {
            string tmp = GetCalibInfo();
            string text = "" + tmp;
            text += ", Voltage:" + ORPVoltage.ToString();
            text += ", Slope:" + Slope.ToString();
            return text;
        }
    }
#endif
}
