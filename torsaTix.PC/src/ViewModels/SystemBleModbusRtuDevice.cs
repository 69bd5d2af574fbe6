/*
 * Presents a Bluetooth LE link as a Modbus RTU device: the BleCore is wrapped in
 * ModbusRtuSystemBleAdapter for transport, the name comes from its advertised name, and the
 * slave-address request is retried.
 */
using System;
using System.Threading.Tasks;
using torsaTix.Modbus;

namespace torsaTix.PC.ViewModels
{
    /// <summary>
    /// 当前连接的设备信息
    /// </summary>

    public class SystemBleModbusRtuDevice : ModbusRtuDevice
    {
        BleCore _bleCore;
        public SystemBleModbusRtuDevice(BleCore bleCore, Guid guid) : base(new ModbusRtuSystemBleAdapter(bleCore))
        {
            _bleCore = bleCore;
            Guid = guid;
            Name = _bleCore.CurrentDeviceAdName;
        }


        public override string Name { get; }

        public override string Address { get; }

        public override Guid Guid { get; }
        public override async Task<SlaveStatus> RequestSalveAddressAsync(ModbusRtuMaster master)
        {
            int retry = 0;
            // Makes three attempts at most, with a 1 s wait after each null result, the last one
            // included. Three nulls give null after about 3 s of waiting.
            while (retry < 3)
            {
                var status = await master.RequestSalveAddressAsync();
                if (status == null)
                {
                    retry++;
                    await Task.Delay(1000);
                    continue;
                }
                else
                {
                    return status;
                }
            }
            return null;
        }
    }
}
