using System;
using System.Threading;

namespace CyreTro.Os.App
{
    /// <summary>
    /// The calls to a media endpoint served elsewhere, e.g. by a device, that
    /// MediaEndpointSupervisor makes sessions of. Callbacks come on the client's watchable thread;
    /// a failed call calls back with null.
    /// </summary>
    public interface IMediaEndpointClient : IWatchableThread
    {
        /// <summary>
        /// Makes a session and calls back with its id.
        /// </summary>
        void Create(CancellationToken aCancellationToken, Action<string> aCallback, string[] aLocale);
        void Destroy(CancellationToken aCancellationToken, Action<string> aCallback, string aId);
        /// <summary>
        /// Calls back with the tabs as one string, separated by ';'.
        /// </summary>
        void Tabs(CancellationToken aCancellationToken, Action<string> aCallback, string[] aLocale);

        void List(CancellationToken aCancellationToken, Action<IMediaClientSnapshot<IMediaDatum>> aCallback, string aSession, ITag aTag);
        void Browse(CancellationToken aCancellationToken, Action<IMediaClientSnapshot<IMediaDatum>> aCallback, string aSession, IMediaDatum aDatum);
        void Link(CancellationToken aCancellationToken, Action<IMediaClientSnapshot<IMediaDatum>> aCallback, string aSession, ITag aTag, string aValue);
        void Match(CancellationToken aCancellationToken, Action<IMediaClientSnapshot<IMediaDatum>> aCallback, string aSession, ITag aTag, string aValue);
        void Search(CancellationToken aCancellationToken, Action<IMediaClientSnapshot<IMediaDatum>> aCallback, string aSession, string aValue);
    }
}
