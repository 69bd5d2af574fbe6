/*
 * Reads and writes an instrument's configuration, calibration-method and measurement registers
 * over Modbus RTU, converting between model objects and raw ushort register arrays. Each getter
 * reads holding registers at a fixed address and length, accepts a reply only when it is the
 * expected length, and passes it to the model's Parse. Each setter places the model's fields at
 * fixed register indexes and sends them with WriteMultipleRegisters, in one request except for
 * SetPtsaProduct. Exceptions thrown by the requests are caught, and the method then returns null,
 * false, "failed" or a sentinel count. The only mutable state is two fields for the third
 * colorimetry table, and ColorimetryGetDefaultMethod3Num must fill the count before
 * ColorimetryGetOneDefaultMethod3 returns any entry.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Modbus.Device;
using Modbus.IO;
using Modbus.Utility;
using torsaTix.Model;

namespace torsaTix.Modbus
{
    /// <summary>
    /// Register map and codec built on SpXXXModbusRtuMaster, which supplies SlaveAddress,
    /// Sp910PtsaReg, Sp910PtsaRegNum, ReadHoldingRegistersAsync, ReadSingleRegister and
    /// WriteMultipleRegisters. Sp910TurbidityReg and Sp910ColorimetryAutoReg are virtual
    /// properties, so a subclass can move those blocks. The LED info block is computed from the
    /// auto block's address, so it moves with that block.
    /// </summary>
    public class SP910ModbusRtuMaster : SpXXXModbusRtuMaster
    {
        /// <summary>
        /// The first fluorescein block spans 50000..50028 (29 registers) and the second spans
        /// 51000..51025 (26 registers). SetFluoresceinParameters1 and SetFluoresceinParameters2
        /// fill every slot of their arrays, so these counts must stay in step with those layouts.
        /// </summary>
        private const ushort Sp910FluoresceinReg1 = 50000;
        private const ushort Sp910FluoresceinReg1Num = 29;
        private const ushort Sp910FluoresceinReg2 = 51000;
        private const ushort Sp910FluoresceinReg2Num = 26;
        
        /// <summary>
        /// Length of the turbidity block. Its start is the overridable Sp910TurbidityReg, so with
        /// the default of 46000 the block covers 46000..46033.
        /// </summary>
        private const ushort Sp910TurbidityRegNum = 34;
        

        /// <summary>
        /// The first method table starts at 44000, with 38 registers per method and 47 methods. It
        /// ends at 44000 + 47*38 - 1 = 45785, just before the default Sp910ColorimetryAutoReg at
        /// 45786.
        /// </summary>
        public const ushort Sp910ColorimetryMethodReg = 44000;
        private const ushort Sp910ColorimetryOneMethodRegNum = 38;
        private const ushort Sp910DefaultMehtodNum = 47;

        /// <summary>
        /// Register 50500 holds the method-2 count that ColorimetryGetDefaultMethod2Num reads, and
        /// Sp910ColorimetryMethod2Reg is the register right after it.
        /// </summary>
        public const ushort Sp910ColorimetryMethod2NumReg = 50500;
        public const ushort Sp910ColorimetryMethod2Reg = 50501;

        /// <summary>
        /// Two-LED table: its count sits at 51500 and method i starts at 51501 + i*38. Both the
        /// getter and the setter refuse indexes of 20 or more.
        /// </summary>
        public const ushort Sp910Color3MethodNumReg = 51500;
        public const ushort Sp910Color3MethodNumRegNum = 1;
        private const ushort Sp910Color3OneMethodRegNum = 38;
        private const ushort SP910Color3DefaultMethodMaxNum = 20;

        /// <summary>
        /// Three-LED table with the same shape as the two-LED one: count at 56000, method i at
        /// 56001 + i*38, and indexes accepted only below 20.
        /// </summary>
        public const ushort Sp910TColorMethodNumReg = 56000;
        public const ushort Sp910TColorMethodNumRegNum = 1;
        private const ushort Sp910TColorOneMethodRegNum = 38;
        private const ushort SP910TColorDefaultMethodMaxNum = 20;


        /// <summary>
        /// Third colorimetry table: its count is at 52000 and its entries start at 52001. The
        /// stride is SP910Method3Led.GetLength() rather than a constant.
        /// </summary>
        private const ushort Sp910ColorimetryMethod3Reg = 52000;
        /// <summary>
        /// Cached entry length, reassigned from SP910Method3Led.GetLength() on every
        /// ColorimetryGetOneDefaultMethod3 call.
        /// </summary>
        private ushort Sp910ColorimetryMethod3RegNum;
        /// <summary>
        /// Entry count of the third table. ColorimetryGetDefaultMethod3Num resets it to 0 and then
        /// stores the device's value. ColorimetryGetOneDefaultMethod3 rejects any index that is not
        /// below it, so until a count read succeeds every index returns null.
        /// </summary>
        private ushort Sp910ColorimetryMethodNum;
        
        /// <summary>
        /// LED count, which sizes the SP910MinMax array in ColorimetryGetAutoCurrentLimit. Several
        /// setters also use this constant as the array index 11.
        /// </summary>
        private const int Sp910ColorimetryLedNum = 11;
        
        /// <summary>
        /// The 22 auto-current registers are 11 Min/Max pairs, one per LED. The 19 LED info
        /// registers start immediately after them.
        /// </summary>
        private const ushort Sp910ColorimetryAutoRegNum = 22;
        private const ushort Sp910ColorimetryLedInfoRegNum = 19;

        /// <summary>
        /// Command and result registers at 49065..49069. Set-sample and slope share the address
        /// 49068, so ColorCalSetSample writes the same register that ColorCalSlope starts reading
        /// from.
        /// </summary>
        private const ushort Sp910ColorSetCurMethodReg = 49065;
        private const ushort Sp910ColorZeroCurMethodReg = 49066;
        private const ushort Sp910ColorCalBlankReg = 49067;
        private const ushort Sp910ColorCalSetSampleReg = 49068;
        private const ushort Sp910ColorCalSlopeReg = 49068;
        private const ushort Sp910ColorResumeDefaultReg = 49069;

        /// <summary>
        /// SP308 layout: the LED number at 43000, 1296 data registers from 43001, and a measure
        /// trigger at 49097.
        /// </summary>
        public const ushort SP308LedNumReg = 43000;
        public const ushort SP308LedNumRegNum = 1;

        public const ushort SP308DataReg = 43001;
        public const ushort SP308DataRegNum = 1296;

        public const ushort SP308MeasureReg = 49097;
        public const ushort SP308MeasureRegNum = 1;

        //reg offset = 42500
        private ushort DeskMenuReg = 42500;
        /// <summary>
        /// Passes the transport, slave address and mac unchanged to the base constructor. The two
        /// third-table fields start at 0, so no method-3 entry can be read before
        /// ColorimetryGetDefaultMethod3Num runs.
        /// </summary>
        public SP910ModbusRtuMaster(IStreamResource streamResource, byte slaveAddress, string mac) :
            base(streamResource, slaveAddress, mac)
        {
        }

        /// <summary>
        /// Reads the desk menu block at 42500, whose length comes from SP910DeskMenu.GelLength(). A
        /// block of up to 50 registers is read in one request. A longer one is read as 50 registers
        /// plus the remainder, joined, and parsed once; for a length of 64 the reads cover
        /// 42500..42549 and 42550..42563. Null is returned if either read is null, short, cancelled
        /// or throws, and the exception is not logged.
        /// </summary>
        public async Task<SP910DeskMenu> GetDeskMenu()
        {
            SP910DeskMenu Menu = null;
            ushort RegAddress = DeskMenuReg;
            ushort numOfPoints = SP910DeskMenu.GelLength();
            // Largest single request used here. SP308ReadData uses the same 50 as its chunk size.
            ushort MaxPack = 50;

            try
            {
                if (numOfPoints <= MaxPack)
                {
                    var registers =
                        await ReadHoldingRegistersAsync(SlaveAddress, RegAddress, numOfPoints);
                    // The reply is parsed only when exactly numOfPoints registers came back;
                    // otherwise Menu stays null.
                    if (registers != null && registers.Length == numOfPoints)
                    {
                        Menu = new SP910DeskMenu();
                        Menu.Parse(registers);
                    }
                }
                else
                {
                    ushort readNum1 = MaxPack;
                    var registers1 = await ReadHoldingRegistersAsync(SlaveAddress, RegAddress,
                        readNum1);
                    if (registers1 != null && registers1.Length == readNum1)
                    {
                        // This inner try covers the second read. The outer handlers cover the
                        // first read. Every failure path leaves Menu null.
                        try
                        {
                            ushort readNum2 = numOfPoints;
                            readNum2 -= readNum1;
                            // Moves the start past the first chunk so the second read continues
                            // from the next address.
                            RegAddress += (ushort) (readNum1);
                            var registers2 = await ReadHoldingRegistersAsync(SlaveAddress,
                                RegAddress, readNum2);

                            if (registers2 != null && registers2.Length ==
                                readNum2)
                            {
                                // Joins the chunks back to back: registers1 fills 0..readNum1-1
                                // and registers2 fills the rest. The two counts add up to
                                // numOfPoints, which is the buffer's length.
                                ushort[] rs = new ushort[numOfPoints];
                                for (int i = 0; i < readNum1; i++)
                                {
                                    rs[i] = registers1[i];

                                }

                                for (int i = 0; i < readNum2; i++)
                                {
                                    rs[readNum1 + i] = registers2[i];
                                }

                                Menu = new SP910DeskMenu();
                                Menu.Parse(rs);
                            }
                        }
                        catch (TaskCanceledException)
                        {
                        }
                        catch (Exception ex)
                        {
                        }
                    }
                }
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception ex)
            {
            }

            return Menu;
        }

        /// <summary>
        /// Packs the eight menu names into one register array and writes it to 42500 in a single
        /// request. Each name starts at offset 0, 8, 16 and so on up to 56. Two elements go into
        /// each register, with the odd-indexed element in the high byte, so elements 0x41 and 0x42
        /// give 0x4241. An odd last element is not written, and registers after a short name stay
        /// 0. Returns true once the write completes and false on cancellation or error.
        /// </summary>
        public async Task<bool> SetDeskMenu(SP910DeskMenu Menu)
        {
            ushort RegAddress = DeskMenuReg;
            // Sized with the same GelLength() the reader uses, so this writes exactly the block
            // that GetDeskMenu reads.
            ushort[] MenuArray = new ushort[SP910DeskMenu.GelLength()];

            for (int i = 0; i < Menu.PtsaName.Length / 2; i++)
            {
                MenuArray[i] = (ushort) ((Menu.PtsaName[i * 2 + 1] << 8) + Menu.PtsaName[i * 2]);
            }

            for (int i = 0; i < Menu.FlcnName.Length / 2; i++)
            {
                MenuArray[8 + i] = (ushort) ((Menu.FlcnName[i * 2 + 1] << 8) + Menu.FlcnName[i * 2]);
            }

            for (int i = 0; i < Menu.ColorName.Length / 2; i++)
            {
                MenuArray[16 + i] = (ushort) ((Menu.ColorName[i * 2 + 1] << 8) + Menu.ColorName[i
                    * 2]);
            }

            for (int i = 0; i < Menu.TurbName.Length / 2; i++)
            {
                MenuArray[24 + i] = (ushort) ((Menu.TurbName[i * 2 + 1] << 8) + Menu.TurbName[i *
                    2]);
            }

            for (int i = 0; i < Menu.PowerName.Length / 2; i++)
            {
                MenuArray[32 + i] = (ushort) ((Menu.PowerName[i * 2 + 1] << 8) + Menu.PowerName[i
                    * 2]);
            }

            for (int i = 0; i < Menu.AbsbName.Length / 2; i++)
            {
                MenuArray[40 + i] = (ushort) ((Menu.AbsbName[i * 2 + 1] << 8) + Menu.AbsbName[i *
                    2]);
            }

            for (int i = 0; i < Menu.CalName.Length / 2; i++)
            {
                MenuArray[48 + i] = (ushort) ((Menu.CalName[i * 2 + 1] << 8) + Menu.CalName[i * 2]);
            }

            for (int i = 0; i < Menu.SysName.Length / 2; i++)
            {
                MenuArray[56 + i] = (ushort) ((Menu.SysName[i * 2 + 1] << 8) + Menu.SysName[i * 2]);
            }

            // Only the write sits inside try. An exception raised while packing, such as from a
            // null name, reaches the caller instead of becoming false.
            bool res = false;
            try
            {
                await WriteMultipleRegisters(SlaveAddress, RegAddress, MenuArray);
                res = true;
            }
            catch (TaskCanceledException)
            {
            }

            catch (Exception ex)
            {

            }

            return res;
        }

        /// <summary>
        /// Reads the 10 registers at 43026..43035 and parses them into SP910PtsaProduct. Any other
        /// reply length, a cancellation or an exception gives null, and exceptions are logged.
        /// </summary>
        public override async Task<SP910PtsaProduct> GetPtsaProduct()
        {
            SP910PtsaProduct parameter = null;
            try
            {
                var registers = await ReadHoldingRegistersAsync(
                    SlaveAddress, 43026, 10);
                if (registers != null && registers.Length == 10)
                {
                    parameter = new SP910PtsaProduct();
                    parameter.Parse(registers);
                }
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }

            return parameter;
        }

        /// <summary>
        /// ModbusUtility fills a ten-register buffer, with the name from index 0 and the factor
        /// from index 8. The buffer is then sent as two five-register requests: 0..4 to 43026 and
        /// 5..9 to 43031. Each half therefore lands where GetPtsaProduct reads it. If the second
        /// write fails, the first half stays written and no result reaches the caller in either
        /// case.
        /// </summary>
        public override async Task SetPtsaProduct(SP910PtsaProduct ptsa, IProgressDialog progress)
        {
            ushort[] reg = new ushort[10];
            //Name
            ModbusUtility.SetString(reg, 0, 16, ptsa.ProductName);
            ModbusUtility.SetSingle(reg, 8, ptsa.ProductFactor);

            try
            {
                // The dialog is optional. With null, every progress update is skipped, and the
                // steps 10, 50 and 100 mark the points before, between and after the two writes.
                if (progress != null)
                {
                    progress.PercentComplete = 10;
                }

                ushort[] name = SubArrayHelper.SubArray<ushort>(reg, 0, 5);
                await WriteMultipleRegisters(SlaveAddress, 43026, name);

                if (progress != null)
                {
                    progress.PercentComplete = 50;
                }

                ushort[] factor = SubArrayHelper.SubArray<ushort>(reg, 5, 5);
                await WriteMultipleRegisters(SlaveAddress, 43031, factor);

                if (progress != null)
                {
                    progress.PercentComplete = 100;
                }
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }
        }

        /// <summary>
        /// Reads the block at the base-defined Sp910PtsaReg with Sp910PtsaRegNum registers. Only a
        /// reply of exactly that length is parsed; otherwise the result is null.
        /// </summary>
        public async Task<SP910PtsaParameter> GetPtsaParameters()
        {
            SP910PtsaParameter parameter = null;
            try
            {
                var registers = await ReadHoldingRegistersAsync(
                    SlaveAddress, Sp910PtsaReg, Sp910PtsaRegNum);
                if (registers != null && registers.Length == Sp910PtsaRegNum)
                {
                    parameter = new SP910PtsaParameter();
                    parameter.Parse(registers);
                }
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }

            return parameter;
        }
        //Reg = 43000 偏移量 = 0   
        public async Task<bool> SetPtsaParameters(SP910PtsaParameter parameter)
        {
            // Sized by the base's Sp910PtsaRegNum. The layout below fills fixed indexes up to 43
            // and then Rsv from 44, and the whole array goes out in one write to Sp910PtsaReg.
            ushort[] registers = new ushort[Sp910PtsaRegNum];
            bool res = false;

            // Four-byte values are split low word first. With BitConverter on a little-endian
            // platform, 1.0f gives the bytes 00 00 80 3F, so registers[0] = 0x0000 and
            // registers[1] = 0x3F80. The same split appears for every two-register field in this
            // class.
            var slopeBytes = BitConverter.GetBytes(parameter.Slope);
            registers[0] = (ushort) ((slopeBytes[1] << 8) + slopeBytes[0]);
            registers[1] = (ushort) ((slopeBytes[3] << 8) + slopeBytes[2]);

            var t1Bytes = BitConverter.GetBytes(parameter.T1);
            registers[2] = (ushort) ((t1Bytes[1] << 8) + t1Bytes[0]);
            registers[3] = (ushort) ((t1Bytes[3] << 8) + t1Bytes[2]);

            var t2Bytes = BitConverter.GetBytes(parameter.T2);
            registers[4] = (ushort) ((t2Bytes[1] << 8) + t2Bytes[0]);
            registers[5] = (ushort) ((t2Bytes[3] << 8) + t2Bytes[2]);

            registers[6] = parameter.T365Di;
            registers[7] = parameter.S365Di;

            registers[8] = parameter.T420Di;
            registers[9] = parameter.S420Di;

            // LED selection word: the photodiode number goes in the high byte and the LED number
            // in the low byte, so PdNum 2 and LedNum 5 give 0x0205. The shift on a ushort keeps 16
            // bits, so a PdNum above 255 loses its upper bits.
            registers[10] = parameter.T365LedPdNum;
            registers[10] <<= 8;
            registers[10] += parameter.T365LedNum;

            registers[11] = parameter.T365LedCurrent;

            registers[12] = parameter.S365LedPdNum;
            registers[12] <<= 8;
            registers[12] += parameter.S365LedNum;

            registers[13] = parameter.S365LedCurrent;

            registers[14] = parameter.T420LedPdNum;
            registers[14] <<= 8;
            registers[14] += parameter.T420LedNum;

            registers[15] = parameter.T420LedCurrent;

            registers[16] = parameter.S420LedPdNum;
            registers[16] <<= 8;
            registers[16] += parameter.S420LedNum;

            registers[17] = parameter.S420LedCurrent;

            var MinRangBytes = BitConverter.GetBytes(parameter.MinRange);
            registers[18] = (ushort) ((MinRangBytes[1] << 8) + MinRangBytes[0]);
            registers[19] = (ushort) ((MinRangBytes[3] << 8) + MinRangBytes[2]);

            var MaxRangeBytes = BitConverter.GetBytes(parameter.MaxRange);
            registers[20] = (ushort) ((MaxRangeBytes[1] << 8) + MaxRangeBytes[0]);
            registers[21] = (ushort) ((MaxRangeBytes[3] << 8) + MaxRangeBytes[2]);

            var ColorLimitBytes = BitConverter.GetBytes(parameter.ColorLimit);
            registers[22] = (ushort) ((ColorLimitBytes[1] << 8) + ColorLimitBytes[0]);
            registers[23] = (ushort) ((ColorLimitBytes[3] << 8) + ColorLimitBytes[2]);

            var TurbBytes = BitConverter.GetBytes(parameter.TurbLimit);
            registers[24] = (ushort) ((TurbBytes[1] << 8) + TurbBytes[0]);
            registers[25] = (ushort) ((TurbBytes[3] << 8) + TurbBytes[2]);

            // Name elements are paired from index 26. The factor is written at 34 afterwards, so
            // the name has registers 26..33, or 16 elements.
            for (int i = 0; i < parameter.ProductName.Length / 2; i++)
            {
                registers[26 + i] = (ushort) ((parameter.ProductName[i * 2 + 1] << 8)
                                              + parameter.ProductName[i * 2]);
            }

            // ModbusUtility.SetSingle places the factor at 34-35. Its word order is defined by
            // that helper, not by the manual split used for the other values.
            ModbusUtility.SetSingle(registers, 34, parameter.ProductFactor);

            // Auto-current limits as Min/Max pairs per channel: T365 at 36-37, S365 at 38-39, T420
            // at 40-41 and S420 at 42-43.
            registers[36] = parameter.T365AutoCurrentMin;
            registers[37] = parameter.T365AutoCurrentMax;

            registers[38] = parameter.S365AutoCurrentMin;
            registers[39] = parameter.S365AutoCurrentMax;

            registers[40] = parameter.T420AutoCurrentMin;
            registers[41] = parameter.T420AutoCurrentMax;

            registers[42] = parameter.S420AutoCurrentMin;
            registers[43] = parameter.S420AutoCurrentMax;

            // Rsv fills from index 44, so 44 plus Rsv's length must not exceed Sp910PtsaRegNum.
            for (int i = 0; i < parameter.Rsv.Length; i++)
            {
                registers[44 + i] = parameter.Rsv[i];
            }

            try
            {
                await WriteMultipleRegisters(SlaveAddress, Sp910PtsaReg, registers);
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

        /// <summary>
        /// Reads registers 50000..50028 into SP910FluoresceinParameter1. The result is null on a
        /// wrong length, a cancellation or a logged exception.
        /// </summary>
        public async Task<SP910FluoresceinParameter1> GetFluoresceinParameters1()
        {
            SP910FluoresceinParameter1 parameter = null;
            try
            {
                var registers = await ReadHoldingRegistersAsync(
                    SlaveAddress, Sp910FluoresceinReg1, Sp910FluoresceinReg1Num);
                if (registers != null && registers.Length == Sp910FluoresceinReg1Num)
                {
                    parameter = new SP910FluoresceinParameter1();
                    parameter.Parse(registers);
                }
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }

            return parameter;
        }
        //Reg = 50000 偏移量 = 0
        public async Task<string> SetFluoresceinParameters1(SP910FluoresceinParameter1 parameter)
        {
            // Layout of the 29 registers: low-range slope 0-1, offset 2-3, S470DiLow 4, PD/LED
            // word 5, Cs470Low 6, Min 7-8, Max 9-10, name from 11, Factor 19-20, low auto min/max
            // 21-22, Cs470Mid 23, S470DiMid 24, mid-range slope 25-26 and offset 27-28.
            ushort[] register1 = new ushort[Sp910FluoresceinReg1Num];

            var slopeBytes = BitConverter.GetBytes(parameter.SlopeLow);
            register1[0] = (ushort) ((slopeBytes[1] << 8) + slopeBytes[0]);
            register1[1] = (ushort) ((slopeBytes[3] << 8) + slopeBytes[2]);

            var offsetBytes = BitConverter.GetBytes(parameter.OffsetLow);
            register1[2] = (ushort) ((offsetBytes[1] << 8) + offsetBytes[0]);
            register1[3] = (ushort) ((offsetBytes[3] << 8) + offsetBytes[2]);

            register1[4] = parameter.S470DiLow;

            // PdNum goes in the high byte and LedNum in the low byte, as in SetPtsaParameters.
            register1[5] = parameter.PdNum;
            register1[5] <<= 8;
            register1[5] += parameter.LedNum;


            register1[6] = parameter.Cs470Low;

            var minBytes = BitConverter.GetBytes(parameter.Min);
            register1[7] = (ushort) ((minBytes[1] << 8) + minBytes[0]);
            register1[8] = (ushort) ((minBytes[3] << 8) + minBytes[2]);

            var maxBytes = BitConverter.GetBytes(parameter.Max);
            register1[9] = (ushort) ((maxBytes[1] << 8) + maxBytes[0]);
            register1[10] = (ushort) ((maxBytes[3] << 8) + maxBytes[2]);

            // The LED-count constant is used here only as the starting index 11. Because Factor
            // starts at 19, the name has registers 11..18, which is 16 elements.
            for (int i = 0; i < parameter.Name.Length / 2; i++)
            {
                register1[Sp910ColorimetryLedNum + i] =
                    (ushort) ((parameter.Name[i * 2 + 1] << 8) + parameter.Name[i * 2]);
            }

            var factorBytes = BitConverter.GetBytes(parameter.Factor);
            register1[19] = (ushort) ((factorBytes[1] << 8) + factorBytes[0]);
            register1[20] = (ushort) ((factorBytes[3] << 8) + factorBytes[2]);

            register1[21] = parameter.AutoMinLow;
            register1[22] = parameter.AutoMaxLow;

            register1[23] = parameter.Cs470Mid;
            register1[24] = parameter.S470DiMid;


            var slopeBytes2 = BitConverter.GetBytes(parameter.SlopeMid);
            register1[25] = (ushort) ((slopeBytes2[1] << 8) + slopeBytes2[0]);
            register1[26] = (ushort) ((slopeBytes2[3] << 8) + slopeBytes2[2]);

            var offsetBytes2 = BitConverter.GetBytes(parameter.OffsetMid);
            register1[27] = (ushort) ((offsetBytes2[1] << 8) + offsetBytes2[0]);
            register1[28] = (ushort) ((offsetBytes2[3] << 8) + offsetBytes2[2]);

            // The outcome is reported as the string "success" or "failed". A cancellation and an
            // error both leave "failed".
            string res = "failed";
            try
            {
                await WriteMultipleRegisters(SlaveAddress, Sp910FluoresceinReg1, register1);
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

        /// <summary>
        /// Reads registers 51000..51025 and parses them into SP910FluoresceinParameter2 only when
        /// exactly 26 arrive.
        /// </summary>
        public async Task<SP910FluoresceinParameter2> GetFluoresceinParameters2()
        {
            SP910FluoresceinParameter2 parameter = null;
            try
            {
                var registers = await ReadHoldingRegistersAsync(
                    SlaveAddress, Sp910FluoresceinReg2, Sp910FluoresceinReg2Num);
                if (registers != null && registers.Length == Sp910FluoresceinReg2Num)
                {
                    parameter = new SP910FluoresceinParameter2();
                    parameter.Parse(registers);
                }
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }

            return parameter;
        }
        //Reg = 51000 偏移量 = 0
        public async Task<string> SetFluoresceinParameters2(SP910FluoresceinParameter2 parameter)
        {
            // Layout of the 26 registers: Cs470High 0, S470DiHigh 1, high-range slope 2-3 and
            // offset 4-5, change limits for low, mid and high at 6-8, mid auto min/max 9-10, and
            // high auto min/max 11-12.
            ushort[] register2 = new ushort[Sp910FluoresceinReg2Num];
            register2[0] = parameter.Cs470High;
            register2[1] = parameter.S470DiHigh;

            var slopeBytes = BitConverter.GetBytes(parameter.SlopeHigh);
            register2[2] = (ushort) ((slopeBytes[1] << 8) + slopeBytes[0]);
            register2[3] = (ushort) ((slopeBytes[3] << 8) + slopeBytes[2]);

            var offsetBytes = BitConverter.GetBytes(parameter.OffsetHigh);
            register2[4] = (ushort) ((offsetBytes[1] << 8) + offsetBytes[0]);
            register2[5] = (ushort) ((offsetBytes[3] << 8) + offsetBytes[2]);

            register2[6] = parameter.ChangeLimitLow;
            register2[7] = parameter.ChangeLimitMid;
            register2[8] = parameter.ChangeLimitHigh;


            register2[9] = parameter.AutoMinMid;
            register2[10] = parameter.AutoMaxMid;
            register2[Sp910ColorimetryLedNum] = parameter.AutoMinHigh;
            register2[12] = parameter.AutoMaxHigh;

            // Rsv fills from index 13, so it can hold at most 13 entries, reaching index 25.
            for (int i = 0; i < parameter.Rsv.Length; i++)
            {
                register2[13 + i] = parameter.Rsv[i];
            }

            string res = "failed";
            try
            {
                await WriteMultipleRegisters(SlaveAddress, Sp910FluoresceinReg2, register2);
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

        /// <summary>
        /// Start of the turbidity block. Both GetTurbiditygParameters and SetTurbidityParameters
        /// use this property, so an override moves reads and writes together.
        /// </summary>
        protected virtual ushort Sp910TurbidityReg => 46000;

        /// <summary>
        /// Reads 34 registers from Sp910TurbidityReg into SP910TurbidityParameter. Anything other
        /// than exactly 34 registers gives null.
        /// </summary>
        public async Task<SP910TurbidityParameter> GetTurbiditygParameters()
        {
            SP910TurbidityParameter parameter = null;
            try
            {
                var registers = await ReadHoldingRegistersAsync(
                    SlaveAddress, Sp910TurbidityReg, Sp910TurbidityRegNum);
                if (registers != null && registers.Length == Sp910TurbidityRegNum)
                {
                    parameter = new SP910TurbidityParameter();
                    parameter.Parse(registers);
                }
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }

            return parameter;
        }
        //Reg = 46000 偏移量 = 0
        public async Task<string> SetTurbidityParameters(SP910TurbidityParameter parameter)
        {
            // Seven two-register values occupy 0..13: low slope, low offset, high slope, high
            // offset, Min, Max and ChangeLimit. After them come the cal limits at 18-19, auto
            // min/max for both ranges at 20-23, and DiLow and DiHigh at 24-25.
            ushort[] register1 = new ushort[Sp910TurbidityRegNum];

            var slopeBytes = BitConverter.GetBytes(parameter.SlopeLow);
            register1[0] = (ushort) ((slopeBytes[1] << 8) + slopeBytes[0]);
            register1[1] = (ushort) ((slopeBytes[3] << 8) + slopeBytes[2]);

            var offsetBytes = BitConverter.GetBytes(parameter.OffsetLow);
            register1[2] = (ushort) ((offsetBytes[1] << 8) + offsetBytes[0]);
            register1[3] = (ushort) ((offsetBytes[3] << 8) + offsetBytes[2]);

            var slopeHighBytes = BitConverter.GetBytes(parameter.SlopeHigh);
            register1[4] = (ushort) ((slopeHighBytes[1] << 8) + slopeHighBytes[0]);
            register1[5] = (ushort) ((slopeHighBytes[3] << 8) + slopeHighBytes[2]);

            var offsetHighBytes = BitConverter.GetBytes(parameter.OffsetHigh);
            register1[6] = (ushort) ((offsetHighBytes[1] << 8) + offsetHighBytes[0]);
            register1[7] = (ushort) ((offsetHighBytes[3] << 8) + offsetHighBytes[2]);

            var minBytes = BitConverter.GetBytes(parameter.Min);
            register1[8] = (ushort) ((minBytes[1] << 8) + minBytes[0]);
            register1[9] = (ushort) ((minBytes[3] << 8) + minBytes[2]);

            var maxBytes = BitConverter.GetBytes(parameter.Max);
            register1[10] = (ushort) ((maxBytes[1] << 8) + maxBytes[0]);
            register1[Sp910ColorimetryLedNum] = (ushort) ((maxBytes[3] << 8) + maxBytes[2]);


            var changeLimitBytes = BitConverter.GetBytes(parameter.ChangeLimit);
            register1[12] = (ushort) ((changeLimitBytes[1] << 8) + changeLimitBytes[0]);
            register1[13] = (ushort) ((changeLimitBytes[3] << 8) + changeLimitBytes[2]);

            // Low-range PD/LED word at 14 with its current at 15; register 16 and current 17 hold
            // the same for the high range.
            register1[14] = parameter.PdNumLow;
            register1[14] <<= 8;
            register1[14] += parameter.LedNumLow;

            register1[15] = parameter.LedCurrentLow;

            register1[16] = parameter.PdNumHigh;
            register1[16] <<= 8;
            register1[16] += parameter.LedNumHigh;

            register1[17] = parameter.LedCurrentHigh;


            register1[18] = parameter.CalLimitLow;
            register1[19] = parameter.CalLimitHigh;

            register1[20] = parameter.AutoMinLow;
            register1[21] = parameter.AutoMaxLow;
            register1[22] = parameter.AutoMinHigh;
            register1[23] = parameter.AutoMaxHigh;

            register1[24] = parameter.DiLow;
            register1[25] = parameter.DiHigh;

            // Each Rsv entry is split into two registers like the four-byte fields. The eight
            // slots 26..33 therefore hold four entries.
            for (int i = 0; i < parameter.Rsv.Length; i++)
            {
                var rsvBytes = BitConverter.GetBytes(parameter.Rsv[i]);
                register1[26 + i * 2] = (ushort) ((rsvBytes[1] << 8) + rsvBytes[0]);
                register1[26 + i * 2 + 1] = (ushort) ((rsvBytes[3] << 8) + rsvBytes[2]);
            }

            string res = "failed";
            try
            {
                await WriteMultipleRegisters(SlaveAddress, Sp910TurbidityReg, register1);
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

        /// <summary>
        /// Reports the fixed table size of 47 without a request. The method is virtual so a
        /// subclass can report a different count.
        /// </summary>
        public virtual Task<int> ColorimetryGetDefaultMethodNum()
        {
            return Task.FromResult<int>(Sp910DefaultMehtodNum);
        }

        /// <summary>
        /// Reads the one count register at 50500 through the base ReadSingleRegister and wraps the
        /// value in a one-element array. A cancellation or any exception gives null, and nothing is
        /// logged.
        /// </summary>
        public async Task<ushort[]> ColorimetryGetDefaultMethod2Num()
        {
            //方法2 个数占用一个寄存器单位
            ushort reg = Sp910ColorimetryMethod2NumReg;
            try
            {
                ushort res = await ReadSingleRegister(reg);
                return new[] {res};
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception ex)
            {
            }

            return null;
        }

        /// <summary>
        /// Reads one 38-register entry of the first table at 44000 + addedOffset + index*38. For
        /// example, index 2 with no offset reads 44076..44113. The reply is parsed only when all 38
        /// registers arrive.
        /// </summary>
        public virtual async Task<SP910Method> ColorimetryGetOneDefaultMethod(ushort index,
            ushort addedOffset = 0)
        {
            // Indexes from 47 upward return null before any address is computed or request is
            // sent.
            if (index >= Sp910DefaultMehtodNum)
            {
                return null;
            }

            SP910Method method = null;

            ushort RegAddress = (ushort) (Sp910ColorimetryMethodReg + addedOffset +
                                          index * Sp910ColorimetryOneMethodRegNum);
            ushort numOfPoints = Sp910ColorimetryOneMethodRegNum;
            try
            {
                var registers =
                    await ReadHoldingRegistersAsync(SlaveAddress, RegAddress, numOfPoints);
                if (registers != null && registers.Length == Sp910ColorimetryOneMethodRegNum)
                {
                    method = new SP910Method();
                    method.Parse(registers);
                }
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }

            return method;
        }
        /// <summary>
        /// Encodes an SP910Method into 38 registers and writes them at 44000 + offset + index*38,
        /// which is the getter's formula. An entry written here can therefore be read back with the
        /// same index and offset.
        /// </summary>
        public virtual async Task<bool> ColorimetrySetOneDefaultMethod(ushort index,
            SP910Method method, ushort offset = 0)
        {
            bool res = false;
            ushort[] registers = new ushort[Sp910ColorimetryOneMethodRegNum];
            // Layout: Id 0, name 1-4, LedNum 5, TimeSec 6-8, Dp0..Dp4 9-18, Max 19-20, Form1/2/3
            // at 21-23, 24-26 and 27-29, three factors 30-35, UnitId/FormId 36, and Disable/DecNum
            // 37.
            registers[0] = method.Id;

            for (int i = 0; i < method.Name.Length / 2; i++)
            {
                registers[1 + i] = (ushort) ((method.Name[i * 2 + 1] << 8) + method.Name[i * 2]);
            }

            registers[5] = method.LedNum;
            // TimeSec and Factor each need at least three entries. With fewer, indexing throws
            // before the write is attempted.
            registers[6] = method.TimeSec[0];
            registers[7] = method.TimeSec[1];
            registers[8] = method.TimeSec[2];
            var dp0Bytes = BitConverter.GetBytes(method.Dp0);
            registers[9] = (ushort) ((dp0Bytes[1] << 8) + dp0Bytes[0]);
            registers[10] = (ushort) ((dp0Bytes[3] << 8) + dp0Bytes[2]);

            var dp1Bytes = BitConverter.GetBytes(method.Dp1);
            registers[Sp910ColorimetryLedNum] = (ushort) ((dp1Bytes[1] << 8) + dp1Bytes[0]);
            registers[12] = (ushort) ((dp1Bytes[3] << 8) + dp1Bytes[2]);

            var dp2Bytes = BitConverter.GetBytes(method.Dp2);
            registers[13] = (ushort) ((dp2Bytes[1] << 8) + dp2Bytes[0]);
            registers[14] = (ushort) ((dp2Bytes[3] << 8) + dp2Bytes[2]);

            var dp3Bytes = BitConverter.GetBytes(method.Dp3);
            registers[15] = (ushort) ((dp3Bytes[1] << 8) + dp3Bytes[0]);
            registers[16] = (ushort) ((dp3Bytes[3] << 8) + dp3Bytes[2]);

            var dp4Bytes = BitConverter.GetBytes(method.Dp4);
            registers[17] = (ushort) ((dp4Bytes[1] << 8) + dp4Bytes[0]);
            registers[18] = (ushort) ((dp4Bytes[3] << 8) + dp4Bytes[2]);

            var maxBytes = BitConverter.GetBytes(method.Max);
            registers[19] = (ushort) ((maxBytes[1] << 8) + maxBytes[0]);
            registers[20] = (ushort) ((maxBytes[3] << 8) + maxBytes[2]);

            for (int i = 0; i < method.Form1.Length / 2; i++)
            {
                registers[21 + i] = (ushort) ((method.Form1[i * 2 + 1] << 8) + method.Form1[i * 2]);
            }

            for (int i = 0; i < method.Form2.Length / 2; i++)
            {
                registers[24 + i] = (ushort) ((method.Form2[i * 2 + 1] << 8) + method.Form2[i * 2]);
            }

            for (int i = 0; i < method.Form3.Length / 2; i++)
            {
                registers[27 + i] = (ushort) ((method.Form3[i * 2 + 1] << 8) + method.Form3[i * 2]);
            }

            var factor1Bytes = BitConverter.GetBytes(method.Factor[0]);
            registers[30] = (ushort) ((factor1Bytes[1] << 8) + factor1Bytes[0]);
            registers[31] = (ushort) ((factor1Bytes[3] << 8) + factor1Bytes[2]);

            var factor2Bytes = BitConverter.GetBytes(method.Factor[1]);
            registers[32] = (ushort) ((factor2Bytes[1] << 8) + factor2Bytes[0]);
            registers[33] = (ushort) ((factor2Bytes[3] << 8) + factor2Bytes[2]);

            var factor3Bytes = BitConverter.GetBytes(method.Factor[2]);
            registers[34] = (ushort) ((factor3Bytes[1] << 8) + factor3Bytes[0]);
            registers[35] = (ushort) ((factor3Bytes[3] << 8) + factor3Bytes[2]);

            // In each byte pair the first field is the high byte, so UnitId 3 and FormId 1 give
            // 0x0301.
            registers[36] = (ushort) ((method.UnitId << 8) + method.FormId);
            registers[37] = (ushort) ((method.Disable << 8) + method.DecNum);

            res = false;
            try
            {
                await WriteMultipleRegisters(SlaveAddress,
                    (ushort) (Sp910ColorimetryMethodReg + offset + index *
                        Sp910ColorimetryOneMethodRegNum),
                    registers);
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
        
        
        /// <summary>
        /// Reads the two-LED table count from 51500. A cancellation returns 0xFFFF. A reply that is
        /// null or not exactly one register also ends in the general catch, so it returns 0xFFFF
        /// too after logging. Callers must treat 0xFFFF as a failure, not as a count.
        /// </summary>
        public virtual async Task<ushort> DColorGetDefaultMethodNum()
        {
            ushort[] Reg = null;

            ushort RegAddress = Sp910Color3MethodNumReg;
            ushort numOfPoints = Sp910Color3MethodNumRegNum;
            try
            {
                var registers =
                    await ReadHoldingRegistersAsync(SlaveAddress, RegAddress, numOfPoints);
                if (registers != null && registers.Length == numOfPoints)
                {
                    Reg = new ushort[numOfPoints];
                    Reg[0] = registers[0];
                }

                return Reg[0];
            }
            catch (TaskCanceledException)
            {
                return 0xFFFF;
            }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
                return 0xFFFF;
            }
        }

        /// <summary>
        /// Reads one entry of the two-LED table at 51501 + addedOffset + index*38 and parses it
        /// into SP910Method_2LED. For example, index 1 reads 51539..51576. Indexes of 20 or more
        /// return null without a request.
        /// </summary>
        public async Task<SP910Method_2LED> DColorGetOneDefaultMethod(ushort index,
            ushort addedOffset = 0)
        {
            if (index >= SP910Color3DefaultMethodMaxNum)
            {
                return null;
            }

            SP910Method_2LED method = null;

            // The +1 skips the count register at 51500, so entry 0 starts at 51501.
            ushort RegAddress = (ushort) (Sp910Color3MethodNumReg + 1 + addedOffset + index *
                Sp910Color3OneMethodRegNum);
            ushort numOfPoints = Sp910Color3OneMethodRegNum;
            try
            {
                var registers =
                    await ReadHoldingRegistersAsync(SlaveAddress, RegAddress, numOfPoints);
                if (registers != null && registers.Length == Sp910Color3OneMethodRegNum)
                {
                    method = new SP910Method_2LED();
                    method.Parse(registers);
                }
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }

            return method;
        }

        /// <summary>
        /// Uses the same address formula as DColorGetOneDefaultMethod, so an entry written here is
        /// read back at the same index and offset. Indexes of 20 or more return false before any
        /// encoding.
        /// </summary>
        public virtual async Task<bool> DColorSetOneDefaultMethod(ushort index,
            SP910Method_2LED method, ushort offset = 0)
        {
            if (index >= SP910Color3DefaultMethodMaxNum)
            {
                return false;
            }

            bool res = false;
            ushort[] registers = new ushort[Sp910Color3OneMethodRegNum];
            // Layout: Id 0, name 1-4, LED/current pairs 5-8, TimeSec 9-11, Dp0..Dp2 12-17, Max
            // 18-19, forms 20-28, factors 29-34. The byte-pair words UnitId/FormId, Disable/DecNum
            // and Rsv/SubAddBits sit at 35-37, with the first of each pair in the high byte.
            registers[0] = method.Id;

            for (int i = 0; i < method.Name.Length / 2; i++)
            {
                registers[1 + i] = (ushort) ((method.Name[i * 2 + 1] << 8) + method.Name[i * 2]);
            }

            registers[5] = method.LedNum1;
            registers[6] = method.LedCur1;
            registers[7] = method.LedNum2;
            registers[8] = method.LedCur2;
            registers[9] = method.TimeSec[0];
            registers[10] = method.TimeSec[1];
            registers[Sp910ColorimetryLedNum] = method.TimeSec[2];

            var dp0Bytes = BitConverter.GetBytes(method.Dp0);
            registers[12] = (ushort) ((dp0Bytes[1] << 8) + dp0Bytes[0]);
            registers[13] = (ushort) ((dp0Bytes[3] << 8) + dp0Bytes[2]);

            var dp1Bytes = BitConverter.GetBytes(method.Dp1);
            registers[14] = (ushort) ((dp1Bytes[1] << 8) + dp1Bytes[0]);
            registers[15] = (ushort) ((dp1Bytes[3] << 8) + dp1Bytes[2]);

            var dp2Bytes = BitConverter.GetBytes(method.Dp2);
            registers[16] = (ushort) ((dp2Bytes[1] << 8) + dp2Bytes[0]);
            registers[17] = (ushort) ((dp2Bytes[3] << 8) + dp2Bytes[2]);

            var maxBytes = BitConverter.GetBytes(method.Max);
            registers[18] = (ushort) ((maxBytes[1] << 8) + maxBytes[0]);
            registers[19] = (ushort) ((maxBytes[3] << 8) + maxBytes[2]);

            for (int i = 0; i < method.Form1.Length / 2; i++)
            {
                registers[20 + i] = (ushort) ((method.Form1[i * 2 + 1] << 8) + method.Form1[i * 2]);
            }

            for (int i = 0; i < method.Form2.Length / 2; i++)
            {
                registers[23 + i] = (ushort) ((method.Form2[i * 2 + 1] << 8) + method.Form2[i * 2]);
            }

            for (int i = 0; i < method.Form3.Length / 2; i++)
            {
                registers[26 + i] = (ushort) ((method.Form3[i * 2 + 1] << 8) + method.Form3[i * 2]);
            }

            var factor1Bytes = BitConverter.GetBytes(method.Factor[0]);
            registers[29] = (ushort) ((factor1Bytes[1] << 8) + factor1Bytes[0]);
            registers[30] = (ushort) ((factor1Bytes[3] << 8) + factor1Bytes[2]);

            var factor2Bytes = BitConverter.GetBytes(method.Factor[1]);
            registers[31] = (ushort) ((factor2Bytes[1] << 8) + factor2Bytes[0]);
            registers[32] = (ushort) ((factor2Bytes[3] << 8) + factor2Bytes[2]);

            var factor3Bytes = BitConverter.GetBytes(method.Factor[2]);
            registers[33] = (ushort) ((factor3Bytes[1] << 8) + factor3Bytes[0]);
            registers[34] = (ushort) ((factor3Bytes[3] << 8) + factor3Bytes[2]);

            registers[35] = (ushort) ((method.UnitId << 8) + method.FormId);
            registers[36] = (ushort) ((method.Disable << 8) + method.DecNum);
            registers[37] = (ushort) ((method.Rsv << 8) + method.SubAddBits);

            ushort RegAddress = (ushort) (Sp910Color3MethodNumReg + 1 + offset + index *
                Sp910Color3OneMethodRegNum);

            res = false;
            try
            {
                await WriteMultipleRegisters(SlaveAddress, RegAddress, registers);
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
        
        /// <summary>
        /// Reads the three-LED count from 56000 and returns it as an int, so that failure can be
        /// -1. A null or wrongly sized reply also reaches the general catch and returns -1 after
        /// logging.
        /// </summary>
        public async Task<int> TColorGetDefaultMethodNum()
        {
            ushort[] Reg = null;

            ushort RegAddress = Sp910TColorMethodNumReg;
            ushort numOfPoints = Sp910TColorMethodNumRegNum;
            try
            {
                var registers =
                    await ReadHoldingRegistersAsync(SlaveAddress, RegAddress, numOfPoints);
                if (registers != null && registers.Length == numOfPoints)
                {
                    Reg = new ushort[numOfPoints];
                    Reg[0] = registers[0];
                }

                return Reg[0];
            }
            catch (TaskCanceledException)
            {
                return -1;
            }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
                return -1;
            }
        }

        /// <summary>
        /// Reads one entry of the three-LED table at 56001 + addedOffset + index*38 into
        /// SP910Method_3LED. Indexes of 20 or more return null with no request.
        /// </summary>
        public async Task<SP910Method_3LED> TColorGetOneDefaultMethod(ushort index,
            ushort addedOffset = 0)
        {
            if (index >= SP910TColorDefaultMethodMaxNum)
            {
                return null;
            }

            SP910Method_3LED method = null;

            ushort RegAddress = (ushort) (Sp910TColorMethodNumReg + 1 + addedOffset + index *
                Sp910TColorOneMethodRegNum);
            ushort numOfPoints = Sp910TColorOneMethodRegNum;
            try
            {
                var registers =
                    await ReadHoldingRegistersAsync(SlaveAddress, RegAddress, numOfPoints);
                if (registers != null && registers.Length == Sp910TColorOneMethodRegNum)
                {
                    method = new SP910Method_3LED();
                    method.Parse(registers);
                }
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }

            return method;
        }

        /// <summary>
        /// Writes at the same address that TColorGetOneDefaultMethod reads for this index and
        /// offset, with the same limit. An index of 20 or more returns false.
        /// </summary>
        public async Task<bool> TColorSetOneDefaultMethod(ushort index, SP910Method_3LED method,
            ushort offset = 0)
        {
            if (index >= SP910TColorDefaultMethodMaxNum)
            {
                return false;
            }

            bool res = false;
            ushort[] registers = new ushort[Sp910TColorOneMethodRegNum];
            // Layout: Id 0, name 1-4, three LED/current pairs 5-10, TimeSec 11-13, Dp1 14-15, Dp2
            // 16-17, Max 18-19, forms 20-28, factors 29-34 and byte-pair words 35-37. Unlike the
            // two-LED entry, this one has no Dp0 slot.
            registers[0] = method.Id;

            for (int i = 0; i < method.Name.Length / 2; i++)
            {
                registers[1 + i] = (ushort) ((method.Name[i * 2 + 1] << 8) + method.Name[i * 2]);
            }

            registers[5] = method.LedNum1;
            registers[6] = method.LedCur1;
            registers[7] = method.LedNum2;
            registers[8] = method.LedCur2;
            registers[9] = method.LedNum3;
            registers[10] = method.LedCur3;
            registers[Sp910ColorimetryLedNum] = method.TimeSec[0];
            registers[12] = method.TimeSec[1];
            registers[13] = method.TimeSec[2];

            var dp1Bytes = BitConverter.GetBytes(method.Dp1);
            registers[14] = (ushort) ((dp1Bytes[1] << 8) + dp1Bytes[0]);
            registers[15] = (ushort) ((dp1Bytes[3] << 8) + dp1Bytes[2]);

            var dp2Bytes = BitConverter.GetBytes(method.Dp2);
            registers[16] = (ushort) ((dp2Bytes[1] << 8) + dp2Bytes[0]);
            registers[17] = (ushort) ((dp2Bytes[3] << 8) + dp2Bytes[2]);

            var maxBytes = BitConverter.GetBytes(method.Max);
            registers[18] = (ushort) ((maxBytes[1] << 8) + maxBytes[0]);
            registers[19] = (ushort) ((maxBytes[3] << 8) + maxBytes[2]);

           

            for (int i = 0; i < method.Form1.Length / 2; i++)
            {
                registers[20 + i] = (ushort) ((method.Form1[i * 2 + 1] << 8) + method.Form1[i * 2]);
            }

            for (int i = 0; i < method.Form2.Length / 2; i++)
            {
                registers[23 + i] = (ushort) ((method.Form2[i * 2 + 1] << 8) + method.Form2[i * 2]);
            }

            for (int i = 0; i < method.Form3.Length / 2; i++)
            {
                registers[26 + i] = (ushort) ((method.Form3[i * 2 + 1] << 8) + method.Form3[i * 2]);
            }

            var factor1Bytes = BitConverter.GetBytes(method.Factor[0]);
            registers[29] = (ushort) ((factor1Bytes[1] << 8) + factor1Bytes[0]);
            registers[30] = (ushort) ((factor1Bytes[3] << 8) + factor1Bytes[2]);

            var factor2Bytes = BitConverter.GetBytes(method.Factor[1]);
            registers[31] = (ushort) ((factor2Bytes[1] << 8) + factor2Bytes[0]);
            registers[32] = (ushort) ((factor2Bytes[3] << 8) + factor2Bytes[2]);

            var factor3Bytes = BitConverter.GetBytes(method.Factor[2]);
            registers[33] = (ushort) ((factor3Bytes[1] << 8) + factor3Bytes[0]);
            registers[34] = (ushort) ((factor3Bytes[3] << 8) + factor3Bytes[2]);

            registers[35] = (ushort) ((method.UnitId << 8) + method.FormId);
            registers[36] = (ushort) ((method.Disable << 8) + method.DecNum);
            registers[37] = (ushort) ((method.Rsv << 8) + method.SubAddBits);

            ushort RegAddress = (ushort) (Sp910TColorMethodNumReg + 1 + offset + index *
                Sp910TColorOneMethodRegNum);

            res = false;
            try
            {
                await WriteMultipleRegisters(SlaveAddress, RegAddress, registers);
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

        /// <summary>
        /// Reads the third table's entry count from 52000, stores it in Sp910ColorimetryMethodNum
        /// and returns it. The field is zeroed first, so any failure leaves 0. That includes an
        /// empty reply, which throws on registers[0]. A count of 0 makes
        /// ColorimetryGetOneDefaultMethod3 return null for every index.
        /// </summary>
        public async Task<ushort> ColorimetryGetDefaultMethod3Num()
        {
            Sp910ColorimetryMethodNum = 0;

            ushort RegAddress = Sp910ColorimetryMethod3Reg;
            ushort numOfPoints = 1;
            try
            {
                var registers =
                    await ReadHoldingRegistersAsync(SlaveAddress, RegAddress, numOfPoints);
                // Only null is checked. The count is taken from the first value whatever the reply
                // length.
                if (registers != null)
                {
                    Sp910ColorimetryMethodNum = registers[0];
                }
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }

            return Sp910ColorimetryMethodNum;
        }

        /// <summary>
        /// Depends on an earlier ColorimetryGetDefaultMethod3Num call: while the cached count is 0,
        /// every index returns null. An entry's length comes from SP910Method3Led.GetLength(), and
        /// entry index starts at 52001 + index*length. If GetLength() returns 60, index 1 starts at
        /// 52061.
        /// </summary>
        public async Task<SP910Method3Led> ColorimetryGetOneDefaultMethod3(ushort index)
        {
            if (index >= Sp910ColorimetryMethodNum)
            {
                return null;
            }

            SP910Method3Led method = null;

            // Refreshes the cached length before it is used as both the stride and the expected
            // reply length.
            Sp910ColorimetryMethod3RegNum = SP910Method3Led.GetLength();

            // The +1 skips the count register at 52000.
            ushort RegAddress = (ushort) (Sp910ColorimetryMethod3Reg + 1 + index *
                                          Sp910ColorimetryMethod3RegNum);
            try
            {
                var registers = await ReadHoldingRegistersAsync(SlaveAddress, RegAddress,
                    Sp910ColorimetryMethod3RegNum);
                if (registers != null && registers.Length == Sp910ColorimetryMethod3RegNum)
                {
                    method = new SP910Method3Led();
                    method.Parse(registers);
                }
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }

            return method;
        }

        /// <summary>
        /// Writes one entry of the third table at 52001 + index*GetLength(), the address the getter
        /// reads. The index is not compared with the cached count, and the address uses GetLength()
        /// directly. This method therefore does not depend on ColorimetryGetDefaultMethod3Num.
        /// </summary>
        public async Task<bool> ColorimetrySetOneDefaultMethod3(ushort index, SP910Method3Led method)
        {
            bool res = false;
            // Indexes 0..59 are filled below, so GetLength() must be at least 60. Any registers
            // after 59 are sent as 0.
            ushort[] registers = new ushort[SP910Method3Led.GetLength()];
            registers[0] = method.Id;

            for (int i = 0; i < method.Name.Length / 2; i++)
            {
                registers[1 + i] = (ushort) ((method.Name[i * 2 + 1] << 8) + method.Name[i * 2]);
            }


            // Layout: Id 0, name 1-4, three LED numbers 5-7, TimeSec 8-10, then one two-register
            // value per LED for each field. Dp0 is at 11-16, Dp1 at 17-22, Dp2 at 23-28,
            // ChangeLimit at 29-34 and CalLimit at 35-40. After them come Max 41-42, forms 43-51,
            // factors 52-57, UnitId/FormId 58 and Rsv/DecNum 59.
            registers[5] = method.LedNum_1;
            registers[6] = method.LedNum_2;
            registers[7] = method.LedNum_3;
            registers[8] = method.TimeSec[0];
            registers[9] = method.TimeSec[1];
            registers[10] = method.TimeSec[2];


            var dp0Bytes_1 = BitConverter.GetBytes(method.Dp0_1);
            registers[Sp910ColorimetryLedNum] = (ushort) ((dp0Bytes_1[1] << 8) + dp0Bytes_1[0]);
            registers[12] = (ushort) ((dp0Bytes_1[3] << 8) + dp0Bytes_1[2]);

            var dp0Bytes_2 = BitConverter.GetBytes(method.Dp0_2);
            registers[13] = (ushort) ((dp0Bytes_2[1] << 8) + dp0Bytes_2[0]);
            registers[14] = (ushort) ((dp0Bytes_2[3] << 8) + dp0Bytes_2[2]);

            var dp0Bytes_3 = BitConverter.GetBytes(method.Dp0_3);
            registers[15] = (ushort) ((dp0Bytes_3[1] << 8) + dp0Bytes_3[0]);
            registers[16] = (ushort) ((dp0Bytes_3[3] << 8) + dp0Bytes_3[2]);

            var dp1Bytes_1 = BitConverter.GetBytes(method.Dp1_1);
            registers[17] = (ushort) ((dp1Bytes_1[1] << 8) + dp1Bytes_1[0]);
            registers[18] = (ushort) ((dp1Bytes_1[3] << 8) + dp1Bytes_1[2]);

            var dp1Bytes_2 = BitConverter.GetBytes(method.Dp1_2);
            registers[19] = (ushort) ((dp1Bytes_2[1] << 8) + dp1Bytes_2[0]);
            registers[20] = (ushort) ((dp1Bytes_2[3] << 8) + dp1Bytes_2[2]);

            var dp1Bytes_3 = BitConverter.GetBytes(method.Dp1_3);
            registers[21] = (ushort) ((dp1Bytes_3[1] << 8) + dp1Bytes_3[0]);
            registers[22] = (ushort) ((dp1Bytes_3[3] << 8) + dp1Bytes_3[2]);

            var dp2Bytes_1 = BitConverter.GetBytes(method.Dp2_1);
            registers[23] = (ushort) ((dp2Bytes_1[1] << 8) + dp2Bytes_1[0]);
            registers[24] = (ushort) ((dp2Bytes_1[3] << 8) + dp2Bytes_1[2]);

            var dp2Bytes_2 = BitConverter.GetBytes(method.Dp2_2);
            registers[25] = (ushort) ((dp2Bytes_2[1] << 8) + dp2Bytes_2[0]);
            registers[26] = (ushort) ((dp2Bytes_2[3] << 8) + dp2Bytes_2[2]);

            var dp2Bytes_3 = BitConverter.GetBytes(method.Dp2_3);
            registers[27] = (ushort) ((dp2Bytes_3[1] << 8) + dp2Bytes_3[0]);
            registers[28] = (ushort) ((dp2Bytes_3[3] << 8) + dp2Bytes_3[2]);

            var changeLimitBytes_1 = BitConverter.GetBytes(method.ChangeLimit_1);
            registers[29] = (ushort) ((changeLimitBytes_1[1] << 8) + changeLimitBytes_1[0]);
            registers[30] = (ushort) ((changeLimitBytes_1[3] << 8) + changeLimitBytes_1[2]);

            var changeLimitBytes_2 = BitConverter.GetBytes(method.ChangeLimit_2);
            registers[31] = (ushort) ((changeLimitBytes_2[1] << 8) + changeLimitBytes_2[0]);
            registers[32] = (ushort) ((changeLimitBytes_2[3] << 8) + changeLimitBytes_2[2]);

            var changeLimitBytes_3 = BitConverter.GetBytes(method.ChangeLimit_3);
            registers[33] = (ushort) ((changeLimitBytes_3[1] << 8) + changeLimitBytes_3[0]);
            registers[34] = (ushort) ((changeLimitBytes_3[3] << 8) + changeLimitBytes_3[2]);

            var calLimitBytes_1 = BitConverter.GetBytes(method.CalLimit_1);
            registers[35] = (ushort) ((calLimitBytes_1[1] << 8) + calLimitBytes_1[0]);
            registers[36] = (ushort) ((calLimitBytes_1[3] << 8) + calLimitBytes_1[2]);

            var calLimitBytes_2 = BitConverter.GetBytes(method.CalLimit_2);
            registers[37] = (ushort) ((calLimitBytes_2[1] << 8) + calLimitBytes_2[0]);
            registers[38] = (ushort) ((calLimitBytes_2[3] << 8) + calLimitBytes_2[2]);

            var calLimitBytes_3 = BitConverter.GetBytes(method.CalLimit_3);
            registers[39] = (ushort) ((calLimitBytes_3[1] << 8) + calLimitBytes_3[0]);
            registers[40] = (ushort) ((calLimitBytes_3[3] << 8) + calLimitBytes_3[2]);

            var maxBytes = BitConverter.GetBytes(method.Max);
            registers[41] = (ushort) ((maxBytes[1] << 8) + maxBytes[0]);
            registers[42] = (ushort) ((maxBytes[3] << 8) + maxBytes[2]);

            for (int i = 0; i < method.Form1.Length / 2; i++)
            {
                registers[43 + i] = (ushort) ((method.Form1[i * 2 + 1] << 8) + method.Form1[i * 2]);
            }

            for (int i = 0; i < method.Form2.Length / 2; i++)
            {
                registers[46 + i] = (ushort) ((method.Form2[i * 2 + 1] << 8) + method.Form2[i * 2]);
            }

            for (int i = 0; i < method.Form3.Length / 2; i++)
            {
                registers[49 + i] = (ushort) ((method.Form3[i * 2 + 1] << 8) + method.Form3[i * 2]);
            }

            var factor1Bytes = BitConverter.GetBytes(method.Factor[0]);
            registers[52] = (ushort) ((factor1Bytes[1] << 8) + factor1Bytes[0]);
            registers[53] = (ushort) ((factor1Bytes[3] << 8) + factor1Bytes[2]);

            var factor2Bytes = BitConverter.GetBytes(method.Factor[1]);
            registers[54] = (ushort) ((factor2Bytes[1] << 8) + factor2Bytes[0]);
            registers[55] = (ushort) ((factor2Bytes[3] << 8) + factor2Bytes[2]);

            var factor3Bytes = BitConverter.GetBytes(method.Factor[2]);
            registers[56] = (ushort) ((factor3Bytes[1] << 8) + factor3Bytes[0]);
            registers[57] = (ushort) ((factor3Bytes[3] << 8) + factor3Bytes[2]);


            registers[58] = (ushort) ((method.UnitId << 8) + method.FormId);
            registers[59] = (ushort) ((method.Rsv << 8) + method.DecNum);


            res = false;
            try
            {
                await WriteMultipleRegisters(SlaveAddress,
                    (ushort) (Sp910ColorimetryMethod3Reg + 1 + index *
                        SP910Method3Led.GetLength()),
                    registers);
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

        /// <summary>
        /// Start of the per-LED auto-current limits, 45786 by default. It is virtual, and the LED
        /// info address is derived from it.
        /// </summary>
        protected virtual ushort Sp910ColorimetryAutoReg => 45786;

        /// <summary>
        /// Returns the constant LED count of 11; nothing is read from the device.
        /// </summary>
        public int ColorimetryGetLedNum()
        {
            return Sp910ColorimetryLedNum;
        }

        /// <summary>
        /// Reads the 22 auto-current registers and splits them into 11 SP910MinMax values. LED i
        /// takes registers 2i and 2i+1, so LED 3 gets 6 and 7. The result is null unless exactly 22
        /// registers arrive.
        /// </summary>
        public async Task<SP910MinMax[]> ColorimetryGetAutoCurrentLimit()
        {
            SP910MinMax[] Auto = null;
            try
            {
                var registers = await ReadHoldingRegistersAsync(SlaveAddress,
                    Sp910ColorimetryAutoReg, Sp910ColorimetryAutoRegNum);
                if (registers != null && registers.Length == Sp910ColorimetryAutoRegNum)
                {
                    // The array length is the LED constant 11, and 11 pairs exactly fill the 22
                    // registers.
                    Auto = new SP910MinMax[Sp910ColorimetryLedNum];
                    for (int i = 0; i < Auto.Length; i++)
                    {
                        ushort[] data = new ushort[2];
                        for (int j = 0; j < 2; j++)
                        {
                            data[j] = registers[i * 2 + j];
                        }

                        SP910MinMax parameter = new SP910MinMax();
                        parameter.Parse(data);
                        Auto[i] = parameter;
                    }
                }
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }

            return Auto;
        }

        /// <summary>
        /// Writes each SP910MinMax as Min then Max at 2i and 2i+1 and sends all 22 registers. With
        /// fewer than 11 entries, the remaining pairs are sent as 0 and overwrite those LEDs'
        /// limits on the device.
        /// </summary>
        public async Task<bool> ColorimetrySetAutoCurrentLimit(SP910MinMax[] Auto)
        {
            bool res = false;

            ushort[] registers = new ushort[Sp910ColorimetryAutoRegNum];

            for (int i = 0; i < Auto.Length; i++)
            {
                registers[i * 2] = Auto[i].Min;
                registers[i * 2 + 1] = Auto[i].Max;
            }

            res = false;
            try
            {
                await WriteMultipleRegisters(SlaveAddress, Sp910ColorimetryAutoReg, registers);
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

        /// <summary>
        /// Starts right after the auto block: 45786 + 22 = 45808 by default. It moves with any
        /// override of Sp910ColorimetryAutoReg.
        /// </summary>
        private ushort Sp910ColorimetryLedInfoReg =>
            (ushort) (Sp910ColorimetryAutoReg + Sp910ColorimetryAutoRegNum);

        /// <summary>
        /// Reads the 19 LED info registers into SP910ColorimetryLedInfo. Any other length, a
        /// cancellation or a logged exception gives null.
        /// </summary>
        public async Task<SP910ColorimetryLedInfo> ColorimetryGetLedInfo()
        {
            SP910ColorimetryLedInfo LedInfo = null;
            try
            {
                var registers = await ReadHoldingRegistersAsync(SlaveAddress,
                    Sp910ColorimetryLedInfoReg, Sp910ColorimetryLedInfoRegNum);
                if (registers != null && registers.Length == Sp910ColorimetryLedInfoRegNum)
                {
                    LedInfo = new SP910ColorimetryLedInfo();
                    LedInfo.Parse(registers);
                }
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }

            return LedInfo;
        }

        /// <summary>
        /// Layout of the 19 registers: LedCurrent from 0, so 11 entries fill 0..10. LedToPdMap
        /// bytes 0..10 are paired into 11..16, low byte first. The last map byte shares register 16
        /// with Rsv[0] in the high byte, and Rsv[1]..Rsv[4] are paired into 17 and 18.
        /// </summary>
        public async Task<bool> ColorimetrySetLedInfo(SP910ColorimetryLedInfo ledInfo)
        {
            bool res = false;

            ushort[] registers = new ushort[Sp910ColorimetryLedInfoRegNum];

            for (int i = 0; i < ledInfo.LedCurrent.Length; i++)
            {
                registers[i] = ledInfo.LedCurrent[i];
            }

            // LedToPdMap needs at least 11 entries and Rsv at least 5, or indexing throws before
            // the write.
            registers[Sp910ColorimetryLedNum] = (ushort) ((ledInfo.LedToPdMap[1] << 8) +
                                                          ledInfo.LedToPdMap[0]);

            registers[12] = (ushort) ((ledInfo.LedToPdMap[3] << 8) + ledInfo.LedToPdMap[2]);

            registers[13] = (ushort) ((ledInfo.LedToPdMap[5] << 8) + ledInfo.LedToPdMap[4]);

            registers[14] = (ushort) ((ledInfo.LedToPdMap[7] << 8) + ledInfo.LedToPdMap[6]);

            registers[15] = (ushort) ((ledInfo.LedToPdMap[9] << 8) + ledInfo.LedToPdMap[8]);

            registers[16] = (ushort) ((ledInfo.Rsv[0] << 8) + ledInfo.LedToPdMap[10]);
            registers[17] = (ushort) ((ledInfo.Rsv[2] << 8) + ledInfo.Rsv[1]);
            registers[18] = (ushort) ((ledInfo.Rsv[4] << 8) + ledInfo.Rsv[3]);

            res = false;
            try
            {
                await WriteMultipleRegisters(SlaveAddress, Sp910ColorimetryLedInfoReg,
                    registers);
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

        /// <summary>
        /// Writes MethodID to 49065 as a one-register WriteMultipleRegisters request. Returns true
        /// once the request completes.
        /// </summary>
        public async Task<bool> ColorimetrySetCurMethod(ushort MethodID)
        {
            bool res = false;

            ushort[] registers = new ushort[1];

            registers[0] = MethodID;

            res = false;
            try
            {
                await WriteMultipleRegisters(SlaveAddress, Sp910ColorSetCurMethodReg,
                    registers);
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

        /// <summary>
        /// Reads seven registers, 49065..49071, and returns them raw, without parsing or a length
        /// check. Returns null on cancellation or a logged error. This range includes the start
        /// addresses that the zero, blank, slope and resume-default methods read.
        /// </summary>
        public async Task<ushort[]> ColoremetryReadCurMethod()
        {
            try
            {
                var registers = await ReadHoldingRegistersAsync(SlaveAddress,
                    Sp910ColorSetCurMethodReg, 7);
                if (registers != null)
                {
                    return registers;
                }
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }

            return null;
        }

        /// <summary>
        /// Reads three raw registers, 49066..49068, and returns them unparsed. Returns null if the
        /// read fails or is cancelled.
        /// </summary>
        public async Task<ushort[]> ColorZeroCurMethod()
        {
            try
            {
                var registers = await ReadHoldingRegistersAsync(SlaveAddress,
                    Sp910ColorZeroCurMethodReg, 3);
                if (registers != null)
                {
                    return registers;
                }
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }

            return null;
        }

        /// <summary>
        /// Reads three raw registers starting at 49067, which covers 49067..49069, and returns them
        /// unparsed.
        /// </summary>
        public async Task<ushort[]> ColorCalBlack()
        {
            try
            {
                var registers = await ReadHoldingRegistersAsync(SlaveAddress,
                    Sp910ColorCalBlankReg, 3);
                if (registers != null)
                {
                    return registers;
                }
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }

            return null;
        }
        /// <summary>
        /// Splits the float low word first into 49068 and 49069. On a little-endian platform, a
        /// sample of 2.0f becomes 0x0000 and then 0x4000.
        /// </summary>
        public async Task<bool> ColorCalSetSample(float sample)
        {
            bool res = false;

            ushort[] registers = new ushort[2];
            var sampleBytes = BitConverter.GetBytes(sample);
            registers[0] = (ushort) ((sampleBytes[1] << 8) + sampleBytes[0]);
            registers[1] = (ushort) ((sampleBytes[3] << 8) + sampleBytes[2]);

            res = false;
            try
            {
                await WriteMultipleRegisters(SlaveAddress, Sp910ColorCalSetSampleReg,
                    registers);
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

        /// <summary>
        /// Reads three raw registers, 49068..49070, starting where ColorCalSetSample writes.
        /// </summary>
        public async Task<ushort[]> ColorCalSlope()
        {
            try
            {
                var registers = await ReadHoldingRegistersAsync(SlaveAddress,
                    Sp910ColorCalSlopeReg, 3);
                if (registers != null)
                {
                    return registers;
                }
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }

            return null;
        }

        /// <summary>
        /// Reads five raw registers, 49069..49073. Returns null on failure or cancellation.
        /// </summary>
        public async Task<ushort[]> ColorCalResumeDefault()
        {
            try
            {
                var registers = await ReadHoldingRegistersAsync(SlaveAddress,
                    Sp910ColorResumeDefaultReg, 5);
                if (registers != null)
                {
                    return registers;
                }
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }

            return null;
        }

        /// <summary>
        /// Writes the LED number to 43000 as a single-register block. Returns false on cancellation
        /// or a logged error.
        /// </summary>
        public async Task<bool> SP308SetLedNum(ushort LedNum)
        {
            ushort reg = SP308LedNumReg;
            ushort[] value = new ushort[1];
            value[0] = LedNum;

            try
            {
                await WriteMultipleRegisters(SlaveAddress, reg, value);

                return true;
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }

            return false;
        }

        /// <summary>
        /// Reads the scan data in chunks of at most 50 registers. 1296 registers take 25 full reads
        /// plus a final read of 46. A chunk is added, and count advanced, only when the read
        /// returns data. A failed, short or cancelled read stops the loop.
        /// </summary>
        public async Task<ushort[]> SP308ReadData()
        {
            ushort reg = SP308DataReg;
            ushort regnum = SP308DataRegNum;

            // Buffer for all 1296 registers. It is returned only if every chunk arrived.
            ushort[] Reg = new ushort[regnum];

            ushort count = 0;
            // count is both the next write position in Reg and the offset from 43001.
            while (count < regnum)
            {
                ushort PackNum = 50;
                if ((regnum - count) > 50)
                {
                    PackNum = 50;
                }
                else
                {
                    PackNum = (ushort) (regnum - count);
                }

                try
                {
                    // The address is recomputed from the running count on every pass, so each
                    // chunk reads the addresses after those already collected.
                    reg = (ushort) (SP308DataReg + count);
                    var registers =
                        await ReadHoldingRegistersAsync(SlaveAddress, reg, PackNum);
                    // A reply longer than requested is accepted, and only its first PackNum values
                    // are copied.
                    if (registers != null && registers.Length >= PackNum)
                    {
                        for (int i = 0; i < PackNum; i++)
                        {
                            Reg[count + i] = registers[i];
                        }

                        count += PackNum;
                    }
                    else
                    {
                        break;
                    }
                }
                catch (TaskCanceledException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    LogUtil.Info(ex.ToString());
                    break;
                }
            }

            // Any early stop discards the collected chunks and returns null rather than a partial
            // array.
            if (count < regnum)
            {
                return null;
            }

            return Reg;
        }

        /// <summary>
        /// Writes 1 to 49097 as a one-register request. Returns true when the write completes and
        /// false on cancellation or a logged exception.
        /// </summary>
        public async Task<bool> SP308Measure()
        {
            ushort reg = SP308MeasureReg;
            ushort[] value = new ushort[1];
            value[0] = 0x01;

            try
            {
                await WriteMultipleRegisters(SlaveAddress, reg, value);
                return true;
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception ex)
            {
                LogUtil.Info(ex.ToString());
            }

            return false;
        }
    }
}
