/*
 * Decodes blocks of 16-bit Modbus registers, given as ushort arrays, into the public fields of two
 * conductivity parameter sets. Each Parse reads fixed register offsets and builds every float or
 * 32-bit integer from two adjacent registers, passing the higher-index register to ModbusUtility
 * first. When the array is too short, Parse returns without touching any field, so earlier values
 * stay in place.
 */
using System;
using Modbus.Utility;

namespace torsaTix.Model
{
    /// <summary>
    /// Holds a 41-register block; SForm stays null until a Parse call gets enough registers,
    /// because only Parse sets it.
    /// </summary>
    public class SP600ConductivityParameter
    {
        public float[] Rg = new float[4];
        public float[] SampleRX = new float[4];
        public float TempCp;
        public float CondK;
        public float Intercept;
        public float PowFactor;
        public float Rmeasure;
        public ushort Form;
        public String SForm;
        public float TdsFactor;
        public uint CondSolution;
        public uint UserDefineCond;
        public float CondEndingPointLimit;
        public float CondEndingPointAbsLimit;
        public ushort CondEndingPointLimitSolution;
        public ushort CondEndingPointAbsLimitSolution;
        public ushort EnableBits;
        public ushort Rsv;

        public void Parse(ushort[] response)
        {
            // 41 is one past the last index read, Rsv at 40; any shorter array leaves every field,
            // SForm included, as it was.
            if (response.Length < 41)
            {
                return;
            }
            Rg[0] = ModbusUtility.GetSingle(response[1], response[0]);
            Rg[1] = ModbusUtility.GetSingle(response[3], response[2]);
            Rg[2] = ModbusUtility.GetSingle(response[5], response[4]);
            Rg[3] = ModbusUtility.GetSingle(response[7], response[6]);

            SampleRX[0] = ModbusUtility.GetSingle(response[9], response[8]);
            SampleRX[1] = ModbusUtility.GetSingle(response[11], response[10]);
            SampleRX[2] = ModbusUtility.GetSingle(response[13], response[12]);
            SampleRX[3] = ModbusUtility.GetSingle(response[15], response[14]);

            TempCp = ModbusUtility.GetSingle(response[17], response[16]);
            CondK = ModbusUtility.GetSingle(response[19], response[18]);
            Intercept = ModbusUtility.GetSingle(response[21], response[20]);
            PowFactor = ModbusUtility.GetSingle(response[23], response[22]);
            Rmeasure = ModbusUtility.GetSingle(response[25], response[24]);
            // Form takes a single register, so every later pair starts on an odd index: TdsFactor
            // spans 27-28, not 26-27.
            Form = response[26];
            TdsFactor = ModbusUtility.GetSingle(response[28], response[27]);
            CondSolution = ModbusUtility.GetUInt32(response[30], response[29]);
            UserDefineCond = ModbusUtility.GetUInt32(response[32], response[31]);

            CondEndingPointLimit = ModbusUtility.GetSingle(response[34], response[33]);
            CondEndingPointAbsLimit = ModbusUtility.GetSingle(response[36], response[35]);
            CondEndingPointLimitSolution = response[37];
            CondEndingPointAbsLimitSolution = response[38];
            EnableBits = response[39];
            Rsv = response[40];

            // Only codes 2 and 3 get their own label; 0, 1 and every other value fall back to
            // "Conductivity".
            if (Form == 2)
            {
                SForm = "TDS";
            }
            else if (Form == 3)
            {
                SForm = "Resistance";
            }
            else
            {
                SForm = "Conductivity";
            }
        }

    }

    /// <summary>
    /// Three four-element float arrays, each float spanning two registers, make 3 × 4 × 2 = 24
    /// registers, the count GetLength reports and Parse checks.
    /// </summary>
    public class SP600ConductivityParameter2
    {
        public float[] Rs = new float[4];
        public float[] Rp = new float[4];
        public float[] VolCompFactor = new float[4];

        public void Parse(ushort[] response)
        {
            if (response.Length < GetLength())
            {
                return;
            }

            // Element k of each array sits at registers base+2k and base+2k+1, with bases 0, 8 and
            // 16 for Rs, Rp and VolCompFactor; Rs[3] is therefore at 6-7.
            Rs[0] = ModbusUtility.GetSingle(response[1], response[0]);
            Rs[1] = ModbusUtility.GetSingle(response[3], response[2]);
            Rs[2] = ModbusUtility.GetSingle(response[5], response[4]);
            Rs[3] = ModbusUtility.GetSingle(response[7], response[6]);
            
            Rp[0] = ModbusUtility.GetSingle(response[9], response[8]);
            Rp[1] = ModbusUtility.GetSingle(response[11], response[10]);
            Rp[2] = ModbusUtility.GetSingle(response[13], response[12]);
            Rp[3] = ModbusUtility.GetSingle(response[15], response[14]);

            VolCompFactor[0] = ModbusUtility.GetSingle(response[17], response[16]);
            VolCompFactor[1] = ModbusUtility.GetSingle(response[19], response[18]);
            VolCompFactor[2] = ModbusUtility.GetSingle(response[21], response[20]);
            VolCompFactor[3] = ModbusUtility.GetSingle(response[23], response[22]);
        }

        public static ushort GetLength()
        {
            return 24;
        }
    }
}
