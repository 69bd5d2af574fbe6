/*
 * Decodes one device record made of a 14-register head followed by a sensor block whose layout is
 * chosen by the head's PN. Parse decodes the head first. It then copies the registers right after
 * the head into a fresh array sized for the matching sensor type and hands that array to the
 * sensor's own Parse. Only the sensor object for the matched family is created, and the other two
 * stay null. GetLength sizes the record for the longest sensor block so any family fits.
 */
using Modbus.Utility;

namespace torsaTix.Model
{
    public class BTAX00_DEVICE
    {
        public BTAX00_DEVICE_HEAD Head;
        public BTAX00_DEVICE_CR200 CR200;
        public BTAX00_DEVICE_LS202 LS202;
        public BTAX00_DEVICE_LSP100 LSP100;

        public void Parse(ushort[] response)
        {
            if (response.Length < GetLength())
            {
                return;
            }

            Head = new BTAX00_DEVICE_HEAD();
            Head.Parse(response);

            // PN values outside the listed sets create no sensor object; e.g. PN 54002 selects
            // LS202 and copies registers 14–23 into its 10-register array.
            if (Head.PN == 51006)
            {
                CR200 = new BTAX00_DEVICE_CR200();
                var crRes = new ushort[BTAX00_DEVICE_CR200.GetLength()];
                for (int i = 0; i < crRes.Length; ++i)
                {
                    crRes[i] = response[i + BTAX00_DEVICE_HEAD.GetLength()];
                }
                CR200.Parse(crRes);
            }
            else if (Head.PN == 54002 || Head.PN == 54001
                || Head.PN == 54011 || Head.PN == 54007)
            {
                LS202 = new BTAX00_DEVICE_LS202();
                var lsRes = new ushort[BTAX00_DEVICE_LS202.GetLength()];
                for (int i = 0; i < lsRes.Length; ++i)
                {
                    lsRes[i] = response[i + BTAX00_DEVICE_HEAD.GetLength()];
                }
                LS202.Parse(lsRes);
            }
            else if(Head.PN == 54005 || Head.PN == 54009
                || Head.PN == 54010 || Head.PN == 54012)
            {
                LSP100 = new BTAX00_DEVICE_LSP100();
                var lsRes = new ushort[BTAX00_DEVICE_LSP100.GetLength()];
                for (int i = 0; i < lsRes.Length; ++i)
                {
                    lsRes[i] = response[i + BTAX00_DEVICE_HEAD.GetLength()];
                }
                LSP100.Parse(lsRes);
            }
        }

        /// <summary>
        /// Head 14 plus the largest of 7, 10 and 12 gives 26 registers.
        /// </summary>
        public static ushort GetLength()
        {
            ushort headLen = BTAX00_DEVICE_HEAD.GetLength();
            ushort maxSensorLen = BTAX00_DEVICE_CR200.GetLength();
            if (maxSensorLen < BTAX00_DEVICE_LS202.GetLength())
            {
                maxSensorLen = BTAX00_DEVICE_LS202.GetLength();
            }

            if (maxSensorLen < BTAX00_DEVICE_LSP100.GetLength())
            {
                maxSensorLen = BTAX00_DEVICE_LSP100.GetLength();
            }

            return (ushort)(headLen + maxSensorLen);
        }
    }
}
