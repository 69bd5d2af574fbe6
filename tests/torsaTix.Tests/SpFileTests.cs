/*
 * Tests drive the SP datalog and firmware view models against the slave and a local cloud server:
 * listing, reading, exporting as CSV, uploading and deleting log files, decoding a probe-info
 * record, and sending or refusing firmware images. Records are built byte by byte and put in the
 * slave's log files. Messages the view models show are checked through FakeDialogs, whose Shown
 * list keeps them in order. The class is in the "Mvx" collection, so its tests do not run in
 * parallel with other tests in that collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using InstrumentStandIn;
using torsaTix.Core;
using torsaTix.Core.ViewModels;
using torsaTix.Core.ViewModels.SP7X9X4X;
using torsaTix.Core.ViewModels.SP910;
using torsaTix.Model;
using torsaTix.Shared.ViewModels;
using Xunit;
using R = torsaTix.Core.Resources.Resources;

namespace torsaTix.Tests
{
    [Collection("Mvx")]
    public class SpFileTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own FakeDialogs and
        /// Shown holds only that test's messages.
        /// </summary>
        readonly FakeDialogs _dialogs = FakeDialogs.Create();

        async Task<(ModbusSlaveStandIn, DeviceItemViewModel, DevicePageParameter)> Sp710()
        {
            // Connects an SP710 page with these dialogs, then puts a firmware version and the
            // item's serial number on the page parameter.
            var (s, item, p) = await SpTests.Connect(ProductId.SP710, dialogs: _dialogs);
            (p.FwVersion, p.SerialNum) = ("v1.0r0", item.SerialNumber);
            return (s, item, p);
        }

        // A conductivity/temperature measurement record as the SP710 stores it (64 bytes, CRC-16 over the first 62).
        static byte[] CondRecord(ushort no, float cond, float tempC)
        {
            // Offsets used: record number at 0, timestamp at 2, a type byte at 6, conductivity at
            // 15, the value 1 at 23, temperature at 41, and at 62 the CRC over bytes 0 to 61.
            var r = new byte[64];
            BitConverter.GetBytes(no).CopyTo(r, 0);
            BitConverter.GetBytes(1_000_000_000).CopyTo(r, 2);
            r[6] = 0x26;
            BitConverter.GetBytes(cond).CopyTo(r, 15);
            BitConverter.GetBytes((ushort)1).CopyTo(r, 23);
            BitConverter.GetBytes(tempC).CopyTo(r, 41);
            BitConverter.GetBytes(ModbusSlaveStandIn.Crc16Modbus(r, 0, 62)).CopyTo(r, 62);
            return r;
        }

        [Fact]
        public async Task Datalog_FilesListedOneReadExportedAsCsvAndDeleted()
        {
            var (s, item, p) = await Sp710();
            using var _ = s;
            // One event log with no records and one measurement log with two, so the list shows
            // two files while only the second is exported.
            s.SpLogFiles = new List<SpLogFile> { new SpLogFile("EVENT0001.LOG"), new SpLogFile("MEAS0001.LOG", CondRecord(1, 1413f, 25f), CondRecord(2, 84f, 20f)) };
            var tab = new Sp7X9XDatalogXFViewModel(item.ModbusRtuDevice, p, null);
            await tab.ReadFileListCommand.Execute();
            Assert.Equal(new[] { "EVENT0001.LOG", "MEAS0001.LOG" }, tab.LogFileNameList.Select(f => f.FileName));

            var meas = tab.LogFileNameList[1];
            await tab.ExportDatalogTask(new List<LogFileName> { meas });
            // LogCountString gives the number of records read from the slave, here 2.
            Assert.Equal("2", meas.LogCountString);
            var page = Assert.IsType<Sp710DatalogFileXFViewModel>(tab.SpDatalogFileXFViewModel);
            // Temperatures also appear in Fahrenheit: 25 × 9 / 5 + 32 = 77, and 20 gives 68.
            Assert.Equal(new[] { "Conductivity: 1413 uS/cm, Temperature: 25 ℃ 77 F.", "Conductivity: 84 uS/cm, Temperature: 20 ℃ 68 F." },
                page.SP710DatalogRecordList.Select(r => r.Content));

            var csv = Path.Combine(Directory.CreateTempSubdirectory("splog").FullName, "SP710-MEAS0001.csv");
            page.WriteCsvFile(csv);
            var lines = File.ReadAllLines(csv);
            Assert.Equal(new[] { "PN,SP710", "Datetime,Parameter,Value,Units,Message" }, new[] { lines[0], lines[2] });
            // Both rows carry the time taken from the shared timestamp; the temperature parameter
            // keeps its leading space and is therefore quoted.
            Assert.Equal(new[] { "01/09/09 01:46:40,Conductivity,1413,uS/cm", "01/09/09 01:46:40,\" Temperature\",25,℃" }, lines.Skip(3).Take(2));

            // Deleting removes the file on the slave itself, and a fresh listing shows only the
            // measurement log.
            await tab.DeleteLogFile(tab.LogFileNameList[0]);
            Assert.Equal("MEAS0001.LOG", Assert.Single(s.SpLogFiles).Name);
            await tab.ReadFileListCommand.Execute();
            Assert.Equal("MEAS0001.LOG", Assert.Single(tab.LogFileNameList).FileName);
        }

        [Fact]
        public void Datalog_Sp710ItemWithoutSpacedValueStillEndsItsCsvLine()
        {
            CoreHost.Start(_dialogs);
            var page = new Sp710DatalogFileXFViewModel(null, new DevicePageParameter { ProductId = ProductId.SP710, SerialNum = "SN1" }, null) { LogFileName = new LogFileName { FileName = "MEAS0001.LOG" } };
            // "pH:7.00" has no space after its colon while "ORP: 200 mV" does; the CSV keeps only
            // the parameter for the first row, and parameter, value and unit for the second.
            page.SP710DatalogRecordList.Add(new SP710DatalogRecord { Time = "t1", Content = "pH:7.00" });
            page.SP710DatalogRecordList.Add(new SP710DatalogRecord { Time = "t2", Content = "ORP: 200 mV" });
            var csv = Path.Combine(Directory.CreateTempSubdirectory("splog").FullName, "SP710-MEAS0001.csv");
            page.WriteCsvFile(csv);
            Assert.Equal(new[] { "t1,pH", "t2,ORP,200,mV" }, File.ReadAllLines(csv).Skip(3));
            // The private GetCsvString is called by reflection; its rows end with a trailing
            // comma, unlike the lines of the written file.
            var shared = (string)typeof(Sp710DatalogFileXFViewModel).GetMethod("GetCsvString", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(page, null);
            Assert.Equal(new[] { "t1,pH,", "t2,ORP,200,mV," }, shared.Split('\n').Skip(3).Take(2));
        }

        [Theory]
        [InlineData(ProductId.SP910, "LogContent")]
        [InlineData(ProductId.SP710, "Content")] // the SP710 family keeps its own rows
        public async Task Datalog_FileReadIsUploadedUnderItsNameWithItsRecords(ProductId id, string content)
        {
            var (s, item, p) = await SpTests.Connect(id, dialogs: _dialogs);
            (p.FwVersion, p.SerialNum) = ("v1.0r0", item.SerialNumber);
            using var _ = s;
            using var cloud = new CloudStandIn.CloudServer(Directory.CreateTempSubdirectory("spcloud").FullName).Start();
            torsaTix.Cloud.CloudSettings.UploadUrl = cloud.BaseUrl + "upload.php";
            s.SpLogFiles = new List<SpLogFile> { new SpLogFile("MEAS0001.LOG", CondRecord(1, 1413f, 25f), CondRecord(2, 84f, 20f)) };
            var tab = new Sp7X9XDatalogXFViewModel(item.ModbusRtuDevice, p, null);
            await tab.ReadFileListCommand.Execute();
            await tab.ExportDatalogTask(tab.LogFileNameList.ToList());
            // Execute yields the command's Task, which is awaited in turn so that the upload has
            // finished before the server's records are checked.
            await (Task)await tab.SpDatalogFileXFViewModel.Upload2ServerCommand.Execute();
            // The server must have received exactly one request, carrying the log in the form
            // field "fileToUpload".
            var file = Assert.Single(cloud.Received).Files["fileToUpload"];
            Assert.Equal("MEAS0001.LOG", file.FileName);
            Assert.Equal(new[] { "Conductivity: 1413 uS/cm, Temperature: 25 ℃ 77 F.", "Conductivity: 84 uS/cm, Temperature: 20 ℃ 68 F." },
                Newtonsoft.Json.Linq.JArray.Parse(Encoding.UTF8.GetString(file.Data)).Select(r => (string)r[content]));
            // The last message shown is the server's reply naming the stored file.
            Assert.Equal("{\"stored\":[\"MEAS0001.LOG\"]}", _dialogs.Shown.Last());
        }

        [Fact]
        public async Task Datalog_FluoresceinProbeInfoBelowItsLimitShowsItsValue()
        {
            using var s = TestRig.StandIn("slave=1\n");
            var r = new byte[64];
            // A single probe-info record: the dye name at byte 15 and two floats at 35 and 43; the
            // formatted value begins with the one at 43.
            r[6] = (byte)torsaTix.Model.SubFuncCode.LogRecordType.PROBEINFOFLUOR;
            Encoding.UTF8.GetBytes("Fluorescein").CopyTo(r, 15);
            BitConverter.GetBytes(0.3f).CopyTo(r, 35);
            BitConverter.GetBytes(120f).CopyTo(r, 43);
            s.SpLogFiles = new List<SpLogFile> { new SpLogFile("MEAS0001.LOG", r) };
            var master = new torsaTix.Modbus.SP910ModbusRtuMaster((await TestRig.TcpDevice(s)).StreamResource, s.Registers.SlaveAddress, "mac");
            Assert.StartsWith("120 ", (await master.ReadDatalogRecord(0, 0, false)).ValueString);
        }

        // The system tab the SP page builds; the chosen file's bytes go where the code keeps them.
        static SpUpdateFirmwareViewModel FirmwareTab(DeviceItemViewModel item, DevicePageParameter p, string bin)
        {
            var fw = Assert.IsType<SpUpdateFirmwareViewModel>(new SystemXFViewModel(item.ModbusRtuDevice, p, null, null).UpdateFirmwareViewModel);
            // Fills the private _firmwareBin field with the file's bytes, so the upgrade runs
            // without a file being chosen through the tab.
            typeof(UpdateFirmwareViewModel).GetField("_firmwareBin", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(fw, File.ReadAllBytes(bin));
            fw.BinName = Path.GetFileName(bin);
            return fw;
        }

        static string Bin(uint productId, byte[] image)
        {
            var path = Path.Combine(Directory.CreateTempSubdirectory("spfw").FullName, "firmware.bin");
            // An ASCII line with the product number and "SP App" comes before the image; the tab
            // reads the product from this line, as the refusal test shows.
            File.WriteAllBytes(path, Encoding.ASCII.GetBytes(productId + " SP App\r\n").Concat(image).ToArray());
            // The path is found again by listing the fresh folder, which holds only this .bin
            // file.
            return Directory.GetFiles(Path.GetDirectoryName(path), "*.bin").Single();
        }

        [Fact]
        public async Task Firmware_BinFromFolderReachesDeviceWithSuccessMessage()
        {
            var (s, item, p) = await Sp710();
            using var _ = s;
            var image = Enumerable.Range(0, 3000).Select(i => (byte)(i * 13)).ToArray();
            var fw = FirmwareTab(item, p, Bin((uint)ProductId.SP710, image));
            var progress = new List<int>();
            // Every Progress change is recorded under a lock, so the test can check that
            // intermediate values were reported.
            fw.PropertyChanged += (o, e) => { if (e.PropertyName == nameof(fw.Progress)) lock (progress) progress.Add(fw.Progress); };
            await fw.UpgradeFirmwareCommand.Execute();
            var f = Assert.Single(s.ReceivedFiles);
            Assert.Equal("firmware.bin", f.Name);
            // The slave receives the image without the header line, so the tab strips that line
            // before sending.
            Assert.Equal(image, f.Data);
            // Progress must pass through a value strictly between 0 and 100 and end at 100.
            Assert.Contains(progress, v => v > 0 && v < 100);
            Assert.Equal(100, fw.Progress);
            Assert.Equal(R.SpUpgradeFirmwareViewModel_Toast_UpgradeSuccess, _dialogs.Shown.Last());
        }

        [Fact]
        public async Task Firmware_DeviceSilentMidTransferShowsFailure()
        {
            var (s, item, p) = await Sp710();
            using var _ = s;
            var fw = FirmwareTab(item, p, Bin((uint)ProductId.SP710, new byte[3000]));
            // The first progress above 0 silences the slave, so the transfer stops partway and the
            // tab must report failure.
            fw.PropertyChanged += (o, e) => { if (e.PropertyName == nameof(fw.Progress) && fw.Progress > 0) s.Silent = true; };
            await fw.UpgradeFirmwareCommand.Execute();
            Assert.Equal(R.SpUpgradeFirmwareViewModel_Toast_UpgradeFailed, _dialogs.Shown.Last());
        }

        [Fact]
        public async Task Firmware_BinForAnotherProductIsRefusedBeforeAnyTransfer()
        {
            var (s, item, p) = await Sp710();
            using var _ = s;
            var fw = FirmwareTab(item, p, Bin((uint)ProductId.SP910, new byte[2000]));
            await fw.UpgradeFirmwareCommand.Execute();
            // The header names SP910 while the device is an SP710: the only message is the
            // refusal, nothing reaches the slave, and Progress is -1.
            Assert.Equal(R.SpUpgradeFirmwareViewModel_Toast_BinAction, Assert.Single(_dialogs.Shown));
            Assert.Empty(s.ReceivedFiles);
            Assert.Equal(-1, fw.Progress);
        }

        [Fact]
        public async Task Firmware_ReleaseForOtherHardwareIsRefused()
        {
            var (s, item, p) = await Sp710();
            var dir = Directory.CreateTempSubdirectory("spcloud").FullName;
            using var cloud = new CloudStandIn.CloudServer(dir).Start();
            using var _ = s;
            // A release entry lists the SP710 product number, a newer version and plateform "407"
            // for a build on the local server.
            File.WriteAllText(Path.Combine(dir, "release.json"), "{\"SP710\":[{\"pns\":[" + (uint)ProductId.SP710 + "],\"version\":\"v1.1r0\",\"plateform\":\"407\",\"url\":\"" + cloud.BaseUrl + "sp710.bin\"}]}");
            torsaTix.Cloud.CloudSettings.FirmwareReleaseUrl = cloud.BaseUrl + "release.json";
            var fw = new SystemXFViewModel(item.ModbusRtuDevice, p, null, null).UpdateFirmwareViewModel; // hardware v1.2: a "407" build needs > 2.8
            await fw.CheckUpdateCommand.Execute();
            Assert.Equal(string.Format(R.UpdateFirmwareViewModel_Toast_Version_mismatch, ProductId.SP710.GetFullName()), Assert.Single(_dialogs.Shown));
            // The check refuses the release: the only message is the version-mismatch toast, and
            // no latest version is set.
            Assert.Null(fw.LatestSwVersion);
        }
    }
}
