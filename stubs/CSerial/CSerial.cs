// Replaces CSerial, the Windows serial-port class torsaTix.Rn4020's SerialPort derives from, on System.IO.Ports.
// Ports are numbered as in "COMn"; the environment variable CSERIAL_COM<n> (e.g. CSERIAL_COM7=/dev/pts/4)
// maps port n to a device path, else the name "COMn" is opened.
using System;
using System.IO.Ports;

public unsafe class CSerial
{
    private SerialPort _port;

    /// <summary>Nonzero while the port is open.</summary>
    public int m_bOpened;

    public int Port { get; private set; }

    /// <summary>Opens port n at baud with parity (0 none, 1 odd, 2 even) and RTS/CTS flow control; 1 on success, 0 on failure.</summary>
    public int Open(int port, int baud, int parity, bool flow)
    {
        Close();
        Port = port;
        try
        {
            _port = new SerialPort(Environment.GetEnvironmentVariable("CSERIAL_COM" + port) ?? "COM" + port, baud, (Parity)parity, 8, StopBits.One)
            {
                Handshake = flow ? Handshake.RequestToSend : Handshake.None
            };
            _port.Open();
            m_bOpened = 1;
            return 1;
        }
        catch (Exception)
        {
            _port = null;
            return 0;
        }
    }

    public void Close()
    {
        _port?.Close();
        _port = null;
        m_bOpened = 0;
    }

    public void PurgeComm()
    {
        _port?.DiscardInBuffer();
        _port?.DiscardOutBuffer();
    }

    /// <summary>Bytes received and not yet read.</summary>
    public int ReadDataWaiting() => _port == null ? 0 : _port.BytesToRead;

    /// <summary>Reads up to size waiting bytes into buffer; returns how many were read.</summary>
    public int ReadData(void* buffer, int size)
    {
        int waiting = ReadDataWaiting();
        if (waiting == 0 || size == 0) return 0;
        var bytes = new byte[Math.Min(size, waiting)];
        int read = _port.Read(bytes, 0, bytes.Length);
        new ReadOnlySpan<byte>(bytes, 0, read).CopyTo(new Span<byte>(buffer, size));
        return read;
    }

    public bool WriteCommByte(byte b) => WriteCommBytes(&b, 1);

    public bool WriteCommBytes(byte* buffer, int size)
    {
        if (_port == null) return false;
        _port.Write(new ReadOnlySpan<byte>(buffer, size).ToArray(), 0, size);
        return true;
    }
}
