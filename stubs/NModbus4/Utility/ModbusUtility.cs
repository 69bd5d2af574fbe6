// Replaces the NModbus4 fork's Modbus.Utility.ModbusUtility: register/byte packing (low word first,
// ASCII low byte first, as the packing code in torsaTix.Model does it) and the CRC-16/Modbus.
using System;

namespace Modbus.Utility
{
    public static class ModbusUtility
    {
        public static float GetSingle(ushort highOrderValue, ushort lowOrderValue) =>
            BitConverter.Int32BitsToSingle((int)GetUInt32(highOrderValue, lowOrderValue));

        public static uint GetUInt32(ushort highOrderValue, ushort lowOrderValue) =>
            ((uint)highOrderValue << 16) | lowOrderValue;

        /// <summary>Low word at offset, high word at offset + 1.</summary>
        public static uint GetUInt32(ushort[] registers, int offset) => GetUInt32(registers[offset + 1], registers[offset]);

        public static void SetUint32(ushort[] registers, int offset, uint value)
        {
            registers[offset] = (ushort)value;
            registers[offset + 1] = (ushort)(value >> 16);
        }

        public static void SetSingle(ushort[] registers, int offset, float value) =>
            SetUint32(registers, offset, (uint)BitConverter.SingleToInt32Bits(value));

        /// <summary>Two bytes per register, low byte first: count registers give 2 * count bytes.</summary>
        public static byte[] GetAsciiBytes(ushort[] registers, int start, int count)
        {
            var bytes = new byte[count * 2];
            for (int i = 0; i < count; i++)
            {
                bytes[i * 2] = (byte)registers[start + i];
                bytes[i * 2 + 1] = (byte)(registers[start + i] >> 8);
            }
            return bytes;
        }

        /// <summary>Text of count registers (two characters each, low byte first) up to the first NUL.</summary>
        public static string GetString(this ushort[] registers, int start, int count)
        {
            var bytes = GetAsciiBytes(registers, start, count);
            var chars = new char[bytes.Length];
            for (int i = 0; i < bytes.Length; i++) chars[i] = (char)bytes[i];
            return ConvertCharToString(chars);
        }

        /// <summary>Writes up to length characters of text from register start, two per register, low byte first, zero padded.</summary>
        public static void SetString(this ushort[] registers, int start, int length, string text)
        {
            var chars = ConvertStringToChar(text, length + (length & 1));
            for (int i = 0; i < chars.Length; i += 2)
                registers[start + i / 2] = (ushort)(((chars[i + 1] & 0xFF) << 8) | (chars[i] & 0xFF));
        }

        public static string ConvertCharToString(char[] chars)
        {
            int end = Array.IndexOf(chars, '\0');
            return new string(chars, 0, end < 0 ? chars.Length : end);
        }

        /// <summary>A char array of the given length holding the text, cut or padded with NULs.</summary>
        public static char[] ConvertStringToChar(string text, int length)
        {
            var chars = new char[length];
            text?.CopyTo(0, chars, 0, Math.Min(text.Length, length));
            return chars;
        }

        /// <summary>CRC-16/Modbus of data, returned low byte first.</summary>
        public static byte[] CalculateCrc(byte[] data)
        {
            ushort crc = 0xFFFF;
            foreach (byte b in data)
            {
                crc ^= b;
                for (int i = 0; i < 8; i++)
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
            }
            return new[] { (byte)crc, (byte)(crc >> 8) };
        }
    }
}
