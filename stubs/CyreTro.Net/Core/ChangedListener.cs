// Stand-in for the maker's UPnP control point library (CyreTro.Net.Core): own code written from
// its callers (006 SupportMediaNetwork). See the README's "Stand-ins".
using System;

namespace CyreTro.Net.Core
{
    /// <summary>
    /// Wraps the callback the library runs when something it reports has changed, such as the
    /// list of subnets. It runs on a library thread, not the caller's.
    /// </summary>
    public class ChangedListener
    {
        readonly Action iCallback;

        public ChangedListener(Action aCallback)
        {
            iCallback = aCallback;
        }

        internal void Changed()
        {
            iCallback();
        }
    }
}
