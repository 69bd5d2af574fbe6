// Stand-in for the field instrument itself (a host the tool talks to, not rebuilt here): a Modbus RTU slave reached
// over Wi-Fi (a loopback TCP port, as TcpModbusRtuDevice/TcpSocket reach it) or over a USB-RS485 line (a serial pty,
// as torsaTix.Rn4020 SerialModbusRtuDevice reaches it). It answers FC 3/6/16 and the vendor sub-function frames from its
// RegisterBank and the request, replies with an exception frame for what it doesn't hold, and in bootloader mode
// receives a YModem transfer (CRC-16/XMODEM, 128/1024-byte blocks) and keeps the file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace InstrumentStandIn
{
    public class ReceivedFile
    {
        public string Name;
        public int Size;
        public byte[] Data;
    }

    public sealed partial class ModbusSlaveStandIn : IDisposable
    {
        public RegisterBank Registers { get; }
        /// <summary>When set, requests are read and dropped: nothing is answered.</summary>
        public volatile bool Silent;
        /// <summary>Silence (ms) after which an incomplete or unknown frame is judged.</summary>
        public int GapMs = 200;
        public Action<string> Log;

        readonly List<ReceivedFile> _files = new List<ReceivedFile>();
        readonly List<IDisposable> _open = new List<IDisposable>();
        volatile bool _disposed;

        public ModbusSlaveStandIn(RegisterBank bank) { Registers = bank; }

        public IReadOnlyList<ReceivedFile> ReceivedFiles { get { lock (_files) return _files.ToArray(); } }

        internal void AddFile(ReceivedFile f) { lock (_files) _files.Add(f); }

        /// <summary>Listens on 127.0.0.1:port (0 picks a free port); returns the port.</summary>
        public int ListenTcp(int port)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Track(new Disposer(listener.Stop));
            Start(() =>
            {
                while (!_disposed)
                {
                    Socket s;
                    try { s = listener.AcceptSocket(); } catch { return; }
                    s.NoDelay = true;
                    Track(s);
                    var session = new Session(this, b => s.Send(b));
                    Start(() =>
                    {
                        var buf = new byte[4096];
                        try
                        {
                            while (!_disposed)
                            {
                                if (!s.Poll(GapMs * 1000, SelectMode.SelectRead)) { session.OnGap(); continue; }
                                int n = s.Receive(buf);
                                if (n == 0) break;
                                session.OnBytes(buf, n);
                            }
                        }
                        catch (Exception e) when (e is SocketException || e is ObjectDisposedException) { }
                        s.Close();
                    });
                }
            });
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        /// <summary>Opens a serial device (e.g. one end of a socat pty pair) and answers on it.</summary>
        public void ListenSerial(string path, int baud = 9600)
        {
            var port = new System.IO.Ports.SerialPort(path, baud, System.IO.Ports.Parity.None, 8, System.IO.Ports.StopBits.One);
            port.ReadTimeout = GapMs;
            port.Open();
            Track(port);
            var session = new Session(this, b => port.Write(b, 0, b.Length));
            Start(() =>
            {
                var buf = new byte[4096];
                while (!_disposed)
                {
                    int n;
                    try { n = port.Read(buf, 0, buf.Length); }
                    catch (TimeoutException) { session.OnGap(); continue; }
                    catch (Exception) { return; }
                    if (n > 0) session.OnBytes(buf, n);
                }
            });
        }

        void Track(IDisposable d) { lock (_open) _open.Add(d); }

        static void Start(Action a) => new Thread(() => a()) { IsBackground = true }.Start();

        public void Dispose()
        {
            _disposed = true;
            lock (_open)
                foreach (var d in _open)
                    try { d.Dispose(); } catch { }
        }

        sealed class Disposer : IDisposable
        {
            readonly Action _a;
            public Disposer(Action a) { _a = a; }
            public void Dispose() => _a();
        }

        public static ushort Crc16Modbus(byte[] b, int offset, int count)
        {
            ushort crc = 0xFFFF;
            for (int i = offset; i < offset + count; i++)
            {
                crc ^= b[i];
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
            }
            return crc;
        }

        public static ushort Crc16Xmodem(byte[] b, int offset, int count)
        {
            ushort crc = 0;
            for (int i = offset; i < offset + count; i++)
            {
                crc ^= (ushort)(b[i] << 8);
                for (int k = 0; k < 8; k++) crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
            }
            return crc;
        }

        /// <summary>One link (a TCP client or the serial line): frames what arrives and answers it.</summary>
        sealed partial class Session
        {
            const byte SOH = 1, STX = 2, EOT = 4, ACK = 6, NAK = 0x15, C = 0x43;
            const byte SfcUpgrade = 0x47, SfcProbe = 0x67;
            readonly ModbusSlaveStandIn _s;
            readonly RegisterBank _bank;
            readonly Action<byte[]> _write;
            readonly List<byte> _buf = new List<byte>();
            bool _boot;
            MemoryStream _file;
            string _fileName;
            int _fileSize;
            byte _seq;

            public Session(ModbusSlaveStandIn s, Action<byte[]> write)
            {
                _s = s; _bank = s.Registers; _write = write;
                _boot = _bank.Mode == 1;
            }

            void Send(params byte[] b)
            {
                if (_s.Silent) return;
                _s.Log?.Invoke("stand-in -> " + BitConverter.ToString(b));
                lock (this) try { _write(b); } catch (Exception) { }
            }

            public void OnBytes(byte[] b, int n)
            {
                if (_s.Silent) { _buf.Clear(); return; }
                for (int i = 0; i < n; i++) _buf.Add(b[i]);
                Process(false);
            }

            public void OnGap() { if (_buf.Count > 0) Process(true); }

            void Process(bool gap)
            {
                while (_buf.Count > 0)
                {
                    // Frames are cut at the length their header gives, not at the 3.5-character
                    // silence that Modbus RTU uses. Silence only settles bytes that no known
                    // length fits.
                    int len = _boot ? BootFrameLength() : ModbusFrameLength();
                    if (len > 0 && _buf.Count >= len)
                    {
                        var f = _buf.GetRange(0, len).ToArray();
                        _buf.RemoveRange(0, len);
                        _s.Log?.Invoke("stand-in <- " + BitConverter.ToString(f));
                        if (_boot) OnBlock(f); else OnFrame(f);
                        continue;
                    }
                    if (!gap) return;
                    var rest = _buf.ToArray();
                    _buf.Clear();
                    _s.Log?.Invoke("stand-in <- (after silence) " + BitConverter.ToString(rest));
                    // A standard Modbus slave stays silent for frames sent to other addresses or
                    // to broadcast address 0. Here, an unknown function judged after silence gets
                    // exception 1 whatever its address byte says.
                    if (_boot) Send(len > 0 ? new[] { NAK } : new[] { C, C }); // broken block, or not YModem: ask for a CRC-mode send
                    else if (rest.Length == 1 && rest[0] == 'U') EnterBoot(); // MA485DB boot-entry byte
                    else if (rest.Length >= 4 && CrcOk(rest)) Send(Exception(rest, 1)); // a function this slave doesn't know
                    return;
                }
            }

            int BootFrameLength() => _buf[0] switch { SOH => 133, STX => 1029, EOT => 1, _ => -1 };

            int ModbusFrameLength()
            {
                int ext = HistoryFrameLength(); // RT1xxHistory.cs: RT1xx history records
                if (ext == 0) ext = ExtFrameLength(); // LevelLog.cs: level/corrosion log frames, PowerPack box commands
                if (ext == 0) ext = SpFrameLength(); // SpLog.cs: SP log files
                if (ext == 0) ext = ClFrameLength(); // ClFile.cs: SolraRio CL file
                if (ext == 0) ext = ProbeBootFrameLength(); // ProbeBoot.cs: probe boot-menu keys
                if (ext == 0) ext = St510BootFrameLength(); // ST510Boot.cs: ST510 boot-menu keys
                if (ext == 0) ext = Rt1xxBootFrameLength(); // RT1xxBoot.cs: RT1xx boot-menu keys
                if (ext != 0) return ext;
                if (_buf.Count < 4) return -1;
                byte fc = _buf[1];
                ushort sfc = (ushort)(_buf[2] << 8 | _buf[3]);
                if (fc == 3 || fc == 6) return 8;
                if (fc == 16) return _buf.Count >= 7 ? 9 + _buf[6] : -1;
                if (fc == SfcProbe) return 4 + 10 + 2;                   // seq/len sub-function, 10 data bytes
                if (fc == SfcUpgrade && (sfc == 37 || sfc == 38)) return 4 + 4 + 2; // file size / update para
                if (fc == SfcUpgrade && sfc == 36) return 4 + 1 + 2;     // end update marker
                if (fc == SfcUpgrade && sfc == 34) return 4 + 40 + 2;    // name, size, address
                return -1;                                               // unknown: judged after silence
            }

            static bool CrcOk(byte[] f)
            {
                ushort crc = Crc16Modbus(f, 0, f.Length - 2);
                return f[f.Length - 2] == (byte)crc && f[f.Length - 1] == (byte)(crc >> 8);
            }

            byte[] Frame(params byte[] body)
            {
                var f = new byte[body.Length + 2];
                Array.Copy(body, f, body.Length);
                ushort crc = Crc16Modbus(body, 0, body.Length);
                f[body.Length] = (byte)crc;
                f[body.Length + 1] = (byte)(crc >> 8);
                return f;
            }

            byte[] Exception(byte[] req, byte code) => Frame(_bank.SlaveAddress, (byte)(req[1] | 0x80), code);

            void OnFrame(byte[] f)
            {
                if (OnHistoryFrame(f)) return;
                if (OnProbeBootFrame(f)) return;
                if (OnSt510BootFrame(f)) return;
                if (OnRt1xxBootFrame(f)) return;
                if (OnExtFrame(f)) return;
                if (OnSpFrame(f)) return;
                if (OnClFrame(f)) return;
                if (!CrcOk(f)) return;
                byte addr = f[0], fc = f[1];
                if (addr != 0 && addr != _bank.SlaveAddress) return;
                bool reply = addr != 0 || fc == SfcProbe; // address 0 is broadcast, except for the address probe
                int a = f[2] << 8 | f[3], q = f[4] << 8 | f[5];
                byte[] answer;
                switch (fc)
                {
                    case 3:
                        // A quantity outside 1 to 125 gets exception 2 here. The Modbus standard
                        // answers that with exception 3 and keeps exception 2 for an address range
                        // the slave lacks.
                        var regs = q >= 1 && q <= 125 ? _bank.TryRead(a, q) : null;
                        if (regs == null) { answer = Exception(f, 2); break; }
                        answer = new byte[3 + 2 * q];
                        answer[0] = _bank.SlaveAddress; answer[1] = 3; answer[2] = (byte)(2 * q);
                        for (int i = 0; i < q; i++) { answer[3 + 2 * i] = (byte)(regs[i] >> 8); answer[4 + 2 * i] = (byte)regs[i]; }
                        answer = Frame(answer);
                        if (a <= 49016 && a + q > 49015) { Reply(reply, answer); EnterBoot(); return; } // SP boot-entry registers
                        break;
                    case 6:
                        answer = _bank.TryWrite(a, new[] { (ushort)q }) ? Frame(_bank.SlaveAddress, 6, f[2], f[3], f[4], f[5]) : Exception(f, 2);
                        break;
                    case 16:
                        var vals = new ushort[q];
                        for (int i = 0; i < q && 8 + 2 * i < f.Length - 2; i++) vals[i] = (ushort)(f[7 + 2 * i] << 8 | f[8 + 2 * i]);
                        // The Modbus standard requires a quantity of 1 to 123 and answers a bad
                        // quantity or byte count with exception 3. This stub checks only the byte
                        // count against the quantity, and answers exception 2.
                        answer = f[6] == 2 * q && _bank.TryWrite(a, vals) ? Frame(_bank.SlaveAddress, 16, f[2], f[3], f[4], f[5]) : Exception(f, 2);
                        break;
                    case SfcProbe:
                        answer = Frame(_bank.SlaveAddress, fc, f[2], f[3], 0, _bank.Mode, _bank.BootVersion, _bank.BootRevision, 0, 0, 0, 0, 0, 0);
                        break;
                    case SfcUpgrade:
                        Reply(reply, Frame(_bank.SlaveAddress, fc, f[2], f[3], 0));
                        if (a == 34 || a == 37) EnterBoot(); // start update: the loader takes over
                        return;
                    default:
                        answer = Exception(f, 1);
                        break;
                }
                Reply(reply, answer);
            }

            void Reply(bool reply, byte[] answer) { if (reply) Send(answer); }

            void EnterBoot()
            {
                _boot = true;
                _file = null;
                // The loader's first 'C' comes a moment after the reply, so the master reads the reply alone.
                Task.Delay(200).ContinueWith(_ => Send(C));
            }

            void OnBlock(byte[] f)
            {
                if (f[0] == EOT)
                {
                    if (_file != null)
                    {
                        var data = _file.ToArray();
                        if (_fileSize > 0 && _fileSize < data.Length) Array.Resize(ref data, _fileSize);
                        _s.AddFile(new ReceivedFile { Name = _fileName, Size = _fileSize, Data = data });
                        _file = null;
                    }
                    Send(ACK, C);
                    return;
                }
                int n = f.Length - 5;
                ushort crc = Crc16Xmodem(f, 3, n);
                if ((byte)~f[2] != f[1] || f[3 + n] != (byte)(crc >> 8) || f[4 + n] != (byte)crc) { Send(NAK); return; }
                byte seq = f[1];
                if (_file == null)
                {
                    if (seq != 0) { Send(NAK); return; }
                    if (f[3] == 0) { Send(ACK); _boot = false; ProbeBootBatchEnd(); St510BootBatchEnd(); Rt1xxBootBatchEnd(); return; } // empty block 0: end of the batch
                    int end = Array.IndexOf(f, (byte)0, 3);
                    _fileName = Encoding.UTF8.GetString(f, 3, end - 3);
                    int sizeEnd = end + 1;
                    while (sizeEnd < 3 + n && f[sizeEnd] >= '0' && f[sizeEnd] <= '9') sizeEnd++;
                    int.TryParse(Encoding.ASCII.GetString(f, end + 1, sizeEnd - end - 1), out _fileSize);
                    _file = new MemoryStream();
                    _seq = 1;
                    Send(ACK, C);
                    return;
                }
                if (seq == (byte)(_seq - 1)) { Send(ACK); return; } // repeated block: already kept
                if (seq != _seq) { Send(NAK); return; }
                _file.Write(f, 3, n);
                _seq++;
                Send(ACK);
            }
        }
    }
}
