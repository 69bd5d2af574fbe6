using System;
using Modbus.Utility;
namespace torsaTix.Model
{
    //SP700 Ptsa Parameter

    public class SP700PtsaParameter
    {
        /// <summary>
        /// LINEARITY PARAMETER   y=f1*x
        /// </summary>
        public float f1;

        /// <summary>
        /// TEMPERATURE COEFFICIENT 
        /// </summary>
        public float t1;

        /// <summary>
        /// TEMPERATURE COEFFICIENT 2
        /// </summary>
        public float t2;

        /// <summary>
        /// T365PP Digital Input
        /// </summary>
        public ushort t365Di;

        /// <summary>
        /// s365Di Digital Input
        /// </summary>
        public ushort s365Di;

        /// <summary>
        /// T420RR Digital Input
        /// </summary>
        public ushort t420Di;

        /// <summary>
        /// S420Di Digital Input
        /// </summary>
        public ushort s420Di;

        /// <summary>
        /// T365 color chamber emission
        /// </summary>
        public ushort cT365;

        /// <summary>
        /// S365 color chamber emission
        /// </summary>
        public ushort cS365;

        /// <summary>
        /// T420 color chamber emission
        /// </summary>
        public ushort cT420;

        /// <summary>
        /// S420 color chamber emission
        /// </summary>
        public ushort cS420;

        /// <summary>
        /// the concentration of the solution to use in calibration 
        /// </summary>
        public ushort Solution;

        /// <summary>
        /// minimum chemical concentration valid for this calibration
        /// </summary>
        public float MinRange;

        /// <summary>
        /// maximum chemical concentration valide for this calibration
        /// </summary>
        public float MaxRange;

        /// <summary>
        /// color is valid if it is above this threshold  
        /// </summary>
        public float ColorThreshold;

        /// <summary>
        /// turbidity is valid if it is above this threshold 
        /// </summary>
        public float TurbThreshold;

        /// <summary>
        /// calibrated chemical name
        /// </summary>
        public char[] Name = new char[16];

        /// <summary>
        /// calibrated chemical name string
        /// </summary>
        public string SName;

        /// <summary>
        /// Read from registers 31..32, in the same slot where the SP380P map keeps Factor, but
        /// placed 5 registers lower.
        /// </summary>
        public float Ratio;

        /// <summary>
        /// calibration result 0:Success, 1:below average slopevalue,2:above average slope value,3:DI and solution too close
        /// </summary>
        public ushort CalResult;

        /// <summary>
        /// calibration info string
        /// </summary>

        public string PtsaCalInfo;

        /// <summary>
        /// The switching point between short and long path for S365RR sensor.
        /// </summary>
        public ushort S365SwitchGate;

        /// <summary>
        /// T365d-Laser WARM-UP intensity(defaults — 100 20 s CL)
        /// /// Parameters: 
        /// WidthValue: Positive short 16-bit Input 
        /// StartTime: Positive short 16-bit Input
        /// </summary>
        public ushort t365d;

        /// <summary>
        /// s365d-Laser WARM-UP intensity(defaults -- 100 20 s CL)
        /// Parameters: 
        /// WidthValue: Positive short 16-bit lnput 
        /// StartTime: Positive short 16-bit Input
        /// </summary>
        public ushort s365d;

        /// <summary>
        /// t420d-Laser WARM-UP intensity (defaults ==100 20 s CL)
        ///Parameters;.
        ///WidthValue: Positive 16 bits Input 
        ///StartTime: Positive short 16-bit Input..
        /// </summary>
        public ushort t420d;

        /// <summary>
        /// s420d-Laser WARM-UP intensity(defaults - 1001208 CL)
        /// Parameters: 
        /// WidthValue: Positive short 16-bit Input
        /// StartTime: Positive short 16-bit Input"
        /// </summary>

        public ushort s420d;

        /// <summary>
        /// s365 sensor Laser power loss. Negative
        /// </summary>
        public float s365dOff;

        /// <summary>
        /// Registers 39-40 as the SP700 master writes them: s365dOff, low word first.
        /// </summary>
        public ushort[] Rsv
        {
            get
            {
                var b = BitConverter.GetBytes(s365dOff);
                return new ushort[] { (ushort)((b[1] << 8) | b[0]), (ushort)((b[3] << 8) | b[2]) };
            }
        }

        /// <summary>
        /// The layout is 41 registers. Solution is a single register here, not a float, so every
        /// later field sits one register lower than in the SP380P map. A short block returns
        /// without changes.
        /// </summary>
        public void Parse(ushort[] response)
        {
            if (response.Length < GetLength())
                return;
            f1 = ModbusUtility.GetSingle(response[1], response[0]);
            t1 = ModbusUtility.GetSingle(response[3], response[2]);
            t2 = ModbusUtility.GetSingle(response[5], response[4]);
            t365Di = response[6];
            s365Di = response[7];
            t420Di = response[8];
            s420Di = response[9];
            cT365 = response[10];
            cS365 = response[11];
            cT420 = response[12];
            cS420 = response[13];
            Solution = response[14];
            MinRange = ModbusUtility.GetSingle(response[16], response[15]);
            MaxRange = ModbusUtility.GetSingle(response[18], response[17]);
            ColorThreshold = ModbusUtility.GetSingle(response[20], response[19]);
            TurbThreshold = ModbusUtility.GetSingle(response[22], response[21]);
            // The loop indexes by Name.Length, 16, which matches the 16 bytes that 8 registers
            // give. Resizing Name needs a matching change to the register count.
            byte[] bytes = ModbusUtility.GetAsciiBytes(response, 23, 8);
            for (int i = 0; i < Name.Length; i++)
            {
                Name[i] = (char)bytes[i];
            }
            SName = ModbusUtility.ConvertCharToString(Name);
            Ratio = ModbusUtility.GetSingle(response[32], response[31]);

            CalResult = response[33];
            S365SwitchGate = response[34];
            t365d = response[35];
            s365d = response[36];
            t420d = response[37];
            s420d = response[38];
            // s365dOff is the last field, at registers 39..40, which sets the total length to 41.
            s365dOff = ModbusUtility.GetSingle(response[40], response[39]);

            // Codes outside 0..4 leave PtsaCalInfo as it was.
            if (CalResult == 1)
            {
                PtsaCalInfo = "Below average slope value";
            }
            else if (CalResult == 2)
            {
                PtsaCalInfo = "Above average slope value";
            }
            else if (CalResult == 3)
            {
                PtsaCalInfo = "DI and solution too close";
            }
            else if (CalResult == 4)
            {
                PtsaCalInfo = "Internal Parameter warning";
            }
            else if (CalResult == 0)
            {
                PtsaCalInfo = "Success";
            }
        }

        /// <summary>
        /// Writes the Name array directly, unlike the SP380P map, so changing SName alone does not
        /// affect the output. Name must keep an even length of at least 16.
        /// </summary>
        public ushort[] BackParse()
        {
            ushort[] response = new ushort[GetLength()];
            byte[] tmpB = BitConverter.GetBytes(f1);
            response[0] = (ushort)((tmpB[1] << 8) | tmpB[0]);
            response[1] = (ushort)((tmpB[3] << 8) | tmpB[2]);
            tmpB = BitConverter.GetBytes(t1);
            response[2] = (ushort)((tmpB[1] << 8) | tmpB[0]);
            response[3] = (ushort)((tmpB[3] << 8) | tmpB[2]);
            tmpB = BitConverter.GetBytes(t2);
            response[4] = (ushort)((tmpB[1] << 8) | tmpB[0]);
            response[5] = (ushort)((tmpB[3] << 8) | tmpB[2]);
            response[6] = t365Di;
            response[7] = s365Di;
            response[8] = t420Di;
            response[9] = s420Di;
            response[10] = cT365;
            response[11] = cS365;
            response[12] = cT420;
            response[13] = cS420;
            response[14] = Solution;
            tmpB = BitConverter.GetBytes(MinRange);
            response[15] = (ushort)((tmpB[1] << 8) | tmpB[0]);
            response[16] = (ushort)((tmpB[3] << 8) | tmpB[2]);
            tmpB = BitConverter.GetBytes(MaxRange);
            response[17] = (ushort)((tmpB[1] << 8) | tmpB[0]);
            response[18] = (ushort)((tmpB[3] << 8) | tmpB[2]);
            tmpB = BitConverter.GetBytes(ColorThreshold);
            response[19] = (ushort)((tmpB[1] << 8) | tmpB[0]);
            response[20] = (ushort)((tmpB[3] << 8) | tmpB[2]);
            tmpB = BitConverter.GetBytes(TurbThreshold);
            response[21] = (ushort)((tmpB[1] << 8) | tmpB[0]);
            response[22] = (ushort)((tmpB[3] << 8) | tmpB[2]);
            for (int i = 0; i < Name.Length / 2; i++)
            {
                response[23 + i] = (ushort)((Name[i * 2 + 1] << 8) | Name[i * 2]);
            }
            tmpB = BitConverter.GetBytes(Ratio);
            response[31] = (ushort)((tmpB[1] << 8) | tmpB[0]);
            response[32] = (ushort)((tmpB[3] << 8) | tmpB[2]);
            response[33] = CalResult;
            response[34] = S365SwitchGate;
            response[35] = t365d;
            response[36] = s365d;
            response[37] = t420d;
            response[38] = s420d;
            tmpB = BitConverter.GetBytes(s365dOff);
            response[39] = (ushort)((tmpB[1] << 8) | tmpB[0]);
            response[40] = (ushort)((tmpB[3] << 8) | tmpB[2]);
            return response;
        }

        /// <summary>
        /// 3 floats (6) + 8 single registers + Solution (1) + 4 floats (8) + name (8) + Ratio (2) +
        /// 6 single registers + s365dOff (2) = 41.
        /// </summary>
        public static ushort GetLength()
        {
            return 41;
        }
    }

    //SP710 Ptsa Parameter
    
    
    public class SP710PtsaParameter
    {
        /// <summary>
        /// LINEARITY PARAMETER   y=f1*x
        /// </summary>
        public float f1;

        /// <summary>
        /// TEMPERATURE COEFFICIENT 
        /// </summary>
        public float t1;

        /// <summary>
        /// TEMPERATURE COEFFICIENT 2
        /// </summary>
        public float t2;

        /// <summary>
        /// T365PP Digital Input
        /// </summary>
        public ushort t365Di;

        /// <summary>
        /// s365Di Digital Input
        /// </summary>
        public ushort s365Di;

        /// <summary>
        /// T420RR Digital Input
        /// </summary>
        public ushort t420Di;

        /// <summary>
        /// S420Di Digital Input
        /// </summary>
        public ushort s420Di;

        /// <summary>
        /// T365 color chamber emission
        /// </summary>
        public ushort cT365;

        /// <summary>
        /// S365 color chamber emission
        /// </summary>
        public ushort cS365;

        /// <summary>
        /// T420 color chamber emission
        /// </summary>
        public ushort cT420;

        /// <summary>
        /// S420 color chamber emission
        /// </summary>
        public ushort cS420;

        /// <summary>
        /// the concentration of the solution to use in calibration 
        /// </summary>
        public ushort Solution;

        /// <summary>
        /// minimum chemical concentration valid for this calibration
        /// </summary>
        public float MinRange;

        /// <summary>
        /// maximum chemical concentration valide for this calibration
        /// </summary>
        public float MaxRange;

        /// <summary>
        /// color is valid if it is above this threshold  
        /// </summary>
        public float ColorThreshold;

        /// <summary>
        /// turbidity is valid if it is above this threshold 
        /// </summary>
        public float TurbThreshold;

        /// <summary>
        /// calibrated chemical name
        /// </summary>
        public char[] Name = new char[16];

        /// <summary>
        /// calibrated chemical name string
        /// </summary>
        public string SName;

        public float Ratio;

        /// <summary>
        /// calibration result 0:Success, 1:below average slopevalue,2:above average slope value,3:DI and solution too close
        /// </summary>
        public ushort CalResult;

        /// <summary>
        /// calibration info string
        /// </summary>

        public string PtsaCalInfo;

        /// <summary>
        /// The switching point between short and long path for S365RR sensor.
        /// </summary>
        public ushort S365SwitchGate;

        /// <summary>
        /// T365d-Laser WARM-UP intensity(defaults — 100 20 s CL)
        /// /// Parameters: 
        /// WidthValue: Positive short 16-bit Input 
        /// StartTime: Positive short 16-bit Input
        /// </summary>
        public ushort t365d;

        /// <summary>
        /// s365d-Laser WARM-UP intensity(defaults -- 100 20 s CL)
        /// Parameters: 
        /// WidthValue: Positive short 16-bit lnput 
        /// StartTime: Positive short 16-bit Input
        /// </summary>
        public ushort s365d;

        /// <summary>
        /// t420d-Laser WARM-UP intensity (defaults ==100 20 s CL)
        ///Parameters;.
        ///WidthValue: Positive 16 bits Input 
        ///StartTime: Positive short 16-bit Input..
        /// </summary>
        public ushort t420d;

        /// <summary>
        /// s420d-Laser WARM-UP intensity(defaults - 1001208 CL)
        /// Parameters: 
        /// WidthValue: Positive short 16-bit Input
        /// StartTime: Positive short 16-bit Input"
        /// </summary>

        public ushort s420d;

        /// <summary>
        /// s365 sensor Laser power loss. Negative
        /// </summary>
        public float s365dOff;

        /// <summary>
        /// Same 41-register layout as SP700PtsaParameter. Keep the two maps in step when either
        /// changes.
        /// </summary>
        // Registers 39 and 40 as SP700ModbusRtuMaster.SP710SetPtsaParameter writes them.
        public ushort GateHys;
        public ushort[] Rsv = new ushort[1];

        public void Parse(ushort[] response)
        {
            if (response.Length < GetLength())
                return;
            f1 = ModbusUtility.GetSingle(response[1], response[0]);
            t1 = ModbusUtility.GetSingle(response[3], response[2]);
            t2 = ModbusUtility.GetSingle(response[5], response[4]);
            t365Di = response[6];
            s365Di = response[7];
            t420Di = response[8];
            s420Di = response[9];
            cT365 = response[10];
            cS365 = response[11];
            cT420 = response[12];
            cS420 = response[13];
            Solution = response[14];
            MinRange = ModbusUtility.GetSingle(response[16], response[15]);
            MaxRange = ModbusUtility.GetSingle(response[18], response[17]);
            ColorThreshold = ModbusUtility.GetSingle(response[20], response[19]);
            TurbThreshold = ModbusUtility.GetSingle(response[22], response[21]);
            // 16 name bytes from registers 23..30.
            byte[] bytes = ModbusUtility.GetAsciiBytes(response, 23, 8);
            for (int i = 0; i < Name.Length; i++)
            {
                Name[i] = (char)bytes[i];
            }
            SName = ModbusUtility.ConvertCharToString(Name);
            Ratio = ModbusUtility.GetSingle(response[32], response[31]);

            CalResult = response[33];
            S365SwitchGate = response[34];
            t365d = response[35];
            s365d = response[36];
            t420d = response[37];
            s420d = response[38];
            s365dOff = ModbusUtility.GetSingle(response[40], response[39]);
            GateHys = response[39];
            Rsv[0] = response[40];

            // Codes outside 0..4 leave PtsaCalInfo as it was.
            if (CalResult == 1)
            {
                PtsaCalInfo = "Below average slope value";
            }
            else if (CalResult == 2)
            {
                PtsaCalInfo = "Above average slope value";
            }
            else if (CalResult == 3)
            {
                PtsaCalInfo = "DI and solution too close";
            }
            else if (CalResult == 4)
            {
                PtsaCalInfo = "Internal Parameter warning";
            }
            else if (CalResult == 0)
            {
                PtsaCalInfo = "Success";
            }
        }

        /// <summary>
        /// Mirrors Parse. Name must keep at least 16 characters to fill registers 23..30.
        /// </summary>
        public ushort[] BackParse()
        {
            ushort[] response = new ushort[GetLength()];
            byte[] tmpB = BitConverter.GetBytes(f1);
            response[0] = (ushort)((tmpB[1] << 8) | tmpB[0]);
            response[1] = (ushort)((tmpB[3] << 8) | tmpB[2]);
            tmpB = BitConverter.GetBytes(t1);
            response[2] = (ushort)((tmpB[1] << 8) | tmpB[0]);
            response[3] = (ushort)((tmpB[3] << 8) | tmpB[2]);
            tmpB = BitConverter.GetBytes(t2);
            response[4] = (ushort)((tmpB[1] << 8) | tmpB[0]);
            response[5] = (ushort)((tmpB[3] << 8) | tmpB[2]);
            response[6] = t365Di;
            response[7] = s365Di;
            response[8] = t420Di;
            response[9] = s420Di;
            response[10] = cT365;
            response[11] = cS365;
            response[12] = cT420;
            response[13] = cS420;
            response[14] = Solution;
            tmpB = BitConverter.GetBytes(MinRange);
            response[15] = (ushort)((tmpB[1] << 8) | tmpB[0]);
            response[16] = (ushort)((tmpB[3] << 8) | tmpB[2]);
            tmpB = BitConverter.GetBytes(MaxRange);
            response[17] = (ushort)((tmpB[1] << 8) | tmpB[0]);
            response[18] = (ushort)((tmpB[3] << 8) | tmpB[2]);
            tmpB = BitConverter.GetBytes(ColorThreshold);
            response[19] = (ushort)((tmpB[1] << 8) | tmpB[0]);
            response[20] = (ushort)((tmpB[3] << 8) | tmpB[2]);
            tmpB = BitConverter.GetBytes(TurbThreshold);
            response[21] = (ushort)((tmpB[1] << 8) | tmpB[0]);
            response[22] = (ushort)((tmpB[3] << 8) | tmpB[2]);
            for (int i = 0; i < Name.Length / 2; i++)
            {
                response[23 + i] = (ushort)((Name[i * 2 + 1] << 8) | Name[i * 2]);
            }
            tmpB = BitConverter.GetBytes(Ratio);
            response[31] = (ushort)((tmpB[1] << 8) | tmpB[0]);
            response[32] = (ushort)((tmpB[3] << 8) | tmpB[2]);
            response[33] = CalResult;
            response[34] = S365SwitchGate;
            response[35] = t365d;
            response[36] = s365d;
            response[37] = t420d;
            response[38] = s420d;
            tmpB = BitConverter.GetBytes(s365dOff);
            response[39] = (ushort)((tmpB[1] << 8) | tmpB[0]);
            response[40] = (ushort)((tmpB[3] << 8) | tmpB[2]);
            return response;
        }

        /// <summary>
        /// Same count as the SP700 map: 41.
        /// </summary>
        public static ushort GetLength()
        {
            return 41;
        }
    }

    //SP710_PTSA_Para2_Begin

    public class SP710PtsaParameter2
    {
        /// <summary>
        /// activatinng original scmp record(corresponds to last 8 calibrations)
        /// </summary>
        public float[] originScmp = new float[8];

        /// <summary>
        /// activatinng SCMP0 index value record(corresponds to last 8 calibrations)
        /// </summary>
        public float[] gainIndexV = new float[8];

        public ushort ColorThreshold100;
        public ushort TurbThreshold100;

      

        /// <summary>
        /// The layout is 16 registers of originScmp, 16 registers of gainIndexV, then the two
        /// threshold words, 34 registers in all. A short block returns before the arrays are
        /// reallocated.
        /// </summary>
        public void Parse(ushort[] response)
        {
            if (response.Length < GetLength())
                return;

            int regIndex = 0;

            // Reallocated at 8 entries, so any array assigned from outside is replaced. This keeps
            // the register offsets fixed.
            originScmp = new float[8];
            for (int i = 0; i < originScmp.Length; ++i)
            {
                originScmp[i] = ModbusUtility.GetSingle(response[i * 2 + 1 + regIndex], response[2 * i + regIndex]);
            }

            // Moves past 8 floats * 2 registers = 16, so gainIndexV starts at register 16.
            regIndex += originScmp.Length * 2;

            gainIndexV = new float[8];
            for (int i = 0; i < gainIndexV.Length; ++i)
            {
                gainIndexV[i] = ModbusUtility.GetSingle(response[2 * i + 1 + regIndex], response[2 * i + regIndex]);
            }

            regIndex += gainIndexV.Length * 2;

            // The thresholds sit at registers 32 and 33.
            ColorThreshold100 = response[regIndex++];
            TurbThreshold100 = response[regIndex++];

           
        }

        /// <summary>
        /// Returns null if either array is null. An array longer than 8 would run past the
        /// 34-register buffer, and a shorter one would shift the thresholds.
        /// </summary>
        public ushort[] BackParse()
        {
            int regIndex = 0;

            ushort[] response = new ushort[GetLength()];
            if (originScmp == null) return null;
            for (int i = 0; i < originScmp.Length; ++i)
            {
                byte[] tmpB = BitConverter.GetBytes(originScmp[i]);
                response[regIndex] = (ushort)((tmpB[1] << 8) | tmpB[0]);
                response[1 + regIndex] = (ushort)((tmpB[3] << 8) | tmpB[2]);
                regIndex += 2;
            }
            if (gainIndexV == null) return null;
            for (int i = 0; i < gainIndexV.Length; ++i)
            {
                byte[] tmpB = BitConverter.GetBytes(gainIndexV[i]);
                response[regIndex] = (ushort)((tmpB[1] << 8) | tmpB[0]);
                response[1 + regIndex] = (ushort)((tmpB[3] << 8) | tmpB[2]);
                regIndex += 2;
            }

            response[regIndex++] = ColorThreshold100;
            response[regIndex++] = TurbThreshold100;

            return response;
        }

        public static ushort GetLength()
        {
            // 2 arrays * 8 floats * 2 registers + 2 thresholds = 34.
            return 2 * 8 * 2 + 2;
        }
    }

    //SP710_PTSA_Para2_Ending    
}
