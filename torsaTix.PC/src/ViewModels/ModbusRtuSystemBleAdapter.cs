/*
 * Adapts BleCore to ModbusStreamAdapter so Modbus frames travel over its link; both overrides pass
 * the buffer and expected reply length to BleCore.WriteReadAsync and ignore skip.
 */
namespace torsaTix.PC.ViewModels
{
    using System;
    using System.Reactive.Concurrency;
    using System.Threading.Tasks;
    using torsaTix.Modbus;

    public class ModbusRtuSystemBleAdapter : ModbusStreamAdapter
    {
        private BleCore _bleCore;
        public ModbusRtuSystemBleAdapter(BleCore bleCore)
        {
            _bleCore = bleCore;
        }
        public override async Task<byte[]> WriteReadAsync(byte[] buffer, int responseLength, byte skip = 0)
        {
            return await _bleCore.WriteReadAsync(buffer, responseLength);
        }

        /// <summary>
        /// Makes the same call as WriteReadAsync; this class checks nothing about the reply's
        /// ending.
        /// </summary>
        public override async Task<byte[]> WriteReadAsyncNoCheckEnding(byte[] buffer, int responseLength, byte skip = 0)
        {
            return await _bleCore.WriteReadAsync(buffer, responseLength);
        }
    }
}
