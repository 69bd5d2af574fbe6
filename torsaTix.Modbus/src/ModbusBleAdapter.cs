/*
 * Adapts a BLE characteristic to the ModbusStreamAdapter request/response interface: each Modbus
 * frame is sent with BleWriteAsync, and the reply bytes come back to the caller. A one-slot
 * semaphore serialises exchanges, so at most one request is outstanding on the characteristic at a
 * time. Both overrides behave the same way: responseLength is passed through and skip is not read.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using torsaTix.Model;

namespace torsaTix.Modbus
{
    public class ModbusBleAdapter : ModbusStreamAdapter
    {
        private Mldp.BleCharacteristic _bleCharacteristic = null;

        public ModbusBleAdapter(Mldp.BleCharacteristic bleCharacteristic)
        {
            _bleCharacteristic = bleCharacteristic;
        }

        /// <summary>
        /// A count of 1 makes this a mutual-exclusion lock that can be held across awaits. Both
        /// overrides release it in finally, so a timed-out exchange still frees the characteristic
        /// for the next caller.
        /// </summary>
        SemaphoreSlim _mldpCharLock = new SemaphoreSlim(1, 1);

        public override async Task<byte[]> WriteReadAsync(byte[] data, int responseLength, byte skip)
        {
            byte[] response = null;

            try
            {
                await _mldpCharLock.WaitAsync();
                LogUtil.Info("in ValueUpdated lock");

                // Waits for the characteristic to deliver responseLength bytes. Any timeout is
                // enforced inside BleWriteAsync, not here.
                response = await _bleCharacteristic.BleWriteAsync(data, responseLength);

                LogUtil.Info("From Ble: " + BitConverter.ToString(response));
            }
            catch (TaskCanceledException)
            {
                LogUtil.Info("Task cancelled, timeout");
            }
            catch (Exception)
            { }
            finally
            {
                LogUtil.Info("release ValueUpdated lock");
                _mldpCharLock.Release();
            }

            // Null after a cancellation or any other exception, because both are swallowed, so
            // callers must check for null rather than catch.
            return response;
        }

        /// <summary>
        /// Performs the same locked exchange as WriteReadAsync. No frame-ending check is made in
        /// either method.
        /// </summary>
        public override async Task<byte[]> WriteReadAsyncNoCheckEnding(byte[] data, int responseLength, byte skip)
        {
            byte[] response = null;

            try
            {
                await _mldpCharLock.WaitAsync();
                LogUtil.Info("in ValueUpdated lock");

                response = await _bleCharacteristic.BleWriteAsync(data, responseLength);

                LogUtil.Info("From Ble: " + BitConverter.ToString(response));
            }
            catch (TaskCanceledException)
            {
                LogUtil.Info("Task cancelled, timeout");
            }
            catch (Exception)
            { }
            finally
            {
                LogUtil.Info("release ValueUpdated lock");
                _mldpCharLock.Release();
            }

            return response;
        }
    }
}
