/*
 * Reads and writes the SP360 fluorescein parameter block over Modbus RTU, using the
 * holding-register calls from SpXXXModbusRtuMaster. The calibration solution sits at its own
 * address, RegCalSolutionAddr, outside the main block. Both the getter and the setter therefore
 * make two requests: the block first, then that single register. Communication errors are caught
 * inside each method and reach callers only as a null object or a false result.
 */
using Modbus.Device;
using Modbus.IO;
using System;
using System.Text;
using torsaTix.Model;
using System.Threading.Tasks;

namespace torsaTix.Modbus
{
    public class SP360ModbusRtuMaster : SpXXXModbusRtuMaster
    {
        public SP360ModbusRtuMaster(IStreamResource streamResource, byte slaveAddress, string mac)
            : base(streamResource, slaveAddress, mac)
        {
        }

        //none macro
        public async Task<SP360FlcnParameter> GetFluoresceinParametersAsync()
        {
            // Null is returned when the main block read fails or its length is wrong. The second
            // read runs only after the block has been parsed.
            SP360FlcnParameter fluoresceinPara = null;
            ushort startAddress = SP360FlcnParameter.RegAddr;
            ushort numRegister = SP360FlcnParameter.GetRegLength();
            try
            {
                var regValues = await base.ReadHoldingRegistersAsync(this.SlaveAddress, startAddress, numRegister);
                if (null != regValues)
                {
                    if (regValues.Length == numRegister)
                    {
                        fluoresceinPara = new SP360FlcnParameter();
                        fluoresceinPara.Parse(regValues);

                        //read cal solution
                        startAddress = SP360FlcnParameter.RegCalSolutionAddr;
                        // The calibration solution is fetched as one extra register.
                        numRegister = 1;
                        // This inner try is separate, so a failed calibration-solution read still
                        // returns the parsed block, with CalSolution left as Parse set it. An
                        // empty reply throws here on index 0 and is swallowed the same way.
                        try
                        {
                            var caoSoRegValues = await base.ReadHoldingRegistersAsync(this.SlaveAddress, startAddress, numRegister);
                            if (null != caoSoRegValues)
                            {
                                fluoresceinPara.CalSolution = caoSoRegValues[0];
                            }
                        }
                        catch (TaskCanceledException)
                        {
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception)
            {
            }
            return fluoresceinPara;
        }

        //none macro
        public async Task<bool> SetFluoresceinParametersAsync(SP360FlcnParameter parameter)
        {
            // Layout: three slopes (0–5) and three intercepts (6–11) as floats; then one register
            // each for s470di, cS470, the three min/max current limits, the three change limits,
            // t365di and ct365 (12–28). Any registers past index 28 are sent as zero.
            ushort startAddress = SP360FlcnParameter.RegAddr;
            ushort[] regByte = new ushort[SP360FlcnParameter.GetRegLength()];
            byte[] tmpData;

            // BitConverter gives host byte order. On a little-endian host, bytes 0 and 1 form the
            // low word in the even register and bytes 2 and 3 the high word in the odd one.
            tmpData = BitConverter.GetBytes(parameter.slope[0]);
            regByte[0] = (ushort)((tmpData[1] << 8) + tmpData[0]);
            regByte[1] = (ushort)((tmpData[3] << 8) + tmpData[2]);
            tmpData = BitConverter.GetBytes(parameter.slope[1]);
            regByte[2] = (ushort)((tmpData[1] << 8) + tmpData[0]);
            regByte[3] = (ushort)((tmpData[3] << 8) + tmpData[2]);
            tmpData = BitConverter.GetBytes(parameter.slope[2]);
            regByte[4] = (ushort)((tmpData[1] << 8) + tmpData[0]);
            regByte[5] = (ushort)((tmpData[3] << 8) + tmpData[2]);

            tmpData = BitConverter.GetBytes(parameter.intercept[0]);
            regByte[6] = (ushort)((tmpData[1] << 8) + tmpData[0]);
            regByte[7] = (ushort)((tmpData[3] << 8) + tmpData[2]);
            tmpData = BitConverter.GetBytes(parameter.intercept[1]);
            regByte[8] = (ushort)((tmpData[1] << 8) + tmpData[0]);
            regByte[9] = (ushort)((tmpData[3] << 8) + tmpData[2]);
            tmpData = BitConverter.GetBytes(parameter.intercept[2]);
            regByte[10] = (ushort)((tmpData[1] << 8) + tmpData[0]);
            regByte[11] = (ushort)((tmpData[3] << 8) + tmpData[2]);
            regByte[12] = (ushort)parameter.s470di[0];
            regByte[13] = (ushort)parameter.s470di[1];
            regByte[14] = (ushort)parameter.s470di[2];
            regByte[15] = (ushort)parameter.cS470[0];
            regByte[16] = (ushort)parameter.cS470[1];
            regByte[17] = (ushort)parameter.cS470[2];

            regByte[18] = (ushort)parameter.AutoCurrentLimit[0].Min;
            regByte[19] = (ushort)parameter.AutoCurrentLimit[0].Max;
            regByte[20] = (ushort)parameter.AutoCurrentLimit[1].Min;
            regByte[21] = (ushort)parameter.AutoCurrentLimit[1].Max;
            regByte[22] = (ushort)parameter.AutoCurrentLimit[2].Min;
            regByte[23] = (ushort)parameter.AutoCurrentLimit[2].Max;

            regByte[24] = (ushort)(parameter.ChangeLimit[0]);
            regByte[25] = (ushort)(parameter.ChangeLimit[1]);
            regByte[26] = (ushort)(parameter.ChangeLimit[2]);

            regByte[27] = (ushort)(parameter.t365di);
            regByte[28] = (ushort)(parameter.ct365);



            bool res = false;
            try
            {
                // The block is written before the calibration solution. If the second write fails,
                // the block is already on the device, yet the method still reports false.
                await base.WriteMultipleRegisters(this.SlaveAddress, startAddress, regByte);
                await base.WriteMultipleRegisters(this.SlaveAddress, SP360FlcnParameter.RegCalSolutionAddr, new ushort[] { (ushort)parameter.CalSolution });
                res = true;
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception)
            {
            }

            return res;
        }
    }
}
