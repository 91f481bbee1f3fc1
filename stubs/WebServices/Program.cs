// Stand-in web services: the program. Usage: dotnet run --project stubs/WebServices [port]
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace WebServices
{
    public static class Program
    {
        public static void Main(string[] aArgs)
        {
            int port = aArgs.Length > 0 ? int.Parse(aArgs[0]) : 12080;
            using (var host = WebServicesHost.Start(port))
            {
                Console.WriteLine("Stand-in web services on " + host.BaseUri + " (Ctrl+C or SIGTERM stops it)");
                var stop = new ManualResetEventSlim();
                using (PosixSignalRegistration.Create(PosixSignal.SIGINT, c => { c.Cancel = true; stop.Set(); }))
                using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; stop.Set(); }))
                {
                    stop.Wait();
                }
            }
        }
    }
}
