/*
 * Decodes a conductivity and temperature log record from a register response and formats it
 * according to its measurement form. Parse checks the record length and type byte and reads float
 * and ushort fields from fixed payload offsets. It also derives a Fahrenheit temperature from the
 * Celsius one and last verifies the CRC. GetDisplayValue chooses among TDS, resistance or
 * conductivity text based on Form and then appends both temperatures; GetInfo and GetFactoryInfo
 * reuse that text.
 */
using System;
using Modbus.Utility;

namespace torsaTix.Model {
    public class LogSP710CondTempMeasure {
        public ushort Index = 0;
        public uint Time;
        public float CondValue = 0;
        public float Rmeasured = 0;
        public ushort Form = 0;
        public float TdsFactor = 0;
        public float ParaRmeasure = 0;
        public float Cond_K = 0;
        public float Intercept = 0;
        public float TempCValue = 0;
        public byte[] Rsv = new byte[12];
        public byte Humidity;
        public float BatteryVoltage;
        public ushort Crc16;
        public float TempFValue = 0;

        public const byte Type = 0x26;
        public ushort CustomId;
        public ushort FacilityId;
        public ushort SystemId;
        public ushort SampleId;

        /// <summary>
        /// Form values checked by GetDisplayValue; any value other than 2 or 3, including 1 and 0,
        /// shows conductivity.
        /// </summary>
        public const ushort ConductivityFormCond = 1;
        public const ushort ConductivityTDS = 2;
        public const ushort ConductivityFormResistance = 3;

        /// <summary>
        /// Parse data from response
        /// </summary>
        /// <param name="response">response</param>
        /// <returns>success or not</returns>
        public bool Parse(ushort[] response) {
            // Registers 0–2 plus 29 payload registers from index 3 require at least 32 entries.
            if (response.Length < 32)
                return false;
            Index = response[0];
            Time = ModbusUtility.GetUInt32(response[2], response[1]);
            byte[] datav = ModbusUtility.GetAsciiBytes(response, 3, 29);
            byte type = datav[0];
            // A wrong type byte fails after Index and Time have been set.
            if (type != LogSP710CondTempMeasure.Type) {
                return false;
            }
            CustomId = (ushort)((datav[2] << 8) + datav[1]);
            FacilityId = (ushort)((datav[4] << 8) + datav[3]);
            SystemId = (ushort)((datav[6] << 8) + datav[5]);
            SampleId = (ushort)((datav[8] << 8) + datav[7]);
            CondValue = BitConverter.ToSingle(datav, 9);
            Rmeasured = BitConverter.ToSingle(datav, 13);
            // Form takes two bytes (17–18), so the floats after it start at 19, 23, 27, 31 and 35.
            Form = BitConverter.ToUInt16(datav, 17);
            TdsFactor = BitConverter.ToSingle(datav, 19);
            ParaRmeasure = BitConverter.ToSingle(datav, 23);
            Cond_K = BitConverter.ToSingle(datav, 27);
            Intercept = BitConverter.ToSingle(datav, 31);
            TempCValue = BitConverter.ToSingle(datav, 35);
            // Fahrenheit is computed rather than read: 25 °C gives 25 × 1.8 + 32 = 77 °F.
            TempFValue = TempCValue * 1.8f + 32f;
            // Bytes 39–50 are copied as-is, filling the space up to the humidity byte at 51.
            for (int i = 0; i < Rsv.Length; i++) {
                Rsv[i] = (byte)datav[39 + i];
            }

            Humidity = (byte)datav[51];
            BatteryVoltage = BitConverter.ToSingle(datav, 52);
            Crc16 = (ushort)((datav[57] << 8) + datav[56]);
            // The CRC over the first 31 registers is compared last, so the fields already hold
            // this record even when false is returned.
            byte[] crcCheck = ModbusUtility.CalculateCrc(ModbusUtility.GetAsciiBytes(response, 0, 31));
            if (crcCheck[0] != (byte)(Crc16 & 0xff) || crcCheck[1] != (byte)(Crc16 >> 8 & 0xff)) {
                return false;
            }
            return true;
        }

        public string GetDisplayValue()
        {
            string info = "";
            if (Form == ConductivityTDS)
            {
                // TDS is conductivity times the factor: CondValue 1000 with TdsFactor 0.5 shows
                // "TDS: 500 ppm".
                float v1 = CondValue * TdsFactor;
                info = "TDS: " + v1.ToString() + " ppm";
            }
            else if (Form == ConductivityFormResistance)
            {
                info = "Resistance: " + Rmeasured.ToString() + " ohm";
            }
            else
            {
                info = "Conductivity: " + CondValue.ToString() + " uS/cm";
            }
            info += ", ";
            // Both temperatures are appended for every form, ending with " F.".
            info += "Temperature: " + TempCValue.ToString() + " ℃ " + TempFValue.ToString() + " F.";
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
            info += GetDisplayValue();
            // Raw calibration values follow the display text directly, with no separator before
            // "Rmeasured:".
            info += "Rmeasured:" + Rmeasured.ToString();
            info += ", TdsFactor:" + TdsFactor.ToString();
            info += ", ParaRmeasure:" + ParaRmeasure.ToString();
            info += ", Cond_K:" + Cond_K.ToString();
            info += ", Intercept:" + Intercept.ToString();
            return info;
        }       
       
    }
}
