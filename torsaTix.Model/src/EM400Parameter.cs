/*
 * Decodes blocks of 16-bit Modbus holding registers into parameter objects for several instrument
 * models, and encodes one kind of record back into registers. Each class has a Parse method that
 * reads fixed register offsets from a ushort array, and a static GetRegLength that gives how many
 * registers that layout needs. Parse returns without changing anything when the array is shorter
 * than that length. Floats span two registers, low word first, and are joined with
 * ModbusUtility.GetSingle(high, low). The larger records build their sections by copying a slice
 * of registers into a new array and passing it to a smaller class's Parse.
 */
using System;
using Modbus.Utility;

namespace torsaTix.Model
{
    /// <summary>
    /// Decodes a 20-register block into Ptsa: five floats in registers 0–9, then ten
    /// single-register values in registers 10–19.
    /// </summary>
    public class EM400PtsaParameter
    {
        /// <summary>
        /// Filled only by Parse; it keeps its earlier contents when Parse rejects a short array.
        /// </summary>
        public EM400PtsaParameter_T Ptsa;

        /// <summary>
        /// Reads each value at a fixed offset, so the array must start at the block's first
        /// register. Extra registers past index 19 are ignored.
        /// </summary>
        public void Parse(ushort[] response)
        {
            // A short array gives no error and no partial decode; the caller cannot tell from the
            // result that nothing changed.
            if (response.Length < GetRegLength())
            {
                return;
            }

            // The odd index goes in as the high word, so register 0 is the low half. For example,
            // response[0] = 0x0000 and response[1] = 0x3F80 give GetSingle(0x3F80, 0x0000) = 1.0f.
            Ptsa.f1 = ModbusUtility.GetSingle(response[1], response[0]);
            Ptsa.t1 = ModbusUtility.GetSingle(response[3], response[2]);
            Ptsa.t2 = ModbusUtility.GetSingle(response[5], response[4]);
            Ptsa.p1 = ModbusUtility.GetSingle(response[7], response[6]);
            Ptsa.p2 = ModbusUtility.GetSingle(response[9], response[8]);

            // These registers are stored as raw 16-bit values, with no scaling or conversion.
            Ptsa.t365Di = response[10];
            Ptsa.s365Di = response[11];
            Ptsa.t420Di = response[12];
            Ptsa.s420Di = response[13];

            Ptsa.avgNum = response[14];

            Ptsa.cT365 = response[15];
            Ptsa.cS365 = response[16];
            Ptsa.cT420 = response[17];
            Ptsa.cS420 = response[18];

            Ptsa.MaxValue = response[19];
        }

        /// <summary>
        /// Parse uses this as its minimum length, and callers use it to size the slice they pass
        /// in. Changing it without changing the offsets in Parse breaks that match.
        /// </summary>
        public static ushort GetRegLength()
        {
            return 20;
        }
    }

    /// <summary>
    /// Decodes 26 registers into thirteen floats, each taken from a low-word-first pair at offsets
    /// 0–25.
    /// </summary>
    public class SP400CondParameter
    {
        public SP400CondParameter_T Cond;

        public void Parse(ushort[] response)
        {
            if (response.Length < GetRegLength())
            {
                return;
            }

            // Each float's high word sits at the odd index just after its low word, as in every
            // other pair in this class.
            Cond.TempCp = ModbusUtility.GetSingle(response[1], response[0]);
            Cond.Rg1 = ModbusUtility.GetSingle(response[3], response[2]);
            Cond.Rg2 = ModbusUtility.GetSingle(response[5], response[4]);
            Cond.Rg3 = ModbusUtility.GetSingle(response[7], response[6]);
            Cond.Rg4 = ModbusUtility.GetSingle(response[9], response[8]);
            Cond.Cond_K = ModbusUtility.GetSingle(response[11], response[10]);
            Cond.SampleRX1 = ModbusUtility.GetSingle(response[13], response[12]);
            Cond.SampleRX2 = ModbusUtility.GetSingle(response[15], response[14]);
            Cond.SampleRX3 = ModbusUtility.GetSingle(response[17], response[16]);
            Cond.SampleRX4 = ModbusUtility.GetSingle(response[19], response[18]);
            Cond.Cond_B = ModbusUtility.GetSingle(response[21], response[20]);
            Cond.Rlead = ModbusUtility.GetSingle(response[23], response[22]);
            Cond.Intercept = ModbusUtility.GetSingle(response[25], response[24]);
        }

        public static ushort GetRegLength()
        {
            return 26;
        }
    }

    /// <summary>
    /// Decodes a 4-register block into two floats, temp_k from registers 0–1 and temp_b from
    /// registers 2–3.
    /// </summary>
    public class SP400TemperatureParameter
    {
        public SP400TempratureParameter_T Temperature;

        public void Parse(ushort[] response)
        {
            if (response.Length < GetRegLength())
            {
                return;
            }

            Temperature.temp_k = ModbusUtility.GetSingle(response[1], response[0]);
            Temperature.temp_b = ModbusUtility.GetSingle(response[3], response[2]);
        }

        public static ushort GetRegLength()
        {
            return 4;
        }
    }

    /// <summary>
    /// Decodes 16 registers: four Min/Max pairs from registers 0–7, then eight reserved registers
    /// from 8–15.
    /// </summary>
    public class SP400PtsaParameter2
    {
        public SP400PtsaParameter2_T Ptsa2;

        public void Parse(ushort[] response)
        {
            if (response.Length < GetRegLength())
            {
                return;
            }

            // New arrays are made on every successful Parse, so arrays from an earlier call are
            // not overwritten.
            Ptsa2.AutoCurrent = new MaxMin[4];
            Ptsa2.Rsv = new ushort[8];

            // Min and Max alternate. Entry i takes Min from register 2i and Max from register
            // 2i+1, so entry 3 reads registers 6 and 7.
            for (int i = 0; i < Ptsa2.AutoCurrent.Length; ++i)
            {
                Ptsa2.AutoCurrent[i].Min = response[i * 2 + 0];
                Ptsa2.AutoCurrent[i].Max = response[i * 2 + 1];
            }

            // The reserved registers are copied as they are, starting right after the last Min/Max
            // pair.
            for (int i = 0; i < Ptsa2.Rsv.Length; ++i)
            {
                Ptsa2.Rsv[i] = response[8 + i];
            }
        }

        public static ushort GetRegLength()
        {
            return 16;
        }
    }

    /// <summary>
    /// Decodes 12 registers: two floats in registers 0–3, a unit value in register 4 and seven
    /// reserved registers in 5–11.
    /// </summary>
    public class SP400TemperatureParameter2
    {
        public SP400TemperatureParameter2_T Temperature2;

        public void Parse(ushort[] response)
        {
            if (response.Length < GetRegLength())
            {
                return;
            }

            Temperature2.temp_R0 = ModbusUtility.GetSingle(response[1], response[0]);
            Temperature2.temp_RTDA = ModbusUtility.GetSingle(response[3], response[2]);
            // The unit is a single raw register, placed between the floats and the reserved area.
            Temperature2.unit = response[4];
            Temperature2.Rsv = new ushort[7];
            for (int i = 0; i < Temperature2.Rsv.Length; ++i)
            {
                Temperature2.Rsv[i] = response[5 + i];
            }
        }

        public static ushort GetRegLength()
        {
            return 12;
        }
    }

    /// <summary>
    /// Decodes 10 registers: one float nPow from registers 0–1, then eight reserved registers from
    /// 2–9.
    /// </summary>
    public class SP400CondParameter2
    {
        public SP400CondParameter2_T Cond2;

        public void Parse(ushort[] response)
        {
            if (response.Length < GetRegLength())
            {
                return;
            }

            Cond2.nPow = ModbusUtility.GetSingle(response[1], response[0]);
            Cond2.Rsv = new ushort[8];

            for (int i = 0; i < Cond2.Rsv.Length; ++i)
            {
                Cond2.Rsv[i] = response[2 + i];
            }
        }

        public static ushort GetRegLength()
        {
            return 10;
        }
    }


    /// <summary>
    /// Holds a full 104-register SP400 record. Parse splits it into sections and hands each one to
    /// the matching block class in this document.
    /// </summary>
    public class SP400Parameter
    {
        public byte IsSystemParameter;
        public byte Rsv1;
        public ushort ParameterVersion;
        public SP400CondParameter_T Cond;
        public SP400PtsaParameter_T Ptsa;
        public SP400TempratureParameter_T Temperature;
        public uint UserDefineConductivity;
        public ushort PtsaCalSolution;
        public ushort CondCalSolution;
        public float temp_Rx;
        public SP400PtsaParameter2_T Ptsa2;
        public SP400TemperatureParameter2_T Temperature2;
        public SP400CondParameter2_T Cond2;
        public ushort LogFlag;
        /// <summary>
        /// Its seven entries fill registers 97–103, which is why the record ends at 104.
        /// </summary>
        public ushort[] Rsv2 = new ushort[7];

        /// <summary>
        /// The register map is: header 0–1, Cond 2–27, Ptsa 28–47, Temperature 48–51, scalars
        /// 52–57, Ptsa2 58–73, Temperature2 74–85, Cond2 86–95, LogFlag 96 and reserved 97–103.
        /// </summary>
        public void Parse(ushort[] response)
        {
            if (response.Length < GetRegLength())
            {
                return;
            }

            // Register 0 holds two bytes. For example, 0x0201 gives IsSystemParameter = 0x01 from
            // the low byte and Rsv1 = 0x02 from the high byte.
            IsSystemParameter = (byte)(response[0] & 0x00FF);
            Rsv1 = (byte)((response[0] & 0xFF00) >> 8);
            ParameterVersion = response[1];

            // Copying into a fresh array of exactly GetRegLength() registers means the
            // sub-parser's own length check always passes, and its offsets start at zero.
            SP400CondParameter cnd = new SP400CondParameter();
            ushort[] condRegs = new ushort[SP400CondParameter.GetRegLength()];
            for (int i = 0; i < condRegs.Length; ++i)
            {
                condRegs[i] = response[2 + i];
            }
            cnd.Parse(condRegs);
            Cond = cnd.Cond;

            SP400PtsaParameter ptsa = new SP400PtsaParameter();
            // The size here is the literal 20, not taken from a GetRegLength call, so the later
            // offsets assume the Ptsa section is 20 registers long.
            ushort[] ptsaRegs = new ushort[20];
            for (int i = 0; i < ptsaRegs.Length; ++i)
            {
                ptsaRegs[i] = response[2 + (uint)condRegs.Length + i];
            }
            ptsa.Parse(ptsaRegs);
            Ptsa = ptsa.Ptsa;

            SP400TemperatureParameter temp = new SP400TemperatureParameter();
            ushort[] tempRegs = new ushort[SP400TemperatureParameter.GetRegLength()];
            for (int i = 0; i < tempRegs.Length; ++i)
            {
                // The start offset is computed from the earlier section sizes: 2 + 26 + 20 = 48.
                // Resizing either earlier section moves this block, while the later hard-coded
                // offsets stay where they are.
                tempRegs[i] = response[2 + (uint)condRegs.Length + (uint)ptsaRegs.Length + i];
            }
            temp.Parse(tempRegs);
            Temperature = temp.Temperature;

            // This is a 32-bit integer with its low word first. For example, response[52] = 0x0001
            // and response[53] = 0x0002 give 0x00020001, which is 131073.
            UserDefineConductivity = (uint)response[52 + 1] << 16 | response[52 + 0];
            PtsaCalSolution = response[54];
            CondCalSolution = response[55];
            // Same low-word-first float pair as in the block classes, read from registers 56–57.
            temp_Rx = ModbusUtility.GetSingle(response[56 + 1], response[56 + 0]);

            SP400PtsaParameter2 ptsa2 = new SP400PtsaParameter2();
            ushort[] ptsa2Regs = new ushort[SP400PtsaParameter2.GetRegLength()];
            for (int i = 0; i < ptsa2Regs.Length; ++i)
            {
                // From here on, the offsets are hard-coded rather than summed. 58 follows temp_Rx,
                // which ends at register 57.
                ptsa2Regs[i] = response[58 + i];
            }
            ptsa2.Parse(ptsa2Regs);
            Ptsa2 = ptsa2.Ptsa2;

            SP400TemperatureParameter2 temp2 = new SP400TemperatureParameter2();
            ushort[] temp2Regs = new ushort[SP400TemperatureParameter2.GetRegLength()];
            for (int i = 0; i < temp2Regs.Length; ++i)
            {
                // 74 is 58 plus the 16 registers of Ptsa2.
                temp2Regs[i] = response[74 + i];
            }
            temp2.Parse(temp2Regs);
            Temperature2 = temp2.Temperature2;

            SP400CondParameter2 cond2 = new SP400CondParameter2();
            ushort[] cond2Regs = new ushort[SP400CondParameter2.GetRegLength()];
            for (int i = 0; i < cond2Regs.Length; ++i)
            {
                // 86 is 74 plus the 12 registers of Temperature2. Cond2 then fills registers
                // 86–95.
                cond2Regs[i] = response[86 + i];
            }
            cond2.Parse(cond2Regs);
            Cond2 = cond2.Cond2;

            // LogFlag sits right after Cond2's ten registers.
            LogFlag = response[96];

            for (int i = 0; i < Rsv2.Length; ++i)
            {
                Rsv2[i] = response[97 + i];
            }
        }

        /// <summary>
        /// 104 is the minimum length Parse accepts, and it matches the last register it reads,
        /// index 103.
        /// </summary>
        public static ushort GetRegLength()
        {
            return 104;
        }

    }

    /// <summary>
    /// Holds a 94-register EM400 record. Registers 0–57 use the same layout as the SP400 record,
    /// but the Ptsa section is decoded by EM400PtsaParameter, and a different tail follows.
    /// </summary>
    public class EM400Parameter
    {
        public byte IsSystemParameter;
        public byte Rsv1;
        public ushort ParameterVersion;
        public SP400CondParameter_T Cond;
        public EM400PtsaParameter_T Ptsa;
        public SP400TempratureParameter_T Temperature;
        public uint UserDefineConductivity;
        public ushort PtsaCalSolution;
        public ushort CondCalSolution;
        public float temp_Rx;
        public float rxCorr;
        public float temp_R0;
        public float temp_RTDA;
        public SP400PtsaParameter2_T Ptsa2;
        public ushort PowerOffTime;
        public ushort ScreenOffTime;


        /// <summary>
        /// The register map is: 0–57 as in SP400, rxCorr 58–59, temp_R0 60–61, temp_RTDA 62–63,
        /// Ptsa2 64–79, ScreenOffTime 92 and PowerOffTime 93. Registers 80–91 are not read.
        /// </summary>
        public void Parse(ushort[] response)
        {
            if(response.Length < GetRegLength())
            {
                return;
            }

            IsSystemParameter = (byte)(response[0] & 0x00FF);
            Rsv1 = (byte)((response[0] & 0xFF00) >> 8);
            ParameterVersion = response[1];

            SP400CondParameter cnd = new SP400CondParameter();
            ushort[] condRegs = new ushort[SP400CondParameter.GetRegLength()];
            for (int i = 0; i < condRegs.Length; ++i)
            {
                condRegs[i] = response[2 + i];
            }
            cnd.Parse(condRegs);
            Cond = cnd.Cond;

            EM400PtsaParameter ptsa = new EM400PtsaParameter();
            ushort[] ptsaRegs = new ushort[EM400PtsaParameter.GetRegLength()];
            for (int i = 0; i < ptsaRegs.Length; ++i)
            {
                ptsaRegs[i] = response[2 + (uint)condRegs.Length + i];
            }
            ptsa.Parse(ptsaRegs);
            Ptsa = ptsa.Ptsa;

            SP400TemperatureParameter temp = new SP400TemperatureParameter();
            ushort[] tempRegs = new ushort[SP400TemperatureParameter.GetRegLength()];
            for (int i = 0; i < tempRegs.Length; ++i)
            {
                tempRegs[i] = response[2 + (uint)condRegs.Length + (uint)ptsaRegs.Length + i];
            }
            temp.Parse(tempRegs);
            Temperature = temp.Temperature;

            UserDefineConductivity = (uint)response[52 + 1] << 16 | response[52 + 0];
            PtsaCalSolution = response[54];
            CondCalSolution = response[55];
            temp_Rx = ModbusUtility.GetSingle(response[56 + 1], response[56 + 0]);
            // Three more low-word-first floats fill registers 58–63 in place of the SP400 Ptsa2
            // position.
            rxCorr = ModbusUtility.GetSingle(response[58 + 1], response[58 + 0]);
            temp_R0 = ModbusUtility.GetSingle(response[60 + 1], response[60 + 0]);
            temp_RTDA = ModbusUtility.GetSingle(response[62 + 1], response[62 + 0]);

            SP400PtsaParameter2 ptsa2 = new SP400PtsaParameter2();
            ushort[] ptsa2Regs = new ushort[SP400PtsaParameter2.GetRegLength()];
            for (int i = 0; i < ptsa2Regs.Length; ++i)
            {
                // Ptsa2 starts at 64 here, after the extra floats, and not at 58 as in the SP400
                // and SP350 records.
                ptsa2Regs[i] = response[64 + i];
            }
            ptsa2.Parse(ptsa2Regs);
            Ptsa2 = ptsa2.Ptsa2;

            // ScreenOffTime is read before PowerOffTime in register order, the reverse of the
            // order their fields are declared.
            ScreenOffTime = response[92];
            PowerOffTime = response[93];
        }

        /// <summary>
        /// 94 covers the highest index read, register 93.
        /// </summary>
        public static ushort GetRegLength()
        {
            return 94;
        }
    }

    /// <summary>
    /// Decodes a 26-register block: four reserved registers, four Min/Max pairs in 4–11, three
    /// floats in 12–17 and eight single registers in 18–25.
    /// </summary>
    public class SP395NdsaParameter
    {
        public SP395NdsaParameter_T Ndsa;

        public void Parse(ushort[] response)
        {
            if (response.Length < GetRegLength())
            {
                return;
            }

            // A new reserved array is made on each successful Parse, so earlier arrays are not
            // changed.
            Ndsa.rsv = new ushort[4];
            for(int i = 0; i < Ndsa.rsv.Length; ++i)
            {
                Ndsa.rsv[i] = response[i];
            }

            // Each pair is stored Min first, then Max, in consecutive registers.
            Ndsa.autoT365.Min = response[4];
            Ndsa.autoT365.Max = response[5];
            Ndsa.autoS365.Min = response[6];
            Ndsa.autoS365.Max = response[7];
            Ndsa.autoT420.Min = response[8];
            Ndsa.autoT420.Max = response[9];
            Ndsa.autoS420.Min = response[10];
            Ndsa.autoS420.Max = response[11];

            // These floats follow the same low-word-first order, with the high word at the odd
            // index.
            Ndsa.f1 = ModbusUtility.GetSingle(response[13], response[12]);
            Ndsa.t1 = ModbusUtility.GetSingle(response[15], response[14]);
            Ndsa.t2 = ModbusUtility.GetSingle(response[17], response[16]);

            Ndsa.cT365 = response[18];
            Ndsa.cS365 = response[19];
            Ndsa.cT420 = response[20];
            Ndsa.cS420 = response[21];

            Ndsa.t365Di = response[22];
            Ndsa.s365Di = response[23];
            Ndsa.t420Di = response[24];
            Ndsa.s420Di = response[25];
        }

        public static ushort GetRegLength()
        {
            return 26;
        }
    }

    /// <summary>
    /// Decodes a 20-register block. Its field order matches EM400PtsaParameter register for
    /// register, except that register 19 goes to rsv.
    /// </summary>
    public class SP395HstParameter
    {
        public SP395HstParameter_T Hst;

        public void Parse(ushort[] response)
        {
            if (response.Length < GetRegLength())
            {
                return;
            }

            Hst.f1 = ModbusUtility.GetSingle(response[1], response[0]);
            Hst.t1 = ModbusUtility.GetSingle(response[3], response[2]);
            Hst.t2 = ModbusUtility.GetSingle(response[5], response[4]);
            Hst.p1 = ModbusUtility.GetSingle(response[7], response[6]);
            Hst.p2 = ModbusUtility.GetSingle(response[9], response[8]);

            Hst.t365Di = response[10];
            Hst.s365Di = response[11];
            Hst.t420Di = response[12];
            Hst.s420Di = response[13];

            Hst.avgNum = response[14];

            Hst.cT365 = response[15];
            Hst.cS365 = response[16];
            Hst.cT420 = response[17];
            Hst.cS420 = response[18];

            // Register 19 is kept as a raw value.
            Hst.rsv = response[19];
        }

        public static ushort GetRegLength()
        {
            return 20;
        }
    }

    /// <summary>
    /// Decodes 16 registers into two name entries. Each entry is laid out as a flag, five registers
    /// of name bytes and a low-word-first float. The Hst entry uses registers 0–7 and the Ndsa
    /// entry uses 8–15.
    /// </summary>
    public class SP395NameConfig
    {
        public char[] HstName = new char[10];
        public ushort HstNameFlag;
        public float HstFactor;
        public char[] NdsaName = new char[10];
        public ushort NdsaNameFlag;
        public float NdsaFactor;

        public void Parse(ushort[] response)
        {
            if (response.Length < GetRegLength())
            {
                return;
            }

            HstNameFlag = response[0];
            // Five registers give the ten bytes the loop reads. The loop indexes exactly
            // HstName.Length bytes, so the returned array must have at least ten.
            byte[] homoBytes = ModbusUtility.GetAsciiBytes(response, 1, 10 / 2);
            for(int i = 0; i < HstName.Length; ++i)
            {
                HstName[i] = (char)homoBytes[i];
            }
            // The factor comes after the flag and the five name registers, so it uses 6–7.
            HstFactor = ModbusUtility.GetSingle(response[7], response[6]);

            NdsaNameFlag = response[8];
            byte[] natoBytes = ModbusUtility.GetAsciiBytes(response, 9, 10 / 2);
            for (int i = 0; i < NdsaName.Length; ++i)
            {
                NdsaName[i] = (char)natoBytes[i];
            }
            NdsaFactor = ModbusUtility.GetSingle(response[15], response[14]);
        }

        public static ushort GetRegLength()
        {
            return 16;
        }
    }

    /// <summary>
    /// Holds an 82-register SP395 record: header 0–1, Ndsa 2–27, Hst 28–47, reserved 48–53,
    /// calibration values 54–55, four Min/Max pairs 56–63, ProductNumber 64–65 and the name entries
    /// 66–81.
    /// </summary>
    public class SP395Parameter
    {
        public byte IsSystemParameter;
        public byte Rsv;
        public ushort ParameterVersion;
        public SP395NdsaParameter_T Ndsa;
        public SP395HstParameter_T Hst;
        public ushort[] Rsv1 = new ushort[6];
        public ushort HstCalSolution;
        public ushort NdsaCalSolution;
        public MaxMin HstAutoT365;
        public MaxMin HstAutoS365;
        public MaxMin HstAutoT420;
        public MaxMin HstAutoS420;
        public uint ProductNumber;
        /// <summary>
        /// The instance is created with the record, and Parse writes into it directly, using the
        /// SP395NameConfig layout moved to register 66. It does not call NameConfig.Parse.
        /// </summary>
        public SP395NameConfig NameConfig = new SP395NameConfig();

        public void Parse(ushort[] response)
        {
            if(response.Length < GetRegLength())
            {
                return;
            }

            IsSystemParameter = (byte)(response[0] & 0x00FF);
            Rsv = (byte)((response[0] & 0xFF00) >> 8);
            ParameterVersion = response[1];

            SP395NdsaParameter ndsaParam = new SP395NdsaParameter();
            ushort[] ndsaRegs = new ushort[SP395NdsaParameter.GetRegLength()];
            for (int i = 0;i < ndsaRegs.Length;++i)
            {
                ndsaRegs[i] = response[2 + i];
            }
            ndsaParam.Parse(ndsaRegs);
            Ndsa = ndsaParam.Ndsa;

            SP395HstParameter hstParam = new SP395HstParameter();
            ushort[] hstRegs = new ushort[SP395HstParameter.GetRegLength()];
            for (int i = 0; i < hstRegs.Length; ++i)
            {
                hstRegs[i] = response[2 + (uint)ndsaRegs.Length + i];
            }
            hstParam.Parse(hstRegs);
            Hst = hstParam.Hst;

            // A new array is made on each successful Parse, replacing the one made by the field
            // initializer.
            Rsv1 = new ushort[6];
            for(int i = 0; i < Rsv1.Length; ++i)
            {
                Rsv1[i] = response[48 + i];
            }

            HstCalSolution = response[54];
            NdsaCalSolution = response[55];

            HstAutoT365.Min = response[56];
            HstAutoT365.Max = response[57];
            HstAutoS365.Min = response[58];
            HstAutoS365.Max = response[59];
            HstAutoT420.Min = response[60];
            HstAutoT420.Max = response[61];
            HstAutoS420.Min = response[62];
            HstAutoS420.Max = response[63];

            // This is a 32-bit value with its low word first, in register 64.
            ProductNumber = (uint)response[65] << 16 | response[64];

            // Register offsets here are SP395NameConfig's offsets plus 66: flag 66, name 67–71,
            // factor 72–73.
            NameConfig.HstNameFlag = response[66];
            byte[] homoBytes = ModbusUtility.GetAsciiBytes(response, 67, 10 / 2);
            for (int i = 0; i < NameConfig.HstName.Length; ++i)
            {
                NameConfig.HstName[i] = (char)homoBytes[i];
            }
            // The Ndsa entry follows at 74–81, which is 66 plus SP395NameConfig's offsets 8–15.
            NameConfig.HstFactor = ModbusUtility.GetSingle(response[73], response[72]);

            NameConfig.NdsaNameFlag = response[74];
            byte[] natoBytes = ModbusUtility.GetAsciiBytes(response, 75, 10 / 2);
            for (int i = 0; i < NameConfig.NdsaName.Length; ++i)
            {
                NameConfig.NdsaName[i] = (char)natoBytes[i];
            }
            NameConfig.NdsaFactor = ModbusUtility.GetSingle(response[81], response[80]);
        }

        public static ushort GetRegLength()
        {
            return 82;
        }
    }

    /// <summary>
    /// Holds a 93-register SP350 record. Registers 0–73 follow the SP400 layout, and then come a
    /// name entry at 74–81 and eleven reserved registers at 82–92.
    /// </summary>
    public class SP350Parameter
    {
        public byte IsSystemParameter;
        public byte Rsv1;
        public ushort ParameterVersion;
        public SP400CondParameter_T Cond;
        public SP400PtsaParameter_T Ptsa;
        public SP400TempratureParameter_T Temperature;
        public uint UserDefineConductivity;
        public ushort PtsaCalSolution;
        public ushort CondCalSolution;
        public float temp_Rx;
        public SP400PtsaParameter2_T Ptsa2;
        public char[] PtsaName = new char[10];
        public ushort PtsaNameFlag;
        public float PtsaFactor;
        public ushort[] Rsv2 = new ushort[11];

        public const ushort PtsaNameValidFlag = 42330;

        public void Parse(ushort[] response)
        {
            if (response.Length < GetRegLength())
            {
                return;
            }

            IsSystemParameter = (byte)(response[0] & 0x00FF);
            Rsv1 = (byte)((response[0] & 0xFF00) >> 8);
            ParameterVersion = response[1];

            SP400CondParameter cnd = new SP400CondParameter();
            ushort[] condRegs = new ushort[SP400CondParameter.GetRegLength()];
            for (int i = 0; i < condRegs.Length; ++i)
            {
                condRegs[i] = response[2 + i];
            }
            cnd.Parse(condRegs);
            Cond = cnd.Cond;

            SP400PtsaParameter ptsa = new SP400PtsaParameter();
            // This is the same fixed 20-register Ptsa slice as in SP400Parameter, so the
            // Temperature block again starts at 48.
            ushort[] ptsaRegs = new ushort[20];
            for (int i = 0; i < ptsaRegs.Length; ++i)
            {
                ptsaRegs[i] = response[2 + (uint)condRegs.Length + i];
            }
            ptsa.Parse(ptsaRegs);
            Ptsa = ptsa.Ptsa;

            SP400TemperatureParameter temp = new SP400TemperatureParameter();
            ushort[] tempRegs = new ushort[SP400TemperatureParameter.GetRegLength()];
            for (int i = 0; i < tempRegs.Length; ++i)
            {
                tempRegs[i] = response[2 + (uint)condRegs.Length + (uint)ptsaRegs.Length + i];
            }
            temp.Parse(tempRegs);
            Temperature = temp.Temperature;

            UserDefineConductivity = (uint)response[52 + 1] << 16 | response[52 + 0];
            PtsaCalSolution = response[54];
            CondCalSolution = response[55];
            temp_Rx = ModbusUtility.GetSingle(response[56 + 1], response[56 + 0]);

            SP400PtsaParameter2 ptsa2 = new SP400PtsaParameter2();
            ushort[] ptsa2Regs = new ushort[SP400PtsaParameter2.GetRegLength()];
            for (int i = 0; i < ptsa2Regs.Length; ++i)
            {
                ptsa2Regs[i] = response[58 + i];
            }
            ptsa2.Parse(ptsa2Regs);
            Ptsa2 = ptsa2.Ptsa2;

            // The name entry has the SP395NameConfig shape: flag 74, name 75–79 and factor 80–81.
            PtsaNameFlag = response[74];
            // The register count is derived from the array size: 10 / 2 = 5 registers for ten
            // characters.
            byte[] abvBytes = ModbusUtility.GetAsciiBytes(response, 75, (ushort)(PtsaName.Length / 2));
            for(int i = 0; i < PtsaName.Length; ++i)
            {
                PtsaName[i] = (char)abvBytes[i];
            }
            PtsaFactor = ModbusUtility.GetSingle(response[81], response[80]);
            
            // Eleven reserved registers, 82–92, end the record, and this matches GetRegLength() =
            // 93.
            for(int i = 0; i < Rsv2.Length; ++i)
            {
                Rsv2[i] = response[82 + i];
            }
        }

        /// <summary>
        /// 93 is one past the highest index read, register 92.
        /// </summary>
        public static ushort GetRegLength()
        {
            return 93;
        }
    }

    /// <summary>
    /// Holds a 105-register colour method record. Parse turns registers into fields, and BackParse
    /// writes the same fields back at the same offsets, so a record read from registers and then
    /// encoded again keeps its layout.
    /// </summary>
    public class SP200ColorMethod
    {
        public ushort methodId;
        public char[] name = new char[12];
        /// <summary>
        /// The string fields are set by Parse from the char arrays. BackParse reads only the char
        /// arrays, so a changed name must be written into name or form1–form4 for it to be encoded.
        /// </summary>
        public string sName;
        public ushort Form_Count;
        public ushort FormIndex;
        public char[] form1 = new char[8];
        public string sForm1;
        public char[] form2 = new char[8];
        public string sForm2;
        public char[] form3 = new char[8];
        public string sForm3;
        public char[] form4 = new char[8];
        public string sForm4;
        public float[] formcoefficient = new float[4];
        public ushort LedChannelCount;
        public ushort[] LedNum = new ushort[6];
        public ushort[] PdCh = new ushort[6];
        public ushort[] timeCount = new ushort[3];
        public ushort[] zeroPdValue = new ushort[6];
        public ushort[] samplePdValue = new ushort[6];
        public float max;
        public float slope;
        public float intercept;
        public float defSlope;
        public float defIntercept;
        public float[] absb = new float[6];
        public float currentabsb;
        public float sampleConcAbsbHigh;
        public float sampleConcAbsbLow;
        public float AbsbHigh;
        public float AbsbLow;
        public float absbresult;
        public ushort UnitIndex;
        public ushort[] rsvd = new ushort[9];

        /// <summary>
        /// The register map is: methodId 0, name 1–6, Form_Count 7, FormIndex 8, four forms 9–24,
        /// coefficients 25–32, LedChannelCount 33, LED and PD tables 34–60, floats 61–94, UnitIndex
        /// 95 and reserved 96–104.
        /// </summary>
        public void Parse(ushort[] response)
        {
            if (response.Length < GetRegLength())
            {
                return;
            }

            methodId = response[0];
            // Six registers hold the twelve name characters.
            byte[] nameBytes = ModbusUtility.GetAsciiBytes(response, 1, 6);
            // The loop is bounded by both lengths, so a returned array that is shorter or longer
            // than the char array still copies safely without indexing past either end.
            for (int i = 0; i < nameBytes.Length && i < name.Length; ++i)
            {
                name[i] = (char)nameBytes[i];
            }
            sName = ModbusUtility.ConvertCharToString(name);

            Form_Count = response[7];
            FormIndex = response[8];
            byte[] formBytes = ModbusUtility.GetAsciiBytes(response, 9, 4);
            for (int i = 0; i < formBytes.Length && i < form1.Length; ++i)
            {
                form1[i] = (char)formBytes[i];
            }
            sForm1 = ModbusUtility.ConvertCharToString(form1);
            formBytes = ModbusUtility.GetAsciiBytes(response, 13, 4);
            for (int i = 0; i < formBytes.Length && i < form2.Length; ++i)
            {
                form2[i] = (char)formBytes[i];
            }
            sForm2 = ModbusUtility.ConvertCharToString(form2);
            formBytes = ModbusUtility.GetAsciiBytes(response, 17, 4);
            for (int i = 0; i < formBytes.Length && i < form3.Length; ++i)
            {
                form3[i] = (char)formBytes[i];
            }
            sForm3 = ModbusUtility.ConvertCharToString(form3);
            formBytes = ModbusUtility.GetAsciiBytes(response, 21, 4);
            for (int i = 0; i < formBytes.Length && i < form4.Length; ++i)
            {
                form4[i] = (char)formBytes[i];
            }
            sForm4 = ModbusUtility.ConvertCharToString(form4);

            // Coefficient i comes from registers 25+2i (low) and 26+2i (high). For example, the
            // last one, i = 3, reads registers 31 and 32.
            for (int i = 0; i < formcoefficient.Length; ++i)
            {
                formcoefficient[i] = ModbusUtility.GetSingle(response[25 + 1 + 2 * i], response[25 + 2 * i]);
            }
            LedChannelCount = response[33];
            for (int i = 0; i < LedNum.Length; ++i)
            {
                LedNum[i] = response[34 + i];
            }
            for (int i = 0; i < PdCh.Length; ++i)
            {
                PdCh[i] = response[40 + i];
            }
            for (int i = 0; i < timeCount.Length; ++i)
            {
                timeCount[i] = response[46 + i];
            }
            for (int i = 0; i < zeroPdValue.Length; ++i)
            {
                zeroPdValue[i] = response[49 + i];
            }
            for (int i = 0; i < samplePdValue.Length; ++i)
            {
                samplePdValue[i] = response[55 + i];
            }

            // Each float is a low-word-first pair with an odd starting register, from max at 61–62
            // through absbresult at 93–94.
            max = ModbusUtility.GetSingle(response[61 + 1], response[61]);
            slope = ModbusUtility.GetSingle(response[63 + 1], response[63]);
            intercept = ModbusUtility.GetSingle(response[65 + 1], response[65]);
            defSlope = ModbusUtility.GetSingle(response[67 + 1], response[67]);
            defIntercept = ModbusUtility.GetSingle(response[69 + 1], response[69]);
            for (int i = 0; i < absb.Length; ++i)
            {
                absb[i] = ModbusUtility.GetSingle(response[71 + 1 + 2 * i], response[71 + 2 * i]);
            }
            currentabsb = ModbusUtility.GetSingle(response[83 + 1], response[83]);
            sampleConcAbsbHigh = ModbusUtility.GetSingle(response[85 + 1], response[85]);
            sampleConcAbsbLow = ModbusUtility.GetSingle(response[87 + 1], response[87]);
            AbsbHigh = ModbusUtility.GetSingle(response[89 + 1], response[89]);
            AbsbLow = ModbusUtility.GetSingle(response[91 + 1], response[91]);
            absbresult = ModbusUtility.GetSingle(response[93 + 1], response[93]);
            UnitIndex = response[95];
            for (int i = 0; i < rsvd.Length; ++i)
            {
                rsvd[i] = response[96 + i];
            }
        }

        /// <summary>
        /// Builds a new 105-register array from the current fields. It uses the same offsets Parse
        /// reads, so a round trip through Parse and BackParse keeps each register's position.
        /// </summary>
        public ushort[] BackParse()
        {
            ushort[] regs = new ushort[GetRegLength()];
            regs[0] = methodId;
            // Each register packs two characters, the even one in the low byte and the odd one in
            // the high byte. For example, 'A' (0x41) then 'B' (0x42) gives 0x4241.
            for (int i = 0; i < name.Length; i += 2)
            {
                regs[1+i/2] = name[i+1];
                regs[1+i/2] <<= 8;
                regs[1+i/2] += name[i];
            }
            regs[7] = Form_Count;
            regs[8] = FormIndex;
            for (int i = 0; i < form1.Length; i += 2)
            {
                regs[9 + i / 2] = form1[i + 1];
                regs[9 + i / 2] <<= 8;
                regs[9 + i / 2] += form1[i];
            }
            for (int i = 0; i < form2.Length; i += 2)
            {
                regs[13 + i / 2] = form2[i + 1];
                regs[13 + i / 2] <<= 8;
                regs[13 + i / 2] += form2[i];
            }
            for (int i = 0; i < form3.Length; i += 2)
            {
                regs[17 + i / 2] = form3[i + 1];
                regs[17 + i / 2] <<= 8;
                regs[17 + i / 2] += form3[i];
            }
            for (int i = 0; i < form4.Length; i += 2)
            {
                regs[21 + i / 2] = form4[i + 1];
                regs[21 + i / 2] <<= 8;
                regs[21 + i / 2] += form4[i];
            }
            // BitConverter.GetBytes returns the bytes in the host's byte order. On a little-endian
            // host, bytes 0–1 form the low word and are written first. For example, 1.0f gives
            // bytes 00 00 80 3F, so register 25 = 0x0000 and register 26 = 0x3F80, which Parse
            // reads back as 1.0f.
            for (int i = 0; i < formcoefficient.Length; ++i)
            {
                byte[] bytes = System.BitConverter.GetBytes(formcoefficient[i]);
                regs[25 + i * 2] = (ushort)(((uint)bytes[1] << 8) + (uint)bytes[0]);
                regs[26 + i * 2] = (ushort)(((uint)bytes[3] << 8) + (uint)bytes[2]);
            }
            regs[33] = LedChannelCount;
            // The counts 6, 3, 6 and 6 are literals that match the sizes of the array
            // initializers. Resizing any of those arrays requires changing these bounds and all
            // later offsets.
            for (int i = 0; i < 6; ++i)
            {
                regs[34 + i] = LedNum[i];
            }
            for (int i = 0; i < 6; ++i)
            {
                regs[40 + i] = PdCh[i];
            }
            for (int i = 0; i < 3; ++i)
            {
                regs[46 + i] = timeCount[i];
            }
            for (int i = 0; i < 6; ++i)
            {
                regs[49 + i] = zeroPdValue[i];
            }
            for (int i = 0; i < 6; ++i)
            {
                regs[55 + i] = samplePdValue[i];
            }
            byte[] bytes1 = System.BitConverter.GetBytes(max);
            regs[61] = (ushort)(((uint)bytes1[1] << 8) + (uint)bytes1[0]);
            regs[62] = (ushort)(((uint)bytes1[3] << 8) + (uint)bytes1[2]);
            bytes1 = System.BitConverter.GetBytes(slope);
            regs[63] = (ushort)(((uint)bytes1[1] << 8) + (uint)bytes1[0]);
            regs[64] = (ushort)(((uint)bytes1[3] << 8) + (uint)bytes1[2]);
            bytes1 = System.BitConverter.GetBytes(intercept);
            regs[65] = (ushort)(((uint)bytes1[1] << 8) + (uint)bytes1[0]);
            regs[66] = (ushort)(((uint)bytes1[3] << 8) + (uint)bytes1[2]);
            bytes1 = System.BitConverter.GetBytes(defSlope);
            regs[67] = (ushort)(((uint)bytes1[1] << 8) + (uint)bytes1[0]);
            regs[68] = (ushort)(((uint)bytes1[3] << 8) + (uint)bytes1[2]);
            bytes1 = System.BitConverter.GetBytes(defIntercept);
            regs[69] = (ushort)(((uint)bytes1[1] << 8) + (uint)bytes1[0]);
            regs[70] = (ushort)(((uint)bytes1[3] << 8) + (uint)bytes1[2]);
            for (int i = 0; i < 6; ++i)
            {
                bytes1 = System.BitConverter.GetBytes(absb[i]);
                regs[71 + i * 2] = (ushort)(((uint)bytes1[1] << 8) + (uint)bytes1[0]);
                regs[72 + i * 2] = (ushort)(((uint)bytes1[3] << 8) + (uint)bytes1[2]);
            }
            bytes1 = System.BitConverter.GetBytes(currentabsb);
            regs[83] = (ushort)(((uint)bytes1[1] << 8) + (uint)bytes1[0]);
            regs[84] = (ushort)(((uint)bytes1[3] << 8) + (uint)bytes1[2]);
            bytes1 = System.BitConverter.GetBytes(sampleConcAbsbHigh);
            regs[85] =  (ushort)(((uint)bytes1[1] << 8) + (uint)bytes1[0]);
            regs[86] = (ushort)(((uint)bytes1[3] << 8) + (uint)bytes1[2]);
            bytes1 = System.BitConverter.GetBytes(sampleConcAbsbLow);
            regs[87] = (ushort)(((uint)bytes1[1] << 8) + (uint)bytes1[0]);
            regs[88] = (ushort)(((uint)bytes1[3] << 8) + (uint)bytes1[2]);
            bytes1 = System.BitConverter.GetBytes(AbsbHigh);
            regs[89] = (ushort)(((uint)bytes1[1] << 8) + (uint)bytes1[0]);
            regs[90] = (ushort)(((uint)bytes1[3] << 8) + (uint)bytes1[2]);
            bytes1 = System.BitConverter.GetBytes(AbsbLow);
            regs[91] = (ushort)(((uint)bytes1[1] << 8) + (uint)bytes1[0]);
            regs[92] = (ushort)(((uint)bytes1[3] << 8) + (uint)bytes1[2]);
            bytes1 = System.BitConverter.GetBytes(absbresult);
            regs[93] = (ushort)(((uint)bytes1[1] << 8) + (uint)bytes1[0]);
            regs[94] = (ushort)(((uint)bytes1[3] << 8) + (uint)bytes1[2]);
            regs[95] = UnitIndex;
            // The reserved registers fill 96–104, which completes the 105 registers allocated at
            // the start.
            for (int i = 0; i < rsvd.Length; i++)
            {
                regs[96 + i] = rsvd[i];
            }

            return regs;
        }

        /// <summary>
        /// Both Parse and BackParse depend on this value, Parse as its minimum length and BackParse
        /// as the array size.
        /// </summary>
        public static ushort GetRegLength()
        {
            return 105;
        }
    }
}
