/*
 * Extends a probe reading with the remaining and used volumes passed to the constructor alongside
 * the id and reading.
 */
namespace torsaTix.Model
{
    public class LspReading : ProbeReading
    {
        public LspReading(ProductId id, float reading, float left, float used) : base(id, reading)
        {
            LeftVolumeM3 = left;
            UsedVolumeM3 = used;
        }

        public float LeftVolumeM3 { get; set; }
        public float UsedVolumeM3 { get; set; }
    }
}
