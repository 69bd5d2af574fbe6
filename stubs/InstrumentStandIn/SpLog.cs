// Stand-in for the SP photometers' log-file memory (FC 0x47 sub-functions 0x11 info, 0x12 file names, 0x13 record
// count of a file, 0x14 read bytes of a file, 0x15 clear all, 0x16 delete one, 0x18 end of transfer): each file as
// stored, a 20-byte header then 64-byte records; counts, indexes and offsets big-endian, names fixed-width, zero-padded.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace InstrumentStandIn
{
    public class SpLogFile
    {
        public const int HeaderSize = 20, RecordSize = 64;
        public string Name;
        public byte[] Data;
        public SpLogFile(string name, params byte[][] records) { Name = name; Data = new byte[HeaderSize].Concat(records.SelectMany(r => r)).ToArray(); }
        public int Count => (Data.Length - HeaderSize) / RecordSize;
    }

    public sealed partial class ModbusSlaveStandIn
    {
        /// <summary>SP log files in the device's order; null: the instrument has no log files.</summary>
        public List<SpLogFile> SpLogFiles;
        public int SpLogNameLength = 16;

        sealed partial class Session
        {
            const byte SpInfo = 0x11, SpNames = 0x12, SpCount = 0x13, SpRead = 0x14, SpClear = 0x15, SpDelete = 0x16, SpEnd = 0x18;
            static readonly byte[] SpCodes = { SpInfo, SpNames, SpCount, SpRead, SpClear, SpDelete, SpEnd };

            int SpFrameLength()
            {
                if (_s.SpLogFiles == null || _buf.Count < 4 || _buf[1] != SfcUpgrade || _buf[2] != 0) return 0;
                switch (_buf[3])
                {
                    case SpInfo: case SpNames: case SpClear: return 10;
                    case SpRead: return 16;
                    case SpEnd: return 6;
                    case SpCount: return _buf.Count < 6 ? -1 : 9 + (_buf[4] << 8 | _buf[5]);
                    case SpDelete: int z = _buf.IndexOf(0, 4); return z < 0 ? -1 : z + 3;
                    default: return 0;
                }
            }

            bool OnSpFrame(byte[] f)
            {
                if (_s.SpLogFiles == null || f.Length < 6 || f[1] != SfcUpgrade || f[2] != 0 || Array.IndexOf(SpCodes, f[3]) < 0 || !CrcOk(f)) return false;
                var files = _s.SpLogFiles;
                var body = new List<byte> { _bank.SlaveAddress, f[1], f[2], f[3] };
                int Int(int at, int n) { int v = 0; for (int k = 0; k < n; k++) v = v << 8 | f[at + k]; return v; }
                SpLogFile Named(string name) => files.FirstOrDefault(x => x.Name == name.TrimEnd('\0'));
                lock (files)
                    switch (f[3])
                    {
                        case SpInfo:
                            body.AddRange(new[] { (byte)(files.Count >> 8), (byte)files.Count, (byte)(_s.SpLogNameLength >> 8), (byte)_s.SpLogNameLength });
                            break;
                        case SpNames:
                            int from = Int(4, 2), n = Int(6, 2);
                            if (from + n > files.Count) { Send(Exception(f, 2)); return true; }
                            foreach (var file in files.GetRange(from, n))
                            {
                                var name = new byte[_s.SpLogNameLength];
                                Encoding.UTF8.GetBytes(file.Name).CopyTo(name, 0);
                                body.AddRange(name);
                            }
                            break;
                        case SpCount:
                            var counted = Named(Encoding.UTF8.GetString(f, 6, Int(4, 2)));
                            if (counted == null) { Send(Exception(f, 2)); return true; }
                            body.Add((byte)(counted.Count >> 8)); body.Add((byte)counted.Count);
                            break;
                        case SpRead: // status 0, 0, then size bytes of file index from offset
                            int index = Int(4, 2), offset = Int(6, 4), size = Int(10, 4);
                            if (index >= files.Count || offset + size > files[index].Data.Length) { Send(Exception(f, 2)); return true; }
                            body.Add(0); body.Add(0);
                            body.AddRange(new ArraySegment<byte>(files[index].Data, offset, size));
                            break;
                        case SpClear:
                            files.Clear();
                            break;
                        case SpDelete:
                            var deleted = Named(Encoding.UTF8.GetString(f, 4, f.Length - 7));
                            if (deleted == null) { Send(Exception(f, 2)); return true; }
                            files.Remove(deleted);
                            break;
                    }
                Send(Frame(body.ToArray()));
                return true;
            }
        }
    }
}
