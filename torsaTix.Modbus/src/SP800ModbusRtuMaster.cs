/*
 * Reads and writes this instrument model's built-in method tables over Modbus RTU, using the
 * inherited register read/write calls and slave address. Four tables are handled: the colorimetry
 * table, a second table with the same record type and layout, and two tables whose records hold
 * two or three LED number/current pairs. In every table a count register is followed directly by
 * 38-register records, so record n starts at count register + 1 + offset + n × 38. The Get...Num
 * methods read the count, the GetOne methods read one record and pass it to the model's Parse, and
 * the SetOne methods pack a model into 38 registers and send them in one write. Exceptions from
 * the bus calls are caught, so a count becomes -1, a read becomes null and a write becomes false;
 * cancellations are not logged, and every other exception is.
 */
using Modbus.IO;
using System;
using System.Threading.Tasks;
using torsaTix.Model;

namespace torsaTix.Modbus
{
    /// <summary>
    /// Overrides the inherited colorimetry count/get/set calls to use this model's register map and
    /// adds matching methods for three more tables. Apart from constants, the class holds nothing
    /// of its own.
    /// </summary>
    public class SP800ModbusRtuMaster : SP910ModbusRtuMaster
    {
        /// <summary>
        /// Each table is a count register followed by 38-register records, and the first record
        /// starts one register after the count. For example, colorimetry record 0 is at 44001 and
        /// record 1 is at 44039.
        /// </summary>
        public const ushort Sp800ColorimetryMethodNumReg = 44000;      // 比色法中默认方法数量 寄存器(只读)
        public const ushort Sp800ColorimetryMethodNumRegNum = 1;      // 比色法中默认方法数量 寄存器数量
        private const ushort Sp800ColorimetryOneMethodRegNum = 38;       // 比色法中单个默认方法 寄存器数量
        /// <summary>
        /// Any index at or above this is rejected before any bus traffic. With offset 0, the last
        /// allowed record, 63, spans 46395–46432.
        /// </summary>
        private const ushort SP800DefaultColorMethodMaxNum = 64;               // 默认方法最大数量

        public const ushort Sp800Color4MethodNumReg = 52000;      // 四道比色法中默认方法数量 寄存器(只读)
        public const ushort Sp800Color4MethodNumRegNum = 1;      // 四道比色法中默认方法数量 寄存器数量
        private const ushort Sp800Color4OneMethodRegNum = 38;       // 四道比色法中单个默认方法 寄存器数量
        /// <summary>
        /// This table uses the same 64-record limit. With offset 0, index 63 starts at 52001 + 63 ×
        /// 38 = 54395.
        /// </summary>
        private const ushort SP800DefaultColor4MethodMaxNum = 64;               // 默认四道比色法最大数量

        public const ushort Sp800Color2MethodNumReg = 50500;      // 双波长比色法中默认方法数量 寄存器(只读)
        public const ushort Sp800Color2MethodNumRegNum = 1;      // 双波长比色法中默认方法数量 寄存器数量
        private const ushort Sp800Color2OneMethodRegNum = 38;       // 双波长比色法中单个默认方法 寄存器数量
        /// <summary>
        /// Only 20 records are allowed here. With offset 0, index 19 starts at 50501 + 19 × 38 =
        /// 51223 and ends at 51260.
        /// </summary>
        private const ushort SP800Color2DefaultMethodMaxNum = 20;               // 默认双波长比色法最大数量

        public const ushort Sp800TColorMethodNumReg = 54000;      // 浊度法中默认方法数量 寄存器(只读)
        public const ushort Sp800TColorMethodNumRegNum = 1;      // 浊度法中默认方法数量 寄存器数量
        private const ushort Sp800TColorOneMethodRegNum = 38;       // 浊度法中单个默认方法 寄存器数量
        /// <summary>
        /// This table also allows 20 records. With offset 0, index 19 starts at 54001 + 722 =
        /// 54723.
        /// </summary>
        private const ushort SP800TColorDefaultMethodMaxNum = 20;               // 默认浊度法最大数量

        /// <summary>
        /// Passes the stream, slave address and mac straight to the base, with no model-specific
        /// setup.
        /// </summary>
        public SP800ModbusRtuMaster(IStreamResource streamResource, byte slaveAddress, string mac)
            : base(streamResource, slaveAddress, mac)
        {
        }

        /// <summary>
        /// Moves the inherited colorimetry-auto address to 46433, the first register after the last
        /// colorimetry record with offset 0: 44001 + 64 × 38 = 46433.
        /// </summary>
        protected override ushort Sp910ColorimetryAutoReg
        {
            get { return 46433; }
        }

        /// <summary>
        /// Returns this model's fixed address for the inherited turbidity member; no method in this
        /// class reads it.
        /// </summary>
        protected override ushort Sp910TurbidityReg
        {
            get { return 46500; }
        }

        /// <summary>
        /// 获取比色法中默认方法的数量
        /// </summary>
        public override async Task<int> ColorimetryGetDefaultMethodNum()
        {
            ushort[] Reg = null;
            try
            {
                // Reads the single count register. The value is returned as it is, widened to int,
                // so 0–65535 are counts and -1 alone marks failure.
                var values = await base.ReadHoldingRegistersAsync(SlaveAddress, Sp800ColorimetryMethodNumReg, Sp800ColorimetryMethodNumRegNum);
                if (values != null && values.Length == Sp800ColorimetryMethodNumRegNum)
                {
                    Reg = new ushort[1];
                    Reg[0] = values[0];
                }
                // Reg stays null unless the reply holds exactly one register. A missing or short
                // reply therefore makes Reg[0] throw, the general catch logs it, and the method
                // returns -1.
                return Reg[0];
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception e)
            {
                // Only the exception text is logged, so the -1 result does not say which failure
                // happened.
                LogUtil.Info(e.ToString());
            }
            // Reached after a cancellation (not logged) or any other exception (logged). Callers
            // must read -1 as "unknown", not as zero methods.
            return -1;
        }

        /// <summary>
        /// 获取比色法中默认方法的内容
        /// </summary>
        public override async Task<SP910Method> ColorimetryGetOneDefaultMethod(ushort index, ushort addedOffset = 0)
        {
            // An out-of-range index returns null without touching the bus, the same result as a
            // failed read.
            if (index >= SP800DefaultColorMethodMaxNum)
            {
                return null;
            }
            SP910Method method = null;
            try
            {
                // Record address = 44000 + 1 + addedOffset + index × 38, cast to ushort so it
                // wraps modulo 65536 if addedOffset is large. For example, index 3 with
                // addedOffset 0 gives 44115.
                ushort regStart = (ushort)(Sp800ColorimetryMethodNumReg + Sp800ColorimetryMethodNumRegNum + addedOffset + index * Sp800ColorimetryOneMethodRegNum);

                var values = await base.ReadHoldingRegistersAsync(SlaveAddress, regStart, Sp800ColorimetryOneMethodRegNum);              // 比色法中单个默认方法的寄存器数量
                // Only a full 38-register reply is parsed; anything else leaves method null.
                if (values != null && values.Length == Sp800ColorimetryOneMethodRegNum)
                {
                    method = new SP910Method();
                    method.Parse(values);
                }
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception e)
            {
                LogUtil.Info(e.ToString());
            }
            // Null here means an out-of-range index, a short reply, a cancellation or a logged
            // exception; otherwise the parsed record is returned.
            return method;
        }

        /// <summary>
        /// 设置比色法中默认方法的内容
        /// </summary>
        public override async Task<bool> ColorimetrySetOneDefaultMethod(ushort index, SP910Method method, ushort offset = 0)
        {
            // Only the index is checked. The method and its Name, TimeSec, Form and Factor arrays
            // must be non-null, and TimeSec and Factor need at least three entries. Packing runs
            // outside the try, so bad input faults the task instead of returning false.
            if (index >= SP800DefaultColorMethodMaxNum)
            {
                return false;
            }
            bool res = false;
            // Registers not filled below stay 0; for example, reg[3] and reg[4] stay 0 when Name
            // has only 4 bytes.
            ushort[] reg = new ushort[Sp800ColorimetryOneMethodRegNum];    // 比色法中单个默认方法的寄存器数量
            reg[0] = method.Id;
            // Packs Name two bytes per register, with the even byte in the low half: bytes {0x41,
            // 0x42} give reg[1] = 0x4241. Slots 1–4 hold 8 bytes, and an odd last byte is dropped
            // by Length / 2.
            for (int i = 0; i < method.Name.Length / 2; i++)
            {
                reg[1 + i] = (ushort)((method.Name[i * 2 + 1] << 8) + method.Name[i * 2]);
            }
            // LedNum and each of the three TimeSec entries take one whole register.
            reg[5] = method.LedNum;
            reg[6] = method.TimeSec[0];
            reg[7] = method.TimeSec[1];
            reg[8] = method.TimeSec[2];
            // Each value is split from BitConverter.GetBytes (host byte order) into two registers,
            // bytes 0–1 first. For example, bytes {0x00, 0x00, 0x80, 0x3F} give reg[9] = 0x0000
            // and reg[10] = 0x3F80. Dp0–Dp4 and Max fill reg[9]–reg[20] this way, and each must
            // yield at least four bytes.
            var bytes = BitConverter.GetBytes(method.Dp0);
            reg[9] = (ushort)((bytes[1] << 8) + bytes[0]);
            reg[10] = (ushort)((bytes[3] << 8) + bytes[2]);
            bytes = BitConverter.GetBytes(method.Dp1);
            reg[11] = (ushort)((bytes[1] << 8) + bytes[0]);
            reg[12] = (ushort)((bytes[3] << 8) + bytes[2]);
            bytes = BitConverter.GetBytes(method.Dp2);
            reg[13] = (ushort)((bytes[1] << 8) + bytes[0]);
            reg[14] = (ushort)((bytes[3] << 8) + bytes[2]);
            bytes = BitConverter.GetBytes(method.Dp3);
            reg[15] = (ushort)((bytes[1] << 8) + bytes[0]);
            reg[16] = (ushort)((bytes[3] << 8) + bytes[2]);
            bytes = BitConverter.GetBytes(method.Dp4);
            reg[17] = (ushort)((bytes[1] << 8) + bytes[0]);
            reg[18] = (ushort)((bytes[3] << 8) + bytes[2]);
            bytes = BitConverter.GetBytes(method.Max);
            reg[19] = (ushort)((bytes[1] << 8) + bytes[0]);
            reg[20] = (ushort)((bytes[3] << 8) + bytes[2]);
            // Form1, Form2 and Form3 get three registers each (reg[21–23], reg[24–26] and
            // reg[27–29]), packed like Name, so each holds up to 6 bytes.
            for (int i = 0; i < method.Form1.Length / 2; i++)
            {
                reg[21 + i] = (ushort)((method.Form1[i * 2 + 1] << 8) + method.Form1[i * 2]);
            }
            for (int i = 0; i < method.Form2.Length / 2; i++)
            {
                reg[24 + i] = (ushort)((method.Form2[i * 2 + 1] << 8) + method.Form2[i * 2]);
            }
            for (int i = 0; i < method.Form3.Length / 2; i++)
            {
                reg[27 + i] = (ushort)((method.Form3[i * 2 + 1] << 8) + method.Form3[i * 2]);
            }
            // The three Factor values fill reg[30]–reg[35] with the same low-word-first split.
            bytes = BitConverter.GetBytes(method.Factor[0]);
            reg[30] = (ushort)((bytes[1] << 8) + bytes[0]);
            reg[31] = (ushort)((bytes[3] << 8) + bytes[2]);
            bytes = BitConverter.GetBytes(method.Factor[1]);
            reg[32] = (ushort)((bytes[1] << 8) + bytes[0]);
            reg[33] = (ushort)((bytes[3] << 8) + bytes[2]);
            bytes = BitConverter.GetBytes(method.Factor[2]);
            reg[34] = (ushort)((bytes[1] << 8) + bytes[0]);
            reg[35] = (ushort)((bytes[3] << 8) + bytes[2]);
            // Two byte-sized fields share a register, with the first in the high byte: UnitId 2
            // and FormId 5 give 0x0205. Each must fit in 0–255, because a larger low field spills
            // into the high byte and the ushort cast drops bits above 16.
            reg[36] = (ushort)((method.UnitId << 8) + method.FormId);
            reg[37] = (ushort)((method.Disable << 8) + method.DecNum);

            // Offset is added to the table base here, and the index stride only at the write,
            // which gives the same address as the getter. Using += on a ushort wraps modulo 65536.
            ushort regStart = Sp800ColorimetryMethodNumReg + Sp800ColorimetryMethodNumRegNum;
            regStart += offset;

            res = false;
            try
            {
                // The whole 38-register record goes out in one write request. True only means the
                // call returned without throwing.
                await base.WriteMultipleRegisters(SlaveAddress, (ushort)(regStart + index * Sp800ColorimetryOneMethodRegNum), reg);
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

        /// <summary>
        /// Reads the count at 52000 the same way as the colorimetry count: the raw value on
        /// success, or -1 after a cancellation or any error, including a reply that lacks exactly
        /// one register.
        /// </summary>
        public async Task<int> Color4GetDefaultMethodNum()
        {
            ushort[] Reg = null;
            try
            {
                ushort addr = Sp800Color4MethodNumReg;
                ushort num = Sp800Color4MethodNumRegNum;
                var values = await base.ReadHoldingRegistersAsync(SlaveAddress, addr, num);
                if (values != null && values.Length == num)
                {
                    Reg = new ushort[1];
                    Reg[0] = values[0];
                }
                return Reg[0];
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception e)
            {
                LogUtil.Info(e.ToString());
            }
            return -1;
        }

        /// <summary>
        /// Reads one record of the 52000 table into the same model type as colorimetry, at 52001 +
        /// addedOffset + index × 38; for example, index 1 gives 52039.
        /// </summary>
        public async Task<SP910Method> Color4GetOneDefaultMethod(ushort index, ushort addedOffset = 0)
        {
            if (index >= SP800DefaultColor4MethodMaxNum)
            {
                return null;
            }
            SP910Method method = null;
            try
            {
                ushort regStart = (ushort)(Sp800Color4MethodNumReg + Sp800Color4MethodNumRegNum + addedOffset + index * Sp800Color4OneMethodRegNum);

                ushort addr = regStart;
                ushort num = Sp800Color4OneMethodRegNum;
                var values = await base.ReadHoldingRegistersAsync(SlaveAddress, addr, num);
                if (values != null && values.Length == num)
                {
                    method = new SP910Method();
                    method.Parse(values);
                }
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception e)
            {
                LogUtil.Info(e.ToString());
            }
            return method;
        }

        /// <summary>
        /// Packs the same 38-register layout as ColorimetrySetOneDefaultMethod but targets the
        /// 52000 table. The address is fully built before packing, so the write uses regStart
        /// directly.
        /// </summary>
        public async Task<bool> Color4SetOneDefaultMethod(ushort index, SP910Method method, ushort offset = 0)
        {
            if (index >= SP800DefaultColor4MethodMaxNum)
            {
                return false;
            }
            ushort regStart = Sp800Color4MethodNumReg + Sp800Color4MethodNumRegNum;
            regStart += offset;
            // index × 38 is computed as an int and then cast; with index ≤ 63 it is at most 2394.
            regStart += (ushort)(index * Sp800Color4OneMethodRegNum);

            int num = Sp800Color4OneMethodRegNum;
            bool res = false;
            ushort[] Reg = new ushort[num];
            Reg[0] = method.Id;
            for (int i = 0; i < method.Name.Length / 2; i++)
            {
                Reg[1 + i] = (ushort)((method.Name[i * 2 + 1] << 8) + method.Name[i * 2]);
            }
            Reg[5] = method.LedNum;
            Reg[6] = method.TimeSec[0];
            Reg[7] = method.TimeSec[1];
            Reg[8] = method.TimeSec[2];
            var bytes = BitConverter.GetBytes(method.Dp0);
            Reg[9] = (ushort)((bytes[1] << 8) + bytes[0]);
            Reg[10] = (ushort)((bytes[3] << 8) + bytes[2]);
            bytes = BitConverter.GetBytes(method.Dp1);
            Reg[11] = (ushort)((bytes[1] << 8) + bytes[0]);
            Reg[12] = (ushort)((bytes[3] << 8) + bytes[2]);
            bytes = BitConverter.GetBytes(method.Dp2);
            Reg[13] = (ushort)((bytes[1] << 8) + bytes[0]);
            Reg[14] = (ushort)((bytes[3] << 8) + bytes[2]);
            bytes = BitConverter.GetBytes(method.Dp3);
            Reg[15] = (ushort)((bytes[1] << 8) + bytes[0]);
            Reg[16] = (ushort)((bytes[3] << 8) + bytes[2]);
            bytes = BitConverter.GetBytes(method.Dp4);
            Reg[17] = (ushort)((bytes[1] << 8) + bytes[0]);
            Reg[18] = (ushort)((bytes[3] << 8) + bytes[2]);
            bytes = BitConverter.GetBytes(method.Max);
            Reg[19] = (ushort)((bytes[1] << 8) + bytes[0]);
            Reg[20] = (ushort)((bytes[3] << 8) + bytes[2]);
            for (int i = 0; i < method.Form1.Length / 2; i++)
            {
                Reg[21 + i] = (ushort)((method.Form1[i * 2 + 1] << 8) + method.Form1[i * 2]);
            }
            for (int i = 0; i < method.Form2.Length / 2; i++)
            {
                Reg[24 + i] = (ushort)((method.Form2[i * 2 + 1] << 8) + method.Form2[i * 2]);
            }
            for (int i = 0; i < method.Form3.Length / 2; i++)
            {
                Reg[27 + i] = (ushort)((method.Form3[i * 2 + 1] << 8) + method.Form3[i * 2]);
            }
            bytes = BitConverter.GetBytes(method.Factor[0]);
            Reg[30] = (ushort)((bytes[1] << 8) + bytes[0]);
            Reg[31] = (ushort)((bytes[3] << 8) + bytes[2]);
            bytes = BitConverter.GetBytes(method.Factor[1]);
            Reg[32] = (ushort)((bytes[1] << 8) + bytes[0]);
            Reg[33] = (ushort)((bytes[3] << 8) + bytes[2]);
            bytes = BitConverter.GetBytes(method.Factor[2]);
            Reg[34] = (ushort)((bytes[1] << 8) + bytes[0]);
            Reg[35] = (ushort)((bytes[3] << 8) + bytes[2]);
            Reg[36] = (ushort)((method.UnitId << 8) + method.FormId);
            Reg[37] = (ushort)((method.Disable << 8) + method.DecNum);

            res = false;
            try
            {
                // As elsewhere, success means no exception was thrown. The method and its arrays
                // must be non-null, because the packing above is outside the try.
                await base.WriteMultipleRegisters(SlaveAddress, regStart, Reg);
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

        /// <summary>
        /// Reads the count at 50500. It returns -1 on cancellation, on any logged error, or when
        /// the reply does not hold exactly one register.
        /// </summary>
        public async Task<int> Color2GetDefaultMethodNum()
        {
            ushort[] Reg = null;
            try
            {
                ushort addr = Sp800Color2MethodNumReg;
                ushort num = Sp800Color2MethodNumRegNum;
                var values = await base.ReadHoldingRegistersAsync(SlaveAddress, addr, num);
                if (values != null && values.Length == num)
                {
                    Reg = new ushort[1];
                    Reg[0] = values[0];
                }
                return Reg[0];
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception e)
            {
                LogUtil.Info(e.ToString());
            }
            return -1;
        }

        /// <summary>
        /// Follows the same read path as the other tables, but indexes stop at 19 and the 38
        /// registers go to SP910Method_2LED.Parse.
        /// </summary>
        public async Task<SP910Method_2LED> Color2GetOneDefaultMethod(ushort index, ushort addedOffset = 0)
        {
            if (index >= SP800Color2DefaultMethodMaxNum)
            {
                return null;
            }
            SP910Method_2LED method = null;
            try
            {
                ushort regStart = (ushort)(Sp800Color2MethodNumReg + Sp800Color2MethodNumRegNum + addedOffset + index * Sp800Color2OneMethodRegNum);

                ushort addr = regStart;
                ushort num = Sp800Color2OneMethodRegNum;
                var values = await base.ReadHoldingRegistersAsync(SlaveAddress, addr, num);
                if (values != null && values.Length == num)
                {
                    method = new SP910Method_2LED();
                    method.Parse(values);
                }
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception e)
            {
                LogUtil.Info(e.ToString());
            }
            return method;
        }

        /// <summary>
        /// Writes a record whose layout differs from the single-LED one, so the register slots
        /// below are not interchangeable with ColorimetrySetOneDefaultMethod.
        /// </summary>
        public async Task<bool> Color2SetOneDefaultMethod(ushort index, SP910Method_2LED method, ushort offset = 0)
        {
            if (index >= SP800Color2DefaultMethodMaxNum)
            {
                return false;
            }
            bool res = false;
            ushort[] Reg = new ushort[Sp800Color2OneMethodRegNum];
            Reg[0] = method.Id;
            for (int i = 0; i < method.Name.Length / 2; i++)
            {
                Reg[1 + i] = (ushort)((method.Name[i * 2 + 1] << 8) + method.Name[i * 2]);
            }
            // Two LED number/current pairs take reg[5]–reg[8], which moves TimeSec to
            // reg[9]–reg[11].
            Reg[5] = method.LedNum1;
            Reg[6] = method.LedCur1;
            Reg[7] = method.LedNum2;
            Reg[8] = method.LedCur2;
            Reg[9] = method.TimeSec[0];
            Reg[10] = method.TimeSec[1];
            Reg[11] = method.TimeSec[2];
            // Only Dp0–Dp2 are stored (reg[12]–reg[17]). As a result, Max lands at reg[18]–reg[19]
            // and the Form fields start at reg[20], one earlier than in the single-LED record.
            var bytes = BitConverter.GetBytes(method.Dp0);
            Reg[12] = (ushort)((bytes[1] << 8) + bytes[0]);
            Reg[13] = (ushort)((bytes[3] << 8) + bytes[2]);
            bytes = BitConverter.GetBytes(method.Dp1);
            Reg[14] = (ushort)((bytes[1] << 8) + bytes[0]);
            Reg[15] = (ushort)((bytes[3] << 8) + bytes[2]);
            bytes = BitConverter.GetBytes(method.Dp2);
            Reg[16] = (ushort)((bytes[1] << 8) + bytes[0]);
            Reg[17] = (ushort)((bytes[3] << 8) + bytes[2]);
            bytes = BitConverter.GetBytes(method.Max);
            Reg[18] = (ushort)((bytes[1] << 8) + bytes[0]);
            Reg[19] = (ushort)((bytes[3] << 8) + bytes[2]);
            for (int i = 0; i < method.Form1.Length / 2; i++)
            {
                Reg[20 + i] = (ushort)((method.Form1[i * 2 + 1] << 8) + method.Form1[i * 2]);
            }
            for (int i = 0; i < method.Form2.Length / 2; i++)
            {
                Reg[23 + i] = (ushort)((method.Form2[i * 2 + 1] << 8) + method.Form2[i * 2]);
            }
            for (int i = 0; i < method.Form3.Length / 2; i++)
            {
                Reg[26 + i] = (ushort)((method.Form3[i * 2 + 1] << 8) + method.Form3[i * 2]);
            }
            bytes = BitConverter.GetBytes(method.Factor[0]);
            Reg[29] = (ushort)((bytes[1] << 8) + bytes[0]);
            Reg[30] = (ushort)((bytes[3] << 8) + bytes[2]);
            bytes = BitConverter.GetBytes(method.Factor[1]);
            Reg[31] = (ushort)((bytes[1] << 8) + bytes[0]);
            Reg[32] = (ushort)((bytes[3] << 8) + bytes[2]);
            bytes = BitConverter.GetBytes(method.Factor[2]);
            Reg[33] = (ushort)((bytes[1] << 8) + bytes[0]);
            Reg[34] = (ushort)((bytes[3] << 8) + bytes[2]);
            Reg[35] = (ushort)((method.UnitId << 8) + method.FormId);
            Reg[36] = (ushort)((method.Disable << 8) + method.DecNum);
            // The extra last register packs Rsv in the high byte and SubAddBits in the low byte,
            // bringing the record to exactly 38 registers; both must fit in a byte.
            Reg[37] = (ushort)((method.Rsv << 8) + method.SubAddBits);

            // Address = 50501 + offset + index × 38; for example, index 2 with offset 0 gives
            // 50577.
            ushort regStart = Sp800Color2MethodNumReg + Sp800Color2MethodNumRegNum;
            regStart += offset;
            regStart += (ushort)(index * Sp800Color2OneMethodRegNum);

            res = false;
            try
            {
                await base.WriteMultipleRegisters(SlaveAddress, regStart, Reg);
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

        /// <summary>
        /// Reads the count at 54000, with -1 for a cancellation, a logged error or a reply that
        /// lacks exactly one register.
        /// </summary>
        public async Task<int> TColorGetDefaultMethodNum()
        {
            ushort[] Reg = null;
            try
            {
                ushort addr = Sp800TColorMethodNumReg;
                ushort num = Sp800TColorMethodNumRegNum;
                var values = await base.ReadHoldingRegistersAsync(SlaveAddress, addr, num);
                if (values != null && values.Length == num)
                {
                    Reg = new ushort[1];
                    Reg[0] = values[0];
                }
                return Reg[0];
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception e)
            {
                LogUtil.Info(e.ToString());
            }
            return -1;
        }

        /// <summary>
        /// Reads a record of the 54000 table into SP910Method_3LED, at 54001 + addedOffset + index
        /// × 38, for indexes 0–19.
        /// </summary>
        public async Task<SP910Method_3LED> TColorGetOneDefaultMethod(ushort index, ushort addedOffset = 0)
        {
            if (index >= SP800TColorDefaultMethodMaxNum)
            {
                return null;
            }
            SP910Method_3LED method = null;
            try
            {
                ushort regStart = (ushort)(Sp800TColorMethodNumReg + Sp800TColorMethodNumRegNum + addedOffset + index * Sp800TColorOneMethodRegNum);

                ushort addr = regStart;
                ushort num = Sp800TColorOneMethodRegNum;
                var values = await base.ReadHoldingRegistersAsync(SlaveAddress, addr, num);
                if (values != null && values.Length == num)
                {
                    method = new SP910Method_3LED();
                    method.Parse(values);
                }
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception e)
            {
                LogUtil.Info(e.ToString());
            }
            return method;
        }

        /// <summary>
        /// Three LED number/current pairs fill reg[5]–reg[10] and TimeSec fills reg[11]–reg[13].
        /// There is no Dp0 slot: Dp1 and Dp2 take reg[14]–reg[17], and from Max onward the layout
        /// matches the two-LED record.
        /// </summary>
        public async Task<bool> TColorSetOneDefaultMethod(ushort index, SP910Method_3LED method, ushort offset = 0)
        {
            if (index >= SP800TColorDefaultMethodMaxNum)
            {
                return false;
            }
            bool res = false;
            ushort[] Reg = new ushort[Sp800TColorOneMethodRegNum];
            Reg[0] = method.Id;
            for (int i = 0; i < method.Name.Length / 2; i++)
            {
                Reg[1 + i] = (ushort)((method.Name[i * 2 + 1] << 8) + method.Name[i * 2]);
            }
            Reg[5] = method.LedNum1;
            Reg[6] = method.LedCur1;
            Reg[7] = method.LedNum2;
            Reg[8] = method.LedCur2;
            Reg[9] = method.LedNum3;
            Reg[10] = method.LedCur3;
            Reg[11] = method.TimeSec[0];
            Reg[12] = method.TimeSec[1];
            Reg[13] = method.TimeSec[2];
            var bytes = BitConverter.GetBytes(method.Dp1);
            Reg[14] = (ushort)((bytes[1] << 8) + bytes[0]);
            Reg[15] = (ushort)((bytes[3] << 8) + bytes[2]);
            bytes = BitConverter.GetBytes(method.Dp2);
            Reg[16] = (ushort)((bytes[1] << 8) + bytes[0]);
            Reg[17] = (ushort)((bytes[3] << 8) + bytes[2]);
            bytes = BitConverter.GetBytes(method.Max);
            Reg[18] = (ushort)((bytes[1] << 8) + bytes[0]);
            Reg[19] = (ushort)((bytes[3] << 8) + bytes[2]);
            for (int i = 0; i < method.Form1.Length / 2; i++)
            {
                Reg[20 + i] = (ushort)((method.Form1[i * 2 + 1] << 8) + method.Form1[i * 2]);
            }
            for (int i = 0; i < method.Form2.Length / 2; i++)
            {
                Reg[23 + i] = (ushort)((method.Form2[i * 2 + 1] << 8) + method.Form2[i * 2]);
            }
            for (int i = 0; i < method.Form3.Length / 2; i++)
            {
                Reg[26 + i] = (ushort)((method.Form3[i * 2 + 1] << 8) + method.Form3[i * 2]);
            }
            bytes = BitConverter.GetBytes(method.Factor[0]);
            Reg[29] = (ushort)((bytes[1] << 8) + bytes[0]);
            Reg[30] = (ushort)((bytes[3] << 8) + bytes[2]);
            bytes = BitConverter.GetBytes(method.Factor[1]);
            Reg[31] = (ushort)((bytes[1] << 8) + bytes[0]);
            Reg[32] = (ushort)((bytes[3] << 8) + bytes[2]);
            bytes = BitConverter.GetBytes(method.Factor[2]);
            Reg[33] = (ushort)((bytes[1] << 8) + bytes[0]);
            Reg[34] = (ushort)((bytes[3] << 8) + bytes[2]);
            Reg[35] = (ushort)((method.UnitId << 8) + method.FormId);
            Reg[36] = (ushort)((method.Disable << 8) + method.DecNum);
            Reg[37] = (ushort)((method.Rsv << 8) + method.SubAddBits);

            // Address = 54001 + offset + index × 38; index 19 with offset 0 gives 54723.
            ushort regStart = Sp800TColorMethodNumReg + Sp800TColorMethodNumRegNum;
            regStart += offset;
            regStart += (ushort)(index * Sp800TColorOneMethodRegNum);

            res = false;
            try
            {
                await base.WriteMultipleRegisters(SlaveAddress, regStart, Reg);
                res = true;
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception e)
            {
                LogUtil.Info(e.ToString());
            }

            // Returns false for an out-of-range index, a cancellation or a logged exception, and
            // true once the write call returns.
            return res;
        }

    }
}
