/*
 * Opens a SerialPort from a port name by parsing the number after its first three characters, and
 * records the name and a Guid derived from that number. Open returns true at once if a port is
 * already open, returns false on any parse or open failure, and purges the port after a successful
 * open. Close closes the port and clears the reference, so a later Open creates a new one.
 */
using System;
using System.Threading;

namespace torsaTix.Rn4020
{
    public class SerialAdapter
    {
        protected string _portName;
        public string PortName
        {
            get
            {
                return _portName;
            }
        }

        public SerialPort SerialPort { get; internal set; }

        public Guid Guid { get; set; }

        public bool Open(string portName, int baud = 115200, int parity = 0, bool flow = true)
        {
            _portName = portName;

            if ((SerialPort != null) && SerialPort.IsOpen)
            {
                return true;
            }

            try
            {
                SerialPort = new SerialPort();
                // The port number is taken from everything after the first three characters, so
                // "COM12" gives 12; a non-numeric rest throws and is caught below.
                int result = SerialPort.Open(int.Parse(portName.Substring(3, portName.Length - 3)), baud, parity, flow);
                if (result != 1)//成功
                {
                    return false;
                }

                // The Guid is set only after the open has succeeded.
                Guid = GetGuid(portName);
                SerialPort.PurgeComm();
            }
            catch (Exception) { return false; }
            return true;
        }

        public static Guid GetGuid(string portName)
        {
            // The first ten fields are fixed and the port number fills the last byte, so ports 3
            // and 12 get different Guids; numbers above 255 make byte.Parse throw.
            return new Guid(1, 2, 3, 4, 5, 6, 7, 8, 9, 10, byte.Parse(portName.Substring(3, portName.Length - 3)));
        }

        public void Close()
        {
            if (SerialPort != null)
            {
                SerialPort.Close();
                SerialPort = null;
            }
        }

        protected SemaphoreSlim _rn4020Lock = new SemaphoreSlim(1, 1);
    }
}
