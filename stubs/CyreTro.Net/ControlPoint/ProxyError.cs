// Stand-in for the maker's UPnP control point library (CyreTro.Net.ControlPoint): own code written
// from its callers (012 UpdateWorker, 020). See the README's "Stand-ins".
using System;

namespace CyreTro.Net.ControlPoint
{
    /// <summary>
    /// Thrown by an action's End or Sync call when the action failed. Code is the error code the
    /// device answered with (e.g. 803), or 0 when no device answered.
    /// </summary>
    public class ProxyError : Exception
    {
        public ProxyError(uint aCode, string aDescription)
            : base(string.Format("{0}: {1}", aCode, aDescription))
        {
            Code = aCode;
        }

        public uint Code { get; }
    }
}
