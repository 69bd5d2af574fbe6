/*
 * Wraps a SimpleWifi WlanClient so that one Wi-Fi scan can be awaited. ScanAsync subscribes a
 * one-shot handler on every wireless interface, starts a scan on each, and completes its task with
 * the first notification any of them raises. When the client reports no Wi-Fi, it returns a
 * default result at once.
 */
using System;
using System.Threading.Tasks;
using SimpleWifi.Win32;
using SimpleWifi.Win32.Interop;
using torsaTix.Model;

namespace torsaTix.PC.ViewModels
{
    public class WifiScan
    {
        WlanClient _client;
        /// <summary>
        /// Copied once from the client at construction and not refreshed afterwards.
        /// </summary>
        public bool NoWifiAvailable;

        public WifiScan()
        {
            _client = new WlanClient();
            this.NoWifiAvailable = _client.NoWifiAvailable;
            bool  IsHaveWlanInterface = _client.NoWifiAvailable;
        }
        public Task<WlanNotificationData> ScanAsync()
        {
            if (_client.NoWifiAvailable)
            {
                // Completes at once with the default value instead of scanning, so callers must
                // handle that value as "no Wi-Fi".
                return Task.FromResult(default(WlanNotificationData));
            }

            var tcs = new TaskCompletionSource<WlanNotificationData>();

            Action<WlanNotificationData> handler = null;
            // The handler is added on every call and removes itself from every interface on the
            // first notification; later results are ignored through TrySetResult.
            handler = data =>
                {
                    foreach (WlanInterface w in _client.Interfaces)
                    {
                        w.WlanNotification -= handler.Invoke;
                    }
                    LogUtil.Info(data.notificationSource);
                    LogUtil.Info(data.notificationCode);
                    LogUtil.Info(data.interfaceGuid);
                    LogUtil.Info(data.dataSize);
                    LogUtil.Info(data.dataPtr);
                    tcs.TrySetResult(data);
                };
            // Subscribing on every interface before any scan starts ensures that an early
            // notification cannot be missed.
            foreach (WlanInterface wlan in _client.Interfaces)
            {
                wlan.WlanNotification += handler.Invoke;
            }
            // There is no timeout. The returned task completes only when some interface raises a
            // notification, of whatever kind.
            foreach (WlanInterface wlan in _client.Interfaces)
            {
                wlan.Scan();
            }
            return tcs.Task;
        }
    }
}
