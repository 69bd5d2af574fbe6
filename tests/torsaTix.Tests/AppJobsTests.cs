using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using torsaTix.Core.Helpers;
using torsaTix.Modbus;
using torsaTix.Model;
using Xunit;

namespace torsaTix.Tests
{
    /// <summary>Language switch and product configs from Firmware/*.json (quick-start help is WPF only).</summary>
    [Collection("Mvx")]
    public class AppJobsTests
    {
        [Fact]
        public void Language_SwitchedCultureWithoutSatelliteFallsBackToNeutralTexts()
        {
            // The culture is saved and restored in finally, so a failed assert cannot leave later
            // tests on French.
            var old = CultureInfo.CurrentUICulture;
            CultureInfo.CurrentUICulture = new CultureInfo("fr-FR"); // what LanguageSwitch_Click sets
            try
            {
                // fr-FR has no satellite texts, so the neutral English text is expected; an
                // unknown key comes back unchanged.
                Assert.Equal("Start measure", CoreTranslateHelper.GetString("G_StartMeasure"));
                Assert.Equal("G_NoSuchKey", CoreTranslateHelper.GetString("G_NoSuchKey"));
                Assert.Equal("ST-500", ProductId.ST500.ToText());
            }
            finally { CultureInfo.CurrentUICulture = old; }
        }

        [Fact]
        public async Task ProductConfig_FirmwareJsonDrivesFloatCalibrationRegisters()
        {
            // a product config as a Firmware/*.json file holds it, stored by PN as MainView.OnLoaded does
            var pc = ProductConfig.FromJson("{ \"PN\": " + (uint)ProductId.ST500 + ", \"CalType\": \"float\", \"CalConcentrationReg\": 1025, \"CalCommandReg\": 1024 }");
            // The finally removes this entry again, so later tests see no config for the ST500.
            ProductConfig.ProductConfigs[(ProductId)pc.PN] = pc;
            using var s = TestRig.StandIn("slave=1\n1024-1026=0\n41002=0\n");
            var m = new ST500ModbusBleMaster(ProductId.ST500, (await TestRig.TcpDevice(s)).StreamResource, 1, "mac");
            try
            {
                await m.SlopCalibrateAsync(12.5f, "Low");
                Assert.Equal(12.5f, s.Registers.GetFloat(1025)); // CalType float: a float at the config's register, not the ST500's whole number
                Assert.Equal(3, s.Registers[1024]);
                s.Registers[1024] = 0;
                // Once the concentration write is refused, the command register must stay 0.
                pc.CalConcentrationReg = 1030; // not held: the write gets exception 2
                Assert.Equal(CalResult.Fail, (await m.SlopCalibrateAsync(12.5f, "Low")).CalResult);
                Assert.Equal(0, s.Registers[1024]);
            }
            finally { ProductConfig.ProductConfigs.Remove(ProductId.ST500); }
        }

        [Fact]
        public async Task St525_SlopeCalibrationWithUnreadableRatiosFails()
        {
            // With an empty bank the ST525's ratio registers cannot be read, and the slope
            // calibration is expected to report Fail rather than throw.
            using var s = TestRig.StandIn("slave=1\n");
            var m = new ST500ModbusBleMaster(ProductId.ST525, (await TestRig.TcpDevice(s)).StreamResource, 1, "mac");
            Assert.Equal(CalResult.Fail, (await m.SlopCalibrateAsync(10f, "Low")).CalResult);
        }

        [Fact]
        public void Calibration_CustomFluidFitOfPointsAroundZero()
        {
            // The five points lie exactly on y = x squared, so the constant and linear terms are 0
            // and the square term is 1; rounding to 9 places removes floating-point noise.
            var fit = new torsaTix.Core.Polyfit().Polynomial(5, new double[] { -2, -1, 0, 1, 2 }, new double[] { 4, 1, 0, 1, 4 }, 2); // as the RT1xx custom-fluid calibration fits
            Assert.Equal(new[] { 0d, 0, 1, 1 }, fit.Select(c => Math.Round(c, 9)));
        }
    }
}
