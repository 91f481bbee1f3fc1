using System;
using System.Collections.Generic;

namespace CyreTro.Http
{
    /// <summary>
    /// aUriHandler turns a path into the server's URI; aFailAction runs once when the checks, every
    /// aPeriod milliseconds, keep failing.
    /// </summary>
    public interface IHttpWatchdogFactory
    {
        IHttpWatchdog Create(Func<IEnumerable<string>, string> aUriHandler, Action aFailAction, int aPeriod, IEnumerable<string> aPath);
    }
}
