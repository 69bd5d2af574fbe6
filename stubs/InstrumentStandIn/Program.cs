// Console host for the instrument stand-in: loads a bank file and answers on a loopback TCP port and/or a serial device;
// --logs DIR: the files in DIR (name → bytes, by name) are the SP log files it serves; --history FILE: the RT1xx history
// records, one after another as the probe sends them, --record N bytes each (48; 36/40/44 for older firmware, 180 from 128).
// Usage: InstrumentStandIn --bank FILE [--tcp PORT] [--serial PATH] [--baud N] [--logs DIR] [--history FILE [--record N]] [--silent] [--verbose]
using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace InstrumentStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string bank = null, serial = null, logs = null, history = null;
            int tcp = -1, baud = 9600, record = 48;
            bool silent = false, verbose = false;
            for (int i = 0; i < args.Length; i++)
                switch (args[i])
                {
                    case "--bank": bank = args[++i]; break;
                    case "--tcp": tcp = int.Parse(args[++i]); break;
                    case "--serial": serial = args[++i]; break;
                    case "--baud": baud = int.Parse(args[++i]); break;
                    case "--logs": logs = args[++i]; break;
                    case "--history": history = args[++i]; break;
                    case "--record": record = int.Parse(args[++i]); break;
                    case "--silent": silent = true; break;
                    case "--verbose": verbose = true; break;
                    default: Console.Error.WriteLine("unknown argument " + args[i]); return 2;
                }
            if (bank == null || (tcp < 0 && serial == null))
            {
                Console.Error.WriteLine("usage: InstrumentStandIn --bank FILE [--tcp PORT] [--serial PATH] [--baud N] [--logs DIR] [--history FILE [--record N]] [--silent] [--verbose]");
                return 2;
            }
            using var slave = new ModbusSlaveStandIn(RegisterBank.Load(bank)) { Silent = silent };
            if (verbose) slave.Log = Console.WriteLine;
            if (logs != null)
                slave.SpLogFiles = Directory.GetFiles(logs).Order().Select(f => new SpLogFile(Path.GetFileName(f)) { Data = File.ReadAllBytes(f) }).ToList();
            if (history != null)
                slave.HistoryRecords = File.ReadAllBytes(history).Chunk(record).ToList();
            if (tcp >= 0) Console.WriteLine("tcp 127.0.0.1:" + slave.ListenTcp(tcp));
            if (serial != null) { slave.ListenSerial(serial, baud); Console.WriteLine("serial " + serial); }
            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (_, _) => stop.Set();
            stop.Wait();
            foreach (var f in slave.ReceivedFiles) Console.WriteLine($"received {f.Name} ({f.Data.Length} bytes)");
            return 0;
        }
    }
}
