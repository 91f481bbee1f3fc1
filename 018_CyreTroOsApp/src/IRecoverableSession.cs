using System;

namespace CyreTro.Os.App
{
    /// <summary>
    /// A media endpoint session that is made again when it fails; each request hands its
    /// snapshot to the callback, or the failures to the error callback once the retries are spent.
    /// </summary>
    public interface IRecoverableSession : IDisposable
    {
        void List(ITag aTag, Action<IWatchableSnapshot<IMediaDatum>> aCallback, Action<AggregateException> aError);
        void Browse(IMediaDatum aDatum, Action<IWatchableSnapshot<IMediaDatum>> aCallback, Action<AggregateException> aError);
        void Link(ITag aTag, string aValue, Action<IWatchableSnapshot<IMediaDatum>> aCallback, Action<AggregateException> aError);
        void Search(string aValue, Action<IWatchableSnapshot<IMediaDatum>> aCallback, Action<AggregateException> aError);
        void Search(ITag aTag, string aValue, Action<IWatchableSnapshot<IMediaDatum>> aCallback, Action<AggregateException> aError);
    }
}
