using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using InstrumentStandIn;
using MvvmCross;
using MvvmCross.Commands;
using ReactiveUI;
using torsaTix.Core;
using torsaTix.Core.Services;
using torsaTix.Core.ViewModels;
using torsaTix.Core.ViewModels.Level;
using torsaTix.Modbus;
using torsaTix.Model;
using torsaTix.Shared.ViewModels;
using torsaTix.Shared.ViewModels.Level;
using Xunit;

namespace torsaTix.Tests
{
    /// <summary>Level, corrosion and box pages against the instrument stand-in over loopback TCP.</summary>
    [Collection("Mvx")]
    public class LevelTests
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so every test gets its own FakeDialogs,
        /// and its Shown list holds only that test's messages.
        /// </summary>
        readonly FakeDialogs _dialogs = FakeDialogs.Create();

        /// <summary>
        /// The device must be registered in BleModbuses under its Guid, because view models built
        /// from a DevicePageParameter only know the device by DeviceGuid.
        /// </summary>
        async Task<(ModbusSlaveStandIn, TcpModbusRtuDevice)> Open(string bank)
        {
            CoreHost.Start(_dialogs);
            var s = TestRig.StandIn(bank);
            var device = await TestRig.TcpDevice(s);
            Mvx.IoCProvider.Resolve<IBleDeviceService>().BleModbuses[device.Guid] = device;
            return (s, device);
        }

        /// <summary>
        /// The system parameters are set before Initialize, and the master is then attached to the
        /// device, so pages reach the same master whether they are handed it or look it up through
        /// the device.
        /// </summary>
        static T Join<T>(ModbusRtuDevice d, T master, ProductId id, string fw) where T : ModbusRtuMaster
        {
            master.system = new SystemParam { ProductId = id, SoftVersion = fw, Serial = "SN1", ModbusAddress = 1 };
            master.Initialize();
            d.ModbusRtuMaster = master;
            return master;
        }

        /// <summary>
        /// The serial SN1 here matches the SerialNumber the tests stamp on readings they send over
        /// the bus.
        /// </summary>
        static DevicePageParameter Param(ModbusRtuDevice d, ProductId id, MetricUnit unit, string fw = "v1.0r100") =>
            new DevicePageParameter { DeviceGuid = d.Guid, ProductId = id, SerialNum = "SN1", FwVersion = fw, MetricUnit = unit, ModbusAddress = 1 };

        /// <summary>
        /// 43000 holds the distance as a 32-bit value in micrometres: 1,000,000 shows as 1.000 m,
        /// and the listed-sensor test expects 2,000,000 to show as 2000 mm.
        /// </summary>
        const string Ls202Bank = "slave=1\n43000-43007=0\n43000=u32:1000000\n43002=f32:0.5\n43004=f32:2000\n43006=f32:200\n";

        /// <summary>
        /// The inch/gallon row is the metric row converted: 1.000 m is 39.37 in, shown as 39.4;
        /// 500.1 L is 132.1 gal; and 900.0 L is 237.8 gal.
        /// </summary>
        [Theory]
        [InlineData(MetricUnit.MeterLiter, "1.000", "500.1", "900.0")]
        [InlineData(MetricUnit.InchGallon, "39.4", "132.1", "237.8")]
        public async Task Level_OverviewShowsLevelAndVolumeFromBankInChosenUnit(MetricUnit unit, string level, string remaining, string max)
        {
            var (s, d) = await Open(Ls202Bank);
            using var _ = s;
            var master = Join(d, new LevelModbusBleMaster(d.StreamResource, 1, ProductId.LS202, "mac"), ProductId.LS202, "v1.0r100");
            var vm = new LevelOverviewViewModel(master, Param(d, ProductId.LS202, unit));
            await vm.StartTab();
            var reading = await master.RequestReadingAsyc();
            // The serial is set to the page's SN1, so the page treats the bus message as its own.
            reading.SerialNumber = "SN1";
            MessageBus.Current.SendMessage(reading); // what the device list item does with each polled reading
            Assert.Equal((level, remaining, max), (vm.MetricLevelString, vm.MetricRemainingVolumeString, vm.MetricMaxVolumeString));
        }

        [Fact]
        public void Level_OverviewWithStrappingTableShowsRemainingShareAsFill()
        {
            CoreHost.Start(_dialogs);
            var vm = new LevelOverviewViewModel(null, new DevicePageParameter { ProductId = ProductId.LS202, SerialNum = "SN2", FwVersion = "v1.0r133", MetricUnit = MetricUnit.MeterLiter });
            var r = new ProbeReading(ProductId.LS202) { Reading = 10 };
            (r.Data["usage"], r.Data["volume"]) = (100, 300);
            // With a null master the reading is pushed straight into UpdateAction; the expected 75
            // matches a volume of 300 out of 100 + 300.
            vm.UpdateAction(r);
            Assert.Equal(75, vm.VolumePercent);
        }

        [Fact]
        public async Task Level_ListedSensorFeedsItsReadingTabAndFollowsBank()
        {
            var host = CoreHost.Start(_dialogs);
            // The firmware text at 41030 is what the connect path reads as the version; v1.0r100
            // is among those the revision test expects to get the newer tabs.
            using var s = CoreHost.Instrument(ProductId.LS202, Ls202Bank + "41030=str:v1.0r100");
            var scan = new DeviceScanViewModel { IsUsingWifi = true };
            // Selecting the first scanned device opens the level page through the host, and the
            // test takes it as the first shown view model.
            await scan.StartScanCommand.Execute("WIFI-LS");
            await ((IMvxAsyncCommand)scan.Devices[0].SelectedCommand).ExecuteAsync();
            var reading = ((LevelPageViewModel)host.Shown[0]).LevelReading;
            reading.CreateChartModel(); // as the chart view does when shown
            string Shown(float mm) => mm.Mm2Inch().ToString("F" + MetricUnit.Inch.LengthDecimal()); // as the tab shows it
            // Waits up to 10 s, so at least two 4 s polls can land; the value is compared in
            // inches, formatted the way the tab formats it.
            await TestRig.Until(() => reading.Reading == Shown(1000), 10); // polled every 4 s
            // Changing the bank while polling runs shows that the tab keeps re-reading the device,
            // not just its first value.
            s.Registers.SetUInt32(43000, 2000000);
            await TestRig.Until(() => reading.Reading == Shown(2000), 10);
            await scan.Disconnect();
        }

        /// <summary>
        /// Expected cases: revisions 100 and 10 with versions 1.0 and 1.05 get the diagnosis tab,
        /// while 1.0r9 does not.
        /// </summary>
        [Theory]
        [InlineData("v1.0r100", true)]
        [InlineData("1.05r10", true)]
        [InlineData("1.0r9", false)]
        public void Level_PageGivesNewerDiagnosisTabFromFirmwareRevision(string fw, bool shown)
        {
            CoreHost.Start(_dialogs);
            var page = new LevelPageViewModel(null);
            page.Prepare(new DevicePageParameter { ProductId = ProductId.SLS100_C2A, SerialNum = "SN1", FwVersion = fw, MetricUnit = MetricUnit.MeterLiter });
            Assert.Equal(shown, page.LevelDiagnosis != null);
        }

        [Fact]
        public async Task Level_StrappingTableWritesRowsSkippingEmptyOneAndReadsBack()
        {
            // The bank holds only the table's header pair at 49094 and its rows at 44000 to 44063,
            // so any write outside them fails.
            var (s, d) = await Open("slave=1\n49094-49095=0\n44000-44063=0\n");
            using var _ = s;
            Join(d, new LevelModbusBleMaster(d.StreamResource, 1, ProductId.LS202, "mac"), ProductId.LS202, "v1.0r133");
            var p = Param(d, ProductId.LS202, MetricUnit.MillimeterLitterM3, "v1.0r133");
            var vm = Mvx.IoCProvider.IoCConstruct<LevelStrappingTableViewModel>();
            vm.Prepare(p);
            await vm.StartPage();
            vm.StrappingTableEnabled = true;
            (vm.Height1, vm.Volume1, vm.Height2, vm.Volume2, vm.Height3, vm.Volume3) = ("0.5", "100", null, "200", "1.5", "300");
            await vm.SetAsync();
            Assert.Equal(new ushort[] { 0x5AA5, 2 }, s.Registers.TryRead(49094, 2));
            var back = Mvx.IoCProvider.IoCConstruct<LevelStrappingTableViewModel>();
            back.Prepare(p);
            await back.StartPage();
            // Read back, the rows come out packed: the old row 3 becomes row 2 and row 3 is empty.
            // Heights show with three decimals and volumes with one.
            Assert.Equal(("0.500", "100.0", "1.500", "300.0", null), (back.Height1, back.Volume1, back.Height2, back.Volume2, back.Height3));
        }

        /// <summary>
        /// Builds one 32-byte level log record in BitConverter's byte order: the time at 4, floats
        /// 2000 and 0.5 at 14 and 18 (the same values as Ls202Bank), the distance in micrometres at
        /// 22, and 36 at 29, which the rows show as battery 3.6.
        /// </summary>
        static byte[] LevelRecord(uint time, uint distanceUm)
        {
            var r = new byte[32];
            BitConverter.GetBytes(time).CopyTo(r, 4);
            r[8] = 0x10;
            BitConverter.GetBytes(2000f).CopyTo(r, 14);
            BitConverter.GetBytes(0.5f).CopyTo(r, 18);
            BitConverter.GetBytes(distanceUm).CopyTo(r, 22);
            r[29] = 36;
            return r;
        }

        [Fact]
        public async Task Level_DatalogReadsBankRecordsExportsCsvAndClears()
        {
            var (s, d) = await Open("slave=1\n");
            using var _ = s;
            // The times are one day after the Unix epoch (86400 s) and one hour later (90000 s),
            // giving the 00:00 and 01:00 rows.
            s.DataLog = new List<byte[]> { LevelRecord(86400, 1000000), LevelRecord(90000, 1500000) };
            var master = Join(d, new LevelModbusBleMaster(d.StreamResource, 1, ProductId.LS202, "mac"), ProductId.LS202, "v1.0r100");
            var vm = new LevelDatalogViewModel(master, Param(d, ProductId.LS202, MetricUnit.MeterLiter));
            await vm.ReadDatalogInfoCommand.Execute();
            Assert.Equal(2, vm.TotalLog);
            // The chart model is created before reading, as the view would do, because the log is
            // read only after it exists.
            vm.CreateChartModel(); // as the chart view does when shown
            await vm.ReadAllDatalog(new FakeDialogs.Progress());
            // Rows are added asynchronously, so the test waits for both to arrive instead of
            // asserting right away.
            await TestRig.Until(() => vm.Datalogs.Count == 2);
            var rows = vm.Datalogs.Cast<LevelLogItemViewModel>().Select(x => (x.Index, x.DateTimeString, x.Distance, x.Remaining, x.Battery));
            // Remaining volume matches 0.5 × (2000 − distance) mm: 1000 mm gives 500.0 L and 1500
            // mm gives 250.0 L.
            Assert.Equal(new[] { (1, "01/02/1970 00:00", "1.000", "500.0", "3.6"), (2, "01/02/1970 01:00", "1.500", "250.0", "3.6") }, rows);
            Assert.Equal("1.500", vm.Reading);
            var csv = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".csv");
            vm.WriteCsvFile(csv);
            Assert.EndsWith("2,01/02/1970 01:00,1.500,250.0,3.6", File.ReadAllLines(csv).Last());
            Assert.True(await vm.ClearDatalog());
            await TestRig.Until(() => vm.Datalogs.Count == 0);
            Assert.Empty(s.DataLog);
        }

        /// <summary>
        /// 46000 and 46004 hold the corrosion and pitting readings 2.5 and 30, and 48018 and 48022
        /// hold the 20 mA scales 1 and 10. The floats at 48000 and the other registers feed the
        /// alloy and settings reads.
        /// </summary>
        const string CrBank = "slave=1\n43000=10\n48000-48025=0\n48000=f32:1.67\n48016=f32:0.5\n48018=f32:1\n48022=f32:10\n48024=f32:0.5\n" +
                              "46000-46009=0\n46000=f32:2.5\n46004=f32:30\n46008=f32:25\n";

        [Fact]
        public async Task Corrosion_ReadingShowsBankAndAlloyFollowsFactorThenWritesNewAlloy()
        {
            var (s, d) = await Open(CrBank);
            using var _ = s;
            var master = Join(d, new CorrosionModbusRtuMaster(ProductId.CR200, d.StreamResource, 1, "mac"), ProductId.CR200, "v1.0");
            var p = Param(d, ProductId.CR200, MetricUnit.InchGallon);
            var reading = new CorrosionReadingViewModel(master, p);
            reading.CreateChartModel(); // as the chart tab view does when shown
            await reading.StartTab();
            var r = await master.RequestReadingAsyc();
            r.SerialNumber = "SN1";
            MessageBus.Current.SendMessage(r);
            // The reading tab fills Reading and Pitting from the bus message; the bank's 2.5 and
            // 30 must come through unchanged.
            Assert.Equal((2.5f, 30f), (float.Parse(reading.Reading), reading.Pitting));

            var setting = new CorrosionSettingViewModel(master, p);
            await setting.StartTab();
            // The bank's 1.67 at 48000 is expected to map to alloy 3, with the scales formatted to
            // three and two decimals.
            Assert.Equal((3, "1.000", "10.00"), (setting.SelectedAlloy, setting.Corrosion20mAString, setting.Pitting20mAString));
            setting.SelectedAlloy = 2; // factor 2, scales 1 and 10
            await setting.SetCommand.Execute();
            // Choosing alloy 2 writes its factor 2 to 48000 and rewrites both scales.
            Assert.Equal((2f, 1f, 10f), (s.Registers.GetFloat(48000), s.Registers.GetFloat(48018), s.Registers.GetFloat(48022)));
        }

        [Fact]
        public async Task Corrosion_ScaleOutOfRangeIsRejectedBeforeAnyWrite()
        {
            var (s, d) = await Open(CrBank);
            using var _ = s;
            var master = Join(d, new CorrosionModbusRtuMaster(ProductId.CR200, d.StreamResource, 1, "mac"), ProductId.CR200, "v1.0");
            var setting = new CorrosionSettingViewModel(master, Param(d, ProductId.CR200, MetricUnit.InchGallon));
            await setting.StartTab();
            setting.SelectedAlloy = 2;
            // 20 is above the limit that the error text is expected to name (10).
            setting.Corrosion20mAString = "20";
            await setting.SetCommand.Execute();
            Assert.Contains(_dialogs.Shown, a => a.Contains("10"));
            // 48000 still holds 1.67, so the check ran before the alloy factor or any scale was
            // written.
            Assert.Equal(1.67f, s.Registers.GetFloat(48000));
        }

        [Fact]
        public async Task Corrosion_DatalogReadsBankRecords()
        {
            var (s, d) = await Open("slave=1\n");
            using var _ = s;
            var rec = new byte[16];
            BitConverter.GetBytes(86400u).CopyTo(rec, 0);
            BitConverter.GetBytes(0.125f).CopyTo(rec, 4);
            BitConverter.GetBytes(12.5f).CopyTo(rec, 8);
            BitConverter.GetBytes((ushort)2500).CopyTo(rec, 12);
            BitConverter.GetBytes((ushort)360).CopyTo(rec, 14);
            (s.DataLog, s.LogItemLength) = (new List<byte[]> { rec }, 16);
            var master = Join(d, new CorrosionModbusRtuMaster(ProductId.CR200, d.StreamResource, 1, "mac"), ProductId.CR200, "v1.0");
            var vm = new CorrosionDatalogViewModel(master, Param(d, ProductId.CR200, MetricUnit.InchGallon));
            await vm.ReadDatalogInfoCommand.Execute();
            await vm.ReadAllDatalog(new FakeDialogs.Progress());
            await TestRig.Until(() => vm.Datalogs.Count == 1);
            var row = (CorrosionLogItemViewModel)vm.Datalogs[0];
            // The expected strings fix the scaling of the two 16-bit fields under InchGallon: 2500
            // shows as 77.0 and 360 as 3.60.
            Assert.Equal(("0.125", "12.50", "77.0", "3.60"), (row.Corrosion, row.Pitting, row.Temperature, row.Battery));
        }

        [Fact]
        public async Task PowerPack_SettingPageListsTheProbesTheBoxReports()
        {
            var (s, d) = await Open("slave=1\n");
            using var _ = s;
            // The box reports four slots; an entry with zero product and zero address is expected
            // to appear as an offline probe.
            s.Ppp4Slots = new[] { ((uint)ProductId.LS202, (byte)5), ((uint)ProductId.CR200, (byte)7), (0u, (byte)0), (0u, (byte)0) };
            Join(d, new PowerPackPro4ModbusRtuMaster(ProductId.PowerPackPro4, d.StreamResource, 1, "mac"), ProductId.PowerPackPro4, "v1.0");
            // This view model takes the device itself rather than a master.
            var vm = new PowerPackProSettingViewModel(d, Param(d, ProductId.PowerPackPro4, MetricUnit.InchGallon));
            await vm.StartTab();
            var found = vm.PPP4Devices.Select(x => (x.IsOnline, x.Pid, x.Addr)).ToArray();
            Assert.Equal((true, ProductId.LS202, (byte)5), found[0]);
            Assert.Equal((true, ProductId.CR200, (byte)7), found[1]);
            Assert.False(found[2].IsOnline);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)] // the PC page's Upgrade button
        public async Task Ma485db_SettingPageSendsFirmwareToTheBox(bool pcUpgradeButton)
        {
            var (s, d) = await Open("slave=1\n");
            using var _ = s;
            var master = Join(d, new MADBModbusRtuMaster(ProductId.MA_485DB, d.StreamResource, 1, "mac"), ProductId.MA_485DB, "v1.0");
            var vm = new Ma485dbSettingViewModel(master, Param(d, ProductId.MA_485DB, MetricUnit.InchGallon));
            // Bytes run 0 to 255 repeatedly over 3000 bytes, so comparing the data also shows that
            // chunks arrived whole and in order.
            var bin = Enumerable.Range(0, 3000).Select(i => (byte)i).ToArray();
            (vm.FirmBytes, vm.FileName) = (bin, "ma485db.bin");
            if (pcUpgradeButton)
            {
                vm.UpgradeCommand.Execute(null);
                await TestRig.Until(() => s.ReceivedFiles.Count > 0, 30);
            }
            else
                await vm.UpgradeFirmwareCommand.Execute();
            var f = Assert.Single(s.ReceivedFiles);
            Assert.Equal("ma485db.bin", f.Name);
            Assert.Equal(bin, f.Data);
        }

        [Fact]
        public async Task Ma485db_CheckUpdateComparesReleaseWithTheBoxFirmware()
        {
            var (s, d) = await Open("slave=1\n");
            using var _ = s;
            var dir = Directory.CreateTempSubdirectory("macloud").FullName;
            using var cloud = new CloudStandIn.CloudServer(dir).Start();
            // The release file offers v2.1r0, older than the box's v2.2r0, so no newer version may
            // be kept.
            File.WriteAllText(Path.Combine(dir, "release.json"), "{\"MA-485DB\":[{\"version\":\"v2.1r0\"}]}");
            torsaTix.Cloud.CloudSettings.FirmwareReleaseUrl = cloud.BaseUrl + "release.json";
            var master = Join(d, new MADBModbusRtuMaster(ProductId.MA_485DB, d.StreamResource, 1, "mac"), ProductId.MA_485DB, "v2.2r0");
            var vm = new Ma485dbSettingViewModel(master, Param(d, ProductId.MA_485DB, MetricUnit.InchGallon, "v2.2r0"));
            await vm.CheckUpdateCommand.Execute();
            Assert.Null(vm.LatestSwVersion);
            // Exactly one toast is expected, and it names the box's own version.
            Assert.Equal(string.Format(torsaTix.Core.Resources.Resources.UpdateFirmwareViewModel_Toast_VerAvaliable, ProductId.MA_485DB.GetFullName(), "v2.2r0"), Assert.Single(_dialogs.Shown));
        }

        [Fact]
        public async Task Beacon_LevelPayloadBecomesListReadingAndPageVolume()
        {
            // No dialogs are passed; the beacon path shows none here.
            CoreHost.Start();
            var payload = new byte[20];
            BitConverter.GetBytes((uint)ProductId.LS202).CopyTo(payload, 0);
            // Serial 1234 matches the page's "SN: 1234", so the page accepts this beacon.
            BitConverter.GetBytes(1234u).CopyTo(payload, 4);
            BitConverter.GetBytes((ushort)1500).CopyTo(payload, 8);   // distance mm
            BitConverter.GetBytes((ushort)500).CopyTo(payload, 10);   // area 0.5 m2
            BitConverter.GetBytes((ushort)2000).CopyTo(payload, 12);  // bucket height mm
            BitConverter.GetBytes((ushort)200).CopyTo(payload, 14);   // full gap mm
            payload[18] = (byte)MetricUnit.MeterLiter;
            var page = new LevelReadingViewModel(null, new DevicePageParameter { ProductId = ProductId.LS202, SerialNum = "SN: 1234", IsBeacon = true, MetricUnit = MetricUnit.MeterLiter });
            var item = new LevelBeaconItemViewModel(ProductId.LS202, new BeaconData(payload));
            // The page is never handed the item; its reading and volume can change only through
            // what UpdateData sends on.
            item.UpdateData(payload);
            Assert.Equal(("1.500", "m", MetricUnit.MeterLiter), (item.Reading, item.Unit, item.MetricUnit));
            // The volume matches 0.5 m² × (2000 − 1500) mm = 0.25 m³ = 250.0 L; the page formats
            // the distance with one decimal.
            Assert.Equal(("1.5", "250.0"), (page.Reading, page.Volume));
            payload[18] = (byte)MetricUnit.CentimeterLiter;
            // Only the unit byte changes, so the item converts the same 1500 mm to 150.0 cm.
            item.UpdateData(payload);
            Assert.Equal(("150.0", "cm"), (item.Reading, item.Unit));
        }

        [Fact]
        public void Beacon_ClosedReadingTabsNoLongerTakeBusMessages()
        {
            CoreHost.Start();
            var payload = new byte[20];
            BitConverter.GetBytes(1234u).CopyTo(payload, 4);
            BitConverter.GetBytes((ushort)1500).CopyTo(payload, 8);
            DevicePageParameter P(ProductId id) => new DevicePageParameter { ProductId = id, SerialNum = "SN: 1234", IsBeacon = true, MetricUnit = MetricUnit.MeterLiter };
            var level = new LevelPageViewModel(null);
            level.Prepare(P(ProductId.LS202));
            var corrosion = new CorrosionPageViewModel(null);
            corrosion.Prepare(P(ProductId.CR200));
            // Two tabs come from the pages and one is built alone; the count check keeps the test
            // from passing on an empty list.
            var tabs = level.DevicePageItems.Concat(corrosion.DevicePageItems).OfType<ProbeTabViewModel>().Append(new ProbeTabViewModel(null, P(ProductId.LS202))).ToList();
            Assert.Equal(4, tabs.Count);
            level.ViewDestroy(); // as the navigation service does when the page is closed
            corrosion.ViewDestroy();
            tabs[3].ViewDestroy();
            // The three messages cover polled readings and both kinds of beacon data, all with the
            // tabs' serial 1234.
            MessageBus.Current.SendMessage(new ProbeReading(ProductId.LS202) { Reading = 10, SerialNumber = "SN: 1234" });
            MessageBus.Current.SendMessage(new LevelBeaconData(payload));
            MessageBus.Current.SendMessage(new CorrosionBeaconData(payload));
            Assert.All(tabs, tab => Assert.Null(tab.Reading));
        }
    }
}
