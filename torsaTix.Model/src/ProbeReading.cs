using System.Collections.Generic;

namespace torsaTix.Model
{
    /// <summary>
    /// One reading of a product: the main value, named extra values and the probe's work mode.
    /// </summary>
    public class ProbeReading
    {
        public ProbeReading(ProductId id)
        {
            ProductId = id;
        }

        public ProbeReading(ProductId id, float reading) : this(id)
        {
            Reading = reading;
        }

        public ProductId ProductId { get; set; }
        public float Reading { get; set; }
        public Dictionary<string, float> Data { get; } = new Dictionary<string, float>();
        public string SerialNumber { get; set; }
        public int WorkMode { get; set; }

        /// <summary>The reading in the product's format string, e.g. "12.35" for F2.</summary>
        public string GetFormatReading()
        {
            return Reading.ToString(ProductId.GetFormatString());
        }

        public virtual string ReadingWithUnit
        {
            get { return GetFormatReading() + " " + ProductId.GetUnit(); }
        }
    }
}
