/*
 * Holds one logged measurement row; the first constructor fills placeholder values, and the second
 * copies another row's values under a new index.
 */
namespace torsaTix.PC.ViewModels
{
    public class LSP100MeasureDataLog
    {
        public uint Index { get; set; }
        public string Time { get; set; }
        public float Level { get; set; }
        public float Battery { get; set; }

        public LSP100MeasureDataLog(uint index)
        {
            // The ushort cast keeps only the low 16 bits, so an index of 70000 is stored as 4464.
            Index = (ushort)index;
            Time = "0000.00.00";
            Level = -1f;
            Battery = -1f;
        }

        public LSP100MeasureDataLog(uint index, LSP100MeasureDataLog log)
             : this(index)
        {
            Index = index;
            Time = log.Time;
            Level = log.Level;
            Battery = log.Battery;
        }
    }
}
