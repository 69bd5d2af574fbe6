/*
 * Device row that adds an extra legacy product id column.
 */
using SQLite;

namespace torsaTix.Sqlite
{
    [Preserve(AllMembers = true)]
    public class LegacySt500 : DeviceEntity
    {
        public uint LegacyProductId { get; set; }
    }
}
