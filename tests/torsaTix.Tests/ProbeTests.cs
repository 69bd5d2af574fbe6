using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using InstrumentStandIn;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Commands;
using MvvmCross.Presenters;
using MvvmCross.Plugin.File;
using MvvmCross.Plugin.Messenger;
using OxyPlot.Series;
using torsaTix.Core;
using torsaTix.Core.Services;
using torsaTix.Core.ViewModels;
using torsaTix.Core.ViewModels.Probe;
using torsaTix.Modbus;
using torsaTix.Model;
using Xunit;

namespace torsaTix.Tests
{
    /// <summary>Probe pages against the instrument stand-in holding a probe's registers.</summary>
    [Collection("Mvx")]
    public class ProbeTests
    {
        /// <summary>
        /// Bank lines set single registers or ranges to zero or to typed values (u32, str, f32);
        /// the zeroed ones include each register the ST500 tests below check, and 1005 holds the
        /// reading 42.5.
        /// </summary>
        const string St500Bank = "slave=1\nmode=2\n41000-41049=0\n41004=u32:50661\n41014=str:SN500001\n41030=str:61\n" +
            "1005=f32:42.5\n1024-1025=0\n1036=0\n1043=0\n43009=0\n43014-43015=0\n44003=0\n";
        const string Rt100Bank = "slave=1\nmode=2\n41000-41049=0\n41004=u32:55105\n41014=str:SN100001\n41030=str:V1.0115\n" +
            "43000=0\n43029-43034=0\n43040-43041=0\n";

        readonly FakeDialogs _dialogs = FakeDialogs.Create();

        /// <summary>
        /// xUnit builds the class per test, so each test registers fresh singletons and points
        /// UserDialogs.Instance at its own fake.
        /// </summary>
        public ProbeTests()
        {
            var ioc = Mvx.IoCProvider;
            ioc.RegisterSingleton(_dialogs.Service);
            ioc.RegisterSingleton<IBleDeviceService>(new BleDeviceService());
            ioc.RegisterSingleton<IMvxMainThreadDispatcher>(new MvxSynchronizationContextDispatcher(null));
            ioc.RegisterSingleton<IMvxMessenger>(new MvxMessengerHub());
            ioc.RegisterSingleton<IMvxFileStore>(new MvxIoFileStore(Path.GetTempPath()));
            UserDialogs.Instance = _dialogs.Service;
        }

        /// <summary>Connects as the device scan does and registers the device with the service, as the list does.</summary>
        static async Task<(ModbusSlaveStandIn, TcpModbusRtuDevice, ProbeModbusMaster, SystemParam)> Connect(string bank)
        {
            var s = TestRig.StandIn(bank);
            var d = await TestRig.TcpDevice(s);
            var (m, sys) = await TestRig.Connect(d);
            Mvx.Resolve<IBleDeviceService>().BleModbuses[d.Guid] = d;
            // The cast throws if the master for the bank's product is of another type.
            return (s, d, (ProbeModbusMaster)m, sys);
        }

        static DevicePageParameter Param(ModbusRtuDevice d, SystemParam sys) => new DevicePageParameter
        { ProductId = sys.ProductId, SerialNum = sys.Serial, DeviceGuid = d.Guid, FwVersion = sys.SoftVersion, ModbusAddress = sys.ModbusAddress };

        /// <summary>The list item (it reads and publishes) and the product page built from it.</summary>
        static async Task<(ModbusSlaveStandIn, ProbeItemViewModel, ProbePageViewModel)> St500Page()
        {
            var (s, d, _, sys) = await Connect(St500Bank);
            // The item is updated before the page is prepared; the tests start its reading task
            // themselves.
            var item = new ProbeItemViewModel(sys, d);
            await item.UpdateParameter(sys);
            var page = new ProbePageViewModel(null);
            page.Prepare(Param(d, sys));
            return (s, item, page);
        }

        /// <summary>
        /// The chart model is created first, as the view would, and reading stops right after the
        /// first value, so the chart holds exactly one point.
        /// </summary>
        [Fact]
        public async Task St500_ReadingReachesCalibrationTabAndChart()
        {
            var (s, item, page) = await St500Page();
            using (s)
            {
                var cal = Assert.IsType<ST500Calibration>(page.Calibration);
                cal.CreateChartModel();
                item.StartReadingTask();
                await TestRig.Until(() => cal.Reading != null);
                item.StopReadingAsync();
                Assert.Equal(42.5f.ToString("F2"), cal.Reading);
                Assert.Equal("ppb", cal.Unit);
                var points = (IEnumerable<ReadingPoint>)((LineSeries)cal.ChartModel.Series[0]).ItemsSource;
                Assert.Equal(42.5f, Assert.Single(points).Reading);
            }
        }

        [Fact]
        public async Task St750_ReadingReachesCalibrationTabAndChart()
        {
            var (s, d, m, sys) = await Connect(TestRig.St750Bank);
            using (s)
            {
                var item = new ProbeItemViewModel(sys, d);
                await item.UpdateParameter(sys);
                // Built directly on the master, cast to ST750ModbusRtuMaster; the reading is
                // expected in the product's own format string.
                var cal = new ST750Calibration((ST750ModbusRtuMaster)m, Param(d, sys));
                cal.CreateChartModel();
                item.StartReadingTask();
                await TestRig.Until(() => cal.MainReadingStr != null);
                item.StopReadingAsync();
                Assert.Equal(7.25f.ToString(ProductId.ST750.GetFormatString()), cal.MainReadingStr);
                var points = (IEnumerable<ReadingPoint>)((LineSeries)cal.ChartModel.Series[0]).ItemsSource;
                Assert.Equal(7.25f, Assert.Single(points).Reading);
            }
        }

        /// <summary>
        /// Answer 7 must land as the address in 1036, with 2 in 1043, and then the reset message
        /// alert follows.
        /// </summary>
        [Fact]
        public async Task Setting_NewModbusAddressLandsInBank()
        {
            var (s, _, page) = await St500Page();
            using (s)
            {
                _dialogs.Answer = "7";
                await page.ProbeSetting.ChangeModbusTask();
                Assert.Equal(7, s.Registers[1036]);
                Assert.Equal(2, s.Registers[1043]);
                Assert.Equal(page.ProbeSetting.ResetMessage, await _dialogs.NextAlert());
            }
        }

        /// <summary>
        /// A low slope of 100 writes 100 to 1025 and 3 to 1024; 500 fails the validator, so nothing
        /// is written and no alert is queued after 500 ms.
        /// </summary>
        [Fact]
        public async Task Calibration_SlopeWritesRegistersAndSucceeds_OutOfRangeIsRejected()
        {
            var (s, _, page) = await St500Page();
            using (s)
            {
                _dialogs.Answer = "100";
                page.Calibration.SlopeCommand.Execute("Low");
                Assert.Equal(torsaTix.Core.Resources.Resources.ST500Calibration_Alert_ZeroSuccess, await _dialogs.NextAlert());
                Assert.Equal(100, s.Registers[1025]);
                Assert.Equal(3, s.Registers[1024]);

                _dialogs.Answer = "500"; // above the ST500's 300 limit: the prompt's validator keeps OK off
                page.Calibration.SlopeCommand.Execute("Low");
                await Task.Delay(500);
                Assert.Equal(100, s.Registers[1025]);
                Assert.False(_dialogs.Alerts.Reader.TryRead(out _));
            }
        }

        /// <summary>
        /// With 3000 at 1021 and 80 at 1027, the sensitivity is already in band: progress reaches
        /// 100 and 1027 stays 80.
        /// </summary>
        [Fact]
        public async Task Calibration_AdjustSensitivityKeepsSettingAlreadyInBand()
        {
            var (s, d, m, sys) = await Connect(St500Bank + "1021=3000\n1027=80\n");
            using (s)
            {
                var progress = new FakeDialogs.Progress();
                await new ST500Calibration(m, Param(d, sys)).DoAdjSenAsync(progress);
                Assert.Equal(100, progress.PercentComplete);
                Assert.Equal(80, s.Registers[1027]);
            }
        }

        /// <summary>
        /// 70000 exceeds 65535, so it must reach 45003 whole, as a 32-bit value over two registers;
        /// the span call is not awaited, so the test waits for its alert instead.
        /// </summary>
        [Fact]
        public async Task St720_Span20mAAboveUshortReachesProbeWhole()
        {
            var (s, d, m, sys) = await Connect("slave=1\nmode=2\n41000-41049=0\n41004=u32:53101\n41014=str:SN720001\n41022=str:v3.1\n41030=str:61\n45003-45004=0\n");
            using (s)
            {
                _dialogs.Answer = "70000";
                new ST720Calibration(m, Param(d, sys)).DoSpan20mAAsync();
                Assert.Equal(torsaTix.Core.Resources.Resources.ST500Calibration_Alert_ZeroSuccess, await _dialogs.NextAlert());
                Assert.Equal(70000u, s.Registers.GetUInt32(45003));
            }
        }

        /// <summary>
        /// The cycle is written in tenths: 7000 becomes 70000 at 48034, which needs two registers
        /// (70000 = 1 × 65536 + 4464).
        /// </summary>
        [Fact]
        public async Task Setting_BrushCycleAboveUshortTenthsLandsAsLowAndHighWord()
        {
            var (s, d, m, sys) = await Connect("slave=1\nmode=2\n41000-41049=0\n41004=u32:53251\n41014=str:SN635001\n41030=str:61\n43005=0\n48032-48041=0\n");
            using (s)
            {
                await new ProbeSettingViewModel(m, Param(d, sys)) { EnableBrush = true, BrushCycle = "7000" }.SetBrushTask();
                Assert.Equal(torsaTix.Core.Resources.Resources.ProbeSettingViewModel_BrushMessage_Success, await _dialogs.NextAlert());
                Assert.Equal(70000u, s.Registers.GetUInt32(48034));
            }
        }

        /// <summary>
        /// Forcing 4 mA or 20 mA writes the float current to 43014 and command 7 to 44003; clearing
        /// writes command 8.
        /// </summary>
        [Fact]
        public async Task Diagnosis_ForceAndClearOutputWriteCommandRegisters()
        {
            var (s, _, page) = await St500Page();
            using (s)
            {
                var diag = Assert.IsType<ST5xxDiagnosisViewModel>(page.Diagnosis);
                await diag.Force4mA(new FakeDialogs.Progress());
                Assert.Equal(4f, s.Registers.GetFloat(43014));
                Assert.Equal(7, s.Registers[44003]);
                await diag.Force20mA(new FakeDialogs.Progress());
                Assert.Equal(20f, s.Registers.GetFloat(43014));
                await diag.ClearForce(new FakeDialogs.Progress());
                Assert.Equal(8, s.Registers[44003]);
            }
        }

        [Fact]
        public async Task Rt100_HistoryExportAsThePcButtonReturnsTheRecordsAsCsvRows()
        {
            // Each 48-byte record carries the float at nine offsets (6, 10, … 38) between FF AA
            // and AA FF markers, one value per CSV column after time.
            static byte[] Record(float v) { var r = new byte[48]; for (int o = 6; o < 42; o += 4) BitConverter.GetBytes(v).CopyTo(r, o); r[0] = r[47] = 0xFF; r[1] = r[46] = 0xAA; return r; }
            var (s, d, m, sys) = await Connect(Rt100Bank);
            using (s)
            {
                s.HistoryRecords = new List<byte[]> { Record(21.5f), Record(22.5f) };
                var diag = new RT1xxDiagnosisViewModel((RT1xxModbusBleMaster)m, Param(d, sys)) { DataNum = 2 };
                var progress = new FakeDialogs.Progress();
                await diag.ReceiveDataCommand(progress); // as the Export button's progress dialog runs it
                Assert.True(progress.PercentComplete > 99); // the PC counts the export finished
                // The requested count of 2 lands as a 32-bit value at 43040.
                Assert.Equal(2u, s.Registers.GetUInt32(43040));
                // Each row is the time and then every value followed by a comma; records are a
                // minute apart.
                string Row(string time, float v) => time + "," + string.Concat(Enumerable.Repeat(v + ",", 9));
                Assert.Equal(new[] { "time,Edge,Temp,nD,PG,EG,Brix,ALV,ALVPLUS,GEO", Row("01 00: 00:00", 21.5f), Row("01 00: 01:00", 22.5f) },
                    diag.GetCsvString().Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries));
            }
        }

        [Fact]
        public async Task St772_DiagnosisShowsFirstBlockFrom44000()
        {
            var (s, d, m, sys) = await Connect("slave=1\nmode=2\n41000-41049=0\n41004=u32:53703\n41014=str:SN772001\n41030=str:61\n" +
                "44000-44028=0\n44000=f32:1.25\n44018=f32:55.5\n44049-44050=0\n46000-46041=0\n");
            using (s)
            {
                // The floats at 44000 and 44018 are expected as RTDA and Humi with three decimals.
                var diag = new ST772DiagnosisViewModel((ST772ModbusBleMaster)m, Param(d, sys));
                await diag.LoadDiagnosisAsync();
                Assert.Equal((1.25f.ToString("F3"), 55.5f.ToString("F3")), (diag.RTDA, diag.Humi));
            }
        }

        [Fact]
        public async Task Rt5x_HistoryExportInFourRecordFramesReturnsEveryRecord()
        {
            // Each 180-byte frame packs four 44-byte records at 44 × j, each with the float at
            // offsets 6, 10, 14 and 26, inside the same FF AA / AA FF markers.
            static byte[] Frame(float v) { var r = new byte[180]; for (int j = 0; j < 4; j++) foreach (int o in new[] { 6, 10, 14, 26 }) BitConverter.GetBytes(v).CopyTo(r, 44 * j + o); r[0] = r[179] = 0xFF; r[1] = r[178] = 0xAA; return r; }
            var (s, d, m, sys) = await Connect(Rt100Bank.Replace("V1.0115", "V1.0128"));
            using (s)
            {
                s.HistoryRecords = new List<byte[]> { Frame(21.5f), Frame(22.5f) };
                var diag = new RT5xDiagnosisViewModel((RT1xxModbusBleMaster)m, Param(d, sys)) { DataNum = 8 };
                await diag.ReceiveDataCommand(new FakeDialogs.Progress());
                Assert.Equal(8u, s.Registers.GetUInt32(43040));
                var rows = diag.GetCsvString().Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                // Eight records from two frames give a header plus 8 rows; the last, at minute 7,
                // holds four 22.5 values from the second frame.
                Assert.Equal((9, "01 00: 07:00," + string.Concat(Enumerable.Repeat(22.5f + ",", 4))), (rows.Length, rows[^1]));
            }
        }

        /// <summary>
        /// SpTests.Connect leaves a CoreHost as presenter, whose Shown list yields the pH/ORP view
        /// model; the registers give 25 °C at 49076, pH 7.25 at 49080 and ORP -120.5 at 49084.
        /// </summary>
        [Fact]
        public async Task PhOrp_MeasureShowsBankValuesOnReadingTab()
        {
            var (s, item, _) = await SpTests.Connect(ProductId.SP710pHOrpModule, "49072-49085=0\n49076=f32:25\n49080=f32:7.25\n49084=f32:-120.5");
            using (s)
            {
                await ((IMvxAsyncCommand)item.SelectedCommand).ExecuteAsync();
                var reading = ((CoreHost)Mvx.IoCProvider.Resolve<IMvxViewPresenter>()).Shown.OfType<pH_ORP_ViewModel>().Single().Reading;
                var run = reading.MeasureTask();
                // "__" is the ORP placeholder until a value arrives; clearing Running ends the
                // loop, and awaiting the task makes sure it has finished before the check.
                await TestRig.Until(() => reading.ORPReading != "__");
                reading.Running = false;
                await run;
                Assert.Equal((7.25f.ToString("F2"), (-120.5f).ToString("F1"), 25f.ToString("F1") + "℃"), (reading.pHReading, reading.ORPReading, reading.TempCReading));
                Assert.Null(reading.ChartModel); // the pH/ORP tab builds no chart (CreateChartModel returns null)
            }
        }
    }
}
