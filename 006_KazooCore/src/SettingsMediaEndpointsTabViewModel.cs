/*
 * Builds the media-server settings tab from the model. Items lists every endpoint in
 * SelectedEndpoints, each flagged with whether its id is currently among MusicEndpoints. Two
 * watchers rebuild the items whenever the available or the selected endpoints change, and a tap
 * toggles selection through the model. TabLoaded turns true once the view model is initialised.
 * Dispose stops both watchers and disposes the subject.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Windows.Input;
using Kazoo.Core.ViewModels.Types;
using Kazoo.Core.Models;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using CyreTro.Os.App;

namespace Kazoo.Core
{
    /// <summary>
    /// Media servers tab: every media server seen, each with whether My Music offers it and whether
    /// it is on the network now. A tap on a server selects or unselects it.
    /// </summary>
    public class SettingsMediaEndpointsTabViewModel : NavigableViewModel<TabbedNavigationParameters>, ISettingsTabViewModel
    {
        private readonly IModel iModel;
        private readonly IDisposable iEndpointsWatcher;
        private readonly IDisposable iSelectedEndpointsWatcher;
        private readonly BehaviorSubject<bool> iTabLoaded;
        private IEnumerable<IProxyMediaEndpoint> iEndpoints;
        private IList<MediaEndpointItem> iItems;

        private const string kTabMediaServers = "tab_media_servers";

        public SettingsMediaEndpointsTabViewModel(IModel aModel)
        {
            iModel = aModel;
            // Empty until the watcher first reports, so until then every item shows as
            // unavailable.
            iEndpoints = Enumerable.Empty<IProxyMediaEndpoint>();
            iEndpointsWatcher = iModel.Media.MusicEndpoints.CreateWatcher(endpoints =>
                {
                    iEndpoints = endpoints;
                    UpdateItems();
                }
            );
            // The watched value is not used; UpdateItems reads SelectedEndpoints afresh.
            iSelectedEndpointsWatcher = iModel.Media.SelectedMusicEndpoints.CreateWatcher(selected => UpdateItems());
            // A BehaviorSubject, so a subscriber that comes after initialisation still gets the
            // current true.
            iTabLoaded = new BehaviorSubject<bool>(false);
        }

        public bool TabSelected
        {
            get { return Parameters.Selected; }
            set { Parameters.Selected = value; }
        }

        protected override void OnInitialised()
        {
            base.OnInitialised();

            iTabLoaded.OnNext(true);
        }

        public void Dispose()
        {
            iEndpointsWatcher.Dispose();
            iSelectedEndpointsWatcher.Dispose();
            iTabLoaded.Dispose();
        }

        private void UpdateItems()
        {
            // Items follow the model's list, not the available endpoints, and are matched by Id: a
            // listed server with id "b" is available only when some MusicEndpoints entry has id
            // "b".
            iItems = iModel.Media.SelectedEndpoints.Select(s => new MediaEndpointItem(s, iEndpoints.Any(e => e.Id == s.Id))).ToList();
            // The whole list is replaced, so the binding is told to read Items again.
            RaisePropertyChanged(() => Items);
        }

        public IList<MediaEndpointItem> Items
        {
            get { return iItems; }
        }

        public ICommand CommandSelect
        {
            get {
                // A new command object is made on every read of the property.
                return new MvxCommand<MediaEndpointItem>(
                    item => {
                        // A selected item is always removed, available or not; an unselected,
                        // unavailable item changes nothing and only refreshes the list.
                        if (item.Selected)
                        {
                            iModel.Media.RemoveSelected(item.Id);
                        }
                        else if (item.Available)
                        {
                            // AddSelected knows only the servers on the network now.
                            iModel.Media.AddSelected(item.Id);
                        }
                        // The list is rebuilt at once instead of waiting for the selection
                        // watcher.
                        UpdateItems();
                    }
                );
            }
        }

        public string Title
        {
            // Resolved on every read, with "Media Servers" passed as the default text.
            get { return Mvx.Resolve<ILocalisedTextProvider>().Text(kTabMediaServers, "Media Servers"); }
        }

        public override bool IsRoot
        {
            get { return false; }
        }

        public IObservable<bool> TabLoaded
        {
            get { return iTabLoaded; }
        }
    }
}
