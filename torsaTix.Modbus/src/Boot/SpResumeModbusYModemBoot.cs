/*
 * Starts a YModem transfer by describing the file to the device first. StartYmodemAsync is
 * overridden to do nothing, so the work happens in StartResumeYmodemAsync. That method disables
 * the heartbeat, sends the update parameters and asks the device to start YModem with the file
 * size, using an older command on a slave exception, then waits for 'C'. EndResumeYmodemAsync
 * finishes the update before re-enabling the heartbeat.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Modbus;
using torsaTix.Model;
using torsaTix.Modbus.SubFuncCode;

namespace torsaTix.Modbus.Boot
{
    public class SpResumeModbusYModemBoot : SpModbusYModemBoot
    {
        public SpResumeModbusYModemBoot(global::Modbus.IO.IStreamResource bleAdapter, SfcbootModbusRtuMaster rtuMaster) : base(bleAdapter, rtuMaster)
        {

        }

        protected override async Task<bool> StartYmodemAsync(bool isUser)
        {
            return await Task.FromResult(true);
        }

        protected override async Task<bool> StartResumeYmodemAsync(char[] fileName, uint fileSize, uint addr, bool user, int binIndex, int binCount, bool isApp)
        {
            SfcModbusMaster.EnableHeartBeat(false);
            try
            {
                // The second argument is !user, so a user transfer passes false. Any exception
                // here is ignored and the start request below still runs.
                await SfcModbusMaster.SetUpdatePara(isApp, !user, binIndex, binCount);
            }
            catch (IOException)
            {

            }
            catch (Exception)
            {
            }

            try
            {
                if (await SfcModbusMaster.StartAppmodeYModem(fileSize) == false)
                {
                    return false;
                }
            }
            catch (global::Modbus.SlaveException se)
            {
                // Slave exception code 1 is Modbus's illegal-function reply. It selects the
                // StartAppmodeYModemPc path, which takes the file name and address. Other codes
                // and other exceptions fall through to the 'C' wait.
                if (se.SlaveExceptionCode == 1)// SP400-sp800，兼容老版本
                {
                    if (await SfcModbusMaster.StartAppmodeYModemPc(fileName, fileSize, addr) == false)
                    {
                        return false;
                    }
                }

            }
            catch (Exception)
            {
            }


            await Task.Delay(100);
            byte[] request = await StreamResource.WriteReadAsync(null, 1, 0x00);
            return request != null && request.Length > 0 && request[0] == 0x43;
        }

        protected override async Task<bool> EndResumeYmodemAsync(bool isUser)
        {
            bool result = await SfcModbusMaster.EndUpdate(isUser);
            SfcModbusMaster.EnableHeartBeat(true);
            return result;
        }
    }
}
