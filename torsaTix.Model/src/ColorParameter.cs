/*
 * Converts two SP200 Modbus register blocks to and from typed fields. SP200ColorPara is a fixed
 * 18-register block holding method ids, four 6-character unit names, reserved words and a method
 * count. SP200SlopeTable is a variable table with one float slope and one float intercept per
 * method, sized by a method count such as SP200ColorPara.MethodNum. In each class, Parse fills the
 * fields from a ushort register array, BackParse builds an array in the same layout, and
 * GetRegLength gives its size.
 */
using System;
using Modbus.Utility;
namespace torsaTix.Model 
{
    ///<summary>
    ///SP200 color parameter
    ///</summary>
    public class SP200ColorPara
    {
        /// <summary>
        /// position of current method
        /// </summary>
        public ushort CurMethodId;

        /// <summary>
        /// position of last used method
        /// </summary>
        public ushort LastMethodId;

        /// <summary>
        /// total method number
        /// </summary>
        public ushort MethodNum;

        /// <summary>
        /// unit index in active method, 0~3
        /// </summary>
        public ushort UnitIndex;

        /// <summary>
        /// unit choosable in active method, 4 units
        /// </summary>
        public char[] unit0 = new char[6];
        public char[] unit1 = new char[6];
        public char[] unit2 = new char[6];
        public char[] unit3 = new char[6];

        /// <summary>
        /// Only Parse fills sUnit, from unit0 to unit3. BackParse writes from the char arrays, so
        /// changing sUnit alone does not change the registers sent.
        /// </summary>
        public string[] sUnit = new string[4];

        /// <summary>
        /// reserved
        /// </summary>
        public ushort[] Rsv = new ushort[2];
        public void Parse(ushort[] response)
        {
            // If the response is shorter than 18 registers, Parse returns and every field keeps
            // its previous value.
            if (response.Length < GetRegLength())
                return;
            CurMethodId = response[0];
            LastMethodId = response[1];
            UnitIndex = response[2];
            // Registers 3 to 14 hold the four unit names, each 6 ASCII bytes in 3 registers. Bytes
            // 0-5 go to unit0, 6-11 to unit1, 12-17 to unit2 and 18-23 to unit3.
            byte[] bytes = ModbusUtility.GetAsciiBytes(response, 3, 2 * 6);
            for (int i = 0; i < 6; i++)
                unit0[i] = (char)bytes[i];
            sUnit[0] = ModbusUtility.ConvertCharToString(unit0);
            for (int i = 0; i < 6; i++)
                unit1[i] = (char)bytes[6 + i];
            sUnit[1] = ModbusUtility.ConvertCharToString(unit1);
            for (int i = 0; i < 6; i++)
                unit2[i] = (char)bytes[12 + i];
            sUnit[2] = ModbusUtility.ConvertCharToString(unit2);
            for (int i = 0; i < 6; i++)
                unit3[i] = (char)bytes[18 + i];
            sUnit[3] = ModbusUtility.ConvertCharToString(unit3);
            // Registers 15 and 16 are kept as read, so BackParse writes the same reserved words
            // back.
            for (int i = 0; i < Rsv.Length; i++)
            {
                Rsv[i] = response[15 + i];
            }
            // MethodNum is the last register, 17, although it is declared before the unit fields.
            MethodNum = response[17];
        }

        public ushort[] BackParse()
        {
            ushort[] response = new ushort[GetRegLength()];
            response[0] = CurMethodId;
            response[1] = LastMethodId;
            response[2] = UnitIndex;
            // Each pair of chars becomes one register, with the first char in the low byte. For
            // example, 'm' (0x6D) followed by 'g' (0x67) gives 0x676D in register 3.
            for (int i = 0; i < 6; i += 2)
            {
                response[3 + i / 2] = (ushort)((unit0[i + 1] << 8) | unit0[i]);
            }
            for (int i = 0; i < 6; i += 2)
            {
                response[6 + i / 2] = (ushort)((unit1[i + 1] << 8) | unit1[i]);
            }
            for (int i = 0; i < 6; i += 2)
            {
                response[9 + i / 2] = (ushort)((unit2[i + 1] << 8) | unit2[i]);
            }
            for (int i = 0; i < 6; i += 2)
            {
                response[12 + i / 2] = (ushort)((unit3[i + 1] << 8) | unit3[i]);
            }
            for (int i = 0; i < Rsv.Length; i++)
            {
                response[15 + i] = Rsv[i];
            }
            response[17] = MethodNum;
            return response;
        }
        
        public static ushort GetRegLength()
        {
            // The 18 registers are 3 ids, 12 name registers, 2 reserved words and MethodNum.
            return 6 * 3;
        }
    }

    /// <summary>
    /// SP200 Color Slope Table
    /// </summary>
    public class SP200SlopeTable
    {
        /// <summary>
        /// Slope and Intercept stay null until Parse or a property setter runs, and index i belongs
        /// to method i.
        /// </summary>
        public float[] Slope;
        public float[] Intercept;

        public void Parse(ushort[] response, ushort MethodNum)
        {
            Slope = new float[MethodNum];
            Intercept = new float[MethodNum];
           
            // Method i uses registers 4i to 4i+3: the slope is in 4i and 4i+1, the intercept in
            // 4i+2 and 4i+3. With MethodNum 3, method 2 reads registers 8-9 and 10-11. The arrays
            // are replaced on each call, and MethodNum 0 leaves them empty.
            for (int i = 0; i < (int)MethodNum; i++)
            {
                Slope[i] = ModbusUtility.GetSingle(response[1 + i * 4], response[0 + i * 4]);
                Intercept[i] = ModbusUtility.GetSingle(response[3 + i * 4], response[2 + i * 4]);
            }
        }

        // Slope1..8 and Intercept1..8 as the factory view names the table entries.
        float Get(float[] a, int i)
        {
            // Unparsed or out-of-range entries read as 0 instead of throwing.
            return a != null && a.Length > i ? a[i] : 0f;
        }

        static void Put(ref float[] a, int i, float v)
        {
            // Array.Resize keeps existing entries and pads the array to at least 8. Setting Slope3
            // on an empty table therefore gives 8 slopes with only index 2 set; Intercept grows
            // separately.
            if (a == null || a.Length <= i)
                Array.Resize(ref a, Math.Max(8, i + 1));
            a[i] = v;
        }

        /// <summary>
        /// The setters go through Put, so they can make the arrays longer than the MethodNum last
        /// passed to Parse.
        /// </summary>
        public float Slope1
        {
            get { return Get(Slope, 0); }
            set { Put(ref Slope, 0, value); }
        }

        public float Intercept1
        {
            get { return Get(Intercept, 0); }
            set { Put(ref Intercept, 0, value); }
        }

        public float Slope2
        {
            get { return Get(Slope, 1); }
            set { Put(ref Slope, 1, value); }
        }

        public float Intercept2
        {
            get { return Get(Intercept, 1); }
            set { Put(ref Intercept, 1, value); }
        }

        public float Slope3
        {
            get { return Get(Slope, 2); }
            set { Put(ref Slope, 2, value); }
        }

        public float Intercept3
        {
            get { return Get(Intercept, 2); }
            set { Put(ref Intercept, 2, value); }
        }

        public float Slope4
        {
            get { return Get(Slope, 3); }
            set { Put(ref Slope, 3, value); }
        }

        public float Intercept4
        {
            get { return Get(Intercept, 3); }
            set { Put(ref Intercept, 3, value); }
        }

        public float Slope5
        {
            get { return Get(Slope, 4); }
            set { Put(ref Slope, 4, value); }
        }

        public float Intercept5
        {
            get { return Get(Intercept, 4); }
            set { Put(ref Intercept, 4, value); }
        }

        public float Slope6
        {
            get { return Get(Slope, 5); }
            set { Put(ref Slope, 5, value); }
        }

        public float Intercept6
        {
            get { return Get(Intercept, 5); }
            set { Put(ref Intercept, 5, value); }
        }

        public float Slope7
        {
            get { return Get(Slope, 6); }
            set { Put(ref Slope, 6, value); }
        }

        public float Intercept7
        {
            get { return Get(Intercept, 6); }
            set { Put(ref Intercept, 6, value); }
        }

        public float Slope8
        {
            get { return Get(Slope, 7); }
            set { Put(ref Slope, 7, value); }
        }

        public float Intercept8
        {
            get { return Get(Intercept, 7); }
            set { Put(ref Intercept, 7, value); }
        }

        public ushort[] BackParse(ushort MethodNum)
        {
            // Returns null when either array has fewer than MethodNum entries. Entries past
            // MethodNum are left out of the result.
            if (Slope.Length < MethodNum || Intercept.Length < MethodNum)
                return null;
            ushort[] ret = new ushort[GetRegLength(MethodNum)];
            for (int i = 0; i < MethodNum; i++)
            {

                // BitConverter bytes 0-1 go in the lower register and bytes 2-3 in the higher one.
                // This mirrors Parse, which passes the higher register first to GetSingle.
                var tmpB = BitConverter.GetBytes(Slope[i]);
                ret[i * 4] = (ushort)((tmpB[1] << 8) | tmpB[0]);
                ret[1 + i * 4] = (ushort)((tmpB[3] << 8) | tmpB[2]);

                tmpB = BitConverter.GetBytes(Intercept[i]);
                ret[2 + i * 4] = (ushort)((tmpB[1] << 8) | tmpB[0]);
                ret[3 + i * 4] = (ushort)((tmpB[3] << 8) | tmpB[2]);
            }
            return ret;
        }

        public static ushort GetRegLength(ushort MethodNum)
        {
            // There are 4 registers per method, so 8 methods need 32. The ushort cast wraps above
            // 16383 methods.
            return (ushort)(4 * MethodNum);
        }
    }
}
