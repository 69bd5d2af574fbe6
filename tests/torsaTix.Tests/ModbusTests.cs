/*
 * Integration tests run the app's Modbus masters, dongle adapters and firmware loaders against a
 * ModbusSlaveStandIn that holds a register bank. The slave is reached over loopback TCP, over a
 * socat pseudo-terminal pair used as a serial port, or through a BLE dongle emulated on such a
 * pair. TestRig builds these links and repeats the app's connect sequence, whose result picks the
 * product-specific master that each test then exercises. Each test that needs a slave creates and
 * disposes its own, so banks, received files and silence flags are not shared between tests.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BleDongleStandIn;
using InstrumentStandIn;
using Modbus;
using torsaTix.Modbus;
using torsaTix.Modbus.Boot;
using torsaTix.Modbus.SubFuncCode;
using torsaTix.Model;
using torsaTix.Rn4020;
using torsaTix.Tcp;
using Xunit;

namespace torsaTix.Tests
{
    /// <summary>The instrument stand-in and the loopback link to it, shared by the test classes.</summary>
    public static class TestRig
    {
        /// <summary>
        /// Read again on every access from st750.bank beside the test assembly; the expected values
        /// in AssertReadingFromBank come from this file.
        /// </summary>
        public static string St750Bank => File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "st750.bank"));

        /// <summary>A stand-in holding <paramref name="bank"/>, or the sample ST750 bank.</summary>
        public static ModbusSlaveStandIn StandIn(string bank = null) => new ModbusSlaveStandIn(RegisterBank.Parse(bank ?? St750Bank));

        /// <summary>
        /// Connects to the loopback address and fails the test at once if the connection fails, so
        /// later Modbus calls never run on an unconnected socket.
        /// </summary>
        public static async Task<TcpSocket> Socket(int port)
        {
            var socket = new TcpSocket("127.0.0.1", port);
            Assert.True(await socket.ConnectAsync(CancellationToken.None));
            return socket;
        }

        /// <summary>A TCP device on the stand-in's port.</summary>
        public static async Task<TcpModbusRtuDevice> TcpDevice(ModbusSlaveStandIn s)
        {
            // Port 0 lets the system choose a free port; the slave returns the port it bound, so
            // no test needs a fixed port.
            int port = s.ListenTcp(0);
            return new TcpModbusRtuDevice(await Socket(port));
        }

        /// <summary>The connect sequence: probe the address, read the system block, let the product id pick the master.</summary>
        public static async Task<(ModbusRtuMaster, SystemParam)> Connect(ModbusRtuDevice device)
        {
            // The probe master starts at address 0 because the slave address is not known yet; it
            // only asks for that address and the system block, and is disconnected before the real
            // master is made on the same stream.
            var probe = new ModbusRtuMaster(device.StreamResource, 0, "mac");
            var status = await device.RequestSalveAddressAsync(probe);
            // The tests require the application to be running, not a boot mode.
            Assert.Equal(SlaveMode.App, status.Mode);
            probe.SetSlaveAddress(status.SlaveAddress);
            var system = await probe.RequestSystemAsync();
            probe.Disconnect();
            // Copies the address the probe found into the system block, so the SystemParam given
            // to the new master and returned to the caller carries it.
            system.ModbusAddress = status.SlaveAddress;
            return (device.CreateModbusRtuMaster(status.SlaveAddress, system, status.Mode, "mac"), system);
        }

        /// <summary>Runs <paramref name="body"/> with port COM<paramref name="com"/> mapped to one end of a socat pty pair, given the other end; fails without socat.</summary>
        public static async Task Pty(int com, Func<string, Task> body)
        {
            // Two link paths in a fresh temp folder; socat creates a connected pty pair and makes
            // a and b symbolic links to its two ends.
            string dir = Directory.CreateTempSubdirectory("pty").FullName, a = dir + "/a", b = dir + "/b";
            var socat = Process.Start("socat", $"pty,raw,echo=0,link={a} pty,raw,echo=0,link={b}");
            // socat is killed and waited for even when the body throws, so no pty pair outlives
            // the test.
            try
            {
                // Waits up to 50 × 100 ms, about five seconds, for both links; if they never
                // appear the body still runs and fails when it opens the port.
                for (int i = 0; i < 50 && !(File.Exists(a) && File.Exists(b)); i++) await Task.Delay(100);
                // The variable is set for the whole process and never cleared, so each test uses
                // its own COM number (91 and 92 here).
                Environment.SetEnvironmentVariable("CSERIAL_COM" + com, a);
                await body(b);
            }
            finally { socat.Kill(); socat.WaitForExit(); }
        }

        /// <summary>
        /// Polls done every 50 ms, seconds × 20 times (100 checks for the default 5 s), then
        /// asserts it once more so that a condition that never held fails the test.
        /// </summary>
        public static async Task Until(Func<bool> done, int seconds = 5)
        {
            for (int i = 0; i < seconds * 20 && !done(); i++) await Task.Delay(50);
            Assert.True(done());
        }
    }

    public class ModbusTests
    {
        /// <summary>
        /// Runs the full connect sequence on any kind of device, checks that the ST750 master is
        /// chosen and that its first reading matches st750.bank, then disconnects.
        /// </summary>
        static async Task AssertReadingFromBank(ModbusRtuDevice device)
        {
            var (master, _) = await TestRig.Connect(device);
            Assert.IsType<ST750ModbusRtuMaster>(master);
            var reading = await ((IModbusRtuReading)master).RequestReadingAsyc();
            // 7.25 and 12.5 are the values st750.bank holds for the main reading and its current
            // output; a master that decoded another layout would not produce both.
            Assert.Equal(7.25f, reading.Reading);
            Assert.Equal(12.5f, reading.Data["MainReading_mA"]);
            await device.DisconnectAsyc(1);
        }

        [Fact]
        public async Task Tcp_ConnectPicksMasterAndReadsBank()
        {
            using var s = TestRig.StandIn();
            await AssertReadingFromBank(await TestRig.TcpDevice(s));
        }

        [Fact]
        public async Task Serial_ConnectPicksMasterAndReadsBank()
        {
            // COM91 is mapped to one pty end and the slave serves the other end at 9600 baud, so
            // SerialAdapter opens it as it would a real port.
            await TestRig.Pty(91, async b =>
            {
                using var s = TestRig.StandIn();
                s.ListenSerial(b, 9600);
                var adapter = new SerialAdapter();
                Assert.True(adapter.Open("COM91", 9600, 0));
                await AssertReadingFromBank(new SerialModbusRtuDevice(false, adapter.SerialPort, "COM91", adapter.Guid, false, 9600));
            });
        }

        [Fact]
        public async Task Mc17Dongle_ScanConnectThenModbusOverBleReadsBank()
        {
            await TestRig.Pty(92, async b =>
            {
                using var s = TestRig.StandIn();
                // The dongle emulation sits on the pty end and forwards to the slave's TCP
                // listener, advertising the name "LS".
                using var dongle = new Mc17DongleStandIn(b, s.ListenTcp(0), "LS", "001EC0FFEE01");
                var ble = new BLEAdapter();
                Assert.Equal(ModelType.MC17, await ble.CheckAdapter("COM92")); // as the PC status bar finds the dongle first
                Assert.True(ble.Open("COM92", 115200, 0, true));
                // Exactly one device must be found; its address is used to connect and its name
                // names the Modbus device.
                var found = Assert.Single(await ble.ScanAsync()); // as the PC status bar scans, then connects to the found address
                Assert.True(await ble.ConnectAsync(found.MacAddress));
                SerialPort.IsEnableByteSendDelay4MC17 = true; // as the PC status bar does for an MC17 link
                await AssertReadingFromBank(new SerialModbusRtuDevice(true, ble.SerialPort, found.DeviceName, ble.Guid, SerialPort.IsEnableByteSendDelay4MC17));
            });
        }

        [Theory]
        [InlineData(typeof(MC17Adapter))]
        [InlineData(typeof(Rn4870Adapter))]
        [InlineData(typeof(Rn4020Adapter))]
        public async Task Dongle_CommandFailingAfterCloseLeavesAdapterFree(Type type)
        {
            // Each adapter type is built by reflection and cast to SerialAdapter so that the same
            // sequence runs on all three.
            var a = (SerialAdapter)Activator.CreateInstance(type);
            Task Command() => a switch { MC17Adapter m => m.GotoCmdModeAsync(), Rn4870Adapter r => r.GotoCmdModeAsync(), _ => ((Rn4020Adapter)a).ScanAsync(new[] { "" }) };
            Assert.False(a.Open("COM99")); // no such port: an unopened port object stays
            var first = Command();
            var second = Command(); // waits for the first
            // The adapter is closed while the first command runs and the second waits: the first
            // completes, and the second is expected to fault with NullReferenceException.
            a.Close();
            await first;
            await Assert.ThrowsAsync<NullReferenceException>(() => second);
            // Reopening fails again on COM99, yet the next command must finish within five
            // seconds; if the faulted command had left the adapter busy, WaitAsync would time out
            // and fail the test.
            a.Open("COM99");
            await Command().WaitAsync(TimeSpan.FromSeconds(5));
        }

        [Fact]
        public async Task SettingsWriteLandsInBank()
        {
            using var s = TestRig.StandIn();
            var (master, _) = await TestRig.Connect(await TestRig.TcpDevice(s));
            // Parity "Odd" is stored as 1 at 42002, and the baud rate as a 32-bit value that
            // GetUInt32 reads back from 42003 across two registers.
            Assert.True(await master.Set_Parity_Baud("Odd", "115200"));
            Assert.Equal(1, s.Registers[42002]);
            Assert.Equal(115200u, s.Registers.GetUInt32(42003));
        }

        [Fact]
        public async Task UnheldRegisterRaisesSlaveException()
        {
            using var s = TestRig.StandIn();
            var (master, _) = await TestRig.Connect(await TestRig.TcpDevice(s));
            // 40000 is not held in the sample bank, so the slave answers with Modbus exception
            // code 2, illegal data address, and the master raises SlaveException.
            var e = await Assert.ThrowsAsync<SlaveException>(() => master.ReadMultipleRegisters(40000, 2));
            Assert.Equal(2, e.SlaveExceptionCode);
        }

        [Fact]
        public async Task Sp910_3LedMethodWrittenReadsBackItsCalLimits()
        {
            // Bank text: slave address 1, register 52000 set to 1, and 52001 to 52060 held as
            // zeros until written.
            using var s = TestRig.StandIn("slave=1\n52000=1\n52001-52060=0\n");
            var master = new SP910ModbusRtuMaster((await TestRig.TcpDevice(s)).StreamResource, s.Registers.SlaveAddress, "mac");
            Assert.True(await master.ColorimetrySetOneDefaultMethod3(0, new SP910Method3Led { CalLimit_1 = 1, CalLimit_2 = 2, CalLimit_3 = 3 }));
            await master.ColorimetryGetDefaultMethod3Num();
            var m = await master.ColorimetryGetOneDefaultMethod3(0);
            // The three limits must come back exactly as written.
            Assert.Equal((1f, 2f, 3f), (m.CalLimit_1, m.CalLimit_2, m.CalLimit_3));
        }

        [Fact]
        public async Task Sp910Oil_ProductWrittenLeavesThe24mmCurvesWhole()
        {
            // 43000 to 43061 start at zero, and 51500 to 51819 are filled with 7 so that a product
            // write spilling into that range would show in the curve read below.
            using var s = TestRig.StandIn("slave=1\n43000-43061=0\n51500-51819=7\n");
            var master = new SP910OILModbusRtuMaster((await TestRig.TcpDevice(s)).StreamResource, s.Registers.SlaveAddress, "mac");
            var p = new SP910OIL();
            "OIL".CopyTo(0, p.Name, 0, 3);
            Assert.Equal("success", await master.SetPtsaParameters(p));
            Assert.Equal(new string(p.Name), new string((await master.GetPtsaParameters()).Name));
            // Set point 0 of curve 0 still reads 7, so the product write left the curve registers
            // alone.
            Assert.Equal(7, (await master.GetOneCurve(true, 0)).SetPoint[0]);
        }

        [Fact]
        public async Task MaBle2_SettingsReadThenParityTextWrittenBack()
        {
            using var s = TestRig.StandIn();
            // Ten registers from ParaRegAddr onward: the first two give 115200 low word first
            // (0xC200 + 0x0001 × 65536), and index 4 holds USART1 parity 1, which reads as "Odd".
            ushort[] regs = { 0xC200, 0x0001, 8, 1, 1, 9600, 0, 7, 2, 2 };
            for (int i = 0; i < regs.Length; i++) s.Registers[(ushort)(MaBle2ModbusRtuMaster.ParaRegAddr + i)] = regs[i];
            var master = new MaBle2ModbusRtuMaster((await TestRig.TcpDevice(s)).StreamResource, s.Registers.SlaveAddress, "mac");
            var p = await master.GetPara();
            Assert.Equal((115200u, "Odd", "Even"), (p.USART1_BaudRate, p.sUSART1_Parity, p.sUSART3_Parity));
            p.sUSART1_Parity = "Even"; // as the factory page copies back only the parity text
            Assert.True(await master.SetPara(p));
            // Only the parity text was changed, yet the register now holds 2, so SetPara derives
            // the code from the text: "Even" becomes 2.
            Assert.Equal(2, s.Registers[MaBle2ModbusRtuMaster.ParaRegAddr + 4]);
        }

        [Fact]
        public async Task SilentDeviceOverTcp_ReadingTimesOutToNull()
        {
            using var s = TestRig.StandIn();
            var (master, _) = await TestRig.Connect(await TestRig.TcpDevice(s));
            // From here on the slave does not answer; the reading must end by timeout and return
            // null instead of throwing.
            s.Silent = true;
            Assert.Null(await ((IModbusRtuReading)master).RequestReadingAsyc());
        }

        [Fact]
        public async Task SpYModemUpdate_FileReachesDeviceWhole()
        {
            using var s = TestRig.StandIn();
            var device = await TestRig.TcpDevice(s);
            // 2500 bytes take more than one block, and the pattern (i × 7) mod 256 makes a lost,
            // repeated or shifted block change the bytes received.
            var data = Enumerable.Range(0, 2500).Select(i => (byte)(i * 7)).ToArray();
            // The loader is given the stream and a boot master at address 1 over that same stream.
            var boot = new SpModbusYModemBoot(device.StreamResource, new SfcbootModbusRtuMaster(device.StreamResource, 1, "mac"));
            // The test treats a result of 0 as success; the slave records the name and bytes of
            // the file it assembled.
            Assert.Equal(0, await boot.YmodemAsync("fw.bin", data.Length, data, _ => { }, true));
            var f = Assert.Single(s.ReceivedFiles);
            Assert.Equal("fw.bin", f.Name);
            Assert.Equal(data, f.Data);
        }

        [Fact]
        public async Task St71xYModemUpdate_BootMenuThenFileReachesProbeWhole()
        {
            using var s = TestRig.StandIn();
            // The tuple selects the loader the slave emulates; its values are used as given.
            s.ProbeBootloader = (44003, 7, 315); // the ST720's loader
            var device = await TestRig.TcpDevice(s);
            var data = Enumerable.Range(0, 2500).Select(i => (byte)(i * 3)).ToArray();
            // This loader takes the product id and a plain application master, and it must go
            // through the boot menu before the file is sent.
            var boot = new ST71xModbusYModemBoot(ProductId.ST720, new ModbusRtuMaster(device.StreamResource, 1, "mac"), device.StreamResource);
            Assert.Equal(0, await boot.YmodemAsync("st720.bin", data.Length, data, _ => { }));
            Assert.Equal(data, Assert.Single(s.ReceivedFiles).Data);
        }

        [Fact]
        public async Task St510YModemUpdate_BootMenuThenFileReachesProbeWhole()
        {
            using var s = TestRig.StandIn();
            s.St510Bootloader = true;
            var device = await TestRig.TcpDevice(s);
            // The image is written to a temp file and read back, and its full path is what the
            // slave must record as the file name.
            string path = Path.Combine(Directory.CreateTempSubdirectory("st510").FullName, "st510.bin");
            File.WriteAllBytes(path, Enumerable.Range(0, 2100).Select(i => (byte)(i * 5)).ToArray());
            byte[] buffer = File.ReadAllBytes(path);
            var boot = new ST510ModbusYModemBoot(new ModbusRtuMaster(device.StreamResource, 1, "mac"), device.StreamResource);
            Assert.Equal(0, await boot.YmodemAsync(path, buffer.Length, buffer, _ => { }));
            var f = Assert.Single(s.ReceivedFiles);
            Assert.Equal(path, f.Name);
            Assert.Equal(buffer, f.Data);
        }

        [Fact]
        public async Task Rt1xxYModemUpdate_BootMenuThenFileReachesProbeWhole()
        {
            using var s = TestRig.StandIn();
            s.Rt1xxBootloader = true;
            var device = await TestRig.TcpDevice(s);
            string path = Path.Combine(Directory.CreateTempSubdirectory("rt1xx").FullName, "rt100.bin");
            File.WriteAllBytes(path, Enumerable.Range(0, 1800).Select(i => (byte)(i * 11)).ToArray());
            byte[] buffer = File.ReadAllBytes(path);
            // The RT1xx loader works through a BLE master built for RT100 at address 1.
            var boot = new RT1xxModbusYModemBoot(new RT1xxModbusBleMaster(ProductId.RT100, device.StreamResource, 1, "mac"), device.StreamResource);
            Assert.Equal(0, await boot.YmodemAsync(path, buffer.Length, buffer, _ => { }));
            Assert.Equal(buffer, Assert.Single(s.ReceivedFiles).Data);
        }
    }
}

namespace torsaTix.Tests
{
    using MvvmCross;
    using MvvmCross.Commands;
    using torsaTix.Core.Services;
    using torsaTix.Core.ViewModels;
    using torsaTix.Mldp;

    /// <summary>
    /// Being in the "Mvx" collection keeps this test from running in parallel with other tests in
    /// that collection, which share the MvvmCross container.
    /// </summary>
    [Collection("Mvx")]
    public class SimulatorDeviceTests
    {
        [Fact]
        public async Task Simulator_Ls202ListedReadyGivesNoReadingAndOpensNoPage()
        {
            // Starts the core services and a host that records the pages shown, read back below as
            // host.Shown.
            var host = CoreHost.Start();
            // joined as the PC DeviceScanViewModel.CreateSimulatorDevices joins them
            var device = new SerialModbusRtuDevice(false, null, "SIMULATOR", Guid.NewGuid(), false, 2, 9600);
            var sp = new SystemParam { ProductId = ProductId.LS202 };
            var master = device.CreateModbusRtuMaster(11, sp, SlaveMode.App, "SIMULATOR");
            // Places the device in the BLE device service's map under its Guid.
            Mvx.IoCProvider.Resolve<IBleDeviceService>().BleModbuses[device.Guid] = device;
            var item = new LevelItemViewModel(sp, device, false) { Status = MldpStatus.Ready };
            item.SerialNumber = "201705";
            Assert.IsType<LevelModbusBleMaster>(master);
            // one poll as the item's reader makes it: no port, so the adapter turns to simulator mode and the read
            // times out; the simulator branch makes up values only for corrosion masters, so nothing reaches the item
            await new ProbeReader((IModbusRtuReading)master, 0).StartReadingAsync(item.UpdateAction);
            Assert.True(device.StreamResource.Simulator);
            Assert.Null(item.Reading);
            await ((IMvxAsyncCommand)item.SelectedCommand).ExecuteAsync();
            Assert.Empty(host.Shown); // a Ready row opens no page: the level page is not reached either
            // Disconnects address 11, the address the master was created with.
            await device.DisconnectAsyc(11);
        }
    }
}
