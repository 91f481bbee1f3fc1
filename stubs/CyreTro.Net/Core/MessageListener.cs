// Stand-in for the maker's UPnP control point library (CyreTro.Net.Core): own code written from
// its callers (006 SupportMediaNetwork). See the README's "Stand-ins".
using System;

namespace CyreTro.Net.Core
{
    /// <summary>
    /// Wraps the callback that receives the library's log lines or its fatal error reports.
    /// </summary>
    public class MessageListener
    {
        readonly Action<string> iCallback;

        public MessageListener(Action<string> aCallback)
        {
            iCallback = aCallback;
        }

        internal void Message(string aMessage)
        {
            iCallback(aMessage);
        }
    }
}
