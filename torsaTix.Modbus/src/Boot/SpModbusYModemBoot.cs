/*
 * Starts and ends a YModem transfer through a SfcbootModbusRtuMaster alongside the YModem stream.
 * The start disables the master's heartbeat, reads register 49015 for user firmware or 49016
 * otherwise, then needs a single 'C' byte back. The end turns the heartbeat back on.
 */
using System;
using System.Threading.Tasks;
using Modbus;
using torsaTix.Modbus.SubFuncCode;
using torsaTix.Model;

namespace torsaTix.Modbus.Boot
{
    public class SpModbusYModemBoot : YModemBoot
    {
        protected SfcbootModbusRtuMaster SfcModbusMaster;
        private const ushort BootStartUpdateAppAsUserReg = 49015;
        private const ushort BootStartUpdateAppAsUserRegNum = 1;
        private const ushort BootStartUpdateAppAsFactoryReg = 49016;
        private const ushort BootStartUpdateAppAsFactorygNum = 1;

        public SpModbusYModemBoot(global::Modbus.IO.IStreamResource bleAdapter, SfcbootModbusRtuMaster rtuMaster) : base(bleAdapter)
        {
            SfcModbusMaster = rtuMaster;
        }

        protected override async Task<bool> StartYmodemAsync(bool isUser)
        {
            // The heartbeat stays off from here until EndResumeYmodemAsync, which YmodemAsync
            // calls only after a complete transfer.
            SfcModbusMaster.EnableHeartBeat(false);
            if (isUser)
            {
                await SfcModbusMaster.ReadSingleRegister(BootStartUpdateAppAsUserReg);
            }
            else
            {
                await SfcModbusMaster.ReadSingleRegister(BootStartUpdateAppAsFactoryReg);
            }
            byte[] request = await StreamResource.WriteReadAsync(null, 1, 0x00);
            return (request != null) && (request[0] == 0x43);
        }

        protected override async Task<bool> EndResumeYmodemAsync(bool isUser)
        {
            SfcModbusMaster.EnableHeartBeat(true);
            return await Task.FromResult(true);
        }
    }
}
