// Stand-in for an MC17 serial BLE dongle (a host the tool talks to, not rebuilt here), as torsaTix.Rn4020 MC17Adapter drives it:
// AT commands ending in CR LF on a serial device (e.g. one end of a socat pty pair). "AT+EX=<key>" answers "BY=00",
// "AT+SC" lists the one device it relays to as "SC:<name>,<mac>,0" (name, address, a signal strength it doesn't have),
// "AT+CT=<that mac>" answers "OK" then "+CONNECTED>><mac>" and switches to data mode, in which bytes are relayed both
// ways to the remote instrument (a loopback TCP port, e.g. the instrument stand-in's). Other commands get no answer.
using System;
using System.IO.Ports;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace BleDongleStandIn
{
    public sealed class Mc17DongleStandIn : IDisposable
    {
        readonly SerialPort _port;
        readonly int _remotePort;
        readonly string _name, _mac;
        readonly StringBuilder _line = new StringBuilder();
        TcpClient _remote;
        volatile bool _disposed;

        public Mc17DongleStandIn(string path, int remoteTcpPort, string name, string mac)
        {
            _remotePort = remoteTcpPort;
            _name = name;
            _mac = mac;
            _port = new SerialPort(path, 115200, Parity.None, 8, StopBits.One);
            _port.Open();
            new Thread(Run) { IsBackground = true }.Start();
        }

        void Run()
        {
            var buf = new byte[4096];
            try
            {
                while (!_disposed)
                {
                    int n = _port.Read(buf, 0, buf.Length);
                    if (_remote != null) { _remote.GetStream().Write(buf, 0, n); continue; }
                    _line.Append(Encoding.ASCII.GetString(buf, 0, n));
                    for (int i; _remote == null && (i = _line.ToString().IndexOf("\r\n", StringComparison.Ordinal)) >= 0;)
                    {
                        var cmd = _line.ToString(0, i);
                        _line.Remove(0, i + 2);
                        OnCommand(cmd);
                    }
                }
            }
            catch (Exception) { } // port or link closed
        }

        void OnCommand(string cmd)
        {
            if (cmd.StartsWith("AT+EX=")) Answer("BY=00\r\n");
            else if (cmd == "AT+SC") Answer("SC:" + _name + "," + _mac + ",0\r\n");
            else if (cmd == "AT+CT=" + _mac)
            {
                _remote = new TcpClient("127.0.0.1", _remotePort) { NoDelay = true };
                new Thread(Relay) { IsBackground = true }.Start();
                Answer("OK\r\n+CONNECTED>>" + _mac + "\r\n");
            }
        }

        void Relay()
        {
            var buf = new byte[4096];
            try { for (int n; (n = _remote.GetStream().Read(buf, 0, buf.Length)) > 0;) _port.Write(buf, 0, n); }
            catch (Exception) { } // port or link closed
        }

        void Answer(string text) => _port.Write(text);

        public void Dispose()
        {
            _disposed = true;
            _remote?.Dispose();
            _port.Close();
        }
    }
}
