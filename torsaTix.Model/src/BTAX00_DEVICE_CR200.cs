/*
 * Decodes a 7-register CR200 reading: a float from registers 0–1, low word first, then five raw
 * 16-bit values copied as they stand. A shorter array leaves all fields unchanged.
 */
using Modbus.Utility;

namespace torsaTix.Model
{
    public class BTAX00_DEVICE_CR200
    {
        public float General;
        public ushort Localized100;
        public ushort Temperature100;
        public ushort Battery;
        public ushort ErrorCode;
        public ushort Current100;

        public void Parse(ushort[] response)
        {
            if (response.Length < GetLength())
            {
                return;
            }

            // GetSingle takes the high word first, so register 1 holds the upper half of the
            // float.
            General = ModbusUtility.GetSingle(response[1], response[0]);
            Localized100 = response[2];
            Temperature100 = response[3];
            Battery = response[4];
            ErrorCode = response[5];
            Current100 = response[6];
        }

        public static ushort GetLength()
        {
            return 7;
        }
    }
}
