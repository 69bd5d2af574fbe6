/*
 * Decodes a 29-register Modbus block of three-channel calibration data into fields. Three slopes
 * and three intercepts come first as two-register floats. Then come each channel's code,
 * temperature, min/max current limit and change limit, followed by two trailing single-register
 * values. Parse does nothing when the array is shorter than GetRegLength, so earlier values stay
 * in place. It never sets CalSolution.
 */
using torsaTix.Model;

namespace torsaTix.Model  
{
    using Modbus.Utility;

    public class SP360FlcnParameter
    {
        public ushort t365di;     /* 365Ptsa Temperature DI code             */
        public ushort ct365;     /* 365Ptsa Conductivity Temperature        */
        public ushort CalSolution;/**< Flcn Calibration Solution    */

        public static ushort RegAddr = 0xA814;
        public static ushort RegCalSolutionAddr = 0xA853;

        public float[] slope = new float[3];   /*!< Slope */
        public float[] intercept = new float[3]; /*!< Intercept */
        public ushort[] s470di = new ushort[3];   /*!< Measure Conductivity Code */
        public ushort[] cS470 = new ushort[3];   /*!< Measure Conductivity Temperature*/
        public MaxMin[] AutoCurrentLimit = new MaxMin[3];   /*!< Auto Current */
        public ushort[] ChangeLimit = new ushort[3];    /*!< Change current limit */

        public void Parse(ushort[] response)
        {

            // A null response throws here, while a short one returns quietly.
            if (response.Length < GetRegLength()) return;

            // Each float takes two registers with the odd index passed first; for example,
            // slope[0] comes from registers 1 and 0.
            slope[0] = ModbusUtility.GetSingle(response[1], response[0]);
            slope[1] = ModbusUtility.GetSingle(response[3], response[2]);
            slope[2] = ModbusUtility.GetSingle(response[5], response[4]);
            intercept[0] = ModbusUtility.GetSingle(response[7], response[6]);
            intercept[1] = ModbusUtility.GetSingle(response[9], response[8]);
            intercept[2] = ModbusUtility.GetSingle(response[11], response[10]);
            s470di[0] = response[12];
            s470di[1] = response[13];
            s470di[2] = response[14];
            cS470[0] = response[15];
            cS470[1] = response[16];
            cS470[2] = response[17];
            // Min and Max alternate per channel across registers 18–23.
            AutoCurrentLimit[0].Min = response[18];
            AutoCurrentLimit[0].Max = response[19];
            AutoCurrentLimit[1].Min = response[20];
            AutoCurrentLimit[1].Max = response[21];
            AutoCurrentLimit[2].Min = response[22];
            AutoCurrentLimit[2].Max = response[23];
            ChangeLimit[0] = response[24];
            ChangeLimit[1] = response[25];
            ChangeLimit[2] = response[26];
            t365di = response[27];
            ct365 = response[28];

        }


        public static ushort GetRegLength()
        {
            // 6 + 6 + 3 + 3 + 6 + 3 + 2 = 29, so the last index read is 28.
            return (ushort)(3 * 2 + 3 * 2 + 3 + 3 + 3 * 2 + 3 + 2);
        }
    }

}
