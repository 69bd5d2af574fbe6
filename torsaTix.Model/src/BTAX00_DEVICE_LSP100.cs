/*
 * Decodes a 12-register LSP100 block into five floats from register pairs 0–1 through 8–9, each
 * with the lower-index register as the low word. The unit flag and error code follow as raw
 * registers.
 */
using Modbus.Utility;

namespace torsaTix.Model
{
    public class BTAX00_DEVICE_LSP100
    {
        public float Height;
        public float Volume;
        public float Usage;
        public float Temperature;
        public float Current;
        public ushort UnitFlag;
        public ushort ErrorCode;

        public void Parse(ushort[] response)
        {
            if (response.Length < GetLength())
            {
                return;
            }

            // The pairs never overlap: float n reads registers 2n and 2n+1.
            Height = ModbusUtility.GetSingle(response[1], response[0]);
            Volume = ModbusUtility.GetSingle(response[3], response[2]);
            Usage = ModbusUtility.GetSingle(response[5], response[4]);
            Temperature = ModbusUtility.GetSingle(response[7], response[6]);
            Current = ModbusUtility.GetSingle(response[9], response[8]);
            UnitFlag = response[10];
            ErrorCode = response[11];
        }

        public static ushort GetLength()
        {
            return 12;
        }
    }
}
