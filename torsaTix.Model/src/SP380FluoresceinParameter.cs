/*
 * Decodes a 32-register Modbus block for three channels. It holds two-register slope and offset
 * floats, then each channel's current and DI codes, min/max current limits and change limits, and
 * ends in five reserved registers. The layout matches SP360FlcnParameter through register 26 and
 * differs only in the last five registers. A response shorter than GetRegLength leaves every field
 * unchanged.
 */
namespace torsaTix.Model
{
    using Modbus.Utility;
    public class SP380FluoresceinParameter
    {
        public float[] Slope = new float[3];   /*!< Slope */
        public float[] Offset = new float[3];  /*!< Intercept */
        public ushort[] Current = new ushort[3];   /*!< Current Code */
        public ushort[] Di = new ushort[3];   /*!< Current Code */
        public MaxMin[] AutoCurrentLimit = new MaxMin[3];   /*!< Auto Current */
        public ushort[] ChangeLimit = new ushort[3];    /*!< Change current limit */
        public ushort[] Rsv = new ushort[5];    /* Reserve */



        public void Parse(ushort[] response)
        {

            if (response.Length < GetRegLength()) return;

            // Each float pairs an odd register, passed first, with the even one before it; for
            // example, Slope[1] comes from registers 3 and 2.
            Slope[0] = ModbusUtility.GetSingle(response[1], response[0]);
            Slope[1] = ModbusUtility.GetSingle(response[3], response[2]);
            Slope[2] = ModbusUtility.GetSingle(response[5], response[4]);

            Offset[0] = ModbusUtility.GetSingle(response[7], response[6]);
            Offset[1] = ModbusUtility.GetSingle(response[9], response[8]);
            Offset[2] = ModbusUtility.GetSingle(response[11], response[10]);

            Current[0] = response[12];
            Current[1] = response[13];
            Current[2] = response[14];

            Di[0] = response[15];
            Di[1] = response[16];
            Di[2] = response[17];

            // Registers 18–23 alternate Min then Max for channels 0, 1 and 2.
            AutoCurrentLimit[0].Min = response[18];
            AutoCurrentLimit[0].Max = response[19];
            AutoCurrentLimit[1].Min = response[20];
            AutoCurrentLimit[1].Max = response[21];
            AutoCurrentLimit[2].Min = response[22];
            AutoCurrentLimit[2].Max = response[23];

            ChangeLimit[0] = response[24];
            ChangeLimit[1] = response[25];
            ChangeLimit[2] = response[26];

            Rsv[0] = response[27];
            Rsv[1] = response[28];
            Rsv[2] = response[29];
            Rsv[3] = response[30];
            Rsv[4] = response[31];
        }

        public static ushort GetRegLength()
        {
            // 6 + 6 + 3 + 3 + 6 + 3 + 5 = 32 registers, indices 0–31.
            return (ushort)(3 * 2 + 3 * 2 + 3 + 3 + 3 * 2 + 3 + 5);
        }
    }
}
