/*
 * Keeps the app's choice of music servers in step with the servers the media layer reports and
 * with saved settings. The ordered-watcher callbacks mirror each server into a local list and
 * create a settings entry for it. They also rebuild the watchable set of selected servers, which
 * AddSelected and RemoveSelected then change and save. SetEndpoint makes one server current: it
 * tells the media layer, saves it as the selected server and registers it with the endpoint
 * manager, replacing the previous registration. A server becomes current when the media layer's
 * current endpoint changes, or, when none is current or pending, as soon as a matching server is
 * added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;
using CyreTro.Os;
using CyreTro.Os.App;

namespace Kazoo.Core
{
    public class ModelStandardMedia : IModelStandardMedia, IOrderedWatcher<IProxyMediaEndpoint>
    {
        private readonly IAppSettings iSettings;
        private readonly IMediaEndpointManager iMediaEndpointManager;
        private readonly IStandardMedia iMedia;
        private readonly IDisposable iMusicEndpointWatcher;
        /// <summary>
        /// Endpoint last made current by SetEndpoint; its registrations under "music" and under its
        /// Id are removed before the next endpoint is registered.
        /// </summary>
        private IProxyMediaEndpoint iPendingEndpoint;
        private readonly MvxSubscriptionToken iMessageTokenServer;
        /// <summary>
        /// Watchable wrappers for the servers the user has selected, paired with the lookup below
        /// keyed by endpoint Id; both are changed together, so an Id is never held twice.
        /// </summary>
        private readonly WatchableUnordered<Watchable<IMusicEndpoint>> iWatchableSelectedMusicEndpoints;
        private readonly IDictionary<string, Watchable<IMusicEndpoint>> iWatchableSelectedMusicEndpointsLookup;
        /// <summary>
        /// Mirror of the media layer's ordered endpoint list, filled by OrderedAdd and shrunk by
        /// OrderedRemove; the Id-based lookups in this class search it.
        /// </summary>
        private IList<IProxyMediaEndpoint> iEndpoints;
        /// <summary>
        /// One settings entry per server seen, each with its Selected flag; after changes, a copy
        /// of this list is saved to SelectedMediaServers.
        /// </summary>
        private IList<MediaServerSetting> iSelectedEndpoints;
        private IWatchableThread iThread;

        public ModelStandardMedia(IWatchableThread aThread, IAppSettings aSettings, IMediaEndpointManager aMediaEndpointManager, IStandardMedia aMedia)
        {
            this.iThread = aThread;
            this.iSettings = aSettings;
            this.iMediaEndpointManager = aMediaEndpointManager;
            this.iMedia = aMedia;
            this.iEndpoints = new List<IProxyMediaEndpoint>();
            // Any change of the media layer's current endpoint is routed through SetEndpoint, so
            // registrations and saved settings follow it.
            this.iMusicEndpointWatcher = iMedia.MusicEndpoint.CreateWatcher(new Action<IMusicEndpoint>(this.SetMusicEndpoint));
            this.iWatchableSelectedMusicEndpoints = new WatchableUnordered<Watchable<IMusicEndpoint>>(this.iThread);
            this.iWatchableSelectedMusicEndpointsLookup = new Dictionary<string, Watchable<IMusicEndpoint>>();

            // The saved server list is loaded only when a selected server was also saved;
            // otherwise the list starts empty and is rebuilt as servers are added.
            if (iSettings.SelectedMediaServer != null)
            {
                this.iSelectedEndpoints = iSettings.SelectedMediaServers != null ? iSettings.SelectedMediaServers.ToList<MediaServerSetting>() : new List<MediaServerSetting>();
            }
            else
            {
                this.iSelectedEndpoints = new List<MediaServerSetting>();
            }


            // A server request message switches the local source and selects the music tile; the
            // subscription is weak, so the token field keeps it alive until Dispose.
            this.iMessageTokenServer = Mvx.Resolve<IMvxMessenger>().SubscribeOnMainThread<MessageRequestMediaServer>(message => this.SetLocal(message.Server), MvxReference.Weak, null);
            // Watcher registration is scheduled onto the watchable thread, so the Ordered
            // callbacks run there rather than inside the constructor.
            this.iThread.Schedule(() => iMedia.MusicEndpoints.AddWatcher(this));
        }

        public void SetMusicEndpoint(string aId)
        {
            // First throws InvalidOperationException when no known endpoint has the Id.
            this.SetEndpoint(iEndpoints.First(x => x.Id == aId));
        }

        private void SetMusicEndpoint(IMusicEndpoint aMusicEndpoint)
        {
            this.SetEndpoint(aMusicEndpoint.Endpoint);
        }

        private void SetEndpoint(IProxyMediaEndpoint aEndpoint)
        {
            // The previous endpoint's registrations are dropped first, so one endpoint at a time
            // is registered under "music"; a null argument only performs this removal.
            if(iPendingEndpoint != null)
            {
                this.iMediaEndpointManager.UnRegister("music");
                this.iMediaEndpointManager.UnRegister(this.iPendingEndpoint.Id);
            }

            if(aEndpoint != null)
            {
                this.iPendingEndpoint = aEndpoint;
                SelectedMediaServerSetting s = iSettings.SelectedMediaServer;
                // The selection is saved only when Id or Name differ from the stored one, so
                // re-applying the same server does not rewrite settings.
                if(s == null || s.Id != aEndpoint.Id || s.Name != aEndpoint.Name)
                {
                    iSettings.SelectedMediaServer = new SelectedMediaServerSetting(aEndpoint);
                }

                this.iMedia.SetLocal(aEndpoint.Id);
                this.iMediaEndpointManager.Register("music", aEndpoint);
                this.iMediaEndpointManager.Register(aEndpoint.Id, aEndpoint);
            }
        }

        public IWatchable<IMusicEndpoint> MusicEndpoint
        {
            get
            {
                return this.iMedia.MusicEndpoint;
            }
        }

        public IWatchableUnordered<Watchable<IMusicEndpoint>> SelectedMusicEndpoints
        {
            get
            {
                return this.iWatchableSelectedMusicEndpoints;
            }
        }

        public IWatchableOrdered<IProxyMediaEndpoint> MusicEndpoints
        {
            get
            {
                return this.iMedia.MusicEndpoints;
            }
        }

        public IList<MediaServerSetting> SelectedEndpoints
        {
            get
            {
                return this.iSelectedEndpoints;
            }
        }

        public void AddSelected(string aId)
        {
            if(iEndpoints != null)
            {
                // Needs a settings entry with this Id, which OrderedAdd creates when the server
                // arrives; an unknown Id makes First throw.
                this.SelectEndpoint(iEndpoints.First(x => x.Id == aId));
                iSettings.SelectedMediaServers = this.iSelectedEndpoints.ToList();
            }
        }

        public void RemoveSelected(string aId)
        {
            if(iEndpoints != null)
            {
                // A server that is no longer present has no endpoint here, so the else branch
                // removes its settings entry from both the in-memory and saved lists instead of
                // unselecting it; First throws if the saved list has no entry with the Id.
                IProxyMediaEndpoint endpoint = iEndpoints.FirstOrDefault(x=> x.Id == aId);
                if(endpoint != null)
                {
                    this.UnselectEndpoint(endpoint);
                    iSettings.SelectedMediaServers = this.iSelectedEndpoints.ToList();
                }
                else
                {
                    List<MediaServerSetting> temp = iSettings.SelectedMediaServers;
                    this.iSelectedEndpoints.Remove(iSettings.SelectedMediaServers.First(x=> x.Id == aId));
                    temp.Remove(iSettings.SelectedMediaServers.First(x=> x.Id == aId));
                    iSettings.SelectedMediaServers = temp;
                }
            }
        }

        private void SelectEndpoint(IProxyMediaEndpoint aEndpoint)
        {
            // Does nothing when the Id is already selected, so several matches in OrderedAdd still
            // add a single watchable.
            if(!this.iWatchableSelectedMusicEndpointsLookup.ContainsKey(aEndpoint.Id))
            {
                this.iSelectedEndpoints.First(x=> x.Id == aEndpoint.Id).Selected = true;
                Watchable<IMusicEndpoint> watchable = new Watchable<IMusicEndpoint>(this.iThread, "MusicEndpoint", new MusicEndpoint(aEndpoint));
                this.iWatchableSelectedMusicEndpoints.Add(watchable);
                this.iWatchableSelectedMusicEndpointsLookup.Add(aEndpoint.Id, watchable);
            }
        }

        private void UnselectEndpoint(IProxyMediaEndpoint aEndpoint)
        {
            if(this.iWatchableSelectedMusicEndpointsLookup.ContainsKey(aEndpoint.Id))
            {
                // Clears the flag but keeps the settings entry, so the server stays listed in
                // SelectedEndpoints; the watchable is disposed only after it leaves the set.
                this.iSelectedEndpoints.First(x=> x.Id == aEndpoint.Id).Selected = false;
                Watchable<IMusicEndpoint> watchable = this.iWatchableSelectedMusicEndpointsLookup[aEndpoint.Id];
                this.iWatchableSelectedMusicEndpoints.Remove(watchable);
                this.iWatchableSelectedMusicEndpointsLookup.Remove(aEndpoint.Id);
                watchable.Dispose();
            }
        }

        private void SetLocal(string aId)
        {
            this.iMedia.SetLocal(aId);
            // After switching source, asks the UI to show the "My Music" tile.
            Mvx.Resolve<IMvxMessenger>().Publish<MessageRequestSelectTile>(new MessageRequestSelectTile(this, "My Music"));
        }

        public void Dispose()
        {
            // Watcher removal goes through the watchable thread, the same thread on which the
            // watcher was added.
            this.iThread.Execute(() => this.iMedia.MusicEndpoints.RemoveWatcher(this));
            this.iMusicEndpointWatcher.Dispose();
            this.iMessageTokenServer.Dispose();
            foreach(KeyValuePair<string, Watchable<IMusicEndpoint>> w in this.iWatchableSelectedMusicEndpointsLookup)
            {
                w.Value.Dispose();
            }
        }

        public void OrderedOpen()
        {}

        public void OrderedInitialised()
        {}

        public void OrderedMove(IProxyMediaEndpoint aItem, uint aFrom, uint aTo)
        {}

        public void OrderedClose()
        {}

        public void OrderedAdd(IProxyMediaEndpoint aItem, uint aIndex)
        {
            // Inserts at the reported index to keep iEndpoints in the media layer's order.
            this.iEndpoints.Insert(aIndex, aItem);
            if(!iSelectedEndpoints.Any(x=> x.Id == aItem.Id))
            {
                MediaServerSetting existing = null;
                if(iSettings.SelectedMediaServers != null)
                {
                    existing = iSettings.SelectedMediaServers.FirstOrDefault(x=> x.Id == aItem.Id);
                }
                // A new entry takes its Selected flag from the saved entry with the same Id, or
                // defaults to selected, so a server seen for the first time shows up as selected.
                this.iSelectedEndpoints.Add(new MediaServerSetting(aItem, existing != null ? existing.Selected : true, aItem.IsDevice()));
            }
            iSettings.SelectedMediaServers = iSelectedEndpoints.ToList();
            if(iSettings.SelectedMediaServers != null)
            {
                // Selects the added server when any saved, selected entry matches it by Name or by
                // Id; matching either field is enough, and SelectEndpoint ignores a second match.
                foreach(MediaServerSetting endpoint in iSettings.SelectedMediaServers)
                {
                    if(aItem.Name == endpoint.Name && endpoint.Selected)
                    {
                        this.SelectEndpoint(aItem);
                    }
                    else if(aItem.Id == endpoint.Id && endpoint.Selected) // Name Changes when reinstalled Id does not
                    {
                        this.SelectEndpoint(aItem);
                    }
                }
            }

            // A current server is picked only when the media layer has none and none is pending:
            // with no saved selection the added server is selected and made current; otherwise
            // only a server whose Name or Id equals the saved selection becomes current.
            if(iMedia.MusicEndpoint.Value.Endpoint == null)
            {
                if(iPendingEndpoint == null)
                {
                    if(iSettings.SelectedMediaServer == null || iSettings.SelectedMediaServers == null)
                    {
                        this.AddSelected(aItem.Id);
                        this.SetEndpoint(aItem);
                    }
                    else if(aItem.Name == iSettings.SelectedMediaServer.Name)
                    {
                        this.SetEndpoint(aItem);
                    }
                    else if(aItem.Id == iSettings.SelectedMediaServer.Id)
                    {
                        this.SetEndpoint(aItem);
                    }
                }
            }
        }

        public void OrderedRemove(IProxyMediaEndpoint aItem, uint aIndex)
        {
            this.iEndpoints.Remove(aItem);
            // Removes the server from the selected set and disposes its watchable but leaves its
            // settings entry and Selected flag, so it is reselected when it is added again.
            if(this.iWatchableSelectedMusicEndpointsLookup.ContainsKey(aItem.Id))
            {
                this.iWatchableSelectedMusicEndpoints.Remove(this.iWatchableSelectedMusicEndpointsLookup[aItem.Id]);
                this.iWatchableSelectedMusicEndpointsLookup[aItem.Id].Dispose();
                this.iWatchableSelectedMusicEndpointsLookup.Remove(aItem.Id);
            }
        }
    }
}
