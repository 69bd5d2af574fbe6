/*
 * Lets the user pick a scanned Wi-Fi access point whose name contains one of a fixed set of name
 * fragments, and connect to it. RefreshCommand scans, then GetAplist reloads the raw list; the
 * derived DeviceApList filters that list on its own, and ConnectCommand indexes the filtered list
 * with SelectedIndex. A connect finishes through a callback that clears IsConnecting and, on
 * success, sets Connected, DeviceSsid and DialogResult. _wifiApList is written only by GetAplist,
 * and every other member reads it through the DeviceApList filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Input;
using ReactiveUI;
using ReactiveUI.Legacy;
using SimpleWifi;
using torsaTix.Model;
using torsaTix.PC.Properties;
using torsaTix.PC.WpfUserDialog;

namespace torsaTix.PC.ViewModels
{
    public class ConnectWifiViewModel : MvvmCross.ViewModels.MvxViewModel
    {
        /// <summary>
        /// Created once in the constructor and reused by every GetAplist call to read the current
        /// access points.
        /// </summary>
        readonly Wifi _wifi;
        /// <summary>
        /// Unfiltered source list. Change tracking lets the derived DeviceApList re-check an item
        /// when one of its properties changes, not only when items are added or removed.
        /// </summary>
        ReactiveList<AccessPoint> _wifiApList;

        string _deviceSsid;
        public string DeviceSsid
        {
            get => _deviceSsid;
            private set
            {
                if (string.Equals(_deviceSsid, value, StringComparison.CurrentCulture)) return;
                _deviceSsid = value;
                RaisePropertyChanged(() => DeviceSsid);
            }
        }
        
        /// <summary>
        /// Callback from the access-point connect. A failure is only logged and leaves the dialog
        /// open; on success the SSID is taken from the access point the connect was started on.
        /// </summary>
        void OnWifiConnected(AccessPoint accessPoint, bool connected)
        {
            IsConnecting = false;
            if (!connected)
            {
                LogUtil.Info(Resources.ConnectWifiViewModel_Wifi_Connect_Faied_DebugOutput);
                return;
            }

            Connected = true;
            DeviceSsid = accessPoint.Name;
            DialogResult = true;
        }

        /// <summary>
        /// Live filtered view of _wifiApList. It is assigned once, in the constructor; after that
        /// it follows the source list without being replaced.
        /// </summary>
        IReactiveDerivedList<AccessPoint> _deviceApList;
        public IReactiveDerivedList<AccessPoint> DeviceApList
        {
            get => _deviceApList;
            private set
            {
                if (Equals(DeviceApList, value)) return;
                _deviceApList = value;
                RaisePropertyChanged(() => DeviceApList);
            }
        }

        /// <summary>
        /// This indexes DeviceApList, not the raw list. A value of -1 means nothing is selected,
        /// and ConnectCommand then does nothing.
        /// </summary>
        int _selectedIndex;
        public int SelectedIndex
        {
            get => _selectedIndex;
            set
            {
                if (_selectedIndex == value) return;
                _selectedIndex = value;
                RaisePropertyChanged(() => SelectedIndex);
            }
        }

        bool _isConnecting;
        public bool IsConnecting
        {
            get => _isConnecting;
            set
            {
                if (_isConnecting == value) return;
                _isConnecting = value;
                RaisePropertyChanged(() => IsConnecting);
            }
        }

        bool _connected;
        public bool Connected
        {
            get => _connected;
            set
            {
                if (_connected == value) return;
                _connected = value;
                RaisePropertyChanged(() => Connected);
            }
        }

        bool? _dialogResult;
        public bool? DialogResult
        {
            get => _dialogResult;
            set
            {
                if (Equals(DialogResult, value)) return;
                _dialogResult = value;
                RaisePropertyChanged(() => DialogResult);
            }
        }

        string _warning;
        public string Warning
        {
            get => _warning;
            set
            {
                if (string.Equals(_warning, value, StringComparison.CurrentCulture)) return;
                _warning = value;
                RaisePropertyChanged(() => Warning);
            }
        }

        string _result;
        public string Result
        {
            get => _result;
            set
            {
                if (string.Equals(_result, value, StringComparison.CurrentCulture)) return;
                _result = value;
                RaisePropertyChanged(() => Result);
            }
        }

        ICommand _connectCommand;
        public ICommand ConnectCommand
        {
            get => _connectCommand;
            set
            {
                if (Equals(_connectCommand, value)) return;
                _connectCommand = value;
                RaisePropertyChanged(() => ConnectCommand);
            }
        }

        #region Ctor
        public ConnectWifiViewModel()
        {
            _wifi = new Wifi();
            _wifiApList = new ReactiveList<AccessPoint>()
            {
                ChangeTrackingEnabled = true
            };

            // An access point is kept when its Name contains any listed fragment. String.Contains
            // is ordinal and case-sensitive, so a name that matches a fragment only in lower case
            // is dropped.
            DeviceApList = _wifiApList.
                CreateDerivedCollection(ssid => ssid, ssid =>
                     ssid.Name.Contains("BOX") ||
                     ssid.Name.Contains("ST500") ||
                     ssid.Name.Contains("SP400") ||
                     ssid.Name.Contains("SP-400") ||
                     ssid.Name.Contains("EM400") ||
                     ssid.Name.Contains("EM-400") ||
                     ssid.Name.Contains("SP360") ||
                     ssid.Name.Contains("SP-360") ||
                     ssid.Name.Contains("SP380") ||
                     ssid.Name.Contains("SP-380") ||
                     ssid.Name.Contains("SP380P") ||
                     ssid.Name.Contains("SP-380P") ||
                     ssid.Name.Contains("SP380PP") ||
                     ssid.Name.Contains("SP-380PP") ||
                     ssid.Name.Contains("SP395") ||
                     ssid.Name.Contains("SP-395") ||
                     ssid.Name.Contains("SP-350") ||
                     ssid.Name.Contains("SP350") ||
                     ssid.Name.Contains("HW-400") ||
                     ssid.Name.Contains("HW400") ||
                     ssid.Name.Contains("SP-350-RO") ||
                     ssid.Name.Contains("SP350RO"));

            // The action returns as soon as the connect has started; the outcome arrives later
            // through OnWifiConnected.
            ConnectCommand = ReactiveCommand.Create(() =>
            {
                // If there is no matching network, pressing the button does nothing and no message
                // is shown.
                if (DeviceApList.Count <= 0)
                {
                    return;
                }

                if (SelectedIndex < 0)
                {
                    return;
                }

                var selectedAccessPoint = DeviceApList[SelectedIndex];
                var useDefaultPassword = false;
                // For a secured network the fixed device password is used unless the access point
                // already has a saved profile and the request's password is valid.
                // useDefaultPassword becomes ConnectAsync's second argument, which in SimpleWifi
                // decides whether an existing profile is overwritten.
                var authRequest = new AuthRequest(selectedAccessPoint);
                if (authRequest.IsPasswordRequired)
                {
                    if (!selectedAccessPoint.HasProfile || !authRequest.IsPasswordValid)
                    {
                        authRequest.Password = "<DEVICE_AP_PASSWORD>";
                        useDefaultPassword = true;
                    }
                }
                // Set before the connect starts; OnWifiConnected clears it on both success and
                // failure.
                IsConnecting = true;
                // The access point is captured in the closure. A refresh that clears the list or
                // moves SelectedIndex during the connect therefore does not change which point the
                // callback reports.
                selectedAccessPoint.ConnectAsync(authRequest, useDefaultPassword, connected => OnWifiConnected(selectedAccessPoint, connected));

            }, DeviceApList.CountChanged.StartWith(new[] { 0 }).Select(count => count > 0));
            // Scans only when a Wi-Fi interface exists, waits for the scan to finish, then reloads
            // the list. With no Wi-Fi the current list is left as it is.
            RefreshCommand =
                ReactiveCommand.CreateFromTask(async () =>
                {
                    var wifiScan = new WifiScan();
                    if (wifiScan.NoWifiAvailable)
                    {
                        return;
                    }

                    await wifiScan.ScanAsync();
                    GetAplist();
                });
        }
        #endregion

        ReactiveCommand _refreshCommand;
        public ReactiveCommand RefreshCommand
        {
            get => _refreshCommand;
            set
            {
                if (Equals(_refreshCommand, value)) return;
                _refreshCommand = value;
                RaisePropertyChanged(() => RefreshCommand);
            }
        }

        /// <summary>
        /// Rebuilds the source list from the current scan and selects the first filtered entry, if
        /// there is one.
        /// </summary>
        public void GetAplist()
        {
            var aplist = _wifi.GetAccessPoints();
            // The selection is reset to -1 before the list is cleared, so SelectedIndex never
            // points past the emptied list.
            SelectedIndex = -1;
            _wifiApList.Clear();
            _wifiApList.AddRange(aplist);
            // The derived list is read right after AddRange, so its count already includes the new
            // items. For example, 5 access points with 2 matching names give Count 2 and
            // SelectedIndex 0.
            if (DeviceApList.Count > 0)
            {
                SelectedIndex = 0;
            }
        }
    }
}
