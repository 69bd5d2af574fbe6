/*
 * Adapts a Plugin.BLE device to ModbusRtuDevice. The constructor wraps the given write
 * characteristic and optional notify characteristic in a BleCharacteristic, then in a
 * ModbusBleAdapter that becomes the base class's transport. Name, Address and Guid come from the
 * BLE device; when no device is given they are empty strings and a random Guid made at
 * construction. Disconnecting runs the base disconnect first, then can drop the BLE link and
 * release the device. Slave address requests are retried up to three times.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using torsaTix.Model;
using torsaTix.Mldp;

namespace torsaTix.Modbus
{
    public class BleModbusRtuDevice : ModbusRtuDevice
    {
        /// <summary>
        /// Set only when the object is built without a device, and never changed afterwards, so the
        /// Guid stays stable for the object's lifetime.
        /// </summary>
        Guid _simuGuid;
        Plugin.BLE.Abstractions.Contracts.IAdapter _adapter;
        Plugin.BLE.Abstractions.Contracts.IDevice _device;

        public BleModbusRtuDevice(Plugin.BLE.Abstractions.Contracts.IAdapter adapter, Plugin.BLE.Abstractions.Contracts.IDevice device, Plugin.BLE.Abstractions.Contracts.ICharacteristic mldpChar, Plugin.BLE.Abstractions.Contracts.ICharacteristic NotifyChar=null) : base(new ModbusBleAdapter(new torsaTix.Mldp.BleCharacteristic(mldpChar, NotifyChar)))
        {
            _adapter = adapter;
            _device = device;
            if (_device == null)
            {
                _simuGuid = Guid.NewGuid();
            }
        }

        public override string Name
        {
            get
            {
                if (_device != null)
                {
                    return _device.Name;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        public override string Address
        {
            get
            {
                if (_device != null)
                {
                    return _device.MacAddress();
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        public override Guid Guid
        {
            get
            {
                if (_device != null)
                {
                    return _device.Id;
                }
                else
                {
                    return _simuGuid;
                }
            }
        }

        /// <summary>
        /// After the device is released, _device is null, so Name and Address return empty strings
        /// and Guid falls back to _simuGuid. For an object built with a device, _simuGuid is
        /// Guid.Empty.
        /// </summary>
        public async override Task DisconnectAsyc(byte address, bool disconnectDevice = true)
        {
            await base.DisconnectAsyc(address, disconnectDevice);
            // With disconnectDevice false, only the base Modbus disconnect runs and the BLE link
            // and device stay in place.
            if ((_device != null) && disconnectDevice)
            {
                await _adapter.DisconnectDeviceAsync(_device);
                _device.Dispose();
                _device = null;
            }
        }

        public async override Task<SlaveStatus> RequestSalveAddressAsync(ModbusRtuMaster master)
        {
            SlaveStatus status = null;
            // Makes up to three attempts and stops at the first non-null status. A null result, a
            // timeout or any other exception in one attempt is logged and followed by the next
            // attempt. Null is returned only after all three fail.
            for (int i = 1; i <= 3; ++i)
            {
                try
                {
                    LogUtil.Info($"RequestSalveAddressAsync : {i}");
                    status = await master.RequestSalveAddressAsync();
                    if (status == null)
                    {
                        LogUtil.Info($"retry times: {i}");
                    }
                    else
                    {
                        break;
                    }
                }
                catch (TaskCanceledException tce)
                {
                    LogUtil.Info($"RequestSalveAddressAsync task time out: {tce.Task.Id}");
                }
                catch (System.Exception e)
                {
                    LogUtil.Info(e.ToString());
                }
            }
            return status;
        }
    }
}
