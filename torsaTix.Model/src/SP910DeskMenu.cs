/*
 * Reads eight fixed-width text labels from one block of Modbus registers into character arrays.
 * Parse needs at least GelLength() registers, which is 64. With fewer it returns false and leaves
 * every array as it was. Otherwise label n comes from the 8 registers starting at n × 8, and it
 * returns true.
 */
using System;

namespace torsaTix.Model
{
    /// <summary>
    /// SP910 设备界面名称
    /// </summary>
    public class SP910DeskMenu
    {
        public Boolean Parse(ushort[] response)
        {
            // The check runs before any copying, so a short response leaves each label holding its
            // previous contents.
            if (response.Length<GelLength()) 
            {
                return false;
            }
            byte[] bytes = Modbus.Utility.ModbusUtility.GetAsciiBytes(response, 0, 8);
            // Only the first 16 bytes are copied, one char per byte. The same pattern repeats at
            // offsets 0, 8, 16 … 56, so SysName comes from registers 56 to 63.
            for (int i = 0; i < PtsaName.Length; i++)
            {
                PtsaName[i] = (char)bytes[i];
            }
            bytes = Modbus.Utility.ModbusUtility.GetAsciiBytes(response, 8, 8);
            for (int i = 0; i < FlcnName.Length; i++)
            {
                FlcnName[i] = (char)bytes[i];
            }
            bytes = Modbus.Utility.ModbusUtility.GetAsciiBytes(response, 16, 8);
            for (int i = 0; i < ColorName.Length; i++)
            {
                ColorName[i] = (char)bytes[i];
            }
            bytes = Modbus.Utility.ModbusUtility.GetAsciiBytes(response, 24, 8);
            for (int i = 0; i < TurbName.Length; i++)
            {
                TurbName[i] = (char)bytes[i];
            }
            bytes = Modbus.Utility.ModbusUtility.GetAsciiBytes(response, 32, 8);
            for (int i = 0; i < PowerName.Length; i++)
            {
                PowerName[i] = (char)bytes[i];
            }
            bytes = Modbus.Utility.ModbusUtility.GetAsciiBytes(response, 40, 8);
            for (int i = 0; i < AbsbName.Length; i++)
            {
                AbsbName[i] = (char)bytes[i];
            }
            bytes = Modbus.Utility.ModbusUtility.GetAsciiBytes(response, 48, 8);
            for (int i = 0; i < CalName.Length; i++)
            {
                CalName[i] = (char)bytes[i];
            }
            bytes = Modbus.Utility.ModbusUtility.GetAsciiBytes(response, 56, 8);
            for (int i = 0; i < SysName.Length; i++)
            {
                SysName[i] = (char)bytes[i];
            }
            return true;
        }
        /// <summary>
        /// Eight labels of eight registers each; every offset used in Parse must stay inside this
        /// count.
        /// </summary>
        public static ushort GelLength()
        {
            /// 长度为8行
            return 8*8;
        }
        public char[] PtsaName=new char[16];
        public char[] FlcnName = new char[16];
        public char[] ColorName = new char[16];
        public char[] TurbName = new char[16];
        public char[] PowerName = new char[16];
        public char[] AbsbName = new char[16];
        public char[] CalName = new char[16];
        public char[] SysName = new char[16];
    }
}
