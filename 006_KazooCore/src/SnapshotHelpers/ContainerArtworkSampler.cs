/*
 * Decides asynchronously whether a media container's first items are mostly artwork-bearing
 * non-tracks. It opens a session on the endpoint with the current UI language, browses the
 * container and reads up to the configured number of items from the start. It reports true only
 * when none of them is a track and at least half have artwork. The session is disposed on every
 * exit path. A cancellation at the session or browse stage ends the work without calling back.
 */
using System;
using System.Threading;

using MvvmCross.Platform;

using CyreTro.Os.App;

namespace Kazoo.Core.SnapshotHelpers
{
    public class ContainerArtworkSampler
    {
        private readonly IModel iModel;
        private readonly UInt32 iSampleCount;
        private const double kDefaultThreshold = 0.5;

        public ContainerArtworkSampler(IModel aModel, UInt32 aSampleCount)
        {
            iModel = aModel;
            iSampleCount = aSampleCount;
        }

        public void Sample(
            IProxyMediaEndpoint aMediaEndpoint,
            IMediaDatum aContainer,
            CancellationToken aCancellationToken,
            System.Action<bool> aCallback)
        {
            aMediaEndpoint.CreateSession("ContainerArtworkSampler", (session) =>
            {
                if (aCancellationToken.IsCancellationRequested)
                {
                    session?.Dispose();
                    session = null;
                    return;
                }

                session.Browse(aContainer, () =>
                {
                    if (aCancellationToken.IsCancellationRequested)
                    {
                        session?.Dispose();
                        session = null;
                        return;
                    }

                    IWatchableSnapshot<IMediaDatum> snapshot = session.Snapshot;
                    if (snapshot.Total != 0)
                    {
                        // Example: sample count 8 and 20 items reads 8; if 4 have artwork and none
                        // is a track, 4 / 8 = 0.5 meets the threshold and the result is true.
                        UInt32 count = Math.Min(iSampleCount, snapshot.Total);
                        bool calledBack = false;
                        // If cancellation comes before the read callback runs, the registration
                        // disposes the session; once the callback has started, the callback
                        // handles disposal.
                        CancellationTokenRegistration reg =
                            aCancellationToken.Register(() =>
                            {
                                if (!calledBack)
                                {
                                    session?.Dispose();
                                    session = null;
                                }
                            });
                        snapshot.Read(0, count, aCancellationToken, fragment =>
                        {
                            calledBack = true;

                            double artworkCount = 0;
                            bool containsTrack = false;
                            foreach (IMediaDatum datum in fragment.Data)
                            {
                                // The first track ends the scan, since any track makes the result
                                // false.
                                if (iModel.TagManager.IsTrack(datum))
                                {
                                    containsTrack = true;
                                    break;
                                }
                                if (iModel.TagManager.HasArtwork(datum))
                                {
                                    ++artworkCount;
                                }
                            }
                            aCallback(
                                !containsTrack && ((artworkCount / count) >= kDefaultThreshold));
                            session?.Dispose();
                            session = null;
                        });
                    }
                    else
                    {
                        // An empty container reports false.
                        session?.Dispose();
                        session = null;
                        aCallback(false);
                    }
                });
            }, new[] { Mvx.Resolve<ILocalisedTextProvider>().Language });
        }
    }
}
