/*
 * Windows Bluetooth LE link built on one scan-then-connect flow. StartBleDeviceWatcher reports
 * each newly heard address through DeviceWatcherChanged. StartMatching picks the device,
 * FindService lists its characteristics through CharacteristicAdded and CharacteristicFinish, and
 * SetOpteron chooses the pair used for traffic. WriteReadAsync then writes on one characteristic
 * and waits for notified bytes that OnValueChanged gathers into a shared buffer. A semaphore tells
 * the waiting call when new bytes arrive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.Advertisement;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Storage.Streams;

namespace torsaTix.PC.ViewModels
{
    /// <summary>
    /// Windows Bluetooth LE link: watches advertisements, opens the chosen device, lists its characteristics and sends
    /// bytes on one characteristic while collecting the notified reply of another.
    /// </summary>
    public class BleCore : IDisposable
    {
        /// <summary>
        /// Raised once per new advertising address, with the opened device and the advertisement
        /// that revealed it.
        /// </summary>
        public delegate void DeviceWatcherChangedEvent(BluetoothLEDevice currentDevice, BluetoothLEAdvertisementReceivedEventArgs args);
        /// <summary>
        /// Receives the characteristics of one GATT service per call.
        /// </summary>
        public delegate void CharacteristicAddedEvent(GattCharacteristic[] gatt);
        /// <summary>
        /// Receives the count of all characteristics reported, or 0 when no device is set.
        /// </summary>
        public delegate void CharacteristicFinishEvent(int size);

        public event DeviceWatcherChangedEvent DeviceWatcherChanged;
        public event CharacteristicAddedEvent CharacteristicAdded;
        public event CharacteristicFinishEvent CharacteristicFinish;

        public string CurrentDeviceAdName { get; set; }
        /// <summary>
        /// Milliseconds WriteReadAsync waits in total for a reply.
        /// </summary>
        public int Readtimeout { get; set; } = 3000;

        BluetoothLEAdvertisementWatcher _watcher;
        BluetoothLEDevice _device;
        GattCharacteristic _writeChar, _notifyChar;
        /// <summary>
        /// Addresses already reported in the current scan, used to report each device once; locked
        /// because advertisements arrive on other threads.
        /// </summary>
        readonly HashSet<ulong> _seen = new HashSet<ulong>();
        /// <summary>
        /// Bytes gathered from notifications since the last WriteReadAsync cleared them; always
        /// touched under its own lock.
        /// </summary>
        readonly List<byte> _received = new List<byte>();
        /// <summary>
        /// Released once per notification, so the waiting read wakes each time bytes arrive.
        /// </summary>
        readonly SemaphoreSlim _arrived = new SemaphoreSlim(0);

        /// <summary>Reports each device seen advertising once, for timeoutMs.</summary>
        public void StartBleDeviceWatcher(int timeoutMs)
        {
            // Any earlier scan is stopped and its handler detached first, so two watchers never
            // feed the same set.
            StopBleDeviceWatcher();
            lock (_seen) _seen.Clear();
            // Active scanning also asks devices for scan responses, not only passive
            // advertisements.
            _watcher = new BluetoothLEAdvertisementWatcher { ScanningMode = BluetoothLEScanningMode.Active };
            _watcher.Received += OnAdvertisementReceived;
            _watcher.Start();
            // The local copy makes the delayed stop act on this watcher even if a later call has
            // replaced _watcher by then.
            var watcher = _watcher;
            Task.Delay(timeoutMs).ContinueWith(_ => { if (watcher.Status == BluetoothLEAdvertisementWatcherStatus.Started) watcher.Stop(); });
        }

        public void StopBleDeviceWatcher()
        {
            if (_watcher == null) return;
            // Detached before stopping, so no late advertisement reaches the handler after the
            // watcher is dropped.
            _watcher.Received -= OnAdvertisementReceived;
            if (_watcher.Status == BluetoothLEAdvertisementWatcherStatus.Started) _watcher.Stop();
            _watcher = null;
        }

        async void OnAdvertisementReceived(BluetoothLEAdvertisementWatcher sender, BluetoothLEAdvertisementReceivedEventArgs args)
        {
            // HashSet.Add is false for an address already seen, so repeats end here before any
            // device is opened.
            lock (_seen)
                if (!_seen.Add(args.BluetoothAddress)) return;
            // The device is skipped, not reported, when it can't be opened from its address.
            var device = await BluetoothLEDevice.FromBluetoothAddressAsync(args.BluetoothAddress);
            if (device != null) DeviceWatcherChanged?.Invoke(device, args);
        }

        /// <summary>Makes the device the one FindService and the transfers use.</summary>
        public void StartMatching(BluetoothLEDevice device)
        {
            // The earlier device is released only when a different one replaces it; passing the
            // same device keeps it open.
            if (_device != null && _device != device) _device.Dispose();
            _device = device;
        }

        /// <summary>Reports the characteristics of each GATT service, then their total.</summary>
        public async Task FindService()
        {
            var total = 0;
            if (_device != null)
            {
                // Uncached, so services and characteristics are queried from the device rather
                // than from Windows' cache.
                var services = await _device.GetGattServicesAsync(BluetoothCacheMode.Uncached);
                if (services.Status == GattCommunicationStatus.Success)
                    foreach (var service in services.Services)
                    {
                        var result = await service.GetCharacteristicsAsync(BluetoothCacheMode.Uncached);
                        // A service whose characteristics can't be read is skipped, and its count
                        // stays out of the total.
                        if (result.Status != GattCommunicationStatus.Success) continue;
                        var chars = result.Characteristics.ToArray();
                        total += chars.Length;
                        CharacteristicAdded?.Invoke(chars);
                    }
            }
            // Raised even with no device or failed queries, so a listener always learns the search
            // has ended.
            CharacteristicFinish?.Invoke(total);
        }

        /// <summary>Writes go to writeChar; replies are taken from notifyChar's notifications (writeChar's without one).</summary>
        public async Task SetOpteron(GattCharacteristic writeChar, GattCharacteristic notifyChar)
        {
            // The handler leaves the old reply characteristic first, so its notifications stop
            // landing in the buffer.
            if (_notifyChar != null) _notifyChar.ValueChanged -= OnValueChanged;
            _writeChar = writeChar;
            // Without a separate reply characteristic, replies are expected on the one written to.
            _notifyChar = notifyChar ?? writeChar;
            var props = _notifyChar.CharacteristicProperties;
            // Notify is preferred over Indicate; with neither, no subscription is written and
            // replies can't arrive by notification.
            var cccd = props.HasFlag(GattCharacteristicProperties.Notify) ? GattClientCharacteristicConfigurationDescriptorValue.Notify
                : props.HasFlag(GattCharacteristicProperties.Indicate) ? GattClientCharacteristicConfigurationDescriptorValue.Indicate
                : GattClientCharacteristicConfigurationDescriptorValue.None;
            // Attached before the subscription is written, so no early notification goes
            // unhandled.
            _notifyChar.ValueChanged += OnValueChanged;
            if (cccd != GattClientCharacteristicConfigurationDescriptorValue.None)
                await _notifyChar.WriteClientCharacteristicConfigurationDescriptorAsync(cccd);
        }

        void OnValueChanged(GattCharacteristic sender, GattValueChangedEventArgs args)
        {
            // Each notification's bytes are copied out and appended in arrival order.
            var bytes = new byte[args.CharacteristicValue.Length];
            DataReader.FromBuffer(args.CharacteristicValue).ReadBytes(bytes);
            lock (_received) _received.AddRange(bytes);
            _arrived.Release();
        }

        /// <summary>
        /// Sends the bytes and waits up to Readtimeout for responseLength bytes (any reply when 0). Returns what arrived,
        /// or null when nothing did.
        /// </summary>
        public async Task<byte[]> WriteReadAsync(byte[] data, int responseLength = 0)
        {
            // Null until SetOpteron has run.
            if (_writeChar == null) return null;
            // Old bytes and leftover semaphore counts are cleared before writing, so only the
            // reply to this write counts.
            lock (_received) _received.Clear();
            while (_arrived.CurrentCount > 0) _arrived.Wait(0);
            var writer = new DataWriter();
            writer.WriteBytes(data);
            // Write without response is used whenever the characteristic offers it.
            var option = _writeChar.CharacteristicProperties.HasFlag(GattCharacteristicProperties.WriteWithoutResponse)
                ? GattWriteOption.WriteWithoutResponse : GattWriteOption.WriteWithResponse;
            // A failed write returns null at once, without waiting.
            if (await _writeChar.WriteValueAsync(writer.DetachBuffer(), option) != GattCommunicationStatus.Success) return null;
            // One deadline for the whole wait: with Readtimeout 3000, a reply split over two
            // notifications still gets 3000 ms in all, not 3000 ms each.
            var deadline = DateTime.Now.AddMilliseconds(Readtimeout);
            while (true)
            {
                // With responseLength 8, notifications of 5 then 4 bytes return all 9 bytes after
                // the second; with 0, the first byte returns.
                lock (_received)
                    if (_received.Count > 0 && _received.Count >= responseLength) return _received.ToArray();
                var left = deadline - DateTime.Now;
                // Stops when time is up or no notification came before the deadline.
                if (left <= TimeSpan.Zero || !await _arrived.WaitAsync(left)) break;
            }
            // On timeout, a short reply is still returned rather than dropped.
            lock (_received) return _received.Count > 0 ? _received.ToArray() : null;
        }

        /// <summary>The opened device's address as "AA:BB:CC:DD:EE:FF".</summary>
        public string GetCurrentDeviceMacAddr()
        {
            if (_device == null) return null;
            // The 48-bit address sits in the low six bytes of the ulong.
            var bytes = BitConverter.GetBytes(_device.BluetoothAddress);
            // BitConverter gives little-endian bytes on Windows; reversing puts the two zero bytes
            // first and the address in reading order.
            Array.Reverse(bytes);
            // Skipping the two zero bytes, 0xAABBCCDDEEFF becomes "AA-BB-CC-DD-EE-FF" and then
            // "AA:BB:CC:DD:EE:FF".
            return BitConverter.ToString(bytes, 2, 6).Replace('-', ':');
        }

        public void Dispose()
        {
            StopBleDeviceWatcher();
            // The handler leaves the reply characteristic before the references are dropped.
            if (_notifyChar != null) _notifyChar.ValueChanged -= OnValueChanged;
            _writeChar = _notifyChar = null;
            _device?.Dispose();
            _device = null;
        }
    }
}
