/*
 * Talks Modbus RTU to an SP910OIL device. It reads and writes calibration curves in two register
 * banks chosen by Is24mm (24 mm from 51500, 16 mm from 50500), the public-parameter block stored
 * right after each bank's last curve, the curve-select and zero registers near 49070, and the
 * product block at 43000. Each method first works out a start address from the address fields and
 * the model types' GetLength() and GetCurveNum(). It then either packs a model object into a
 * ushort array and sends it with WriteMultipleRegisters, or reads holding registers and hands them
 * to the model's Parse. A cancelled task returns the failure value without logging, and any other
 * exception is logged through LogUtil.Info before returning the same failure value.
 */
using System;
using System.Threading.Tasks;
using torsaTix.Model;

namespace torsaTix.Modbus
{
    /// <summary>
    /// Holds no state of its own beyond fixed register addresses; the stream, the slave address and
    /// the raw read/write calls all come from SpXXXModbusRtuMaster.
    /// </summary>
    public class SP910OILModbusRtuMaster : SpXXXModbusRtuMaster
    {
        #region Constructor

        /// <summary>
        /// Start addresses of the two curve banks. Curve n of a bank begins at base + n ×
        /// SP910OIL_T_OiwCurve.GetLength(), and the public-parameter block follows the bank's last
        /// curve.
        /// </summary>
        ushort SP910OIL24mmCurveReg = 51500;
        ushort SP910OIL16mmCurveReg = 50500;

        /// <summary>
        /// The select and zero registers of the two banks interleave: 49070 select 24 mm, 49071
        /// zero 24 mm, 49072 select 16 mm, 49073 zero 16 mm.
        /// </summary>
        ushort SP910OILReadCurve24mmReg = 49070;
        ushort SP910OILReadCurve16mmReg = 49072;
        ushort SP910OILZeroCurve24mmReg = 49071;
        ushort SP910OILZeroCurve16mmReg = 49073;

        /// <summary>
        /// Product settings start at the PTSA product block, 43000, as on the other SP masters,
        /// apart from the curve tables.
        /// </summary>
        ushort SP910OILReg = Sp910PtsaReg;

        /// <summary>
        ///     构造函数
        /// </summary>
        /// <param name="streamResource"></param>
        /// <param name="slaveAddress"></param>
        /// <param name="mac">dtu的mac</param>
        public SP910OILModbusRtuMaster(global::Modbus.IO.IStreamResource streamResource, byte slaveAddress, string mac)
            : base(streamResource, slaveAddress, mac)
        {
        }
        #endregion
        #region Curve
        /// <summary>
        ///     获取单条曲线
        /// </summary>
        /// <param name="Is24mm"></param>
        /// <param name="index">曲线号</param>
        /// <returns></returns>
        public async Task<SP910OIL_T_OiwCurve> GetOneCurve(bool Is24mm, int index)
        {
            // An index at or above the curve count returns null without touching the bus.
            if (index >= SP910OIL_T_OiwPara.GetCurveNum())
                return null;

            SP910OIL_T_OiwCurve parameter = null;
            // Address example: if GetLength() returned 31, index 2 in the 24 mm bank starts at
            // 51500 + 31 × 2 = 51562. The 16 mm branch swaps the base for 50500, giving 50562.
            ushort curveReg = (ushort)(SP910OIL24mmCurveReg + (ushort)SP910OIL_T_OiwCurve.GetLength() * index);
            if (!Is24mm)
                curveReg = (ushort)(SP910OIL16mmCurveReg + (ushort)SP910OIL_T_OiwCurve.GetLength() * index);

            ushort RegNum = (ushort)SP910OIL_T_OiwCurve.GetLength();


            try
            {
                var Reg = await ReadHoldingRegistersAsync(this.SlaveAddress, curveReg, RegNum);
                // A null or short reply leaves parameter null instead of parsing a partial curve.
                // Callers therefore get null alike for a bad index, a cancellation, an error or a
                // short read.
                if (Reg != null && Reg.Length == RegNum)
                {
                    parameter = new SP910OIL_T_OiwCurve();
                    parameter.Parse(Reg);
                }
            }
            catch (System.Threading.Tasks.TaskCanceledException)
            {
                // Cancellation returns without logging, unlike the general catch below.
                return parameter;
            }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }
            return parameter;
        }

        /// <summary>
        ///      配置单条曲线参数
        /// </summary>
        /// <param name="Is24mm"></param>
        /// <param name="index"></param>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public async Task<bool> SetOneCurve(bool Is24mm, int index, SP910OIL_T_OiwCurve parameter)
        {
            // Same upper bound as GetOneCurve; here a rejected index gives false and nothing is
            // written.
            if (index >= SP910OIL_T_OiwPara.GetCurveNum())
                return false;

            ushort curveReg = (ushort)(SP910OIL24mmCurveReg + (ushort)SP910OIL_T_OiwCurve.GetLength() * index);
            if (!Is24mm)
                curveReg = (ushort)(SP910OIL16mmCurveReg + (ushort)SP910OIL_T_OiwCurve.GetLength() * index);

            // Word layout: name from word 0, set points from word 8, raw values from word 11, and
            // LED pairs in words 23–30; any words past that stay zero. parameter is dereferenced
            // outside the try, so it must not be null.
            ushort[] dataArr = new ushort[(ushort)SP910OIL_T_OiwCurve.GetLength()];
            // Name bytes are paired low byte first, so bytes 0x41, 0x42 become the word 0x4241. An
            // odd trailing byte is dropped by the division by two.
            for (int i = 0; i < parameter.Name.Length / 2; i++)
            {
                dataArr[i] = (ushort)((parameter.Name[i * 2 + 1] << 8) + parameter.Name[i * 2]);
            }
            for (int i = 0; i < parameter.SetPoint.Length; i++)
            {
                dataArr[8 + i] = parameter.SetPoint[i];
            }
            for (int i = 0; i < parameter.Raw.Length; i++)
            {
                dataArr[11 + i] = parameter.Raw[i];
            }

            // Each LED takes two words: LedToPDNum in the high byte and LedNum in the low byte,
            // then Current. For example, LedToPDNum 2 and LedNum 5 give 0x0205 (517). The shift
            // has to come before the add, or the two numbers would overlap.
            dataArr[23] = parameter.LEDT365.LedToPDNum;
            dataArr[23] <<= 8;
            dataArr[23] += parameter.LEDT365.LedNum;
            dataArr[24] = parameter.LEDT365.Current;

            dataArr[25] = parameter.LEDS365.LedToPDNum;
            dataArr[25] <<= 8;
            dataArr[25] += parameter.LEDS365.LedNum;
            dataArr[26] = parameter.LEDS365.Current;

            dataArr[27] = parameter.LEDT470.LedToPDNum;
            dataArr[27] <<= 8;
            dataArr[27] += parameter.LEDT470.LedNum;
            dataArr[28] = parameter.LEDT470.Current;

            dataArr[29] = parameter.LEDS470.LedToPDNum;
            dataArr[29] <<= 8;
            dataArr[29] += parameter.LEDS470.LedNum;
            dataArr[30] = parameter.LEDS470.Current;

            // true only when the write finishes without an exception. A cancelled write gives
            // false quietly; any other failure gives false and is logged.
            bool res = false;
            try
            {
                await WriteMultipleRegisters(this.SlaveAddress, curveReg, dataArr);
                res = true;
            }
            catch (System.Threading.Tasks.TaskCanceledException)
            {
                return res;
            }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }
           return res;
        }
        #endregion

        /// <summary>
        ///     读取公共参数
        /// </summary>
        /// <param name="Is24mm"></param>
        /// <returns></returns>
        public async Task<SP910OIL_T_PubPara> GetPubPara(bool Is24mm)
        {
            SP910OIL_T_PubPara parameter = null;
            // The public block starts right after the last curve slot, at base + GetLength() ×
            // GetCurveNum(). For example, with 31-register curves and 10 curves, the 24 mm block
            // starts at 51500 + 310 = 51810.
            ushort offsetReg = (ushort)(SP910OIL24mmCurveReg + (ushort)SP910OIL_T_OiwCurve.GetLength() * SP910OIL_T_OiwPara.GetCurveNum());
            if (!Is24mm)
                offsetReg = (ushort)(SP910OIL16mmCurveReg + (ushort)SP910OIL_T_OiwCurve.GetLength() * SP910OIL_T_OiwPara.GetCurveNum());

            ushort RegNum = (ushort)SP910OIL_T_PubPara.GetLength();

            try
            {
                var Reg = await ReadHoldingRegistersAsync(this.SlaveAddress, offsetReg, RegNum);
                // Same exact-length rule as GetOneCurve: any reply that is not exactly RegNum
                // registers leaves the result null.
                if (Reg != null && Reg.Length == RegNum)
                {
                    parameter = new SP910OIL_T_PubPara();
                    parameter.Parse(Reg);
                }
            }
            catch (System.Threading.Tasks.TaskCanceledException)
            {
                return parameter;
            }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }
            return parameter;
        }

        /// <summary>
        ///     设置公共参数
        /// </summary>
        /// <param name="Is24mm"></param>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public async Task<string> SetPubPara(bool Is24mm, SP910OIL_T_PubPara parameter)
        {
            ushort offsetReg = (ushort)(SP910OIL24mmCurveReg + (ushort)SP910OIL_T_OiwCurve.GetLength() * SP910OIL_T_OiwPara.GetCurveNum());
            if (!Is24mm)
                offsetReg = (ushort)(SP910OIL16mmCurveReg + (ushort)SP910OIL_T_OiwCurve.GetLength() * SP910OIL_T_OiwPara.GetCurveNum());

            // Only words 0–9 are filled, with five 32-bit values in the order MaxS365, MaxS470,
            // Absb365Switch, Absb470Switch, MaxAbsb365. Any further words of the block are sent as
            // zero.
            ushort[] dataArr = new ushort[(ushort)SP910OIL_T_PubPara.GetLength()];


            // BitConverter.GetBytes follows host byte order, so on a little-endian host the first
            // word gets the low 16 bits. Example: bytes 0x02, 0x00, 0x01, 0x00 give dataArr[0] =
            // 0x0002 and dataArr[1] = 0x0001.
            byte[] dataByte = BitConverter.GetBytes(parameter.MaxS365);
            dataArr[0] = (ushort)((dataByte[1] << 8) + dataByte[0]);
            dataArr[1] = (ushort)((dataByte[3] << 8) + dataByte[2]);

            dataByte = BitConverter.GetBytes(parameter.MaxS470);
            dataArr[2] = (ushort)((dataByte[1] << 8) + dataByte[0]);
            dataArr[3] = (ushort)((dataByte[3] << 8) + dataByte[2]);

            dataByte = BitConverter.GetBytes(parameter.Absb365Switch);
            dataArr[4] = (ushort)((dataByte[1] << 8) + dataByte[0]);
            dataArr[5] = (ushort)((dataByte[3] << 8) + dataByte[2]);

            dataByte = BitConverter.GetBytes(parameter.Absb470Switch);
            dataArr[6] = (ushort)((dataByte[1] << 8) + dataByte[0]);
            dataArr[7] = (ushort)((dataByte[3] << 8) + dataByte[2]);

            dataByte = BitConverter.GetBytes(parameter.MaxAbsb365);
            dataArr[8] = (ushort)((dataByte[1] << 8) + dataByte[0]);
            dataArr[9] = (ushort)((dataByte[3] << 8) + dataByte[2]);

            // The result is reported as the text "success" or "failed" rather than as a bool.
            string res = "failed";
            try
            {
                await WriteMultipleRegisters(this.SlaveAddress, offsetReg, dataArr);
                res = "success";
            }
            catch (System.Threading.Tasks.TaskCanceledException)
            {
                return res;
            }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }
            return res;
        }

        /// <summary>
        /// 设置当前仪表读取的曲线
        /// </summary>
        /// <param name="Is24mm"></param>
        /// <param name="Index"></param>
        /// <returns></returns>
        public async Task<bool> SetCurCurveIndex(bool Is24mm, ushort Index)
        {
            // The index is sent as given; unlike GetOneCurve, it is not compared with
            // GetCurveNum().
            ushort offsetReg = SP910OILReadCurve24mmReg;
            if (!Is24mm)
                offsetReg = SP910OILReadCurve16mmReg;

            ushort[] dataArr = new ushort[1];
            dataArr[0] = Index;
            bool res = false;
            try
            {
                await WriteMultipleRegisters(this.SlaveAddress, offsetReg, dataArr);
                res = true;
            }
            catch (System.Threading.Tasks.TaskCanceledException)
            {
                return res;
            }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }
            return res;
        }

        /// <summary>
        ///  获取当前的测试值
        /// </summary>
        /// <param name="Is24mm"></param>
        /// <returns></returns>
        public async Task<ushort[]> GetCurveMeasureValue(bool Is24mm)
        {
            // Stays null on cancellation or error; a successful read is returned raw, without a
            // length check or parsing.
            ushort[] Reg = null;
            ushort offsetReg = SP910OILReadCurve24mmReg;
            if (!Is24mm)
                offsetReg = SP910OILReadCurve16mmReg;

            // Seven registers from 49070 (or 49072) reach 49076 (or 49078), so the read also takes
            // in the zero register and the other bank's select register.
            ushort RegNum = 0x07;
            try
            {
                Reg = await ReadHoldingRegistersAsync(this.SlaveAddress, offsetReg, RegNum);
            }
            catch (System.Threading.Tasks.TaskCanceledException)
            {
                return Reg;
            }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }
            return Reg;
        }

        /// <summary>
        ///  获取当前的零度值
        /// </summary>
        /// <param name="Is24mm"></param>
        /// <returns></returns>
        public async Task<ushort[]> GetCurveZero(bool Is24mm)
        {
            ushort[] Reg = null;
            ushort offsetReg = SP910OILZeroCurve24mmReg;
            if (!Is24mm)
                offsetReg = SP910OILZeroCurve16mmReg;

            // Eight raw registers from 49071 (24 mm) or 49073 (16 mm), returned unchecked, or null
            // on failure.
            ushort RegNum = 0x08;
            try
            {
                Reg = await ReadHoldingRegistersAsync(this.SlaveAddress, offsetReg, RegNum);
            }
            catch (System.Threading.Tasks.TaskCanceledException)
            {
                return Reg;
            }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }
            return Reg;
        }

        /// <summary>
        /// Reads the whole product block from 43000 in one request and parses it only when exactly
        /// SP910OIL.GetLength() registers come back; otherwise the result is null.
        /// </summary>
        public async Task<SP910OIL> GetPtsaParameters()
        {
            SP910OIL parameter = null;

            var RegNum = SP910OIL.GetLength();

            try
            {
                var Reg = await ReadHoldingRegistersAsync(this.SlaveAddress, SP910OILReg, RegNum);
                if (Reg != null && Reg.Length == RegNum)
                {
                    parameter = new SP910OIL();
                    parameter.Parse(Reg);
                }
            }
            catch (System.Threading.Tasks.TaskCanceledException)
            {
                return parameter;
            }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }
            return parameter;
        }

        /// <summary>
        ///     配置产品信息
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public async Task<string> SetPtsaParameters(SP910OIL parameter)
        {
            // Layout: name from word 0, then the t365Di, s365Di, t470Di and s470Di arrays from
            // words 8, 11, 14 and 17, LED entries in words 20–43, and nine 32-bit thresholds in
            // words 44–61.
            ushort[] dataArr = new ushort[SP910OIL.GetLength()];
            // Same low-byte-first pairing of name bytes as SetOneCurve.
            for (int i = 0; i < parameter.Name.Length / 2; i++)
            {
                dataArr[i] = (ushort)((parameter.Name[i * 2 + 1] << 8) + parameter.Name[i * 2]);
            }
            for (int i = 0; i < parameter.t365Di.Length; i++)
            {
                dataArr[8 + i] = parameter.t365Di[i];
            }
            for (int i = 0; i < parameter.s365Di.Length; i++)
            {
                dataArr[11 + i] = parameter.s365Di[i];
            }
            for (int i = 0; i < parameter.t470Di.Length; i++)
            {
                dataArr[14 + i] = parameter.t470Di[i];
            }
            for (int i = 0; i < parameter.s470Di.Length; i++)
            {
                dataArr[17 + i] = parameter.s470Di[i];
            }

            // Twelve LED entries in groups of three: T365 in words 20–25, S365 in 26–31, T470 in
            // 32–37 and S470 in 38–43. Each entry is (PdNum << 8) + LedNum followed by Current, so
            // each LED array needs at least three items.
            dataArr[20] = parameter.T365LedPdNum[0];
            dataArr[20] <<= 8;
            dataArr[20] += parameter.T365LedNum[0];
            dataArr[21] = parameter.T365LedCurrent[0];

            dataArr[22] = parameter.T365LedPdNum[1];
            dataArr[22] <<= 8;
            dataArr[22] += parameter.T365LedNum[1];
            dataArr[23] = parameter.T365LedCurrent[1];

            dataArr[24] = parameter.T365LedPdNum[2];
            dataArr[24] <<= 8;
            dataArr[24] += parameter.T365LedNum[2];
            dataArr[25] = parameter.T365LedCurrent[2];

            dataArr[26] = parameter.S365LedPdNum[0];
            dataArr[26] <<= 8;
            dataArr[26] += parameter.S365LedNum[0];
            dataArr[27] = parameter.S365LedCurrent[0];

            dataArr[28] = parameter.S365LedPdNum[1];
            dataArr[28] <<= 8;
            dataArr[28] += parameter.S365LedNum[1];
            dataArr[29] = parameter.S365LedCurrent[1];

            dataArr[30] = parameter.S365LedPdNum[2];
            dataArr[30] <<= 8;
            dataArr[30] += parameter.S365LedNum[2];
            dataArr[31] = parameter.S365LedCurrent[2];


            dataArr[32] = parameter.T470LedPdNum[0];
            dataArr[32] <<= 8;
            dataArr[32] += parameter.T470LedNum[0];
            dataArr[33] = parameter.T470LedCurrent[0];

            dataArr[34] = parameter.T470LedPdNum[1];
            dataArr[34] <<= 8;
            dataArr[34] += parameter.T470LedNum[1];
            dataArr[35] = parameter.T470LedCurrent[1];

            dataArr[36] = parameter.T470LedPdNum[2];
            dataArr[36] <<= 8;
            dataArr[36] += parameter.T470LedNum[2];
            dataArr[37] = parameter.T470LedCurrent[2];

            dataArr[38] = parameter.S470LedPdNum[0];
            dataArr[38] <<= 8;
            dataArr[38] += parameter.S470LedNum[0];
            dataArr[39] = parameter.S470LedCurrent[0];

            dataArr[40] = parameter.S470LedPdNum[1];
            dataArr[40] <<= 8;
            dataArr[40] += parameter.S470LedNum[1];
            dataArr[41] = parameter.S470LedCurrent[1];

            dataArr[42] = parameter.S470LedPdNum[2];
            dataArr[42] <<= 8;
            dataArr[42] += parameter.S470LedNum[2];
            dataArr[43] = parameter.S470LedCurrent[2];


            // Each threshold fills two words in host byte order, as in SetPubPara. On a
            // little-endian host the low 16 bits go first.
            byte[] dataByte = BitConverter.GetBytes(parameter.minS365);
            dataArr[44] = (ushort)((dataByte[1] << 8) + dataByte[0]);
            dataArr[45] = (ushort)((dataByte[3] << 8) + dataByte[2]);

            dataByte = BitConverter.GetBytes(parameter.minS470);
            dataArr[46] = (ushort)((dataByte[1] << 8) + dataByte[0]);
            dataArr[47] = (ushort)((dataByte[3] << 8) + dataByte[2]);

            dataByte = BitConverter.GetBytes(parameter.maxS365);
            dataArr[48] = (ushort)((dataByte[1] << 8) + dataByte[0]);
            dataArr[49] = (ushort)((dataByte[3] << 8) + dataByte[2]);

            dataByte = BitConverter.GetBytes(parameter.maxS470);
            dataArr[50] = (ushort)((dataByte[1] << 8) + dataByte[0]);
            dataArr[51] = (ushort)((dataByte[3] << 8) + dataByte[2]);

            dataByte = BitConverter.GetBytes(parameter.absb365Switch);
            dataArr[52] = (ushort)((dataByte[1] << 8) + dataByte[0]);
            dataArr[53] = (ushort)((dataByte[3] << 8) + dataByte[2]);

            dataByte = BitConverter.GetBytes(parameter.absb470Switch);
            dataArr[54] = (ushort)((dataByte[1] << 8) + dataByte[0]);
            dataArr[55] = (ushort)((dataByte[3] << 8) + dataByte[2]);

            dataByte = BitConverter.GetBytes(parameter.maxAbsb365);
            dataArr[56] = (ushort)((dataByte[1] << 8) + dataByte[0]);
            dataArr[57] = (ushort)((dataByte[3] << 8) + dataByte[2]);

            dataByte = BitConverter.GetBytes(parameter.minAbsb365Low);
            dataArr[58] = (ushort)((dataByte[1] << 8) + dataByte[0]);
            dataArr[59] = (ushort)((dataByte[3] << 8) + dataByte[2]);

            dataByte = BitConverter.GetBytes(parameter.minAbsb365High);
            dataArr[60] = (ushort)((dataByte[1] << 8) + dataByte[0]);
            dataArr[61] = (ushort)((dataByte[3] << 8) + dataByte[2]);

            string res = "failed";
            try
            {
                // The whole array goes out in one write starting at SP910OILReg; the return text
                // is "success" only if that write completes.
                await WriteMultipleRegisters(this.SlaveAddress, SP910OILReg, dataArr);
                res = "success";
            }
            catch (System.Threading.Tasks.TaskCanceledException)
            {
                return res;
            }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }
            return res;
        }
    }
}
