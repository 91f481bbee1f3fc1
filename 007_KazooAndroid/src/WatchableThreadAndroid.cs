/*
 * Ties the watchable thread to the Android main thread. Schedule posts work to the main looper,
 * Execute runs work there and waits for it, and Assert checks that the caller is on the main
 * thread. A single Handler, created on construction, does all posting.
 */
using System;
using System.Threading;
using Android.OS;
using CyreTro.Os.App;

namespace KazooAndroid
{
    public class WatchableThreadAndroid : IWatchableThread
    {
        public WatchableThreadAndroid()
        {
            // Binding the handler to the main looper makes every posted action run on the main
            // thread, whichever thread constructs this object.
            iHandler = new Handler(Looper.MainLooper);
        }

        public void Assert()
        {
            Do.Assert(OnMainThread, "Operation executed off the watchable thread");
        }

        public void Schedule(Action aAction)
        {
            // Returns at once. The action runs later on the main thread, in posting order.
            iHandler.Post(aAction);
        }

        public void Execute(Action aAction)
        {
            // On the main thread the action runs inline, since posting and then waiting would
            // block the very looper that must run it.
            if (OnMainThread)
            {
                aAction();
                return;
            }
            using (ManualResetEvent completionEvent = new ManualResetEvent(false))
            {
                Schedule(() =>
                {
                    // finally sets the event even if the action throws, so the waiting caller is
                    // always released.
                    try { aAction(); }
                    finally { completionEvent.Set(); }
                });
                completionEvent.WaitOne();
            }
        }

        private bool OnMainThread
        { 
            get 
            {
                // True only when the calling thread's looper is the main looper. A thread with no
                // looper gets null and so false.
                return Looper.MainLooper == Looper.MyLooper();
            }
        }

        private readonly Handler iHandler;
    }
}
