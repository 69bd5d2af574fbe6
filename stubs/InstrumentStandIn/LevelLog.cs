// Stand-in for two instrument behaviours the level/corrosion pages reach: the level or corrosion sensor's log memory
// (FC 0x47 sub-functions 24 info, 25 read records, 26 clear; counts and offsets big-endian, records as stored) and
// the PowerPack Pro 4 box's own 3-byte command frames (0xFE, cmd, 0xFF-cmd; the reply echoes them and adds data).
using System;
using System.Collections.Generic;

namespace InstrumentStandIn
{
    public sealed partial class ModbusSlaveStandIn
    {
        /// <summary>DataLog: log records, oldest first, each LogItemLength bytes; null: the instrument has no such log.</summary>
        public List<byte[]> DataLog;
        public int LogItemLength = 32;
        /// <summary>PowerPack slots: product id and Modbus address of up to 4 probes (id 0: empty); null: not a box.</summary>
        public (uint Id, byte Address)[] Ppp4Slots;
        public byte Ppp4Progress = 100;

        sealed partial class Session
        {
            const byte LogInfo = 24, LogRead = 25, LogClear = 26;
            private partial int ExtFrameLength();
            private partial bool OnExtFrame(byte[] f);

            private partial int ExtFrameLength()
            {
                if (_s.Ppp4Slots != null && _buf[0] == 0xFE) return 3;
                if (_s.DataLog == null || _buf.Count < 4 || _buf[1] != SfcUpgrade || _buf[2] != 0) return 0;
                return _buf[3] switch { LogInfo => 10, LogRead => 14, LogClear => 6, _ => 0 };
            }

            private partial bool OnExtFrame(byte[] f)
            {
                if (_s.Ppp4Slots != null && f.Length == 3 && f[0] == 0xFE)
                {
                    if (f[2] != (byte)(0xFF - f[1])) return true;
                    var r = new List<byte>(f);
                    switch (f[1])
                    {
                        case 1: r.Add(_s.Ppp4Progress >= 100 ? (byte)1 : (byte)2); break;
                        case 2: r.Add((byte)Array.FindAll(_s.Ppp4Slots, x => x.Id != 0).Length); break;
                        case 4:
                            for (int i = 0; i < 4; i++)
                            {
                                var slot = i < _s.Ppp4Slots.Length ? _s.Ppp4Slots[i] : default;
                                r.AddRange(BitConverter.GetBytes(slot.Id));
                                r.Add(slot.Address);
                            }
                            break;
                        case 5: r.Add(_s.Ppp4Progress); break;
                    }
                    Send(r.ToArray());
                    return true;
                }
                if (_s.DataLog == null || f[1] != SfcUpgrade || f[2] != 0 || f[3] < LogInfo || f[3] > LogClear || !CrcOk(f)) return false;
                var body = new List<byte> { _bank.SlaveAddress, f[1], f[2], f[3] };
                lock (_s.DataLog)
                    switch (f[3])
                    {
                        case LogInfo:
                            body.AddRange(BigEndian(_s.DataLog.Count));
                            body.Add((byte)(_s.LogItemLength >> 8)); body.Add((byte)_s.LogItemLength);
                            body.AddRange(new byte[8]);
                            break;
                        case LogRead: // offset 1 is the newest record; count records run forward in time from there
                            int offset = f[4] << 24 | f[5] << 16 | f[6] << 8 | f[7], count = f[8] << 24 | f[9] << 16 | f[10] << 8 | f[11];
                            int first = _s.DataLog.Count - offset;
                            if (first < 0 || count < 1 || first + count > _s.DataLog.Count) { Send(Exception(f, 2)); return true; }
                            body.Add(0);
                            for (int i = first; i < first + count; i++) body.AddRange(_s.DataLog[i]);
                            break;
                        default:
                            _s.DataLog.Clear();
                            body.Add(0);
                            break;
                    }
                Send(Frame(body.ToArray()));
                return true;
            }

            static byte[] BigEndian(int v) => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };
        }
    }
}
