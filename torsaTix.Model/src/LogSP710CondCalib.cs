using System;
using Modbus.Utility;

namespace torsaTix.Model
{
#if __COND__
    public class LogSP710CondCalib
    {        
        public ushort Index;
        public uint Time;
        public const byte Type = 0x63;
        public ushort CustomId;  
        public ushort FacilityId;  
        public ushort SystemId;
        public ushort SampleId;
        public byte CondErrorCode;
        public byte CalibType;
        public const byte CondCombinedCalibType = 0x01; //! Combined calibration                   
        public uint CondSolution;
        public float Cond_K;
        public float Intercept;
        public float ParaRmeasure;
        public float Rmeasured;
        public byte PtsaErroCode;
        public float PtsaSolution;
        public float PtsaF1;
        public ushort t365d;
        public ushort s365d;
        public ushort t420d;
        public ushort s420d;                       
        public byte[] Rsv = new byte[8];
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
            CondErrorCode = tagBack[9];
            CalibType = tagBack[10];
            CondSolution = BitConverter.ToUInt32(tagBack, 11);
            Cond_K = BitConverter.ToSingle(tagBack, 15);
            Intercept = BitConverter.ToSingle(tagBack, 19);
            ParaRmeasure = BitConverter.ToSingle(tagBack, 23);
            Rmeasured = BitConverter.ToSingle(tagBack, 27);
            PtsaErroCode = tagBack[31];
            PtsaSolution = BitConverter.ToSingle(tagBack, 32);
            PtsaF1 = BitConverter.ToSingle(tagBack, 36);
            t365d = BitConverter.ToUInt16(tagBack, 40);
            s365d = BitConverter.ToUInt16(tagBack, 42);
            t420d = BitConverter.ToUInt16(tagBack, 44);
            s420d = BitConverter.ToUInt16(tagBack, 46);
            for (int i = 0; i < Rsv.Length; i++)
            {
                Rsv[i] = tagBack[48 + i];
            }
            Crc16 = (ushort)((tagBack[57] << 8) + tagBack[56]);
            byte[] Checksumbuffer = ModbusUtility.CalculateCrc(ModbusUtility.GetAsciiBytes(response, 0, 31));
            if (Checksumbuffer[0] != (Crc16 & 0xFF) || Checksumbuffer[1] != ((Crc16 >> 8) & 0xFF))
            {
                return false;
            }
            return true;
        }

        public string GetErrorMessage(byte CType,byte Cerror,byte Perror)
        {
            string text = "";
            if (CalibType == CondCombinedCalibType)
            {
                text += "Combined calibration:";
                if (Cerror == 0)
                {
                    text += "Success!";
                    text += "  PTSA: ";
                    text += LogSP710PtsaMeasure.GetErrorMessage(Perror);
                }
                else
                {
                    text += "Failed!";
                }
            }
            else
            {
                if (Cerror == 0)
                {
                    text += "Success!";                    
                }
                else
                {
                    text += "Failed!";
                }
            }
            return text;
        }

        public string GetErrorMessage()
        {
            return GetErrorMessage(this.CalibType, this.CondErrorCode,this.PtsaErroCode);
        }

        public string GetCalibInfo()
        {
            string text = "";
            text += GetErrorMessage();
            text += "Coductivity solution: " + CondSolution.ToString() + " uS/cm";
            if (CalibType == 1 && CondErrorCode == 0)
            {
                text += ".  ";
                text += "PTSA solution: " + PtsaSolution.ToString() + " ppb";
            }            
            return text;
        }

        public string GetFactoryCalibInfo()
        {
            string text = "";
            text += GetErrorMessage();
            text += "Solution:" + CondSolution.ToString();
            text += "Cond_K:" + Cond_K.ToString();
            text += "Intercept" + Intercept.ToString();
            text += "ParaRmeasure:" + ParaRmeasure.ToString();
            text += "Rmeasured" + Rmeasured.ToString();
            if (CalibType == 1)
            {
                text += "  PTSA: ";
                text += "Solution: " + PtsaSolution.ToString();
                text += ", f1:" + PtsaF1.ToString();
                text += ", t365d:" + t365d.ToString();
                text += ", s365d:" + s365d.ToString();
                text += ", t420d:" + t420d.ToString();
                text += ", s420d:" + s420d.ToString();
            }
            return text;
        }
    }
#endif
}
