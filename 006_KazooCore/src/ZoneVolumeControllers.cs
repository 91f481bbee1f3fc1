/*
 * Publishes the volume controllers that make up a room's zone as one watchable list. A watcher on
 * the room's zone sender picks the set. When the room is not sending or has no listeners, the set
 * is the room alone. Otherwise it holds the sender's controller, the room's controller and one per
 * listener, rebuilt whenever the listener list changes. Every change first clears the previous
 * controllers, and outer changes also dispose the watchers nested under them. The private helper
 * owns the controllers and exposes only those whose CanParticipateInZoneVolume is true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;

using CyreTro.Os.App;

namespace Kazoo.Core
{
    public class ZoneVolumeControllers : IDisposable
    {
        public ZoneVolumeControllers(IWatchableThread thread, IStandardRoom room)
        {
            zoneVolumesWatcher = new ZoneVolumesWatcher(thread);

            senderWatcher = room
                .ZoneSender
                .CreateWatcher(zs =>
                {
                    // Tears down the inner watchers before rebuilding, so no callback tied to the
                    // old sender state adds controllers after the clear.
                    listenersWatcher?.Dispose();
                    listenersWatcher = null;

                    hasListenersWatcher?.Dispose();
                    hasListenersWatcher = null;

                    zoneVolumesWatcher.Clear();

                    if (zs.Sender != null)
                    {
                        // Each hasListeners change resets the listener watcher and the
                        // controllers, since the two cases build different sets.
                        hasListenersWatcher = zs.HasListeners.CreateWatcher(hasListeners =>
                        {
                            listenersWatcher?.Dispose();
                            listenersWatcher = null;

                            zoneVolumesWatcher.Clear();

                            if (hasListeners)
                            {
                                // listens for changed listeners in the zone
                                listenersWatcher = zs.Listeners.CreateWatcher(l =>
                                {
                                    zoneVolumesWatcher.Clear();

                                    // List order is the zone sender's controller, then the room's,
                                    // then one for each listener.
                                    zoneVolumesWatcher.Add(zs.CreateVolumeController());
                                    zoneVolumesWatcher.Add(room.CreateVolumeController());

                                    foreach (var zr in l)
                                    {
                                        zoneVolumesWatcher.Add(zr.CreateVolumeController());
                                    }
                                });
                            }
                            else
                            {
                                zoneVolumesWatcher.Add(room.CreateVolumeController());
                            }
                        });
                    }
                    else
                    {
                        zoneVolumesWatcher.Add(room.CreateVolumeController());
                    }
                });
        }

        public void Dispose()
        {
            // The inner watchers are disposed before the sender watcher and before the helper they
            // feed.
            listenersWatcher?.Dispose();
            listenersWatcher = null;

            hasListenersWatcher?.Dispose();
            hasListenersWatcher = null;

            senderWatcher.Dispose();
            zoneVolumesWatcher.Dispose();
        }

        public IWatchable<IEnumerable<IVolumeController>> Volumes => zoneVolumesWatcher.Volumes;

        private class ZoneVolumesWatcher : IDisposable
        {
            private readonly List<IVolumeController> volumes;
            private readonly Watchable<IEnumerable<IVolumeController>> watchableVolumes;
            private readonly CompositeDisposable compositeDisposable;

            public ZoneVolumesWatcher(IWatchableThread thread)
            {
                volumes = new List<IVolumeController>();

                watchableVolumes =
                    new Watchable<IEnumerable<IVolumeController>>(thread, "volumes",
                        Enumerable.Empty<IVolumeController>());

                compositeDisposable = new CompositeDisposable();
            }

            public IWatchable<IEnumerable<IVolumeController>> Volumes => watchableVolumes;

            public void Add(IVolumeController volumeController)
            {
                volumes.Add(volumeController);

                // Each controller's watcher recomputes the published list from all held
                // controllers, not just its own, so any flag change rebuilds the whole list.
                // Example: with three controllers where only the room's flag is true, Volumes
                // holds just that one.
                compositeDisposable.Add(volumeController.CanParticipateInZoneVolume.CreateWatcher(available =>
                {
                    var availableVolumes = volumes
                        .Where(v => v.CanParticipateInZoneVolume.Value)
                        .ToArray();

                    watchableVolumes.Update(availableVolumes);
                }));
            }

            public void Clear()
            {
                // Publishes an empty list first. The watchers are then dropped before the
                // controllers are disposed, so no callback can republish a disposed controller.
                watchableVolumes.Update(Enumerable.Empty<IVolumeController>());
                compositeDisposable.Clear();

                foreach (var v in volumes)
                {
                    v.Dispose();
                }
                volumes.Clear();
            }

            /// <summary>
            /// Clears and disposes the controllers before the watchable and the watcher set.
            /// </summary>
            protected virtual void Dispose(bool disposing)
            {
                if (disposing)
                {
                    Clear();
                    watchableVolumes.Dispose();
                    compositeDisposable.Dispose();
                }
            }

            // This code added to correctly implement the disposable pattern.
            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }

        private readonly ZoneVolumesWatcher zoneVolumesWatcher;
        private readonly IDisposable senderWatcher;
        private IDisposable hasListenersWatcher;
        private IDisposable listenersWatcher;
    }
}
