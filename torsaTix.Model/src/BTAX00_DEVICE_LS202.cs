/*
 * Decodes a 10-register LS202 block: a raw measurement result, then three floats in register pairs
 * 1–2, 3–4 and 5–6 with the low word first. Battery voltage, error code and unit flag follow as
 * raw registers. An array shorter than 10 leaves every field unchanged.
 */
using Modbus.Utility;

namespace torsaTix.Model
{
    public class BTAX00_DEVICE_LS202
    {
        public ushort MeasureResult;
        public float SectionalArea;
        public float BucketMaxHeight;
        public float BucketMinHeight;
        public ushort BatteryVoltage;
        public ushort ErrorCode;
        public ushort UnitFlag;

        public void Parse(ushort[] response)
        {
            if (response.Length < GetLength())
            {
                return;
            }

            MeasureResult = response[0];
            SectionalArea = ModbusUtility.GetSingle(response[2], response[1]);
            BucketMaxHeight = ModbusUtility.GetSingle(response[4], response[3]);
            BucketMinHeight = ModbusUtility.GetSingle(response[6], response[5]);
            BatteryVoltage = response[7];
            ErrorCode = response[8];
            UnitFlag = response[9];
        }

        public static ushort GetLength()
        {
            return 10;
        }
    }
}
