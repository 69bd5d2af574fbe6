/*
 * Gathers product-code constants into small static classes and enums, mostly typed as ProductId so
 * pages can compare them directly with a reading's ProductId. ModelCode is a plain uint, and
 * SubProductId and ProductIdValue are their own enums, so those need a cast before such a
 * comparison.
 */
namespace torsaTix.Model
{
    // Product-code constants named by the probe pages. A name that
    // carries a device code (AWnnnnn, _nnnnn) takes that code (its ProductId member where there is one);
    // the others take fresh values that collide with no ProductId member (91xxxx, ushort 6xxxx).
    public static class ProductIdCode
    {
        /// <summary>
        /// Members mapped to a named ProductId share its value, so either name compares equal to
        /// that product; the last four are raw codes cast to ProductId.
        /// </summary>
        public const ProductId AW50213 = ProductId.St600, AW50214 = ProductId.ST601, AW50219 = ProductId.ST604,
            AW50501 = ProductId.EM500, AW50664 = ProductId.ST565, AW50671 = ProductId.ST565TTA,
            AW52111 = ProductId.HM600, AW52112 = ProductId.HM610, AW52411 = ProductId.HM1500, AW52414 = ProductId.ST1730,
            AW52416 = ProductId.HM1500Ti, AW53201 = ProductId.ST730, AW53202 = ProductId.ST730B, AW53204 = ProductId.ST735,
            AW88888 = ProductId.ST500JUAN, AW50505 = (ProductId)50505, AW50626 = (ProductId)50626,
            AW53218 = (ProductId)53218, AW56377 = (ProductId)56377;
    }

    public static class DeviceModel
    {
        /// <summary>
        /// Fresh codes 910011 to 910022, one per model in declaration order.
        /// </summary>
        public const ProductId ST500HTPHSDI = (ProductId)910011, BX3502 = (ProductId)910012, BX3507 = (ProductId)910013,
            BX3520 = (ProductId)910014, BX3521 = (ProductId)910015, BX3524 = (ProductId)910016, BX3542Gauge = (ProductId)910017,
            BX3562 = (ProductId)910018, BX3570 = (ProductId)910019, BX3571 = (ProductId)910020, BX3580 = (ProductId)910021,
            Df3540 = (ProductId)910022;
    }

    public static class Pelvorix
    {
        /// <summary>
        /// Continues at 910031, and ModelCode below takes the next code, 910034, as a uint rather
        /// than a ProductId.
        /// </summary>
        public const ProductId ST588RHE11DM = (ProductId)910031, ST588RTD11DM = (ProductId)910032, ST618RTD11DM = (ProductId)910033;
    }

    public static class ModelCode
    {
        public const uint _ST588RHEPLUS10 = 910034;
    }

    /// <summary>
    /// Members take 0, 1 and 2 in declaration order.
    /// </summary>
    public enum CalibrationParam { High, HighRange, Pressure }

    public static class ProductIdEnum
    {
        public const ProductId ST60T_Bleach = ProductId.ST600T, ST60TA_Bleach = ProductId.ST604T, SCI710Conductivity = (ProductId)910041;
    }

    public enum SubProductId : uint { ST711GP731_53001 = 53001, ST711GP731_53002 = 53002, ST711GP731_53003 = 53003 }

    public static class ProductIds
    {
        /// <summary>
        /// The fluorometer shares ProductId.ST500, so only the turbidimeter has a code of its own
        /// to tell it apart.
        /// </summary>
        public const ProductId Hm1500 = ProductId.HM1500, ST500FluorometerDevice = ProductId.ST500, ST500TurbidimeterDevice = (ProductId)910061;
    }

    public static class ProductType
    {
        public const ProductId ST723 = ProductId.ST723;
    }

    /// <summary>
    /// ushort values 60001 to 60012 in declaration order, all within the ushort range.
    /// </summary>
    public enum ProductIdValue : ushort
    {
        HM5xxGen2 = 60001, J2 = 60002, Laster = 60003, MCERLaster = 60004, Nuion = 60005, NuionCl = 60006,
        NuionCopperTurbidity = 60007, NuionPlusCl = 60008, NuionPolymer = 60009, Polymer = 60010, PolymerCl = 60011, PolymerPlusCl = 60012
    }
}
