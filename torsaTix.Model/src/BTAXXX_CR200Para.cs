/*
 * Decodes the 14-register CR200 parameter block and reports success, returning false without
 * changing anything when fewer than 14 registers arrive. Floats use register pairs with the lower
 * index as the low word. Battery, error code and DAC current are raw registers.
 */
using Modbus.Utility;

namespace torsaTix.Model
{
    public class BTAXXX_CR200Para
    {
        /*! CR200的总量 */
        public float General;
        /*! CR200的小数量*/
        public float Localized;
        /*! CR200的温度 */
        public float Temperature;
        /*! CR200的电池电压 */
        public ushort Battery;
        /*! CR200的错误码 */
        public ushort ErrorCode;
        /*! CR200的电流 */
        public float Current;
        /*! CR200的DAC电流 */
        public ushort DACCurrent;

        public ushort[] Rsv = new ushort[3];

        public bool Parse(ushort[] response)
        {
            if (response.Length < GetLength())
            {
                return false;
            }

            General = ModbusUtility.GetSingle(response[1], response[0]);
            Localized = ModbusUtility.GetSingle(response[3], response[2]);
            Temperature = ModbusUtility.GetSingle(response[5], response[4]);

            Battery = response[6];
            ErrorCode = response[7];

            // Registers 6 and 7 each hold a single value, so the next float starts at 8.
            Current = ModbusUtility.GetSingle(response[9], response[8]);

            DACCurrent = response[10];
            // The three reserved registers 11–13 fill Rsv, ending exactly at GetLength.
            for (int i = 0; i < Rsv.Length; ++i)
            {
                Rsv[i] = response[11 + i];
            }
            return true;
        }

        public static ushort GetLength()
        {
            return 14;
        }
    }
}
