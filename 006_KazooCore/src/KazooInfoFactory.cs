/*
 * Builds the artist info service from a Last.fm biography source and an EchoNest related-images
 * source. Also adds a watcher helper that passes query results to a callback only once a query
 * fails or completes.
 */
using System;
using Peldevio.Kazoo.Info;
using Peldevio.Kazoo.Info.EchoNest;
using Peldevio.Kazoo.Info.LastFm;
using CyreTro.Os.App;

namespace Kazoo.Core
{
    public static class KazooInfoFactory
    {
        public static KazooInfo GetInstance(IWatchableThread aThread, meldaTo.ILog aLog, string aLang)
        {
            var ens = new EchoNestDataSource(aThread, aLog, "ECHONEST_API_KEY");
            // Language throws ArgumentException for an empty or malformed code. Only its primary
            // code reaches Last.fm, so "en-GB" gives "en".
            var language = new Language(aLang);
            var lfs = new LastFmDataSource(aThread, aLog, "LASTFM_API_KEY", language.PrimaryCode);

            return new KazooInfo(new KazooInfoOptions
            {
                ArtistBiographySource = lfs,
                RelatedImagesSource = ens,
            });
        }

        public static IDisposable CreateWatcher<T>(this IWatchable<IQueryResult<T>> aWatchable, Action<T> aCallback)
        {
            return aWatchable.CreateWatcher(
                result =>
                    {
                        // In-progress states are ignored. A failure reaches the callback as
                        // default(T), which is null for reference types.
                        switch (result.State)
                        {
                            case EQueryState.eInProgress:
                                break;
                            case EQueryState.eFailed:
                                aCallback(default(T));
                                break;
                            case EQueryState.eComplete:
                                aCallback(result.Result);
                                break;
                        }
                    });
        }
    }
}
