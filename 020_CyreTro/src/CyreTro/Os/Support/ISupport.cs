using System;
using System.Collections.Generic;
using CyreTro.Os.App;

namespace CyreTro.Os.Support
{
    /// <summary>
    /// What the host app gives the topology and the model: its log, its watchable thread, and
    /// analytics and crash reports, and its UPnP network stack.
    /// </summary>
    public interface ISupport : meldaTo.ILog, IWatchableThread, IDisposable
    {
        void Track(string aId, IDictionary<string, string> aData);
        void Track(string aId, string aKey, string aValue);
        void Report(Exception aException, Dictionary<string, string> aData);
        ISupportMediaNetwork MediaNetwork { get; }
    }
}
