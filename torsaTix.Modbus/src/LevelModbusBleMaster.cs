/*
 * Reads and writes a level sensor's holding registers at fixed addresses through the Modbus RTU
 * master it inherits from SpXXXModbusRtuMaster. Live readings go through a ModbusRtuReading helper
 * that calls back into GetReadingReg, GetReadingLength and ParseReading. The constructor chooses
 * the reading block and length from the sensor family, and Initialize may switch them to the
 * measurement-info block once the firmware version is known. The remaining methods each turn one
 * setting, calibration value, strapping table or sample-data command into 16-bit words, sending
 * 32-bit floats and integers low word first. Most of them swallow cancellation, log other errors
 * and return false or null, while a few let exceptions reach the caller.
 */
using System;
using System.Threading.Tasks;
using torsaTix.Model;
using Acr.UserDialogs;
using Xamarin.Forms;
using Modbus;
using Modbus.IO;
using Modbus.Utility;
using torsaTix.Mldp;

namespace torsaTix.Modbus
{
    /// <summary>
    /// All register traffic below goes through the inherited read and write calls, using the base
    /// class's transport and SlaveAddress. The methods that read back values implement
    /// IModbusRtuReading through the delegate targets handed to RtuReading.
    /// </summary>
    public class LevelModbusBleMaster : SpXXXModbusRtuMaster, IModbusRtuReading
    {
        /// <summary>
        /// Built in the constructor with delegates that point back at this instance, so each poll
        /// sees the current values of reading_reg_address and reading_length rather than copies
        /// taken at construction.
        /// </summary>
        protected ModbusRtuReading RtuReading;
        /// <summary>
        /// Picks between submersible, ultrasonic and radar behaviour wherever addresses, word
        /// counts or decoding differ between families.
        /// </summary>
        protected ProductId ProductId;
        /// <summary>
        /// Start address and word count of the live reading block. ParseReading indexes into a
        /// response of this size, so these two fields and the branch ParseReading takes have to
        /// describe the same layout.
        /// </summary>
        protected ushort reading_reg_address;
        protected ushort reading_length;

        // Product Parameters Define
        const ushort FuncRestoreFactoryParaReg = 0xBF9D;    //恢复出厂设置
        const ushort FuncSetFactoryParaReg = 0xBF9E;        //设置为出厂设置
        /// <summary>
        /// Three-word block: an enable word (1 in SetmAAsync, 0 in CancelmAAsync) followed by the
        /// output current as a float, low word first.
        /// </summary>
        const ushort FuncSetmAReg = 0xBF9C;                 //设置主板到固定输出电流
        const ushort FuncSetmARegNum = 3;
        /// <summary>
        /// Each main-board Read/Write pair shares one address but differs in count. A read returns
        /// three words, a status word that must be 0 followed by two data words; a write sends only
        /// the two data words.
        /// </summary>
        const ushort ReadMainBoardFirmVersionReg = 0xBF92;  //主板程序版本
        const ushort ReadMainBoardFirmVersionRegNum = 3;
        const ushort ReadMainBoardHardVersionReg = 0xBF93;  //主板硬件版本
        const ushort ReadMainBoardHardVersionRegNum = 3;
        const ushort WriteMainBoardHardVersionReg = 0xBF93;
        const ushort WriteMainBoardHardVersionRegNum = 2;
        const ushort ReadMainBoardStatusReg = 0xBF94;       //主板状态
        const ushort ReadMainBoardStatusRegNum = 3;
        const ushort ReadMainBoardVGAReg = 0xBF95;      //VGA
        const ushort ReadMainBoardVGARegNum = 3;
        const ushort WriteMainBoardVGAReg = 0xBF95;
        const ushort WriteMainBoardVGARegNum = 2;
        const ushort ReadMainBoardSlope1Reg = 0xBF96;       //斜率1
        const ushort ReadMainBoardSlope1RegNum = 3;
        const ushort WriteMainBoardSlope1Reg = 0xBF96;
        const ushort WriteMainBoardSlope1RegNum = 2;
        const ushort ReadMainBoardIntercept1Reg = 0xBF97;   //截距1
        const ushort ReadMainBoardIntercept1RegNum = 3;
        const ushort WriteMainBoardIntercept1Reg = 0xBF97;
        const ushort WriteMainBoardIntercept1RegNum = 2;
        const ushort ReadMainBoardSlope2Reg = 0xBF98;       //斜率2
        const ushort ReadMainBoardSlope2RegNum = 3;
        const ushort WriteMainBoardSlope2Reg = 0xBF98;
        const ushort WriteMainBoardSlope2RegNum = 2;
        const ushort ReadMainBoardIntercept2Reg = 0xBF99;   //截距2
        const ushort ReadMainBoardIntercept2RegNum = 3;
        const ushort WriteMainBoardIntercept2Reg = 0xBF99;
        const ushort WriteMainBoardIntercept2RegNum = 2;
        const ushort ReadMainBoardFilterRatioReg = 0xBF9A;  //滤波系数
        const ushort ReadMainBoardFilterRatioRegNum = 3;
        const ushort WriteMainBoardFilterRatioReg = 0xBF9A;
        const ushort WriteMainBoardFilterRatioRegNum = 2;
        /// <summary>
        /// Single-word command registers where the write itself is the action.
        /// SetMainBoardFactoryDefault writes 1 here, while the load and set-as-factory registers
        /// below are written with 0.
        /// </summary>
        const ushort MainBoardFactoryDefaultReg = 0xBF9B; //恢复主板出厂设置
        const ushort MainBoardFactoryDefaultRegNum = 1;
        const ushort SensorLoadFactoryParaReg = 0xBF9F;   //加载主板出厂参数
        const ushort SensorLoadFactoryParaRegNum = 1;
        const ushort SensorSetAsFactoryParaReg = 0xBFA2;  //当前参数设为主板出厂参数
        const ushort SensorSetAsFactoryParaRegNum = 1;

        /// <summary>
        /// Written with 0 by MainBoardScanProbeAfterShock. It sits among the BFxx command
        /// registers, not in the A8xx tuning block that follows.
        /// </summary>
        const ushort SensorMainBoardScanProbeAfterShockReg = 0xBFD6;   //扫描冲击带
        const ushort SensorMainBoardScanProbeAfterShockRegNum = 1;
        /// <summary>
        /// The A8xx tuning registers carry no status word. One-word values are handed back raw, and
        /// two-word values are decoded as a float, low word first.
        /// </summary>
        const ushort SensorMainBoardPeakDeltaReg = 0xA84A;  //相邻峰值差异
        const ushort SensorMainBoardPeakDeltaRegNum = 1;
        const ushort SensorMainBoardAfterShockLeftReg = 0xA84C; //冲击带左参数
        const ushort SensorMainBoardAfterShockLeftRegNum = 1;
        const ushort SensorMainBoardAfterShockRightReg = 0xA84D; //冲击带右参数
        const ushort SensorMainBoardAfterShockRightRegNum = 1;
        const ushort SensorMainBoardEndIndexPowerThReg = 0xA84E;    //波峰能量阈值
        const ushort SensorMainBoardEndIndexPowerThRegNum = 1;
        const ushort SensorMainBoardEndIndexThReg = 0xA84F;     //波峰尾波阈值
        const ushort SensorMainBoardEndIndexThRegNum = 1;
        const ushort SensorMainBoardPowerAdjustStepRatioReg = 0xA851;   //功率步调整系数
        const ushort SensorMainBoardPowerAdjustStepRatioRegNum = 2;
        const ushort SensorMainBoardTurstDistanceCmReg = 0xA855;    //最大检索距离
        const ushort SensorMainBoardTurstDistanceCmRegNum = 2;
        const ushort SensorMainBoardFixVolSettingReg = 0xA82F;
        const ushort SensorMainBoardFixVolSettingRegNum = 1;
        const ushort SensorMainBoardAutoEnergyAdjustReg = 0xA82E;
        const ushort SensorMainBoardAutoEnergyAdjustRegNum = 1;
        const ushort SensorMainBoardNumPulsesReg = 0xA82D;
        const ushort SensorMainBoardNumPulsesRegNum = 1;
        /// <summary>
        /// Base of eight vTal slots spaced two registers apart. Slot n starts at 0xA834 + 2n, and
        /// slot 7 is accessed as one register only.
        /// </summary>
        const ushort SensorMainBoardvTalReg = 0xA834;
        const ushort SensorMainBoardvTalRegNum = 2;

        /// <summary>
        /// Start of the main parameter block. GetParameters and GetPressParameters both read from
        /// here, and SetParameters and SetPressParameters write at fixed offsets into it.
        /// </summary>
        const ushort ParaReg = 0xA7F8;
        const ushort PressParaReg = 0xA7F8;
        /// <summary>
        /// Written by SetIsTurnOffWhenFailed. Its count constant also sizes the one-word array in
        /// SetLSBtleWorkMode, which writes to 0xA826 instead.
        /// </summary>
        const ushort SeonsrIsTurnOffWhenFailedReg = 0xA829;
        const ushort SeonsrIsTurnOffWhenFailedRegNum = 1;
        /// <summary>
        /// Unit flag address for non-radar sensors. Radar sensors read and write their flag at
        /// 0xA7FE instead, in GetMetricUnit and SetUnitFlag.
        /// </summary>
        const ushort SeonsrSetUnitFlagReg = 0xA82A;
        const ushort SeonsrSetUnitFlagRegNum = 1;
        const ushort PressSeonsrSetUnitFlagReg = 0xBFBE;
        const ushort PressSeonsrSetUnitFlagRegNum = 1;

        /// <summary>
        /// 0xA804 is also the register GetSamplingInterval reads and SetSamplingInterval writes,
        /// and 0xA806 is where SetDisplayMode writes. Writing a calibration point therefore touches
        /// the same words.
        /// </summary>
        const ushort FirstCalPointReg = 0xA804;    //第一校准点
        const ushort SecondCalPointReg = 0xA806;   //第二校准点
        const ushort ThirdCalPointReg = 0xA808;    //第三校准点
        /// <summary>
        /// First of three two-word values that GetCalRealPoint reads together as six registers.
        /// </summary>
        const ushort FirstCalRealPointReg = 0xA80A;    //第一校准点实际值

        /// <summary>
        /// Two-word strapping-table header. Word 0 is the enable marker, equal to 0x5AA5 when
        /// enabled; word 1 is the item count.
        /// </summary>
        public const ushort VolumeInfoReg = 0xBFC6;
        public const ushort VolumeInfoRegNum = 2;
        /// <summary>
        /// Item table that follows the header. GetStrappinTableSettings and
        /// SetStrappinTableSettings treat each item as four words: a height float, then a volume
        /// float.
        /// </summary>
        public const ushort VolumeListReg = 0xABE0;   //容量列表
        /// <summary>
        /// Reading block used by newer firmware; Initialize switches polling here.
        /// </summary>
        public const ushort MeasureInfoReg = 0xB3B0;  //测量信息

        //采样数据
        public const ushort StartStoreSensorMeasureDataReg = 0xBFD2;
        /// <summary>
        /// Sample-data commands. The Start registers take a pack number, and the DataSetAddr
        /// registers take an index plus a 32-bit offset. The DataReadr registers are read at the
        /// same addresses as their matching DataSetAddr registers.
        /// </summary>
        public const ushort StartStoreSensorMeasureDataRegNum = 1;
        public const ushort StartStoreSensorMeasureData4096Reg = 0xBFD5;
        public const ushort StartStoreSensorMeasureData4096RegNum = 1;
        public const ushort DataSetAddrReg = 0xBFD1;
        public const ushort DataSetAddrRegNum = 3;
        public const ushort DataSetAddrReg2=0xBFD7;
        public const ushort DataSetAddrRegNum2=3;
        public const ushort DataReadrReg=0xBFD1;
        public const ushort DataReadrReg2=0xBFD7;
        /// <summary>
        /// Public switch checked on every keep-alive step; while it is false, BeatHeartAsync sends
        /// nothing.
        /// </summary>
        public Boolean IsEnabledBeatHeart = true;                   //是否允许 发送 心跳


        /// <summary>
        /// Initial size of the parameter block. GetParameters and GetPressParameters overwrite it
        /// with LevelSensorParameters.GetRegLength() on each call.
        /// </summary>
        private ushort ParaRegNum = 51;
        /// <summary>
        /// Fixed when the object is created. SetPressParameters skips the first 22 of these words
        /// and writes the rest.
        /// </summary>
        private ushort PressParaRegNum = (ushort)PressLevelSensorParameters.GetRegLength();
 
        #region Initialize

        // constructor
        public LevelModbusBleMaster(IStreamResource streamResource, byte slaveAddress, ProductId id, String mac) : base(streamResource, slaveAddress, mac)
        {
            ProductId = id;
            // Method groups are passed here, not values. When the helper polls, it reaches this
            // instance's current address, length and parser, so changes made later in Initialize
            // still take effect.
            RtuReading = new ModbusRtuReading(this, GetReadingReg, GetReadingLength, ParseReading, GetReading1Reg, GetReading1Length);
            reading_reg_address = ParaReg;
            // Defaults assume older firmware. Eight words from the parameter block cover indices
            // 0–7, which the old non-submersible path of ParseReading reads; submersible sensors
            // need only the first float, so they read 4.
            reading_length = 8;
            if (isLSP100())
            {
                reading_length = 4;
            }
        }

        #region Keep alive

        /// <summary>
        /// Override of the base class's keep-alive step. It sends a product ID request using the
        /// serial number held in the base's system object, and does nothing while
        /// IsEnabledBeatHeart is false.
        /// </summary>
        protected async override Task BeatHeartAsync()
        {
            if (IsEnabledBeatHeart)
            {
                await RequestOnlyProductIdAsync(system.Serial);
            }
        }
        #endregion

        #endregion
        #region Read system properties
        /// <summary>
        /// Delegate target for ModbusRtuReading. It returns the field at call time, so a length
        /// changed by Initialize applies from the next poll onward.
        /// </summary>
        public ushort GetReadingLength()
        {
            return reading_length;
        }
        /// <summary>
        /// No second reading block is used: both its length here and its address in GetReading1Reg
        /// are reported as 0.
        /// </summary>
        public ushort GetReading1Length()
        {
            return 0;
        }
        /// <summary>
        /// Chooses the reading layout from the firmware version in the base's system object.
        /// Submersible sensors need at least v1.1r126, ultrasonic sensors at least v1.0r133, and
        /// radar sensors qualify at any version; any other family returns false. While system or
        /// its SoftVersion is null, this returns false and the old layout stays in force.
        /// </summary>
        protected bool isNewModel()
        {

            if (system != null && system.SoftVersion != null)
            {
                if (ProductId.IsSubmersibleLevelSensor())
                {
                    if (VersionNum.CompareGE(system.SoftVersion, "v1.1r126") == true)     //1.1r126
                    {
                        return true;
                    }

                }
                else if (ProductId.IsUltraSonicLevelSensor())
                {
                    if (VersionNum.CompareGE(system.SoftVersion, "v1.0r133") == true)     //1.0r133
                    {
                        return true;
                    }

                }
                else if (ProductId.IsRadarLevelSensor())
                {
                    return true;
                        
                }
            }
            return false;
        }
       
        /// <summary>
        /// Runs base initialization first, then checks the version that the base's system object
        /// now holds. On newer firmware, polling moves to the measure-info block at 0xB3B0 with 16
        /// words for radar and 11 for the other families, matching the highest indices ParseReading
        /// reads in each case.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            if (isNewModel())
            {
                reading_reg_address = MeasureInfoReg;
                if (ProductId.IsRadarLevelSensor())
                {
                    reading_length = 16;
                }
                else
                {
                    // Eleven words cover indices 0–10, the last being the raw current word.
                    reading_length = 11;    //1-2 storage index
                }

            }
        }
        #endregion
        /// <summary>
        /// Delegate target that returns the current reading address, either 0xA7F8 or 0xB3B0 after
        /// Initialize.
        /// </summary>
        public ushort GetReadingReg()
        {
            return reading_reg_address;
        }
        public ushort GetReading1Reg()
        {
            return 0;
        }
        /// <summary>
        /// The submersible check doubles as the LSP100 test that selects the reading length, the
        /// main reading and the bucket layout.
        /// </summary>
        private bool isLSP100()
        {
            return ProductId.IsSubmersibleLevelSensor();
        }

        /// <summary>
        /// Decodes the block read at GetReadingReg, which must hold at least GetReadingLength
        /// words. The firmware check is repeated on each call, so the branch chosen here should
        /// match the one Initialize used to size the read; otherwise the indexing can run past the
        /// response.
        /// </summary>
        public ProbeReading ParseReading(ushort[] response)
        {
            if (isNewModel())
            {
                ProbeReading Sensor = new ProbeReading(ProductId);
                // New layout: five floats in consecutive word pairs, each low word first
                // (GetSingle takes the high word as its first argument), then a raw current word
                // at index 10. For example, words 0x0000, 0x3F80 decode to 1.0.
                float distance = ModbusUtility.GetSingle(response[1], response[0]);
                float level = ModbusUtility.GetSingle(response[3], response[2]);
                float volume = ModbusUtility.GetSingle(response[5], response[4]);
                float usage = ModbusUtility.GetSingle(response[7], response[6]);
                float current = ModbusUtility.GetSingle(response[9], response[8]);
                ushort curhex = response[10];
                // Radar firmware places level, volume and usage one word later, in the pairs
                // starting at 9, 11 and 13, so these lines replace the values above. Distance and
                // current keep their earlier indices.
                if (ProductId.IsRadarLevelSensor())
                {
                    level = ModbusUtility.GetSingle(response[10], response[9]);
                    volume = ModbusUtility.GetSingle(response[12], response[11]);
                    usage = ModbusUtility.GetSingle(response[14], response[13]);
                }

                // Submersible sensors report the liquid level as the main reading; the other
                // families report the measured distance. Both are multiplied by 1000 before
                // Mm2Inch, so a value of 1.5 enters the conversion as 1500.
                if (isLSP100())
                {
                    Sensor.Reading = Metrics.Mm2Inch(level * 1000);
                }
                else  //单位转换 m 换算为in
                {
                    Sensor.Reading = Metrics.Mm2Inch(distance * 1000);
                }
                Sensor.Data["distance"] = Metrics.Mm2Inch(distance * 1000);
                Sensor.Data["level"] = Metrics.Mm2Inch(level * 1000);
                // Volumes are divided by 1000 before M3Gallon, so a device value of 2000 enters
                // the conversion as 2.
                Sensor.Data["volume"] = Metrics.M3Gallon(volume / 1000);
                Sensor.Data["usage"] = Metrics.M3Gallon(usage / 1000);
                Sensor.Data["currentmA"] = current;
                // The raw current word is stored as a float so it fits the same dictionary as the
                // converted values.
                Sensor.Data["currentHex"] = (float)curhex;
                return Sensor;
            }
            else
            {
                ProbeReading Sensor = new ProbeReading(ProductId);
                // Old submersible layout: one float in words 0–1, scaled by 1000 as in the new
                // layout.
                if (isLSP100())
                {
                    float tmp = ModbusUtility.GetSingle(response[1], response[0]);
                    Sensor.Reading = Metrics.Mm2Inch(tmp * 1000);
                }
                else
                {
                    // Other families on old firmware: an unsigned 32-bit value, low word first,
                    // divided by 1000 before Mm2Inch, so 1500000 becomes 1500. The value
                    // 0xFFFFFFFF is kept as the reading -1 instead of being converted.
                    uint tmp = ModbusUtility.GetUInt32(response[1], response[0]);
                    if (tmp != 0xFFFFFFFF)
                    {
                        Sensor.Reading = Metrics.Mm2Inch(tmp / 1000f);
                    }
                    else
                    {
                        Sensor.Reading = -1;
              
                    }
                    ModbusUtility.GetSingle(response[3], response[2]);
                    ModbusUtility.GetSingle(response[5], response[4]);
                    ModbusUtility.GetSingle(response[7], response[6]);
                }

                return Sensor;
            }
        }
        /// <summary>
        /// Writes 1 to 0xBF9D. True means the write completed without an exception; cancellation
        /// gives false silently, and any other error is logged and gives false.
        /// </summary>
        public async Task<bool> SysRestoryFactoryPara()
        {
            bool res = false;
            ushort[] updates = { 1 };
            try
            {
                await WriteMultipleRegisters(SlaveAddress, FuncRestoreFactoryParaReg, updates);
                res = true;
            }
            catch (TaskCanceledException) { }
            catch (Exception e) { LogUtil.Info(e.ToString()); }
            return res;
        }
        /// <summary>
        /// Same write-and-report pattern at 0xBF9E, but each branch returns directly instead of
        /// going through a result flag.
        /// </summary>
        public async Task<bool> SysSetFactoryPara()
        {
            ushort[] updates = { 1 };
            try
            {

                await WriteMultipleRegisters(SlaveAddress, FuncSetFactoryParaReg, updates);
                return true;
            }
            catch (TaskCanceledException) { return false; }
            catch (Exception e) { LogUtil.Info(e.ToString()); return false; }
        }
        /// <summary>
        /// Converts the float with BitConverter, so on a little-endian host bytes 0–1 form the low
        /// word and bytes 2–3 the high word. For 4.0f (0x40800000) the block sent is 1, 0x0000,
        /// 0x4080. A slave exception with code 3 returns false at once; other slave exceptions fall
        /// through with res still false.
        /// </summary>
        public async Task<bool> SetmAAsync(float mA)
        {
            bool res = false;
            ushort[] updates = { 1, 0, 0 };
            byte[] bytes = BitConverter.GetBytes(mA);
            updates[1] = (ushort)((bytes[1] << 8) + bytes[0]);
            updates[2] = (ushort)((bytes[3] << 8) + bytes[2]);

            try
            {

                await WriteMultipleRegisters(SlaveAddress, FuncSetmAReg, updates);
                res = true;
            }
            catch (TaskCanceledException) { }
            catch (SlaveException se) { if (se.SlaveExceptionCode == 3) { return false; } }
            catch (Exception e) { LogUtil.Info(e.ToString()); }
            return res;
        }
        
        /// <summary>
        /// Clears the whole three-word block at the same address SetmAAsync uses, zeroing the
        /// enable word and the float together.
        /// </summary>
        public async Task<bool> CancelmAAsync()
        {
            bool res = false;
            ushort[] updates = { 0, 0, 0 };
      
            try
            {

                await WriteMultipleRegisters(SlaveAddress, FuncSetmAReg, updates);
                res = true;
            }
            catch (TaskCanceledException) { }
            catch (SlaveException se) { if (se.SlaveExceptionCode == 3) { return false; } }
            catch (Exception e) { LogUtil.Info(e.ToString()); }
            return res;
        }
        #region 主板相关
        /// <summary>
        /// Shared read shape for the main-board getters. Exactly three words must arrive, word 0 is
        /// a status that must be 0, and words 1–2 hold the value low word first. A nonzero status
        /// gives null, just like a short reply, a cancellation or an error.
        /// </summary>
        public async Task<uint[]> GetMainBoardFirmVersion()
        {
            try
            {
                ushort[] uints = await ReadHoldingRegistersAsync(SlaveAddress, ReadMainBoardFirmVersionReg, ReadMainBoardFirmVersionRegNum);
                if (uints != null && uints.Length == ReadMainBoardFirmVersionRegNum)
                {
                    uint[] res = null;
                    if (uints[0] == 0)
                    {
                        res = new uint[1];
                        res[0] = ModbusUtility.GetUInt32(uints[2], uints[1]);
                    }
                    return res;
                }
            }
            catch (TaskCanceledException) { }
            catch (Exception e) { LogUtil.Info(e.ToString()); }
            return null;
        }
        /// <summary>
        /// Same three-word status read at 0xBF93, decoding an unsigned 32-bit value.
        /// </summary>
        public async Task<uint[]> GetMainBoardHardVersion()
        {
            try
            {
                ushort[] uints = await ReadHoldingRegistersAsync(SlaveAddress, ReadMainBoardHardVersionReg, ReadMainBoardHardVersionRegNum);
                if (uints != null && uints.Length == ReadMainBoardHardVersionRegNum)
                {
                    uint[] res = null;
                    if (uints[0] == 0)
                    {
                        res = new uint[1];
                        res[0] = ModbusUtility.GetUInt32(uints[2], uints[1]);
                    }
                    return res;
                }
            }
            catch (TaskCanceledException) { }
            catch (Exception e) { LogUtil.Info(e.ToString()); }
            return null;
        }
        /// <summary>
        /// HardVersion must have at least two elements. Its first two words are sent unchanged,
        /// with no status word, to the address the getter reads.
        /// </summary>
        public async Task<bool> SetMainBoardHardVersion(ushort[] HardVersion)
        {
            ushort[] uints = new ushort[WriteMainBoardHardVersionRegNum];
            uints[0] = HardVersion[0];
            uints[1] = HardVersion[1];
            bool res = false;
            try
            {
                await WriteMultipleRegisters(SlaveAddress, WriteMainBoardHardVersionReg, uints);
                res = true;
            }
            catch (TaskCanceledException) { }
            catch (Exception e) { LogUtil.Info(e.ToString()); }
            return res;
        }
        /// <summary>
        /// Same status-checked read at 0xBF94, returning the value as one unsigned 32-bit integer.
        /// </summary>
        public async Task<uint[]> GetMainBoardStatus()
        {
            try
            {
                ushort[] uints = await ReadHoldingRegistersAsync(SlaveAddress, ReadMainBoardStatusReg, ReadMainBoardStatusRegNum);
                if (uints != null && uints.Length == ReadMainBoardStatusRegNum)
                {
                    uint[] res = null;
                    if (uints[0] == 0)
                    {
                        res = new uint[1];
                        res[0] = ModbusUtility.GetUInt32(uints[2], uints[1]);
                    }
                    return res;
                }
            }
            catch (TaskCanceledException) { }
            catch (Exception e) { LogUtil.Info(e.ToString()); }
            return null;
        }
        /// <summary>
        /// Unlike the other status reads, this one returns the two data words unchanged instead of
        /// combining them.
        /// </summary>
        public async Task<ushort[]> GetMainBoardVGA()
        {
            try
            {
                ushort[] uints = await ReadHoldingRegistersAsync(SlaveAddress, ReadMainBoardVGAReg, ReadMainBoardVGARegNum);
                if (uints != null && uints.Length == ReadMainBoardVGARegNum)
                {
                    ushort[] res = null;
                    if (uints[0] == 0)
                    {
                        res = new ushort[2];
                        res[0] = uints[1];
                        res[1] = uints[2];
                    }
                    return res;
                }
            }
            catch (TaskCanceledException) { }
            catch (Exception e) { LogUtil.Info(e.ToString()); }
            return null;
        }
        /// <summary>
        /// Copies exactly two words from parameter, which must be at least that long; any extra
        /// elements are ignored.
        /// </summary>
        public async Task<bool> SetMainBoardVGA(ushort[] parameter)
        {
            ushort[] uints = new ushort[WriteMainBoardVGARegNum];
            for (int k = 0; k < uints.Length; k++)
            {
                uints[k] = parameter[k];
            }
            bool res = false;
            try
            {
                await WriteMultipleRegisters(SlaveAddress, WriteMainBoardVGAReg, uints);
                res = true;
            }
            catch (TaskCanceledException) { }
            catch (Exception e) { LogUtil.Info(e.ToString()); }
            return res;
        }
        /// <summary>
        /// Status-checked read that decodes words 1–2 as a float, with word 2 as the high half.
        /// </summary>
        public async Task<float[]> GetMainBoardSlope1()
        {
            try
            {
                ushort[] uints = await ReadHoldingRegistersAsync(SlaveAddress, ReadMainBoardSlope1Reg, ReadMainBoardSlope1RegNum);
                if (uints != null && uints.Length == ReadMainBoardSlope1RegNum)
                {
                    float[] res = null;
                    if (uints[0] == 0)
                    {
                        res = new float[1];
                        res[0] = ModbusUtility.GetSingle(uints[2], uints[1]);
                    }
                    return res;
                }
            }
            catch (TaskCanceledException) { }
            catch (Exception e) { LogUtil.Info(e.ToString()); }
            return null;
        }
        /// <summary>
        /// Splits the float into a low word and a high word, in the same order GetMainBoardSlope1
        /// decodes them.
        /// </summary>
        public async Task<bool> SetMainBoardSlope1(float slope)
        {
            ushort[] uints = new ushort[WriteMainBoardSlope1RegNum];
            byte[] bytes = BitConverter.GetBytes(slope);
            uints[0] = (ushort)((bytes[1] << 8) + bytes[0]);
            uints[1] = (ushort)((bytes[3] << 8) + bytes[2]);
            bool res = false;
            try
            {
                await WriteMultipleRegisters(SlaveAddress, WriteMainBoardSlope1Reg, uints);
                res = true;
            }
            catch (TaskCanceledException) { }
            catch (Exception e) { LogUtil.Info(e.ToString()); }
            return res;
        }
        /// <summary>
        /// Same float read as GetMainBoardSlope1, at 0xBF97.
        /// </summary>
        public async Task<float[]> GetMainBoardIntercept1()
        {
            try
            {
                ushort[] uints = await ReadHoldingRegistersAsync(SlaveAddress, ReadMainBoardIntercept1Reg, ReadMainBoardIntercept1RegNum);
                if (uints != null && uints.Length == ReadMainBoardIntercept1RegNum)
                {
                    float[] res = null;
                    if (uints[0] == 0)
                    {
                        res = new float[1];
                        res[0] = ModbusUtility.GetSingle(uints[2], uints[1]);
                    }
                    return res;
                }
            }
            catch (TaskCanceledException) { }
            catch (Exception e) { LogUtil.Info(e.ToString()); }
            return null;
        }
        /// <summary>
        /// Same float split as SetMainBoardSlope1, written to 0xBF97.
        /// </summary>
        public async Task<bool> SetMainBoardIntercept1(float Intercept)
        {
            ushort[] uints = new ushort[WriteMainBoardIntercept1RegNum];
            byte[] bytes = BitConverter.GetBytes(Intercept);
            uints[0] = (ushort)((bytes[1] << 8) + bytes[0]);
            uints[1] = (ushort)((bytes[3] << 8) + bytes[2]);
            bool res = false;
            try
            {
                await WriteMultipleRegisters(SlaveAddress, WriteMainBoardIntercept1Reg, uints);
                res = true;
            }
            catch (TaskCanceledException) { }
            catch (Exception e) { LogUtil.Info(e.ToString()); }
            return res;
        }
        /// <summary>
        /// Same float read at 0xBF98.
        /// </summary>
        public async Task<float[]> GetMainBoardSlope2()
        {
            try
            {
                ushort[] uints = await ReadHoldingRegistersAsync(SlaveAddress, ReadMainBoardSlope2Reg, ReadMainBoardSlope2RegNum);
                if (uints != null && uints.Length == ReadMainBoardSlope2RegNum)
                {
                    float[] res = null;
                    if (uints[0] == 0)
                    {
                        res = new float[1];
                        res[0] = ModbusUtility.GetSingle(uints[2], uints[1]);
                    }
                    return res;
                }
            }
            catch (TaskCanceledException) { }
            catch (Exception e) { LogUtil.Info(e.ToString()); }
            return null;
        }
        /// <summary>
        /// Same float split, written to 0xBF98.
        /// </summary>
        public async Task<bool> SetMainBoardSlope2(float slope)
        {
            ushort[] uints = new ushort[WriteMainBoardSlope2RegNum];
            byte[] bytes = BitConverter.GetBytes(slope);
            uints[0] = (ushort)((bytes[1] << 8) + bytes[0]);
            uints[1] = (ushort)((bytes[3] << 8) + bytes[2]);
            bool res = false;
            try
            {
                await WriteMultipleRegisters(SlaveAddress, WriteMainBoardSlope2Reg, uints);
                res = true;
            }
            catch (TaskCanceledException) { }
            catch (Exception e) { LogUtil.Info(e.ToString()); }
            return res;
        }
        /// <summary>
        /// Same float read at 0xBF99.
        /// </summary>
        public async Task<float[]> GetMainBoardIntercept2()
        {
            try
            {
                ushort[] uints = await ReadHoldingRegistersAsync(SlaveAddress, ReadMainBoardIntercept2Reg, ReadMainBoardIntercept2RegNum);
                if (uints != null && uints.Length == ReadMainBoardIntercept2RegNum)
                {
                    float[] res = null;
                    if (uints[0] == 0)
                    {
                        res = new float[1];
                        res[0] = ModbusUtility.GetSingle(uints[2], uints[1]);
                    }
                    return res;
                }
            }
            catch (TaskCanceledException) { }
            catch (Exception e) { LogUtil.Info(e.ToString()); }
            return null;
        }
        /// <summary>
        /// Same float split, written to 0xBF99.
        /// </summary>
        public async Task<bool> SetMainBoardIntercept2(float Intercept)
        {
            ushort[] uints = new ushort[WriteMainBoardIntercept2RegNum];
            byte[] bytes = BitConverter.GetBytes(Intercept);
            uints[0] = (ushort)((bytes[1] << 8) + bytes[0]);
            uints[1] = (ushort)((bytes[3] << 8) + bytes[2]);
            bool res = false;
            try
            {
                await WriteMultipleRegisters(SlaveAddress, WriteMainBoardIntercept2Reg, uints);
                res = true;
            }
            catch (TaskCanceledException) { }
            catch (Exception e) { LogUtil.Info(e.ToString()); }
            return res;
        }
        /// <summary>
        /// Status-checked read at 0xBF9A, decoding an unsigned 32-bit value instead of a float.
        /// </summary>
        public async Task<uint[]> GetMainBoardFilterRatio()
        {
            try
            {
                ushort[] uints = await ReadHoldingRegistersAsync(SlaveAddress, ReadMainBoardFilterRatioReg, ReadMainBoardFilterRatioRegNum);
                if (uints != null && uints.Length == ReadMainBoardFilterRatioRegNum)
                {
                    uint[] res = null;
                    if (uints[0] == 0)
                    {
                        res = new uint[1];
                        res[0] = ModbusUtility.GetUInt32(uints[2], uints[1]);
                    }
                    return res;
                }
            }
            catch (TaskCanceledException) { }
            catch (Exception e) { LogUtil.Info(e.ToString()); }
            return null;
        }
        /// <summary>
        /// Integer version of the float setters: on a little-endian host, 0x00010002 is sent as
        /// 0x0002, 0x0001.
        /// </summary>
        public async Task<bool> SetMainBoardFilterRatio(uint FilterRation)
        {
            ushort[] uints = new ushort[WriteMainBoardFilterRatioRegNum];
            byte[] bytes = BitConverter.GetBytes(FilterRation);
            uints[0] = (ushort)((bytes[1] << 8) + bytes[0]);
            uints[1] = (ushort)((bytes[3] << 8) + bytes[2]);
            bool res = false;
            try
            {
                await WriteMultipleRegisters(SlaveAddress, WriteMainBoardFilterRatioReg, uints);
                res = true;
            }
            catch (TaskCanceledException) { }
            catch (Exception e) { LogUtil.Info(e.ToString()); }
            return res;
        }
        /// <summary>
        /// Sends the single word 1 to 0xBF9B; nothing is read back to confirm the effect.
        /// </summary>
        public async Task<bool> SetMainBoardFactoryDefault()
        {
            ushort[] uints = new ushort[MainBoardFactoryDefaultRegNum];
            uints[0] = 0x01;
            bool res = false;
            try
            {
                await WriteMultipleRegisters(SlaveAddress, MainBoardFactoryDefaultReg, uints);
                res = true;
            }
            catch (TaskCanceledException) { }
            catch (Exception e) { LogUtil.Info(e.ToString()); }
            return res;
        }
        /// <summary>
        /// Sends the single word 0 to 0xBF9F; the result only reports whether the write went
        /// through.
        /// </summary>
        public async Task<bool> LoadMainBoardFactoryPara()
        {
            ushort[] uints = new ushort[SensorLoadFactoryParaRegNum];
            uints[0] = 0x00;
            bool res = false;
            try
            {
                await WriteMultipleRegisters(SlaveAddress, SensorLoadFactoryParaReg, uints);
                res = true;
            }
            catch (TaskCanceledException) { }
            catch (Exception e) { LogUtil.Info(e.ToString()); }
            return res;
        }
        /// <summary>
        /// Sends the single word 0 to 0xBFA2, with the same result rules as
        /// LoadMainBoardFactoryPara.
        /// </summary>
        public async Task<bool> SetAsMainBoardFactoryPara()
        {
            ushort[] uints = new ushort[SensorSetAsFactoryParaRegNum];
            uints[0] = 0x00;
            bool res = false;
            try
            {
                await WriteMultipleRegisters(SlaveAddress, SensorSetAsFactoryParaReg, uints);
                res = true;
            }
            catch (TaskCanceledException) { }
            catch (Exception e) { LogUtil.Info(e.ToString()); }
            return res;
        }

        /// <summary>
        /// Sends the single word 0 to 0xBFD6; true only reports that the write completed.
        /// </summary>
        public async Task<bool> MainBoardScanProbeAfterShock()
        {
            ushort addr = SensorMainBoardScanProbeAfterShockReg;
            ushort[] uints = new ushort[SensorMainBoardScanProbeAfterShockRegNum];
            uints[0] = 0x00;
            bool res = false;
            try
            {
                await WriteMultipleRegisters(SlaveAddress, addr, uints);
                res = true;
            }
            catch (TaskCanceledException) { }
            catch (Exception e) { LogUtil.Info(e.ToString()); }
            return res;
        }
        /// <summary>
        /// One-word tuning getters return the raw register array, of length 1, with no status
        /// check. A short reply, a cancellation or an error gives null.
        /// </summary>
        public async Task<ushort[]> MainBoardPeakDeltaGet()
        {
            ushort addr = SensorMainBoardPeakDeltaReg;
            ushort num = SensorMainBoardPeakDeltaRegNum;
            try
            {
                ushort[] uints = await ReadHoldingRegistersAsync(SlaveAddress, addr, num);
                if (uints != null && uints.Length == num)
                {
                    return uints;
                }
            }
            catch (TaskCanceledException) { }
            catch (Exception e) { LogUtil.Info(e.ToString()); }
            return null;
        }
        /// <summary>
        /// One-word tuning setters send the value unchanged to the getter's address.
        /// </summary>
        public async Task<bool> MainBoardPeakDeltaSet(ushort PeakDelta)
        {
            ushort addr = SensorMainBoardPeakDeltaReg;
            ushort[] uints = new ushort[SensorMainBoardPeakDeltaRegNum];
            uints[0] = PeakDelta;
            bool res = false;
            try
            {
                await WriteMultipleRegisters(SlaveAddress, addr, uints);
                res = true;
            }
            catch (TaskCanceledException) { }
            catch (Exception e) { LogUtil.Info(e.ToString()); }
            return res;
        }
        /// <summary>
        /// Same raw one-word read at 0xA84C.
        /// </summary>
        public async Task<ushort[]> MainBoardAfterShockLeftGet()
        {
            ushort addr = SensorMainBoardAfterShockLeftReg;
            ushort num = SensorMainBoardAfterShockLeftRegNum;
            try
            {
                ushort[] uints = await ReadHoldingRegistersAsync(SlaveAddress, addr, num);
                if (uints != null && uints.Length == num)
                {
                    return uints;
                }
            }
            catch (TaskCanceledException) { }
            catch (Exception e) { LogUtil.Info(e.ToString()); }
            return null;
        }
        /// <summary>
        /// Same raw one-word write at 0xA84C.
        /// </summary>
        public async Task<bool> MainBoardAfterShockLeftSet(ushort AfterShockLeft)
        {
            ushort addr = SensorMainBoardAfterShockLeftReg;
            ushort[] uints = new ushort[SensorMainBoardAfterShockLeftRegNum];
            uints[0] = AfterShockLeft;
            bool res = false;
            try
            {
                await WriteMultipleRegisters(SlaveAddress, addr, uints);
                res = true;
            }
            catch (TaskCanceledException) { }
            catch (Exception e) { LogUtil.Info(e.ToString()); }
            return res;
        }
        /// <summary>
        /// Same raw one-word read at 0xA84D.
        /// </summary>
        public async Task<ushort[]> MainBoardAfterShockRightGet()
        {
            ushort addr = SensorMainBoardAfterShockRightReg;
            ushort num = SensorMainBoardAfterShockRightRegNum;
            try
            {
                ushort[] uints = await ReadHoldingRegistersAsync(SlaveAddress, addr, num);
                if (uints != null && uints.Length == num)
                {
                    return uints;
                }
            }
            catch (TaskCanceledException) { }
            catch (Exception e) { LogUtil.Info(e.ToString()); }
            return null;
        }
        /// <summary>
        /// Same raw one-word write at 0xA84D.
        /// </summary>
        public async Task<bool> MainBoardAfterShockRightSet(ushort AfterShockRight)
        {
            ushort addr = SensorMainBoardAfterShockRightReg;
            ushort[] uints = new ushort[SensorMainBoardAfterShockRightRegNum];
            uints[0] = AfterShockRight;
            bool res = false;
            try
            {
                await WriteMultipleRegisters(SlaveAddress, addr, uints);
                res = true;
            }
            catch (TaskCanceledException) { }
            catch (Exception e) { LogUtil.Info(e.ToString()); }
            return res;
        }
        /// <summary>
        /// Same raw one-word read at 0xA84E.
        /// </summary>
        public async Task<ushort[]> MainBoardEndIndexPowerThGet()
        {
            ushort addr = SensorMainBoardEndIndexPowerThReg;
            ushort num = SensorMainBoardEndIndexPowerThRegNum;
            try
            {
                ushort[] uints = await ReadHoldingRegistersAsync(SlaveAddress, addr, num);
                if (uints != null && uints.Length == num)
                {
                    return uints;
                }
            }
            catch (TaskCanceledException) { }
            catch (Exception e) { LogUtil.Info(e.ToString()); }
            return null;
        }
        /// <summary>
        /// Same raw one-word write at 0xA84E.
        /// </summary>
        public async Task<bool> MainBoardEndIndexPowerThSet(ushort EndIndexPowerTh)
        {
            ushort addr = SensorMainBoardEndIndexPowerThReg;
            ushort[] uints = new ushort[SensorMainBoardEndIndexPowerThRegNum];
            uints[0] = EndIndexPowerTh;
            bool res = false;
            try
            {
                await WriteMultipleRegisters(SlaveAddress, addr, uints);
                res = true;
            }
            catch (TaskCanceledException) { }
            catch (Exception e) { LogUtil.Info(e.ToString()); }
            return res;
        }
        /// <summary>
        /// Same raw one-word read at 0xA84F.
        /// </summary>
        public async Task<ushort[]> MainBoardEndIndexThGet()
        {
            ushort addr = SensorMainBoardEndIndexThReg;
            ushort num = SensorMainBoardEndIndexThRegNum;
            try
            {
                ushort[] uints = await ReadHoldingRegistersAsync(SlaveAddress, addr, num);
                if (uints != null && uints.Length == num)
                {
                    return uints;
                }
            }
            catch (TaskCanceledException) { }
            catch (Exception e) { LogUtil.Info(e.ToString()); }
            return null;
        }
        /// <summary>
        /// Writes its argument to 0xA84F, the address MainBoardEndIndexThGet reads.
        /// </summary>
        public async Task<bool> MainBoardEndIndexThSet(ushort EndIndexPowerTh)
        {
            ushort addr = SensorMainBoardEndIndexThReg;
            ushort[] uints = new ushort[SensorMainBoardEndIndexThRegNum];
            uints[0] = EndIndexPowerTh;
            bool res = false;
            try
            {
                await WriteMultipleRegisters(SlaveAddress, addr, uints);
                res = true;
            }
            catch (TaskCanceledException) { }
            catch (Exception e) { LogUtil.Info(e.ToString()); }
            return res;
        }

        /// <summary>
        /// Two-word tuning values have no status word: words 0–1 decode directly as a float, low
        /// word first, and come back in a one-element array.
        /// </summary>
        public async Task<float[]> MainBoardPowerAdjustStepRatioGet()
        {
            ushort addr = SensorMainBoardPowerAdjustStepRatioReg;
            ushort num = SensorMainBoardPowerAdjustStepRatioRegNum;
            try
            {
                ushort[] uints = await ReadHoldingRegistersAsync(SlaveAddress, addr, num);
                if (uints != null && uints.Length == num)
                {
                    return new [] { ModbusUtility.GetSingle(uints[1], uints[0]) };
                }
            }
            catch (TaskCanceledException) { }
            catch (Exception e) { LogUtil.Info(e.ToString()); }
            return null;
        }
        /// <summary>
        /// Splits the float into the low and high words that MainBoardPowerAdjustStepRatioGet
        /// decodes.
        /// </summary>
        public async Task<bool> MainBoardPowerAdjustStepRatioSet(float PowerAdjustStepRatio)
        {
            ushort addr = SensorMainBoardPowerAdjustStepRatioReg;
            ushort[] uints = new ushort[SensorMainBoardPowerAdjustStepRatioRegNum];
            byte[] bytes = BitConverter.GetBytes(PowerAdjustStepRatio);
            uints[0] = (ushort)((bytes[1] << 8) + bytes[0]);
            uints[1] = (ushort)((bytes[3] << 8) + bytes[2]);
            bool res = false;
            try
            {
                await WriteMultipleRegisters(SlaveAddress, addr, uints);
                res = true;
            }
            catch (TaskCanceledException) { }
            catch (Exception e) { LogUtil.Info(e.ToString()); }
            return res;
        }
        /// <summary>
        /// Same two-word float read at 0xA855.
        /// </summary>
        public async Task<float[]> MainBoardTurstDistanceCmGet()
        {
            ushort addr = SensorMainBoardTurstDistanceCmReg;
            ushort num = SensorMainBoardTurstDistanceCmRegNum;
            try
            {
                ushort[] uints = await ReadHoldingRegistersAsync(SlaveAddress, addr, num);
                if (uints != null && uints.Length == num)
                {
                    return new [] { ModbusUtility.GetSingle(uints[1], uints[0]) };
                }
            }
            catch (TaskCanceledException) { }
            catch (Exception e) { LogUtil.Info(e.ToString()); }
            return null;
        }
        /// <summary>
        /// Same float split, written to 0xA855.
        /// </summary>
        public async Task<bool> MainBoardTurstDistanceCmSet(float TurstDistanceCm)
        {
            ushort addr = SensorMainBoardTurstDistanceCmReg;
            ushort[] uints = new ushort[SensorMainBoardTurstDistanceCmRegNum];
            byte[] bytes = BitConverter.GetBytes(TurstDistanceCm);
            uints[0] = (ushort)((bytes[1] << 8) + bytes[0]);
            uints[1] = (ushort)((bytes[3] << 8) + bytes[2]);
            bool res = false;
            try
            {
                await WriteMultipleRegisters(SlaveAddress, addr, uints);
                res = true;
            }
            catch (TaskCanceledException) { }
            catch (Exception e) { LogUtil.Info(e.ToString()); }
            return res;
        }
        /// <summary>
        /// Raw one-word read at 0xA82F.
        /// </summary>
        public async Task<ushort[]> MainBoardFixVolSettingGet()
        {
            ushort addr = SensorMainBoardFixVolSettingReg;
            ushort num = SensorMainBoardFixVolSettingRegNum;
            try
            {
                ushort[] uints = await ReadHoldingRegistersAsync(SlaveAddress, addr, num);
                if (uints != null && uints.Length == num)
                {
                    return uints;
                }
            }
            catch (TaskCanceledException) { }
            catch (Exception e) { LogUtil.Info(e.ToString()); }
            return null;
        }
        /// <summary>
        /// Raw one-word write at 0xA82F.
        /// </summary>
        public async Task<bool> MainBoardFixVolSettingSet(ushort FixVolSetting)
        {
            ushort addr = SensorMainBoardFixVolSettingReg;
            ushort[] uints = new ushort[SensorMainBoardFixVolSettingRegNum];
            uints[0] = FixVolSetting;
            bool res = false;
            try
            {
                await WriteMultipleRegisters(SlaveAddress, addr, uints);
                res = true;
            }
            catch (TaskCanceledException) { }
            catch (Exception e) { LogUtil.Info(e.ToString()); }
            return res;
        }
        /// <summary>
        /// Raw one-word read at 0xA82E.
        /// </summary>
        public async Task<ushort[]> MainBoardAutoEnergyAdjustGet()
        {
            ushort addr = SensorMainBoardAutoEnergyAdjustReg;
            ushort num = SensorMainBoardAutoEnergyAdjustRegNum;
            try
            {
                ushort[] uints = await ReadHoldingRegistersAsync(SlaveAddress, addr, num);
                if (uints != null && uints.Length == num)
                {
                    return uints;
                }
            }
            catch (TaskCanceledException) { }
            catch (Exception e) { LogUtil.Info(e.ToString()); }
            return null;
        }
        /// <summary>
        /// Raw one-word write at 0xA82E.
        /// </summary>
        public async Task<bool> MainBoardAutoEnergyAdjustSet(ushort AutoEnergyAdjust)
        {
            ushort addr = SensorMainBoardAutoEnergyAdjustReg;
            ushort[] uints = new ushort[SensorMainBoardAutoEnergyAdjustRegNum];
            uints[0] = AutoEnergyAdjust;
            bool res = false;
            try
            {
                await WriteMultipleRegisters(SlaveAddress, addr, uints);
                res = true;
            }
            catch (TaskCanceledException) { }
            catch (Exception e) { LogUtil.Info(e.ToString()); }
            return res;
        }
        /// <summary>
        /// Raw one-word read at 0xA82D.
        /// </summary>
        public async Task<ushort[]> MainBoardNumPulsesGet()
        {
            ushort addr = SensorMainBoardNumPulsesReg;
            ushort num = SensorMainBoardNumPulsesRegNum;
            try
            {
                ushort[] uints = await ReadHoldingRegistersAsync(SlaveAddress, addr, num);
                if (uints != null && uints.Length == num)
                {
                    return uints;
                }
            }
            catch (TaskCanceledException) { }
            catch (Exception e) { LogUtil.Info(e.ToString()); }
            return null;
        }
        /// <summary>
        /// Raw one-word write at 0xA82D.
        /// </summary>
        public async Task<bool> MainBoardNumPulsesSet(ushort NumPulses)
        {
            ushort addr = SensorMainBoardNumPulsesReg;
            ushort[] uints = new ushort[SensorMainBoardNumPulsesRegNum];
            uints[0] = NumPulses;
            bool res = false;
            try
            {
                await WriteMultipleRegisters(SlaveAddress, addr, uints);
                res = true;
            }
            catch (TaskCanceledException) { }
            catch (Exception e) { LogUtil.Info(e.ToString()); }
            return res;
        }
        /// <summary>
        /// Offsets above 7 return null before any request is sent. Offset 3 reads two words at
        /// 0xA83A, and offset 7 reads a single word at 0xA842.
        /// </summary>
        public async Task<ushort[]> MainBoardvTalGet(int Offset)
        {
            if (Offset > 7)
            {
                return null;
            }
            // The address is computed in int and then cast to ushort.
            ushort addr = (ushort)(SensorMainBoardvTalReg+Offset*2);
            ushort num = SensorMainBoardvTalRegNum;
            if (Offset == 7)
            {
                num = 1;
            }
            try
            {
                ushort[] uints = await ReadHoldingRegistersAsync(SlaveAddress, addr, num);
                if (uints != null && uints.Length == num)
                {
                    return uints;
                }
            }
            catch (TaskCanceledException) { }
            catch (Exception e) { LogUtil.Info(e.ToString()); }
            return null;
        }
        /// <summary>
        /// vTal must hold two words for offsets 0–6 and at least one for offset 7. Only as many
        /// words as the slot takes are sent, to the same address MainBoardvTalGet reads.
        /// </summary>
        public async Task<bool> MainBoardvTalSet(ushort Offset, ushort[] vTal)
        {
            if (Offset > 7)
            {
                return false;
            }
            ushort addr = (ushort)(SensorMainBoardvTalReg + Offset * 2);
            ushort num = SensorMainBoardvTalRegNum;
            if (Offset == 7)
            {
                num = 1;
            }
            ushort[] uints = new ushort[num];
            uints[0] = vTal[0];
            if (Offset != 7)
            {
                uints[1] = vTal[1];
            }
            bool res = false;
            try
            {
                await WriteMultipleRegisters(SlaveAddress, addr, uints);
                res = true;
            }
            catch (TaskCanceledException) { }
            catch (Exception e) { LogUtil.Info(e.ToString()); }
            return res;
        }
        #endregion

        #region Parameter rw
        
        /// <summary>
        /// Reads the full LevelSensorParameters block from 0xA7F8 and lets that class parse it. A
        /// reply of any other length, a cancellation or an error leaves the result null.
        /// </summary>
        public async Task<LevelSensorParameters> GetParameters()
        {
            LevelSensorParameters parameter = null;
            ParaRegNum = LevelSensorParameters.GetRegLength();
            try
            {
                ushort[] uints = await ReadHoldingRegistersAsync(SlaveAddress, ParaReg, ParaRegNum);
                if (uints != null && uints.Length == ParaRegNum)
                {
                    parameter = new LevelSensorParameters();
                    parameter.Parse(uints);
                }
            }
            catch (TaskCanceledException) { }
            catch (Exception e) { LogUtil.Info(e.ToString()); }
            return parameter;
        }

        /// <summary>
        /// Reads PressParaRegNum words from the same start address and parses them as pressure
        /// parameters. Unlike GetParameters, every exception is swallowed without logging.
        /// </summary>
        public async Task<PressLevelSensorParameters> GetPressParameters()
        {
            PressLevelSensorParameters parameter = null;

            ushort readAddr = ParaReg;
            ushort readRegNum = PressParaRegNum;
            ParaRegNum = LevelSensorParameters.GetRegLength();
            try
            {
                ushort[] uints = await ReadHoldingRegistersAsync(SlaveAddress, readAddr, readRegNum);
                if (uints != null && uints.Length == readRegNum)
                {
                    parameter = new PressLevelSensorParameters();
                    parameter.Parse(uints);
                }
            }
            catch (TaskCanceledException) { }
            catch (Exception) { }
            return parameter;
        }
        /// <summary>
        /// Encodes 29 words in register order from 0xA7F8. That is MeasureResult (2 words), the
        /// sectional area, maximum and minimum height floats (6), seven one-word settings, six
        /// calibration floats (12), then dead zone and VGA gain. Floats are split low word first.
        /// </summary>
        public async Task<bool> SetParameters(LevelSensorParameters parameter)
        {
            ushort[] uints = new ushort[29];
            int u = 0;
            byte[] bytes;
            bytes = BitConverter.GetBytes(parameter.MeasureResult);
            uints[u++] = (ushort)((bytes[1] << 8) + bytes[0]);
            uints[u++] = (ushort)((bytes[3] << 8) + bytes[2]);
            bytes = BitConverter.GetBytes(parameter.SectionalArea);
            uints[u++] = (ushort)((bytes[1] << 8) + bytes[0]);
            uints[u++] = (ushort)((bytes[3] << 8) + bytes[2]);
            bytes = BitConverter.GetBytes(parameter.BucketMaxHeight);
            uints[u++] = (ushort)((bytes[1] << 8) + bytes[0]);
            uints[u++] = (ushort)((bytes[3] << 8) + bytes[2]);
            bytes = BitConverter.GetBytes(parameter.BucketMinHeight);
            uints[u++] = (ushort)((bytes[1] << 8) + bytes[0]);
            uints[u++] = (ushort)((bytes[3] << 8) + bytes[2]);
            uints[u++] = parameter.Hex4mA;
            uints[u++] = parameter.Hex20mA;
            uints[u++] = parameter.LowDistance;
            uints[u++] = parameter.HighDistance;
            uints[u++] = parameter.MeasurePeriod;
            uints[u++] = parameter.FilterStrength;
            uints[u++] = parameter.CurrentDirection;
            bytes = BitConverter.GetBytes(parameter.FirstCalibPointLength);
            uints[u++] = (ushort)((bytes[1] << 8) + bytes[0]);
            uints[u++] = (ushort)((bytes[3] << 8) + bytes[2]);
            bytes = BitConverter.GetBytes(parameter.SecondCalibPointLength);
            uints[u++] = (ushort)((bytes[1] << 8) + bytes[0]);
            uints[u++] = (ushort)((bytes[3] << 8) + bytes[2]);
            bytes = BitConverter.GetBytes(parameter.ThirdCalibPointLength);
            uints[u++] = (ushort)((bytes[1] << 8) + bytes[0]);
            uints[u++] = (ushort)((bytes[3] << 8) + bytes[2]);
            bytes = BitConverter.GetBytes(parameter.FirstCalibPointRealLength);
            uints[u++] = (ushort)((bytes[1] << 8) + bytes[0]);
            uints[u++] = (ushort)((bytes[3] << 8) + bytes[2]);
            bytes = BitConverter.GetBytes(parameter.SecondCalibPointRealLength);
            uints[u++] = (ushort)((bytes[1] << 8) + bytes[0]);
            uints[u++] = (ushort)((bytes[3] << 8) + bytes[2]);
            bytes = BitConverter.GetBytes(parameter.ThirdCalibPointRealLength);
            uints[u++] = (ushort)((bytes[1] << 8) + bytes[0]);
            uints[u++] = (ushort)((bytes[3] << 8) + bytes[2]);
            uints[u++] = parameter.DeadZone;
            uints[u++] = parameter.VGAGAIN;
            // Drops the two MeasureResult words, so 27 words go to 0xA7FA through 0xA814. 0xA7FA,
            // 0xA7FC and 0xA7FE are also where SetBucket writes area, maximum and minimum.
            ushort[] tmp = new ushort[uints.Length-2];
            for (int k=0;k<tmp.Length;k++)
            {
                tmp[k] = uints[2+k];
            }
            bool res = false;
            try
            {
                await WriteMultipleRegisters(SlaveAddress, ParaReg+2, tmp);
                res = true;
            }
            catch (TaskCanceledException) { }
            catch (Exception e) { LogUtil.Info(e.ToString()); }
            return res;
        }
        /// <summary>
        /// Packs both bytes into one word, IsBtleOpen in the low byte and BtleWorkMode in the high
        /// byte: 1 and 2 give 0x0201, written to 0xA826.
        /// </summary>
        public async Task<bool> SetLSBtleWorkMode(byte IsBtleOpen, byte BtleWorkMode)
        {
            bool res = false;
            ushort addr = 0xA826;
            ushort[] uints = new ushort[SeonsrIsTurnOffWhenFailedRegNum];
            uints[0] = (ushort)(IsBtleOpen+(ushort)(BtleWorkMode<<8) );
            try
            {
                await WriteMultipleRegisters(SlaveAddress, addr, uints);
                res = true;
            }
            catch (TaskCanceledException) { }
            catch (Exception e) { LogUtil.Info(e.ToString()); }
            return res;
        }
        /// <summary>
        /// Starts 22 words into the block, at 0xA80E, and fills 14 words. First come four floats
        /// (area, maximum height, minimum height, density), then Hex4mA, Hex20mA, MeasurePeriod,
        /// LogPeriod at 0xA819, ScreenOffTime and PowerOffTime. PressParaRegNum must be at least
        /// 36, or filling the array throws before any write; any words beyond the 14 are sent as 0.
        /// </summary>
        public async Task<bool> SetPressParameters(PressLevelSensorParameters parameter)
        {
            ushort addr = ParaReg;
            addr += 4;
            addr += 16;
            addr += 2;
            ushort[] uints = new ushort[(ushort)(PressParaRegNum - 4 - 16 - 2)];
            int u = 0;
            byte[] bytes;
            bytes = BitConverter.GetBytes(parameter.SectionalArea);
            uints[u++] = (ushort)((bytes[1] << 8) + bytes[0]);
            uints[u++] = (ushort)((bytes[3] << 8) + bytes[2]);
            bytes = BitConverter.GetBytes(parameter.BucketMaxHeight);
            uints[u++] = (ushort)((bytes[1] << 8) + bytes[0]);
            uints[u++] = (ushort)((bytes[3] << 8) + bytes[2]);
            bytes = BitConverter.GetBytes(parameter.BucketMinHeight);
            uints[u++] = (ushort)((bytes[1] << 8) + bytes[0]);
            uints[u++] = (ushort)((bytes[3] << 8) + bytes[2]);
            bytes = BitConverter.GetBytes(parameter.Density);
            uints[u++] = (ushort)((bytes[1] << 8) + bytes[0]);
            uints[u++] = (ushort)((bytes[3] << 8) + bytes[2]);
            uints[u++] = parameter.Hex4mA;
            uints[u++] = parameter.Hex20mA;
            uints[u++] = parameter.MeasurePeriod;
            uints[u++] = parameter.LogPeriod;
            uints[u++] = parameter.ScreenOffTime;
            uints[u++] = parameter.PowerOffTime;

            bool res = false;
            try
            {
                await WriteMultipleRegisters(SlaveAddress, addr, uints);
                res = true;
            }
            catch (TaskCanceledException) { }
            catch (Exception) { }
            return res;
        }
        /// <summary>
        /// Has no exception handling, so read failures reach the caller. Enabled is true only when
        /// the header's word 0 equals 0x5AA5, and word 1 gives the item count; with a count of 0,
        /// only the header is read.
        /// </summary>
        public async Task<StrappingTableSettings> GetStrappinTableSettings()
        {
            StrappingTableSettings param = new StrappingTableSettings();
            ushort[] uints = await ReadMultipleRegisters(VolumeInfoReg, VolumeInfoRegNum);
            param.Enabled = (uints[0] == 0x5AA5);
            param.ItemNum = uints[1];
            if (param.ItemNum > 0)
            {
                await Task.Delay(1000);
                // The word count is cast to ushort, so counts above 16383 wrap; 3 items read 12
                // words. Each item's height float, in words 0–1, is multiplied by 1000 into
                // Mm2Inch. Its volume float, in words 2–3, is divided by 1000 into M3Gallon. Items
                // are numbered from 1.
                ushort[] res = await ReadMultipleRegisters(VolumeListReg, (ushort)(param.ItemNum * 4));
                for (int i = 0; i < param.ItemNum; i++)
                {
                    StrappingTableItem item = new StrappingTableItem();
                    item.ID = i + 1;
                    item.Height = Metrics.Mm2Inch(1000 * ModbusUtility.GetSingle(res[i * 4 + 1], res[i * 4]));
                    item.Volume = Metrics.M3Gallon(ModbusUtility.GetSingle(res[i * 4 + 3], res[i * 4 + 2]) / 1000);
                    param.Items.Add(item);
                }
            }
            return param;
        }
        /// <summary>
        /// Writes the header first, then every item in one write. Heights and volumes are stored as
        /// given, with no unit scaling. param.Items needs at least ItemNum entries, and any failure
        /// propagates after the header may already be written.
        /// </summary>
        public async Task SetStrappinTableSettings(StrappingTableSettings param)
        {
            ushort[] uints = new ushort[2];
            uints[0] = (ushort)(param.Enabled ? 0x5AA5 : 0x0);
            uints[1] = param.ItemNum;
            await WriteMultipleRegisters(VolumeInfoReg, uints);
            if (param.ItemNum > 0)
            {
                uints = new ushort[param.ItemNum * 4];
                for (int i = 0; i < param.ItemNum; i++)
                {
                    StrappingTableItem item = param.Items[i];
                    ModbusUtility.SetSingle(uints, i * 4, item.Height);
                    ModbusUtility.SetSingle(uints, i * 4 + 2, item.Volume);
                }
                await WriteMultipleRegisters(VolumeListReg, uints);
            }
        }
        /// <summary>
        /// Reads 16 words from 0xA80C. Word 1, at 0xA80D, is the unit flag; floats sit at words 2–3
        /// (area), 4–5 (maximum height) and 8–9 (density); word 13, at 0xA819, is the log period.
        /// These are the addresses SetlspParam and SetPressParameters write. A unit flag other than
        /// M_CM or INCH becomes E_UNIT.
        /// </summary>
        public async Task<Lsp100Param> GetlspParam()
        {
            Lsp100Param parameter = new Lsp100Param();
            ushort[] res = await ReadMultipleRegisters((ushort)0xA80C, 16);
            parameter.SectionalArea = ModbusUtility.GetSingle(res[3], res[2]);
            parameter.BucketMaxHeight = ModbusUtility.GetSingle(res[5], res[4]);
            parameter.Density = ModbusUtility.GetSingle(res[9], res[8]);
            parameter.LogPeriod = res[13];
            if ((res[1] == (ushort)MetricUnit.M_CM) || (res[1] == (ushort)MetricUnit.INCH))
            {
                parameter.UnitFlag = (MetricUnit)(res[1]);
            }
            else
            {
                parameter.UnitFlag = MetricUnit.E_UNIT;
            }
            return parameter;
        }
        /// <summary>
        /// Makes three writes in order. First come eight words from 0xA80E holding area, maximum
        /// height and density; words 4–5, the 0xA812 pair, are left at zero and written as zero.
        /// Then the log period goes to 0xA819 and the unit flag to 0xA80D, reusing one single-word
        /// array once the previous write has finished.
        /// </summary>
        public async Task SetlspParam(Lsp100Param param)
        {
            ushort[] OptUnit = new ushort[8];
            ModbusUtility.SetSingle(OptUnit, 0, param.SectionalArea);
            ModbusUtility.SetSingle(OptUnit, 2, param.BucketMaxHeight);
            ModbusUtility.SetSingle(OptUnit, 6, param.Density);
            await WriteMultipleRegisters((ushort)0xA80E, OptUnit);
            OptUnit = new ushort[1];
            OptUnit[0] = param.LogPeriod;
            await WriteMultipleRegisters((ushort)0xA819, OptUnit);
            OptUnit[0] = (ushort)param.UnitFlag;
            await WriteMultipleRegisters((ushort)0xA80D, OptUnit);
        }
        /// <summary>
        /// Writes 0 to 0xBFC8. Every exception, including cancellation, returns false without
        /// logging.
        /// </summary>
        public async Task<bool> LSP100PressSensorPVClear()
        {
            ushort addr = 0xBFC8;
            ushort[] uints = new ushort[PressSeonsrSetUnitFlagRegNum];
            uints[0] = 0;
            try
            {
                await WriteMultipleRegisters(SlaveAddress, addr, uints);
                return true;
            }
            catch (TaskCanceledException) { return false; }
            catch (Exception) { return false; }
        }
        /// <summary>
        /// Packs IsTurnOffWhenFailed into the low byte and byteHigh into the high byte of the word
        /// at 0xA829. Only cancellation is caught, so other errors reach the caller; this uses the
        /// base overload without a slave address.
        /// </summary>
        public async Task<bool> SetIsTurnOffWhenFailed(byte IsTurnOffWhenFailed,byte byteHigh)
        {
            ushort addr = SeonsrIsTurnOffWhenFailedReg;
            ushort[] uints = new ushort[SeonsrIsTurnOffWhenFailedRegNum];
            uints[0] = (ushort)((byteHigh<<8)+IsTurnOffWhenFailed);
            try
            {
                await WriteMultipleRegisters(addr, uints);
                return true;
            }
            catch (TaskCanceledException) { return false; }
        }
        /// <summary>
        /// Reads the non-radar flag at 0xA82A first, and for radar replaces it with the word at
        /// 0xA7FE, so radar sensors make two reads. Any value other than M_CM or INCH maps to
        /// E_UNIT; errors other than those raised inside the reads themselves are not caught here.
        /// </summary>
        public async Task<MetricUnit> GetMetricUnit()
        {
            ushort flag = await ReadSingleRegister(SeonsrSetUnitFlagReg);
            if (ProductId.IsRadarLevelSensor())
            { 
                flag = await ReadSingleRegister(0xA7FE);
            }
            if (flag == (ushort)MetricUnit.M_CM)
            {
                return MetricUnit.M_CM;
            }
            else if (flag == (ushort)MetricUnit.INCH)
            {
                return MetricUnit.INCH;
            }
            return MetricUnit.E_UNIT;
        }
        /// <summary>
        /// Writes the flag to 0xA7FE for radar sensors and to 0xA82A otherwise, the same choice
        /// GetMetricUnit makes. Only cancellation is caught, so other errors propagate.
        /// </summary>
        public async Task<bool> SetUnitFlag(ushort UnitFlag)
        {
            ushort addr = SeonsrSetUnitFlagReg;
            ushort[] uints = new ushort[SeonsrSetUnitFlagRegNum];
            uints[0] = UnitFlag;
            if (ProductId.IsRadarLevelSensor())
            {
                addr = 0xA7FE;
            }
            try
            {
                if (ProductId.IsRadarLevelSensor())
                {
                    addr = 0xA7FE;
                }

                await WriteMultipleRegisters(addr, uints);
                return true;
            }
            catch (TaskCanceledException) { return false; }
        }
        /// <summary>
        /// Writes the flag unchanged to 0xBFBE; only cancellation is caught.
        /// </summary>
        public async Task<bool> PressSetUnitFlag(ushort UnitFlag)
        {
            ushort addr = PressSeonsrSetUnitFlagReg;
            ushort[] uints = new ushort[PressSeonsrSetUnitFlagRegNum];
            uints[0] = UnitFlag;
            try
            {
                await WriteMultipleRegisters(addr, uints);
                return true;
            }
            catch (TaskCanceledException) { return false; }
        }
        /// <summary>
        /// Reads the single word at 0xA804, the address also named FirstCalPointReg. Cancellation
        /// returns 0, and other errors propagate.
        /// </summary>
        public async Task<ushort> GetSamplingInterval()
        {
            ushort ret = 0;
            try
            {
                ret = await ReadSingleRegister(FirstCalPointReg);
            }
            catch (TaskCanceledException)
            {

            }
            return ret;
        }
        /// <summary>
        /// Writes seconds to 0xA804 through the base overload that takes a single value;
        /// cancellation is ignored and gives no signal to the caller.
        /// </summary>
        public async Task SetSamplingInterval(ushort seconds)
        {
            try
            {
                await WriteMultipleRegisters(FirstCalPointReg, seconds);
            }
            catch (TaskCanceledException) { }
        }
        /// <summary>
        /// Writes display to 0xA806, the address also named SecondCalPointReg; only cancellation is
        /// caught.
        /// </summary>
        public async Task SetDisplayMode(ushort display)
        {
            ushort addr = SecondCalPointReg;
            try
            {
                await WriteMultipleRegisters(addr, display);
            }
            catch(TaskCanceledException) { }

        }
        /// <summary>
        /// Writes min, max and area as floats, one after another, to the addresses SetParameters
        /// fills with minimum height, maximum height and sectional area. If a later write fails,
        /// the earlier ones stay applied.
        /// </summary>
        public async Task SetBucket(float min, float max, float area)
        {
            try
            {
                   await WriteMultipleRegisters((ushort)0xA7FE, min);
                   await WriteMultipleRegisters((ushort)0xA7FC, max);
                   await WriteMultipleRegisters((ushort)0xA7FA, area);
 
            }
            catch (TaskCanceledException) { }
        }
        /// <summary>
        /// Returns (min, max, area), the argument order of SetBucket, assuming ReadMultipleFloats
        /// returns consecutive two-word floats in address order. Cancellation returns the zero
        /// tuple set up at the start.
        /// </summary>
        public async Task<Tuple<float, float, float>> GetBucket()
        {
            Tuple<float, float, float> bucket = new Tuple<float, float, float>(0.0F, 0.0F, 0.0F);
            try
            {
                if (isLSP100())
                {
                    // Submersible sensors use the block at 0xA80E. Heights are multiplied by 1000
                    // and the area by 1000000, so a stored area of 0.002 gives 2000.
                    float[] uints = await ReadMultipleFloats(0xA80E, 3);
                    return new Tuple<float, float, float>(uints[2] * 1000, uints[1] * 1000, uints[0] * 1000 * 1000);
                }
                else if (ProductId.IsRadarLevelSensor())
                {
                    // Radar sensors read only two floats and return them in address order, with 0
                    // as the third value.
                    float[] uints = await ReadMultipleFloats(0xA7FA, 2);
                    return new Tuple<float, float, float>(uints[0], uints[1], 0);
                }
                else
                {
                    float[] uints = await ReadMultipleFloats(0xA7FA, 3);
                    bucket = new Tuple<float, float, float>(uints[2], uints[1], uints[0]);
                }
            }
            catch (TaskCanceledException) { }
            return bucket;
        }
 
        /// <summary>
        /// Sends the 32-bit length low word first: on a little-endian host, 1000 (0x3E8) becomes
        /// 0x03E8, 0x0000, written to 0xA804.
        /// </summary>
        public async Task<bool> SetFirstCalPoint(uint Length)
        {
            ushort[] Point = new ushort[2];
            byte[] bytes = BitConverter.GetBytes(Length);
            Point[0] = (ushort)((bytes[1] << 8) + bytes[0]);
            Point[1] = (ushort)((bytes[3] << 8) + bytes[2]);
            bool res = false;
            try
            {
                await WriteMultipleRegisters(SlaveAddress, FirstCalPointReg, Point);
                res = true;
            }
            catch (TaskCanceledException) { }
            catch (Exception e) { LogUtil.Info(e.ToString()); }
            return res;
        }
         /// <summary>
         /// Same two-word split as SetFirstCalPoint, written to 0xA806.
         /// </summary>
         public async Task<bool> SetSecondCalPoint(uint Length)
        {
            ushort[] Point = new ushort[2];
            byte[] bytes = BitConverter.GetBytes(Length);
            Point[0] = (ushort)((bytes[1] << 8) + bytes[0]);
            Point[1] = (ushort)((bytes[3] << 8) + bytes[2]);
            bool res = false;
            try
            {
                await WriteMultipleRegisters(SlaveAddress, SecondCalPointReg, Point);
                res = true;
            }
            catch (TaskCanceledException) { }
            catch (Exception e) { LogUtil.Info(e.ToString()); }
            return res;
        }
         /// <summary>
         /// Same two-word split, written to 0xA808.
         /// </summary>
         public async Task<bool> SetThirdCalPoint(uint Length)
        {
            ushort[] Point = new ushort[2];
            byte[] bytes = BitConverter.GetBytes(Length);
            Point[0] = (ushort)((bytes[1] << 8) + bytes[0]);
            Point[1] = (ushort)((bytes[3] << 8) + bytes[2]);
            bool res = false;
            try
            {
                await WriteMultipleRegisters(SlaveAddress, ThirdCalPointReg, Point);
                res = true;
            }
            catch (TaskCanceledException) { }
            catch (Exception e) { LogUtil.Info(e.ToString()); }
            return res;
        }
       
        /// <summary>
        /// Decodes three unsigned 32-bit values from six words at 0xA80A, each low word first.
        /// Anything other than exactly six words gives null.
        /// </summary>
        public async Task<uint[]> GetCalRealPoint()
        {
            try
            {
                ushort[] uints = await ReadHoldingRegistersAsync(SlaveAddress, FirstCalRealPointReg, 6);
                if (uints != null && uints.Length == 6)
                {
                    return new[] { ModbusUtility.GetUInt32(uints[1], uints[0]), ModbusUtility.GetUInt32(uints[3], uints[2]), ModbusUtility.GetUInt32(uints[5], uints[4]) };
                }
            }
            catch (TaskCanceledException) { }
            catch (Exception e) { LogUtil.Info(e.ToString()); }
            return null;
        }
        #endregion

        #region VolumeListInfo
        /// <summary>
        /// Returns the raw two-word header, the enable marker followed by the item count, or null
        /// on failure.
        /// </summary>
        public   async Task<ushort[]> GetVolumeListInfo()
        {
            ushort addr = VolumeInfoReg;
            ushort num = VolumeInfoRegNum ;
            try
            {
                ushort[] uints = await ReadHoldingRegistersAsync(SlaveAddress, addr,num);
                if (uints != null && uints.Length == num)
                {
                    return uints;
                }
            }
            catch (TaskCanceledException) { }
            catch (Exception e) { LogUtil.Info(e.ToString()); }
            return null;
        }
        
        /// <summary>
        /// Writes only word 0 of the header, leaving the item count alone.
        /// </summary>
        public async Task<bool> SetVolumeListEnableFlag(ushort Flag)
        {
            ushort addr = VolumeInfoReg;
            ushort[] uints = new ushort[1];
            uints[0] = Flag;
            try
            {
                await WriteMultipleRegisters(SlaveAddress, addr, uints);
                return true;
            }
            catch (TaskCanceledException) { return false; }
            catch (Exception e) { LogUtil.Info(e.ToString()); return false; }
           }
        /// <summary>
        /// Writes only word 1 of the header, leaving the enable marker alone.
        /// </summary>
        public async Task<bool> SetVolumeListItemNum(ushort ItemNum)
        {
            ushort addr = VolumeInfoReg+1;
            ushort[] uints = new ushort[1];
            uints[0] = ItemNum;
            try
            {
                await WriteMultipleRegisters(SlaveAddress, addr, uints);
                return true;
            }
            catch (TaskCanceledException) { return false; }
            catch (Exception e) { LogUtil.Info(e.ToString()); return false; }
        }
       
        /// <summary>
        /// Flattens the items at LeveleSensorVolumeListItem.GetRegLength() words each; ConverToReg
        /// must return no more than that many. Writing starts at item position index, in chunks of
        /// at most 64 words.
        /// </summary>
        public async Task<bool> WriteVolumeList(int index, LeveleSensorVolumeListItem[] Item)
        {
            ushort len = LeveleSensorVolumeListItem.GetRegLength();
            ushort addr = VolumeListReg;
            ushort num = (ushort)(len * Item.Length);
            ushort[] Reg = new ushort[num];
            for (int i = 0; i < Item.Length; i++)
            {
                ushort[] res = Item[i].ConverToReg();
                for (int j = 0; j < res.Length; j++)
                {
                    Reg[len * i + j] = res[j];
                }
            }
            int txlen = 0;
            ushort uoff;
            int pack;
            // If GetRegLength returned 4, then 20 items make 80 words. They go out as a 64-word
            // chunk at VolumeListReg + 4*index and a 16-word chunk 64 words later. A failing chunk
            // returns false at once, and earlier chunks stay written.
            for (txlen = 0; txlen < num; txlen += pack)
            {
                if (num - txlen > 64)
                {
                    pack = 64;
                }
                else
                {
                    pack = num - txlen;
                }
                uoff = (ushort)(len * index + txlen);
                ushort []tmp = new ushort[pack];
                for(int k=0;k<pack;k++)
                {
                    tmp[k] = Reg[txlen+k];
                }
                try
                {
                    await WriteMultipleRegisters(SlaveAddress, (ushort)(addr + uoff), tmp);
                }
                catch (TaskCanceledException)
                {
                    return false;
                }
                catch (Exception e)
                {
                    LogUtil.Info(e.ToString());
                    return false;
                }
            }
            return true;
        }
       
        /// <summary>
        /// Reads Num items starting at item position index, in chunks of at most 50 words. A short
        /// reply, a cancellation or an error discards everything read so far and returns null.
        /// </summary>
        public async Task<LeveleSensorVolumeListItem[]> GetVolumeList(int index, int Num)
        {
            ushort len = LeveleSensorVolumeListItem.GetRegLength();
            ushort addr = VolumeListReg;
            ushort num = (ushort)(len * Num);
             LeveleSensorVolumeListItem[] Items = new LeveleSensorVolumeListItem[Num];
            ushort[] Reg = new ushort[num];
            int rxlen = 0;
            ushort uoff;
            int pack;
            for (rxlen = 0; rxlen < num; rxlen += pack)
            {
                if (num - rxlen > 50)
                {
                    pack = 50;
                }
                else
                {
                    pack = num - rxlen;
                }
                uoff = (ushort)(len * index + rxlen);
                try
                {
                    ushort[] res = await ReadHoldingRegistersAsync(SlaveAddress, (ushort)(addr + uoff),(ushort)pack) ;
                    if (res != null && res.Length == pack)
                    {
                        for (int i = 0; i < res.Length; i++)
                        {
                            Reg[rxlen + i] = res[i];
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
                catch (TaskCanceledException)
                {
                    return null;
                }
                catch (Exception e)
                {
                    LogUtil.Info(e.ToString());
                    return null;
                }
            }
            // Only after every chunk has arrived are the words cut into item-sized slices and
            // parsed, so a partial table is never returned.
            for (int k = 0; k < Num; k++)
            {
                ushort[] Reg1 = new ushort[len];
                Items[k] = new LeveleSensorVolumeListItem();
                for (int kk = 0; kk < len; kk++)
                {
                    Reg1[kk] = Reg[len * k + kk];
                }
                Items[k].Parse(Reg1);
            }
            return Items;
        }
        #endregion
        
        /// <summary>
        /// Reads the full LevelSensorMeasureInfo block from 0xB3B0, the same start address that
        /// live readings use on newer firmware.
        /// </summary>
        public async Task<LevelSensorMeasureInfo> GetMeasureInfo()
        {
            ushort addr = MeasureInfoReg;
            ushort num = LevelSensorMeasureInfo.GetRegLength();
            try
            {
                ushort[] uints = await ReadHoldingRegistersAsync(SlaveAddress, addr, num);
                if (uints != null && uints.Length == num)
                {
                    LevelSensorMeasureInfo param = new LevelSensorMeasureInfo();
                    param.Parse(uints);
                    return param;
                }
            }
            catch (TaskCanceledException) { }
            catch (Exception e) { LogUtil.Info(e.ToString()); }
            return null;
        }
 
        /// <summary>
        /// Writes PackNum to 0xBFD2; StartStoreData4096 does the same at 0xBFD5.
        /// </summary>
        public async Task<bool> StartStoreData(ushort PackNum)
        {
            ushort addr = StartStoreSensorMeasureDataReg;
            ushort[] uints = new ushort[StartStoreSensorMeasureDataRegNum];
            uints[0] = PackNum;
            bool res = false;
            try
            {
                await WriteMultipleRegisters(SlaveAddress, addr, uints);
                res = true;
            }
            catch (TaskCanceledException) { }
            catch (Exception e) { LogUtil.Info(e.ToString()); }
            return res;
        }

        /// <summary>
        /// Same single-word write as StartStoreData, at 0xBFD5.
        /// </summary>
        public async Task<bool> StartStoreData4096(ushort PackNum)
        {
            ushort addr = StartStoreSensorMeasureData4096Reg;
            ushort[] uints = new ushort[StartStoreSensorMeasureData4096RegNum];
            uints[0] = PackNum;
            bool res = false;
            try
            {
                await WriteMultipleRegisters(SlaveAddress, addr, uints);
                res = true;
            }
            catch (TaskCanceledException) { }
            catch (Exception e) { LogUtil.Info(e.ToString()); }
            return res;
        }

        /// <summary>
        /// Sends three words to 0xBFD1: Index, then the low and high words of OffAddr. An offset of
        /// 0x00012000 sends Index, 0x2000, 0x0001.
        /// </summary>
        public async Task<bool> DataSetAddr(ushort Index,uint OffAddr)
        {
            ushort addr = DataSetAddrReg;
            ushort[] uints = new ushort[DataSetAddrRegNum];
            uints[0] = Index;
            byte[] bytes = BitConverter.GetBytes(OffAddr);
            uints[1] = (ushort)((bytes[1] << 8) + bytes[0]);
            uints[2] = (ushort)((bytes[3] << 8) + bytes[2]);

            bool res = false;
            try
            {
                await WriteMultipleRegisters(SlaveAddress, addr, uints);
                res = true;
            }
            catch (TaskCanceledException) { }
            catch (Exception e) { LogUtil.Info(e.ToString()); }
            return res;
        }
        /// <summary>
        /// Same three-word layout as DataSetAddr, sent to 0xBFD7.
        /// </summary>
        public async Task<bool> DataSetAddr4096(ushort Index, uint OffAddr)
        {
            ushort addr = DataSetAddrReg2;
            ushort[] uints = new ushort[DataSetAddrRegNum2];
            uints[0] = Index;
            byte[] bytes = BitConverter.GetBytes(OffAddr);
            uints[1] = (ushort)((bytes[1] << 8) + bytes[0]);
            uints[2] = (ushort)((bytes[3] << 8) + bytes[2]);

            bool res = false;
            try
            {
                await WriteMultipleRegisters(SlaveAddress, addr, uints);
                res = true;
            }
            catch (TaskCanceledException) { }
            catch (Exception e) { LogUtil.Info(e.ToString()); }
            return res;
        }
        #region Read saved data
        /// <summary>
        /// Reads Len words from 0xBFD1, the address DataSetAddr writes. Returns null unless exactly
        /// Len words arrive.
        /// </summary>
        public async Task<ushort[]> ReadMeasureData(ushort index,  ushort Len)
        {
            ushort addr = DataReadrReg;
            ushort num = (ushort)(Len );
            try
            {
                ushort[] uints = await ReadHoldingRegistersAsync(SlaveAddress, addr, num);
                if (uints != null && uints.Length == num)
                {
                    return uints;
                }
            }
            catch (TaskCanceledException) { }
            catch (Exception e) { LogUtil.Info(e.ToString()); }
            return null;
        }

        /// <summary>
        /// Reads Len words from 0xBFD7, the address DataSetAddr4096 writes, with the same length
        /// check.
        /// </summary>
        public async Task<ushort[]> ReadMeasureData4096(ushort index, ushort Len)
        {
            ushort addr = DataReadrReg2;
            ushort num = (ushort)(Len);
            try
            {
                ushort[] uints = await ReadHoldingRegistersAsync(SlaveAddress, addr, num);
                if (uints != null && uints.Length == num)
                {
                    return uints;
                }
            }
            catch (TaskCanceledException) { }
            catch (Exception e) { LogUtil.Info(e.ToString()); }
            return null;
        }

        #region Rw data

        /// <summary>
        /// Delegates to the ModbusRtuReading helper, which was given GetReadingReg,
        /// GetReadingLength and ParseReading as its callbacks in the constructor.
        /// </summary>
        public async Task<ProbeReading> RequestReadingAsyc()
        {
            return await RtuReading.RequestReadingAsyc();
        }

        #endregion
    }
    #endregion
}
