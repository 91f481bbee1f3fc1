// Stand-in for the update-availability event arguments of the maker's auto-update library.
using System;

namespace ohAutoUpdate
{
    /// <summary>The update now available (null: none).</summary>
    public class AutoUpdateEventArgs : EventArgs
    {
        public AutoUpdateEventArgs(AutoUpdateInfo aInfo)
        {
            Info = aInfo;
        }

        public AutoUpdateInfo Info { get; }
    }
}
