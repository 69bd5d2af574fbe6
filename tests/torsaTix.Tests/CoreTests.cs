using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Acr.UserDialogs;
using InstrumentStandIn;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Commands;
using MvvmCross.Core;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;
using Plugin.Settings;
using torsaTix.Core;
using torsaTix.Core.Services;
using torsaTix.Core.ViewModels;
using torsaTix.Model;
using Xunit;

namespace torsaTix.Tests
{
    /// <summary>Runs the Core app on the MvvmCross replacement with a presenter that records what is shown.</summary>
    public class CoreHost : MvxSetup<App>, IMvxViewPresenter
    {
        public readonly List<IMvxViewModel> Shown = new List<IMvxViewModel>();
        protected override IMvxViewPresenter CreateViewPresenter() => this;
        protected override IMvxMainThreadDispatcher CreateMainThreadDispatcher() => new MvxSynchronizationContextDispatcher(null);
        public Task<bool> Show(MvxViewModelRequest request) { Shown.Add(request.ViewModelInstance); return Task.FromResult(true); }
        public Task<bool> Close(IMvxViewModel viewModel) => Task.FromResult(Shown.Remove(viewModel));

        public static CoreHost Start()
        {
            CrossSettings.Current = new FileSettings(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json"));
            UserDialogs.Instance = DispatchProxy.Create<IUserDialogs, Dialogs>();
            var host = new CoreHost();
            host.Initialize();
            return host;
        }

        /// <summary>The sample bank, optionally reporting another product id (Core's probe page has no ST750 tabs).</summary>
        public static ModbusSlaveStandIn Instrument(ProductId id = ProductId.ST750, string extra = "")
        {
            var text = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "st750.bank")).Replace("u32:53501", "u32:" + (uint)id) + "\n" + extra;
            var s = new ModbusSlaveStandIn(RegisterBank.Parse(text));
            DeviceScanViewModel.WifiDeviceEndPoint = "127.0.0.1:" + s.ListenTcp(0);
            return s;
        }

        /// <summary>Dialog fake: every call answers with the empty/default result (a cancelled dialog).</summary>
        public class Dialogs : DispatchProxy
        {
            protected override object Invoke(MethodInfo m, object[] args)
            {
                var t = m.ReturnType;
                if (t == typeof(Task)) return Task.CompletedTask;
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Task<>))
                    return typeof(Task).GetMethod(nameof(Task.FromResult)).MakeGenericMethod(t.GenericTypeArguments[0]).Invoke(null, new object[] { null });
                return t.IsValueType && t != typeof(void) ? Activator.CreateInstance(t) : null;
            }
        }
    }

    [Collection("Mvx")]
    public class CoreTests
    {
        [Fact]
        public async Task Start_AppStartShowsMainThenDeviceListAndUserTab()
        {
            var host = CoreHost.Start();
            Assert.IsType<BleDeviceService>(Mvx.IoCProvider.Resolve<IBleDeviceService>());
            Assert.NotNull(Mvx.IoCProvider.Resolve<IUserDialogs>());
            await host.StartAsync();
            var main = Assert.IsType<MainViewModel>(Assert.Single(host.Shown));
            await main.ShowInitialViewModelCommand.ExecuteAsync();
            Assert.IsType<DeviceScanViewModel>(host.Shown[1]);
            Assert.IsType<UserXFViewModel>(host.Shown[2]);
        }

        [Fact]
        public async Task Connect_WifiDeviceListedAndSelectingOpensItsPage()
        {
            var host = CoreHost.Start();
            using var s = CoreHost.Instrument(ProductId.ST500);
            var scan = new DeviceScanViewModel { IsUsingWifi = true };
            var r = (RtuDeviceConnectResult)await scan.StartScanCommand.Execute("WIFI-500");
            Assert.True(r.Connected);
            var item = Assert.IsAssignableFrom<DeviceItemViewModel>(Assert.Single(scan.Devices));
            Assert.Equal(ProductId.ST500, item.ProductId);
            Assert.Equal("SN: SN750001", item.SerialNumber);
            Assert.Same(item.ModbusRtuDevice, Mvx.IoCProvider.Resolve<IBleDeviceService>().BleModbuses[item.DeviceGuid]);

            await ((IMvxAsyncCommand)item.SelectedCommand).ExecuteAsync();
            var page = Assert.IsType<ProbePageViewModel>(Assert.Single(host.Shown));
            var p = (DevicePageParameter)typeof(TabBarViewModel).GetField("PageParam", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(page);
            Assert.Equal((ProductId.ST500, "v1.2", "105", (byte)1), (p.ProductId, p.HardVersion, p.FwVersion, p.ModbusAddress));
            await scan.Disconnect();
            Assert.Empty(scan.Devices);
        }

        [Fact]
        public async Task Connect_SilentDeviceEndsInFailureResult()
        {
            CoreHost.Start();
            using var s = CoreHost.Instrument();
            s.Silent = true;
            var scan = new DeviceScanViewModel { IsUsingWifi = true };
            var r = (RtuDeviceConnectResult)await scan.StartScanCommand.Execute("WIFI-750");
            Assert.False(r.Connected);
            Assert.Empty(scan.Devices);
        }
    }
}
