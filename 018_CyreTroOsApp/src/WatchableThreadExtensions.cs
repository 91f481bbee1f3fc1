using System;

namespace CyreTro.Os.App
{
    public static class WatchableThreadExtensions
    {
        /// <summary>
        /// Schedules the action on the watchable thread, where it runs under the handler's
        /// WhenNotDisposed, so it is skipped once the handler has been disposed.
        /// </summary>
        public static void ScheduleWhenNotDisposed(this IWatchableThread aThread, DisposeHandler aDisposeHandler, Action aAction)
        {
            aThread.Schedule(() => aDisposeHandler.WhenNotDisposed(aAction));
        }
    }
}
