/*
 * Decodes the 14-register head shared by device records: an online flag, a 14-char MAC from
 * registers 1–7, and three 32-bit values stored low word first.
 */
using Modbus.Utility;

namespace torsaTix.Model
{
    public class BTAX00_DEVICE_HEAD
    {
        public char[] Mac = new char[14];
        public ushort IsOnline;
        public uint PN;
        public uint SN;
        public uint Tick;

        public void Parse(ushort[] response)
        {
            if (response.Length < GetLength())
            {
                return;
            }

            IsOnline = (ushort)(response[0]);
            // Seven registers give 14 bytes, exactly the Mac length.
            byte[] buf = ModbusUtility.GetAsciiBytes(response, 1, 7);
            for (int i = 0; i < Mac.Length; ++i)
            {
                Mac[i] = (char)(buf[i]);
            }

            // Registers 8 and 9 form PN with register 8 as the low word; e.g. {54002, 0} gives
            // 54002.
            PN = ModbusUtility.GetUInt32(response[9], response[8]);
            SN = ModbusUtility.GetUInt32(response[11], response[10]);
            Tick = ModbusUtility.GetUInt32(response[13], response[12]);
        }

        public static ushort GetLength()
        {
            return 14;
        }
    }
}
