using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using InstrumentStandIn;
using Modbus;
using torsaTix.Modbus;
using torsaTix.Modbus.Boot;
using torsaTix.Modbus.SubFuncCode;
using torsaTix.Rn4020;
using torsaTix.Tcp;
using Xunit;

namespace torsaTix.Tests
{
    public class ModbusTests
    {
        static ModbusSlaveStandIn StandIn() => new ModbusSlaveStandIn(RegisterBank.Load(Path.Combine(AppContext.BaseDirectory, "st750.bank")));

        static async Task<TcpModbusRtuDevice> TcpDevice(ModbusSlaveStandIn s)
        {
            var socket = new TcpSocket("127.0.0.1", s.ListenTcp(0));
            Assert.True(await socket.ConnectAsync(CancellationToken.None));
            return new TcpModbusRtuDevice(socket);
        }

        // The connect sequence: probe the address, read the system block, let the product id pick the master.
        static async Task<ModbusRtuMaster> Connect(ModbusRtuDevice device)
        {
            var probe = new ModbusRtuMaster(device.StreamResource, 0, "mac");
            var status = await device.RequestSalveAddressAsync(probe);
            Assert.Equal(SlaveMode.App, status.Mode);
            probe.SetSlaveAddress(status.SlaveAddress);
            var system = await probe.RequestSystemAsync();
            probe.Disconnect();
            return device.CreateModbusRtuMaster(status.SlaveAddress, system, status.Mode, "mac");
        }

        static async Task AssertReadingFromBank(ModbusRtuDevice device)
        {
            var master = await Connect(device);
            Assert.IsType<ST750ModbusRtuMaster>(master);
            var reading = await ((IModbusRtuReading)master).RequestReadingAsyc();
            Assert.Equal(7.25f, reading.Reading);
            Assert.Equal(12.5f, reading.Data["MainReading_mA"]);
            await device.DisconnectAsyc(1);
        }

        [Fact]
        public async Task Tcp_ConnectPicksMasterAndReadsBank()
        {
            using var s = StandIn();
            await AssertReadingFromBank(await TcpDevice(s));
        }

        [Fact]
        public async Task Serial_ConnectPicksMasterAndReadsBank()
        {
            string dir = Directory.CreateTempSubdirectory("pty").FullName, a = dir + "/a", b = dir + "/b";
            Process socat;
            try { socat = Process.Start("socat", $"pty,raw,echo=0,link={a} pty,raw,echo=0,link={b}"); }
            catch (System.ComponentModel.Win32Exception) { return; } // socat missing: nothing to run the line on
            try
            {
                for (int i = 0; i < 50 && !(File.Exists(a) && File.Exists(b)); i++) await Task.Delay(100);
                using var s = StandIn();
                s.ListenSerial(b, 9600);
                Environment.SetEnvironmentVariable("CSERIAL_COM91", a);
                var adapter = new SerialAdapter();
                Assert.True(adapter.Open("COM91", 9600, 0));
                await AssertReadingFromBank(new SerialModbusRtuDevice(false, adapter.SerialPort, "COM91", adapter.Guid, false, 9600));
            }
            finally { socat.Kill(); socat.WaitForExit(); }
        }

        [Fact]
        public async Task SettingsWriteLandsInBank()
        {
            using var s = StandIn();
            var master = await Connect(await TcpDevice(s));
            Assert.True(await master.Set_Parity_Baud("Odd", "115200"));
            Assert.Equal(1, s.Registers[42002]);
            Assert.Equal(115200u, s.Registers.GetUInt32(42003));
        }

        [Fact]
        public async Task UnheldRegisterRaisesSlaveException()
        {
            using var s = StandIn();
            var master = await Connect(await TcpDevice(s));
            var e = await Assert.ThrowsAsync<SlaveException>(() => master.ReadMultipleRegisters(40000, 2));
            Assert.Equal(2, e.SlaveExceptionCode);
        }

        [Fact]
        public async Task SilentDeviceOverTcp_ReadingTimesOutToNull()
        {
            using var s = StandIn();
            var master = await Connect(await TcpDevice(s));
            s.Silent = true;
            Assert.Null(await ((IModbusRtuReading)master).RequestReadingAsyc());
        }

        [Fact]
        public async Task SpYModemUpdate_FileReachesDeviceWhole()
        {
            using var s = StandIn();
            var device = await TcpDevice(s);
            var data = Enumerable.Range(0, 2500).Select(i => (byte)(i * 7)).ToArray();
            var boot = new SpModbusYModemBoot(device.StreamResource, new SfcbootModbusRtuMaster(device.StreamResource, 1, "mac"));
            Assert.Equal(0, await boot.YmodemAsync("fw.bin", data.Length, data, _ => { }, true));
            var f = Assert.Single(s.ReceivedFiles);
            Assert.Equal("fw.bin", f.Name);
            Assert.Equal(data, f.Data);
        }
    }
}
