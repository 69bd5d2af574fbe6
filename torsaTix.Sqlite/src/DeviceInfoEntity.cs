/*
 * Adds four length-limited text columns to the device row and pins the table name to the class
 * name.
 */
using SQLite;

namespace torsaTix.Sqlite
{
    [Preserve(AllMembers = true)]
    [Table(nameof(DeviceInfoEntity))]
    public class DeviceInfoEntity : DeviceEntity
    {
        [MaxLength(16)]
        public string DeviceName { get; set; }
        [MaxLength(16)]
        public string ProductName { get; set; }
        [MaxLength(256)]
        public string FactorName { get; set; }
        [MaxLength(256)]
        public string Location { get; set; }
    }
}
