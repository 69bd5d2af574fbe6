/*
 * Decodes a fluorescence log record from a register response and formats its concentration. Parse
 * checks the length and type byte, reads the value, error byte, product name, factor, three raw
 * counts, a range selector and a slope/intercept pair from fixed payload offsets, and then checks
 * the CRC. GetDisplayValue chooses its units and scaling from the product name. GetFactoryInfo
 * adds the raw counts and shows Sel as a range label.
 */
using System;
using Modbus.Utility;

namespace torsaTix.Model
{
    public class LogSP710FlcnMeasure
    {
        public ushort Index = 0;
        public UInt32 Time;
        public float FlcnValue = 0;
        public byte ErroCode = 0;
        public char[] ProductName = new char[16];
        public float ProductFactor = 0;
        public ushort s470Low;
        public ushort s470Mid;
        public ushort s470High;
        public byte Sel;
        public float Slope;
        public float Intercept;
        public byte[] Rsv = new byte[2];
        public byte Humidity;
        public float BatteryVoltage;
        public ushort Crc16;

        public const byte Type = 0x36;
        public ushort CustomId;
        public ushort FacilityId;
        public ushort SystemId;
        public ushort SampleId;

        public string SProductName = "";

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
            // Index and Time are already overwritten when a wrong type byte returns false.
            if (type != LogSP710FlcnMeasure.Type)
            {
                return false;
            }
            CustomId = (ushort)((datav[2] << 8) + datav[1]);
            FacilityId = (ushort)((datav[4] << 8) + datav[3]);
            SystemId = (ushort)((datav[6] << 8) + datav[5]);
            SampleId = (ushort)((datav[8] << 8) + datav[7]);
            FlcnValue = BitConverter.ToSingle(datav, 9);
            // The error code is one byte at 13, so the 16-char product name occupies bytes 14–29.
            ErroCode = datav[13];
            for (int i = 0; i < ProductName.Length; i++)
            {
                ProductName[i] = (char)datav[14 + i];
            }

            SProductName = ModbusUtility.ConvertCharToString(ProductName);
            ProductFactor = BitConverter.ToSingle(datav, 30);
            s470Low = BitConverter.ToUInt16(datav, 34);
            s470Mid = BitConverter.ToUInt16(datav, 36);
            s470High = BitConverter.ToUInt16(datav, 38);
            // Sel is a single byte at 40; the slope and intercept floats follow at 41 and 45.
            Sel = datav[40];
            Slope = BitConverter.ToSingle(datav, 41);
            Intercept = BitConverter.ToSingle(datav, 45);

            for (int i = 0; i < Rsv.Length; i++)
            {
                // Only bytes 49–50 are reserved before the humidity byte at 51.
                Rsv[i] = (byte)datav[49 + i];
            }

            Humidity = (byte)datav[51];
            BatteryVoltage = BitConverter.ToSingle(datav, 52);
            Crc16 = (ushort)((datav[57] << 8) + datav[56]);
            // The CRC over the first 31 registers is checked after all assignments, so a false
            // return leaves this record's values in the fields.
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
            // The name is converted again from ProductName with the same call Parse used for
            // SProductName, so both hold the same text after Parse.
            string name = ModbusUtility.ConvertCharToString(ProductName);
            float value;
            // Only the exact text "Fluorescein" takes this branch: values above 1000 are shown
            // unchanged in ppb, and smaller ones are divided by 1000 into ppm, so 1500 gives "1500
            // ppb" and 500 gives "0.5 ppm".
            if (name == "Fluorescein")
            {
                if (FlcnValue > 1000)
                {
                    info = name + ": " + FlcnValue.ToString() + " ppb";
                }
                else
                {
                    value = FlcnValue / 1000;
                    info = name + ": " + value.ToString() + " ppm";
                }
            }
            else
            {
                // Other products are scaled by their factor: FlcnValue 2 with ProductFactor 4
                // gives 2 × 1000 / 4 = 500 ppm. A zero factor is float division, so it yields
                // infinity or NaN rather than an exception.
                value = (FlcnValue * 1000) / ProductFactor;
                info = name + ": " + value.ToString() + " ppm";
            }
           
            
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
            info = info + " ProductName:" + SProductName;
            info = info + ", Factor:" + ProductFactor.ToString();
            info = info + ", s470dLow:" + s470Low.ToString();
            info = info + ", s470dMid:" + s470Mid.ToString();
            info = info + ", s470dHigh:" + s470High.ToString();
            // Sel only picks the label; any value above 2 reads as over range, and the stored
            // slope and intercept are printed after it either way.
            if (Sel == 0)
            {
                info += ", Low:";
            }
            else if (Sel == 1)
            {
                info += ", Mid:";
            }
            else if (Sel == 2)
            {
                info += ", High:";
            }
            else
            {
                info += ", Over range:";
            }
            info = info + " Slope:" + Slope.ToString() + ", Intercept:" + Intercept.ToString();
            return info;
        }
    }
}
