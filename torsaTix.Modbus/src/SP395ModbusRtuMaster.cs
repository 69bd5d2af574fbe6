/*
 * Maps an SP395 device's parameter holding registers, starting at 43000, to and from the SP395
 * model objects over Modbus RTU. GetParameters reads the whole block and hands it to
 * SP395Parameter.Parse. SetParameters packs the whole model into one word array in the same order
 * and writes it back in a single request. The narrower setters write sub-ranges whose start
 * registers are derived from that same layout, so each lands on the words the full write uses for
 * that part. Floats go out as two words, low half first, and each register call sits in a try that
 * turns failure into null, false or "failed" instead of an exception.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Modbus.IO;
using torsaTix.Model;

namespace torsaTix.Modbus
{
    public class SP395ModbusRtuMaster : SP700ModbusRtuMaster
    {
        /// <summary>
        /// Start of the full parameter block. SetParameters fills its array from index 0, so word
        /// index n lands in register 43000 + n.
        /// </summary>
        const UInt16 Sp395ParaReg = 43000;
        UInt16 Sp395ParaRegNum = SP395Parameter.GetRegLength();
        /// <summary>
        /// The NDSA sub-block starts two words into the full block. This matches SetParameters,
        /// where the header takes indices 0 and 1 and the NDSA fields begin at index 2.
        /// </summary>
        const UInt16 Sp395NdsaReg = 43002;
        UInt16 Sp395NdsaRegNum = SP395NdsaParameter.GetRegLength();
        /// <summary>
        /// A single register outside the parameter block, read and written only by GetNdsaMaxValue
        /// and SetNdsaMaxValue.
        /// </summary>
        const UInt16 Sp395NdsaMaxValueReg = 49087;
        UInt16 Sp395NdsaMaxValueRegNum = 1;
        /// <summary>
        /// The HST sub-block follows directly after the NDSA words, which is why SetParameters
        /// places the HST fields right after the NDSA ones.
        /// </summary>
        UInt16 Sp395HstReg = (UInt16)(Sp395NdsaReg + SP395NdsaParameter.GetRegLength());
        UInt16 Sp395HstRegNum = SP395HstParameter.GetRegLength();
        /// <summary>
        /// Skips past the HST words, then 6 words matching the reserved slots at indices 48 to 53
        /// of the full layout, then 2 words for the two calibration-solution values. It lands on
        /// the four Min/Max pairs that SetParameters writes from index 56.
        /// </summary>
        UInt16 Sp395HstAutoReg = (UInt16)(Sp395NdsaReg + SP395NdsaParameter.GetRegLength() + SP395HstParameter.GetRegLength() + 6 +2);
        UInt16 Sp395HstAutoRegNum = 8;
        /// <summary>
        /// Continues past the 8 auto-range words and the 2 product-number words, landing on the
        /// name-config block that SetParameters writes from index 66. Changing any sub-block length
        /// shifts both derived addresses.
        /// </summary>
        UInt16 Sp395NameConfigReg = (UInt16)(Sp395NdsaReg + SP395NdsaParameter.GetRegLength() + SP395HstParameter.GetRegLength() + 6 + 2 + 8 + 2);
        UInt16 Sp395NameConfigRegNum = 16;
        public SP395ModbusRtuMaster(IStreamResource streamResource, byte slaveAddress, string mac) : base(streamResource, slaveAddress, mac)
        {
        }
        public async Task<SP395Parameter> GetParameters()
        {
            // Stays null unless a complete reply is parsed. Cancellation is swallowed without
            // logging, I/O and other errors are logged, and all of these end in a null return.
            SP395Parameter parameter = null;
            try
            {
                ushort[] regValues = await ReadHoldingRegistersAsync(SlaveAddress, Sp395ParaReg, Sp395ParaRegNum);
                // A null or short reply leaves parameter null, so Parse is only handed exactly
                // Sp395ParaRegNum words.
                if (regValues != null && regValues.Length == Sp395ParaRegNum)
                {
                    parameter = new SP395Parameter();
                    parameter.Parse(regValues);
                }
            }
            catch (TaskCanceledException)
            {

            }
            catch (IOException ex)
            {
                LogUtil.Info(ex.ToString());
                LogUtil.Info("Connected disconnected!!");
            }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }
            return parameter;
        }
        public async Task<String> SetParameters(SP395Parameter parameter)
        {
            Byte[] value;
            // Index n of this array is written to register 43000 + n. The highest index filled
            // below is 81, and any slot past that goes out as zero.
            UInt16[] dv = new UInt16[Sp395ParaRegNum];

            // Packs two byte-sized values into one word, with Rsv in the high byte and
            // IsSystemParameter in the low byte. For example, Rsv 0 and IsSystemParameter 1 give
            // 0x0001.
            dv[0] = (UInt16)((parameter.Rsv << 8) + parameter.IsSystemParameter);
            dv[1] = (UInt16)parameter.ParameterVersion;

            // The NDSA reserved words start at index 2, and indices 2 to 5 are left for them
            // before the auto ranges at index 6.
            for (int i = 0; i < parameter.Ndsa.rsv.Length; i++)
            {
                dv[2 + i] = parameter.Ndsa.rsv[i];
            }
            dv[6] = parameter.Ndsa.autoT365.Min;
            dv[7] = parameter.Ndsa.autoT365.Max;
            dv[8] = parameter.Ndsa.autoS365.Min;
            dv[9] = parameter.Ndsa.autoS365.Max;
            dv[10] = parameter.Ndsa.autoT420.Min;
            dv[11] = parameter.Ndsa.autoT420.Max;
            dv[12] = parameter.Ndsa.autoS420.Min;
            dv[13] = parameter.Ndsa.autoS420.Max;

            // Each float is split into its raw bytes and sent as two words, the lower 16 bits
            // first. On a little-endian machine 1.0f has bytes 00 00 80 3F, giving 0x0000 here and
            // 0x3F80 in the next word. Every float below follows the same pattern.
            value = BitConverter.GetBytes(parameter.Ndsa.f1);
            dv[14] = (ushort)((value[1] << 8) + value[0]);
            dv[15] = (ushort)((value[3] << 8) + value[2]);

            value = BitConverter.GetBytes(parameter.Ndsa.t1);
            dv[16] = (ushort)((value[1] << 8) + value[0]);
            dv[17] = (ushort)((value[3] << 8) + value[2]);

            value = BitConverter.GetBytes(parameter.Ndsa.t2);
            dv[18] = (ushort)((value[1] << 8) + value[0]);
            dv[19] = (ushort)((value[3] << 8) + value[2]);

            dv[20] = parameter.Ndsa.cT365;
            dv[21] = parameter.Ndsa.cS365;

            dv[22] = parameter.Ndsa.cT420;
            dv[23] = parameter.Ndsa.cS420;

            dv[24] = parameter.Ndsa.t365Di;
            dv[25] = parameter.Ndsa.s365Di;
            dv[26] = parameter.Ndsa.t420Di;
            dv[27] = parameter.Ndsa.s420Di;

            // The HST fields begin at index 28, directly after the 26 NDSA words at indices 2 to
            // 27. They are in the same order SetHstParameters uses from its own index 0.
            value = BitConverter.GetBytes(parameter.Hst.f1);
            dv[28] = (ushort)((value[1] << 8) + value[0]);
            dv[29] = (ushort)((value[3] << 8) + value[2]);

            value = BitConverter.GetBytes(parameter.Hst.t1);
            dv[30] = (ushort)((value[1] << 8) + value[0]);
            dv[31] = (ushort)((value[3] << 8) + value[2]);

            value = BitConverter.GetBytes(parameter.Hst.t2);
            dv[32] = (ushort)((value[1] << 8) + value[0]);
            dv[33] = (ushort)((value[3] << 8) + value[2]);

            value = BitConverter.GetBytes(parameter.Hst.p1);
            dv[34] = (ushort)((value[1] << 8) + value[0]);
            dv[35] = (ushort)((value[3] << 8) + value[2]);

            value = BitConverter.GetBytes(parameter.Hst.p2);
            dv[36] = (ushort)((value[1] << 8) + value[0]);
            dv[37] = (ushort)((value[3] << 8) + value[2]);

            dv[38] = parameter.Hst.t365Di;
            dv[39] = parameter.Hst.s365Di;
            dv[40] = parameter.Hst.t420Di;
            dv[41] = parameter.Hst.s420Di;
            dv[42] = parameter.Hst.avgNum;
            dv[43] = parameter.Hst.cT365;
            dv[44] = parameter.Hst.cS365;
            dv[45] = parameter.Hst.cT420;
            dv[46] = parameter.Hst.cS420;
            dv[47] = parameter.Hst.rsv;

            // Reserved words fill indices 48 to 53; these six slots are what the + 6 in
            // Sp395HstAutoReg steps over.
            for (int i = 0; i < parameter.Rsv1.Length; i++)
            {
                dv[48 + i] = parameter.Rsv1[i];
            }

            dv[54] = parameter.HstCalSolution;
            dv[55] = parameter.NdsaCalSolution;

            // Four Min/Max pairs at indices 56 to 63, the same eight words SetHstAutoParameters
            // writes.
            dv[56] = parameter.HstAutoT365.Min;
            dv[57] = parameter.HstAutoT365.Max;
            dv[58] = parameter.HstAutoS365.Min;
            dv[59] = parameter.HstAutoS365.Max;
            dv[60] = parameter.HstAutoT420.Min;
            dv[61] = parameter.HstAutoT420.Max;
            dv[62] = parameter.HstAutoS420.Min;
            dv[63] = parameter.HstAutoS420.Max;
            // The product number's low 16 bits go to index 64 and the next 16 bits to index 65.
            // For example, 0x00012345 gives 0x2345 then 0x0001.
            dv[64] = (UInt16)(parameter.ProductNumber & 0xffff);
            dv[65] = (UInt16)((parameter.ProductNumber >> 16) & 0xffff);


            // The name-config block at indices 66 to 81 matches SetNameConfigPara's layout: a
            // flag, five name words and two factor words, first for HST and then for NDSA.
            dv[66] = parameter.NameConfig.HstNameFlag;
            // Packs name elements in pairs, the even one low and the odd one high, so codes 0x41
            // and 0x42 become 0x4241. Length/2 drops a trailing odd element, and the five slots at
            // 67 to 71 hold ten elements before the factor at 72.
            for (int i=0;i<parameter.NameConfig.HstName.Length/2;i++)
            {
                dv[67 + i] = (UInt16)((parameter.NameConfig.HstName[i * 2 + 1] << 8) + parameter.NameConfig.HstName[i * 2]);
            }
            value = BitConverter.GetBytes(parameter.NameConfig.HstFactor);
            dv[72] = (ushort)((value[1] << 8) + value[0]);
            dv[73] = (ushort)((value[3] << 8) + value[2]);


            dv[74] = parameter.NameConfig.NdsaNameFlag;
            for (int i = 0; i < parameter.NameConfig.NdsaName.Length / 2; i++)
            {
                dv[75 + i] = (UInt16)((parameter.NameConfig.NdsaName[i * 2 + 1] << 8) + parameter.NameConfig.NdsaName[i * 2]);
            }
            value = BitConverter.GetBytes(parameter.NameConfig.NdsaFactor);
            dv[80] = (ushort)((value[1] << 8) + value[0]);
            dv[81] = (ushort)((value[3] << 8) + value[2]);

            // Only a completed write turns this into "success". Cancellation leaves "failed"
            // without logging, and any other failure is logged first.
            String res = "failed";

            try
            {
                await WriteMultipleRegisters(SlaveAddress, Sp395ParaReg, dv);
                res = "success";
            }
            catch (TaskCanceledException)
            {

            }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }
            return res;
        }
        public async Task<Boolean> SetNdsaParameters(SP395NdsaParameter parameter)
        {
            Byte[] value;
            // Writing from Sp395NdsaReg shifts every NDSA field two indices lower than in
            // SetParameters. As a result rsv lands at 0 to 3 and the auto ranges start at index 4.
            UInt16[] dv = new UInt16[Sp395NdsaRegNum];

            for (int i = 0; i < parameter.Ndsa.rsv.Length; i++)
            {
                dv[i] = parameter.Ndsa.rsv[i];
            }
            dv[4] = parameter.Ndsa.autoT365.Min;
            dv[5] = parameter.Ndsa.autoT365.Max;
            dv[6] = parameter.Ndsa.autoS365.Min;
            dv[7] = parameter.Ndsa.autoS365.Max;
            dv[8] = parameter.Ndsa.autoT420.Min;
            dv[9] = parameter.Ndsa.autoT420.Max;
            dv[10] = parameter.Ndsa.autoS420.Min;
            dv[11] = parameter.Ndsa.autoS420.Max;

            value = BitConverter.GetBytes(parameter.Ndsa.f1);
            dv[12] = (ushort)((value[1] << 8) + value[0]);
            dv[13] = (ushort)((value[3] << 8) + value[2]);

            value = BitConverter.GetBytes(parameter.Ndsa.t1);
            dv[14] = (ushort)((value[1] << 8) + value[0]);
            dv[15] = (ushort)((value[3] << 8) + value[2]);

            value = BitConverter.GetBytes(parameter.Ndsa.t2);
            dv[16] = (ushort)((value[1] << 8) + value[0]);
            dv[17] = (ushort)((value[3] << 8) + value[2]);

            dv[18] = parameter.Ndsa.cT365;
            dv[19] = parameter.Ndsa.cS365;

            dv[20] = parameter.Ndsa.cT420;
            dv[21] = parameter.Ndsa.cS420;

            dv[22] = parameter.Ndsa.t365Di;
            dv[23] = parameter.Ndsa.s365Di;
            dv[24] = parameter.Ndsa.t420Di;
            dv[25] = parameter.Ndsa.s420Di;
            // Returns false on cancellation or any write failure, logging only the failures that
            // are not cancellations.
            Boolean res = false;
            try
            {
                await WriteMultipleRegisters(SlaveAddress, Sp395NdsaReg, dv);
                res = true;
            }
            catch (TaskCanceledException)
            {

            }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }
            return res;
        }
        public async Task<UInt16[]> GetNdsaMaxValue()
        {
            UInt16 reg = Sp395NdsaMaxValueReg;
            UInt16 count = Sp395NdsaMaxValueRegNum;
            try
            {
                ushort[] regValues = await ReadHoldingRegistersAsync(SlaveAddress, reg, count);
                // Returns the one-word array as read, or null when the reply is missing, has the
                // wrong length or the read fails.
                if (regValues != null && regValues.Length == count)
                {
                    return regValues;
                }
            }
            catch (TaskCanceledException)
            {

            }
            catch (IOException ex)
            {
                LogUtil.Info(ex.ToString());
                LogUtil.Info("Connected disconnected!!");
            }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }
            return null;
        }
        public async Task<Boolean> SetNdsaMaxValue(UInt16 MaxValue)
        {
            UInt16 reg = Sp395NdsaMaxValueReg;
            UInt16[] dv = new UInt16[Sp395NdsaMaxValueRegNum];

            // The whole value fits in one register, written through the multi-register call with a
            // one-element array.
            dv[0]= MaxValue;
            Boolean res = false;
            try
            {
                await WriteMultipleRegisters(SlaveAddress, reg, dv);
                res = true;
            }
            catch (TaskCanceledException)
            {

            }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }
            return res;
        }
        public async Task<String> SetHstParameters(SP395HstParameter parameter)
        {
            Byte[] value;
            // Same order as indices 28 to 47 of SetParameters, shifted to start at 0 because the
            // write starts at Sp395HstReg.
            UInt16[] dv = new UInt16[Sp395HstRegNum];

            value = BitConverter.GetBytes(parameter.Hst.f1);
            dv[0] = (ushort)((value[1] << 8) + value[0]);
            dv[1] = (ushort)((value[3] << 8) + value[2]);
            
            value = BitConverter.GetBytes(parameter.Hst.t1);
            dv[2] = (ushort)((value[1] << 8) + value[0]);
            dv[3] = (ushort)((value[3] << 8) + value[2]);

            value = BitConverter.GetBytes(parameter.Hst.t2);
            dv[4] = (ushort)((value[1] << 8) + value[0]);
            dv[5] = (ushort)((value[3] << 8) + value[2]);
            
            value = BitConverter.GetBytes(parameter.Hst.p1);
            dv[6] = (ushort)((value[1] << 8) + value[0]);
            dv[7] = (ushort)((value[3] << 8) + value[2]);

            value = BitConverter.GetBytes(parameter.Hst.p2);
            dv[8] = (ushort)((value[1] << 8) + value[0]);
            dv[9] = (ushort)((value[3] << 8) + value[2]);

            dv[10] = parameter.Hst.t365Di;
            dv[11] = parameter.Hst.s365Di;
            dv[12] = parameter.Hst.t420Di;
            dv[13] = parameter.Hst.s420Di;
            dv[14] = parameter.Hst.avgNum;
            dv[15] = parameter.Hst.cT365;
            dv[16] = parameter.Hst.cS365;
            dv[17] = parameter.Hst.cT420;
            dv[18] = parameter.Hst.cS420;

            dv[19] = parameter.Hst.rsv;

            String res = "failed";
            try
            {
                await WriteMultipleRegisters(SlaveAddress, Sp395HstReg, dv);
                res = "success";
            }
            catch (TaskCanceledException)
            {

            }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }
            return res;
        }
        public async Task<String> SetHstAutoParameters(MaxMin[] Auto)
        {
            UInt16[] dv = new UInt16[Sp395HstAutoRegNum];

            // Each entry fills a Min/Max pair at 2i and 2i+1. With eight words, four entries fill
            // the block and fewer leave the remaining words zero. More entries would index past
            // the array; this loop is outside the try, so that exception reaches the caller.
            for(int i=0;i<Auto.Length;i++)
            {
                dv[2 * i] = Auto[i].Min;
                dv[2 * i+1] = Auto[i].Max;
            }
            // Unlike the other setters, no failure is logged here; any exception just leaves
            // "failed".
            String res = "failed";
            try
            {
                await WriteMultipleRegisters(SlaveAddress, Sp395HstAutoReg, dv);
                res = "success";
            }
            catch (TaskCanceledException)
            {

            }
            catch (Exception)
            {
               
            }
            return res;
        }
        public async Task<Boolean> SetNameConfigPara(SP395NameConfig NameConfig)
        {
            UInt16 reg = Sp395NameConfigReg;
            // Same layout as indices 66 to 81 of SetParameters, shifted to start at 0. The HST
            // flag is at 0, its name at 1 to 5 and its factor at 6 and 7; the NDSA flag is at 8,
            // its name at 9 to 13 and its factor at 14 and 15.
            UInt16[] dv = new UInt16[Sp395NameConfigRegNum];

            dv[0] = NameConfig.HstNameFlag;
            // Pairs of name elements become one word, low element first, and a trailing odd
            // element is dropped.
            for (int i = 0; i < NameConfig.HstName.Length / 2; i++)
            {
                dv[1+i] = (UInt16)((NameConfig.HstName[i * 2 + 1] << 8) + NameConfig.HstName[i * 2]);
            }
            Byte[] value;
            value = BitConverter.GetBytes(NameConfig.HstFactor);
            dv[6] = (ushort)((value[1] << 8) + value[0]);
            dv[7] = (ushort)((value[3] << 8) + value[2]);

            dv[8] = NameConfig.NdsaNameFlag;
            for (int i = 0; i < NameConfig.NdsaName.Length / 2; i++)
            {
                dv[9 + i] = (UInt16)((NameConfig.NdsaName[i * 2 + 1] << 8) + NameConfig.NdsaName[i * 2]);
            }
            value = BitConverter.GetBytes(NameConfig.NdsaFactor);
            dv[14] = (ushort)((value[1] << 8) + value[0]);
            dv[15] = (ushort)((value[3] << 8) + value[2]);
            // Exceptions, including cancellation, are swallowed without logging and return false.
            Boolean result = false;
            try
            {
                await WriteMultipleRegisters(SlaveAddress, reg, dv);
                result = true;
            }
            catch (TaskCanceledException)
            {

            }
            catch (Exception)
            {

            }
            return result;
        }
    }
}
