/*
 * Talks Modbus over a stream resource to ST720-family probes (and some ST71x models sharing the
 * same code) for reading, calibration, reading back parameters, setting analog outputs and factory
 * reset. The overrides supply the register numbers, lengths, commands and parsing that
 * ProbeModbusMaster expects. Behaviour branches on productid, mostly SCT_ST720_53101, 53002 and
 * 53003. Each float spans two consecutive registers, and the register at the higher index is
 * passed first to ModbusUtility.GetSingle. Most device-side steps write a value, wait, then issue
 * a command and read one result register.
 */
using System;
using System.Threading.Tasks;
using Modbus.Utility;
using Modbus.IO;
using torsaTix.Model;
using torsaTix.Mldp;
using Acr.UserDialogs;

#pragma warning disable CS1591

namespace torsaTix.Modbus
{
    public class ST720ModbusBleMaster : ProbeModbusMaster
    {
        /// <summary>
        /// The new modifier hides an inherited member of the same name, so code that reaches it
        /// through the base type reads the base value, not 46000.
        /// </summary>
        public static new ushort RegReading = 46000;
        public static ushort RegReading_mA = 46002;
        public static ushort RegReading_Temperature = 46004;
        static ushort ConcentrationReg = 44001;
        static ushort ConcentrationPhLowReg = 48010;
        static ushort ConcentrationPhHighReg = 48016;
        static ushort CalCmdReg720 = 44003;
        static ushort CalCmdReg711 = 43005;
        static ushort ResultReg720 = 41002;
        static ushort ResultReg711 = 41002;
        static ushort CalSettingReg = 44004;
        static ushort PhOrpParamReg = 48000;

        public ST720ModbusBleMaster(ProductId id, IStreamResource streamResource, byte slaveAddress, string mac) : base(id, streamResource, slaveAddress, mac)
        {
        }

        /// <summary>
        /// Returns the device's result code, or Undefined when any write or read throws. The
        /// exception is only logged.
        /// </summary>
        public async Task<ST710CalResult> RestoreFactoryParameter()
        {
            var ret = ST710CalResult.Undefined;
            try
            {
                // 53101 gets two writes of 103, 100 ms apart. Every other product gets one write
                // of 16 to 43005.
                if (productid == ProductId.SCT_ST720_53101)
                {
                    await this.WriteMultipleRegisters(41039, (ushort)103);
                    await Task.Delay(100);
                    await this.WriteMultipleRegisters(44003, (ushort)103);
                }
                else
                {
                    await this.WriteMultipleRegisters(43005, (ushort)16);
                }
                // In both branches the result is read 100 ms after the last command, from 41002.
                await Task.Delay(100);
                var res = await this.ReadMultipleRegisters(41002, 1);
                ret = (ST710CalResult)res[0];
            }
            catch (Exception e)
            {
                LogUtil.Info(e.Message);
            }
            return ret;
        }

        public override ushort GetConcentrationReg()
        {
            return ConcentrationReg;
        }

        public override ushort GetCalCmdReg()
        {
            if (productid == ProductId.SCT_ST720_53101)
            {
                return CalCmdReg720;
            }
            return CalCmdReg711;
        }

        public override ushort GetResultReg()
        {
            if (productid == ProductId.SCT_ST720_53101)
            {
                return ResultReg720;
            }else
            {
                return ResultReg711;
            }
        }
        /// <summary>
        /// param is ignored. 53002 and 53003 use command 6, and all other products use 1.
        /// </summary>
        public override ushort GetSlopeCalCommand(string param = null)
        {
            if (productid == ProductId.SCT_ST720_53002 || productid == ProductId.SCT_ST720_53003)
            {
                return 6;
            }
            else
            {
                return 1;
            }
        }
        public override ushort GetReadingReg()
        {
            return RegReading;   
        }

        /// <summary>
        /// Eight registers from 46000 cover four floats. ParseReading indexes up to response[7], so
        /// a shorter response throws.
        /// </summary>
        public override ushort GetReadingLength()
        {
            return 8;
        }

        /// <summary>
        /// Writes the float to 48022 and returns false instead of throwing when the write fails.
        /// </summary>
        public async Task<bool> PH_Set4To20mAValue(float data)
        {
            try
            {
                await this.WriteMultipleRegisters(48022, data);
            }
            catch (Exception e)
            {
                LogUtil.Info(e.ToString());
                return false;
            }
            return true;
        }
        /// <summary>
        /// Same pattern as the pH setter, but writes to 48026.
        /// </summary>
        public async Task<bool> ORP_Set4To20mAValue(float data)
        {
            try
            {
                await this.WriteMultipleRegisters(48026, data);
            }
            catch (Exception e)
            {
                LogUtil.Info(e.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// 53002 yields a plain ProbeReading holding only the float in registers 6–7, scaled by
        /// 1000. Other products get an ST7xxReading with the main reading from 0–1, the temperature
        /// from 4–5, and registers 6–7 times 1000 as ReadingOrp.
        /// </summary>
        public override ProbeReading ParseReading(ushort[] response)
        {
            if(productid == ProductId.SCT_ST720_53002)
            {
                return new ProbeReading(productid) { Reading = ModbusUtility.GetSingle(response[7], response[6]) * 1000 };
            }
            return new ST7xxReading(productid)
            {
                Reading = ModbusUtility.GetSingle(response[1], response[0]),
                Temperature = ModbusUtility.GetSingle(response[5], response[4]),
                ReadingOrp = ModbusUtility.GetSingle(response[7], response[6])*1000
            };
        }

        /// <summary>
        /// Only 53002 asks the base class for a result. Every other product reports success without
        /// reading the device.
        /// </summary>
        public override async Task<CalibrationResult> GetCalibrateResultAsync()
        {
            if(productid != ProductId.SCT_ST720_53002)
            {
                return CalibrationResult.Success();
            }
            return await base.GetCalibrateResultAsync();
        }

        /// <summary>
        /// Does three reads with 1 s pauses between them. From the 9 registers at 44004 only words
        /// 0–1 (Slope) and 7–8 (calibValue) are used. Rg is taken as the raw fifth register of the
        /// 46019 block, not as a float. Read exceptions propagate to the caller.
        /// </summary>
        public async Task<CalSetting> GetCalSettingAsync()
        {
            var K_b_response = await this.ReadHoldingRegistersAsync(SlaveAddress, CalSettingReg, 9);
            await Task.Delay(1000);
            var measureRange_response = await this.ReadHoldingRegistersAsync(SlaveAddress, 43002, 2);
            await Task.Delay(1000);
            var resistance_response = await this.ReadHoldingRegistersAsync(SlaveAddress, 46019, 5);

            var setting = new CalSetting
            {
                Slope = ModbusUtility.GetSingle(K_b_response[1], K_b_response[0]),
                measureRange = ModbusUtility.GetSingle(measureRange_response[1], measureRange_response[0]),
                calibValue = ModbusUtility.GetSingle(K_b_response[8], K_b_response[7]),
                Vi = ModbusUtility.GetSingle(resistance_response[1], resistance_response[0]),
                Vv = ModbusUtility.GetSingle(resistance_response[3], resistance_response[2]),
                Rg = resistance_response[4],
            };

            return setting;
        }

        /// <summary>
        /// Returns null unless exactly 20 registers come back. Those hold ten floats in consecutive
        /// pairs, from slope at words 0–1 up to pointB_T at 18–19.
        /// </summary>
        public async Task<PhParam> GetPhOrpParamAsync()
        {
            PhParam ret = null;
            var response = await this.ReadHoldingRegistersAsync(SlaveAddress, PhOrpParamReg, 20);
            if (response.Length == 20)
            {
                ret = new PhParam
                {
                    slope = ModbusUtility.GetSingle(response[1], response[0]),
                    intercept = ModbusUtility.GetSingle(response[3], response[2]),
                    adc_data = ModbusUtility.GetSingle(response[5], response[4]),
                    adc_vol = ModbusUtility.GetSingle(response[7], response[6]),
                    pointA_E = ModbusUtility.GetSingle(response[9], response[8]),
                    pointA_ph = ModbusUtility.GetSingle(response[11], response[10]),
                    pointA_T = ModbusUtility.GetSingle(response[13], response[12]),
                    pointB_E = ModbusUtility.GetSingle(response[15], response[14]),
                    pointB_ph = ModbusUtility.GetSingle(response[17], response[16]),
                    pointB_T = ModbusUtility.GetSingle(response[19], response[18]),
                };
            }
            return ret;
        }

        /// <summary>
        /// Reads 4 registers from 44001 for CalValue and Slope. The Voltage read at 44009 runs
        /// inside the initializer, so it happens only after a full 4-register response.
        /// </summary>
        public async Task<OrpParam> GetOrpParamAsync()
        {
            OrpParam orpParam = null;
            var response = await this.ReadHoldingRegistersAsync(SlaveAddress, 44001, 4);
            if (response.Length == 4)
            {
                orpParam = new OrpParam()
                {
                    CalValue = ModbusUtility.GetSingle(response[1], response[0]),
                    Slope = ModbusUtility.GetSingle(response[3], response[2]),
                    Voltage = await ReadSingleFloat(44009),
                };
            }

            return orpParam;
        }

        /// <summary>
        /// "low" and "high" first write the buffer concentration to 48010 or 48016. Any other
        /// string, null included, skips that write and sends command 8. For example, ("high", 7.0)
        /// writes 7.0 to 48016, waits 1 s, writes command 5 to 43005, waits 1 s, then reads 41002.
        /// </summary>
        public async Task<CalibrationResult> PhCalibrateAsync(string lowHigh, float concentration)
        {
            var ret = CalibrationResult.Fail();
            try
            {
                ushort cmd;
                if (lowHigh == "low" || lowHigh == "high")
                {
                    ushort concentrationReg;
                    if (lowHigh == "low")
                    {
                        concentrationReg = ConcentrationPhLowReg;
                    }
                    else
                    {
                        concentrationReg = ConcentrationPhHighReg;
                    }
                    await WriteMultipleRegisters(concentrationReg, concentration);
                    await Task.Delay(1000);
                }

                if (lowHigh == "low")
                {
                    cmd = 4;
                }
                else if (lowHigh == "high")
                {
                    cmd = 5;
                }
                else
                {
                    cmd = 8;
                }
                // CalCmdReg711 is used for every product here, including 53101.
                await this.WriteMultipleRegisters(CalCmdReg711, cmd);
                await Task.Delay(1000);
                var res = await ReadSingleRegister(41002);

                // "low" counts as success whatever the result register holds.
                if (lowHigh == "low")
                {
                    ret = CalibrationResult.Success();
                }
                else if (lowHigh == "high")
                {
                    // For "high", only ST71x products other than 53101 can succeed. 2 means
                    // success, 3 fails with a message, and any other value or product keeps the
                    // default Fail.
                    if (productid.IsSt71X() && productid != ProductId.SCT_ST720_53101)
                    {
                        if (res == 2)
                        {
                            ret = CalibrationResult.Success();
                        }
                        else if (res == 3)
                        {
                            ret = CalibrationResult.Fail();
                            ret.Message = "Invalid Cal Value";
                        }
                    }
                }
                else
                {
                    if (res == 6)
                    {
                        // resulted in 6=Success
                        ret = CalibrationResult.Success();
                    }
                }
            }
            catch (Exception e)
            {
                // A thrown exception leaves ret as Fail.
                LogUtil.Info(e.ToString());
            }
            return ret;
        }
    }
}
