// Console host for the MC17 dongle stand-in: answers on a serial device and relays to an instrument's loopback TCP port.
// Usage: BleDongleStandIn --serial PATH --tcp PORT --name NAME --mac MAC
using System;
using System.Threading;

namespace BleDongleStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string serial = null, name = null, mac = null;
            int tcp = -1;
            for (int i = 0; i < args.Length; i++)
                switch (args[i])
                {
                    case "--serial": serial = args[++i]; break;
                    case "--tcp": tcp = int.Parse(args[++i]); break;
                    case "--name": name = args[++i]; break;
                    case "--mac": mac = args[++i]; break;
                    default: Console.Error.WriteLine("unknown argument " + args[i]); return 2;
                }
            if (serial == null || tcp < 0 || name == null || mac == null)
            {
                Console.Error.WriteLine("usage: BleDongleStandIn --serial PATH --tcp PORT --name NAME --mac MAC");
                return 2;
            }
            using var dongle = new Mc17DongleStandIn(serial, tcp, name, mac);
            Console.WriteLine($"serial {serial}: {name} ({mac}) -> tcp 127.0.0.1:{tcp}");
            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (_, _) => stop.Set();
            stop.Wait();
            return 0;
        }
    }
}
