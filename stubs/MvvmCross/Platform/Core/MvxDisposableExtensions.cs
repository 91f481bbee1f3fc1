// Stand-in for MvvmCross.Platform.Core.MvxDisposableExtensions (MvvmCross 5).
using System;

namespace MvvmCross.Platform.Core
{
    public static class MvxDisposableExtensions
    {
        /// <summary>Disposes the object if it is IDisposable; anything else is left alone.</summary>
        public static void DisposeIfDisposable(this object aThing)
        {
            (aThing as IDisposable)?.Dispose();
        }
    }
}
