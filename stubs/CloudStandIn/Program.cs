// Console host for the cloud stand-in: serves a folder and keeps what is posted, on 127.0.0.1.
using System;

namespace CloudStandIn
{
    public static class Program
    {
        // dotnet run --project stubs/CloudStandIn -- --folder DIR [--port N] [--refuse TEXT]
        public static void Main(string[] args)
        {
            string folder = ".", refuse = null; int port = 8080;
            for (int i = 0; i + 1 < args.Length; i += 2)
                switch (args[i])
                {
                    case "--folder": folder = args[i + 1]; break;
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--refuse": refuse = args[i + 1]; break;
                }
            using (var server = new CloudServer(folder) { Refuse = refuse }.Start(port))
            {
                Console.WriteLine($"Cloud stand-in on {server.BaseUrl} serving {server.Folder}; Enter (or Ctrl+C) stops it.");
                if (Console.ReadLine() == null) System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite); // no console: run until killed
            }
        }
    }
}
