/*
 * Lets the user add a set of media items either to an existing playlist or to a new playlist with
 * a typed name. Init records the source endpoint id and deserializes the items from JSON, and a
 * watcher keeps the current endpoint object up to date. A second watcher, started in the
 * constructor, keeps the list of playlists on offer. Both commands go through CollectTracks, which
 * expands the items into tracks asynchronously, drops unavailable ones, hands them to the playlist
 * manager and then closes the view. Saving is raised while a collection runs, so CanSave reports
 * false until it finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ICommand = System.Windows.Input.ICommand;

using telreRen;

using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Messenger;
using MvvmCross.Platform;

using CyreTro.Os.App;

using Kazoo.Core.ViewModels.Types;

namespace Kazoo.Core
{
    public class AddToViewModel : SuspendableMvxViewModel, IDisposable
    {
        private readonly IModel iModel;
        private readonly ILocalisedTextProvider iLocalisedTextProvider;
        /// <summary>
        /// Watches the model's playlist list from construction onwards and is released in Dispose.
        /// </summary>
        private readonly IDisposable iWatcher;
        private IEnumerable<IPlaylist> iPlaylists;
        private string iMediaEndpointId;
        /// <summary>
        /// Set only when Init receives a non-empty endpoint id, and null otherwise, which is why
        /// Dispose checks it before releasing it.
        /// </summary>
        private IDisposable iEndpointWatcher;
        /// <summary>
        /// Holds the latest endpoint pushed by iEndpointWatcher. It stays null when Init got no id,
        /// and that null is what CollectTracks passes to the collector.
        /// </summary>
        private IProxyMediaEndpoint iMediaEndpoint;
        private string iName;
        /// <summary>
        /// The items to add, as deserialized in Init. Init has to run before either command,
        /// because CollectTracks reads this list.
        /// </summary>
        private IList<IMediaDatum> iDatums;
        private bool iSaving;
        /// <summary>
        /// Its token is handed to every collection started by CollectTracks.
        /// </summary>
        private readonly CancellationTokenSource cancellationTokenSource;
        private bool disposed;

        public AddToViewModel(IModel aModel)
        {
            this.iModel = aModel;
            this.iName = string.Empty;
            this.iSaving = false;
            this.iLocalisedTextProvider = Mvx.Resolve<ILocalisedTextProvider>();

            this.cancellationTokenSource = new CancellationTokenSource();
            // Each notification replaces the whole playlist list and raises Playlists, so a bound
            // list refreshes.
            this.iWatcher = this.iModel.PlaylistManager.WatchablePlaylists.CreateWatcher(playlists =>
            {
                this.iPlaylists = playlists;
                this.RaisePropertyChanged(() => this.Playlists);
            });
        }

        #region IDisposable
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Acts only on explicit disposal, and only once, because the disposed flag turns later
        /// calls into no-ops. It releases the token source, then the endpoint watcher if one
        /// exists, then the playlist watcher.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (!this.disposed)
                {
                    this.disposed = true;

                    this.cancellationTokenSource.Dispose();

                    if (this.iEndpointWatcher != null)
                    {
                        this.iEndpointWatcher.Dispose();
                        this.iEndpointWatcher = null;
                    }

                    this.iWatcher.Dispose();
                }
            }
        }
        #endregion

        public string Name
        {
            get
            {
                return this.iName;
            }
            set
            {
                this.iName = value;
                // Only CanSave is notified because it is derived from the name. For example,
                // clearing the name to an empty string turns CanSave false.
                this.RaisePropertyChanged(() => this.CanSave);
            }
        }

        public bool CanSave
        {
            get
            {
                // True only with a non-empty name and no collection running. For example, a name
                // of "Mix" gives true, but the same name while iSaving is true gives false.
                return (!string.IsNullOrEmpty(this.Name) && !this.iSaving);
            }
        }

        public bool Saving
        {
            get
            {
                return this.iSaving;
            }
        }

        public IEnumerable<IPlaylist> Playlists
        {
            get
            {
                return (this.iPlaylists);
            }
        }

        public void Init(string aMediaEndpointId, string aDatumsJson)
        {
            this.iMediaEndpointId = aMediaEndpointId;

            if (!string.IsNullOrEmpty(aMediaEndpointId))
            {
                this.iEndpointWatcher = this.iModel.MediaEndpointManager.MediaEndpoint(aMediaEndpointId).CreateWatcher(endpoint =>
                {
                    this.iMediaEndpoint = endpoint.Value;
                });
            }

            this.iDatums = this.iModel.TagManager.DeserializeDatums(aDatumsJson);
        }

        #region Commands

        #region CommandSet

        public ICommand CommandSet
        {
            get
            {
                // Each read of the property builds a new command. Its parameter is the playlist
                // the user picked to append to.
                return new MvxCommand<IPlaylist>(p =>
                {
                    CollectTracks(tracks =>
                    {
                        // The playlist title is looked up through the tag manager's title tag and
                        // used in the notifications below.
                        string name = p.MediaDatum[this.iModel.TagManager.Playlist.Title].Value;
                        var messenger = Mvx.Resolve<IMvxMessenger>();
                        this.iModel.PlaylistManager.AppendTracks(p, tracks, (n) =>
                        {
                            // Two or more tracks give the plural message with the count, e.g. 3
                            // tracks gives (3, name); one track or none gives the singular
                            // message.
                            if (tracks.Count() > 1)
                            {
                                messenger.Publish(new MessageNotification(this, EMessageNotificationType.Success, EMessageNotification.AppendPlaylistTracksSuccess, tracks.Count(), name));
                            }
                            else
                            {
                                messenger.Publish(new MessageNotification(this, EMessageNotificationType.Success, EMessageNotification.AppendPlaylistTrackSuccess, name));
                            }
                        }, e =>
                        {
                            messenger.Publish(new MessageNotification(this, EMessageNotificationType.Error, EMessageNotification.CreatePlaylistFailed, e.Message));
                        });
                    });
                });
            }
        }

        #endregion CommandSet

        #region CommandSave

        public ICommand CommandSave
        {
            get
            {
                return new MvxCommand(() =>
                {
                    CollectTracks(tracks =>
                    {
                        var messenger = Mvx.Resolve<IMvxMessenger>();
                        this.iModel.PlaylistManager.CreatePlaylist(tracks, this.iName, (p) =>
                        {
                            if (tracks.Count() > 1)
                            {
                                // Here the name comes before the count, which is the reverse of
                                // the append message's argument order.
                                messenger.Publish(new MessageNotification(this, EMessageNotificationType.Success, EMessageNotification.CreatePlaylistTracksSuccess, this.iName, tracks.Count()));
                            }
                            else
                            {
                                messenger.Publish(new MessageNotification(this, EMessageNotificationType.Success, EMessageNotification.CreatePlaylistTrackSuccess, this.iName));
                            }
                        }, e =>
                        {
                            messenger.Publish(new MessageNotification(this, EMessageNotificationType.Error, EMessageNotification.CreatePlaylistFailed, e.Message));
                        });
                    });
                });
            }
        }

        #endregion CommandSave

        #region CommandCancel

        #region CancelCommand
        public ICommand CommandCancel
        {
            get
            {
                return new MvxCommand(() =>
                {
                    // Closes without starting a collection, so nothing is added.
                    Close(this);
                });
            }
        }
        #endregion

        #endregion CommandCancel

        #endregion Commands

        #region Methods

        #region CollectTracks

        /// <summary>
        /// Marks the view as saving, starts an asynchronous track collection over iDatums from
        /// iMediaEndpoint, and hands the filtered results to aCallback when it completes. The
        /// callback therefore runs on the continuation, not on the caller's thread.
        /// </summary>
        private void CollectTracks(Action<IEnumerable<IMediaDatum>> aCallback)
        {
            this.iSaving = true;
            this.RaisePropertyChanged(() => this.Saving);
            this.RaisePropertyChanged(() => this.CanSave);

            var results = new List<IMediaDatum>();

            // A fresh tag manager, policy and collector are built for every call, and the
            // collector is released in the finally block below.
            var policy = new StandardTrackCollectorPolicy(new TagManager(), 1000);
            var collector = new TrackCollector(this.iModel.WatchableThread, policy);

            // Only the current UI language is passed, as the single entry of the language array.
            var task = collector.Collect(this.iMediaEndpoint, this.iDatums, this.cancellationTokenSource.Token, new[] { this.iLocalisedTextProvider.Language });
            // This continuation runs whatever the outcome of the collection task; t.Result
            // rethrows if the task faulted or was cancelled, in which case Saving is cleared and
            // an error is shown instead of running the callback.
            task.ContinueWith(t =>
            {
                try
                {
                    foreach (var datum in t.Result)
                    {
                        // Unavailable items are recognised by reference to the shared instance and
                        // skipped. For example, five results with two unavailable leave three for
                        // the callback.
                        if (datum != UnavailableMediaDatum.Instance)
                        {
                            results.Add(datum);
                        }
                    }

                    // Close runs only after the callback returns. An exception thrown inside the
                    // callback also lands in the catch, so the view stays open and an error is
                    // shown.
                    aCallback(results);

                    this.iSaving = false;
                    this.RaisePropertyChanged(() => this.Saving);
                    this.RaisePropertyChanged(() => this.CanSave);
                    Close(this);
                }
                catch (Exception e)
                {
                    this.iSaving = false;
                    this.RaisePropertyChanged(() => this.Saving);
                    this.RaisePropertyChanged(() => this.CanSave);
                    // GetBaseException unwraps the AggregateException that t.Result throws, so the
                    // message shown is that of the underlying error.
                    Mvx.Resolve<IMvxMessenger>().Publish(new MessageNotification(this, EMessageNotificationType.Error, EMessageNotification.CreatePlaylistFailed, e.GetBaseException().Message));
                }
                finally
                {
                    // Runs on both the success path and the failure path.
                    collector.Dispose();
                }
            });
        }
        #endregion CollectTracks

        #endregion
    }
}
