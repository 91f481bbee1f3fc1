// The Android host's part, for a run without a device: it registers the app's resources with the
// Android stand-in, creates the KazooAndroid application, launches MainActivity with the extra
// Mocking = true (so the app starts its mocking server instead of looking for players), and keeps
// the process running until SIGTERM or Ctrl+C.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Runtime;

namespace KazooAndroid.Host
{
    public static class Program
    {
        public static void Main()
        {
            ResourceIdManager.Register(typeof(Resource), Path.Combine(AppContext.BaseDirectory, "Resources"));
            Application.Launch(typeof(KazooAndroid));
            var intent = new Intent(Application.Context, typeof(MainActivity));
            intent.PutExtra("Mocking", "true");
            Application.Context.StartActivity(intent);

            using (var stop = new ManualResetEventSlim())
            using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, aContext => { aContext.Cancel = true; stop.Set(); }))
            using (PosixSignalRegistration.Create(PosixSignal.SIGINT, aContext => { aContext.Cancel = true; stop.Set(); }))
            {
                Console.WriteLine("KazooAndroid started in mocking mode; SIGTERM or Ctrl+C stops it.");
                stop.Wait();
            }
        }
    }
}
