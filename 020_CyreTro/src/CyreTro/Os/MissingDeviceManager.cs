/*
 * Watches the topology's device list and works out whether any zone device is missing, publishing
 * the answer through HasMissingDevices. A device with the "Zones" attribute becomes a ZoneMaster
 * that watches its zone mappings. A zone sender or receiver is attached to the first master whose
 * mappings name its Udn, or kept as an orphan until one does. When a master's mappings change, it
 * returns the children they no longer name, and every orphan is offered to the masters again. The
 * flag is true when no devices are known, an orphan remains, or some master's attached children
 * differ from the Udns its mappings name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using CyreTro.Os.App;

namespace CyreTro.Os
{
    public class MissingDeviceManager : IMissingDeviceManager, IDisposable
    {
        private readonly ITopologyVolkano topologyVolkano;
        /// <summary>
        /// Keyed by the master device's Udn.
        /// </summary>
        private readonly IDictionary<string, ZoneMaster> zoneMasters;
        /// <summary>
        /// Zone children that no master currently claims; an entry leaves this list once a master
        /// accepts it.
        /// </summary>
        private readonly List<IVolkanoDevice> orphans;
        /// <summary>
        /// The last device list seen, used to compute the difference when the next list arrives.
        /// </summary>
        private readonly List<IVolkanoDevice> devices;
        private readonly IWatchableThread watchableThread;
        private readonly CompositeDisposable compositeDisposable;
        /// <summary>
        /// Starts true, so subscribers see "missing" until an evaluation finds otherwise; the
        /// subject replays its latest value to new subscribers.
        /// </summary>
        private readonly BehaviorSubject<bool> hasMissingDevices;

        public IObservable<bool> HasMissingDevices => hasMissingDevices;

        public MissingDeviceManager(IWatchableThread watchableThread, ITopologyVolkano topologyVolkano)
        {
            this.watchableThread = watchableThread;
            this.topologyVolkano = topologyVolkano;
            this.compositeDisposable = new CompositeDisposable();

            this.zoneMasters = new Dictionary<string, ZoneMaster>();
            this.orphans = new List<IVolkanoDevice>();
            this.devices = new List<IVolkanoDevice>();

            hasMissingDevices = new BehaviorSubject<bool>(true);

            this.compositeDisposable.Add(this.topologyVolkano.Devices.CreateWatcher(newDevices =>
            {
                // Except compares devices by their default equality and also drops duplicates; for
                // example, old [A, B] and new [B, C] give added [C] and removed [A], and additions
                // are handled first.
                var added = newDevices.Except(this.devices).ToArray();
                var removed = this.devices.Except(newDevices).ToArray();

                foreach (var addedDevice in added) DeviceAdded(addedDevice);
                foreach (var removedDevice in removed) DeviceRemoved(removedDevice);

                EvaluateHasMissingDevices();
            }));
        }

        private void DeviceAdded(IVolkanoDevice device)
        {
            this.devices.Add(device);

            // A device can be both a master and a child, so both checks run independently.
            if (this.IsZoneMaster(device))
                AddMaster(device);

            if (this.IsZoneChild(device))
                AddChild(device);
        }

        private void DeviceRemoved(IVolkanoDevice device)
        {
            this.devices.Remove(device);

            if (this.IsZoneMaster(device))
                RemoveMaster(device);

            if (this.IsZoneChild(device))
                RemoveChild(device);
        }

        private void AddMaster(IVolkanoDevice device)
        {
            Do.Assert(!this.zoneMasters.ContainsKey(device.Udn), "ZoneMasters contains " + device.Udn);
            var master = new ZoneMaster(device, MappingsChanged);
            this.zoneMasters.Add(device.Udn, master);
            // A new master may claim orphans that arrived before it did.
            HookupOrphansToMasters();
        }

        private void RemoveMaster(IVolkanoDevice device)
        {
            Do.Assert(this.zoneMasters.ContainsKey(device.Udn), "ZoneMasters doesn't contain " + device.Udn);
            var master = this.zoneMasters[device.Udn];
            
            // Children of a departing master go back to the orphans, so the flag becomes true
            // unless a later master takes them.
            foreach (var child in master.Children)
                this.orphans.Add(child);
            
            this.zoneMasters.Remove(device.Udn);
            // Disposing the master detaches it from its device's mapping watcher so no further
            // updates reach MappingsChanged.
            master.Dispose();
        }

        private void AddChild(IVolkanoDevice device)
        {
            // The first master that accepts the device keeps it; only when none does is it
            // recorded as an orphan.
            foreach (var zonemaster in this.zoneMasters)
                if (zonemaster.Value.AcceptChild(device)) return;

            Do.Assert(!this.orphans.Contains(device), "Orphans contains " + device.Udn);
            this.orphans.Add(device);
        }

        private void RemoveChild(IVolkanoDevice device)
        {
            // If no master held the device, it must be an orphan, which the assertion checks
            // before removing it.
            foreach (var zonemaster in this.zoneMasters)
                if (zonemaster.Value.RemoveChild(device)) return;

            Do.Assert(this.orphans.Contains(device), "Orphans doesn't contain " + device.Udn);
            this.orphans.Remove(device);
        }

        /// <summary>
        /// Called from ZoneMaster.ItemUpdate, so a mapping change re-evaluates the flag even when
        /// the device list has not changed.
        /// </summary>
        private void MappingsChanged(ZoneMaster master)
        {
            this.orphans.AddRange(master.RemoveOrphanedChildren());
            HookupOrphansToMasters();
            EvaluateHasMissingDevices();
        }

        private void HookupOrphansToMasters()
        {
            // Iterates a copy because accepted orphans are removed from the list inside the loop.
            var rescan = this.orphans.ToList();

            foreach (var orphan in rescan)
                foreach(var master in this.zoneMasters)
                    if (master.Value.AcceptChild(orphan))
                        this.orphans.Remove(orphan);
        }

        private void EvaluateHasMissingDevices()
        {
            // For example, with devices present, no orphans and every master complete, this is
            // false; an empty device list alone makes it true.
            var hasMissing = this.devices.Count == 0 || this.orphans.Count > 0 ||
                             this.zoneMasters.Any(m => !m.Value.HasAllChildren);

            // Publishes only on an actual change, so repeated evaluations with the same outcome
            // emit nothing.
            if (hasMissing != this.hasMissingDevices.Value)
                this.hasMissingDevices.OnNext(hasMissing);
        }

        private bool IsZoneMaster(IVolkanoDevice device)
        {
            return device.Attributes.Contains("Zones");
        }

        private bool IsZoneChild(IVolkanoDevice device)
        {
            return device.Attributes.Contains("ZoneSender")
                   || device.Attributes.Contains("ZoneReceiver");
        }

        /// <summary>
        /// Tracks one master device's zone mappings and the child devices attached to it, reporting
        /// mapping updates back to the manager.
        /// </summary>
        internal class ZoneMaster : IWatcher<IEnumerable<IZoneMapping>>, IDisposable
        {
            private readonly IVolkanoDevice device;
            private readonly List<IVolkanoDevice> children;
            private readonly Action<ZoneMaster> mappingsChanged;
            private IEnumerable<IZoneMapping> zoneMappings;

            public ZoneMaster(IVolkanoDevice device, Action<ZoneMaster> mappingsChanged)
            {
                this.device = device;
                this.mappingsChanged = mappingsChanged;
                this.children = new List<IVolkanoDevice>();
                this.zoneMappings = Enumerable.Empty<IZoneMapping>();
                this.ChildUdns = Enumerable.Empty<string>();

                this.device.ProxyZones.Mappings.Assert();
                // ItemOpen sets the initial mappings silently; only ItemUpdate calls the owner's
                // callback.
                this.device.ProxyZones.Mappings.AddWatcher(this);
            }

            public string Udn => this.device.Udn;

            public void ItemOpen(string aId, IEnumerable<IZoneMapping> mappings)
            {
                this.zoneMappings = mappings;
                ChildUdns = GetChildUdns();
            }

            public void ItemUpdate(string aId, IEnumerable<IZoneMapping> mappings,
                IEnumerable<IZoneMapping> previous)
            {
                this.zoneMappings = mappings;
                ChildUdns = GetChildUdns();
                // ChildUdns is recomputed before the callback so the owner sees the new set when
                // it removes orphaned children.
                this.mappingsChanged(this);
            }

            public void ItemClose(string aId, IEnumerable<IZoneMapping> aValue)
            {}

            public bool AcceptChild(IVolkanoDevice device)
            {
                // A device is accepted only when the current mappings name its Udn; nothing stops
                // the same device being added twice.
                if (this.ChildUdns.Contains(device.Udn))
                {
                    this.children.Add(device);
                    return true;
                }

                return false;
            }

            public bool RemoveChild(IVolkanoDevice device)
            {
                if (this.children.Contains(device))
                {
                    this.children.Remove(device);
                    return true;
                }

                return false;
            }

            public IEnumerable<IVolkanoDevice> RemoveOrphanedChildren()
            {
                // Materialised first so the list is not modified while it is being enumerated.
                var removed = this.children.Where(c => !this.ChildUdns.Contains(c.Udn)).ToArray();
                foreach (var r in removed) this.children.Remove(r);
                return removed;
            }

            public IEnumerable<IVolkanoDevice> Children => this.children;

            private IEnumerable<string> ChildUdns { get; set; }

            private IEnumerable<string> GetChildUdns()
            {
                // Only mappings with both an input and an output Udn count; for example, a→b and
                // a→c give child Udns [a, b, c].
                var mappings = this.zoneMappings.Where(
                    m => !string.IsNullOrEmpty(m.InputUdn) && !string.IsNullOrEmpty(m.OutputUdn));

                if (mappings?.Any() == true)
                {
                    return
                        mappings.Select(m => m.InputUdn)
                            .Union(mappings.Select(m => m.OutputUdn))
                            .Where(m => !string.IsNullOrEmpty(m))
                            .Distinct()
                            .ToList();
                }

                return Enumerable.Empty<string>();
            }

            public bool HasAllChildren
            {
                get
                {
                    var childUdns = this.ChildUdns;
                    var childDeviceUdns = this.children.Select(c => c.Udn);

                    // Checks set equality in both directions. For example, named {a, b} with
                    // attached {a} gives false, as does attached {a, c} against named {a}.
                    return !childUdns.Except(childDeviceUdns).Any() && !childDeviceUdns.Except(childUdns).Any();
                }
            }

            protected virtual void Dispose(bool disposing)
            {
                if (disposing)
                {
                    this.device.ProxyZones.Mappings.Assert();
                    this.device.ProxyZones.Mappings.RemoveWatcher(this);
                }
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The device watcher is disposed first so no device change can add or remove
                // masters during teardown.
                this.compositeDisposable.Dispose();

                // Master teardown runs through the watchable thread, which unregisters each master
                // from its mapping watcher before the dictionary is cleared.
                this.watchableThread.Execute(() =>
                {
                    foreach (var zmaster in this.zoneMasters)
                        zmaster.Value.Dispose();
                    
                    this.zoneMasters.Clear();
                });
            } 
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
