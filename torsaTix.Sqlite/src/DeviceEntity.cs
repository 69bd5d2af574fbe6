/*
 * Base row shape for device tables: an auto-incremented key plus serial number and product id.
 */
using SQLite;

namespace torsaTix.Sqlite
{
    [Preserve(AllMembers = true)]
    public class DeviceEntity
    {
        [PrimaryKey]
        [AutoIncrement]
        public uint PrimaryKey { get; set; }
        [MaxLength(20)]
        public string SN { get; set; }
        public uint ProductId { get; set; }
    }
}
