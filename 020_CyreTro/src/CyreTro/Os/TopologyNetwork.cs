using System;
using System.Collections.Generic;
using System.Linq;
using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// The devices the injectors report, and the watchable thread the topology runs on. Add and
    /// Remove may be called from any thread: they are applied in order on the network thread.
    /// While suspended, they are held and applied on Resume, so the topology does not change
    /// while the app is in the background.
    /// </summary>
    public class TopologyNetwork : ITopologyNetwork
    {
        private readonly IWatchableThread iThread;
        private readonly meldaTo.ILog iLog;
        private readonly ITagManager iTagManager;
        private readonly IdCache<IPin> iPinCache;
        private readonly Dictionary<string, KeyValuePair<IInjectorDevice, Device>> iDevices;
        private readonly Dictionary<Type, WatchableUnordered<IDevice>> iLists;
        private readonly List<Action> iHeld;
        private bool iSuspended;
        private bool iDisposed;

        public TopologyNetwork(IWatchableThread aThread, uint aMaxCacheEntries, meldaTo.ILog aLog)
        {
            iThread = aThread;
            iLog = aLog;
            iTagManager = new TagManager();
            iPinCache = new IdCache<IPin>(aMaxCacheEntries);
            iDevices = new Dictionary<string, KeyValuePair<IInjectorDevice, Device>>();
            iLists = new Dictionary<Type, WatchableUnordered<IDevice>>();
            iHeld = new List<Action>();
        }

        public ITagManager TagManager
        {
            get { return iTagManager; }
        }

        public IIdCache<IPin> PinCache
        {
            get { return iPinCache; }
        }

        /// <summary>
        /// A device whose UDN is already held replaces the one held.
        /// </summary>
        public void Add(IInjectorDevice aDevice)
        {
            Apply(() => DoAdd(aDevice));
        }

        /// <summary>
        /// Removes the device from the lists Create gives, then disposes it, which closes the
        /// proxies still open onto its services. A device not held is ignored.
        /// </summary>
        public void Remove(IInjectorDevice aDevice)
        {
            Apply(() => DoRemove(aDevice));
        }

        public IWatchableUnordered<IDevice> Create<T>() where T : IProxy
        {
            Assert();
            WatchableUnordered<IDevice> list;
            if (!iLists.TryGetValue(typeof(T), out list))
            {
                list = new WatchableUnordered<IDevice>(iThread);
                foreach (var entry in iDevices.Values.Where(e => e.Key.HasService(typeof(T))))
                {
                    list.Add(entry.Value);
                }
                iLists.Add(typeof(T), list);
            }
            return list;
        }

        /// <summary>
        /// Holds the adds and removes that come in until Resume. Called on the network thread.
        /// </summary>
        public void Suspend()
        {
            Assert();
            iSuspended = true;
        }

        public void Resume()
        {
            Assert();
            iSuspended = false;
            foreach (Action action in iHeld.ToArray())
            {
                action();
            }
            iHeld.Clear();
        }

        private void Apply(Action aAction)
        {
            Schedule(() =>
            {
                if (iDisposed)
                {
                    return;
                }
                if (iSuspended)
                {
                    iHeld.Add(aAction);
                }
                else
                {
                    aAction();
                }
            });
        }

        private void DoAdd(IInjectorDevice aDevice)
        {
            KeyValuePair<IInjectorDevice, Device> held;
            if (iDevices.TryGetValue(aDevice.Udn, out held))
            {
                iLog.Write(string.Format("TopologyNetwork: {0} added again, replacing it", aDevice.Udn));
                DoRemove(held.Key);
            }
            var device = new Device(aDevice);
            iDevices.Add(aDevice.Udn, new KeyValuePair<IInjectorDevice, Device>(aDevice, device));
            foreach (var list in iLists.Where(l => aDevice.HasService(l.Key)))
            {
                list.Value.Add(device);
            }
        }

        private void DoRemove(IInjectorDevice aDevice)
        {
            KeyValuePair<IInjectorDevice, Device> held;
            if (iDevices.TryGetValue(aDevice.Udn, out held) && held.Key == aDevice)
            {
                iDevices.Remove(aDevice.Udn);
                foreach (WatchableUnordered<IDevice> list in iLists.Values)
                {
                    list.Remove(held.Value);
                }
                held.Value.Dispose();
                aDevice.Dispose();
            }
        }

        public void Assert()
        {
            iThread.Assert();
        }

        public void Schedule(Action aAction)
        {
            iThread.Schedule(aAction);
        }

        public void Execute(Action aAction)
        {
            iThread.Execute(aAction);
        }

        /// <summary>
        /// Removes every device, as Remove does, and ends the lists.
        /// </summary>
        public void Dispose()
        {
            Execute(() =>
            {
                foreach (var entry in iDevices.Values.ToArray())
                {
                    DoRemove(entry.Key);
                }
                foreach (WatchableUnordered<IDevice> list in iLists.Values)
                {
                    list.Dispose();
                }
                iDisposed = true;
            });
        }
    }
}
