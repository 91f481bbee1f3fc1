// Stand-in for Microsoft.AppCenter.Analytics.Analytics of the App Center SDK; it sends nothing.
using System.Collections.Generic;

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        /// <summary>
        /// The event goes nowhere.
        /// </summary>
        public static void TrackEvent(string aName, IDictionary<string, string> aProperties = null)
        {
        }
    }
}
