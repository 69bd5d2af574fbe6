using torsaTix.Model;
using torsaTix.Model.SubFuncCode;
using Xunit;

namespace torsaTix.Tests
{
    public class ModelUnitsTests
    {
        [Fact]
        public void LevelReading_InInches_IsShownInChosenUnitAndBack()
        {
            var v = new ValueUnit(100f, MetricUnit.Inch);
            v.ChangeLengthUnit(MetricUnit.MM);
            Assert.Equal(254f, v.Value, 3);
            Assert.Equal("cm", v.Unit.ToLengthUnit());
            v.ChangeLengthUnit(MetricUnit.MH2O);
            Assert.Equal(2.54f, v.Value, 4);
            v.ChangeLengthUnit(MetricUnit.inHg);
            Assert.Equal(100f, v.Value, 3);
            Assert.Equal("378.5", MetricUnit.MM.FromGallons(100f).ToString("F" + MetricUnit.MM.VolumeDecimal()));
            Assert.Equal(100f, MetricUnit.InchGallon.FromGallons(100f));
        }

        [Fact]
        public void DatalogTypes_006SwitchesOn_AreTheTypesTheLogRecordsCarry()
        {
            Assert.Equal(LogRecordType.PtsaMeasure, (LogRecordType)LogSP710PtsaMeasure.Type);
            Assert.Equal(LogRecordType.GET_PTSA_MEASURE, (LogRecordType)LogSP710PtsaMeasure.Type);
            Assert.Equal(LogRecordType.PhOrpMeasure, (LogRecordType)LogSP710pHORPMeasure.Type);
            Assert.Equal(LogRecordType.ColorMeasure, (LogRecordType)LogSP710ColorMeasure.Type);
            Assert.Equal(LogRecordType.CondTempMeasure, (LogRecordType)LogSP710CondTempMeasure.Type);
            Assert.NotEqual(LogRecordType.PROBEINFO0_1, LogRecordType.PROBEINFO0_2);
        }

        [Fact]
        public void MaBle2Para_ReadsSettingsAndWritesParityFromItsText()
        {
            var regs = new ushort[] { 0xC200, 0x0001, 8, 1, 1, 9600, 0, 7, 2, 2 };
            var p = new MaBle2Para();
            p.Parse(regs);
            Assert.Equal(115200u, p.USART1_BaudRate);
            Assert.Equal("Odd", p.sUSART1_Parity);
            Assert.Equal("Even", p.sUSART3_Parity);
            p.sUSART1_Parity = "Even";
            var back = p.ConvertToReg(p);
            Assert.Equal(new ushort[] { 0xC200, 0x0001, 8, 1, 2, 9600, 0, 7, 2, 2 }, back);
        }
    }
}
