/*
 * A plain data holder pairing a product string with three floats, plus static fields holding 32
 * and 128 as name-length limits.
 */
namespace torsaTix.Model.Solrario
{
    /// <inheritdoc />
    /// <summary>
    ///     BrareLiaProduct
    /// </summary>
    public class BrareLiaProduct
    {
        public string Product { get; set; }

        public float Factor { get; set; }

        public float P1 { get; set; }

        public float P2 { get; set; }

        public static int ProductMaxLength = 32;
        public static int RawMaterialNameMaxLength = 128;
    }
}
