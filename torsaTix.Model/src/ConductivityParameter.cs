using Modbus.Utility;
namespace torsaTix.Model
{

    //conductivity unit
    public class ConductivityUnit
    {
        /// <summary>
        /// Pairs the unit form code with its TDS factor; Form uses the same codes as the parameter
        /// classes below.
        /// </summary>
        public ushort Form;
        public float TdsFactor;
    }

    ///<summary>
    ///SP700 conductivity parameter
    ///</summary>
    public class SP700ConductivityParameter
    {
        /// <summary>
        /// Needs 41 registers: 13 floats in 0..25, Form at 26, TdsFactor at 27..28, two uint32
        /// values at 29..32, two limit floats at 33..36, two solution words at 37..38, and reserved
        /// at 39..40. A shorter block leaves all fields unchanged.
        /// </summary>
        public void Parse(ushort[] response)
        {
            if (response.Length < 41)
                return;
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
            Form = response[26];
            TdsFactor = ModbusUtility.GetSingle(response[28], response[27]);
            // GetUInt32 also takes the high word first, so register 30 is the high half.
            CondSolution = ModbusUtility.GetUInt32(response[30], response[29]);
            UserDefineCond = ModbusUtility.GetUInt32(response[32], response[31]);
            CondEndingPointLimit = ModbusUtility.GetSingle(response[34], response[33]);
            CondEndingPointAbsLimit = ModbusUtility.GetSingle(response[36], response[35]);
            CondEndingPointLimitSolution = (ushort)response[37];
            CondEndingPointAbsLimitSolution = (ushort)response[38];
            // The 2 reserved registers give 4 bytes, which fill the 4-byte Rsv array exactly.
            byte[] bytes = ModbusUtility.GetAsciiBytes(response, 39, 2);
            for (int i = 0; i < bytes.Length; i++)
            {
                Rsv[i] = bytes[i];
            }
            // Form 2 is TDS and 3 is Resistance. Any other value, including 0 and 1, shows as
            // Conductivity.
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

        public float[] Rg = new float[4];
        public float[] SampleRX = new float[4];
        public float TempCp;
        public float CondK;
        public float Intercept;
        public float PowFactor;
        public float Rmeasure;
        public byte[] Rsv = new byte[4];
        public ushort Form;

        /// <summary>
        /// the conductivity format string
        /// </summary>
        public string SForm;
        public float TdsFactor;

        /// <summary>
        /// active conductivity solution 2/4/10 mS/cm
        /// </summary>
        public uint CondSolution;

        /// <summary>
        /// only for display
        /// </summary>
        public uint UserDefineCond;


        /// <summary>
        /// conductivity endingpoint prompt limit,if value-target<limit then the endingpoint arrived
        /// </summary>
        public float CondEndingPointLimit;


        /// <summary>
        /// conductivity endingpoint prompt absolute limit,if value-target< absoulte limit then the endingpoint arrived
        /// </summary>
        public float CondEndingPointAbsLimit;

        /// <summary>
        /// conductivity endingpoint prompt limitsolution
        /// </summary>
        public ushort CondEndingPointLimitSolution;


        /// <summary>
        /// conductivity endingpoint prompt absolute limit solution
        /// </summary>
        public ushort CondEndingPointAbsLimitSolution;
    }

    ///<summary>
    ///SP710 conductivity parameter
    ///</summary>
    public class SP710ConductivityParameter
    {
        public float[] Rg = new float[4];
        public float[] SampleRX = new float[4];

        // Temperature coefficient of salt solutions (NaCl at 2%, 4% and 10%)
        public float TempCp;
        public float CondK;
        public float Intercept; // Zero offset for conductivity measurements. 
        public float PowFactor; // Factor in exponential for conductivity conversion.
        public float Rmeasure; // Measured resistance of conductivity.
        public ushort Form; // Conductivity units: conductivity/TDS/resistance. 
        /// <summary>
        /// conductivity format string
        /// </summary>
        public string SForm;
        public float TdsFactor;

        /// <summary>
        /// active conductivity solution 2/4/10 mS/cm
        /// </summary>
        public uint CondSolution; // which Conductivity solution is in use.

        /// <summary>
        /// only for display
        /// </summary>
        public uint UserDefineCond;

        /// <summary>
        /// conductivity endingpoint prompt limit,if value-target<limit then the endingpoint arrived
        /// </summary>
        public float CondEndingPointLimit;

        /// <summary>
        /// conductivity endingpoint prompt absolute limit,if value-target< absoulte limit then the endingpoint arrived
        /// </summary>
        public float CondEndingPointAbsLimit;

        /// <summary>
        /// conductivity endingpoint prompt limitsolution
        /// </summary>
        public ushort CondEndingPointLimitSolution;


        /// <summary>
        /// conductivity endingpoint prompt absolute limit solution
        /// </summary>
        public ushort CondEndingPointAbsLimitSolution;

        // enable of TDS , Ref_tmep, compensate
        public ushort EnableBits; // for 380p
        /// <summary>
        /// Reserved word at register 40. This map uses register 39 for EnableBits, where the SP700
        /// map reads raw reserved bytes.
        /// </summary>
        public ushort Rsv;        
        
        /// <summary>
        /// Same 41-register layout as the SP700 conductivity map up to register 38. Registers 39
        /// and 40 are read as separate words.
        /// </summary>
        public void Parse(ushort[] response)
        {
            if (response.Length < 41)
                return;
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
            Form = response[26];
            TdsFactor = ModbusUtility.GetSingle(response[28], response[27]);
            CondSolution = ModbusUtility.GetUInt32(response[30], response[29]);
            UserDefineCond = ModbusUtility.GetUInt32(response[32], response[31]);
            CondEndingPointLimit = ModbusUtility.GetSingle(response[34], response[33]);
            CondEndingPointAbsLimit = ModbusUtility.GetSingle(response[36], response[35]);
            CondEndingPointLimitSolution = (ushort)response[37];
            CondEndingPointAbsLimitSolution = (ushort)response[38];
            EnableBits = response[39];
            Rsv = response[40];
            // Codes other than 2 and 3 fall back to Conductivity.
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
}
