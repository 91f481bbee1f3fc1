/*
 * Checks that artist lookups answer a known artist and fail for an unknown one, with a biography
 * source and a related-images source both pointed at the local web services host. Every lookup and
 * disposal runs on the test watchable thread. The test thread waits through Answer, which watches
 * one query until it leaves the in-progress state.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CyreTro.Os.App;
using meldaTo;
using Peldevio.Kazoo.Info;
using Peldevio.Kazoo.Info.EchoNest;
using Peldevio.Kazoo.Info.LastFm;
using WebServices;
using Xunit;

namespace Kazoo.Tests
{
    public class KazooInfoTests
    {
        /// <summary>
        /// Creates the watcher on aThread, then blocks the calling thread for up to 10 seconds
        /// until a result that is no longer in progress arrives. The watcher is then disposed on
        /// aThread too, the same thread it was made on.
        /// </summary>
        private static IQueryResult<T> Answer<T>(TestWatchableThread aThread, IWatchable<IQueryResult<T>> aWatchable)
        {
            // Continuations run asynchronously, so completing the task inside the watcher callback
            // never runs waiting code on the watchable thread.
            var answer = new TaskCompletionSource<IQueryResult<T>>(TaskCreationOptions.RunContinuationsAsynchronously);
            IDisposable watcher = null;
            aThread.Execute(() => watcher = aWatchable.CreateWatcher(r =>
            {
                // Callbacks made while the query is still running are skipped. The first success
                // or failure wins, and TrySetResult ignores any later one.
                if (r.State != EQueryState.eInProgress)
                {
                    answer.TrySetResult(r);
                }
            }));
            Assert.True(answer.Task.Wait(10000));
            aThread.Execute(() => watcher.Dispose());
            return answer.Task.Result;
        }

        [Fact]
        public void AKnownArtistHasABiographyTheLargestProfileImageAndRelatedImagesAndAnUnknownOneFails()
        {
            using (var host = WebServicesHost.Start())
            using (var thread = new TestWatchableThread())
            {
                ILog log = new Log();
                var info = new KazooInfo(new KazooInfoOptions()
                    .WithArtistBiographySource(new LastFmDataSource(thread, log, "key", host.UriOf("lastfm") + "2.0/", new KazooInfoHttpClient(thread, log)))
                    .WithRelatedImagesSource(new EchoNestDataSource(thread, log, "key", host.UriOf("echonest") + "api/v4/", new KazooInfoHttpClient(thread, log))));

                IArtistBiography biography = null;
                IRelatedImages images = null;
                thread.Execute(() =>
                {
                    biography = info.GetArtistBiography("miles davis");
                    images = info.GetRelatedImages("Miles Davis");
                });
                Assert.StartsWith("Miles Davis was an American jazz trumpeter", Answer(thread, biography.Biography).Result.Text);
                // The expected image address is resolved against the host's base address for that
                // source, so it holds whatever port the host started on.
                Assert.Equal(new Uri(host.UriOf("lastfm"), "images/miles-davis-500.png"), Answer(thread, biography.ProfileImage).Result.Uri);
                Assert.Equal(new[] { "images/miles-davis-stage.jpg", "images/miles-davis-studio.jpg" }.Select(i => new Uri(host.UriOf("echonest"), i)),
                    Answer(thread, images.RelatedImages).Result.Select(i => i.Uri));

                thread.Execute(() =>
                {
                    // The known artist's lookups are disposed on the thread that made them before
                    // new lookups replace the variables.
                    biography.Dispose();
                    images.Dispose();
                    biography = info.GetArtistBiography("The Unheard Of");
                    images = info.GetRelatedImages("The Unheard Of");
                });
                // The unknown artist must end every query in eFailed rather than leave it in
                // progress, since Answer would otherwise wait until its timeout.
                Assert.Equal(EQueryState.eFailed, Answer(thread, biography.Biography).State);
                Assert.Equal(EQueryState.eFailed, Answer(thread, biography.ProfileImage).State);
                Assert.Equal(EQueryState.eFailed, Answer(thread, images.RelatedImages).State);
                thread.Execute(() =>
                {
                    biography.Dispose();
                    images.Dispose();
                });
            }
        }
    }
}
