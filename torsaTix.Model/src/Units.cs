/*
 * Converts level lengths and volumes between the stored inch and gallon values and the unit a
 * MetricUnit selects, and supplies the decimals and unit text used to show them.
 * MetricUnitExtension first folds each MetricUnit into a length, volume and density kind, and
 * every other method there works from that triple. Metrics holds the raw factors, ValueUnit
 * carries one length value with its unit, and NetworkEndian reads big-endian words from bytes.
 */
using System;

namespace torsaTix.Model
{
    // Level values are kept in inches, US gallons and
    // kg/m3; a MetricUnit says how they are shown (as LevelSettingViewModel describes: MM shows cm,
    // litres and g/cm3, MH2O shows m, litres and kg/m3, inHg the stored inches and gallons).
    public static class Metrics
    {
        public const float MmPerInch = 25.4f;
        public const float GallonsPerM3 = 264.172052f;

        public static float Mm2Inch(this float mm) => mm / MmPerInch;
        public static float Inch2Mm(this float inch) => inch * MmPerInch;
        public static float M3Gallon(this float m3) => m3 * GallonsPerM3;
        public static float GallonM3(this float gallon) => gallon / GallonsPerM3;
        /// <summary>
        /// E.g. 100 °C gives 100*9/5+32 = 212 °F.
        /// </summary>
        public static float C2F(this float celsius) => celsius * 9f / 5f + 32f;
        public static float FromGallons(this float gallons, MetricUnit u) => u.FromGallons(gallons);
        public static float FromInches(this float inches, MetricUnit u) => u.FromInches(inches);
    }

    public static class MetricUnitExtension
    {
        enum Length { Inch, Cm, M }
        enum Volume { Gallon, Litre }
        enum Density { LbGal, KgM3, GCm3 }

        /// <summary>
        /// Any member not listed falls to inch, gallon and lb/gal, so a MetricUnit added later
        /// shows imperial values until it is placed here.
        /// </summary>
        static (Length l, Volume v, Density d) Of(MetricUnit u)
        {
            switch (u)
            {
                case MetricUnit.MM:
                case MetricUnit.CentimeterLiter:
                case MetricUnit.InchFtGalM3:
                    return (Length.Cm, Volume.Litre, Density.GCm3);
                case MetricUnit.MH2O:
                case MetricUnit.MeterLiter:
                case MetricUnit.MillimeterLitterM3:
                case MetricUnit.M_CM:
                    return (Length.M, Volume.Litre, Density.KgM3);
                default: // InchGallon, Inch, INCHES, INCH, inHg, InchFtGallon, E_UNIT
                    return (Length.Inch, Volume.Gallon, Density.LbGal);
            }
        }

        public static float FromInches(this MetricUnit u, float inches)
        {
            switch (Of(u).l)
            {
                // E.g. 10 in gives 254 mm, which is 25.4 cm; the metre case gives 0.254.
                case Length.Cm: return Metrics.Inch2Mm(inches) / 10f;
                case Length.M: return Metrics.Inch2Mm(inches) / 1000f;
                default: return inches;
            }
        }

        public static float ToInches(this MetricUnit u, float value)
        {
            switch (Of(u).l)
            {
                // Inverse of FromInches: 25.4 cm gives 254 mm, which is 10 in.
                case Length.Cm: return Metrics.Mm2Inch(value * 10f);
                case Length.M: return Metrics.Mm2Inch(value * 1000f);
                default: return value;
            }
        }

        /// <summary>
        /// Decimals follow LengthDecimal, so 10 in prints "0.254" in a metre unit and "25.4" in
        /// centimetres.
        /// </summary>
        public static string FromInchesToString(this MetricUnit u, float inches)
            => u.FromInches(inches).ToString("F" + u.LengthDecimal());

        /// <summary>
        /// Litres are reached through cubic metres: 1 gal gives 1/264.172052 m3, about 3.785 L.
        /// </summary>
        public static float FromGallons(this MetricUnit u, float gallons)
            => Of(u).v == Volume.Litre ? Metrics.GallonM3(gallons) * 1000f : gallons;

        public static float ToGallons(this MetricUnit u, float value)
            => Of(u).v == Volume.Litre ? Metrics.M3Gallon(value / 1000f) : value;

        public static int LengthDecimal(this MetricUnit u) => Of(u).l == Length.M ? 3 : 1;
        public static int VolumeDecimal(this MetricUnit u) => 1;
        /// <summary>
        /// Density is never converted here; the kind only picks the decimals and the unit text.
        /// </summary>
        public static int DensityDecimal(this MetricUnit u) => Of(u).d == Density.KgM3 ? 1 : 3;

        public static string ToLengthUnit(this MetricUnit u)
        {
            switch (Of(u).l)
            {
                case Length.Cm: return "cm";
                case Length.M: return "m";
                default: return "in";
            }
        }

        public static string ToVolumeUnit(this MetricUnit u) => Of(u).v == Volume.Litre ? "L" : "gal";

        public static string ToDensityUnit(this MetricUnit u)
        {
            switch (Of(u).d)
            {
                case Density.KgM3: return "kg/m3";
                case Density.GCm3: return "g/cm3";
                default: return "lb/gal";
            }
        }
    }

    /// <summary>A reading with the unit it is shown in; ChangeLengthUnit converts it.</summary>
    public class ValueUnit
    {
        public ValueUnit() { }
        public ValueUnit(float value, MetricUnit unit) { Value = value; Unit = unit; }

        public float Value { get; set; }
        public MetricUnit Unit { get; set; } = MetricUnit.INCHES;

        public void ChangeLengthUnit(MetricUnit unit)
        {
            // Converts through inches using the old Unit, which is why Unit is assigned
            // afterwards: 25.4 in an MM unit gives 10 in, then 0.254 in MH2O.
            Value = unit.FromInches(Unit.ToInches(Value));
            Unit = unit;
        }
    }

    /// <summary>Big-endian (network order) reads from a byte array.</summary>
    public static class NetworkEndian
    {
        /// <summary>
        /// The first byte is the high one, so 0x12, 0x34 gives 0x1234; index+1 must lie inside the
        /// array.
        /// </summary>
        public static ushort ToUInt16(byte[] data, int index)
            => (ushort)((data[index] << 8) | data[index + 1]);

        /// <summary>
        /// Four bytes with the first pair high: 00 01 00 02 gives 0x00010002.
        /// </summary>
        public static uint ToUInt32(byte[] data, int index)
            => ((uint)ToUInt16(data, index) << 16) | ToUInt16(data, index + 2);
    }
}
