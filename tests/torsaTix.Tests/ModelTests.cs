/*
 * Unit tests check how SystemParam decodes a block of registers, how the ProductId extensions read
 * names, units, ranges and defaults, and how the datalog firmware check compares versions; no
 * device or connection is involved.
 */
using torsaTix.Model;
using Xunit;

namespace torsaTix.Tests
{
    public class ModelTests
    {
        /// <summary>
        /// Packs the text two characters per register with the first character in the low byte; an
        /// odd length leaves the last high byte at zero, so "HW2.0" takes three registers and the
        /// last holds only '0'.
        /// </summary>
        static void Put(ushort[] regs, int start, string text)
        {
            for (int i = 0; i < text.Length; i += 2)
                regs[start + i / 2] = (ushort)((i + 1 < text.Length ? text[i + 1] << 8 : 0) | text[i]);
        }

        [Fact]
        public void SystemParam_ParsesProductSerialAndVersions()
        {
            var regs = new ushort[46];
            // The product code is split low word first; 50661 fits in 16 bits, so the high
            // register is 0.
            regs[4] = 50661 & 0xFFFF; regs[5] = 50661 >> 16;
            // The serial, hardware and software texts start eight registers apart, which leaves
            // room for up to 16 characters each.
            Put(regs, 14, "A1234567");
            Put(regs, 22, "HW2.0");
            Put(regs, 30, "v1.4.0r245");
            var p = new SystemParam();
            p.Parse(regs, 46);
            Assert.Equal(ProductId.ST500, p.ProductId);
            Assert.Equal("SN: A1234567", p.Serial);
            Assert.Equal("HW2.0", p.HardVersion);
            Assert.Equal("v1.4.0r245", p.SoftVersion);
            Assert.False(p.IsOEMDevice());
            Assert.Equal(0u, p.Passweord);
        }

        [Fact]
        public void SystemParam_MapsLegacySt71xLayout()
        {
            var regs = new ushort[10];
            regs[4] = 0x02; // legacy ORP type code
            regs[5] = 0x0001; regs[6] = 0x0002; regs[7] = 2; regs[8] = 5;
            var p = new SystemParam();
            // LegacyST71xCount makes Parse use the older ST71x layout: the serial is 0x0001 +
            // 0x0002 × 65536 = 131073, and the version is regs[7], then "r", then regs[8].
            p.Parse(regs, SystemParam.LegacyST71xCount);
            Assert.Equal(ProductId.ST711, p.ProductId);
            Assert.Equal("SN: 131073", p.Serial);
            Assert.Equal("2r5", p.SoftVersion);
        }

        [Fact]
        public void ProductId_TextUnitAndRangeComeFromAttributesAndResources()
        {
            Assert.Equal("ST-500", ProductId.ST500.ToText());
            Assert.Equal("ST-500 Fluorometer", ProductId.ST500.GetFullName());
            Assert.Equal(ProductId.ST500, "ST-500 Fluorometer".ToProductId());
            Assert.Equal("ppb", ProductId.ST500.GetUnit());
            Assert.Equal(300f, ProductId.ST500.GetUpperRange());
            Assert.Equal("F2", ProductId.ST500.GetFormatString());
            Assert.Equal(10, ProductId.ST500.GetDefaultAddress());
            Assert.Equal(1, ProductId.ST510.GetDefaultAddress()); // no DefaultAddress named: the Modbus default
            Assert.Equal(-1500f, ProductId.ST711.GetLowerRange());
            Assert.Equal(("ST-720", "ST-1720"), (53101u.ToProductId().ToText(), 52413u.ToProductId().ToText()));
            // ST-540 carries no ProductId attribute: the extension's fallbacks apply.
            Assert.Equal("F0", ProductId.ST540.GetFormatString());
            Assert.Equal(float.MaxValue, ProductId.ST540.GetUpperRange());
            var reading = new ST7xxReading(ProductId.ST712) { Reading = 7.123f, ReadingOrp = 250.4f };
            // The pH is shown to two decimals and the ORP rounded to whole millivolts, joined as
            // the expected string shows.
            Assert.Equal("7.12  + 250 mV", reading.ReadingWithUnit);
        }

        [Fact]
        public void DatalogReadable_DependsOnFirmwareVersion()
        {
            Assert.False(ProductId.SP700B.AppBootableDatalogReadable("v1.4.0r244"));
            Assert.True(ProductId.SP700B.AppBootableDatalogReadable("v1.4.0r245"));
            // "v1.10" passes because its minor part, 10, is compared as a number and is above 4;
            // "v1.3.9r999" fails despite its high revision because its minor part is lower.
            Assert.True(ProductId.SP700B.AppBootableDatalogReadable("v1.10"));
            Assert.False(ProductId.SP700B.AppBootableDatalogReadable("v1.3.9r999"));
        }
    }
}
