/*
 * Builds a room's view from its topology room through watchers held in one composite disposable.
 * The room's first root drives Source, its group source or null when there is no root, and
 * ZoneSender, a ZoneSender over the root's sender. When the room has a Receiver source, a receiver
 * proxy is held for it and its Sender is watched. Every change to source, sender or receiver calls
 * the house's UpdateZones, which sets ZoneReceiver back through SetZoneReceiver. Device commands
 * go through proxies, and Once holds a proxy only until one task finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading.Tasks;

namespace CyreTro.Os.App
{
    /// <summary>
    /// A room of the house over a topology room. Its source and sender are those of its first
    /// root group; as a listener it plays another room's sender through its Receiver source. The
    /// house works out its listeners and what it listens to. Used on the network thread.
    /// </summary>
    public class StandardRoom : IStandardRoom, IDisposable
    {
        /// <summary>
        /// The config key set on the root device by SetRadioPresetAccount.
        /// </summary>
        private const string kRadioAccountKey = "Radio.TuneInUserName";

        private readonly ITopologyRoom iRoom;
        private readonly StandardHouse iHouse;
        private readonly meldaTo.ILog iLog;
        private readonly Watchable<ITopologySource> iSource;
        private readonly Watchable<IZoneSender> iZoneSender;
        private readonly Watchable<IZoneReceiver> iZoneReceiver;
        /// <summary>
        /// Actions given to Join; each is called once when the room is disposed.
        /// </summary>
        private readonly List<Action> iJoined = new List<Action>();
        private readonly CompositeDisposable iWatchers = new CompositeDisposable();
        private ProxyHolder<IProxyReceiver> iReceiver;
        private IDisposable iReceiverWatcher;

        internal StandardRoom(ITopologyNetwork aNetwork, ITopologyRoom aRoom, StandardHouse aHouse, meldaTo.ILog aLog)
        {
            Network = aNetwork;
            iRoom = aRoom;
            iHouse = aHouse;
            iLog = aLog;
            iSource = new Watchable<ITopologySource>(aNetwork, "Source", null);
            iZoneSender = new Watchable<IZoneSender>(aNetwork, "ZoneSender", new ZoneSender(this, null));
            iZoneReceiver = new Watchable<IZoneReceiver>(aNetwork, "ZoneReceiver", new ZoneReceiver(false, false, null));

            // Holds the first root of the room, or null when it has none.
            var root = new Watchable<ITopologyRoot>(aNetwork, "Root", null);
            iWatchers.Add(aRoom.Roots.CreateWatcher(aRoots => root.Update(aRoots.FirstOrDefault())));
            // The lambda gives no watcher when there is no root, so the watcher below clears
            // Source for that case.
            iWatchers.Add(new FollowWatcher<ITopologyRoot>(root, aRoot => aRoot?.GroupSource.CreateWatcher(aSource => SetSource(aSource))));
            iWatchers.Add(root.CreateWatcher(aRoot => { if (aRoot == null) SetSource(null); }));
            // Every new sender value gets a new ZoneSender; SetZoneSender disposes the one it
            // replaces.
            iWatchers.Add(new FollowWatcher<ITopologyRoot>(root, aRoot => aRoot?.Sender.CreateWatcher(aSender => SetZoneSender(new ZoneSender(this, aSender)))));
            iWatchers.Add(new FollowWatcher<IEnumerable<ITopologySource>>(aRoom.Sources, aSources =>
            {
                // Only the first Receiver source among the sources is used.
                ITopologySource receiver = aSources.FirstOrDefault(s => s.IsReceiverSource());
                // When the proxy is ready its Sender is watched so a sender change recomputes the
                // zones; when the proxy goes, that watcher is disposed.
                iReceiver = receiver == null ? null : new ProxyHolder<IProxyReceiver>(receiver.Device,
                    aProxy => iReceiverWatcher = aProxy.Sender.CreateWatcher(s => iHouse.UpdateZones()),
                    aProxy => iReceiverWatcher.Dispose());
                // The Receiver source may have appeared or gone, which changes whether the room
                // can listen.
                iHouse.UpdateZones();
                return iReceiver;
            }));
            // The root watchable is disposed with the other watchers.
            iWatchers.Add(root);
        }

        public string Id => iRoom.Id;
        public string Name => iRoom.Name;
        public ITopologyNetwork Network { get; }
        public IWatchable<EStandby> Standby => iRoom.Standby;
        public IWatchable<IEnumerable<ITopologySource>> Sources => iRoom.Sources;
        public IWatchable<IEnumerable<ITopologyGroup>> Groups => iRoom.Groups;
        public IWatchable<ITopologySource> Source => iSource;
        public IWatchable<IZoneSender> ZoneSender => iZoneSender;
        public IWatchable<IZoneReceiver> ZoneReceiver => iZoneReceiver;
        internal IWatchable<IEnumerable<ITopologyRoot>> Roots => iRoom.Roots;
        internal IWatchable<IEnumerable<ITopologyRegistration>> Registrations => iRoom.Registrations;

        /// <summary>
        /// The receiver's source, when the room has one.
        /// </summary>
        internal ITopologySource ReceiverSource => iRoom.Sources.Value.FirstOrDefault(s => s.IsReceiverSource());

        /// <summary>
        /// The address of the sender the room listens to: set while its Receiver source plays.
        /// </summary>
        internal string ListeningTo => iSource.Value.IsReceiverSource() ? iReceiver?.Proxy?.Sender.Value.Uri : null;

        public void SetStandby(bool aValue) => iRoom.SetStandby(aValue);

        /// <summary>
        /// Unjoin removes the first equal delegate; an action never joined is ignored.
        /// </summary>
        public void Join(Action aLeft) => iJoined.Add(aLeft);

        public void Unjoin(Action aLeft) => iJoined.Remove(aLeft);

        public IStandardRoomController CreateController() => new StandardRoomController(this, iLog);

        public IStandardRoomInfo CreateInfoController() => new StandardRoomInfo(this);

        public IStandardRoomTime CreateTimeController() => new StandardRoomTime(this);

        public IVolumeController CreateVolumeController() => new VolumeController(this);

        /// <summary>
        /// Plays only through the first Radio source; a room without one ignores the call.
        /// </summary>
        public void Play(string aUri, IMediaMetadata aMetadata)
        {
            ITopologySource radio = iRoom.Sources.Value.FirstOrDefault(s => s.IsRadioSource());
            if (radio != null)
            {
                Once<IProxyRadio>(radio.Device, aRadio =>
                {
                    // Selects the source and sets the channel before Play; Once waits only on the
                    // task Play returns.
                    radio.Select();
                    aRadio.SetChannel(aUri, aMetadata);
                    return aRadio.Play();
                });
            }
        }

        /// <summary>
        /// The mix is played through the radio source with empty metadata.
        /// </summary>
        public void PlayMix(string aUri) => Play(aUri, new MediaMetadata());

        public void GroupWith(IStandardRoom aSender)
        {
            // SenderMetadata returns null for a room without a sender device, which stops the
            // grouping below.
            ISenderMetadata sender = iHouse.SenderMetadata(aSender.ZoneSender.Value.Device);
            ITopologySource source = ReceiverSource;
            IProxyReceiver receiver = iReceiver?.Proxy;
            // Needs the sender metadata, a Receiver source and its proxy; with any missing nothing
            // happens. The sender is set before the source is selected and played.
            if (sender != null && source != null && receiver != null)
            {
                receiver.SetSender(sender);
                source.Select();
                receiver.Play();
            }
        }

        public void UnGroup()
        {
            IProxyReceiver receiver = iReceiver?.Proxy;
            if (receiver != null)
            {
                receiver.Stop();
                // Setting empty sender metadata clears the sender the receiver was given.
                receiver.SetSender(new SenderMetadata(string.Empty, string.Empty));
            }
        }

        public Task SetRadioPresetAccount(string aAccount)
        {
            ITopologyRoot root = iRoom.Roots.Value.FirstOrDefault();
            // A room without a root has no device to configure and returns a completed task.
            return root == null ? Task.CompletedTask : Once<IProxyConfigApp>(root.Device, aConfig => aConfig.SetValue(kRadioAccountKey, aAccount));
        }

        /// <summary>
        /// Runs aAction on a proxy onto the device's service, and lets the proxy go once its task
        /// is done. A device without the service does nothing.
        /// </summary>
        private Task Once<T>(IDevice aDevice, Func<T, Task> aAction) where T : class, IProxy
        {
            // Completes when aAction's task does, faulted with that task's inner exceptions when
            // it fails.
            var done = new TaskCompletionSource<bool>();
            ProxyHolder<T> holder = null;
            holder = new ProxyHolder<T>(aDevice, aProxy => aAction(aProxy).ContinueWith(t =>
            {
                // The continuation need not run on the network thread, so the proxy is released
                // there through Schedule.
                Network.Schedule(() => holder.Dispose());
                if (t.IsFaulted)
                {
                    done.TrySetException(t.Exception.InnerExceptions);
                }
                else
                {
                    done.TrySetResult(true);
                }
            }));
            // A device without the service gives a completed task at once.
            return holder.HasService ? done.Task : Task.CompletedTask;
        }

        internal void SetZoneReceiver(bool aEnabled, bool aIsStatic, IZoneSender aSender)
        {
            IZoneReceiver value = iZoneReceiver.Value;
            // Publishes only on a real change; the sender is compared by reference.
            if (value.Enabled != aEnabled || value.IsStatic != aIsStatic || value.ZoneSender != aSender)
            {
                iZoneReceiver.Update(new ZoneReceiver(aEnabled, aIsStatic, aSender));
            }
        }

        private void SetSource(ITopologySource aSource)
        {
            iSource.Update(aSource);
            iHouse.UpdateZones();
        }

        private void SetZoneSender(ZoneSender aSender)
        {
            // The previous sender is disposed only after the new one is published.
            var previous = (ZoneSender)iZoneSender.Value;
            iZoneSender.Update(aSender);
            previous.Dispose();
            iHouse.UpdateZones();
        }

        /// <summary>
        /// Tells those who joined the room that it has left, then lets go of the topology room.
        /// </summary>
        public void Dispose()
        {
            // The list is copied so that an action may call Unjoin while the loop runs.
            foreach (Action left in iJoined.ToArray())
            {
                left();
            }
            iJoined.Clear();
            // The watchers go first so no more UpdateZones calls come from this room while its
            // watchables are released.
            iWatchers.Dispose();
            ((ZoneSender)iZoneSender.Value).Dispose();
            iSource.Dispose();
            iZoneSender.Dispose();
            iZoneReceiver.Dispose();
        }
    }
}
