// Stand-in for the outside web services the Ekyc library calls. Start it with
//   mono EkycServices.exe PORT REGISTRYFILE
// and point the library's URL settings at http://127.0.0.1:PORT/... ; tests start it in-process.
using System;

namespace EkycServices
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: EkycServices.exe PORT REGISTRYFILE");
                return 2;
            }
            using (var server = new ServiceHost(int.Parse(args[0]), args[1]))
            {
                server.Start();
                Console.WriteLine("EkycServices listening on " + server.BaseUrl + " (Ctrl+C stops)");
                var stop = new System.Threading.ManualResetEvent(false);
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                stop.WaitOne();
            }
            return 0;
        }
    }
}
