using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using ReactiveUI;
using ReactiveUI.Legacy;
using torsaTix.Core.Services;
using torsaTix.Mldp;
using torsaTix.Modbus;
using torsaTix.Model;
using torsaTix.Shared;
using torsaTix.Shared.Message;

namespace torsaTix.Core.ViewModels
{
    /// <summary>
    /// The list of connected devices (kept in IBleDeviceService.BleDevices) and the connect sequence every link
    /// goes through: slave address, system parameters, master by product, list item by product.
    /// </summary>
    [MvvmCross.Preserve(AllMembers = true)]
    public class DeviceScanViewModel : MvxViewModel
    {
        protected readonly ReactiveList<ItemViewModel> _deviceItems;
        private readonly MvxSubscriptionToken _discoveredToken;
        private ReactiveCommand _startScanCommand;
        private bool _isUsingWifi;

        /// <summary>Wi-Fi access point of the device, "address:port"; 10.10.100.254:8899 unless set.</summary>
        public static string WifiDeviceEndPoint
        {
            get => Helpers.Settings.AppSettings.GetValueOrDefault("wifi_device_endpoint", "10.10.100.254:8899");
            set => Helpers.Settings.AppSettings.AddOrUpdateValue("wifi_device_endpoint", value);
        }

        public DeviceScanViewModel()
        {
            _deviceItems = Mvx.IoCProvider.Resolve<IBleDeviceService>().BleDevices;
            StartScanCommand = ReactiveCommand.CreateFromTask<string, RtuDeviceConnectResult>(StartScan);
            // Probes announced behind a box share the box's link and are connected at their own address.
            if (Mvx.IoCProvider.TryResolve<IMvxMessenger>(out var messenger))
                _discoveredToken = messenger.Subscribe<DeviceDiscoveriedMessage>(async m =>
                    await ConnectRtuDevice(m.Device.Guid, m.Device, m.macAddress, m.ModbusAddress));
        }

        public ReactiveList<ItemViewModel> Devices => _deviceItems;

        public ReactiveCommand StartScanCommand
        {
            get => _startScanCommand;
            protected set
            {
                if (Equals(_startScanCommand, value)) return;
                _startScanCommand = value;
                RaisePropertyChanged(nameof(StartScanCommand));
            }
        }

        public bool IsUsingWifi
        {
            get => _isUsingWifi;
            set
            {
                if (_isUsingWifi == value) return;
                _isUsingWifi = value;
                RaisePropertyChanged(nameof(IsUsingWifi));
            }
        }

        /// <summary>Set when the last connect found an ST71x waiting in its YModem loader ("CC").</summary>
        public bool ST71XYModem { get; protected set; }

        /// <summary>
        /// Wi-Fi: opens the socket to the device's access point and connects the device behind it. Otherwise only
        /// the simulator devices are added.
        /// </summary>
        protected virtual async Task<RtuDeviceConnectResult> StartScan(string ssid)
        {
            if (!IsUsingWifi)
            {
                CreateSimulatorDevices();
                return new RtuDeviceConnectResult { Connected = _deviceItems.Count > 0 };
            }
            var endPoint = WifiDeviceEndPoint.Split(':');
            var socket = Mvx.IoCProvider.Resolve<IBleDeviceService>().GetTcpSocket(endPoint[0], int.Parse(endPoint[1]));
            if (!socket.IsConnected && !await socket.ConnectAsync(CancellationToken.None))
                return new RtuDeviceConnectResult { Code = 1, Message = Resources.Resources.UserDialog_Fail };
            var device = new TcpModbusRtuDevice(socket);
            return await ConnectRtuDevice(device.Guid, device, ssid, 0);
        }

        /// <summary>
        /// Address 0 asks the link for the slave address first. On success the device is kept in BleModbuses
        /// under guid and its item is added to the list, its reading started.
        /// </summary>
        public async Task<RtuDeviceConnectResult> ConnectRtuDevice(Guid guid, ModbusRtuDevice device, string mac, byte address)
        {
            ST71XYModem = false;
            var fail = new RtuDeviceConnectResult { Code = 2, Message = Resources.Resources.UserDialog_Fail };
            try
            {
                var probe = new ModbusRtuMaster(device.StreamResource, address, mac);
                SlaveStatus status;
                SystemParam system = null;
                try
                {
                    status = await device.RequestSalveAddressAsync(probe);
                    if (status == null) return fail;
                    if (status.BootLoaderVersion == "CC")
                    {
                        ST71XYModem = true;
                        return fail;
                    }
                    probe.SetSlaveAddress(status.SlaveAddress);
                    system = await probe.RequestSystemAsync();
                }
                finally
                {
                    probe.Disconnect();
                }
                if (system == null) return fail;
                if (system.IsLegacy500)
                    system.ProductId = await UserDialogsChooseProductId(system);
                system.ModbusAddress = status.SlaveAddress;
                if (device.CreateModbusRtuMaster(status.SlaveAddress, system, status.Mode, mac) == null)
                    return new RtuDeviceConnectResult { Code = 3, Message = Resources.Resources.UserDialog_Fail };
                Mvx.IoCProvider.Resolve<IBleDeviceService>().BleModbuses[guid] = device;

                var boot = status.Mode == SlaveMode.Bootloader;
                var item = CreateItemViewModel(system, device, boot);
                await item.UpdateParameter(system);
                item.Is588Platform = status.Is588Platform;
                item.Status = boot ? MldpStatus.Bootloader : MldpStatus.Online;
                InvokeOnMainThread(() => _deviceItems.Add(item));
                (item as IProductReading)?.StartReadingTask();
                return new RtuDeviceConnectResult { Connected = true };
            }
            catch (Exception e)
            {
                LogUtil.Info(e.ToString());
                return new RtuDeviceConnectResult { Code = 4, Message = e.Message };
            }
        }

        /// <summary>The list item for the product, as the pages expect it (see each item's page type).</summary>
        protected virtual DeviceItemViewModel CreateItemViewModel(SystemParam system, ModbusRtuDevice device, bool boot)
        {
            var id = system.ProductId;
            if (id.IsLevelSensor()) return new LevelItemViewModel(system, device, boot);
            if (id.IsSp91X() || id.IsSP710X() || id.IsSp700X() || id.IsHM1700() || id.IsSp600() || id.IsSp505() || id.IsSp210() || id.IsSp200())
                return new Sp7X9XItemViewModel(system, device, boot);
            if (id.IsSp4X() || id.IsSp350() || id.IsSp360() || id.IsSp380() || id.IsSp380P() || id.IsSp395() || id.IsSp400() || id.IsSP710PP() || id.IsEM400() || id.IsEM401())
                return new SP910.Sp4XxItemViewModel(system, device, boot);
            if (id == ProductId.MA_485DB) return new Ma485dbItemViewModel(system, device, boot);
            if (id.IsMaBle2()) return new Mable2ItemViewModel(system, device, boot);
            if (id == ProductId.PPP4 || id == ProductId.MA_WB) return new PowerPackProItemViewModel(system, device, boot);
            if (id.IsST500xx()) return new ST500ItemViewModel(system, device, boot);
            if (id.IsSt71X()) return new ST720ItemViewModel(system, device);
            if (id.IsSt588x()) return new ST588ItemViewModel(system, device, boot);
            return new ProbeItemViewModel(system, device, boot);
        }

        /// <summary>Closes every listed device's link and empties the list.</summary>
        public async Task Disconnect()
        {
            foreach (var item in _deviceItems.ToArray())
                if (item is DeviceItemViewModel d && d.ModbusRtuDevice != null)
                    await d.ModbusRtuDevice.DisconnectAsyc(d.ModbusAddress);
            Mvx.IoCProvider.Resolve<IBleDeviceService>().BleModbuses.Clear();
            _deviceItems.Clear();
        }

        /// <summary>A legacy ST500 does not report its model: the user picks it.</summary>
        protected virtual async Task<ProductId> UserDialogsChooseProductId(SystemParam system)
        {
            var ids = new[] { ProductId.ST500, ProductId.ST510, ProductId.HW201, ProductId.CT500, ProductId.CT500S };
            var names = Array.ConvertAll(ids, i => i.ToText());
            var chosen = await Mvx.IoCProvider.Resolve<Acr.UserDialogs.IUserDialogs>()
                .ActionSheetAsync(system.Serial, null, null, names);
            var index = Array.IndexOf(names, chosen);
            return index < 0 ? system.ProductId : ids[index];
        }

        /// <summary>Devices without a link for trying the pages; none in the base.</summary>
        public virtual void CreateSimulatorDevices()
        {
        }
    }
}
