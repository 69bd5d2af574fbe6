// Stand-in for the SolraRio controller's product (CL) file (FC 0x48 sub-functions 0x0401 count, 0x0402 read entry,
// 0x0403 begin write, 0x0404 write entry, 0x0405 end write): entries kept as written, 28 bytes each; count and index
// big-endian; replies carry an error-code byte (0: done). A write session replaces the file when it ends.
using System;
using System.Collections.Generic;

namespace InstrumentStandIn
{
    public sealed partial class ModbusSlaveStandIn
    {
        /// <summary>CL file entries in device order; null: the instrument has no CL file.</summary>
        public List<byte[]> ClEntries;
        public const int ClEntryLength = 28;

        sealed partial class Session
        {
            const byte ClFc = 0x48;
            List<byte[]> _clPending;

            int ClFrameLength()
            {
                if (_s.ClEntries == null || _buf.Count < 4 || _buf[1] != ClFc || _buf[2] != 4) return 0;
                return _buf[3] switch { 1 or 3 or 5 => 6, 2 => 10, 4 => 6 + ClEntryLength, _ => 0 };
            }

            bool OnClFrame(byte[] f)
            {
                if (_s.ClEntries == null || f.Length < 6 || f[1] != ClFc || f[2] != 4 || f[3] < 1 || f[3] > 5 || !CrcOk(f)) return false;
                var body = new List<byte> { _bank.SlaveAddress, f[1], f[2], f[3], 0 };
                var file = _s.ClEntries;
                lock (file)
                    switch (f[3])
                    {
                        case 1: body.AddRange(BigEndian(file.Count)); break;
                        case 2:
                            int i = f[4] << 24 | f[5] << 16 | f[6] << 8 | f[7];
                            if (i < 0 || i >= file.Count) { Send(Exception(f, 2)); return true; }
                            body.AddRange(file[i]);
                            break;
                        case 3: _clPending = new List<byte[]>(); break;
                        case 4:
                            if (_clPending == null) body[4] = 1;
                            else _clPending.Add(f.AsSpan(4, ClEntryLength).ToArray());
                            break;
                        default:
                            if (_clPending == null) { body[4] = 1; break; }
                            file.Clear();
                            file.AddRange(_clPending);
                            _clPending = null;
                            break;
                    }
                Send(Frame(body.ToArray()));
                return true;
            }
        }
    }
}
