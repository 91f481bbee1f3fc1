using System;
using System.Windows.Input;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;
using CyreTro.Os.App;

namespace Kazoo.Core.Playlists
{
    /// <summary>
    /// An implementation of a <see cref="IPlaylistHeader"/> based on a <see cref="IMediaDatumItem"/>
    /// </summary>
    public abstract class PlaylistMediaDatumItem : MediaDatumItem, IPlaylistItem
    {
        /// <summary>
        /// A reference to the parent <see cref="IPlaylistViewModel"/>
        /// </summary>
        protected readonly IPlaylistViewModel iPlaylistViewModel;
        /// <summary>
        /// Backs Selected; kept locally so only a real change of value raises a notification.
        /// </summary>
        private bool iChecked;
        /// <summary>
        /// Cached favourite state, read once at construction and refreshed whenever the favourites
        /// manager reports a change.
        /// </summary>
        private bool iIsFavourited;

        /// <summary>
        /// Creates a new instance of a <see cref="PlaylistMediaDatumItem"/>
        /// </summary>
        /// <param name="aPlaylistViewModel">A reference to the parent <see cref="IPlaylistViewModel"/></param>
        /// <param name="aMediaDatumItem">The media preset to base this item on</param>
        /// <param name="aGroupIndex">The index of the group in the playlist of all items</param>
        /// <param name="aPosition">The position of the media datum in the playlist</param>
        public PlaylistMediaDatumItem(IPlaylistViewModel aPlaylistViewModel, IMediaDatumItem aMediaDatumItem,
            int aGroupIndex, uint aPosition) : base(aMediaDatumItem.MediaDatum, aMediaDatumItem.Index)
        {
            iPlaylistViewModel = aPlaylistViewModel;
            MediaDatumItem = aMediaDatumItem;
            GroupIndex = aGroupIndex;
            Position = aPosition;
            // Reads the initial state before subscribing, so the item shows the correct favourite
            // state even if no change event ever arrives.
            iIsFavourited = iPlaylistViewModel.MediaEndpointFavouritesManager.IsFavourited(MediaDatumItem.Metadata);
            // This subscription ties the item to the favourites manager; it is removed only in
            // Dispose, so an item that is never disposed keeps receiving events.
            iPlaylistViewModel.MediaEndpointFavouritesManager.EventFavouritesChanged += OnFavouritesChanged;
        }

        /// <summary>
        /// Guards the unsubscribe so repeated Dispose calls do not detach the handler more than
        /// once.
        /// </summary>
        private bool disposed = false;
        protected override void Dispose(bool disposing)
        {
            // The base class is disposed on every call, including finalizer calls where disposing
            // is false; only the unsubscribe is skipped in that case.
            base.Dispose(disposing);
            if (disposing)
            {
                if (!disposed)
                {
                    disposed = true;
                    iPlaylistViewModel.MediaEndpointFavouritesManager.EventFavouritesChanged -= OnFavouritesChanged;
                }
            }
        }

        /// <summary>
        /// The media datum item this playlist item is based on
        /// </summary>
        public IMediaDatumItem MediaDatumItem { get; set; }

        #region implementation of IPlaylistHeader
        /// <see cref="IPlaylistHeader" />
        /// <remarks>Sets GroupIndex</remarks>
        public int GroupIndex { get; set; }
        /// <see cref="IPlaylistHeader" />
        /// <remarks>Sets IsCompilation</remarks>
        public bool IsCompilation { get; set; }
        /// <see cref="IPlaylistHeader" />
        public uint Track { get { return MediaDatumItem.Index; } }
        /// <see cref="IPlaylistHeader" />
        public uint Position { get; set; }

        #endregion

        #region implementation of IPlaylistItem
        /// <see cref="IPlaylistItem" />
        public ICommand CommandFavourite
        {
            get
            {
                // A new command is built on every get, so bindings that read the property
                // repeatedly each hold their own instance.
                return new MvxCommand(() => {
                    // The local state flips before the manager is asked, so the requested value is
                    // always the opposite of what was shown.
                    iIsFavourited = !iIsFavourited;
                    // The callback runs only when the manager reports completion; IsFavourited is
                    // not announced until then, even though the field already holds the new value.
                    iPlaylistViewModel.MediaEndpointFavouritesManager.SetFavourited(Metadata, iIsFavourited, () =>
                    {
                        var iMessenger = Mvx.Resolve<IMvxMessenger>();
                        // The notice is chosen from the value at the moment of the callback; a
                        // favourites-changed event that arrives first could alter it.
                        iMessenger.Publish(new MessageNotification(this, EMessageNotificationType.Success, iIsFavourited ? EMessageNotification.FavouritedSingleSuccess : EMessageNotification.UnFavouritedSingleSuccess));
                        RaisePropertyChanged(() => IsFavourited);
                    });
                });
            }
        }

        public bool IsFavourited { get { return iIsFavourited; } }

        private void OnFavouritesChanged(object sender, EventArgs e)
        {
            // Re-reads from the manager rather than toggling, so changes made elsewhere replace
            // any local state.
            iIsFavourited = iPlaylistViewModel.MediaEndpointFavouritesManager.IsFavourited(Metadata);
            RaisePropertyChanged(() => IsFavourited);
            // CanFavourite is computed on each read, so a change to the favourites set may also
            // change whether this item can be favourited.
            RaisePropertyChanged(()=> CanFavourite);
        }

        /// <see cref="IPlaylistItem" />
        public override bool CanFavourite { get { return iPlaylistViewModel.MediaEndpointFavouritesManager.CanFavourite(Metadata); } }
        #endregion

        #region implementation of IObservableMediaPresetItem

        /// <see cref="IObservableMediaPresetItem"/>
        public IMediaPreset MediaPreset { get { return null; } }

        /// <see cref="ObservableMediaPresetItem"/>
        public bool Playing { get { return false; } }

        /// <see cref="ObservableMediaPresetItem"/>
        public bool Buffering { get { return false; } }

        /// <see cref="IObservableMediaPresetItem"/>
        public bool LastSelected { get { return false; } }

        /// <see cref="IPlaylistItem"/>
        public bool IsActive { get { return false; } }

        /// <see cref="IObservableMediaPresetItem"/>
        public bool Selected
        {
            get { return iChecked; }
            set
            {
                var lastState = iChecked;
                iChecked = value;
                // Raises the notification only on an actual change; assigning the same value does
                // nothing.
                if (lastState != value)
                {
                    RaisePropertyChanged(() => Selected);
                }
            }
        }
        #endregion
    }
}
