// Stand-in for the RT1xx probe's history stream: once the export command is in register 43000 (3, or 24 for the
// four-record frames of firmware 128 on), a lone 0x61 (next) gets the next record as the probe sends it, a lone 0x78
// (again) the last one again, and "end\r\n" when none is left; 0x63 ends the stream.
using System.Collections.Generic;
using System.Text;

namespace InstrumentStandIn
{
    public sealed partial class ModbusSlaveStandIn
    {
        /// <summary>The history records, each as the probe sends it (FF AA … AA FF); null: the probe keeps no history.</summary>
        public List<byte[]> HistoryRecords;

        sealed partial class Session
        {
            int _historyAt = -1; // the record last sent

            bool HistoryRunning => _s.HistoryRecords != null && _bank.Holds(43000) && _bank[43000] is 3 or 24;

            int HistoryFrameLength() => HistoryRunning && _buf[0] is 0x61 or 0x78 or 0x63 ? 1 : 0;

            bool OnHistoryFrame(byte[] f)
            {
                if (f.Length != 1 || !HistoryRunning) return false;
                if (f[0] == 0x63)
                {
                    _bank[43000] = 0;
                    _historyAt = -1;
                    return true;
                }
                if (f[0] == 0x61 || _historyAt < 0) _historyAt++;
                var records = _s.HistoryRecords;
                Send(_historyAt < records.Count ? records[_historyAt] : Encoding.ASCII.GetBytes("end\r\n"));
                return true;
            }
        }
    }
}
