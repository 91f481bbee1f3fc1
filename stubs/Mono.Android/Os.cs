// Stand-in for Android.OS: Bundle, the one UI thread (Looper/Handler) and the build version.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace Android.OS
{
    /// <summary>A map of saved values.</summary>
    public class Bundle : Java.Lang.Object
    {
        public static readonly Bundle Empty = new Bundle();
        private readonly Dictionary<string, object> iValues = new Dictionary<string, object>();

        public Bundle()
        {
        }

        public Bundle(Bundle aOther)
        {
            PutAll(aOther);
        }

        public ICollection<string> KeySet() => iValues.Keys;
        public bool ContainsKey(string aKey) => iValues.ContainsKey(aKey);
        public void Clear() => iValues.Clear();
        public void Remove(string aKey) => iValues.Remove(aKey);
        public bool IsEmpty => iValues.Count == 0;

        public void PutAll(Bundle aOther)
        {
            if (aOther != null)
            {
                foreach (var kv in aOther.iValues)
                {
                    iValues[kv.Key] = kv.Value;
                }
            }
        }

        public void PutString(string aKey, string aValue) => iValues[aKey] = aValue;
        public void PutBoolean(string aKey, bool aValue) => iValues[aKey] = aValue;
        public void PutInt(string aKey, int aValue) => iValues[aKey] = aValue;
        public void PutBundle(string aKey, Bundle aValue) => iValues[aKey] = aValue;
        public string GetString(string aKey, string aDefault = null) => iValues.TryGetValue(aKey, out var v) ? (string)v : aDefault;
        public bool GetBoolean(string aKey, bool aDefault = false) => iValues.TryGetValue(aKey, out var v) ? (bool)v : aDefault;
        public int GetInt(string aKey, int aDefault = 0) => iValues.TryGetValue(aKey, out var v) ? (int)v : aDefault;
        public Bundle GetBundle(string aKey) => iValues.TryGetValue(aKey, out var v) ? (Bundle)v : null;
    }

    /// <summary>
    /// A thread that runs queued work in order. MainLooper is the app's one UI thread, started on first use;
    /// the activity and fragment lifecycles run on it. What queued work throws goes to AppDomain.UnhandledException.
    /// </summary>
    public sealed class Looper
    {
        private static readonly Lazy<Looper> iMain = new Lazy<Looper>(() => new Looper());
        [ThreadStatic] private static Looper iCurrent;
        private readonly BlockingCollection<Action> iQueue = new BlockingCollection<Action>();

        private Looper()
        {
            var thread = new Thread(() =>
            {
                iCurrent = this;
                foreach (var action in iQueue.GetConsumingEnumerable())
                {
                    try
                    {
                        action();
                    }
                    catch (System.Exception e)
                    {
                        // as on Android, the app's unhandled-exception handlers get it (007 makes its crash
                        // report there); Android then ends the app, here the UI thread goes on
                        Console.Error.WriteLine("Unhandled on the UI thread: " + e);
                        System.Runtime.ExceptionServices.ExceptionHandling.RaiseAppDomainUnhandledExceptionEvent(e);
                    }
                }
            });
            thread.IsBackground = true;
            thread.Name = "UI";
            thread.Start();
        }

        public static Looper MainLooper => iMain.Value;
        public static Looper MyLooper() => iCurrent;

        internal void Post(Action aAction) => iQueue.Add(aAction);

        /// <summary>Runs an action on this looper's thread and waits for it; exceptions come back to the caller.</summary>
        internal void Send(Action aAction)
        {
            if (iCurrent == this)
            {
                aAction();
                return;
            }
            System.Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try { aAction(); }
                    catch (System.Exception e) { error = e; }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            if (error != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
            }
        }

        /// <summary>Runs a function on the UI thread and waits for its result.</summary>
        public static T OnUiThread<T>(Func<T> aFunc)
        {
            T result = default(T);
            MainLooper.Send(() => result = aFunc());
            return result;
        }
    }

    /// <summary>Posts work to a looper's thread.</summary>
    public class Handler : Java.Lang.Object
    {
        private readonly Looper iLooper;

        public Handler() : this(Looper.MyLooper() ?? Looper.MainLooper)
        {
        }

        public Handler(Looper aLooper)
        {
            iLooper = aLooper;
        }

        private readonly List<Action> iRemoved = new List<Action>();

        public bool Post(Action aAction)
        {
            iLooper.Post(() => Run(aAction));
            return true;
        }

        public bool PostDelayed(Action aAction, long aDelayMillis)
        {
            System.Threading.Tasks.Task.Delay(TimeSpan.FromMilliseconds(aDelayMillis)).ContinueWith(t => iLooper.Post(() => Run(aAction)));
            return true;
        }

        private void Run(Action aAction)
        {
            lock (iRemoved)
            {
                if (iRemoved.Remove(aAction))
                {
                    return;
                }
            }
            aAction();
        }

        /// <summary>Posted actions run through here, so a removed one is skipped.</summary>
        public void RemoveCallbacks(Action aAction)
        {
            lock (iRemoved)
            {
                iRemoved.Add(aAction);
            }
        }

        public void RemoveCallbacksAndMessages(Java.Lang.Object aToken)
        {
        }
    }

    public enum BuildVersionCodes
    {
        Honeycomb = 11,
        Lollipop = 21,
        M = 23,
        N = 24,
        O = 26,
        P = 28,
    }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.P;
            public static string Release => "9";
        }
    }
}
