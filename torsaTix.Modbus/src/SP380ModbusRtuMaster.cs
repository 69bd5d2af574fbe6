/*
 * Talks to the SP380 over Modbus RTU, using the SP700 master's holding-register read and write
 * calls. There is one get/set pair per register area: the PTSA block, a second PTSA block of
 * current limits, the fluorescein block, the name/factor configuration, and two SP380P areas that
 * share the SP380P_PPPara layout. Getters read a fixed count and parse only a reply of exactly
 * that length, returning null otherwise. Setters pack fields by hand into a register array (or,
 * for the SP380P areas, take the array from BackParse) and send it in one write. Exceptions from
 * the Modbus calls are caught and reported as null, false or "failed".
 */
using Modbus.Device;
using Modbus.IO;
using System;
using System.Text;
using torsaTix.Model;
using System.Threading.Tasks;

//macro define SP380
namespace torsaTix.Modbus
{
    public class SP380ModbusRtuMaster : SP700ModbusRtuMaster
    {
        //macro define
        const ushort Sp380PtsaReg = 43028;
        /// <summary>
        /// The PTSA block spans 43028 to 43047: five floats in ten registers, followed by ten
        /// single-register fields.
        /// </summary>
        const ushort Sp380PtsaRegNum = 20;
        /// <summary>
        /// The fluorescein block covers 43070 to 43101, ending just before the second PTSA block
        /// begins at 43102.
        /// </summary>
        const ushort Sp380FluoresceinReg = 43070;
        const ushort Sp380FluoresceinRegNum = 32;
        const ushort Sp380PtsaReg2 = 43102;
        /// <summary>
        /// Covers 43102 to 43129: eight limit registers, then reserved values for the remaining
        /// twenty.
        /// </summary>
        const ushort Sp380PtsaRegNum2 = 28;
        /// <summary>
        /// Covers 43132 to 43147: two groups, each made of a flag, five name registers and a
        /// two-register float factor.
        /// </summary>
        const ushort Sp380NameConfigReg = 43132;
        const ushort Sp380NameConfigRegNum = 16;

        //SP380P_PPPara
        public ushort SP380PPtsaParaReg = 43000;
        /// <summary>
        /// The SP380P addresses and counts are public, settable fields, so a caller can change
        /// where the SP380P getters and setters read and write. The counts come from
        /// SP380P_PPPara.GetRegLength() when the object is constructed.
        /// </summary>
        public ushort SP380PPtsaParaRegNum = SP380P_PPPara.GetRegLength();
        /// <summary>
        /// The polymer area uses the same layout and count as the SP380P PTSA area, only at 44000.
        /// </summary>
        public ushort SP380PPoymeraParaReg = 44000;
        public ushort SP380PPolymerParaRegNum = SP380P_PPPara.GetRegLength();

        /// <summary>
        /// Initializes a new instance of the <see cref="SP380ModbusRtuMaster"/> class.
        /// </summary>
        /// <param name="streamResource">Stream resource.</param>
        public SP380ModbusRtuMaster(IStreamResource streamResource,byte slaveAddress,string mac)
            : base(streamResource, slaveAddress,mac)
        {
        }

        //macro
        public async Task<SP380PtsaParametr> GetPtsaParametersAsync()
        {
            // Stays null on cancellation, on any other exception (which is logged) and on a null
            // or wrong-length reply.
            SP380PtsaParametr parameter = null;
            try
            {
                var regValues = 
                    await base.ReadHoldingRegistersAsync(this.SlaveAddress, Sp380PtsaReg, Sp380PtsaRegNum);
                if (null != regValues && regValues.Length == Sp380PtsaRegNum)
                {
                    parameter = new SP380PtsaParametr();
                    parameter.Parse(regValues);
                }
            }
            catch(TaskCanceledException)
            {
            }
            catch (Exception e)
            {
                LogUtil.Info(e.ToString());
            }

            return parameter;
        }

        public async Task<SP380PtsaParametr2> GetPtsaParametersAsync2()
        {
            SP380PtsaParametr2 parameter = null;
            try
            {
                var regValues =
                    await base.ReadHoldingRegistersAsync(this.SlaveAddress, Sp380PtsaReg2, Sp380PtsaRegNum2);
                // Only a reply of exactly 28 registers is parsed.
                if (null != regValues && regValues.Length == Sp380PtsaRegNum2)
                {
                    parameter = new SP380PtsaParametr2();
                    parameter.Parse(regValues);
                }
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception e)
            {
                LogUtil.Info(e.ToString());
            }
            return parameter;
        }

        /// <summary>
        /// Layout: F1, T1, T2, P1 and P2 as floats in 0–9, then the five Di values in 10–14, Ct365
        /// to Cs420 in 15–18, and Rsv in 19. The result is the string "success" or "failed".
        /// </summary>
        public async Task<string> SetPtsaParameterAsync(SP380PtsaParametr parameter)
        {
            ushort[] regByte = new ushort[Sp380PtsaRegNum];
            byte[] tmpData;
            // On a little-endian host, BitConverter bytes 0–1 become the even register and bytes
            // 2–3 the odd one, so 1.0f writes 0x0000 then 0x3F80.
            tmpData = BitConverter.GetBytes(parameter.F1);
            regByte[0] = (ushort)((tmpData[1] << 8) + tmpData[0]);
            regByte[1] = (ushort)((tmpData[3] << 8) + tmpData[2]);
            tmpData = BitConverter.GetBytes(parameter.T1);
            regByte[2] = (ushort)((tmpData[1] << 8) + tmpData[0]);
            regByte[3] = (ushort)((tmpData[3] << 8) + tmpData[2]);
            tmpData = BitConverter.GetBytes(parameter.T2);
            regByte[4] = (ushort)((tmpData[1] << 8) + tmpData[0]);
            regByte[5] = (ushort)((tmpData[3] << 8) + tmpData[2]);
            tmpData = BitConverter.GetBytes(parameter.P1);
            regByte[6] = (ushort)((tmpData[1] << 8) + tmpData[0]);
            regByte[7] = (ushort)((tmpData[3] << 8) + tmpData[2]);
            tmpData = BitConverter.GetBytes(parameter.P2);
            regByte[8] = (ushort)((tmpData[1] << 8) + tmpData[0]);
            regByte[9] = (ushort)((tmpData[3] << 8) + tmpData[2]);

            //reg 10, 
            regByte[10] = (ushort)(parameter.T365Di);
            regByte[11] = (ushort)(parameter.S365Di);
            regByte[12] = (ushort)(parameter.T420Di);
            regByte[13] = (ushort)(parameter.S420Di);
            regByte[14] = (ushort)(parameter.FcDi);
            // These four are assigned without a cast, so their types already convert implicitly to
            // a ushort register.
            regByte[15] = parameter.Ct365;
            regByte[16] = parameter.Cs365;
            regByte[17] = parameter.Ct420;
            regByte[18] = parameter.Cs420;
            regByte[19] = parameter.Rsv;

            string res = "failed";
            try
            {
                await base.WriteMultipleRegisters(this.SlaveAddress, Sp380PtsaReg, regByte);
                res = "success";
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception e)
            {
                LogUtil.Info(e.ToString());
            }
            return res;
        }

        /// <summary>
        /// Writes the eight min/max limits to indices 0–7 and Rsv from index 8. Rsv must have at
        /// most 20 entries; the array is built outside the try, so a longer Rsv throws to the
        /// caller before any write.
        /// </summary>
        public async Task<string> SetPtsaParameterAsync2(SP380PtsaParametr2 parameter)
        {
            ushort[] regByte = new ushort[Sp380PtsaRegNum2];

            regByte[0] = (ushort)(parameter.cT365LimitMin);
            regByte[1] = (ushort)(parameter.cT365LimitMax);
            regByte[2] = (ushort)(parameter.cS365LimitMin);
            regByte[3] = (ushort)(parameter.cS365LimitMax);
            regByte[4] = (ushort)(parameter.cT420LimitMin);
            regByte[5] = (ushort)(parameter.cT420LimitMax);
            regByte[6] = (ushort)(parameter.cS420LimitMin);
            regByte[7] = (ushort)(parameter.cS420LimitMax);
            for(int i=0;i < parameter.Rsv.Length;i++)
            {
                regByte[8 + i] = parameter.Rsv[i];
            }

            string res = "failed";
            try
            {
                await base.WriteMultipleRegisters(this.SlaveAddress, Sp380PtsaReg2, regByte);
                res = "success";
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception e)
            {
                LogUtil.Info(e.ToString());
            }
            return res;
        }

        
        public async Task<SP380FluoresceinParameter> GetFluoresceinParametersAsync()
        {
            SP380FluoresceinParameter parameter = null;
            try
            {
                var regValues =
                    await base.ReadHoldingRegistersAsync(this.SlaveAddress, Sp380FluoresceinReg, Sp380FluoresceinRegNum);
                // Only a reply of exactly 32 registers is parsed; anything else returns null.
                if (null != regValues && regValues.Length == Sp380FluoresceinRegNum)
                {
                    parameter = new SP380FluoresceinParameter();
                    parameter.Parse(regValues);
                }
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception e)
            {
                LogUtil.Info(e.ToString());
            }
            return parameter;
        }

        /// <summary>
        /// Layout: three slopes (0–5) and three offsets (6–11) as floats, then Current and Di
        /// (12–17), three min/max current limits (18–23), three change limits (24–26), and Rsv from
        /// 27. That leaves room for five Rsv entries in the 32-register block.
        /// </summary>
        public async Task<bool> SetFluoresceinParametersAsync(SP380FluoresceinParameter parameter)
        {
            ushort[] regByte = new ushort[Sp380FluoresceinRegNum];
            byte[] tmpData;

            tmpData = BitConverter.GetBytes(parameter.Slope[0]);
            regByte[0] = (ushort)((tmpData[1] << 8) + tmpData[0]);
            regByte[1] = (ushort)((tmpData[3] << 8) + tmpData[2]);
            tmpData = BitConverter.GetBytes(parameter.Slope[1]);
            regByte[2] = (ushort)((tmpData[1] << 8) + tmpData[0]);
            regByte[3] = (ushort)((tmpData[3] << 8) + tmpData[2]);
            tmpData = BitConverter.GetBytes(parameter.Slope[2]);
            regByte[4] = (ushort)((tmpData[1] << 8) + tmpData[0]);
            regByte[5] = (ushort)((tmpData[3] << 8) + tmpData[2]);

            tmpData = BitConverter.GetBytes(parameter.Offset[0]);
            regByte[6] = (ushort)((tmpData[1] << 8) + tmpData[0]);
            regByte[7] = (ushort)((tmpData[3] << 8) + tmpData[2]);
            tmpData = BitConverter.GetBytes(parameter.Offset[1]);
            regByte[8] = (ushort)((tmpData[1] << 8) + tmpData[0]);
            regByte[9] = (ushort)((tmpData[3] << 8) + tmpData[2]);
            tmpData = BitConverter.GetBytes(parameter.Offset[2]);
            regByte[10] = (ushort)((tmpData[1] << 8) + tmpData[0]);
            regByte[11] = (ushort)((tmpData[3] << 8) + tmpData[2]);
            regByte[12] = (ushort)parameter.Current[0];
            regByte[13] = (ushort)parameter.Current[1];
            regByte[14] = (ushort)parameter.Current[2];
            regByte[15] = (ushort)parameter.Di[0];
            regByte[16] = (ushort)parameter.Di[1];
            regByte[17] = (ushort)parameter.Di[2];

            regByte[18] = (ushort)parameter.AutoCurrentLimit[0].Min;
            regByte[19] = (ushort)parameter.AutoCurrentLimit[0].Max;
            regByte[20] = (ushort)parameter.AutoCurrentLimit[1].Min;
            regByte[21] = (ushort)parameter.AutoCurrentLimit[1].Max;
            regByte[22] = (ushort)parameter.AutoCurrentLimit[2].Min;
            regByte[23] = (ushort)parameter.AutoCurrentLimit[2].Max;

            regByte[24] = (ushort)(parameter.ChangeLimit[0]);
            regByte[25] = (ushort)(parameter.ChangeLimit[1]);
            regByte[26] = (ushort)(parameter.ChangeLimit[2]);

            for (int i = 0; i < parameter.Rsv.Length;i++)
            {
                regByte[27 + i] = (ushort)parameter.Rsv[i];
            }

            bool res = false;
            try
            {
                // Any failure, cancellation included, gives false without a log entry.
                await base.WriteMultipleRegisters(this.SlaveAddress, Sp380FluoresceinReg, regByte);
                res = true;
            }
            catch(TaskCanceledException)
            {
            }
            catch (Exception)
            {
            }

            return res;
        }


        /// <summary>
        /// Unlike the PTSA getters, this one does not log exceptions; every failure just returns
        /// null.
        /// </summary>
        public async Task<SP380NameConfig> GetNameConfigPara()
        {
            SP380NameConfig parameter = null;
            ushort startAddress = Sp380NameConfigReg;
            ushort numRegister = Sp380NameConfigRegNum;
            try
            {
                var regValues = await base.ReadHoldingRegistersAsync(this.SlaveAddress, startAddress, numRegister);
                if (null != regValues)
                {
                    if (regValues.Length == numRegister)
                    {
                        parameter = new SP380NameConfig();
                        parameter.Parse(regValues);
                    }
                }
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception)
            {
            }
            return parameter;
        }

        /// <summary>
        /// Two groups of the same shape follow each other: a flag, five name registers and a float
        /// factor. The PTSA group takes indices 0–7 and the fluorescein group 8–15.
        /// </summary>
        public async Task<bool> SetNameConfigPara(SP380NameConfig parameter)
        {
            //String PtsaName
            ushort startAddress = Sp380NameConfigReg;
            ushort[] regByte = new ushort[Sp380NameConfigRegNum];
            byte[] tmpData;

            regByte[0] = (ushort)parameter.PtsaNameFlag;
            //Each register keeps two bytes(char)
            for (int i = 0; i < (parameter.PtsaName.Length / 2); i++)
            {
                // Two name elements go in each register, with the second in the high byte, so "AB"
                // becomes 0x4241. Only Length / 2 pairs are written, so an odd last element is
                // dropped; ten elements fill indices 1–5 exactly.
                regByte[1 + i] =
                    (ushort)((parameter.PtsaName[(i << 1) + 1] << 8) + (parameter.PtsaName[i << 1]));
            }
            tmpData = BitConverter.GetBytes(parameter.PtsaFactor);
            regByte[6] = (ushort)((tmpData[1] << 8) + tmpData[0]);
            regByte[7] = (ushort)((tmpData[3] << 8) + tmpData[2]);

            regByte[8] = (ushort)parameter.FlcnNameFlag;
            //Each register keeps two bytes(char)
            for (int i = 0; i < (parameter.FlcnName.Length / 2); i++)// 10 bytes
            {
                // The fluorescein name is packed the same way into indices 9–13.
                regByte[9 + i] =
                    (ushort)((parameter.FlcnName[(i << 1) + 1] << 8) + (parameter.FlcnName[i << 1]));
            }
            tmpData = BitConverter.GetBytes(parameter.FlcnFactor);
            regByte[14] = (ushort)((tmpData[1] << 8) + tmpData[0]);
            regByte[15] = (ushort)((tmpData[3] << 8) + tmpData[2]);

            bool res = false;
            try
            {
                await base.WriteMultipleRegisters(this.SlaveAddress, startAddress, regByte);
                res = true;
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception e)
            {
                LogUtil.Info(e.ToString());
            }

            return res;
        }

        //sp380p,ptsa para
        public async Task<SP380P_PPPara> SP380PGetPtsaPara()
        {
            SP380P_PPPara para = null;
            ushort startAddress = SP380PPtsaParaReg;
            ushort numRegister = SP380PPtsaParaRegNum;
            try
            {
                var regValues = await base.ReadHoldingRegistersAsync(this.SlaveAddress, startAddress, numRegister);
                if (null != regValues)
                {
                    if (regValues.Length == numRegister)
                    {
                        para = new SP380P_PPPara();
                        para.Parse(regValues);
                    }
                }
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception)
            {
            }
            return para;
        }

        /// <summary>
        /// Returns false without any I/O when para is null, or when BackParse yields an array whose
        /// length differs from GetRegLength().
        /// </summary>
        public async Task<bool> SP380PSetPtsaPara(SP380P_PPPara para)
        {
            if (null == para)
            {
                return false;
            }
            ushort startAddress = this.SP380PPtsaParaReg;
            ushort numRegister = this.SP380PPtsaParaRegNum;
            // BackParse builds the register image, so the packing for this area lives in
            // SP380P_PPPara rather than in this method.
            var sendData = para.BackParse();
            if (sendData.Length != SP380P_PPPara.GetRegLength())
            {
                return false;
            }

            bool res = false;
            try
            {
                // The start address is read from the public field at call time, so a changed
                // SP380PPtsaParaReg takes effect on the next write.
                await base.WriteMultipleRegisters(this.SlaveAddress, startAddress, sendData);
                res = true;
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception e)
            {
                LogUtil.Info(e.ToString());
            }
            return res;
        }

        //sp380p, polymer para
        public async Task<SP380P_PPPara> SP380PGetPolymerPara()
        {
            // Reads from whatever SP380PPoymeraParaReg holds at call time and parses the reply
            // with the same type used for the PTSA area.
            SP380P_PPPara para = null;
            ushort startAddress = SP380PPoymeraParaReg;
            ushort numRegister = SP380PPolymerParaRegNum;
            try
            {
                var regValues = await base.ReadHoldingRegistersAsync(this.SlaveAddress, startAddress, numRegister);
                if (null != regValues)
                {
                    if (regValues.Length == numRegister)
                    {
                        para = new SP380P_PPPara();
                        para.Parse(regValues);
                    }
                }
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception)
            {
            }
            return para;
        }

        /// <summary>
        /// Runs the same null and length checks and single write as SP380PSetPtsaPara, aimed at the
        /// polymer area starting at SP380PPoymeraParaReg.
        /// </summary>
        public async Task<bool> SP380PSetPolymerPara(SP380P_PPPara para)
        {
            if (null == para)
            {
                return false;
            }
            ushort startAddress = this.SP380PPoymeraParaReg;
            ushort numRegister = this.SP380PPolymerParaRegNum;
            var sendData = para.BackParse();
            if (sendData.Length != SP380P_PPPara.GetRegLength())
            {
                return false;
            }

            bool res = false;
            try
            {
                await base.WriteMultipleRegisters(this.SlaveAddress, startAddress, sendData);
                res = true;
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception e)
            {
                LogUtil.Info(e.ToString());
            }
            return res;
        }
    }
}
