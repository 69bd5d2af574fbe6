/*
 * Extends a probe reading with corrosion current, pitting, pitting current and temperature as
 * plain settable values with no decoding.
 */
namespace torsaTix.Model
{
    public class CorrosionReading : ProbeReading
    {
        public CorrosionReading(ProductId id) : base(id)
        {
        }
        public float Corrosion_mA { get; set; }
        public float Pitting { get; set; }
        public float Pitting_mA { get; set; }
        public float Temperature { get; set; }
    }
}
