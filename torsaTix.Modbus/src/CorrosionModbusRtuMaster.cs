/*
 * Specializes ProbeModbusMaster for a corrosion probe. The overrides supply register addresses and
 * decode readings, and the extra methods read and write configuration at fixed registers. Reading,
 * concentration, calibration command and result registers all point at 46000. Floats take two
 * registers with the low word first, which is why ParseReading passes the odd-index register first
 * to GetSingle. The device clock is stored as seconds since 1970 across 44002–44003, also low word
 * first. The configuration methods let exceptions propagate; only the clock methods catch them.
 */
using System;
using System.Threading.Tasks;
using torsaTix.Model;
using Modbus.Device;
using Modbus.IO;
using Modbus.Utility;
using System.IO.Ports;

namespace torsaTix.Modbus
{
    public class CorrosionModbusRtuMaster : ProbeModbusMaster
    {
        #region constructors

        public CorrosionModbusRtuMaster(ProductId id, IStreamResource streamResource, byte slaveAddress, string mac) :
           base(id, streamResource, slaveAddress, mac)
        {

        }

        public override ushort GetReadingReg()
        {
            return 46000;
        }

        public override ushort GetReadingLength()
        {
            // Ten registers, holding five two-register floats decoded by ParseReading.
            return 10;
        }

        public override ProbeReading ParseReading(ushort[] response)
        {
            // The response must have at least ten elements; each float pairs register 2n+1 (high
            // word) with register 2n (low word).
            return new CorrosionReading(productid)
            {
                Reading = ModbusUtility.GetSingle(response[1], response[0]),
                Corrosion_mA = ModbusUtility.GetSingle(response[3], response[2]),
                Pitting = ModbusUtility.GetSingle(response[5], response[4]),
                Pitting_mA = ModbusUtility.GetSingle(response[7], response[6]),
                Temperature = ModbusUtility.GetSingle(response[9], response[8])
            };
        }

        public override ushort GetConcentrationReg()
        {
            return 46000;
        }

        public override ushort GetCalCmdReg()
        {
            return 46000;
        }

        public override ushort GetSlopeCalCommand(string param = null)
        {
            // Always 0x0003, whatever param holds.
            return 0x0003;
        }

        public override ushort GetResultReg()
        {
            return 46000;
        }
        #endregion


        public async Task<ushort> GetSampleInterval()
        {
            return await ReadSingleRegister(43000);
        }

        public async Task<float> GetCoefficent()
        {
            float[] ret = await ReadMultipleFloats(48000, 1);

            // Only the single float read is returned.
            return ret[0];
        }

        public async Task<Tuple<float,float>> GetSmoothingFactors()
        {
            // The two smoothing factors are not adjacent: 48018–48023 between them hold the three
            // 4/20 mA floats.
            float smooth1 = await ReadSingleFloat(48016);

            float smooth2 = await ReadSingleFloat(48024);

            return new Tuple<float, float>(smooth1, smooth2);
        }

        public async Task<float[]> Get4mA20mA()
        {
            // Three floats from 48018, in the order Set4mA20mA writes them: corrosion 20 mA,
            // pitting 4 mA, pitting 20 mA.
            return await ReadMultipleFloats(48018, 3);
        }

        public async Task SetSampleInterval(ushort sampleInterval)
        {
            await WriteMultipleRegisters(43000, sampleInterval);
        }

        public async Task SetCoefficent(float coefficient)
        {
            await WriteMultipleRegisters(48000, coefficient);
        }

        public async Task Set4mA20mA(float corrosion20mA, float pitting4mA, float pitting20mA)
        {
            // Three separate writes; if a later one throws, the earlier values stay written on the
            // device.
            await WriteMultipleRegisters(48018, corrosion20mA);
            await WriteMultipleRegisters(48020, pitting4mA);
            await WriteMultipleRegisters(48022, pitting20mA);
        }

        public async Task SetSmoothingFactor(float Smooth1, float Smooth2)
        {
            // Separate writes, so a failure on the second still leaves Smooth1 written.
            await WriteMultipleRegisters(48016, Smooth1);
            await WriteMultipleRegisters(48024, Smooth2);
        }

        public async Task SetSystemDateTime()
        {
            try
            {
                ushort[] res = new ushort[2];
                LogUtil.Info(System.DateTime.Now.ToString());

                // Uses local DateTime.Now against the 1970 base, so the count includes the local
                // offset. Seconds 0x5F5E1000 give res[1] = 0x5F5E and res[0] = 0x1000.
                uint seconds = (uint)(System.DateTime.Now - new System.DateTime(1970, 1, 1)).TotalSeconds;
                res[1] = (ushort)(seconds >> 16);
                res[0] = (ushort)seconds;
                await WriteMultipleRegisters(44002, res);
            }
           catch (TaskCanceledException tce)
            {
            }
            catch (System.Exception ec)
            {
                LogUtil.Info(ec.ToString());
            }
        }

        public async Task<DateTime> GetSystemDateTime()
        {
            try
            {
                ushort[] response = await ReadMultipleRegisters(44002, 2);
                // Rebuilds the count from the high word in response[1] and the low word in
                // response[0], the reverse of SetSystemDateTime.
                int seconds = (response[1] << 16) + response[0];
                var datetime = new System.DateTime(1970, 1, 1) + System.TimeSpan.FromSeconds(seconds);

                LogUtil.Info(datetime.ToString());

                return datetime;
            }
            catch (TaskCanceledException tce)
            {

            }
            catch (System.Exception ec)
            {
                LogUtil.Info(ec.ToString());
            }
            // Returned after any caught failure, so callers can test for DateTime.MinValue instead
            // of catching.
            return DateTime.MinValue;
        }
    }
}
