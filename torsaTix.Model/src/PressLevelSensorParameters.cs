/*
 * Maps blocks of Modbus registers from a level sensor to and from typed fields. Each class gives
 * its register count through GetRegLength, and Parse refuses shorter arrays. Each 32-bit float
 * spans two registers, and the register at the lower index is passed to GetSingle second.
 * PressLevelSensorParameters reads the configuration block, LevelSensorMeasureInfo a measurement,
 * and LeveleSensorVolumeListItem one height-to-volume entry, the only one that can also be turned
 * back into registers.
 */
using System;
using System.Text;
using Modbus.Utility;

namespace torsaTix.Model
{
    public class PressLevelSensorParameters
    {
        public char[] BTLEMac = new char[16];
        public char[] BTLEVersion = new char[16];
        public float Height;
        public float Temperature;
        public ushort BTLEWorkMode;
        public ushort UnitFlag;
        public float SectionalArea;
        public float BucketMaxHeight;
        public float BucketMinHeight;
        public float Density;
        public ushort Hex4mA;
        public ushort Hex20mA;
        public ushort MeasurePeriod;
        public ushort LogPeriod;
        public ushort ScreenOffTime;
        public ushort PowerOffTime;
        /// <summary>
        /// A short array returns silently and keeps the old values, whereas the other two classes
        /// return false.
        /// </summary>
        public void Parse(ushort[] response)
        {
            if (response.Length < GetRegLength())
                return;
            Height = ModbusUtility.GetSingle(response[1], response[0]);
            Temperature = ModbusUtility.GetSingle(response[3], response[2]);
            // BTLEMac comes from registers 4–11 and BTLEVersion from registers 12–19, eight
            // registers each, with one byte per char.
            var bytes = ModbusUtility.GetAsciiBytes(response, 4, 8);
            for(int i=0; i<BTLEMac.Length; i++)
            {
                BTLEMac[i] = (char)bytes[i];
            }

            bytes = ModbusUtility.GetAsciiBytes(response, 12, 8);
            for (int i = 0; i < BTLEVersion.Length/2; i++)
            {
                BTLEVersion[i] = (char)bytes[i];
            }

            // From register 20 onward each field takes one register, or two for a float. The block
            // ends at register 35, which is why GetRegLength returns 36.
            BTLEWorkMode = response[20];
            UnitFlag = response[21];
            SectionalArea = ModbusUtility.GetSingle(response[23],response[22]);
            BucketMaxHeight = ModbusUtility.GetSingle(response[25], response[24]);
            BucketMinHeight = ModbusUtility.GetSingle(response[27], response[26]);
            Density = ModbusUtility.GetSingle(response[29], response[28]);
            Hex4mA = response[30];
            Hex20mA = response[31];
            MeasurePeriod = response[32];
            LogPeriod = response[33];
            ScreenOffTime = response[34];
            PowerOffTime = response[35];
        }

        public static ushort GetRegLength()
        {
            return 36;
        }

        /// <summary>
        /// Returns "Becon" only for 0x55 and "Connect" for any other value.
        /// </summary>
        public string GetBTLEWorkMode()
        {
            if (BTLEWorkMode == 0x55)
                return "Becon";
            return "Connect";
        }
    }

    public class LeveleSensorVolumeListItem
    {
        public float Height;
        public float Volume;
        public bool Parse(ushort[] response)
        {
            if (response.Length < GetRegLength())
                return false;
            Height = ModbusUtility.GetSingle(response[1], response[0]);
            Volume = ModbusUtility.GetSingle(response[3], response[2]);
            return true;
        }

        /// <summary>
        /// Splits each float with BitConverter in host byte order: bytes 0–1 form the first
        /// register and bytes 2–3 the second. This is the same word order Parse reads back by
        /// passing the second register to GetSingle first.
        /// </summary>
        public ushort[] ConverToReg()
        {
            var regs = new ushort[GetRegLength()];
            var bytes = BitConverter.GetBytes(Height);
            regs[0] = (ushort)(bytes[1] * 0x100 + bytes[0]);
            regs[1] = (ushort)(bytes[3] * 0x100 + bytes[2]);
            bytes = BitConverter.GetBytes(Volume);
            regs[2] = (ushort)(bytes[1] * 0x100 + bytes[0]);
            regs[3] = (ushort)(bytes[3] * 0x100 + bytes[2]);
            return regs;
        }
        public static ushort GetRegLength()
        {
            return 4;
        }
    }

    public class LevelSensorMeasureInfo
    {
        public float Distance;
        public float Level;
        public float Volume;
        public float UsageVolume;
        public ushort CurrentHex;
        public float CurrentmA;
        public bool Parse(ushort[] response)
        {
            if (response.Length < GetRegLength())
                return false;
            Distance = ModbusUtility.GetSingle(response[1], response[0]);
            Level = ModbusUtility.GetSingle(response[3], response[2]);
            Volume = ModbusUtility.GetSingle(response[5], response[4]);
            UsageVolume = ModbusUtility.GetSingle(response[7], response[6]);
            // CurrentmA is read from registers 8–9, and CurrentHex holds register 10 unconverted.
            CurrentmA = ModbusUtility.GetSingle(response[9], response[8]);
            CurrentHex = response[10];
            return true;
        }
        public static ushort GetRegLength()
        {
            return 11;
        }
    }
}
