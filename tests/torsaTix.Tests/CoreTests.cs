using System;
using System.Collections.Generic;
using System.IO;
using System.Reactive.Linq;
using System.Reflection;
using System.Threading.Channels;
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
using torsaTix.Shared;
using Xunit;

namespace torsaTix.Tests
{
    /// <summary>Runs the Core app on the MvvmCross replacement with a presenter that records what is shown.</summary>
    public class CoreHost : MvxSetup<App>, IMvxViewPresenter
    {
        /// <summary>
        /// Shown keeps the order of requests, so tests index it; Close removes the model and
        /// reports whether it was there.
        /// </summary>
        public readonly List<IMvxViewModel> Shown = new List<IMvxViewModel>();
        protected override IMvxViewPresenter CreateViewPresenter() => this;
        protected override IMvxMainThreadDispatcher CreateMainThreadDispatcher() => new MvxSynchronizationContextDispatcher(null);
        public Task<bool> Show(MvxViewModelRequest request) { Shown.Add(request.ViewModelInstance); return Task.FromResult(true); }
        public Task<bool> Close(IMvxViewModel viewModel) => Task.FromResult(Shown.Remove(viewModel));

        /// <summary>Starts the app; <see cref="UserDialogs.Instance"/> answers as a cancelled dialog, <paramref name="dialogs"/> (if given) is what the view models resolve.</summary>
        public static CoreHost Start(FakeDialogs dialogs = null)
        {
            // A new, randomly named settings file per start keeps settings from carrying between
            // tests.
            CrossSettings.Current = new FileSettings(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json"));
            UserDialogs.Instance = FakeDialogs.Create(confirm: false).Service;
            var host = new CoreHost();
            host.Initialize();
            // Registered after Initialize, so it comes after whatever the setup itself registered.
            if (dialogs != null) Mvx.IoCProvider.RegisterSingleton(dialogs.Service);
            return host;
        }

        /// <summary>The sample bank, optionally reporting another product id (Core's probe page has no ST750 tabs).</summary>
        public static ModbusSlaveStandIn Instrument(ProductId id = ProductId.ST750, string extra = "")
        {
            // The bank's product id is swapped for the requested one and extra lines are appended;
            // port 0 lets the system pick a free port, and the value ListenTcp returns becomes the
            // endpoint's port.
            var s = TestRig.StandIn(TestRig.St750Bank.Replace("u32:53501", "u32:" + (uint)id) + "\n" + extra);
            DeviceScanViewModel.WifiDeviceEndPoint = "127.0.0.1:" + s.ListenTcp(0);
            return s;
        }
    }

    /// <summary>Dialog fake: records alerts and toasts (alerts also queued), confirms answer <see cref="Confirm"/>, prompts answer <see cref="Answer"/>
    /// through the prompt's own validator (OK only when valid; no answer: none), other calls give the empty result.</summary>
    public class FakeDialogs : DispatchProxy
    {
        public readonly List<string> Shown = new List<string>();
        public readonly Channel<string> Alerts = Channel.CreateUnbounded<string>();
        public bool Confirm = true;
        public string Answer;

        public static FakeDialogs Create(bool confirm = true)
        {
            // DispatchProxy.Create returns the interface type, but the generated proxy derives
            // from FakeDialogs, so the cast through object succeeds.
            var d = (FakeDialogs)(object)Create<IUserDialogs, FakeDialogs>();
            d.Confirm = confirm;
            return d;
        }

        public IUserDialogs Service => (IUserDialogs)(object)this;
        /// <summary>
        /// WaitAsync throws TimeoutException after 20 seconds, so a missing alert fails the test
        /// instead of hanging it.
        /// </summary>
        public Task<string> NextAlert() => Alerts.Reader.ReadAsync().AsTask().WaitAsync(TimeSpan.FromSeconds(20));

        protected override object Invoke(MethodInfo m, object[] a)
        {
            // Texts may arrive from other threads, so Shown is locked; only alerts go to the
            // channel, whose unbounded writer always accepts. Alert calls still fall through to
            // the return-type rules below.
            if (m.Name is "Alert" or "AlertAsync" or "Toast" && a[0] is string text)
            {
                lock (Shown) Shown.Add(text);
                if (m.Name != "Toast") Alerts.Writer.TryWrite(text);
            }
            if (m.Name == "PromptAsync" && Answer != null && a[0] is PromptConfig prompt)
            {
                var arg = new PromptTextChangedArgs { Value = Answer };
                // The prompt's own validator sets IsValid, so an answer it rejects comes back as
                // not OK, as with 500 in the ST500 slope test.
                prompt.OnTextChanged?.Invoke(arg);
                return Task.FromResult(new PromptResult(arg.IsValid, Answer));
            }
            if (m.Name == "ConfirmAsync") return Task.FromResult(Confirm);
            var t = m.ReturnType;
            if (t == typeof(Task)) return Task.CompletedTask;
            // Task<T> results are built by reflection with a null argument, which reflection turns
            // into the default for value types: Task<bool> gives false, and reference types give
            // null.
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Task<>))
                return typeof(Task).GetMethod(nameof(Task.FromResult)).MakeGenericMethod(t.GenericTypeArguments[0]).Invoke(null, new object[] { null });
            // IProgressDialog is IDisposable, so progress dialogs, and the synchronous Alert, get
            // an inert Progress.
            if (typeof(IDisposable).IsAssignableFrom(t)) return new Progress();
            return t.IsValueType && t != typeof(void) ? Activator.CreateInstance(t) : null;
        }

        /// <summary>
        /// Inert progress dialog: it always reports showing and only stores PercentComplete, which
        /// tests read to see how far a job got.
        /// </summary>
        public class Progress : IProgressDialog
        {
            public string Title { get; set; }
            public int PercentComplete { get; set; }
            public bool IsShowing => true;
            public void Show() { }
            public void Hide() { }
            public void Dispose() { }
        }
    }

    /// <summary>
    /// Each test starts its own host; the shared "Mvx" collection keeps xUnit from running these
    /// tests in parallel with other classes that touch the same static state.
    /// </summary>
    [Collection("Mvx")]
    public class CoreTests
    {
        /// <summary>
        /// StartAsync shows only MainViewModel; its initial command then shows the device list and
        /// the user tab, in that order.
        /// </summary>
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

        /// <summary>
        /// The bank reports ST500 but keeps the sample's serial, versions and address. The listed
        /// item must hold the same device object the service registered, and selecting it opens a
        /// page whose non-public PageParam, read by reflection, carries the bank's values.
        /// </summary>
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

        /// <summary>
        /// Each product id, including one given only as a number, must open a page with its own
        /// calibration and diagnosis types.
        /// </summary>
        [Theory]
        [InlineData(ProductId.ST772, typeof(ST772Calibration), typeof(ST772DiagnosisViewModel))]
        [InlineData(ProductId.RT100, typeof(RT1xxCalibration), typeof(RT1xxDiagnosisViewModel))]
        [InlineData(ProductId.ST540, typeof(ST540SSCalibration), typeof(ST540SSDiagnosisViewModel))]
        [InlineData((ProductId)53251, typeof(LT635Calibration), typeof(LT635DiagnosisViewModel))]
        [InlineData(ProductId.AST530, typeof(ST530Calibration), typeof(ST530DiagnosisViewModel))]
        [InlineData(ProductId.ST765SSDCL, typeof(ST76xCalibration), typeof(ST76xDiagnosisViewModel))]
        public async Task Connect_FamilyDeviceOpensItsProbeTabs(ProductId id, Type calibration, Type diagnosis)
        {
            var host = CoreHost.Start();
            using var s = CoreHost.Instrument(id);
            var scan = new DeviceScanViewModel { IsUsingWifi = true };
            Assert.True(((RtuDeviceConnectResult)await scan.StartScanCommand.Execute("WIFI")).Connected);
            await ((IMvxAsyncCommand)Assert.Single(scan.Devices).SelectedCommand).ExecuteAsync();
            var page = Assert.IsType<ProbePageViewModel>(Assert.Single(host.Shown));
            Assert.IsType(calibration, page.Calibration);
            Assert.IsType(diagnosis, page.Diagnosis);
            await scan.Disconnect();
        }

        /// <summary>
        /// An MA-485DB box is listed as its own item type and opens a page holding only its setting
        /// item.
        /// </summary>
        [Fact]
        public async Task Connect_Ma485dbBoxIsListedAndOpensItsSettingPage()
        {
            var host = CoreHost.Start();
            using var s = CoreHost.Instrument(ProductId.MA_485DB);
            var scan = new DeviceScanViewModel { IsUsingWifi = true };
            Assert.True(((RtuDeviceConnectResult)await scan.StartScanCommand.Execute("WIFI")).Connected);
            await ((IMvxAsyncCommand)Assert.IsType<Ma485dbItemViewModel>(Assert.Single(scan.Devices)).SelectedCommand).ExecuteAsync();
            var page = Assert.IsType<Ma485dbPageViewModel>(host.Shown[0]);
            Assert.IsType<Ma485dbSettingViewModel>(Assert.Single(page.DevicePageItems));
            await scan.Disconnect();
        }

        /// <summary>
        /// Register 1005 holds the reading as a float; the tab shows it with two decimals, and a
        /// new bank value must reach the tab on a later poll.
        /// </summary>
        [Fact]
        public async Task Reading_ListedProbeFeedsItsPageTabAndFollowsBank()
        {
            var host = CoreHost.Start();
            using var s = CoreHost.Instrument(ProductId.ST500, "1005=f32:42.5");
            var scan = new DeviceScanViewModel { IsUsingWifi = true };
            await scan.StartScanCommand.Execute("WIFI-500");
            await ((IMvxAsyncCommand)scan.Devices[0].SelectedCommand).ExecuteAsync();
            var cal = ((ProbePageViewModel)host.Shown[0]).Calibration;
            cal.CreateChartModel(); // as the chart view does when shown
            await TestRig.Until(() => cal.Reading == 42.5f.ToString("F2"));
            s.Registers.SetFloat(1005, 3.75f); // the next poll, within the item's 4 s interval
            await TestRig.Until(() => cal.Reading == 3.75f.ToString("F2"), 10);
            await scan.Disconnect();
        }

        /// <summary>
        /// With the instrument not answering, the scan must end in a not-connected result and list
        /// nothing; Start still runs for its settings and container.
        /// </summary>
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
