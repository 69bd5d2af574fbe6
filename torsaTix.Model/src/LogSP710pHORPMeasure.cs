/*
 * Decodes a pH/ORP log record from a register response and formats the two readings. Parse checks
 * the length and type byte, then reads a run of floats plus a temperature error byte from fixed
 * payload offsets and verifies the CRC last. GetDisplayValue and GetInfo show only pH and ORP.
 * GetFactoryInfo builds its own longer text from the voltages, slopes, intercept and temperature
 * fields.
 */
using System;
using Modbus.Utility;

namespace torsaTix.Model
{
    public class LogSP710pHORPMeasure
    {
        public ushort Index =0;
        public UInt32 Time;
        public float pH =0;
        public float pHVoltage=0;
        public float pHSlope =0;
        public float pHIntercept =0;
        public float ORP = 0;
        public float ORPVoltage=0;
        public float ORPSlope =0;
        public byte TemperatureError = 0;
        public float Temp100Res=0;
        public float TemperatureC=0;
        public byte[] Rsv = new byte[5];
        public byte Humidity;
        public float BatteryVoltage;
        public ushort Crc16;

        public const byte Type = 0x46;
        public ushort CustomId;
        public ushort FacilityId;
        public ushort SystemId;
        public ushort SampleId;        

        public bool Parse(ushort[] response)
        {
            // At least 32 registers are needed for registers 0–2 and the 29 payload registers from
            // index 3.
            if (response.Length < 32)
                return false;
            Index = response[0];
            Time = ModbusUtility.GetUInt32(response[2], response[1]);
            byte[] datav = ModbusUtility.GetAsciiBytes(response, 3, 29);
            byte type = datav[0];
            // A wrong type byte returns false, but Index and Time have already been changed.
            if (type != LogSP710pHORPMeasure.Type)
            {
                return false;
            }
            CustomId = (ushort)((datav[2] << 8) + datav[1]);
            FacilityId = (ushort)((datav[4] << 8) + datav[3]);
            SystemId = (ushort)((datav[6] << 8) + datav[5]);
            SampleId = (ushort)((datav[8] << 8) + datav[7]);
            // The floats are packed back to back from byte 9 in steps of four, through ORPSlope at
            // 33–36.
            pH = BitConverter.ToSingle(datav, 9);
            pHVoltage = BitConverter.ToSingle(datav, 13);
            pHSlope = BitConverter.ToSingle(datav, 17);
            pHIntercept = BitConverter.ToSingle(datav, 21);
            ORP = BitConverter.ToSingle(datav, 25);
            ORPVoltage = BitConverter.ToSingle(datav, 29);
            ORPSlope = BitConverter.ToSingle(datav, 33);
            // A single byte at 37 shifts the remaining floats to offsets 38 and 42.
            TemperatureError = datav[37];
            Temp100Res = BitConverter.ToSingle(datav, 38);
            TemperatureC = BitConverter.ToSingle(datav, 42);
            for (int i = 0; i < Rsv.Length; i++)
            {
                // Bytes 46–50 are reserved; humidity follows at 51.
                Rsv[i] = (byte)datav[46 + i];
            }

            Humidity = (byte)datav[51];
            BatteryVoltage = BitConverter.ToSingle(datav, 52);
            Crc16 = (ushort)((datav[57] << 8) + datav[56]);
            // The CRC is checked after all assignments, so a false return still leaves this
            // record's values in place.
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

            // For example, pH 7 and ORP 200 give "pH: 7  , ORP: 200 mV", keeping the two spaces
            // before the comma.
            info = "pH: " + pH.ToString() + "  ";
            info += ", ORP: " + ORP.ToString() + " mV";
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
            // Factory text is built straight from the fields rather than from GetInfo, so changes
            // to GetDisplayValue don't appear here.
            info = "pH: " + pH.ToString();
            info = info + ", Voltage:" + pHVoltage.ToString();
            info = info + ", Slope:" + pHSlope.ToString();
            info = info + ", Intercept:" + pHIntercept.ToString();
            info = info + "; ORP: " + ORP.ToString() + " mV";
            info = info + ", Voltage:" + ORPVoltage.ToString();
            info = info + ", Slope:" + ORPSlope.ToString();
            info += "; Temperature:";
            // A nonzero TemperatureError only adds the word "error"; the resistance and Celsius
            // values are printed anyway.
            if (TemperatureError != 0)
            {
                info += "error, ";
            }
            info = info + "Temp100Res:" + Temp100Res.ToString();
            info = info + ", TempC:" + TemperatureC.ToString() + "℃";
            return info;
        }
    }
}
