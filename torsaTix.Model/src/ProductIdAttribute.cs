using System;

namespace torsaTix.Model
{
    /// <summary>
    /// Measuring range, unit, display format and default bus address of a ProductId member.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ProductIdAttribute : Attribute
    {
        public float UpperRange { get; set; }
        public float LowerRange { get; set; }
        public string Unit { get; set; }
        public string FormatString { get; set; }
        /// <summary>Modbus address used when the member does not name one.</summary>
        public byte DefaultAddress { get; set; } = 1;
    }
}
