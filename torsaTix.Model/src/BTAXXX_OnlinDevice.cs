/*
 * Decodes an online-device record of 44 registers: PN and SN as low-word-first 32-bit values, a
 * status register, then an LS202 parameter block at registers 5–29 and a CR200 parameter block at
 * 30–43. Both sub-blocks are decoded whatever the PN, and Parse returns true whenever the outer
 * length check passes.
 */
using Modbus.Utility;

namespace torsaTix.Model
{
    public class BTAXXX_OnlinDevice
    {
        public uint PN;

        public uint SN;

        public ushort Status;

        public BTAXXX_LS202Para LS202 = new BTAXXX_LS202Para();

        public BTAXXX_CR200Para CR200 = new BTAXXX_CR200Para();

        public bool Parse(ushort[] response)
        {
            if (response.Length < GetLength())
            {
                return false;
            }

            PN = ModbusUtility.GetUInt32(response[1], response[0]);
            SN = ModbusUtility.GetUInt32(response[3], response[2]);
            Status = response[4];

            ushort[] res1 = new ushort[BTAXXX_LS202Para.GetLength()];
            for (int i = 0; i < res1.Length; ++i)
            {
                res1[i] = response[5 + i];
            }
            LS202.Parse(res1);

            ushort[] res2 = new ushort[BTAXXX_CR200Para.GetLength()];
            for (int i = 0; i < res2.Length; ++i)
            {
                res2[i] = response[5 + BTAXXX_LS202Para.GetLength() + i];
            }
            CR200.Parse(res2);

            return true;
        }

        public static ushort GetLength()
        {
            return (ushort)(5 + BTAXXX_LS202Para.GetLength() + BTAXXX_CR200Para.GetLength());
        }
    }
}
