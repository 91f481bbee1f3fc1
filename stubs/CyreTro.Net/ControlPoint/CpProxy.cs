// Stand-in for the maker's UPnP control point library (CyreTro.Net.ControlPoint): own code written
// from its callers in 020. See the README's "Stand-ins".
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace CyreTro.Net.ControlPoint
{
    /// <summary>
    /// Base of the service proxies. A proxy holds the last value of each evented property of one
    /// service of one device. Subscribe delivers the initial event: the changed callback of each
    /// property that holds a value, then the general changed callback, then the initial-event
    /// callback. A value reported while subscribed calls its changed callback, then the general
    /// one. Callbacks run one at a time on the proxy's own event thread, never on the caller's.
    /// Nothing reaches a proxy after Unsubscribe or Dispose.
    ///
    /// This stand-in uses no network. ReportEvent and ActionHandler are its device end: the first
    /// stands for an event the device sends, the second answers the actions. A proxy made on a
    /// StandInPlayer gets both from the player. With no handler, no device answers and every action
    /// ends in a ProxyError with code 0.
    /// </summary>
    public abstract class CpProxy : ICpProxy
    {
        /// <summary>
        /// Runs on a library thread when an action begun with Begin* has completed; the handle is
        /// passed to the matching End*, which returns its results or throws its ProxyError.
        /// </summary>
        public delegate void CallbackAsyncComplete(IntPtr aAsyncHandle);

        static long iNextHandle;
        static readonly Dictionary<IntPtr, Tuple<object[], Exception>> iCompleted = new Dictionary<IntPtr, Tuple<object[], Exception>>();

        readonly object iLock = new object();
        readonly Dictionary<string, object> iValues = new Dictionary<string, object>();
        readonly Dictionary<string, Action> iChanged = new Dictionary<string, Action>();
        Action iPropertyChanged;
        Action iInitialEvent;
        Task iEvents = Task.CompletedTask;
        uint iSubscription;
        bool iSubscribed;

        readonly ICpDevice iDevice;

        protected CpProxy(ICpDevice aDevice)
        {
            iDevice = aDevice;
            (aDevice as StandInPlayer)?.Attach(this);
        }

        /// <summary>
        /// The device end: answers the named action, given its input arguments, with its output
        /// arguments in order, or throws a ProxyError with the device's error code.
        /// </summary>
        public Func<string, object[], object[]> ActionHandler { get; set; }

        public void SetPropertyChanged(Action aPropertyChanged)
        {
            iPropertyChanged = aPropertyChanged;
        }

        public void SetPropertyInitialEvent(Action aInitialEvent)
        {
            iInitialEvent = aInitialEvent;
        }

        public void Subscribe()
        {
            lock (iLock)
            {
                if (iSubscribed)
                {
                    return;
                }
                iSubscribed = true;
                iSubscription++;
                var names = new List<string>(iValues.Keys);
                Post(() =>
                {
                    foreach (string name in names)
                    {
                        Changed(name);
                    }
                    iPropertyChanged?.Invoke();
                    iInitialEvent?.Invoke();
                });
            }
        }

        public void Unsubscribe()
        {
            lock (iLock)
            {
                iSubscribed = false;
            }
        }

        /// <summary>
        /// The device end: the device reports a new value of the named property.
        /// </summary>
        public void ReportEvent(string aProperty, object aValue)
        {
            lock (iLock)
            {
                iValues[aProperty] = aValue;
                if (iSubscribed)
                {
                    Post(() =>
                    {
                        Changed(aProperty);
                        iPropertyChanged?.Invoke();
                    });
                }
            }
        }

        public virtual void Dispose()
        {
            lock (iLock)
            {
                iSubscribed = false;
                iChanged.Clear();
                iPropertyChanged = null;
                iInitialEvent = null;
            }
        }

        protected void SetPropertyChanged(string aProperty, Action aChanged)
        {
            lock (iLock)
            {
                iChanged[aProperty] = aChanged;
            }
        }

        /// <summary>
        /// The last value reported for the property, or the type's default before any.
        /// </summary>
        protected T Property<T>(string aProperty)
        {
            lock (iLock)
            {
                return iValues.TryGetValue(aProperty, out object value) ? (T)value : default(T);
            }
        }

        /// <summary>
        /// Sends the action and returns at once; the callback runs on a library thread.
        /// </summary>
        protected void BeginAction(string aAction, CallbackAsyncComplete aCallback, params object[] aArgs)
        {
            var handle = new IntPtr(Interlocked.Increment(ref iNextHandle));
            Task.Run(() =>
            {
                Tuple<object[], Exception> result;
                try
                {
                    result = Tuple.Create(SyncAction(aAction, aArgs), (Exception)null);
                }
                catch (Exception e)
                {
                    result = Tuple.Create((object[])null, e);
                }
                lock (iCompleted)
                {
                    iCompleted.Add(handle, result);
                }
                aCallback(handle);
            });
        }

        /// <summary>
        /// The output arguments of the completed action, or its failure thrown.
        /// </summary>
        protected object[] EndAction(IntPtr aAsyncHandle)
        {
            Tuple<object[], Exception> result;
            lock (iCompleted)
            {
                result = iCompleted[aAsyncHandle];
                iCompleted.Remove(aAsyncHandle);
            }
            if (result.Item2 != null)
            {
                throw result.Item2;
            }
            return result.Item1;
        }

        /// <summary>
        /// Sends the action and waits for its output arguments; a failure is thrown.
        /// </summary>
        protected object[] SyncAction(string aAction, params object[] aArgs)
        {
            Func<string, object[], object[]> handler = ActionHandler;
            if (handler == null)
            {
                throw new ProxyError(0, "No device answered " + aAction);
            }
            return handler(aAction, aArgs);
        }

        // Runs after the events posted before it; one that is still queued when its subscription
        // ends is dropped.
        void Post(Action aEvent)
        {
            uint subscription = iSubscription;
            iEvents = iEvents.ContinueWith(t =>
            {
                lock (iLock)
                {
                    if (!iSubscribed || iSubscription != subscription)
                    {
                        return;
                    }
                }
                aEvent();
            }, TaskScheduler.Default);
        }

        void Changed(string aProperty)
        {
            Action changed;
            lock (iLock)
            {
                iChanged.TryGetValue(aProperty, out changed);
            }
            changed?.Invoke();
        }
    }
}
