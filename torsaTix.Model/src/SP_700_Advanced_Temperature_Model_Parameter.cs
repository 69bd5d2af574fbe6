/*
 * Decodes register blocks read over Modbus, given as ushort arrays, into the public fields of
 * temperature, pH/ORP, fluorescein, polymer, turbidity and color parameter sets, one class per
 * block layout. Every Parse first compares the array length with the block size, either a literal
 * or the class's static GetLength, and returns with all fields untouched when the array is short.
 * Floats and 32-bit integers come from two adjacent registers, with the higher-index one passed to
 * ModbusUtility first. Text comes from GetAsciiBytes at two bytes per register, each byte cast to
 * one char. SP700ColorParameter alone also encodes its fields back into registers with BackParse,
 * using the same layout.
 */
using System;
using Modbus.Data;
using Modbus.Utility;

namespace torsaTix.Model
{
    /// <summary>
    /// A 21-register block: five floats at registers 0-9, Unit at 10, Factor at 11-12, then 16 raw
    /// bytes.
    /// </summary>
    public class SP700TemperatureParameter
    {
        public float TempK;
        public float TempB;
        public float TempRx;
        public float R0;
        public float RtdA;
        public ushort Unit;
        public float Factor;
        public byte[] Rsv = new byte[16];

        public void Parse(ushort[] response)
        {
            if (response.Length < 21)
            {
                return;
            }
            TempK = ModbusUtility.GetSingle(response[1], response[0]);
            TempB = ModbusUtility.GetSingle(response[3], response[2]);
            TempRx = ModbusUtility.GetSingle(response[5], response[4]);
            R0 = ModbusUtility.GetSingle(response[7], response[6]);
            RtdA = ModbusUtility.GetSingle(response[9], response[8]);
            Unit = response[10];
            Factor = ModbusUtility.GetSingle(response[12], response[11]);
            // Eight registers starting at 13 supply the bytes, and 13 + 8 = 21 matches the length
            // check; the loop copies 16 bytes, two per register, so barr must hold at least that
            // many.
            var barr = ModbusUtility.GetAsciiBytes(response, 13, 8);
            for (int i = 0; i < Rsv.Length; i++)
            {
                Rsv[i] = barr[i];
            }
        }
    }

    /// <summary>
    /// Serail fills from registers 0-5 (12 chars) and BaundMac from registers 6-12 (14 chars), and
    /// StableLimit100mV is register 13, which gives the 14-register minimum.
    /// </summary>
    public class SP700pHORPParameter
    { 
        public char[] Serail = new char[12];
        public char[] BaundMac = new char[14];
        public ushort StableLimit100mV;

        public void Parse(ushort[] response)
        {
            if (response.Length < 14)
            {
                return;
            }

            var barr = ModbusUtility.GetAsciiBytes(response, 0, 6);
            for (int i = 0; i < Serail.Length; i++)
            {
                // Each byte becomes one char directly, so a zero byte stays in the array as a NUL
                // char rather than ending the text.
                Serail[i] = (char)barr[i];
            }

            // Starts at register 6, right after the six Serail registers, and reads 7 registers to
            // fill BaundMac's 14 chars.
            barr = ModbusUtility.GetAsciiBytes(response, 6, 7);
            for (int i = 0; i < BaundMac.Length; i++)
            {
                BaundMac[i] = (char)barr[i];
            }

            StableLimit100mV = response[13];
        }
    }

    /// <summary>
    /// Holds longer text than SP700pHORPParameter: 16 chars each from registers 0-7 and 8-15, then
    /// a float at 16-17, which gives GetLength() = 18.
    /// </summary>
    public class SP710pHORPParameter
    {
        public char[] Serail = new char[16];
        public char[] BaundMac = new char[16];
        public float StableLimitmV;

        public String SSerail;
        public String SBondMac;
        public void Parse(ushort[] response)
        {
            if (response.Length < GetLength())
            {
                return;
            }

            var barr = ModbusUtility.GetAsciiBytes(response, 0, 8);
            for (int i = 0; i < Serail.Length; i++)
            {
                Serail[i] = (char)barr[i];
            }
            // new string keeps every char of the array, so any NUL padding from the register bytes
            // becomes part of SSerail and SBondMac, and comparisons and lengths see it.
            SSerail = new string(Serail);
            barr = ModbusUtility.GetAsciiBytes(response, 8, 8);
            for (int i = 0; i < BaundMac.Length; i++)
            {
                BaundMac[i] = (char)barr[i];
            }
            SBondMac = new string(BaundMac);
            StableLimitmV = ModbusUtility.GetSingle(response[17], response[16]);
        }

        public static ushort GetLength()
        {
            return 18;
        }
    }

    /// <summary>
    /// Layout: ProductNumber 0-1, Serail 2-7, commission 8, rsv 9, timestamp 10-11, then seven
    /// floats at 12-25, for 26 registers.
    /// </summary>
    public class SP700pHORPModelParameter
    {
        public char[] Serail = new char[12];
        public uint ProductNumber;
        public ushort commission;
        public ushort rsv;
        public uint timestamp;
        public float pHGainAcid;
        public float pHInterceptAcid;
        public float pHGainBase;
        public float pHInterceptBase;
        public float orpSlope;
        public float orpSolution;
        public float pH7Voltage;

        public void Parse(ushort[] response)
        {
            if (response.Length < GetLength())
            {
                return;
            }

            // Serail is declared first, but its text starts at register 2, after the 32-bit
            // ProductNumber.
            ProductNumber = ModbusUtility.GetUInt32(response[1], response[0]);
            var barr = ModbusUtility.GetAsciiBytes(response, 2, 6);
            for (int i = 0; i < Serail.Length; i++)
             {
                Serail[i] = (char)barr[i];
            }
            commission = response[8];
            rsv = response[9];
            timestamp = ModbusUtility.GetUInt32(response[11], response[10]);
            pHGainAcid = ModbusUtility.GetSingle(response[13], response[12]);
            pHInterceptAcid = ModbusUtility.GetSingle(response[15], response[14]);
            pHGainBase = ModbusUtility.GetSingle(response[17], response[16]);
            pHInterceptBase = ModbusUtility.GetSingle(response[19], response[18]);
            orpSlope = ModbusUtility.GetSingle(response[21], response[20]);
            orpSolution = ModbusUtility.GetSingle(response[23], response[22]);
            pH7Voltage = ModbusUtility.GetSingle(response[25], response[24]);
        }

        public static ushort GetLength()
        {
            return 26;
        }
    }

    /// <summary>
    /// 33 registers: TimeStamp 0-1, nine floats at 2-19, two single registers at 20-21, three
    /// floats at 22-27, BTLEWorkMode 28, BatteryVoltage 29, RunTime 30-31 and PowerOffTime 32.
    /// </summary>
    public class SP700WirlesspHOrpModelParameter
    {
        public uint TimeStamp;
        public uint RunTime;
        public float pHGainAcid;
        public float pHInterceptAcid;
        public float pHGainBase;
        public float pHInterceptBase;
        public float orpSlope;
        public float orpSolution;
        public float pH7CalibVoltage;
        public float pH4CalibVoltage;
        public float pH10CalibVoltage;
        public ushort BTLEConfigFlag;
        public ushort BatteryLowVoltage10;
        public float TempRtdCurrent;
        public float TempR0;
        public float TempRtda;
        public ushort BTLEWorkMode;
        public ushort BatteryVoltage;
        public ushort PowerOffTime;
        public void Parse(ushort[] response)
        {
            if(response.Length<GetLength())
            {
                return;
            }

            TimeStamp = ModbusUtility.GetUInt32(response[1], response[0]);
            pHGainAcid = ModbusUtility.GetSingle(response[3], response[2]);
            pHInterceptAcid = ModbusUtility.GetSingle(response[5], response[4]);
            pHGainBase = ModbusUtility.GetSingle(response[7], response[6]);
            pHInterceptBase = ModbusUtility.GetSingle(response[9], response[8]);
            orpSlope = ModbusUtility.GetSingle(response[11], response[10]);
            orpSolution = ModbusUtility.GetSingle(response[13], response[12]);
            pH7CalibVoltage = ModbusUtility.GetSingle(response[15], response[14]);
            pH4CalibVoltage = ModbusUtility.GetSingle(response[17], response[16]);
            pH10CalibVoltage = ModbusUtility.GetSingle(response[19], response[18]);
            BTLEConfigFlag = response[20];
            BatteryLowVoltage10 = response[21];
            TempRtdCurrent = ModbusUtility.GetSingle(response[23], response[22]);
            TempR0 = ModbusUtility.GetSingle(response[25], response[24]);
            TempRtda = ModbusUtility.GetSingle(response[27], response[26]);
            BTLEWorkMode = response[28];
            BatteryVoltage = response[29];
            // RunTime is declared second yet sits near the end of the block, at 30-31, so the
            // field order in the class is no guide to the register order.
            RunTime = ModbusUtility.GetUInt32(response[31], response[30]);
            PowerOffTime = response[32];
        }

        public static ushort GetLength()
        {
            return 33;
        }

        /// <summary>
        /// 33 - 5 = 28 registers cover indices 0-27 and end after TempRtda; the five left out are
        /// BTLEWorkMode, BatteryVoltage, both RunTime registers and PowerOffTime.
        /// </summary>
        public static ushort GetSetLength()
        {
            return (ushort)(GetLength() - 5);

        }
    }

    /// <summary>
    /// A 29-register block with a literal size and no GetLength: six floats at 0-11, s470Di 12-14,
    /// cS470 15-17, six current limits 18-23, ChangeLimit 24-26, Rsv 27-28.
    /// </summary>
    public class SP700BFluoresceinParameter
    {
        public float[] Slope = new float[3];
        public float[] Offset = new float[3];
        public ushort[] s470Di = new ushort[3];
        public ushort[] cS470 = new ushort[3];
        public ushort LowAutoCurrentMin;
        public ushort LowAutoCurrentMax;
        public ushort MidAutoCurrentMin;
        public ushort MidAutoCurrentMax;
        public ushort HighAutoCurrentMin;
        public ushort HighAutoCurrentMax;
        public ushort[] ChangeLimit = new ushort[3];
        public ushort[] Rsv = new ushort[2];
        public void Parse(ushort[] response)
        {
            if (response.Length < 29)
            {
                return;
            }
            // (k << 1) is 2k, so float k occupies registers 2k and 2k+1: Slope uses k 0-2
            // (registers 0-5) and Offset uses k 3-5 (registers 6-11).
            Slope[0] = ModbusUtility.GetSingle(response[(0 << 1) + 1], response[(0 << 1) + 0]);
            Slope[1] = ModbusUtility.GetSingle(response[(1 << 1) + 1], response[(1 << 1) + 0]);
            Slope[2] = ModbusUtility.GetSingle(response[(2 << 1) + 1], response[(2 << 1) + 0]);
            Offset[0] = ModbusUtility.GetSingle(response[(3 << 1) + 1], response[(3 << 1) + 0]);
            Offset[1] = ModbusUtility.GetSingle(response[(4 << 1) + 1], response[(4 << 1) + 0]);
            Offset[2] = ModbusUtility.GetSingle(response[(5 << 1) + 1], response[(5 << 1) + 0]);
            s470Di[0] = response[12];
            s470Di[1] = response[13];
            s470Di[2] = response[14];
            cS470[0] = response[15];
            cS470[1] = response[16];
            cS470[2] = response[17];

            LowAutoCurrentMin = response[18];
            LowAutoCurrentMax = response[19];
            MidAutoCurrentMin = response[20];
            MidAutoCurrentMax = response[21];
            HighAutoCurrentMin = response[22];
            HighAutoCurrentMax = response[23];
            ChangeLimit[0] = response[24];
            ChangeLimit[1] = response[25];
            ChangeLimit[2] = response[26];
            for (int i = 0; i < Rsv.Length; i++)
            {
                // Rsv reads registers 27 and 28, the last two of the 29 checked.
                Rsv[i] = response[27+i];
            }
        }
    }

    /// <summary>
    /// Has the same calibration fields as SP700BFluoresceinParameter, shifted by 10 registers: a
    /// 16-char Name at 0-7 and Ratio at 8-9 come first, so the block is 29 + 10 = 39 registers.
    /// </summary>
    public class SP710FluoresceinParameter
    {
        public char[] Name = new char[16];
        public string SName;
        public float[] Slope = new float[3];
        public float[] Offset = new float[3];
        public ushort[] s470Di = new ushort[3];
        public ushort[] cS470 = new ushort[3];
        public ushort LowAutoCurrentMin;
        public ushort LowAutoCurrentMax;
        public ushort MidAutoCurrentMin;
        public ushort MidAutoCurrentMax;
        public ushort HighAutoCurrentMin;
        public ushort HighAutoCurrentMax;
        public ushort[] ChangeLimit = new ushort[3];
        public ushort[] Rsv = new ushort[2];
        public float Ratio;
        public void Parse(ushort[] response)
        {
            if(response.Length<GetLength())
            {
                return;
            }
            var barr = ModbusUtility.GetAsciiBytes(response, 0, 8);
            // The bound is the literal 16, equal to Name's length; 8 registers give 16 bytes.
            for (int i = 0; i < 16; i++)
            {
                Name[i] = (char)barr[i];
            }
            SName = new string(Name);
            Ratio = ModbusUtility.GetSingle(response[9], response[8]);

            // The +10/+11 offsets shift the 2k pairing, so Slope[0] is at 10-11 and Offset[2] (k =
            // 5) is at 20-21.
            Slope[0] = ModbusUtility.GetSingle(response[(0 << 1) + 11], response[(0 << 1) + 10]);
            Slope[1] = ModbusUtility.GetSingle(response[(1 << 1) + 11], response[(1 << 1) + 10]);
            Slope[2] = ModbusUtility.GetSingle(response[(2 << 1) + 11], response[(2 << 1) + 10]);
            Offset[0] = ModbusUtility.GetSingle(response[(3 << 1) + 11], response[(3 << 1) + 10]);
            Offset[1] = ModbusUtility.GetSingle(response[(4 << 1) + 11], response[(4 << 1) + 10]);
            Offset[2] = ModbusUtility.GetSingle(response[(5 << 1) + 11], response[(5 << 1) + 10]);
            s470Di[0] = response[22];
            s470Di[1] = response[23];
            s470Di[2] = response[24];
            cS470[0] = response[25];
            cS470[1] = response[26];
            cS470[2] = response[27];

            LowAutoCurrentMin = response[28];
            LowAutoCurrentMax = response[29];
            MidAutoCurrentMin = response[30];
            MidAutoCurrentMax = response[31];
            HighAutoCurrentMin = response[32];
            HighAutoCurrentMax = response[33];
            ChangeLimit[0] = response[34];
            ChangeLimit[1] = response[35];
            ChangeLimit[2] = response[36];
            for (int i = 0; i < Rsv.Length; i++)
            {
                Rsv[i] = response[37 + i];
            }
        }

        public static ushort GetLength()
        {
            return 39;
        }
    }

    /// <summary>
    /// 39 registers: Name 0-7, five floats 8-17, four single registers 18-21 and 17 reserved
    /// registers 22-38.
    /// </summary>
    public class SP710PPPolymerParameter
    {
        public char[] Name = new char[16];
        public string SName;
        public float Ratio;
        public float Slope;
        public float Offset;
        public float Min;
        public float Max;
        public ushort Cs470;
        public ushort PGAIndex;
        public ushort Cals470DI;
        public ushort Cals470d;
        public ushort[] Rsv = new ushort[17];
        public void Parse(ushort[] response)
        {
            if (response.Length < GetLength())
            {
                return;
            }
            var barr = ModbusUtility.GetAsciiBytes(response, 0, 8);
            for (int i = 0; i < Name.Length; i++)
            {
                Name[i] = (char)barr[i];
            }
            SName = new string(Name);
            Ratio = ModbusUtility.GetSingle(response[9], response[8]);
            Slope = ModbusUtility.GetSingle(response[11], response[10]);
            Offset = ModbusUtility.GetSingle(response[13], response[12]);
            Min = ModbusUtility.GetSingle(response[15], response[14]);
            Max = ModbusUtility.GetSingle(response[17], response[16]);
            Cs470 = response[18];
            PGAIndex = response[19];
            Cals470DI = response[20];
            Cals470d = response[21];

            for (int i = 0; i < Rsv.Length; i++)
            {
                Rsv[i] = response[22 + i];
            }
        }

        public static ushort GetLength()
        {
            return 39;
        }
    }

    /// <summary>
    /// Uses the same layout as SP710FluoresceinParameter from register 10 on; in place of Name and
    /// Ratio, registers 0-9 hold three CalSolution floats, MaxValue and two single registers.
    /// </summary>
    public class HM1700TurbidityParameter
    {
        public float[] CalSolution = new float[3];

        public float[] Slope = new float[3];
        public float[] Offset = new float[3];
        public ushort[] s470Di = new ushort[3];
        public ushort[] cS470 = new ushort[3];
        public float MaxValue;
        public ushort s470PGA;
        public ushort Rsv1;
        public ushort LowAutoCurrentMin;
        public ushort LowAutoCurrentMax;
        public ushort MidAutoCurrentMin;
        public ushort MidAutoCurrentMax;
        public ushort HighAutoCurrentMin;
        public ushort HighAutoCurrentMax;
        public ushort[] ChangeLimit = new ushort[3];
        public ushort[] Rsv = new ushort[2];

        public void Parse(ushort[] response)
        {
            if(response.Length<GetLength())
            {
                return;
            }
            var barr = ModbusUtility.GetAsciiBytes(response, 0, 8);
            for (int i = 0; i < CalSolution.Length; i++)
            {
                // i << 1 is 2i, so CalSolution[i] is at 2i and 2i+1, registers 0-5 for i 0-2;
                // MaxValue continues the pattern with k = 3 at 6-7.
                CalSolution[i] = ModbusUtility.GetSingle(response[(i<<1)+1], response[i<<1]);
            }

            MaxValue = ModbusUtility.GetSingle(response[(3 << 1) + 1], response[(3 << 1) + 0]);
            // s470PGA and Rsv1 fill registers 8 and 9, where SP710FluoresceinParameter keeps
            // Ratio, so Slope and everything after start at 10 in both classes.
            s470PGA = response[8];
            Rsv1 = response[9];

            Slope[0] = ModbusUtility.GetSingle(response[(0 << 1) + 11], response[(0 << 1) + 10]);
            Slope[1] = ModbusUtility.GetSingle(response[(1 << 1) + 11], response[(1 << 1) + 10]);
            Slope[2] = ModbusUtility.GetSingle(response[(2 << 1) + 11], response[(2 << 1) + 10]);
            Offset[0] = ModbusUtility.GetSingle(response[(3 << 1) + 11], response[(3 << 1) + 10]);
            Offset[1] = ModbusUtility.GetSingle(response[(4 << 1) + 11], response[(4 << 1) + 10]);
            Offset[2] = ModbusUtility.GetSingle(response[(5 << 1) + 11], response[(5 << 1) + 10]);
            s470Di[0] = response[22];
            s470Di[1] = response[23];
            s470Di[2] = response[24];
            cS470[0] = response[25];
            cS470[1] = response[26];
            cS470[2] = response[27];

            LowAutoCurrentMin = response[28];
            LowAutoCurrentMax = response[29];
            MidAutoCurrentMin = response[30];
            MidAutoCurrentMax = response[31];
            HighAutoCurrentMin = response[32];
            HighAutoCurrentMax = response[33];
            ChangeLimit[0] = response[34];
            ChangeLimit[1] = response[35];
            ChangeLimit[2] = response[36];
            for (int i = 0; i < Rsv.Length; i++)
            {
                Rsv[i] = response[37 + i];
            }
        }

        public static ushort GetLength()
        {
            return 39;
        }
    }

    /// <summary>
    /// A 33-register block that Parse reads and BackParse writes in the same order: MethodId 0,
    /// Name 1-6, AdChannel 7, Time 8-10, ZeroValue 11, SampleValue 12, six floats 13-24, UnitId 25,
    /// Rsv 26-32.
    /// </summary>
    public class SP700ColorParameter
    {
        public ushort MethodId;
        public char[] Name = new char[12];
        public string SName;
        public ushort AdChannel;
        public ushort[] Time = new ushort[3];
        public string LedWave;
        public ushort ZeroValue;
        public ushort SampleValue;
        public float Max;
        public float Slope;
        public float Intercept;
        public float DefSlope;
        public float DefIntercept;
        public float Absb;
        public ushort UnitId;
        public ushort[] Rsv = new ushort[7];
        public void Parse(ushort[] response)
        {
            if (response.Length < GetLength())
            {
                return;
            }

            MethodId = response[0];
            // Six registers from index 1 hold Name's text; each returned byte is cast to one char
            // of Name.
            var barr = ModbusUtility.GetAsciiBytes(response, 1, 6);
            for (int i = 0; i < barr.Length; i++)
            {
                Name[i] = (char)barr[i];
            }
            SName = new string(Name);
            AdChannel = (ushort)(response[7]);
            for (int i = 0; i < Time.Length; i++)
            {
                Time[i] = response[8 + i];
            }
            ZeroValue = response[11];
            SampleValue = response[12];
            Max = ModbusUtility.GetSingle(response[14], response[13]);
            Slope = ModbusUtility.GetSingle(response[16], response[15]);
            Intercept = ModbusUtility.GetSingle(response[18], response[17]);
            DefSlope = ModbusUtility.GetSingle(response[20], response[19]);
            DefIntercept = ModbusUtility.GetSingle(response[22], response[21]);
            Absb = ModbusUtility.GetSingle(response[24], response[23]);
            UnitId = (ushort)(response[25]);
            for (int i = 0; i < Rsv.Length; i++)
            {
                Rsv[i] = response[26+i];
            }
        }

        /// <summary>
        /// Builds a new GetLength()-sized array and moves a cursor n through it, writing each field
        /// and then advancing n past it, so the write order must match Parse's read order.
        /// </summary>
        public ushort[] BackParse()
        {
            ushort[] ret = new ushort[GetLength()];
            ushort n = 0;
            ret[n++] = MethodId;
            for (int i = 0; i < Name.Length / 2; i++)
            {
                // The char at each even position goes to the low byte and the next char to the
                // high byte: Name[0] = 'A' and Name[1] = 'B' give (0x42 << 8) + 0x41 = 0x4241.
                ret[n + i] = (ushort)((Name[i * 2 + 1] << 8) + Name[(i * 2)]);
            }

            // After MethodId (n = 1), the six Name registers fill 1-6, so n becomes 7 for
            // AdChannel.
            n += (ushort)(Name.Length / 2);

            ret[n++] = AdChannel;

            for (int i = 0; i < Time.Length; i++)
            {
                ret[n + i] = Time[i];
            }

            n += (ushort)Time.Length;
            ret[n++] = ZeroValue;
            ret[n++] = SampleValue;

            // BitConverter returns bytes in machine order; on a little-endian machine, bytes 0-1
            // are the low 16 bits and go to the lower register, the one Parse passes second to
            // GetSingle, so Max lands at 13-14 as Parse expects.
            byte[] barr = BitConverter.GetBytes(Max);
            ret[n++] = (ushort)((barr[1] << 8) + barr[0]);
            ret[n++] = (ushort)((barr[3] << 8) + barr[2]);

            barr = BitConverter.GetBytes(Slope);
            ret[n++] = (ushort)((barr[1] << 8) + barr[0]);
            ret[n++] = (ushort)((barr[3] << 8) + barr[2]);

            barr = BitConverter.GetBytes(Intercept);
            ret[n++] = (ushort)((barr[1] << 8) + barr[0]);
            ret[n++] = (ushort)((barr[3] << 8) + barr[2]);

            barr = BitConverter.GetBytes(DefSlope);
            ret[n++] = (ushort)((barr[1] << 8) + barr[0]);
            ret[n++] = (ushort)((barr[3] << 8) + barr[2]);

            barr = BitConverter.GetBytes(DefIntercept);
            ret[n++] = (ushort)((barr[1] << 8) + barr[0]);
            ret[n++] = (ushort)((barr[3] << 8) + barr[2]);

            barr = BitConverter.GetBytes(Absb);
            ret[n++] = (ushort)((barr[1] << 8) + barr[0]);
            ret[n++] = (ushort)((barr[3] << 8) + barr[2]);

            ret[n++] = UnitId;

            for (int i = 0; i < Rsv.Length; i++)
            {
                ret[n + i] = Rsv[i];
            }

            // n ends at 26 + 7 = 33, equal to GetLength(), which shows that every slot from 0 to
            // 32 was written.
            n += (ushort)Rsv.Length;
            return ret;
        }

        public static ushort GetLength()
        {
            return 33;
        }
    }
}
