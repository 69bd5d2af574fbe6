/*
 * Decodes the 25-register LS202 parameter block. Its first nine registers follow the same layout
 * as BTAX00_DEVICE_LS202, and it then adds distance, level, volume, dosage, remaining amount,
 * current and a DAC value. Parse returns false and leaves fields unchanged when the array is
 * short. Otherwise every float comes from a register pair whose lower index is the low word, and
 * the fields run back to back up to three reserved registers at the end.
 */
using Modbus.Utility;

namespace torsaTix.Model
{
    public class BTAXXX_LS202Para
    {
        /*! LSScanner的测量结果 */
        public ushort MeasureResult;
        /*! LSScanner的横截面积 */
        public float SectionalArea;
        /*! LSScanner的桶最大高度 */
        public float BucketMaxHeight;
        /*! LSScanner的桶最小高度 */
        public float BucketMinHeight;
        /*! LSScanner的电池电压 */
        public ushort BatteryVoltage;
        /*! LSScanner的错误码 */
        public ushort ErrorCode;
        /*! LSScanner的距离 */
        public float Dst;
        /*! LSScanner的液位 */
        public float Level;
        /*! LSScanner的剩余桶中容积 */
        public float Volume;
        /*! LSScanner的使用掉的剂量 */
        public float Dosage;
        /*! LSScanner的剩余量 */
        public float Remain;
        /*! LSScanner的当前的4-20mA的值 */
        public float Current;
        /*! LSScanner的DAC电流值 */
        public ushort DACCurrent;
        public ushort[] Rsv = new ushort[3];

        public bool Parse(ushort[] response)
        {
            if (response.Length < GetLength())
            {
                return false;
            }

            MeasureResult = response[0];

            SectionalArea = ModbusUtility.GetSingle(response[2], response[1]);
            BucketMaxHeight = ModbusUtility.GetSingle(response[4], response[3]);
            BucketMinHeight = ModbusUtility.GetSingle(response[6], response[5]);
            BatteryVoltage = response[7];
            ErrorCode = response[8];
            // Battery voltage and error code take the single registers 7 and 8, so the floats
            // resume at the pair 9–10.
            Dst = ModbusUtility.GetSingle(response[10], response[9]);

            Level = ModbusUtility.GetSingle(response[12], response[11]);
            Volume = ModbusUtility.GetSingle(response[14], response[13]);
            Dosage = ModbusUtility.GetSingle(response[16], response[15]);
            Remain = ModbusUtility.GetSingle(response[18], response[17]);
            Current = ModbusUtility.GetSingle(response[20], response[19]);

            // Register 21 is the DAC value and 22–24 are reserved, for 25 in all.
            DACCurrent = response[21];
            for (int i = 0; i < Rsv.Length; ++i)
            {
                Rsv[i] = response[22 + i];
            }
            return true;
        }

        public static ushort GetLength()
        {
            return 25;
        }
    }
}
