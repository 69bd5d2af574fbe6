/*
 * Decodes fixed-layout arrays of 16-bit Modbus register values into plain parameter objects with
 * public fields, for fluorescein, turbidity and colorimetry settings. Each Parse method checks the
 * array against a fixed minimum length and returns with nothing changed when it is too short.
 * Otherwise it copies values from fixed offsets: single registers go straight into fields,
 * register pairs become floats through ModbusUtility.GetSingle, and byte-packed registers are
 * split through GetAsciiBytes. Composite classes cut a larger array into fixed-size slices and
 * pass each slice to a nested type's Parse. Only the turbidity "New" types can turn their fields
 * back into registers, through BackParse.
 */
using Modbus.Utility;
using ReactiveUI.Legacy;
using System;
using System.Text;

namespace torsaTix.Model
{
    #region Fluorescein Parameter

    /// <summary>
    /// Holds one 29-register block. Parse fills every field except SName straight from registers;
    /// SName is derived from Name after the name registers are read.
    /// </summary>
    public class SP910FluoresceinParameter1
    {
        /// <summary>
        /// Sixteen characters taken from registers 11-18, two characters per register.
        /// </summary>
        public char[] Name = new char[16];
        public float SlopeLow;
        public float OffsetLow;
        public ushort S470DiLow;
        public byte LedNum;
        public byte PdNum;
        public ushort Cs470Low;
        public float Min;
        public float Max;
        //semantical
        public string SName;
        public float Factor;

        public ushort AutoMinLow;
        public ushort AutoMaxLow;
        public ushort Cs470Mid;
        public ushort S470DiMid;
        public float SlopeMid;
        public float OffsetMid;

        /// <summary>
        /// Register layout: 0-3 low slope and offset, 4 S470DiLow, 5 LED/PD byte pair, 6 Cs470Low,
        /// 7-10 Min and Max, 11-18 name, 19-20 Factor, 21-24 auto range and mid-range counts, 25-28
        /// mid slope and offset.
        /// </summary>
        public void Parse(ushort[] response)
        {
            // A shorter array leaves every field as it was, including values from an earlier
            // successful Parse, and signals nothing to the caller.
            if (response.Length < 29)
            {
                return;
            }

            // Each float spans two registers. The higher-indexed register is passed as GetSingle's
            // first (high-order) argument, so the device sends the low word first: here register 0
            // is the low half of SlopeLow and register 1 is the high half.
            this.SlopeLow = ModbusUtility.GetSingle(response[1], response[0]);
            this.OffsetLow = ModbusUtility.GetSingle(response[3], response[2]);
            this.S470DiLow = response[4];
            // One register unpacks to two bytes. LedNum comes from byteArray[0] and PdNum from
            // byteArray[1].
            byte[] byteArray = ModbusUtility.GetAsciiBytes(response, 5, 1);
            this.LedNum = byteArray[0];
            this.PdNum = byteArray[1];
            this.Cs470Low = response[6];
            this.Min = ModbusUtility.GetSingle(response[8], response[7]);
            this.Max = ModbusUtility.GetSingle(response[10], response[9]);

            //convert name...
            byte[] ByteArray = ModbusUtility.GetAsciiBytes(response, 11, 8);
            // Eight registers give sixteen bytes, one per character. The loop runs to Name.Length,
            // so ByteArray must hold at least 16 entries.
            for (int i = 0; i < this.Name.Length; i++)
            {
                Name[i] = (char)ByteArray[i];
            }
            // SName is rebuilt on every successful Parse, so it always matches the characters just
            // stored in Name.
            SName = ModbusUtility.ConvertCharToString(this.Name);

            // Factor sits at registers 19-20, directly after the eight name registers.
            this.Factor = ModbusUtility.GetSingle(response[20], response[19]);

            // Registers 21-28 carry the auto limits and the mid-range calibration that come after
            // Factor.
            this.AutoMinLow = response[21];
            this.AutoMaxLow = response[22];
            this.Cs470Mid = response[23];
            this.S470DiMid = response[24];
            this.SlopeMid = ModbusUtility.GetSingle(response[26], response[25]);
            this.OffsetMid = ModbusUtility.GetSingle(response[28], response[27]);
        }
    }

    /// <summary>
    /// Holds one 26-register block with the high-range calibration, the three change limits, the
    /// mid and high auto ranges, and thirteen reserved registers.
    /// </summary>
    public class SP910FluoresceinParameter2
    {
        public ushort Cs470High;
        public ushort S470DiHigh;
        public float SlopeHigh;
        public float OffsetHigh;
        public ushort ChangeLimitLow;
        public ushort ChangeLimitMid;
        public ushort ChangeLimitHigh;
        //hide
        public ushort[] Rsv = new ushort[13];

        public ushort AutoMinMid;
        public ushort AutoMaxMid;
        public ushort AutoMinHigh;
        public ushort AutoMaxHigh;

        public void Parse(ushort[] response)
        {
            // Like the first fluorescein block, a short array leaves all fields unchanged.
            if (response.Length < 26)
            {
                return;
            }

            this.Cs470High = response[0];
            this.S470DiHigh = response[1];
            this.SlopeHigh = ModbusUtility.GetSingle(response[3], response[2]);
            this.OffsetHigh = ModbusUtility.GetSingle(response[5], response[4]);
            this.ChangeLimitLow = response[6];
            this.ChangeLimitMid = response[7];
            this.ChangeLimitHigh = response[8];
            // Rsv is read from registers 13-25 even though it is copied before registers 9-12.
            // Every statement reads a fixed index, so statement order does not matter. 13 + 13 =
            // 26 matches the length check.
            for (int i = 0; i < this.Rsv.Length; i++)
            {
                this.Rsv[i] = response[13 + i];
            }

            // Registers 9-12 are the mid and high auto range, placed between the change limits and
            // the reserved block.
            this.AutoMinMid = response[9];
            this.AutoMaxMid = response[10];
            this.AutoMinHigh = response[11];
            this.AutoMaxHigh = response[12];
        }

    }
    #endregion

    #region Turbidity Parameter

    /// <summary>
    /// Holds one 34-register turbidity block: seven floats, two LED/PD byte pairs, each followed by
    /// its LED current, then the calibration limits, auto ranges, Di values and four reserved
    /// floats.
    /// </summary>
    public class SP910TurbidityParameter
    {
        public float SlopeLow;
        public float OffsetLow;
        public float SlopeHigh;
        public float OffsetHigh;
        public float Min;
        public float Max;
        public float ChangeLimit;
        public byte LedNumLow;
        public byte PdNumLow;
        public ushort LedCurrentLow;
        public byte LedNumHigh;
        public byte PdNumHigh;
        public ushort LedCurrentHigh;
        public ushort CalLimitLow;
        public ushort CalLimitHigh;

        //hide
        public float[] Rsv = new float[4];

        public ushort AutoMinLow;
        public ushort AutoMaxLow;
        public ushort AutoMinHigh;
        public ushort AutoMaxHigh;
        public ushort DiLow;
        public ushort DiHigh;

        public void Parse(ushort[] response)
        {
            // Any array with fewer than 34 registers is ignored, and the previous field values
            // remain.
            if (response.Length < 34)
            {
                return;
            }

            // Registers 0-13 hold seven floats, each with its low word first, in the order the
            // fields are declared.
            this.SlopeLow = ModbusUtility.GetSingle(response[1], response[0]);
            this.OffsetLow = ModbusUtility.GetSingle(response[3], response[2]);
            this.SlopeHigh = ModbusUtility.GetSingle(response[5], response[4]);
            this.OffsetHigh = ModbusUtility.GetSingle(response[7], response[6]);
            this.Min = ModbusUtility.GetSingle(response[9], response[8]);
            this.Max = ModbusUtility.GetSingle(response[11], response[10]);
            this.ChangeLimit = ModbusUtility.GetSingle(response[13], response[12]);
            // Register 14 packs the low-range LED and PD numbers, and register 16 packs the
            // high-range pair. Register 15 and register 17 hold the current for each pair.
            byte[] byteArray = ModbusUtility.GetAsciiBytes(response, 14, 1);
            this.LedNumLow = byteArray[0];
            this.PdNumLow = byteArray[1];
            this.LedCurrentLow = response[15];
            byteArray = ModbusUtility.GetAsciiBytes(response, 16, 1);
            this.LedNumHigh = byteArray[0];
            this.PdNumHigh = byteArray[1];
            this.LedCurrentHigh = response[17];
            // Registers 18-25 are single-register values: calibration limits, then auto min/max
            // for low and high, then DiLow and DiHigh.
            this.CalLimitLow = response[18];
            this.CalLimitHigh = response[19];

            this.AutoMinLow = response[20];
            this.AutoMaxLow = response[21];
            this.AutoMinHigh = response[22];
            this.AutoMaxHigh = response[23];
            this.DiLow = response[24];
            this.DiHigh = response[25];
            // The four reserved floats fill registers 26-33. For i = 3 the loop reads register 33
            // as the high word and 32 as the low word, and 33 is the last index the 34-register
            // minimum allows.
            for (int i = 0; i < this.Rsv.Length; i++)
            {
                this.Rsv[i] = ModbusUtility.GetSingle(response[26 + i * 2 + 1], response[26 + i * 2]);
            }
        }
    }

    #region 20150928 

    /// <summary>
    /// Holds a 37-register turbidity layout that can be read with Parse and rebuilt with BackParse
    /// in the same register order. SP910TurbidityParameterNew uses it for each of its two halves.
    /// </summary>
    public class _SP910TurbidityParameterNew
    {
        public float SlopeLow;
        public float OffsetLow;
        public float SlopeHigh;
        public float OffsetHigh;
        public float Min;
        public float Max;
        public float ChangeLimit;
        public byte LedNum;
        public byte PdNum;
        public ushort LedCurrentLow;
        public ushort LedCurrentHigh;

        public ushort AutoMinLow;
        public ushort AutoMaxLow;
        public ushort AutoMinHigh;
        public ushort AutoMaxHigh;
        public ushort CalLimitLow;
        public ushort CalLimitHigh;

        /// <summary>
        /// Registers 23-28 hold six raw single-register readings, kept in declaration order.
        /// </summary>
        public ushort DarkLowAD;
        public ushort DarkHighAD;
        public ushort DiAD;
        public ushort Solution1ADLow;
        public ushort Solution1ADHigh;
        public ushort Solution2ADHigh;

        //hide
        public ushort[] Rsv = new ushort[8];

        public void Parse(ushort[] response)
        {
            // The check uses GetLength, so it stays equal to the array size BackParse produces.
            if (response.Length < GetLength())
            {
                return;
            }
            this.SlopeLow = ModbusUtility.GetSingle(response[1], response[0]);
            this.OffsetLow = ModbusUtility.GetSingle(response[3], response[2]);
            this.SlopeHigh = ModbusUtility.GetSingle(response[5], response[4]);
            this.OffsetHigh = ModbusUtility.GetSingle(response[7], response[6]);
            this.Min = ModbusUtility.GetSingle(response[9], response[8]);
            this.Max = ModbusUtility.GetSingle(response[11], response[10]);
            this.ChangeLimit = ModbusUtility.GetSingle(response[13], response[12]);
            // Register 14 is a byte pair. BackParse puts LedNum in the low byte, so for Parse and
            // BackParse to round-trip, byteArray[0] must be the register's low byte.
            byte[] byteArray = ModbusUtility.GetAsciiBytes(response, 14, 1);
            this.LedNum = byteArray[0];
            this.PdNum = byteArray[1];
            this.LedCurrentLow = response[15];
            this.LedCurrentHigh = response[16];
            this.AutoMinLow = response[17];
            this.AutoMaxLow = response[18];
            this.AutoMinHigh = response[19];
            this.AutoMaxHigh = response[20];
            this.CalLimitLow = response[21];
            this.CalLimitHigh = response[22];
            this.DarkLowAD = response[23];
            this.DarkHighAD = response[24];
            this.DiAD = response[25];
            this.Solution1ADLow = response[26];
            this.Solution1ADHigh = response[27];
            this.Solution2ADHigh = response[28];
            // Eight reserved registers, 29-36, fill the layout up to GetLength.
            for (int i = 0; i < this.Rsv.Length; i++)
            {
                this.Rsv[i] = response[29 + i];
            }
        }

        /// <summary>
        /// Builds a new 37-register array with each field at the offset Parse reads it from.
        /// Passing the result back to Parse restores the same field values.
        /// </summary>
        public ushort[] BackParse()
        {
            ushort[] ret = new ushort[GetLength()];

            // BitConverter returns the float's bytes in host order. On a little-endian host, bytes
            // 0-1 are the low 16 bits, so ret[0] gets the low word and ret[1] the high word, which
            // matches Parse. Example: 1.0f is 0x3F800000, giving ret[0] = 0x0000 and ret[1] =
            // 0x3F80.
            byte[] retByteArray = BitConverter.GetBytes(this.SlopeLow);
            ret[0] = (ushort)((retByteArray[1] << 8) + retByteArray[0]);
            ret[1] = (ushort)((retByteArray[3] << 8) + retByteArray[2]);
            retByteArray = BitConverter.GetBytes(this.OffsetLow);
            ret[2] = (ushort)((retByteArray[1] << 8) + retByteArray[0]);
            ret[3] = (ushort)((retByteArray[3] << 8) + retByteArray[2]);
            retByteArray = BitConverter.GetBytes(this.SlopeHigh);
            ret[4] = (ushort)((retByteArray[1] << 8) + retByteArray[0]);
            ret[5] = (ushort)((retByteArray[3] << 8) + retByteArray[2]);
            retByteArray = BitConverter.GetBytes(this.OffsetHigh);
            ret[6] = (ushort)((retByteArray[1] << 8) + retByteArray[0]);
            ret[7] = (ushort)((retByteArray[3] << 8) + retByteArray[2]);
            retByteArray = BitConverter.GetBytes(this.Min);
            ret[8] = (ushort)((retByteArray[1] << 8) + retByteArray[0]);
            ret[9] = (ushort)((retByteArray[3] << 8) + retByteArray[2]);
            retByteArray = BitConverter.GetBytes(this.Max);
            ret[10] = (ushort)((retByteArray[1] << 8) + retByteArray[0]);
            ret[11] = (ushort)((retByteArray[3] << 8) + retByteArray[2]);
            retByteArray = BitConverter.GetBytes(this.ChangeLimit);
            ret[12] = (ushort)((retByteArray[1] << 8) + retByteArray[0]);
            ret[13] = (ushort)((retByteArray[3] << 8) + retByteArray[2]);

            // Packs PdNum into the high byte and LedNum into the low byte. For example, LedNum 3
            // and PdNum 2 give 0x0203 = 515. Both are bytes, so the sum always fits in 16 bits.
            ret[14] = (ushort)((this.PdNum << 8) + this.LedNum);
            ret[15] = this.LedCurrentLow;
            ret[16] = this.LedCurrentHigh;
            ret[17] = this.AutoMinLow;
            ret[18] = this.AutoMaxLow;
            ret[19] = this.AutoMinHigh;
            ret[20] = this.AutoMaxHigh;
            ret[21] = this.CalLimitLow;
            ret[22] = this.CalLimitHigh;
            ret[23] = this.DarkLowAD;
            ret[24] = this.DarkHighAD;
            ret[25] = this.DiAD;
            ret[26] = this.Solution1ADLow;
            ret[27] = this.Solution1ADHigh;
            ret[28] = this.Solution2ADHigh;
            // Rsv is a public field and must keep eight entries. A longer array would index past
            // ret's 37 slots.
            for (int i = 0; i < this.Rsv.Length; i++)
            {
                ret[29 + i] = this.Rsv[i];
            }

            return ret;
        }

        /// <summary>
        /// 37 = 14 registers for the seven floats + 15 single registers (14 through 28) + 8
        /// reserved registers.
        /// </summary>
        public static ushort GetLength()
        {
            return 37; //= 14 + 8 + 15
        }

    }

    /// <summary>
    /// Holds a 74-register block made of two consecutive 37-register layouts. The first half goes
    /// to TurbEPA and the second to TurbISO.
    /// </summary>
    public class SP910TurbidityParameterNew
    {
        /// <summary>
        /// Both halves are private and stay null until a Parse call gets an array of at least 74
        /// registers.
        /// </summary>
        _SP910TurbidityParameterNew TurbEPA;
        /* turbidity EPA algorithm parameter */
        _SP910TurbidityParameterNew TurbISO;
        /* turbidity ISO7027 algorithm parameter */

        public void Parse(ushort[] response)
        {
            // This is the only Parse in this file that returns early on a null array.
            if (response == null)
            {
                return;
            }

            // An array shorter than 74 registers keeps the halves from any earlier successful
            // Parse.
            if (response.Length < GetLength())
            {
                return;
            }

            // rebuild subpart to be parsed.
            ushort[] subPart = new ushort[_SP910TurbidityParameterNew.GetLength()];

            // for EPA part
            for (int i = 0; i < subPart.Length; i++)
            {
                // One scratch buffer is reused for both halves. This works because
                // _SP910TurbidityParameterNew.Parse copies each value into its own fields and
                // keeps no reference to the array.
                subPart[i] = response[i];
            }
            // Each successful Parse creates new half objects, replacing earlier ones instead of
            // updating them.
            TurbEPA = new _SP910TurbidityParameterNew();
            TurbEPA.Parse(subPart);

            // for ISO part
            for (int i = 0; i < subPart.Length; i++)
            {
                // The ISO half starts at register 37: subPart[0] takes response[37] and
                // subPart[36] takes response[73].
                subPart[i] = response[subPart.Length + i];
            }
            TurbISO = new _SP910TurbidityParameterNew();
            TurbISO.Parse(subPart);
        }

        /// <summary>
        /// Returns 74 registers in the order Parse reads them, or null when either half has not
        /// been set by a successful Parse.
        /// </summary>
        public ushort[] BackParse()
        {
            // The result array is allocated before the null checks and is dropped when a half is
            // missing.
            ushort[] ret = new ushort[GetLength()];

            // for EPA part
            if (TurbEPA == null)
            {
                return null;
            }
            // The EPA half fills indices 0-36 of the result.
            ushort[] subPart = TurbEPA.BackParse();
            if (subPart != null)
            {
                for (int i = 0; i < subPart.Length; i++)
                {
                    ret[i] = subPart[i];
                }
            }
            else
            {
                return null;
            }

            // for ISO part
            if (TurbISO == null)
            {
                return null;
            }
            subPart = TurbISO.BackParse();
            if (subPart != null)
            {
                for (int i = 0; i < subPart.Length; i++)
                {
                    // The ISO half is written at offset subPart.Length, which is 37, so it fills
                    // indices 37-73.
                    ret[subPart.Length + i] = subPart[i];
                }
            }
            else
            {
                return null;
            }

            return ret;
        }

        public static ushort GetLength()
        {
            // 37 × 2 = 74, cast back to ushort for the return type.
            return (ushort)(_SP910TurbidityParameterNew.GetLength() * 2); //= subpart * 2
        }
    }

    #endregion 20150928

    #endregion

    #region Colorimetry Method
    /// <summary>
    /// Holds one 38-register colorimetry method: id, name, LED number, three times, five Dp floats,
    /// Max, three six-character forms, three factors, and four packed bytes that end with the
    /// disable flag.
    /// </summary>
    public class SP910Method
    {
        /// <summary>
        /// Eight characters taken from registers 1-4.
        /// </summary>
        public char[] Name = new char[8];
        public ushort Id;
        public ushort LedNum;
        /// <summary>
        /// Three single-register values taken from registers 6-8.
        /// </summary>
        public ushort[] TimeSec = new ushort[3];
        public float Dp0;
        public float Dp1;
        public float Dp2;
        public float Dp3;
        public float Dp4;
        public float Max;
        /// <summary>
        /// Each form holds six characters, the bytes of three registers.
        /// </summary>
        public char[] Form1 = new char[6];
        public char[] Form2 = new char[6];
        public char[] Form3 = new char[6];
        public float[] Factor = new float[3];

        //hide
        public byte FormId;
        public byte UnitId;
        public byte DecNum;
        public byte Disable;

        //added semantic value
        public string SDisable;

        public static ReactiveList<string> LedList { get; set; }

        public static ReactiveList<string> EnableList { get; set; }

        /// <summary>
        /// A Disable byte equal to 0x96 means disabled. Any other value is reported as "Enable".
        /// </summary>
        public const byte DisableFlag = 0x96;

        /// <summary>
        /// Register layout: 0 Id, 1-4 Name, 5 LedNum, 6-8 TimeSec, 9-18 Dp0 to Dp4, 19-20 Max,
        /// 21-29 forms, 30-35 factors, 36-37 four packed bytes.
        /// </summary>
        public void Parse(ushort[] response)
        {
            // Arrays longer than 38 are accepted and the extra registers are ignored.
            // SP910ColorimetryParameter1 and SP910ColorimetryParameter2 rely on this when they
            // pass 41-register slices.
            if (response.Length < 38)
            {
                return;
            }

            Id = response[0];
            byte[] byteArray = ModbusUtility.GetAsciiBytes(response, 1, 4);
            for (int i = 0; i < Name.Length; i++)
            {
                Name[i] = (char)byteArray[i];
            }
            LedNum = response[5];
            for (int i = 0; i < TimeSec.Length; i++)
            {
                TimeSec[i] = response[6 + i];
            }
            // Each Dp float and Max read the low word from the lower register, as in the other
            // blocks.
            Dp0 = ModbusUtility.GetSingle(response[10], response[9]);
            Dp1 = ModbusUtility.GetSingle(response[12], response[11]);
            Dp2 = ModbusUtility.GetSingle(response[14], response[13]);
            Dp3 = ModbusUtility.GetSingle(response[16], response[15]);
            Dp4 = ModbusUtility.GetSingle(response[18], response[17]);
            Max = ModbusUtility.GetSingle(response[20], response[19]);
            // Three registers yield six bytes, which fill each Form array exactly.
            byteArray = ModbusUtility.GetAsciiBytes(response, 21, 3);
            for (int i = 0; i < byteArray.Length; i++)
            {
                Form1[i] = (char)byteArray[i];
            }
            byteArray = ModbusUtility.GetAsciiBytes(response, 24, 3);
            for (int i = 0; i < byteArray.Length; i++)
            {
                Form2[i] = (char)byteArray[i];
            }
            byteArray = ModbusUtility.GetAsciiBytes(response, 27, 3);
            for (int i = 0; i < byteArray.Length; i++)
            {
                Form3[i] = (char)byteArray[i];
            }
            for (int i = 0; i < Factor.Length; i++)
            {
                // Factor i uses registers 30 + 2i (low) and 31 + 2i (high). For i = 2 that is
                // registers 34 and 35.
                Factor[i] = ModbusUtility.GetSingle(response[30 + i * 2 + 1], response[30 + i * 2]);
            }
            // The last two registers unpack to four bytes, read in order as FormId, UnitId, DecNum
            // and Disable.
            byteArray = ModbusUtility.GetAsciiBytes(response, 36, 2);
            FormId = (byte)byteArray[0];
            UnitId = (byte)byteArray[1];
            DecNum = (byte)byteArray[2];
            Disable = (byte)byteArray[3];
            // SDisable is recomputed from the byte just read, so it never holds a stale label.
            SDisable = DisableByteToString(Disable);
        }

        /// <summary>
        /// Only an exact, case-sensitive "Disable" returns the flag. Anything else, including null,
        /// returns 0. A byte such as 0x01 therefore maps to "Enable" and comes back as 0, and only
        /// 0x96 survives the round trip unchanged.
        /// </summary>
        public static byte DisableFlagToByte(string DisableString)
        {
            if (DisableString == "Disable") return DisableFlag;
            return 0;
        }

        /// <summary>
        /// The inverse of DisableFlagToByte, comparing only against 0x96.
        /// </summary>
        public static string DisableByteToString(byte bDisable)
        {
            if (bDisable == DisableFlag) return "Disable";
            return "Enable";
        }

        /// <summary>
        /// Also the minimum length checked at the start of Parse.
        /// </summary>
        public static ushort GetLength()
        {
            return 38;
        }
    }

    //two led
    public class SP910Method_2LED
    {
        public char[] Name = new char[8];
        public ushort Id;

        public ushort LedNum1;
        public ushort LedCur1;
        public ushort LedNum2;
        public ushort LedCur2;

        public ushort[] TimeSec = new ushort[3];

        public float Dp0;
        public float Dp1;
        public float Dp2;

        public float Max;

        public char[] Form1 = new char[6];
        public char[] Form2 = new char[6];
        public char[] Form3 = new char[6];
        public float[] Factor = new float[3];

        //hide
        public byte FormId;
        public byte UnitId;
        public byte DecNum;
        public byte Disable;
        public byte SubAddBits;
        public byte Rsv;

        //added semantic value
        public string SDisable;

        public const byte DisableFlag = 0x96;

        /// <summary>
        /// A 38-register layout, the same size as SP910Method but with different offsets: 0 Id, 1-4
        /// Name, 5-8 two LED number/current pairs, 9-11 TimeSec, 12-17 Dp0 to Dp2, 18-19 Max, 20-28
        /// forms, 29-34 factors, 35-37 six packed bytes.
        /// </summary>
        public void Parse(ushort[] response)
        {
            if (response.Length < GetLength())
            {
                return;
            }

            Id = response[0];
            byte[] byteArray = ModbusUtility.GetAsciiBytes(response, 1, 4);
            for (int i = 0; i < Name.Length; i++)
            {
                Name[i] = (char)byteArray[i];
            }
            // Registers 5-8 alternate between LED number and LED current.
            LedNum1 = response[5];
            LedCur1 = response[6];
            LedNum2 = response[7];
            LedCur2 = response[8];

            for (int i = 0; i < TimeSec.Length; i++)
            {
                TimeSec[i] = response[9 + i];
            }

            // Because there are only three Dp floats, Max and the forms start one register earlier
            // than in SP910Method.
            Dp0 = ModbusUtility.GetSingle(response[13], response[12]);
            Dp1 = ModbusUtility.GetSingle(response[15], response[14]);
            Dp2 = ModbusUtility.GetSingle(response[17], response[16]);
            Max = ModbusUtility.GetSingle(response[19], response[18]);
            byteArray = ModbusUtility.GetAsciiBytes(response, 20, 3);
            for (int i = 0; i < byteArray.Length; i++)
            {
                Form1[i] = (char)byteArray[i];
            }
            byteArray = ModbusUtility.GetAsciiBytes(response, 23, 3);
            for (int i = 0; i < byteArray.Length; i++)
            {
                Form2[i] = (char)byteArray[i];
            }
            byteArray = ModbusUtility.GetAsciiBytes(response, 26, 3);
            for (int i = 0; i < byteArray.Length; i++)
            {
                Form3[i] = (char)byteArray[i];
            }
            for (int i = 0; i < Factor.Length; i++)
            {
                Factor[i] = ModbusUtility.GetSingle(response[29 + i * 2 + 1], response[29 + i * 2]);
            }
            // Three registers give six bytes. Besides the four fields SP910Method has, they carry
            // SubAddBits and Rsv.
            byteArray = ModbusUtility.GetAsciiBytes(response, 35, 3);
            FormId = (byte)byteArray[0];
            UnitId = (byte)byteArray[1];
            DecNum = (byte)byteArray[2];
            Disable = (byte)byteArray[3];
            SDisable = DisableByteToString(Disable);
            SubAddBits = (byte)byteArray[4];
            Rsv = (byte)byteArray[5];
        }

        /// <summary>
        /// Same mapping as SP910Method, using this class's own 0x96 flag.
        /// </summary>
        public static byte DisableFlagToByte(string DisableString)
        {
            if (DisableString == "Disable") return DisableFlag;
            return 0;
        }

        public static string DisableByteToString(byte bDisable)
        {
            if (bDisable == DisableFlag) return "Disable";
            return "Enable";
        }

        /// <summary>
        /// Also the minimum length Parse checks.
        /// </summary>
        public static ushort GetLength()
        {
            return 38;
        }
    }
    //three led
    public class SP910Method_3LED
    {
        public char[] Name = new char[8];
        public ushort Id;

        public ushort LedNum1;
        public ushort LedCur1;
        public ushort LedNum2;
        public ushort LedCur2;
        public ushort LedNum3;
        public ushort LedCur3;

        public ushort[] TimeSec = new ushort[3];
        
        public float Dp1;
        public float Dp2;

        public float Max;

        public char[] Form1 = new char[6];
        public char[] Form2 = new char[6];
        public char[] Form3 = new char[6];
        public float[] Factor = new float[3];

        //hide
        public byte FormId;
        public byte UnitId;
        public byte DecNum;
        public byte Disable;
        public byte SubAddBits;
        public byte Rsv;

        //added semantic value
        public string SDisable;

        public const byte DisableFlag = 0x96;  

        /// <summary>
        /// A 38-register layout: 0 Id, 1-4 Name, 5-10 three LED number/current pairs, 11-13
        /// TimeSec, 14-17 Dp1 and Dp2, 18-19 Max. From register 18 onward the layout matches
        /// SP910Method_2LED.
        /// </summary>
        public void Parse(ushort[] response)
        {
            if (response.Length < GetLength())
            {
                return;
            }

            Id = response[0];
            byte[] byteArray = ModbusUtility.GetAsciiBytes(response, 1, 4);
            for (int i = 0; i < Name.Length; i++)
            {
                Name[i] = (char)byteArray[i];
            }
            // Three LED number/current pairs fill registers 5-10.
            LedNum1 = response[5];
            LedCur1 = response[6];
            LedNum2 = response[7];
            LedCur2 = response[8];
            LedNum3 = response[9];
            LedCur3 = response[10];

            for (int i = 0; i < TimeSec.Length; i++)
            {
                TimeSec[i] = response[11 + i];
            }

            // The floats start at register 14, so this layout has no Dp0. The extra LED pair takes
            // the space that Dp0 uses in SP910Method_2LED.
            Dp1 = ModbusUtility.GetSingle(response[15], response[14]);
            Dp2 = ModbusUtility.GetSingle(response[17], response[16]);
            Max = ModbusUtility.GetSingle(response[19], response[18]);
            byteArray = ModbusUtility.GetAsciiBytes(response, 20, 3);
            for (int i = 0; i < byteArray.Length; i++)
            {
                Form1[i] = (char)byteArray[i];
            }
            byteArray = ModbusUtility.GetAsciiBytes(response, 23, 3);
            for (int i = 0; i < byteArray.Length; i++)
            {
                Form2[i] = (char)byteArray[i];
            }
            byteArray = ModbusUtility.GetAsciiBytes(response, 26, 3);
            for (int i = 0; i < byteArray.Length; i++)
            {
                Form3[i] = (char)byteArray[i];
            }
            for (int i = 0; i < Factor.Length; i++)
            {
                Factor[i] = ModbusUtility.GetSingle(response[29 + i * 2 + 1], response[29 + i * 2]);
            }
            // Same six packed bytes at registers 35-37 as in SP910Method_2LED.
            byteArray = ModbusUtility.GetAsciiBytes(response, 35, 3);
            FormId = (byte)byteArray[0];
            UnitId = (byte)byteArray[1];
            DecNum = (byte)byteArray[2];
            Disable = (byte)byteArray[3];
            SDisable = DisableByteToString(Disable);
            SubAddBits = (byte)byteArray[4];
            Rsv = (byte)byteArray[5];

        }


        public static byte DisableFlagToByte(string DisableString)
        {
            if (DisableString == "Disable") return DisableFlag;
            return 0;
        }

        public static string DisableByteToString(byte bDisable)
        {
            if (bDisable == DisableFlag) return "Disable";
            return "Enable";
        }

        /// <summary>
        /// The extra LED pair costs no length, because this layout has one float fewer, so the size
        /// stays 38.
        /// </summary>
        public static ushort GetLength()
        {
            return 38;
        }
    }

    /// <summary>
    /// Holds a 60-register method with three LED numbers and per-LED floats. It has no disable flag
    /// or SDisable label.
    /// </summary>
    public class SP910Method3Led
    {
        public char[] Name = new char[8];
        public ushort Id;

        public ushort LedNum_1;
        public ushort LedNum_2;
        public ushort LedNum_3;

        public ushort[] TimeSec = new ushort[3];

        public float Dp0_1;
        public float Dp0_2;
        public float Dp0_3;

        public float Dp1_1;
        public float Dp1_2;
        public float Dp1_3;

        public float Dp2_1;
        public float Dp2_2;
        public float Dp2_3;

        public float ChangeLimit_1;
        public float ChangeLimit_2;
        public float ChangeLimit_3;

        public float CalLimit_1;
        public float CalLimit_2;
        public float CalLimit_3;

        public float Max;

        public char[] Form1 = new char[6];
        public char[] Form2 = new char[6];
        public char[] Form3 = new char[6];
        public float[] Factor = new float[3];

        //hide
        public byte FormId;
        public byte UnitId;
        public byte DecNum;
        public byte Rsv;

        public void Parse(ushort[] response)
        {
            if (response.Length < GetLength())
            {
                return;
            }

            Id = response[0];
            byte[] byteArray = ModbusUtility.GetAsciiBytes(response, 1, 4);
            for (int i = 0; i < Name.Length; i++)
            {
                Name[i] = (char)byteArray[i];
            }
            // Registers 5-7 hold the LED numbers and registers 8-10 hold TimeSec.
            LedNum_1 = response[5];
            LedNum_2 = response[6];
            LedNum_3 = response[7];

            for (int i = 0; i < TimeSec.Length; i++)
            {
                TimeSec[i] = response[8 + i];
            }

            // Registers 11-40 hold fifteen floats grouped by quantity, then by LED: Dp0 for LEDs
            // 1-3, then Dp1, Dp2, ChangeLimit and CalLimit. For example, Dp1_2 is at registers
            // 19-20.
            Dp0_1 = ModbusUtility.GetSingle(response[12], response[11]);
            Dp0_2 = ModbusUtility.GetSingle(response[14], response[13]);
            Dp0_3 = ModbusUtility.GetSingle(response[16], response[15]);
            Dp1_1 = ModbusUtility.GetSingle(response[18], response[17]);
            Dp1_2 = ModbusUtility.GetSingle(response[20], response[19]);
            Dp1_3 = ModbusUtility.GetSingle(response[22], response[21]);
            Dp2_1 = ModbusUtility.GetSingle(response[24], response[23]);
            Dp2_2 = ModbusUtility.GetSingle(response[26], response[25]);
            Dp2_3 = ModbusUtility.GetSingle(response[28], response[27]);
            ChangeLimit_1 = ModbusUtility.GetSingle(response[30], response[29]);
            ChangeLimit_2 = ModbusUtility.GetSingle(response[32], response[31]);
            ChangeLimit_3 = ModbusUtility.GetSingle(response[34], response[33]);
            CalLimit_1 = ModbusUtility.GetSingle(response[36], response[35]);
            CalLimit_2 = ModbusUtility.GetSingle(response[38], response[37]);
            CalLimit_3 = ModbusUtility.GetSingle(response[40], response[39]);

            // Max is at 41-42, the forms at 43-51, the factors at 52-57, and registers 58-59 give
            // four bytes. Register 59 is the last index the 60-register check allows.
            Max = ModbusUtility.GetSingle(response[42], response[41]);
            byteArray = ModbusUtility.GetAsciiBytes(response, 43, 3);
            for (int i = 0; i < byteArray.Length; i++)
            {
                Form1[i] = (char)byteArray[i];
            }
            byteArray = ModbusUtility.GetAsciiBytes(response, 46, 3);
            for (int i = 0; i < byteArray.Length; i++)
            {
                Form2[i] = (char)byteArray[i];
            }
            byteArray = ModbusUtility.GetAsciiBytes(response, 49, 3);
            for (int i = 0; i < byteArray.Length; i++)
            {
                Form3[i] = (char)byteArray[i];
            }
            for (int i = 0; i < Factor.Length; i++)
            {
                Factor[i] = ModbusUtility.GetSingle(response[52 + i * 2 + 1], response[52 + i * 2]);
            }
            byteArray = ModbusUtility.GetAsciiBytes(response, 58, 2);
            FormId = (byte)byteArray[0];
            UnitId = (byte)byteArray[1];
            DecNum = (byte)byteArray[2];
            Rsv = (byte)byteArray[3];
        }

        public static ushort GetLength()
        {
            return 60;
        }
    }

    #endregion

    #region Colorimetry Parameter

    /// <summary>
    /// Holds a pair of single-register values, read from the first two entries.
    /// </summary>
    public class SP910MinMax
    {
        public ushort Min;
        public ushort Max;

        public void Parse(ushort[] response)
        {
            if (response.Length < 2)
            {
                return;
            }

            this.Min = response[0];
            this.Max = response[1];
        }
    }

    /// <summary>
    /// Holds a 19-register block: eleven LED currents, then eight registers of bytes split into an
    /// eleven-byte LED-to-PD map and five reserved bytes.
    /// </summary>
    public class SP910ColorimetryLedInfo
    {
        public ushort[] LedCurrent = new ushort[11];
        public byte[] LedToPdMap = new byte[11];
        public byte[] Rsv = new byte[5];

        public void Parse(ushort[] response)
        {
            if (response.Length < 19)
            {
                return;
            }

            for (int i = 0; i < LedCurrent.Length; i++)
            {
                this.LedCurrent[i] = response[i];
            }
            // Copying registers 11-18 into a separate buffer and reading it from index 0 gives the
            // same registers as reading response from 11. Eight registers give sixteen bytes.
            ushort[] tempArray = new ushort[8];
            for (int i = 0; i < 8; i++)
            {
                tempArray[i] = response[11 + i];
            }
            byte[] ByteArray = ModbusUtility.GetAsciiBytes(tempArray, 0, 8);
            // The first eleven bytes form the map and the next five go to Rsv, so all sixteen
            // bytes are used.
            for (int i = 0; i < this.LedToPdMap.Length; i++)
            {
                this.LedToPdMap[i] = ByteArray[i];
            }
            for (int i = 0; i < this.Rsv.Length; i++)
            {
                this.Rsv[i] = ByteArray[this.LedToPdMap.Length + i];
            }
        }
    }

    /// <summary>
    /// Holds a large composite block: 47 method slices, then eleven min/max pairs, then the same
    /// current and byte-map tail as SP910ColorimetryLedInfo.
    /// </summary>
    public class SP910ColorimetryParameter1
    {
        public SP910Method[] ColorMethod = new SP910Method[47];
        public SP910MinMax[] LedAutoCurrent = new SP910MinMax[11];
        public ushort[] LedCurrent = new ushort[11];
        public byte[] LedToPdMap = new byte[11];
        public byte[] Rsv = new byte[5];

        public void Parse(ushort[] response)
        {
            // 47 × 41 + 11 × 2 + 11 + 8 = 1927 + 22 + 11 + 8 = 1968 registers.
            if (response.Length < 47 * 41 + 11 * 2 + 11 + 8)
            {
                return;
            }

            // Method i starts at register i × 41; the last one, method 46, spans 1886-1926.
            // SP910Method reads only the first 38 registers of each 41-register slice, so the last
            // three of every slice are not stored.
            for (int i = 0; i < ColorMethod.Length; i++)
            {
                ushort[] tempArrayMethod = new ushort[41];
                for (int j = 0; j < 41; j++)
                {
                    tempArrayMethod[j] = response[i * 41 + j];
                }
                // Entries are created on first use. On later calls the existing objects are
                // overwritten in place.
                if (ColorMethod[i] == null) ColorMethod[i] = new SP910Method();
                ColorMethod[i].Parse(tempArrayMethod);
            }

            // The pairs start right after the methods, at 1927 + 2i. LED 10's pair is at registers
            // 1947-1948.
            for (int i = 0; i < LedAutoCurrent.Length; i++)
            {
                ushort[] tempArrayMethodMix = new ushort[2];
                for (int j = 0; j < 2; j++)
                {
                    tempArrayMethodMix[j] = response[47 * 41 + i * 2 + j];
                }
                if (LedAutoCurrent[i] == null) LedAutoCurrent[i] = new SP910MinMax();
                LedAutoCurrent[i].Parse(tempArrayMethodMix);
            }

            // Currents occupy registers 1949-1959.
            for (int i = 0; i < LedCurrent.Length; i++)
            {
                LedCurrent[i] = response[47 * 41 + 11 * 2 + i];
            }

            // Registers 1960-1967 give sixteen bytes, split the same way as in
            // SP910ColorimetryLedInfo.
            ushort[] tempArray = new ushort[8];
            for (int i = 0; i < 8; i++)
            {
                tempArray[i] = response[47 * 41 + 11 * 2 + 11 + i];
            }
            byte[] ByteArray = ModbusUtility.GetAsciiBytes(tempArray, 0, 8);
            for (int i = 0; i < this.LedToPdMap.Length; i++)
            {
                this.LedToPdMap[i] = ByteArray[i];
            }
            for (int i = 0; i < this.Rsv.Length; i++)
            {
                this.Rsv[i] = ByteArray[this.LedToPdMap.Length + i];
            }
        }
    }

    /// <summary>
    /// Holds a count register followed by up to ten 41-register method slices.
    /// </summary>
    public class SP910ColorimetryParameter2
    {
        public SP910Method[] ColorMethod = new SP910Method[10];
        public ushort Num;

        public void Parse(ushort[] response)
        {
            if (response.Length < 1)
            {
                return;
            }

            // A count above 10 is clamped to the array size. Num keeps the clamped value even if
            // the length check below then fails.
            Num = response[0];
            if (Num > 10)
            {
                Num = 10;
            }

            // For example, Num 3 needs 1 + 123 = 124 registers, and method 2 starts at register
            // 83. Num 0 needs only the count register and parses no methods.
            if (response.Length < 1 + 41 * Num)
            {
                return;
            }
            for (int i = 0; i < Num; i++)
            {
                ushort[] tempArrayMethod = new ushort[41];
                for (int j = 0; j < 41; j++)
                {
                    tempArrayMethod[j] = response[1 + i * 41 + j];
                }
                // Entries at index Num and above keep whatever they held before.
                if (ColorMethod[i] == null) ColorMethod[i] = new SP910Method();
                ColorMethod[i].Parse(tempArrayMethod);
            }
        }
    }

    //double-chroma parameter
    public class SP910ColorimetryParameter3
    {
        /// <summary>
        /// Twenty slots, the number GetColorMethodMaxNumber reports.
        /// </summary>
        public SP910Method_2LED[] DColorMethod = new SP910Method_2LED[20];
        public ushort Num;

        /// <summary>
        /// Returns 20, the length of the DColorMethod array.
        /// </summary>
        public static ushort GetColorMethodMaxNumber()
        {
            return 20;
        }
    }

    //three color method
    public class SP910ColorimetryParameter4
    {
        /// <summary>
        /// Twenty slots, the number GetColorMethodMaxNumber reports.
        /// </summary>
        public SP910Method_3LED[] ColorTMethod = new SP910Method_3LED[20];
        public ushort Num;

        /// <summary>
        /// Returns 20, the length of the ColorTMethod array.
        /// </summary>
        public static ushort GetColorMethodMaxNumber()
        {
            return 20;
        }
    }

    #endregion Colorimetry Parameter
}
