using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CloudStandIn;
using InstrumentStandIn;
using MvvmCross;
using MvvmCross.IoC;
using MvvmCross.Plugin.File;
using Newtonsoft.Json.Linq;
using ReactiveUI.Legacy;
using torsaTix.Cloud;
using torsaTix.Core;
using torsaTix.Core.Helpers;
using torsaTix.Core.Services;
using torsaTix.Core.ViewModels;
using torsaTix.Modbus;
using torsaTix.Model;
using torsaTix.Shared.ViewModels;
using torsaTix.Shared.ViewModels.SolraRio;
using torsaTix.SolraRio;
using torsaTix.Sqlite;
using torsaTix.Tcp;
using Xunit;
using R = torsaTix.Core.Resources.Resources;

namespace torsaTix.Tests
{
    /// <summary>
    /// Only BleModbuses and DiagnosisProbe hold state: tests register a connected device in
    /// BleModbuses under its Guid, which the page parameter names, and set DiagnosisProbe before a
    /// diagnosis upload; every other member gives null.
    /// </summary>
    public class FakeDevices : IBleDeviceService
    {
        public ReactiveList<ItemViewModel> BleDevices => null;
        public Dictionary<Guid, ModbusRtuDevice> BleModbuses { get; } = new Dictionary<Guid, ModbusRtuDevice>();
        public Dictionary<string, ObservableCollection<ReadingPoint>> ProbeReadings => null;
        public SqliteData SqliteData => null;
        public TcpSocket GetTcpSocket(string ip, int port) => null;
        public Probe DiagnosisProbe { get; set; }
    }

    /// <summary>
    /// Same "Mvx" collection as the other test classes, so xUnit runs them one at a time; the
    /// constructor rewrites static state (CloudSettings, CrossSettings.Current, the Mvx container).
    /// </summary>
    [Collection("Mvx")]
    public class CloudTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance per test, so each test gets its own uniquely named
        /// directory, and Dispose deletes it with everything written there.
        /// </summary>
        readonly string _dir = Directory.CreateTempSubdirectory("cloud").FullName;
        readonly CloudServer _cloud;
        readonly FakeDialogs _dialogs = FakeDialogs.Create();
        readonly FakeDevices _devices = new FakeDevices();

        public CloudTests()
        {
            _cloud = new CloudServer(_dir).Start();
            // The paths asserted below, such as "upload.php", are relative to this BaseUrl.
            CloudSettings.UploadUrl = _cloud.BaseUrl + "upload.php";
            CloudSettings.ProbeDiagnosisUrl = _cloud.BaseUrl + "api/device/diagnosis/";
            CloudSettings.ResetUrl = _cloud.BaseUrl + "api/vendor/device/reset/";
            CloudSettings.FirmwareReleaseUrl = _cloud.BaseUrl + "firmware/release.json";
            Plugin.Settings.CrossSettings.Current = new Plugin.Settings.FileSettings(Path.Combine(_dir, "settings.json"));
            MvxIoCProvider.Initialize();
            Mvx.RegisterSingleton(_dialogs.Service);
            Mvx.RegisterSingleton<IBleDeviceService>(_devices);
            Mvx.RegisterSingleton<IMvxFileStore>(new MvxIoFileStore(_dir));
        }

        public void Dispose() { _cloud.Dispose(); Directory.Delete(_dir, true); }

        /// <summary>
        /// Expects a post to upload.php with submit=1 and the file under fileToUpload, its name and
        /// UTF-8 content unchanged, and a server answer that names the file.
        /// </summary>
        [Fact]
        public async Task Upload_ReadingFileIsHeldByStandIn()
        {
            var answer = await new UploadService().Upload("reading.csv", "7.25;12.5", CancellationToken.None);
            var posted = _cloud.Received.Single();
            Assert.Equal("upload.php", posted.Path);
            Assert.Equal("1", posted.Fields["submit"]);
            Assert.Equal(("reading.csv", "7.25;12.5"), (posted.Files["fileToUpload"].FileName, Encoding.UTF8.GetString(posted.Files["fileToUpload"].Data)));
            Assert.Contains("reading.csv", answer);
        }

        /// <summary>
        /// The command is started, not awaited, so the helper waits for the alert it ends with;
        /// NextAlert gives up after 20 seconds.
        /// </summary>
        async Task<string> UploadDiagnosis()
        {
            _devices.DiagnosisProbe = new Probe("ST750", ProductId.ST750);
            var vm = new UploadCommentXFViewModel { Comment = "sensor fouled" };
            vm.UploadCommand.Execute(null);
            return await _dialogs.NextAlert();
        }

        /// <summary>
        /// Expects the response alert, form field uploader=2 and a JSON file carrying the comment
        /// and the probe's name.
        /// </summary>
        [Fact]
        public async Task UploadComment_DiagnosisJsonIsHeldWithComment()
        {
            Assert.Equal(R.UploadCommentXFViewModel_Response, await UploadDiagnosis());
            var posted = _cloud.Received.Single();
            Assert.Equal("api/device/diagnosis/", posted.Path);
            Assert.Equal("2", posted.Fields["uploader"]);
            var json = JObject.Parse(Encoding.UTF8.GetString(posted.Files["file"].Data));
            Assert.Equal("sensor fouled", (string)json["Comment"]);
            Assert.Equal("ST750", (string)json["Name"]);
        }

        /// <summary>
        /// The alert is expected to show only the reason that follows the "&lt;/br&gt;" at the
        /// start of the refusal.
        /// </summary>
        [Fact]
        public async Task UploadComment_RefusedUploadShowsServerReason()
        {
            _cloud.Refuse = "</br>Unknown probe";
            Assert.Equal("Unknown probe", await UploadDiagnosis());
        }

        /// <summary>
        /// The instrument holds the password as a 32-bit value at 41038, and the device is
        /// registered under the Guid that the page parameter names before the page starts; the
        /// instrument is returned for the caller to dispose.
        /// </summary>
        async Task<(PasswordViewModel, ModbusSlaveStandIn)> PasswordPage(uint password)
        {
            var s = TestRig.StandIn();
            s.Registers.SetUInt32(41038, password);
            var device = await TestRig.TcpDevice(s);
            await TestRig.Connect(device);
            _devices.BleModbuses[device.Guid] = device;
            var vm = new PasswordViewModel(null, _dialogs.Service);
            vm.Prepare(new DevicePageParameter { DeviceGuid = device.Guid, ProductId = ProductId.ST750, ModbusAddress = 9, SerialNum = "SN750001" });
            await vm.StartPage();
            return (vm, s);
        }

        /// <summary>
        /// A differing confirmation must show the not-match alert and leave the registers alone;
        /// once it matches, 5678 is written.
        /// </summary>
        [Fact]
        public async Task Password_MismatchIsRefusedThenNewPasswordIsWritten()
        {
            var (vm, s) = await PasswordPage(1234);
            using (s)
            {
                Assert.True(vm.HasOriginalPassword);
                vm.OriginalPassword = "1234";
                vm.NewPassword = "5678";
                vm.ConfirmPassword = "5679";
                await vm.SetPasswordCommand.ExecuteAsync();
                Assert.Equal(R.PasswordViewModel_Alert_NotMatch, _dialogs.Shown.Last());
                // Low word at 41038 plus high word at 41039 shifted by 16 (the shift binds before
                // |); 1234 fits in the low word, so the high word is 0.
                Assert.Equal(1234u, s.Registers[41038] | (uint)s.Registers[41039] << 16);
                vm.ConfirmPassword = "5678";
                await vm.SetPasswordCommand.ExecuteAsync();
                Assert.Equal(5678u, s.Registers[41038] | (uint)s.Registers[41039] << 16);
            }
        }

        /// <summary>
        /// The account is saved before the page opens; the reset request must carry its email and
        /// name, the password read from the device (4321) and the page's serial number.
        /// </summary>
        [Fact]
        public async Task Password_ResetSendsRequestForSignedInUser()
        {
            await SecureStorageAccountStore.SaveAsync(new User { Username = "ann", Properties = new Dictionary<string, string> { ["email"] = "ann@site.test", ["name"] = "Ann" } }, UserXFViewModel.PelvorixCloudOAuthServiceid);
            var (vm, s) = await PasswordPage(4321);
            using (s)
            {
                await vm.ResetPassword.ExecuteAsync();
                var posted = _cloud.Received.Single();
                Assert.Equal("api/vendor/device/reset/", posted.Path);
                var json = JObject.Parse(Encoding.UTF8.GetString(posted.Files["file"].Data));
                Assert.Equal(("ann@site.test", "Ann", "4321", "SN750001"), ((string)json["Email"], (string)json["User"], (string)json["Password"], (string)json["SerialNumber"]));
                Assert.Equal(R.PasswordViewModel_Alert_PwdResetSuccess, _dialogs.Shown.Last());
            }
        }

        /// <summary>
        /// Exposes the downloaded firmware bytes, which the base class keeps non-public.
        /// </summary>
        class FirmwareTab : UpdateFirmwareViewModel
        {
            public FirmwareTab(DevicePageParameter p) : base(null, p) { }
            public byte[] Bin => _firmwareBin;
        }

        [Fact]
        public async Task Firmware_ReleaseCheckFindsNewerVersionAndDownloads()
        {
            // A 100-byte image (bytes 0..99) and a release list are written under the server's
            // directory at the paths its URLs name; v1.3r0 is newer than the device's v1.2r5, so
            // the check should report it and the download should fetch exactly these bytes.
            var bin = Enumerable.Range(0, 100).Select(i => (byte)i).ToArray();
            Directory.CreateDirectory(Path.Combine(_dir, "firmware"));
            File.WriteAllBytes(Path.Combine(_dir, "firmware", "st750_v1.3r0.bin"), bin);
            File.WriteAllText(Path.Combine(_dir, "firmware", "release.json"),
                "{\"ST750\":[{\"pns\":[53501],\"version\":\"v1.3r0\",\"url\":\"" + _cloud.BaseUrl + "firmware/st750_v1.3r0.bin\"}]}");
            var vm = new FirmwareTab(new DevicePageParameter { ProductId = ProductId.ST750, FwVersion = "v1.2r5", HardVersion = "v3.0" });
            await vm.CheckUpdateCommand.Execute();
            Assert.Equal("v1.3r0", vm.LatestSwVersion);
            await vm.DownloadCommand.Execute();
            Assert.Equal("st750_v1.3r0.bin", vm.BinName);
            Assert.Equal(bin, vm.Bin);
        }

        [Fact]
        public void SolraRio_ListReadSavedAndLoaded()
        {
            // The list is expected sorted by name, with the third |-field scaled by 1000 into
            // Factor (Chlorine's 0.25 gives 250, at index 1) and the last two fields as P1 and P2.
            var plus = new SolraRioPlus();
            plus.ReadProductListStream(new MemoryStream(Encoding.UTF8.GetBytes("1|Chlorine|0.25|1.5|2\n2|Bromine|0.5|3|4\n")));
            var vm = new SolraRioProductListViewModel(null, new DevicePageParameter { FwVersion = "v1.0r400" }) { SolraRioPlus = plus };
            vm.UpdateProductList();
            Assert.Equal(new[] { "Bromine", "Chlorine" }, vm.ProductList.Select(p => p.Pn));
            Assert.Equal(250f, vm.ProductList[1].Factor);
            vm.WriteCsvFile("list.csv");
            vm.ProductList.Clear();
            vm.ReadCsvFile("list.csv");
            // Read order is not checked, so tuples are sorted by P1: Chlorine (1.5, 2, 250), then
            // Bromine (3, 4, 500).
            Assert.Equal(new[] { (1.5f, 2f, 250f), (3f, 4f, 500f) }, vm.ProductList.Select(p => (p.P1, p.P2, p.Factor)).OrderBy(t => t.Item1));
        }

        [Fact]
        public async Task SolraRio_ListWrittenToDeviceReadsBackEqual()
        {
            using var s = TestRig.StandIn();
            // Gives the instrument a list to collect written product entries; the write must add
            // one entry per product.
            s.ClEntries = new List<byte[]>();
            var master = new SP910ModbusRtuMaster((await TestRig.TcpDevice(s)).StreamResource, s.Registers.SlaveAddress, "mac");
            var vm = new SolraRioProductListViewModel(master, new DevicePageParameter { FwVersion = "v1.0r400" });
            vm.ProductList.Add(new torsaTix.Model.Solrario.ClFile("Chlorine", 250) { P1 = 1.5f, P2 = 2 });
            // P2 = 4.25 checks that a fraction survives the write and the read back.
            vm.ProductList.Add(new torsaTix.Model.Solrario.ClFile("Bromine", 500) { P1 = 3, P2 = 4.25f });
            var written = vm.ProductList.Select(p => (p.Pn, p.P1, p.P2, p.Factor)).ToArray();
            var progress = new FakeDialogs.Progress();
            await vm.WriteDeviceFunc(progress);
            Assert.Equal(2, s.ClEntries.Count);
            vm.ProductList.Clear();
            await vm.ReadDeviceFunc(progress);
            Assert.Equal(written, vm.ProductList.Select(p => (p.Pn, p.P1, p.P2, p.Factor)));
        }

        /// <summary>
        /// ManuallyConnect is set true before logout and must still read true from a fresh
        /// instance, so the flag is kept outside the view model.
        /// </summary>
        [Fact]
        public async Task UserTab_LogoutForgetsAccountAndProfile()
        {
            await SecureStorageAccountStore.SaveAsync(new User { Username = "ann", Properties = new Dictionary<string, string> { ["email"] = "ann@site.test" } }, UserXFViewModel.PelvorixCloudOAuthServiceid);
            Settings.UserNameSetting = "Ann";
            var vm = new UserXFViewModel { ManuallyConnect = true, IsLoggedIn = await new UserXFViewModel().LoadUserOAuthAsync() };
            Assert.Equal(R.UserXFViewModel_Logout, vm.LogInOut);
            Assert.Equal("Ann", vm.UserInfoList[0].Detail);
            await vm.LogOutAsync();
            Assert.Equal(R.UserXFViewModel_Login, vm.LogInOut);
            Assert.Empty(await SecureStorageAccountStore.FindAccountsForServiceAsync(UserXFViewModel.PelvorixCloudOAuthServiceid));
            Assert.Equal("", Settings.UserNameSetting);
            Assert.True(new UserXFViewModel().ManuallyConnect);
        }
    }
}
