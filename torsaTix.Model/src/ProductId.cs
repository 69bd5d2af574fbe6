/*
 * Lists product codes as uint values and attaches per-product data through attributes. Each device
 * member has a Text value; many also have FullName or ReleaseNote values. Measuring devices add a
 * ProductId attribute giving a lower and upper range, a unit, a .NET numeric format string and,
 * for some, a default address. After the device codes come names that callers compare against;
 * most take their own value from the 900000s, and a few take a device's code or an existing
 * member. A static class then adds further names as C# extension properties, each returning an
 * existing member, so they add no enum values. Codes are not in numeric order and some values
 * carry two names, so a new entry has to be checked against the whole list.
 */
namespace torsaTix.Model
{
    /// <summary>
    /// Backed by uint rather than int so that codes above 2147483647, such as MA_BLE_2's
    /// 2228685970, fit. Cast to int, that value wraps to -2066281326, so anything that stores these
    /// codes as int has to cast back through uint to get the member again.
    /// </summary>
    public enum ProductId : uint
    {
        /// <summary>
        /// Zero is default(ProductId), so an unassigned field or array slot of this type reads as
        /// Error rather than as any device.
        /// </summary>
        Error = 0,

        /// <summary>
        /// Converting -1 to uint wraps to 4294967295, the largest uint, so no device code can lie
        /// above it. The unchecked is needed because a constant conversion of a negative number to
        /// uint does not compile otherwise.
        /// </summary>
        UNKNOWN = unchecked((uint)(-1)),     // (int)0xffFFffFF

        /// <summary>
        /// ProductId here names the attribute class; this enum cannot be an attribute. This is the
        /// most common block: 0 to 300 ppb with "F2", which formats 12.5 as 12.50 (the decimal
        /// separator follows the culture). It sets no DefaultAddress, unlike ST500 below.
        /// </summary>
        [ProductId(UpperRange = 300.0f, LowerRange = 0.0f, Unit = "ppb", FormatString = "F2"), Text("PID_CT_500")]
        [FullName("PID_CT_500_Fluorometer")]
        CT500 = 50662,

        /// <summary>
        /// Same range, unit and format as CT500; only the code (50663 against 50662) and the text
        /// values differ.
        /// </summary>
        [ProductId(UpperRange = 300.0f, LowerRange = 0.0f, Unit = "ppb", FormatString = "F2"), Text("PID_CT_500S")]
        [FullName("PID_CT_500S")]
        CT500S = 50663,

        /// <summary>
        /// ST500's code 50661 sits just below CT500's 50662, so codes are not kept in numeric
        /// order; check a new code against the whole list, not just its neighbours.
        /// </summary>
        [ProductId(UpperRange = 300.0f, LowerRange = 0.0f, Unit = "ppb", FormatString = "F2", DefaultAddress = 10), Text("PID_ST_500")]
        [FullName("PID_ST_500_Fluorometer")]
        ST500 = 50661,

        /// <summary>
        /// Shares Text and FullName with ST500, so a lookup by those strings cannot tell the two
        /// apart. Its range runs to 1000 ppb with "F0", which prints 987.6 as 988, and it declares
        /// no DefaultAddress.
        /// </summary>
        [ProductId(UpperRange = 1000.0f, LowerRange = 0.0f, Unit = "ppb", FormatString = "F0"), Text("PID_ST_500")]
        [FullName("PID_ST_500_Fluorometer")]
        ST500JUAN = 88888,

        /// <summary>
        /// Keeps the ST500 range and format but, like CT500, declares no DefaultAddress.
        /// </summary>
        [ProductId(UpperRange = 300.0f, LowerRange = 0.0f, Unit = "ppb", FormatString = "F2"), Text("PID_ST_510")]
        [FullName("PID_ST_510_Fluorometer")]
        ST510 = 50709,

        /// <summary>
        /// HM600 and ST500 both declare DefaultAddress 10, as do the chlorine probes with 0x0A, so
        /// a default address alone does not identify a product.
        /// </summary>
        [ProductId(UpperRange = 10.0f, LowerRange = 0.0f, Unit = "ppm", FormatString = "F1", DefaultAddress = 10), Text("PID_HM_600")]
        [FullName("PID_HM_600_DOMs_Sensor")]
        HM600 = 52111,

        [ProductId(UpperRange = 200.0f, LowerRange = 0.0f, Unit = "/m", FormatString = "F0", DefaultAddress = 31), Text("PID_HM_610")]
        [FullName("PID_HM_610_UVAS_Sensor")]
        HM610 = 52112,

        [ProductId(UpperRange = 300.0f, LowerRange = 0.0f, Unit = "ppb", FormatString = "F2"), Text("PID_HW_201")]
        [FullName("PID_HW_201_Sugar")]
        HW201 = 52217,

        /// <summary>
        /// ST525 and ST525SS both use "F1" but differ in range, 60 against 300 ppb; 59.94 prints as
        /// 59.9.
        /// </summary>
        [ProductId(UpperRange = 60.0f, LowerRange = 0.0f, Unit = "ppb", FormatString = "F1"), Text("PID_ST_525")]
        [FullName("PID_ST_525_Fluorescein")]
        ST525 = 50665,

        [ProductId(UpperRange = 300.0f, LowerRange = 0.0f, Unit = "ppb", FormatString = "F1"), Text("PID_ST_525SS")]
        [FullName("PID_ST_525SS_Fluorometer_for_Boiler_Water")]
        ST525SS = 50666,


        /// <summary>
        /// No ProductId attribute, so no range, unit, format or default address is declared for
        /// ST540. The same holds for ST760, for the members from UC50 through SP1900 other than
        /// HM520, and for the BTA, CloudTrac300, MA and PPP4 members.
        /// </summary>
        [Text("PID_ST_540")]
        [FullName("PID_ST_540_NDSA")]
        ST540 = 50667,


        /// <summary>
        /// HM1500 and HM1500Ti share range, unit, format and DefaultAddress 59; only their codes
        /// and text values differ.
        /// </summary>
        [ProductId(UpperRange = 500.0f, LowerRange = 0.0f, Unit = "ppb", FormatString = "F2", DefaultAddress = 59), Text("PID_HM_1500")]
        [FullName("PID_HM_1500_PAH")]
        HM1500 = 52411,

        [ProductId(UpperRange = 500.0f, LowerRange = 0.0f, Unit = "ppb", FormatString = "F2", DefaultAddress = 59), Text("PID_HM_1500Ti")]
        [FullName("PID_HM_1500Ti_PAH")]
        HM1500Ti = 52416,

        /// <summary>
        /// ST565 and ST565TTA share a Text value but not a range: 7.5 ppm against 10 ppm.
        /// </summary>
        [ProductId(UpperRange = 7.5f, LowerRange = 0.0f, Unit = "ppm", FormatString = "F1"), Text("PID_ST_565")]
        [FullName("PID_ST_565_Fluorometer_for_HST")]
        ST565 = 50664,

        /// <summary>
        /// The int literal 10 converts implicitly to the float property, giving the same 10.0f that
        /// the other members spell out.
        /// </summary>
        [ProductId(UpperRange = 10, LowerRange = 0.0f, Unit = "ppm", FormatString = "F1"), Text("PID_ST_565")]
        [FullName("PID_ST_565_Fluorometer_for_TTA")]
        ST565TTA = 50671,

        /// <summary>
        /// ST588, ST590 and ST590New all read 0 to 20 ppm with "F1". ST590 and ST590New also share
        /// Text and FullName, so only their codes, 50687 and 50690, separate them.
        /// </summary>
        [ProductId(UpperRange = 20.0f, LowerRange = 0.0f, Unit = "ppm", FormatString = "F1"), Text("PID_ST_588")]
        [FullName("PID_ST_588_fluorometer_of_fluorescent_polymer")]
        ST588 = 50692,

        [ProductId(UpperRange = 20.0f, LowerRange = 0.0f, Unit = "ppm", FormatString = "F1"), Text("PID_ST_590")]
        [FullName("PID_ST_590_fluorometer_of_fluorescent_polymer")]
        ST590 = 50687,

        [ProductId(UpperRange = 20.0f, LowerRange = 0.0f, Unit = "ppm", FormatString = "F1"), Text("PID_ST_590")]
        [FullName("PID_ST_590_fluorometer_of_fluorescent_polymer")]
        ST590New = 50690,

        /// <summary>
        /// St600 has a lowercase t; the ST600 further down is a separate member with value 900176,
        /// so the two names compare unequal.
        /// </summary>
        [ProductId(UpperRange = 16.0f, LowerRange = 0.0f, Unit = "%", FormatString = "F1"), Text("PID_ST_600")]
        [FullName("PID_ST_600_Bleach_16_")]
        St600 = 50213,

        /// <summary>
        /// ST601 spans 0 to 4000 ppm in "F0", while ST601T below spans 0 to 0.6 % in "F2". They
        /// share Text and FullName, so only the code and the attribute values separate them.
        /// </summary>
        [ProductId(UpperRange = 4000.0f, LowerRange = 0.0f, Unit = "ppm", FormatString = "F0"), Text("PID_ST_601")]
        [FullName("PID_ST_601_ClO2")]
        ST601 = 50214,

        [ProductId(UpperRange = 450.0f, LowerRange = 0.0f, Unit = "ppm", FormatString = "F0"), Text("PID_ST_602")]
        [FullName("PID_ST_602_Iodine")]
        ST602 = 50216,

        [ProductId(UpperRange = 2.0f, LowerRange = 0.0f, Unit = "%", FormatString = "F2"), Text("PID_ST_604_Bleach_2_")]
        [FullName("PID_ST_604_Bleach")]
        ST604 = 50219,

        /// <summary>
        /// The T members (50231 to 50233) reuse the text values of St600, ST601 and ST604 with
        /// ranges of their own; ST600T goes to 20 % where St600 stops at 16 %.
        /// </summary>
        [ProductId(UpperRange = 20.0f, LowerRange = 0.0f, Unit = "%", FormatString = "F1"), Text("PID_ST_600")]
        [FullName("PID_ST_600_Bleach_16_")]
        ST600T = 50231,

        [ProductId(UpperRange = 0.6f, LowerRange = 0.0f, Unit = "%", FormatString = "F2"), Text("PID_ST_601")]
        [FullName("PID_ST_601_ClO2")]
        ST601T = 50232,

        [ProductId(UpperRange = 2.0f, LowerRange = 0.0f, Unit = "%", FormatString = "F2"), Text("PID_ST_604_Bleach_2_")]
        [FullName("PID_ST_604_Bleach")]
        ST604T = 50233,

        /// <summary>
        /// The pH members declare 0 to 14, an empty Unit and "F2". DefaultAddress 0x0B is 11
        /// decimal and is shared by all five pH members, ST710 through ST1710.
        /// </summary>
        [ProductId(UpperRange = 14.0f, LowerRange = 0.0f, Unit = "", FormatString = "F2", DefaultAddress = 0x0B), Text("PID_ST_710")]
        [FullName("PID_ST_710_pH")]
        ST710 = 53001,

        /// <summary>
        /// The D variants set Text and FullName to plain model strings rather than the PID_ form
        /// used by their neighbours.
        /// </summary>
        [ProductId(UpperRange = 14.0f, LowerRange = 0.0f, Unit = "", FormatString = "F2", DefaultAddress = 0x0B), Text("ST-710D")]
        [FullName("ST-710D Inline pH Analyzer")]
        ST710D = 53007,

        [ProductId(UpperRange = 14.0f, LowerRange = 0.0f, Unit = "", FormatString = "F2", DefaultAddress = 0x0B), Text("PID_EC_310")]
        [FullName("PID_EC_310_pH")]
        EC310 = 53024,

        [ProductId(UpperRange = 14.0f, LowerRange = 0.0f, Unit = "", FormatString = "F2", DefaultAddress = 0x0B), Text("EC-310D")]
        [FullName("EC-310D Inline pH Analyzer")]
        EC310D = 53027,

        [ProductId(UpperRange = 14.0f, LowerRange = 0.0f, Unit = "", FormatString = "F2", DefaultAddress = 0x0B), Text("PID_ST_1710")]
        [FullName("PID_ST_1710_pH")]
        ST1710 = 52412,

        /// <summary>
        /// The four ORP members are the only ones with a negative LowerRange, -1500 to 1500 mV, so
        /// code that takes LowerRange as zero or more does not hold for them. Their DefaultAddress
        /// is 12.
        /// </summary>
        [ProductId(UpperRange = 1500.0f, LowerRange = -1500.0f, Unit = "mV", FormatString = "F0", DefaultAddress = 12), Text("PID_ST_711")]
        [FullName("PID_ST_711_ORP")]
        ST711 = 53002,

        [ProductId(UpperRange = 1500.0f, LowerRange = -1500.0f, Unit = "mV", FormatString = "F0", DefaultAddress = 12), Text("ST-711D")]
        [FullName("ST-711D Inline ORP Analyzer")]
        ST711D = 53008,

        [ProductId(UpperRange = 1500.0f, LowerRange = -1500.0f, Unit = "mV", FormatString = "F0", DefaultAddress = 12), Text("PID_EC_311")]
        [FullName("PID_EC_311_ORP")]
        EC311 = 53025,

        [ProductId(UpperRange = 1500.0f, LowerRange = -1500.0f, Unit = "mV", FormatString = "F0", DefaultAddress = 12), Text("EC-311D")]
        [FullName("EC-311D Inline ORP Analyzer")]
        EC311D = 53028,

        /// <summary>
        /// The pH+ORP members keep the pH range and format but use DefaultAddress 0x0D, 13 decimal,
        /// so they differ from the pH-only members there.
        /// </summary>
        [ProductId(UpperRange = 14.0f, LowerRange = 0.0f, Unit = "", FormatString = "F2", DefaultAddress = 0x0D), Text("PID_ST_712")]
        [FullName("PID_ST_712_pH_ORP")]
        ST712 = 53003,

        [ProductId(UpperRange = 14.0f, LowerRange = 0.0f, Unit = "", FormatString = "F2", DefaultAddress = 0x0D), Text("ST-712D")]
        [FullName("ST-712D Inline pH+ORP Analyzer")]
        ST712D = 53009,

        [ProductId(UpperRange = 14.0f, LowerRange = 0.0f, Unit = "", FormatString = "F2", DefaultAddress = 0x0D), Text("PID_EC_312")]
        [FullName("PID_EC_312_pH_ORP")]
        EC312 = 53026,

        [ProductId(UpperRange = 14.0f, LowerRange = 0.0f, Unit = "", FormatString = "F2", DefaultAddress = 0x0D), Text("EC-312D")]
        [FullName("EC-312D Inline pH+ORP Analyzer")]
        EC312D = 53029,

        /// <summary>
        /// The conductivity members use DefaultAddress 0x0E, 14 decimal. ST720, ST720D, EC320 and
        /// EC320D read 1 to 15000 uS/cm with "F0"; ST720D's code 53013 lies apart from ST720's
        /// 53101.
        /// </summary>
        [ProductId(UpperRange = 15000.0f, LowerRange = 1.0f, Unit = "uS/cm", FormatString = "F0", DefaultAddress = 0x0E), Text("PID_ST_720")]
        [FullName("PID_ST_720_Conductivity")]
        ST720 = 53101,

        [ProductId(UpperRange = 15000.0f, LowerRange = 1.0f, Unit = "uS/cm", FormatString = "F0", DefaultAddress = 0x0E), Text("ST-720D")]
        [FullName("ST-720D Conductivity Sensor")]
        ST720D = 53013,

        [ProductId(UpperRange = 15000.0f, LowerRange = 1.0f, Unit = "uS/cm", FormatString = "F0", DefaultAddress = 0x0E), Text("PID_EC_320")]
        [FullName("PID_EC_320_Conductivity")]
        EC320 = 53112,

        [ProductId(UpperRange = 15000.0f, LowerRange = 1.0f, Unit = "uS/cm", FormatString = "F0", DefaultAddress = 0x0E), Text("EC-320D")]
        [FullName("EC-320D Conductivity Sensor")]
        EC320D = 53113,

        /// <summary>
        /// ST723 and ST725 use "F3" with a floor of 0.001, so 12.3456 prints as 12.346 and 0.0005
        /// falls below LowerRange.
        /// </summary>
        [ProductId(UpperRange = 40000.0f, LowerRange = 0.001f, Unit = "uS/cm", FormatString = "F3", DefaultAddress = 0x0E), Text("PID_ST_723")]
        [FullName("PID_ST_723_Conductivity")]
        ST723 = 53106,

        [ProductId(UpperRange = 200.0f, LowerRange = 0.001f, Unit = "uS/cm", FormatString = "F3", DefaultAddress = 0x0E), Text("PID_ST_725")]
        [FullName("PID_ST_725_Conductivity")]
        ST725 = 53108,

        /// <summary>
        /// ST726 is the only conductivity member in mS/cm. Its 300 mS/cm ceiling is 300000 uS/cm,
        /// so its range can only be compared with the others after converting units.
        /// </summary>
        [ProductId(UpperRange = 300.0f, LowerRange = 0.01f, Unit = "mS/cm", FormatString = "F2", DefaultAddress = 0x0E), Text("PID_ST_726")]
        [FullName("PID_ST_726_Conductivity")]
        ST726 = 53114,

        /// <summary>
        /// 52413, beside ST1710 (52412) and ST1730 (52414); the boot menu groups it with ST720.
        /// </summary>
        [ProductId(UpperRange = 15000.0f, LowerRange = 1.0f, Unit = "uS/cm", FormatString = "F0", DefaultAddress = 0x0E), Text("PID_ST_1720")]
        [FullName("PID_ST_1720_Conductivity")]
        ST1720 = 52413,

        /// <summary>
        /// For turbidity, ST730 and ST1730 use DefaultAddress 0x0F (15), while ST735, LT737,
        /// LT737B, LT739 and LT739B use 0x10 (16); ST730B and ST731 declare none.
        /// </summary>
        [ProductId(UpperRange = 100.0f, LowerRange = 1.0f, Unit = "NTU", FormatString = "F1", DefaultAddress = 0x0F), Text("PID_ST_730")]
        [FullName("PID_ST_730_Turbidimeter_100_NTU")]
        ST730 = 53201,

        [ProductId(UpperRange = 200.0f, LowerRange = 1.0f, Unit = "NTU", FormatString = "F1", DefaultAddress = 0x0F), Text("PID_ST_1730")]
        [FullName("PID_ST_1730_Turbidimeter_100_NTU")]
        ST1730 = 52414,

        [ProductId(UpperRange = 1000.0f, LowerRange = 1.0f, Unit = "NTU", FormatString = "F0"), Text("PID_ST_730B")]
        [FullName("PID_ST_730B_Turbidimeter")]
        ST730B = 53202,

        [ProductId(UpperRange = 10.0f, LowerRange = 1.0f, Unit = "NTU", FormatString = "F2"), Text("PID_ST_731")]
        [FullName("PID_ST_731_Turbidimeter")]
        ST731 = 53206,

        [ProductId(UpperRange = 10000.0f, LowerRange = 1.0f, Unit = "NTU", FormatString = "F0", DefaultAddress = 0x10), Text("PID_ST_735")]
        [FullName("PID_ST_735_Turbidimeter_10000_NTU")]
        ST735 = 53204,

        /// <summary>
        /// LT736 and LT736B use DefaultAddress 0x49, 73 decimal, and "F3" over 0 to 1000 NTU, so
        /// 999.9999 prints as 1000.000.
        /// </summary>
        [ProductId(UpperRange = 1000.0f, LowerRange = 0.0f, Unit = "NTU", FormatString = "F3", DefaultAddress = 0x49), Text("PID_LT_736")]
        [FullName("PID_LT_736_Turbidimeter_1000_NTU")]
        LT736 = 53215,

        [ProductId(UpperRange = 1000.0f, LowerRange = 0.0f, Unit = "NTU", FormatString = "F3", DefaultAddress = 0x49), Text("PID_LT_736B")]
        [FullName("PID_LT_736B_Turbidimeter_1000_NTU")]
        LT736B = 53223,

        [ProductId(UpperRange = 5.0f, LowerRange = 0.0f, Unit = "NTU", FormatString = "F3", DefaultAddress = 0x10), Text("PID_LT_737")]
        [FullName("PID_LT_737_Turbidimeter_5_NTU")]
        LT737 = 53216,

        [ProductId(UpperRange = 5.0f, LowerRange = 0.0f, Unit = "NTU", FormatString = "F3", DefaultAddress = 0x10), Text("PID_LT_737B")]
        [FullName("PID_LT_737B_Turbidimeter_5_NTU")]
        LT737B = 53224,

        [ProductId(UpperRange = 40.0f, LowerRange = 0.0f, Unit = "NTU", FormatString = "F3", DefaultAddress = 0x10), Text("PID_LT_739")]
        [FullName("PID_LT_739_Turbidimeter_40_NTU")]
        LT739 = 53221,

        [ProductId(UpperRange = 40.0f, LowerRange = 0.0f, Unit = "NTU", FormatString = "F3", DefaultAddress = 0x10), Text("PID_LT_739B")]
        [FullName("PID_LT_739B_Turbidimeter_40_NTU")]
        LT739B = 53225,


        /// <summary>
        /// Reads 1.3 to 1.6 nD with "F5", so 1.33299 prints as 1.33299; its DefaultAddress 0x4D is
        /// 77 decimal.
        /// </summary>
        [ProductId(UpperRange = 1.6f, LowerRange = 1.3f, Unit = "nD", FormatString = "F5", DefaultAddress = 0x4D), Text("PID_RT_100")]
        [FullName("PID_Inline_Refractometer")]
        RT100 = 55105,

        /// <summary>
        /// DefaultAddress 0x40 is 64 decimal. ST750_xx further down takes this same value rather
        /// than a code of its own.
        /// </summary>
        [ProductId(UpperRange = 500.0f, LowerRange = 0.0f, Unit = "deg", FormatString = "F1", DefaultAddress = 0x40), Text("PID_ST_750")]
        [FullName("PID_ST_750_Chromaticity_Probe")]
        ST750 = 53501,

        [Text("PID_ST_760")]
        [FullName("PID_ST_760_Chlorine_F")]
        ST760 = 53601,

        /// <summary>
        /// The chlorine probes use 0x0A, which is 10 decimal, the same default as ST500 and HM600.
        /// </summary>
        [ProductId(UpperRange = 10.0f, LowerRange = 0.001f, Unit = "ppm", FormatString = "F3", DefaultAddress = 0x0A), Text("PID_ST_764")]
        [FullName("PID_ST_764_Free_Chlorine_Probe")]
        ST764 = 53604,

        [ProductId(UpperRange = 10.0f, LowerRange = 0.001f, Unit = "ppm", FormatString = "F3", DefaultAddress = 0x0A), Text("PID_ST_765")]
        [FullName("PID_ST_765_Free_Chlorine_Probe")]
        ST765 = 53605,

        [ProductId(UpperRange = 10.0f, LowerRange = 0.001f, Unit = "ppm", FormatString = "F3", DefaultAddress = 0x0A), Text("PID_ST_765SS")]
        [FullName("PID_ST_765SS_Free_Chlorine_Probe")]
        ST765SS = 53607,

        /// <summary>
        /// The dissolved-oxygen members all use DefaultAddress 0x01. ST772 through ST773 read 1 to
        /// 20 ppm in "F2", while ST774 and ST776 switch to ppb with ceilings of 8000 and 2000 in
        /// "F1".
        /// </summary>
        [ProductId(UpperRange = 20.0f, LowerRange = 1.0f, Unit = "ppm", FormatString = "F2", DefaultAddress = 0x01), Text("PID_ST_772")]
        [FullName("PID_ST_772_Ddissolved_Oxgen_Probe")]
        ST772 = 53703,

        [ProductId(UpperRange = 20.0f, LowerRange = 1.0f, Unit = "ppm", FormatString = "F2", DefaultAddress = 0x01), Text("PID_ST_772T")]
        [FullName("PID_ST_772T_Ddissolved_Oxgen_Probe")]
        ST772T = 53719,

        [ProductId(UpperRange = 20.0f, LowerRange = 1.0f, Unit = "ppm", FormatString = "F2", DefaultAddress = 0x01), Text("PID_ST_772P")]
        [FullName("PID_ST_772P_Ddissolved_Oxgen_Probe")]
        ST772P = 53720,

        [ProductId(UpperRange = 20.0f, LowerRange = 1.0f, Unit = "ppm", FormatString = "F2", DefaultAddress = 0x01), Text("PID_ST_772TP")]
        [FullName("PID_ST_772TP_Ddissolved_Oxgen_Probe")]
        ST772TP = 53721,

        [ProductId(UpperRange = 20.0f, LowerRange = 1.0f, Unit = "ppm", FormatString = "F2", DefaultAddress = 0x01), Text("PID_ST_773")]
        [FullName("PID_ST_773_Ddissolved_Oxgen_Probe")]
        ST773 = 53709,

        [ProductId(UpperRange = 8000.0f, LowerRange = 0.1f, Unit = "ppb", FormatString = "F1", DefaultAddress = 0x01), Text("PID_ST_774")]
        [FullName("PID_ST_774_Ddissolved_Oxgen_Probe")]
        ST774 = 53715,

        [ProductId(UpperRange = 2000.0f, LowerRange = 0.1f, Unit = "ppb", FormatString = "F1", DefaultAddress = 0x01), Text("PID_ST_776")]
        [FullName("PID_ST_776_Ddissolved_Oxgen_Probe")]
        ST776 = 53717,



        /// <summary>
        /// EM500, HM500 and HM510 declare a range and format but no DefaultAddress.
        /// </summary>
        [ProductId(UpperRange = 1000.0f, LowerRange = 0.0f, Unit = "ppb", FormatString = "F0"), Text("PID_EM_500")]
        [FullName("PID_EM_500_Chlorophyll_a")]
        EM500 = 50501,

        [ProductId(UpperRange = 10.0f, LowerRange = 0.0f, Unit = "ppm", FormatString = "F2"), Text("PID_HM_500")]
        [FullName("PID_HM_500_OIW")]
        HM500 = 52101,

        [ProductId(UpperRange = 1000.0f, LowerRange = 0.0f, Unit = "ppm", FormatString = "F0"), Text("PID_HM_510")]
        [FullName("PID_HM_510_OIW")]
        HM510 = 52102,



        [Text("UC-50")]
        [FullName("UC-50")]
        UC50 = 43007,

        /// <summary>
        /// SP200, SP201, SP202 and SP210 carry ReleaseNote and Text but no FullName.
        /// </summary>
        [ReleaseNote("SP-200"), Text("SP-200")]
        SP200 = 50802,

        [ReleaseNote("SP-201"), Text("SP-201")]
        SP201 = 50803,

        [ReleaseNote("SP-202"), Text("SP-202")]
        SP202 = 50804,

        [Text("SP-200")]
        [FullName("SP-200")]
        SP203 = 50805,

        [ReleaseNote("SP-210"), Text("SP-210")]
        SP210 = 50801,


        [Text("SP-308")]
        [FullName("SP-308")]
        SP308 = 60000,


        /// <summary>
        /// ReleaseNote values repeat far more than codes do; SP350 and SP350CT both carry
        /// PID_SP_350.
        /// </summary>
        [ReleaseNote("PID_SP_350"), Text("SP-350")]
        [FullName("SP-350 Fluorometer")]
        SP350 = 50206,

        [Text("SP-350P")]
        [FullName("SP-350P Fluorescent Polymer")]
        SP350P = 50228,

        [Text("SP-350N")]
        [FullName("SP-350N Fluorescent Polymer")]
        SP350N = 50234,

        [ReleaseNote("PID_SP_350"), Text("SP-350CT")]
        [FullName("SP-350CT Fluorometer")]
        SP350CT = 50212,

        [ReleaseNote("PID_SP_350_Alage"), Text("SP-350 Alage Fluorometer")]
        SP350Alage = 50215,

        [Text("SP-352 Fluorometer")]
        SP352 = 50222,

        [Text("SP-360")]
        [FullName("SP-360 Dual Fluorometer")]
        SP360 = 50207,

        [ReleaseNote("PID_SP_380"), Text("SP-380")]
        [FullName("SP-380 Dual Fluorometer")]
        SP380 = 50208,

        [ReleaseNote("PID_SP_380P"), Text("SP-380P")]
        [FullName("SP-380P Dual Fluorometer")]
        SP380P = 50402,

        [Text("SP-355")]
        [FullName("SP-355 Dual Fluorometer")]
        SP355 = 50223,

        [Text("SP-395")]
        [FullName("SP-395 Dual Fluorometer")]
        SP395 = 50209,

        [Text("SP-395T")]
        [FullName("SP-395 Dual Fluorometer")]
        SP395T = 50221,

        [Text("SP-395N")]
        [FullName("SP-395 Dual Fluorometer")]
        SP395N = 50226,

        [Text("SP-400 CA")]
        [FullName("SP-400 Dual Meter")]
        SP400CA = 50201,

        [Text("SP-400")]
        [FullName("SP-400 Dual Meter")]
        SP400 = 50211,

        [Text("EM-400")]
        [FullName("EM-400 Chlorophyl-a Analyzer")]
        EM400 = 50508,

        [Text("EM-401")]
        [FullName("EM-401 Algae Analyzer")]
        EM401 = 50509,

        [ReleaseNote("SP-5050"), Text("SP-505")]
        SP505 = 50355,

        /// <summary>
        /// HM520 is the only member between UC50 and SP1900 with a ProductId attribute: 0 to 100
        /// ppm in "F1".
        /// </summary>
        [ProductId(UpperRange = 100.0f, LowerRange = 0.0f, Unit = "ppm", FormatString = "F1"), Text("PID_HM_520")]
        [FullName("PID_HM_520_OIW")]
        HM520 = 52106,


        [ReleaseNote("PID_SP_600"), Text("PID_SP_600")]
        SP600 = 50353,

        /// <summary>
        /// SP700 and the four members after it share both ReleaseNote and Text, so only the code
        /// separates these five.
        /// </summary>
        [ReleaseNote("PID_SP_700"), Text("PID_SP_700")]
        SP700 = 50301,

        [ReleaseNote("PID_SP_700"), Text("PID_SP_700")]
        SP700PriviTro = 50304,

        [ReleaseNote("PID_SP_700"), Text("PID_SP_700")]
        SP700CREST = 50307,

        [ReleaseNote("PID_SP_700"), Text("PID_SP_700")]
        SP700DRASANIX = 50308,

        [ReleaseNote("PID_SP_700"), Text("PID_SP_700")]
        SP700US = 50311,

        [ReleaseNote("PID_SP_700CT"), Text("PID_SP_700_CT")]
        SP700CT = 50306,

        [ReleaseNote("PID_SP_700B"), Text("PID_SP_700B")]
        SP700B = 50302,

        [ReleaseNote("PID_SP_700B"), Text("PID_SP_700B_PriviTro")]
        SP700BPriviTro = 50305,

        [ReleaseNote("PID_SP_700B"), Text("PID_SP_700B")]
        [FullName("PID_SP_700B_US_Water")]
        SP700BUS = 50313,

        [ReleaseNote("PID_SP_700_pH_Orp"), Text("PID_SP_700_pH_Orp")]
        SP700pHOrpModule = 50303,

        /// <summary>
        /// Every SP710 variant shares the ReleaseNote value PID_SP_710, but each of the seven has
        /// its own Text.
        /// </summary>
        [ReleaseNote("PID_SP_710"), Text("PID_SP_710")]
        SP710 = 50352,

        [ReleaseNote("PID_SP_710"), Text("PID_SP_710_US")]
        SP710US = 50317,

        [ReleaseNote("PID_SP_710"), Text("PID_SP_710_PriviTro")]
        SP710CA = 50320,

        [ReleaseNote("PID_SP_710"), Text("PID_SP_710B")]
        SP710B = 50316,

        [ReleaseNote("PID_SP_710"), Text("PID_SP_710B_US")]
        SP710BUS = 50318,

        [ReleaseNote("PID_SP_710"), Text("PID_SP_710B_PriviTro")]
        SP710BCA = 50321,

        [ReleaseNote("PID_SP_710"), Text("PID_SP_710P")]
        SP710P = 50358,

        [ReleaseNote("SP-710PP"), Text("SP-710PP")]
        SP710PP = 50403,

        [ReleaseNote("PID_HM_1700"), Text("PID_HM_1700_PAH_Turb_pH")]
        HM1700 = 50322,

        [ReleaseNote("PID_SP_710_pH_Orp"), Text("PID_SP_710_pH_Orp")]
        SP710pHOrpModule = 50315,

        [ReleaseNote("PID_SP_710_US_pH_Orp"), Text("PID_SP_710_pH_Orp")]
        SP710pHOrpModuleUS = 50319,

        [ReleaseNote("PID_SP_700_pH_Orp_CREST"), Text("PID_SP_700_pH_Orp")]
        SP700pHOrpModuleCREST = 50309,

        [ReleaseNote("PID_SP_700_pH_Orp_US"), Text("PID_SP_700_pH_Orp")]
        SP700pHOrpModuleUS = 50312,

        /// <summary>
        /// All SP910 variants share ReleaseNote PID_SP_910. Five of them also share the Text value
        /// PID_SP_910, and the two CT variants share theirs.
        /// </summary>
        [ReleaseNote("PID_SP_910"), Text("PID_SP_910")]
        SP910 = 50603,

        [ReleaseNote("PID_SP_910"), Text("PID_SP_910")]
        SP910B = 50608,

        [ReleaseNote("PID_SP_910"), Text("PID_SP_910_CT_")]
        SP910CT = 50613,

        [ReleaseNote("PID_SP_910"), Text("PID_SP_910_CT_")]
        SP910BCT = 50614,

        [ReleaseNote("PID_SP_910"), Text("PID_SP_910")]
        SP910DRASANIX = 50615,

        [ReleaseNote("PID_SP_910"), Text("PID_SP_910")]
        SP910CREST = 50618,

        [ReleaseNote("PID_SP_910"), Text("PID_SP_910")]
        SP910US = 50619,


        /// <summary>
        /// SP910OIL takes its ReleaseNote and Text from the HM_900 values, not the SP_910 ones its
        /// neighbours use.
        /// </summary>
        [ReleaseNote("PID_HM_900"), Text("PID_HM___900")]
        SP910OIL = 52201,


        [ReleaseNote("PID_DR_1300_FL"), Text("PID_DR_1300_FL")]
        [FullName("PID_DR_1300_FL")]
        DR1300_FL = 50633,


        [ReleaseNote("PID_EX_EM"), Text("PID_EX_EM")]
        EXEM = 65518,


        [ReleaseNote("PID_SP_800"), Text("PID_SP_800")]
        SP800 = 50610,

        [ReleaseNote("PID_SP_1900"), Text("PID_SP_1900")]
        SP1900 = 50631,

        /// <summary>
        /// LS202_0 declares Unit "in" with a ceiling of 100, while the other LS202 members declare
        /// "inches" with 160, so a comparison of Unit strings treats them as different.
        /// </summary>
        [ProductId(UpperRange = 100.0f, LowerRange = 0.0f, Unit = "in", FormatString = "F2"), Text("PID_LS_202")]
        [FullName("PID_Ultrasonic_Level_Sensor")]
        LS202_0 = 54001,

        [ProductId(UpperRange = 160.0f, LowerRange = 0.0f, Unit = "inches", FormatString = "F2"), Text("PID_LS_202")]
        [FullName("PID_Ultrasonic_Level_Sensor")]
        LS202 = 54002,

        [ProductId(UpperRange = 160.0f, LowerRange = 0.0f, Unit = "inches", FormatString = "F2"), Text("PID_LS_202")]
        [FullName("PID_Ultrasonic_Level_Sensor")]
        LS202D = 54007,

        [ProductId(UpperRange = 160.0f, LowerRange = 0.0f, Unit = "inches", FormatString = "F2"), Text("PID_LS_200")]
        [FullName("PID_Ultrasonic_Level_Sensor")]
        LS200 = 54011,

        /// <summary>
        /// The submersible LSP members all read 0 to 393 inches in "F2". Their FullName values
        /// repeat by material, so FullName groups them rather than naming one.
        /// </summary>
        [ProductId(UpperRange = 393.0f, LowerRange = 0.0f, Unit = "inches", FormatString = "F2"), Text("PID_LSP_100")]
        [FullName("PID_Submersible_Level_Sensor__316SS_")]
        LSP100 = 54005,

        [ProductId(UpperRange = 393.0f, LowerRange = 0.0f, Unit = "inches", FormatString = "F2"), Text("PID_LSP_101")]
        [FullName("PID_Submersible_Level_Sensor__316SS_")]
        LSP101 = 54012,

        [ProductId(UpperRange = 393.0f, LowerRange = 0.0f, Unit = "inches", FormatString = "F2"), Text("PID_LSP_201")]
        [FullName("PID_Submersible_Level_Sensor__316SS_")]
        LSP201 = 54013,

        [ProductId(UpperRange = 393.0f, LowerRange = 0.0f, Unit = "inches", FormatString = "F2"), Text("PID_LSP_200")]
        [FullName("PID_Submersible_Level_Sensor__PVC_")]
        LSP200 = 54009,

        [ProductId(UpperRange = 393.0f, LowerRange = 0.0f, Unit = "inches", FormatString = "F2"), Text("PID_LSP_300")]
        [FullName("PID_Submersible_Level_Sensor__PVDF_")]
        LSP300 = 54010,

        [ProductId(UpperRange = 393.0f, LowerRange = 0.0f, Unit = "inches", FormatString = "F2"), Text("PID_LSP_301")]
        [FullName("PID_Submersible_Level_Sensor__PVDF_")]
        LSP301 = 54014,

        /// <summary>
        /// BTA100 and BTA400C share a FullName value, so only Text and code tell them apart.
        /// </summary>
        [Text("PID_BTA_100")]
        [FullName("PID_Bluetooth_to_4_20mA_Transmitter")]
        BTA100 = 50729,

        [Text("PID_BTA_400")]
        [FullName("PID_Bluetooth_to_485_Transmitter")]
        BTA400 = 50734,

        [Text("PID_BTA_400C")]
        [FullName("PID_Bluetooth_to_4_20mA_Transmitter")]
        BTA400C = 50751,

        [Text("PID_BTA_X00")]
        [FullName("PID_Becon_to_485")]
        BTAX00 = 54006,

        [Text("PID_CloudTrac_300_with_Polymer_Analyzer")]
        CloudTrac300 = 41003,

        /// <summary>
        /// The corrosion members read 0 to 10 mil/Year in "F3". CR300 and CR300_Old share Text and
        /// FullName, so only the code, 51007 against 50677, separates them.
        /// </summary>
        [ProductId(UpperRange = 10.0f, LowerRange = 0.0f, Unit = "mil/Year", FormatString = "F3"), Text("PID_CR_200")]
        [FullName("PID_Corrosion_Rate_Sensor")]
        CR200 = 51006,

        [ProductId(UpperRange = 10.0f, LowerRange = 0.0f, Unit = "mil/Year", FormatString = "F3"), Text("PID_CR_300")]
        [FullName("PID_Corrosion_Rate_Sensor")]
        CR300 = 51007,

        [ProductId(UpperRange = 10.0f, LowerRange = 0.0f, Unit = "mil/Year", FormatString = "F3"), Text("PID_CR_301")]
        [FullName("PID_High_Temperature_Corrosion_Rate_Sensor")]
        CR301 = 51021,

        [ProductId(UpperRange = 10.0f, LowerRange = 0.0f, Unit = "mil/Year", FormatString = "F3"), Text("PID_CR_300")]
        [FullName("PID_Corrosion_Rate_Sensor")]
        CR300_Old = 50677,

        [Text("PID_MA_WB")]
        [FullName("PID_Bluetooth_Adapter")]
        MA_WB = 50678,

        /// <summary>
        /// These three consecutive codes, 2228685970 to 2228685972, are the ones that exceed
        /// int.MaxValue.
        /// </summary>
        [Text("PID_MA_BLE_2")]
        [FullName("PID_Power_Pack_2")]
        MA_BLE_2 = 2228685970,

        [Text("PID_MA_485DB")]
        [FullName("PID_Bluetooth_Adapter")]
        MA_485DB = 2228685971,

        [Text("PID_PPP4")]
        [FullName("PID_Powe_Pack_Pro_4")]
        PPP4 = 2228685972,

        // Members the callers name. A name that the code shows to be a member above is in
        // ProductIdNames below; one the code gives a code takes it; the others (names whose codes
        // the code doesn't give) take their own value from 900001 up so that none collides with a device code.
        Unknown = UNKNOWN, // the name callers compare ToProductId's "not found" result with
        /// <summary>
        /// Written in hex; 0x10101010 is 269488144 decimal, outside both the device codes and the
        /// 900000s block.
        /// </summary>
        PuReagent_0x10101010 = 0x10101010,
        /// <summary>
        /// 54164 matches no device member above, so SEN_54164 compares unequal to every device.
        /// </summary>
        SEN_54164 = 54164,
        AST530 = 100_000_010, // ModbusRtuDevice gives this code the ST588 master its page case casts to
        /// <summary>
        /// The block starts at 900002 and skips some numbers, such as 900021 and 900062 to 900064,
        /// but uses each value only once. A new name should take an unused value, for example
        /// 900232, so that ToString and comparisons stay unambiguous.
        /// </summary>
        BTA100Age = 900002,
        BTA100_Old = 900003,
        CT915 = 900004,
        Corrosion500PlusCap = 900005,
        DBS = 900006,
        DISPLAY_PROBE = 900007,
        DOST200 = 900008,
        DissolvedOxygen = 900009,
        EM440 = 900010,
        FryCenter = 900011,
        HD740DO = 900012,
        HD741DO = 900013,
        HIQ_UNIGO_RTD = 900014,
        HM020 = 900015,
        HM060 = 900016,
        HM081 = 900017,
        HM120 = 900018,
        HM120T = 900019,
        HM150 = 900020,
        HM160 = 900022,
        HM610Ex = 900023,
        HM650N = 900024,
        HM730 = 900025,
        HM850N = 900026,
        HM920 = 900027,
        HRLS100_C2B = 900028,
        HRLS100_C3B = 900029,
        HS100_KA_02_746 = 900030,
        HS100_KA_18649 = 900031,
        HW400 = 900032,
        HipHopPro4 = 900033,
        Hydrogennal_Temperature_Boot = 900034,
        ID_ST720 = 900035,
        ID_ST720_C = 900036,
        ID_ST720_D = 900037,
        ID_ST720_P = 900038,
        ID_STD720_C = 900039,
        ID_STD723_C = 900040,
        ID_STD762 = 900041,
        ID_STD762_C = 900042,
        /// <summary>
        /// Invalid is an ordinary member with value 900043. It is neither Error nor Unknown, so a
        /// check for either of those does not catch it.
        /// </summary>
        Invalid = 900043,
        IspHORPModel = 900044,
        K1 = 900045,
        LS100 = 900046,
        LSLevel = 900047,
        LSLevelRechargeable = 900048,
        LSP = 900049,
        LSR801 = 900050,
        LSR801L = 900051,
        LT600_Application_5 = 900052,
        LT600_HYGENAL_BOOT = 900053,
        LT600_Water_POD = 900054,
        LT632 = 900055,
        LT635 = 900056,
        LT635B = 900057,
        LT635_IGT_Water_4_20mA = 900058,
        LT635_IGT_Water_GC = 900059,
        LT736_HART = 900060,
        LT736_HART2 = 900061,
        LevelSensor205 = 900065,
        LspDL200 = 900066,
        LspDL300 = 900067,
        M618_22_344 = 900068,
        M623_SP363_02_193 = 900069,
        M723_18649_JFT = 900070,
        M723_SP376 = 900071,
        M723_SP421_broilerMaster = 900072,
        M723_SP430_002_225 = 900073,
        M723_SP430_002_546 = 900074,
        M723_SP470_22144 = 900075,
        MSLP_SP7203 = 900076,
        MaBleBox_100 = 900077,
        MaBleBox_101 = 900078,
        MaBleBox_500 = 900079,
        MaBleBox_500103 = 900080,
        MaBleBox_500105 = 900081,
        MaBleBox_500_AJ8A0 = 900082,
        MaBleBox_500_AJ8A1 = 900083,
        MaBleBox_501 = 900084,
        MaBleBox_502 = 900085,
        MaBleBox_520 = 900086,
        ModbusRtu = 900087,
        OEMSET = 900088,
        PATIENT_TEMP_RTD = 900089,
        PATIENT_TEMP_THERMISTOR = 900090,
        PRODUCT_LT635_CR = 900091,
        PTSA10 = 900092,
        PTSA20 = 900093,
        /// <summary>
        /// PowerPackPro4_S has its own value, 900103, while the name PowerPackPro4 in
        /// ProductIdNames returns PPP4, so the two compare unequal.
        /// </summary>
        PowerPackPro4_S = 900103,
        ProbeCR = 900104,
        ProbePower = 900105,
        Probe_ST765_CL = 900106,
        RT100_CoolGuage = 900107,
        RT200 = 900108,
        RT50 = 900109,
        RT50_SHORTPN = 900110,
        RT5x_Smart_AC_DC_Amplifier_Boot = 900111,
        SLS100_C2A = 900116,
        SLS100_C3A = 900117,
        SP350B = 900118,
        SP350E = 900119,
        SP350F = 900120,
        SP350RO = 900121,
        SP350S = 900122,
        SP355F = 900123,
        SP355N = 900124,
        SP380B = 900125,
        SP380PP = 900126,
        SP380SD = 900127,
        SP382 = 900128,
        SP382SD = 900129,
        SP395XP = 900130,
        SP396 = 900132,
        SP470 = 900133,
        SP500 = 900134,
        SP503 = 900135,
        SP_204MA = 900136,
        ST100_RELEASE_1_BOOT = 900137,
        ST100_Temperature = 900138,
        ST100_Temperature_GC = 900139,
        ST200 = 900140,
        ST423211 = 900141,
        ST423222 = 900142,
        ST500QUARAREL = 900143,
        ST500RO = 900144,
        ST500ROTi = 900145,
        ST500_LDO_SIM = 900147,
        ST522211 = 900148,
        ST525HR = 900149,
        ST525SSHR = 900150,
        ST525_MF = 900151,
        ST525_MG = 900152,
        ST525_NA = 900153,
        ST525_ND = 900154,
        ST525_NE = 900155,
        ST525_NF = 900156,
        ST525_NG = 900157,
        ST525_NH = 900158,
        ST525_NI = 900159,
        ST525_NJ = 900160,
        ST531 = 900161,
        ST532 = 900162,
        ST540SS = 900163,
        ST540_1XX_TAP = 900164,
        ST540_Glass_Product = 900165,
        ST560T = 900166,
        ST565T = 900167,
        ST570TS = 900168,
        ST580_Beverage_Pan_Cartridge = 900169,
        ST580_Fish_Box = 900170,
        ST580_TAP_Water_4_20mA = 900171,
        ST580_pH_Buffer_Line_5 = 900172,
        ST590_ST500xx = 900173,
        ST5x0_Sensing_Smart = 900174,
        ST5x0_Sensing_Smart_IGT = 900175,
        /// <summary>
        /// 900176, not St600's 50213; the two names differ only in case and name different members.
        /// </summary>
        ST600 = 900176,
        ST600_Application_1 = 900177,
        ST600_Application_2 = 900178,
        ST600_Application_3 = 900179,
        ST600_Application_4 = 900180,
        ST600_Hydrogennal_CIP_Boot = 900181,
        ST600_Water_POD = 900182,
        ST700 = 900183,
        ST701P = 900184,
        ST710_Smart_Boot = 900185,
        ST720_Smart_Sanitary = 900187,
        ST722 = 900188,
        ST723_03001 = 900189,
        ST723_12411 = 900190,
        ST724 = 900191,
        ST725HT = 900192,
        ST725_HART = 900193,
        ST725_HT_HART = 900194,
        ST725_params = 900195,
        ST728 = 900196,
        ST730SS = 900198,
        ST730SS_T = 900199,
        ST731_XCL = 900200,
        ST731_XDI = 900201,
        ST731_XDO = 900202,
        ST731_XPH_FDA = 900203,
        ST731_XPH_P = 900204,
        ST731_XPH_W = 900205,
        /// <summary>
        /// Because ST750_xx and ST750 share a value, ToString on that value may return either name,
        /// and a switch cannot list both as separate case labels.
        /// </summary>
        ST750_xx = ST750, // the probe page names the ST750 so
        ST765SSBr = 900207,
        ST765SSCLO = 900208,
        /// <summary>
        /// 58444 lies outside the 900000s block but matches no device member above, so ST765SSDCL
        /// still compares unequal to every device code.
        /// </summary>
        ST765SSDCL = 58444, // ST76xCalibration compares the product with 58444 for it
        ST765SSO3 = 900210,
        ST765SSSO3 = 900211,
        ST770 = 900212,
        ST770_Bio = 900213,
        ST770_Cat_5 = 900214,
        ST770_Cat_5_N = 900215,
        ST770_Quick_Connect = 900216,
        ST770_Quick_Connect_BL = 900217,
        ST770_Quick_Connect_GR = 900218,
        ST772pDO = 900219,
        Seabird_Inductive_Conductivity = 900220,
        SolraRio = 900221,
        Sp285DS = 900222,
        Sp285PH = 900223,
        Sp400PVB = 900224,
        Sp4XXADS = 900225,
        Sp4XXDS = 900226,
        TA625 = 900227,
        TT300_Level = 900228,
        ThermometeRouter = 900229,
        ULTRA_THERM_2 = 900230,
    }

    // Names the callers give to a member above: the name carries its code, or it stands beside the
    // member in the same branch. Not enum members, so a value's ToString and attributes stay the member's.
    public static class ProductIdNames
    {
        /// <summary>
        /// A C# extension block on the enum type: each property is a static member that callers
        /// reach as ProductId.Name, evaluated on each access, and it always returns an existing
        /// member.
        /// </summary>
        extension(ProductId)
        {
            // These properties are not constants, so they cannot be switch case labels or
            // attribute arguments. Enum.Parse and Enum.GetNames do not know them, and
            // ProductId.HM1500_HART.ToString() gives "HM1500".
            public static ProductId HM1500_HART => ProductId.HM1500; // beside HM1500 in the probe page
            // Three names map to LT737, so ProductId.LT737_Boot == ProductId.LT737_HART is true;
            // once a value is read, the name used to get it is lost.
            public static ProductId LT737_Boot => ProductId.LT737; // beside LT737 in the probe page
            public static ProductId LT737_HART => ProductId.LT737;
            public static ProductId LT737_HART2 => ProductId.LT737;
            public static ProductId Pelvorix51007 => ProductId.CR300; // the Pelvorix and SCT names carry their code
            public static ProductId Pelvorix52412 => ProductId.ST1710;
            public static ProductId Pelvorix52413 => ProductId.ST1720;
            public static ProductId Pelvorix53001 => ProductId.ST710;
            public static ProductId Pelvorix53002 => ProductId.ST711;
            public static ProductId Pelvorix53003 => ProductId.ST712;
            public static ProductId Pelvorix53101 => ProductId.ST720;
            public static ProductId Pelvorix53106 => ProductId.ST723;
            public static ProductId PowerPackPro4 => ProductId.PPP4; // PID_Powe_Pack_Pro_4
            // In the SCT names the last group of digits matches the target's code (53002 for
            // ST711); the ST720 or ST725 part does not pick the result.
            public static ProductId SCT_ST720_53002 => ProductId.ST711;
            public static ProductId SCT_ST720_53003 => ProductId.ST712;
            public static ProductId SCT_ST720_53101 => ProductId.ST720;
            public static ProductId SCT_ST725_53114 => ProductId.ST726;
            public static ProductId SP395_TsaProductId => ProductId.SP395; // the SP4xx item gives it to the name "SP395"
            public static ProductId ST500_HART => ProductId.ST735; // its page opens St735CalibrationViewModel
            public static ProductId ST712GP731_53002 => ProductId.ST711; // carries its code
            public static ProductId ST730S => ProductId.ST730; // beside ST730 in ST500Calibration
        }
    }
}
