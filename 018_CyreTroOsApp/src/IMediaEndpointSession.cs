using System;

namespace CyreTro.Os.App
{
    /// <summary>
    /// One browsing session on a media endpoint. Each request replaces Snapshot and then calls
    /// back on the watchable thread; a later refresh of the same request calls back again.
    /// </summary>
    public interface IMediaEndpointSession : IDisposable
    {
        IWatchableSnapshot<IMediaDatum> Snapshot { get; }

        /// <summary>
        /// Called instead of the callback when a request fails.
        /// </summary>
        Action<Exception> Error { set; }

        /// <summary>
        /// The endpoint's top-level content of one kind, e.g. featured or favourites.
        /// </summary>
        void List(ITag aTag, Action aCallback);
        void Browse(IMediaDatum aDatum, Action aCallback);
        /// <summary>
        /// The items linked to a value, e.g. the albums of an artist.
        /// </summary>
        void Link(ITag aTag, string aValue, Action aCallback);
        void Match(ITag aTag, string aValue, Action aCallback);
        void Search(string aValue, Action aCallback);
    }
}
