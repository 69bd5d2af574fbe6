using System;
using Modbus.Utility;

namespace torsaTix.Model
{
#if __PTSA__
    public class LogSP710PtsaCalib
    {
        public ushort Index;
        public uint Time;
        public const byte Type = 0x53;
        public ushort CustomId;
        public ushort FacilityId;
        public ushort SystemId;
        public ushort SampleId;
        public byte ErrorCode;
        public float solution;
        public float f1;
        public ushort t365DI;
        public ushort s365DI;
        public ushort t420DI;
        public ushort s420DI;
        public ushort t365d;
        public ushort s365d;
        public ushort t420d;
        public ushort s420d;
        public float t1;
        public float t2;
        public byte[] Rsv = new byte[14];
        public ushort Crc16;

        public const byte ErrorBelowAverage = 0x01;
        public const byte ErrorAboveAverage = 0x02;
        public const byte ErrorDITooClose = 0x03;
        public const byte ErrorInternalParameter = 0x04;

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
            solution = BitConverter.ToSingle(tagBack, 10);
            f1 = BitConverter.ToSingle(tagBack, 14);
            t365DI = BitConverter.ToUInt16(tagBack, 18);
            s365DI = BitConverter.ToUInt16(tagBack, 20);
            t420DI = BitConverter.ToUInt16(tagBack, 22);
            s420DI = BitConverter.ToUInt16(tagBack, 24);
            t365d = BitConverter.ToUInt16(tagBack, 26);
            s365d = BitConverter.ToUInt16(tagBack, 28);
            t420d = BitConverter.ToUInt16(tagBack, 30);
            s420d = BitConverter.ToUInt16(tagBack, 32);
            t1 = BitConverter.ToSingle(tagBack, 34);
            t2 = BitConverter.ToSingle(tagBack, 38);
            for (int i = 0; i < Rsv.Length; i++)
            {
                Rsv[i] = tagBack[42 + i];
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
            if (error == ErrorBelowAverage)
            {
                text += "Below average slope value";
            }
            else if (error == ErrorAboveAverage)
            {
                text += "Above average slope value";
            }
            else if (error == ErrorDITooClose)
            {
                text += "DI and solution too close";
            }
            else if (error == ErrorInternalParameter)
            {
                text += "Internal Parameter warning";
            }
            else
            {
                text += "Sucess";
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

        public string GetCalibInfo()
        {
            string text = "PTSA Calib Solution: " + solution.ToString() + " ppb, ";
            text += GetErrorMessage();
            return text;
        }

        public string GetFactoryCalibInfo()
        {
            string text = GetErrorMessage() + "Solution:" + solution.ToString();
            text += ", t365DI:" + t365DI.ToString();
            text += ", s365DI:" + s365DI.ToString();
            text += ", t420DI:" + t420DI.ToString();
            text += ", s420DI:" + s420DI.ToString();

            text += ", t365d:" + t365d.ToString();
            text += ", s365d:" + s365d.ToString();
            text += ", t420d:" + t420d.ToString();
            text += ", s420d:" + s420d.ToString();
            text += ", f1:" + f1.ToString();
            text += ", t1:" + t1.ToString();
            text += ", t2:" + t2.ToString();
            return text;
        }
    }
#endif
}
