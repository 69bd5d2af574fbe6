// Replaces SimpleWifi: a stand-in Wi-Fi adapter. It has no adapter and no access points unless a host gives them
// (WifiStandIn.AdapterPresent, WifiStandIn.Networks) or the environment variable SIMPLEWIFI_ACCESS_POINTS names open
// ones, separated by ';'; connecting checks the given password.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SimpleWifi.Win32;
using SimpleWifi.Win32.Interop;

namespace SimpleWifi
{
    public static class WifiStandIn
    {
        public static bool AdapterPresent { get; set; }
        // SSID → password (null: open network).
        public static Dictionary<string, string> Networks { get; } = new Dictionary<string, string>();
        public static HashSet<string> Profiles { get; } = new HashSet<string>();
        public static string ConnectedSsid { get; internal set; }

        static WifiStandIn()
        {
            var names = Environment.GetEnvironmentVariable("SIMPLEWIFI_ACCESS_POINTS");
            if (string.IsNullOrEmpty(names)) return;
            AdapterPresent = true;
            foreach (var name in names.Split(';', StringSplitOptions.RemoveEmptyEntries)) Networks[name] = null;
        }
    }

    public class Wifi
    {
        public List<AccessPoint> GetAccessPoints() =>
            WifiStandIn.AdapterPresent ? WifiStandIn.Networks.Keys.Select(n => new AccessPoint(n)).ToList() : new List<AccessPoint>();
    }

    public class AccessPoint
    {
        internal AccessPoint(string name) { Name = name; }

        public string Name { get; }
        public bool HasProfile => WifiStandIn.Profiles.Contains(Name);
        internal bool IsSecure => WifiStandIn.Networks.TryGetValue(Name, out var p) && p != null;

        public void ConnectAsync(AuthRequest request, bool overwriteProfile = false, Action<bool> onConnectComplete = null)
        {
            Task.Run(() =>
            {
                // The library connects through the Windows WLAN service. Here, success means only
                // that the SSID is in WifiStandIn.Networks and the password matches exactly, or
                // that the network is open, in which case any password is accepted.
                var ok = WifiStandIn.Networks.TryGetValue(Name, out var password)
                         && (password == null || password == request.Password);
                if (ok)
                {
                    WifiStandIn.ConnectedSsid = Name;
                    if (overwriteProfile || !HasProfile) WifiStandIn.Profiles.Add(Name);
                }
                onConnectComplete?.Invoke(ok);
            });
        }
    }

    public class AuthRequest
    {
        readonly AccessPoint _ap;
        public AuthRequest(AccessPoint ap) { _ap = ap; }

        public string Password { get; set; }
        public bool IsPasswordRequired => _ap.IsSecure;
        // WPA passphrases are 8 to 63 characters.
        public bool IsPasswordValid => Password != null && Password.Length >= 8 && Password.Length <= 63;
    }
}

namespace SimpleWifi.Win32.Interop
{
    public struct WlanNotificationData
    {
        public int notificationSource;
        public int notificationCode;
        public Guid interfaceGuid;
        public int dataSize;
        public IntPtr dataPtr;
    }
}

namespace SimpleWifi.Win32
{
    public class WlanClient
    {
        public bool NoWifiAvailable => !WifiStandIn.AdapterPresent;
        public WlanInterface[] Interfaces =>
            WifiStandIn.AdapterPresent ? new[] { WlanInterface.Adapter } : new WlanInterface[0];
    }

    public class WlanInterface
    {
        internal static readonly WlanInterface Adapter = new WlanInterface();
        readonly Guid _guid = Guid.NewGuid();

        public event Action<WlanNotificationData> WlanNotification;

        // A scan completes at once and is reported like the system's "scan complete" (source ACM 8, code 7).
        public void Scan()
        {
            Task.Run(() => WlanNotification?.Invoke(new WlanNotificationData
                { notificationSource = 8, notificationCode = 7, interfaceGuid = _guid }));
        }
    }
}
