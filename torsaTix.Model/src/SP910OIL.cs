/*
 * Decodes SP910 oil-measurement parameter blocks read as Modbus registers and, for two curve
 * types, encodes them back into registers. Each Parse first compares the array length with its
 * class's static GetLength() and returns silently when it is short, leaving earlier values in
 * place. A name takes 8 registers holding 16 characters. An LED setting is one register with the
 * LED number in the low byte and the PD number in the high byte, followed by a current register. A
 * float spans two registers and is read by passing the higher register to GetSingle first.
 * SP910OIL_T_OiwPara slices one 320-register block into ten SP910OIL_T_OiwCurve records followed
 * by one SP910OIL_T_PubPara.
 */
using Modbus.Utility;
using System;
using System.Text;

namespace torsaTix.Model
{
    /// <summary>
    /// SP910 OIL 油质参数
    /// </summary>
    public class SP910OIL
    {
        /// <summary>
        /// Filled from registers 0 to 7; Parse writes as many chars as GetAsciiBytes returns, so
        /// that count must not exceed 16.
        /// </summary>
        public char[] Name = new char[16];

        /// <summary>
        /// Registers 8 to 19 hold the four filter arrays in declaration order, three values each:
        /// t365Di from 8, s365Di from 11, t470Di from 14 and s470Di from 17.
        /// </summary>
        public ushort[] t365Di = new ushort[3];/// 9T365
        public ushort[] s365Di = new ushort[3];/// 9S365
        public ushort[] t470Di = new ushort[3];/// 9T470
        public ushort[] s470Di = new ushort[3];/// 9S470
        ///T365
        public byte[] T365LedNum = new byte[3];
        /// <summary>
        /// Each channel has three LED settings. Setting k of T365 uses register 20 + 2k for the LED
        /// and PD numbers and 21 + 2k for the current. So T365 spans 20 to 25, S365 26 to 31, T470
        /// 32 to 37 and S470 38 to 43.
        /// </summary>
        public byte[] T365LedPdNum = new byte[3];
        public ushort[] T365LedCurrent = new ushort[3];
        ///S365
        public byte[] S365LedNum = new byte[3];
        public byte[] S365LedPdNum = new byte[3];
        public ushort[] S365LedCurrent = new ushort[3];
        ///T470
        public byte[] T470LedNum = new byte[3];
        public byte[] T470LedPdNum = new byte[3];
        public ushort[] T470LedCurrent = new ushort[3];
        ///S470
        public byte[] S470LedNum = new byte[3];
        public byte[] S470LedPdNum = new byte[3];
        public ushort[] S470LedCurrent = new ushort[3];

        /// <summary>
        /// Nine floats follow in registers 44 to 61, two registers each, in the declared order from
        /// minS365 to minAbsb365High.
        /// </summary>
        public float minS365 = 0;///最小信号值 
        public float minS470 = 0;///最小信号值
        public float maxS365 = 0;///最大信号值
        public float maxS470 = 0;///最大信号值
        public float absb365Switch = 0; ///可交换信号的吸光度跳转点
        public float absb470Switch = 0;
        public float maxAbsb365 = 0;///最大吸光度
        public float minAbsb365Low = 0;///量程低吸光度
        public float minAbsb365High = 0;///量程高吸光度

        /// <summary>
        /// Uses fixed offsets rather than a running index, so inserting a field means shifting
        /// every later offset and GetLength() together.
        /// </summary>
        public void Parse(ushort[] response)
        {
            if (response.Length < GetLength())
            {
                return;
            }
            byte[] bytes = Modbus.Utility.ModbusUtility.GetAsciiBytes(response, 0, 8);
            for (int i = 0; i < bytes.Length; i++)
            {
                this.Name[i] = (char)bytes[i];
            }
            for (int i = 0; i < t365Di.Length; i++)
            {
                t365Di[i] = response[8 + i];
            }
            for (int i = 0; i < s365Di.Length; i++)
            {
                s365Di[i] = response[11 + i];
            }
            for (int i = 0; i < t470Di.Length; i++)
            {
                t470Di[i] = response[14 + i];
            }
            for (int i = 0; i < s470Di.Length; i++)
            {
                s470Di[i] = response[17 + i];
            }
            ///T365
            T365LedNum[0] = (byte)(response[20] & 0x00ff);
            // The high byte of the same register is the PD number; the low byte just taken is the
            // LED number.
            T365LedPdNum[0] = (byte)((response[20] >> 8) & 0x00ff);
            T365LedCurrent[0] = (response[21]);
            T365LedNum[1] = (byte)(response[22] & 0x00ff);
            T365LedPdNum[1] = (byte)((response[22] >> 8) & 0x00ff);
            T365LedCurrent[1] = (response[23]);
            T365LedNum[2] = (byte)(response[24] & 0x00ff);
            T365LedPdNum[2] = (byte)((response[24] >> 8) & 0x00ff);
            T365LedCurrent[2] = (response[25]);
            ///S365
            S365LedNum[0] = (byte)(response[26] & 0x00ff);
            S365LedPdNum[0] = (byte)((response[26] >> 8) & 0x00ff);
            S365LedCurrent[0] = (response[27]);
            S365LedNum[1] = (byte)(response[28] & 0x00ff);
            S365LedPdNum[1] = (byte)((response[28] >> 8) & 0x00ff);
            S365LedCurrent[1] = (response[29]);
            S365LedNum[2] = (byte)(response[30] & 0x00ff);
            S365LedPdNum[2] = (byte)((response[30] >> 8) & 0x00ff);
            S365LedCurrent[2] = (response[31]);
            /// T470
            T470LedNum[0] = (byte)(response[32] & 0x00ff);
            T470LedPdNum[0] = (byte)((response[32] >> 8) & 0x00ff);
            T470LedCurrent[0] = (response[33]);
            T470LedNum[1] = (byte)(response[34] & 0x00ff);
            T470LedPdNum[1] = (byte)((response[34] >> 8) & 0x00ff);
            T470LedCurrent[1] = (response[35]);
            T470LedNum[2] = (byte)(response[36] & 0x00ff);
            T470LedPdNum[2] = (byte)((response[36] >> 8) & 0x00ff);
            T470LedCurrent[2] = (response[37]);
            /// S470
            S470LedNum[0] = (byte)(response[38] & 0x00ff);
            S470LedPdNum[0] = (byte)((response[38] >> 8) & 0x00ff);
            S470LedCurrent[0] = (response[39]);
            S470LedNum[1] = (byte)(response[40] & 0x00ff);
            S470LedPdNum[1] = (byte)((response[40] >> 8) & 0x00ff);
            S470LedCurrent[1] = (response[41]);
            S470LedNum[2] = (byte)(response[42] & 0x00ff);
            S470LedPdNum[2] = (byte)((response[42] >> 8) & 0x00ff);
            S470LedCurrent[2] = (response[43]);

            // Each pair is passed higher register first, so minS365 combines 45 with 44 and
            // minAbsb365High combines 61 with 60.
            minS365 = ModbusUtility.GetSingle(response[45], response[44]);
            minS470 = ModbusUtility.GetSingle(response[47], response[46]);
            maxS365 = ModbusUtility.GetSingle(response[49], response[48]);
            maxS470 = ModbusUtility.GetSingle(response[51], response[50]);
            absb365Switch = ModbusUtility.GetSingle(response[53], response[52]);
            absb470Switch = ModbusUtility.GetSingle(response[55], response[54]);
            maxAbsb365 = ModbusUtility.GetSingle(response[57], response[56]);
            minAbsb365Low = ModbusUtility.GetSingle(response[59], response[58]);
            minAbsb365High = ModbusUtility.GetSingle(response[61], response[60]);
        }
        public static ushort GetLength()
        {
            // 8 name registers + 12 filter values + 24 LED registers + 9 floats × 2 = 62, exactly
            // enough to reach register 61.
            return (16 / 2) + 4 * 3 + 4 * 6 + 9 * (2);
        }
    }

    /// <summary>
    /// LED 参数
    /// </summary>
    public class T_LedPara
    {
        /// <summary>
        /// Led 编号
        /// </summary>
        public byte LedNum;
        /// <summary>
        /// Led 对应PD 编号
        /// </summary>
        public byte LedToPDNum;
        /// <summary>
        /// LED 电流
        /// </summary>
        public ushort Current;
    }
    /// <summary>
    ///  OIL 单点设置参数
    /// </summary>
    public class SP910OIL_T_OiwCurve
    {
        public char[] Name = new char[16];

        /// <summary>
        /// Set points come from registers 8 to 10.
        /// </summary>
        public ushort[] SetPoint = new ushort[3];/// 设置值
        /// <summary>
        /// The twelve raw values are taken as one run from registers 11 to 22.
        /// </summary>
        public ushort[] Raw = new ushort[3 * 4];// AD值 顺序分别为9T365,9S365,10T470,10S470

        /// <summary>
        /// The four LED settings follow in registers 23 to 30, two registers per LED in T365, S365,
        /// T470, S470 order.
        /// </summary>
        public T_LedPara LEDT365 = new T_LedPara();
        public T_LedPara LEDS365 = new T_LedPara();
        public T_LedPara LEDT470 = new T_LedPara();
        public T_LedPara LEDS470 = new T_LedPara();

        public void Parse(ushort[] response)
        {
            if (response.Length < GetLength())
            {
                return;
            }
            byte[] bytes = Modbus.Utility.ModbusUtility.GetAsciiBytes(response, 0, 8);
            for (int i = 0; i < bytes.Length; i++)
            {
                this.Name[i] = (char)bytes[i];
            }
            for (int i = 0; i < SetPoint.Length; i++)
            {
                SetPoint[i] = response[8 + i];
            }
            for (int i = 0; i < Raw.Length; i++)
            {
                Raw[i] = response[11 + i];
            }
            //////////LED  参数
            LEDT365.LedNum = (byte)(response[23] & 0x00ff);
            // Upper byte is the PD number and lower byte the LED number, the same packing the
            // other LED readers in this file use.
            LEDT365.LedToPDNum = (byte)((response[23] >> 8) & 0x00ff);
            LEDT365.Current = response[24];
            LEDS365.LedNum = (byte)(response[25] & 0x00ff);
            LEDS365.LedToPDNum = (byte)((response[25] >> 8) & 0x00ff);
            LEDS365.Current = response[26];
            LEDT470.LedNum = (byte)(response[27] & 0x00ff);
            LEDT470.LedToPDNum = (byte)((response[27] >> 8) & 0x00ff);
            LEDT470.Current = response[28];
            LEDS470.LedNum = (byte)(response[29] & 0x00ff);
            LEDS470.LedToPDNum = (byte)((response[29] >> 8) & 0x00ff);
            LEDS470.Current = response[30];

        }
        public static int GetLength()
        {
            // 8 name + 3 set points + 12 raw + 4 LEDs × 2 = 31 registers. This is also each
            // curve's stride inside SP910OIL_T_OiwPara.
            return 8 + 3 + 3 * 4 + 2 * 4;
        }
    }
    /// <summary>
    /// One 20-register curve record that Parse decodes from the device and BackParse rebuilds for
    /// writing, using the same offsets in both directions.
    /// </summary>
    public class SP910EXEM_Curve
    {
        public char[] Name = new char[16];
        public string sName;
        public float Slope; //////校准K
        public float Intercept;//////校准 b
        public T_LedPara LED = new T_LedPara();
        public ushort ADZero;  //////零点AD
        public ushort ADRead;  //////脂肪光读数AD
        public float Solution;  ///////脂肪光浓度 
        public ushort ADBlank; //////纯水读数AD
        public ushort ADSlope;  ////////校准浓度读数AD

        public void Parse(ushort[] response)
        {
            if (response.Length < GetLength()) { return; }
            byte[] bytes = Modbus.Utility.ModbusUtility.GetAsciiBytes(response, 0, 8);
            for (int i = 0; i < bytes.Length; i++)
            {
                this.Name[i] = (char)bytes[i];
            }
            // sName is refreshed only here. BackParse reads Name, not sName, so changing sName
            // alone alters nothing that is written back.
            sName = ModbusUtility.ConvertCharToString(Name);
            // Slope occupies registers 8–9 and Intercept 10–11, each passed to GetSingle higher
            // register first.
            Slope = ModbusUtility.GetSingle(response[9], response[8]);
            Intercept = ModbusUtility.GetSingle(response[11], response[10]);
            LED.LedNum = (byte)(response[12] & 0x00ff);
            LED.LedToPDNum = (byte)((response[12] >> 8) & 0x00ff);
            LED.Current = response[13];
            // The AD values are plain registers 14, 15, 18 and 19, with Solution as a float in
            // 16–17 between them.
            ADZero = response[14];
            ADRead = response[15];
            Solution = ModbusUtility.GetSingle(response[17], response[16]);
            ADBlank = response[18];
            ADSlope = response[19];
        }

        /// <summary>
        /// Writes registers 0 to 19 at the same offsets Parse reads them from, so all 20 entries
        /// are set.
        /// </summary>
        public ushort[] BackParse()
        {
            ushort[] buff = new ushort[GetLength()];
            for (int i = 0; i < Name.Length / 2; i++)
            {
                // Two chars go into each register, with the even-indexed char in the low byte. For
                // a Name starting 'A','B' the first register is 0x4241.
                buff[i] = (ushort)((Name[2 * i + 1] << 8) + Name[2 * i]);
            }
            byte[] tmpbytes;
            // BitConverter returns the float's bytes in host order and the first two go into the
            // lower register, so on a little-endian host the low-order half is written first.
            tmpbytes = BitConverter.GetBytes(Slope);
            buff[8] = (ushort)((tmpbytes[1] << 8) + tmpbytes[0]);
            buff[9] = (ushort)((tmpbytes[3] << 8) + tmpbytes[2]);
            tmpbytes = BitConverter.GetBytes(Intercept);
            buff[10] = (ushort)((tmpbytes[1] << 8) + tmpbytes[0]);
            buff[11] = (ushort)((tmpbytes[3] << 8) + tmpbytes[2]);
            // The PD number goes back into the high byte and the LED number into the low byte,
            // reversing the split in Parse.
            buff[12] = (ushort)((LED.LedToPDNum << 8) + LED.LedNum);
            buff[13] = LED.Current;
            buff[14] = ADZero;
            buff[15] = ADRead;
            tmpbytes = BitConverter.GetBytes(Solution);
            buff[16] = (ushort)((tmpbytes[1] << 8) + tmpbytes[0]);
            buff[17] = (ushort)((tmpbytes[3] << 8) + tmpbytes[2]);
            buff[18] = ADBlank;
            buff[19] = ADSlope;
            return buff;
        }
        public static int GetLength()
        {
            // 8 name + 2 floats × 2 + LED 2 + AD pair 2 + Solution 2 + AD pair 2 = 20.
            return 8 + 2 * 2 + 2 + 2 + 2 + 2;
        }
    }
    /// <summary>
    /// SP910DR1300 曲线
    /// </summary>
    public class SP910DR1300_Curve
    {
        public char[] Name = new char[16];
        public string sName;
        public float Slope; //////校准K
        public float Intercept;//////校准 b
        public T_LedPara LED = new T_LedPara();
        public ushort Min;////最小测量值
        public ushort ADRead;
        public ushort CalAD0;  //////零点AD
        public float CalSo1;  //////校准浓度1
        public ushort CalAD1;  //////校准点1AD
        public float CalSo2; //////校准浓度2
        public ushort CalAD2; //////校准点2 AD
        public ushort Time; //////积分时间
        public ushort CheckDIAD;////  标定系数
        public ushort Max;///最大测量值
        /// <summary>
        ///  解析设备返回数据
        /// </summary>
        /// <param name="response"></param>
        public void Parse(ushort[] response)
        {
            // Parse walks the block with a running index. A field can be inserted by changing its
            // own step and GetLength(), but BackParse must then follow the same sequence.
            ushort index = 0;
            // The length check runs before any read, so a short response leaves every field
            // unchanged.
            if (response.Length < GetLength()) { return; }
            ///曲线名称
            byte[] bytes = Modbus.Utility.ModbusUtility.GetAsciiBytes(response, index, 8);
            for (int i = 0; i < bytes.Length; i++)
            {
                this.Name[i] = (char)bytes[i];
            }
            sName = ModbusUtility.ConvertCharToString(Name);
            ///index 加 16字节
            index += 8;
            // After the 8 name registers the index is 8: Slope comes from 8–9, Intercept from
            // 10–11, then the LED word from 12.
            Slope = ModbusUtility.GetSingle(response[index + 1], response[index + 0]);
            index += 2;
            Intercept = ModbusUtility.GetSingle(response[index + 1], response[index + 0]);
            index += 2;
            ////2字节
            LED.LedNum = (byte)(response[index] & 0x00ff);
            LED.LedToPDNum = (byte)((response[index] >> 8) & 0x00ff);
            index++;
            // Post-increment reads register index, then advances. From here the order is current
            // 13, Min 14, ADRead 15, CalAD0 16, CalSo1 17–18, CalAD1 19, CalSo2 20–21, CalAD2 22,
            // Time 23, CheckDIAD 24 and Max 25.
            LED.Current = response[index++];
            Min = response[index++];
            ADRead = response[index++];
            CalAD0 = response[index++];
            CalSo1 = ModbusUtility.GetSingle(response[index + 1], response[index + 0]);
            index += 2;
            CalAD1 = response[index++];
            CalSo2 = ModbusUtility.GetSingle(response[index + 1], response[index + 0]);
            index += 2;
            CalAD2 = response[index++];
            Time = response[index++];
            CheckDIAD = response[index++];
            Max = response[index++];

        }
        /// <summary>
        /// 曲线反解析
        /// 设置参数
        /// </summary>
        /// <returns></returns>
        public ushort[] BackParse()
        {
            // Writes the fields in exactly the order Parse reads them, so the index ends at 26,
            // equal to GetLength().
            ushort index = 0;
            ushort[] buff = new ushort[GetLength()];
            for (int i = 0; i < Name.Length / 2; i++)
            {
                buff[index + i] = (ushort)((Name[2 * i + 1] << 8) + Name[2 * i]);
            }
            // Name takes 16 / 2 = 8 registers, which puts Slope at 8 as in Parse.
            index += (ushort)(Name.Length / 2);
            byte[] tmpbytes;
            tmpbytes = BitConverter.GetBytes(Slope);
            buff[index++] = (ushort)((tmpbytes[1] << 8) + tmpbytes[0]);
            buff[index++] = (ushort)((tmpbytes[3] << 8) + tmpbytes[2]);
            tmpbytes = BitConverter.GetBytes(Intercept);
            buff[index++] = (ushort)((tmpbytes[1] << 8) + tmpbytes[0]);
            buff[index++] = (ushort)((tmpbytes[3] << 8) + tmpbytes[2]);
            buff[index++] = (ushort)((LED.LedToPDNum << 8) + LED.LedNum);
            buff[index++] = LED.Current;
            buff[index++] = Min;
            buff[index++] = ADRead;
            buff[index++] = CalAD0;
            tmpbytes = BitConverter.GetBytes(CalSo1);
            buff[index++] = (ushort)((tmpbytes[1] << 8) + tmpbytes[0]);
            buff[index++] = (ushort)((tmpbytes[3] << 8) + tmpbytes[2]);
            buff[index++] = CalAD1;
            tmpbytes = BitConverter.GetBytes(CalSo2);
            buff[index++] = (ushort)((tmpbytes[1] << 8) + tmpbytes[0]);
            buff[index++] = (ushort)((tmpbytes[3] << 8) + tmpbytes[2]);
            buff[index++] = CalAD2;
            buff[index++] = Time;
            buff[index++] = CheckDIAD;
            buff[index++] = Max;
            return buff;
        }
        public static int GetLength()
        {
            // 8 name + 2 floats × 2 + LED 2 + 12 registers for Min through Max (two of those
            // fields are floats) = 26.
            return (16 / 2) + 2 * 2 + 2 + 12;
        }
    }
    /// <summary>
    /// SP910OIL   公共参数
    /// </summary>
    public class SP910OIL_T_PubPara
    {
        public float MaxS365 = 0;///最大信号值 
        public float MaxS470 = 0;///最大信号值
        public float Absb365Switch = 0; ///可交换信号的吸光度跳转点  
        public float Absb470Switch = 0;
        public float MaxAbsb365 = 0;///最大吸光度 


        public void Parse(ushort[] response)
        {
            if (response.Length < GetLength())
            {
                return;
            }

            // Five floats in registers 0 to 9, two registers each, with the higher register given
            // first.
            MaxS365 = ModbusUtility.GetSingle(response[1], response[0]);
            MaxS470 = ModbusUtility.GetSingle(response[3], response[2]);
            Absb365Switch = ModbusUtility.GetSingle(response[5], response[4]);
            Absb470Switch = ModbusUtility.GetSingle(response[7], response[6]);
            MaxAbsb365 = ModbusUtility.GetSingle(response[9], response[8]);


        }
        public static int GetLength()
        {
            return 2 * 5;
        }
    }
    /// <summary>
    ///  SP910  OIL 参数
    /// </summary>
    public class SP910OIL_T_OiwPara
    {
        /// <summary>
        /// Slots start as null and are created on the first Parse, then reused and overwritten on
        /// later calls.
        /// </summary>
        private SP910OIL_T_OiwCurve[] Curve = new SP910OIL_T_OiwCurve[GetCurveNum()];
        private SP910OIL_T_PubPara PubPara = new SP910OIL_T_PubPara();

        public void Parse(ushort[] response)
        {
            if (response.Length < GetLength())
            {
                return;
            }

            // One scratch buffer serves all ten curves. Reuse works because each curve's Parse
            // copies the values out into its own arrays.
            ushort[] buf = new ushort[SP910OIL_T_OiwCurve.GetLength()];
            for (int i = 0; i < Curve.Length; i++)
            {
                for (int j = 0; j < SP910OIL_T_OiwCurve.GetLength(); j++)
                {
                    // Curve i starts at i × 31, so curve 0 uses registers 0–30 and curve 9 uses
                    // 279–309.
                    buf[j] = response[i * SP910OIL_T_OiwCurve.GetLength() + j];
                }
                if (Curve[i] == null)
                {
                    Curve[i] = new SP910OIL_T_OiwCurve();
                }
                Curve[i].Parse(buf);
            }

            buf = new ushort[SP910OIL_T_PubPara.GetLength()];
            for (int i = 0; i < SP910OIL_T_PubPara.GetLength(); i++)
            {
                // The public parameters start right after the last curve, at 31 × 10 = 310, and
                // run to 319.
                buf[i] = response[SP910OIL_T_OiwCurve.GetLength() * Curve.Length + i];
            }
            PubPara.Parse(buf);

        }
        public static int GetLength()
        {
            // 31 × 10 + 10 = 320 registers. The 10 here must match GetCurveNum(), which sizes the
            // Curve array.
            return SP910OIL_T_OiwCurve.GetLength() * 10 + SP910OIL_T_PubPara.GetLength();
        }
        public static int GetCurveNum()
        {
            return 10;
        }
    }
}
