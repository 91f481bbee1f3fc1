using System;

namespace CyreTro.Os.App
{
    public static class DisposeUtils
    {
        /// <summary>
        /// Disposes the object unless it is null, and sets the reference to null, so a second call
        /// does nothing.
        /// </summary>
        public static void SafeDispose<T>(ref T aDisposable) where T : class, IDisposable
        {
            T disposable = aDisposable;
            aDisposable = null;
            if (disposable != null)
            {
                disposable.Dispose();
            }
        }
    }
}
