using System;
using Modbus.Utility;

namespace torsaTix.Model
{
    ///<summary>
    ///SP380P PP Parameter
    ///</summary>
    public class SP380P_PPPara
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
        public ushort t365dDI;

        /// <summary>
        /// S365RR Digital Input
        /// </summary>
        public ushort s365dDI;

        /// <summary>
        /// s410RR Digital Input
        /// </summary>
        public ushort s410dDI;

        /// <summary>
        /// s470RR Digital Input
        /// </summary>
        public ushort s470dDI;

        /// <summary>
        /// T365 color chamber emission
        /// </summary>
        public ushort cT365;

        /// <summary>
        /// S365 color chamber emission
        /// </summary>
        public ushort cS365;

        /// <summary>
        /// S410 color chamber emission
        /// </summary>
        public ushort cS410;

        /// <summary>
        /// 470FF FUSION emission
        /// </summary>
        public ushort cS470;

        /// <summary>
        /// pga gain for T365PP
        /// </summary>
        public ushort T365PGA;

        /// <summary>
        /// pga gain for S365RR
        /// </summary>
        public ushort S365PGA;

        /// <summary>
        /// pga gain for S410RR
        /// </summary>
        public ushort S410PGA;

        /// <summary>
        /// pga gain for S470RR
        /// </summary>
        public ushort S470PGA;

        /// <summary>
        /// the concentration of the solution to use in calibration 
        /// </summary>
        public float Solution;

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
        public string sName;

        /// <summary>
        /// LINEARITY PARAMETER 
        /// </summary>
        public float Factor;

        /// <summary>
        /// calibration result 0:Success, 1:below average slopevalue,2:above average slope value,3:DI and solution too close
        /// </summary>
        public ushort CalibResult;

        /// <summary>
        /// calibration info string
        /// </summary>

        public string CalInfo;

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
        /// s410d-Laser WARM-UP intensity (defaults ==100 20 s CL)
     /// Parameters;.
      ///WidthValue: Positive 16 bits Input 
          ///StartTime: Positive short 16-bit Input..
        /// </summary>
        public ushort s410d;

        /// <summary>
        /// s470d-Laser WARM-UP intensity(defaults - 1001208 CL)
        /// Parameters: 
/// WidthValue: Positive short 16-bit Input
/// StartTime: Positive short 16-bit Input"
        /// </summary>
        public ushort s470d;

        /// <summary>
        /// activatinng original scmp record(corresponds to last 8 calibrations)
        /// </summary>
        public float[] originScmp = new float[8];

        /// <summary>
        /// activatinng SCMP0 index value record(corresponds to last 8 calibrations)
        /// </summary>
        public float[] gainIndexV = new float[8];

        /// <summary>
        /// Returns false and changes nothing when the block is shorter than 76 registers. Floats
        /// take 2 registers each, with the low word at the lower address.
        /// </summary>
        public bool Parse(ushort[] response)
        {
            if (response.Length < GetRegLength())
                return false;
            f1 = ModbusUtility.GetSingle(response[1], response[0]);
            t1 = ModbusUtility.GetSingle(response[3], response[2]);
            t2 = ModbusUtility.GetSingle(response[5], response[4]);
            t365dDI = response[6];
            s365dDI = response[7];
            s410dDI = response[8];
            s470dDI = response[9];
            cT365 = response[10];
            cS365 = response[11];
            cS410 = response[12];
            cS470 = response[13];
            T365PGA = response[14];
            S365PGA = response[15];
            S410PGA = response[16];
            S470PGA = response[17];
            Solution = ModbusUtility.GetSingle(response[19], response[18]);
            MinRange = ModbusUtility.GetSingle(response[21], response[20]);
            MaxRange = ModbusUtility.GetSingle(response[23], response[22]);
            ColorThreshold = ModbusUtility.GetSingle(response[25], response[24]);
            TurbThreshold = ModbusUtility.GetSingle(response[27], response[26]);
            // 8 registers hold the 16 name characters, 2 per register, filling registers 28..35.
            byte[] bytes = ModbusUtility.GetAsciiBytes(response, 28, 8);
            for (int i = 0; i < bytes.Length; i++)
            {
                Name[i] = (char)bytes[i];
            }
            sName = ModbusUtility.ConvertCharToString(Name);
            Factor = ModbusUtility.GetSingle(response[37], response[36]);
            CalibResult = response[38];
            // Result codes outside 0..4 leave CalInfo unchanged from any earlier Parse.
            if (CalibResult == 1)
            {
                CalInfo = "Below average slope value";
            }
            else if (CalibResult == 2)
            {
                CalInfo = "Above average slope value";
            }
            else if (CalibResult == 3)
            {
                CalInfo = "DI and solution too close";
            }
            else if (CalibResult == 4)
            {
                CalInfo = "Internal Parameter warning";
            }
            else if (CalibResult == 0)
            {
                CalInfo = "Success";
            }
            S365SwitchGate = response[39];
            t365d = response[40];
            s365d = response[41];
            s410d = response[42];
            s470d = response[43];
            for (int i = 0; i < originScmp.Length; ++i)
            {
                // Registers 44..59 hold 8 floats; the second array follows at 60..75, which ends
                // the 76-register block.
                originScmp[i] = ModbusUtility.GetSingle(response[45 + i * 2], response[44 + i * 2]);
            }
            for (int i = 0; i < gainIndexV.Length; ++i)
            {
                gainIndexV[i] = ModbusUtility.GetSingle(response[61 + i * 2], response[60 + i * 2]);
            }
            return true;
        }

        /// <summary>
        /// Writes the same 76-register layout that Parse reads.
        /// </summary>
        public ushort[] BackParse()
        {
            ushort[] response = new ushort[GetRegLength()];
            byte[] tmpB = BitConverter.GetBytes(f1);
            response[0] = (ushort)((tmpB[1] << 8) | tmpB[0]);
            response[1] = (ushort)((tmpB[3] << 8) | tmpB[2]);
            tmpB = BitConverter.GetBytes(t1);
            response[2] = (ushort)((tmpB[1] << 8) | tmpB[0]);
            response[3] = (ushort)((tmpB[3] << 8) | tmpB[2]);
            tmpB = BitConverter.GetBytes(t2);
            response[4] = (ushort)((tmpB[1] << 8) | tmpB[0]);
            response[5] = (ushort)((tmpB[3] << 8) | tmpB[2]);
            response[6] = t365dDI;
            response[7] = s365dDI;
            response[8] = s410dDI;
            response[9] = s470dDI;
            response[10] = cT365;
            response[11] = cS365;
            response[12] = cS410;
            response[13] = cS470;
            response[14] = T365PGA;
            response[15] = S365PGA;
            response[16] = S410PGA;
            response[17] = S470PGA;
            tmpB = BitConverter.GetBytes(Solution);
            response[18] = (ushort)((tmpB[1] << 8) | tmpB[0]);
            response[19] = (ushort)((tmpB[3] << 8) | tmpB[2]);
            tmpB = BitConverter.GetBytes(MinRange);
            response[20] = (ushort)((tmpB[1] << 8) | tmpB[0]);
            response[21] = (ushort)((tmpB[3] << 8) | tmpB[2]);
            tmpB = BitConverter.GetBytes(MaxRange);
            response[22] = (ushort)((tmpB[1] << 8) | tmpB[0]);
            response[23] = (ushort)((tmpB[3] << 8) | tmpB[2]);
            tmpB = BitConverter.GetBytes(ColorThreshold);
            response[24] = (ushort)((tmpB[1] << 8) | tmpB[0]);
            response[25] = (ushort)((tmpB[3] << 8) | tmpB[2]);
            tmpB = BitConverter.GetBytes(TurbThreshold);
            response[26] = (ushort)((tmpB[1] << 8) | tmpB[0]);
            response[27] = (ushort)((tmpB[3] << 8) | tmpB[2]);
            int length = Name.Length;
            // Name is rebuilt from sName before packing, so edits must go to sName; direct changes
            // to Name are overwritten. The length stays 16, so the loop fills registers 28..35.
            Name = ModbusUtility.ConvertStringToChar(sName, length);
            for (int i = 0; i < length; i += 2)
            {
                response[28 + (i / 2)] = (ushort)((Name[i + 1] << 8) | Name[i]);
            }
            tmpB = BitConverter.GetBytes(Factor);
            response[36] = (ushort)((tmpB[1] << 8) | tmpB[0]);
            response[37] = (ushort)((tmpB[3] << 8) | tmpB[2]);
            response[38] = CalibResult;
            response[39] = S365SwitchGate;
            response[40] = t365d;
            response[41] = s365d;
            response[42] = s410d;
            response[43] = s470d;
            for (int i = 0; i < originScmp.Length; ++i)
            {
                tmpB = BitConverter.GetBytes(originScmp[i]);
                response[44 + (i * 2)] = (ushort)((tmpB[1] << 8) | tmpB[0]);
                response[45 + (i * 2)] = (ushort)((tmpB[3] << 8) | tmpB[2]);
            }
            for (int i = 0; i < gainIndexV.Length; ++i)
            {
                tmpB = BitConverter.GetBytes(gainIndexV[i]);
                response[60 + (i * 2)] = (ushort)((tmpB[1] << 8) | tmpB[0]);
                response[61 + (i * 2)] = (ushort)((tmpB[3] << 8) | tmpB[2]);
            }
            return response;
        }
        
        /// <summary>
        /// 6 float registers + 12 single registers + 10 float registers + 8 name + 2 Factor + 6
        /// single registers + 32 history registers = 76.
        /// </summary>
        public static ushort GetRegLength()
        {
            return 76;
        }
    }
}
