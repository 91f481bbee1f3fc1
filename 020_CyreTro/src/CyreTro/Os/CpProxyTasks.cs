using System;
using System.Threading.Tasks;
using CyreTro.Net.ControlPoint;
using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// What the audio network services share over their UPnP proxies: a subscribe that completes
    /// at the initial event, an action as a task, and a property copied into a watchable.
    /// </summary>
    internal static class CpProxyTasks
    {
        /// <summary>
        /// Subscribes the proxy. The changed callbacks of the initial event run before the task
        /// completes, so the values they schedule are in place before any proxy is handed out.
        /// </summary>
        internal static Task SubscribeInitial(this ICpProxy aProxy)
        {
            var source = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            aProxy.SetPropertyInitialEvent(() => source.TrySetResult(true));
            aProxy.Subscribe();
            return source.Task;
        }

        /// <summary>
        /// Sends the action aBegin starts; the task ends with what aEnd gives, or faults with what
        /// it throws.
        /// </summary>
        internal static Task<T> Action<T>(Action<CpProxy.CallbackAsyncComplete> aBegin, Func<IntPtr, T> aEnd)
        {
            var source = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            aBegin(handle =>
            {
                try
                {
                    source.SetResult(aEnd(handle));
                }
                catch (Exception e)
                {
                    source.SetException(e);
                }
            });
            return source.Task;
        }

        internal static Task Action(Action<CpProxy.CallbackAsyncComplete> aBegin, Action<IntPtr> aEnd)
        {
            return Action(aBegin, handle => { aEnd(handle); return true; });
        }

        /// <summary>
        /// A changed callback that reads the property on the event thread and updates the
        /// watchable with it on the network thread.
        /// </summary>
        internal static Action Into<T>(this Watchable<T> aWatchable, Func<T> aRead)
        {
            return () =>
            {
                T value = aRead();
                aWatchable.Schedule(() => aWatchable.Update(value));
            };
        }
    }
}
