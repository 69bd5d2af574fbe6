/*
 * Checks that the SP400 and SP710 setting pages write a chosen unit to the instrument's registers
 * and read it back. Connect gives each test the instrument, the scanned item and a page parameter.
 * Each test then sets a value, runs the page's set method, checks the register, clears the
 * selection and reloads through StartTab.
 */
using System.Reactive.Linq;
using System.Threading.Tasks;
using InstrumentStandIn;
using torsaTix.Core;
using torsaTix.Core.ViewModels;
using torsaTix.Core.ViewModels.SP7X9X4X;
using torsaTix.Model;
using Xunit;

namespace torsaTix.Tests
{
    /// <summary>
    /// Tests in one xUnit collection run one at a time, so these never overlap with other "Mvx"
    /// tests that also call CoreHost.Start.
    /// </summary>
    [Collection("Mvx")]
    public class SpTests
    {
        /// <summary>Starts the app, scans the Wi-Fi instrument reporting <paramref name="id"/> as the device list does and returns its item and a page parameter.</summary>
        internal static async Task<(ModbusSlaveStandIn, DeviceItemViewModel, DevicePageParameter)> Connect(ProductId id, string extra = "", FakeDialogs dialogs = null)
        {
            CoreHost.Start(dialogs);
            var s = CoreHost.Instrument(id, extra);
            var scan = new DeviceScanViewModel { IsUsingWifi = true };
            // Devices[0] on the next line depends on this assert, because a failed connect adds no
            // item to the list.
            Assert.True(((RtuDeviceConnectResult)await scan.StartScanCommand.Execute("SP")).Connected);
            var item = (DeviceItemViewModel)scan.Devices[0];
            return (s, item, new DevicePageParameter { ProductId = item.ProductId, ModbusAddress = 1, HardVersion = item.HardVersion });
        }

        [Fact]
        public async Task Sp400_TemperatureUnitWrittenAndReadBack()
        {
            // The preset 43078=1 is expected to show as TempUnitList[0], and choosing
            // TempUnitList[1] must write 2.
            var (s, item, p) = await Connect(ProductId.SP400, "43078=1");
            using var _ = s;
            var setting = new SP400SettingViewModel(item.ModbusRtuDevice, p);
            await setting.StartTab();
            Assert.Equal(setting.TempUnitList[0], setting.SelectedTempString);
            setting.SelectedTempString = setting.TempUnitList[1];
            await setting.SetTemperatureUnitTaskCore(null);
            Assert.Equal(2, s.Registers[43078]);
            // Clearing the selection first means the last assert passes only if StartTab reads the
            // register back rather than keeping the old choice.
            setting.SelectedTempString = null;
            await setting.StartTab();
            Assert.Equal(setting.TempUnitList[1], setting.SelectedTempString);
        }

        [Fact]
        public async Task Sp710_ConductivityUnitWrittenAndReadBack()
        {
            // The preset 44026=2 shows as ConductivityUnitList[1] and choosing entry 0 writes 1.
            // The float 0.5 at 44027 must survive the unit write unchanged.
            var (s, item, p) = await Connect(ProductId.SP710, "43023-43032=0\n45010=1\n44026=2\n44027=f32:0.5");
            using var _ = s;
            Assert.IsType<Sp7X9XItemViewModel>(item);
            var setting = new SP700SettingViewModel(item.ModbusRtuDevice, p);
            await setting.StartTab();
            Assert.Equal((setting.ConductivityUnitList[1], 0.5f), (setting.SelectedConductivityString, setting.TdsFactor));
            setting.SelectedConductivityString = setting.ConductivityUnitList[0];
            await setting.SetCondUnitTaskCore(null);
            Assert.Equal((1, 0.5f), (s.Registers[44026], s.Registers.GetFloat(44027)));
            setting.SelectedConductivityString = null;
            await setting.StartTab();
            Assert.Equal(setting.ConductivityUnitList[0], setting.SelectedConductivityString);
        }
    }
}
