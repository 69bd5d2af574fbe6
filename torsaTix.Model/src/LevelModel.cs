using System.Collections.Generic;

namespace torsaTix.Model
{
    // Level-sensor data of LevelModbusBleMaster and the level view models.

    /// <summary>One strapping-table row: height in inches and volume in US gallons.</summary>
    public class StrappingTableItem
    {
        public int ID { get; set; }
        public float Height { get; set; }
        public float Volume { get; set; }
    }

    public class StrappingTableSettings
    {
        public bool Enabled { get; set; }
        public ushort ItemNum { get; set; }
        public List<StrappingTableItem> Items { get; set; } = new List<StrappingTableItem>();
    }

    /// <summary>LSP100 tank settings: area in m2, max height in m, density in kg/m3.</summary>
    public class Lsp100Param
    {
        public float SectionalArea { get; set; }
        public float BucketMaxHeight { get; set; }
        public float Density { get; set; }
        public ushort LogPeriod { get; set; }
        public MetricUnit UnitFlag { get; set; }
    }

    public class LevelLogInfo
    {
        public int Count { get; set; }
        public short ItemLength { get; set; }
    }
}
