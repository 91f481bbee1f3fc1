using System;
using System.Windows.Input;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;
using CyreTro.Os.App;

namespace Kazoo.Core.Playlists
{
    /// <summary>
    /// An implementation of a <see cref="IPlaylistHeader"/> based on a <see cref="IMediaPreset"/>
    /// </summary>
    public abstract class PlaylistMediaPresetItem : MediaPresetItem, IPlaylistItem
    {
        /// <summary>
        /// A reference to the parent <see cref="IPlaylistViewModel"/>
        /// </summary>
        protected readonly IPlaylistViewModel iPlaylistViewModel;
        private bool iChecked;
        private bool iIsFavourited;

        /// <summary>
        /// Creates a new instance of a <see cref="PlaylistMediaPresetItem"/>
        /// </summary>
        /// <param name="aPlaylistViewModel">A reference to the parent <see cref="IPlaylistViewModel"/></param>
        /// <param name="aMediaPreset">The media preset to base this item on</param>
        /// <param name="aGroupIndex">The index of the group in the playlist of all items</param>
        public PlaylistMediaPresetItem(IPlaylistViewModel aPlaylistViewModel, IMediaPreset aMediaPreset, int aGroupIndex)
            : base(aMediaPreset)
        {
            iPlaylistViewModel = aPlaylistViewModel;
            GroupIndex = aGroupIndex;
            // Cached favourite state is taken from the preset's metadata before subscribing, so
            // the first display is correct without an event.
            iIsFavourited = iPlaylistViewModel.MediaEndpointFavouritesManager.IsFavourited(Metadata);
            // The handler is detached only in Dispose; items that are never disposed stay attached
            // to the favourites manager.
            iPlaylistViewModel.MediaEndpointFavouritesManager.EventFavouritesChanged += OnFavouritesChanged;
        }

        /// <summary>
        /// Makes Dispose idempotent for the unsubscribe step; base disposal still runs on every
        /// call.
        /// </summary>
        private bool disposed = false;
        protected override void Dispose(bool disposing)
        {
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

        #region implementation of IPlaylistHeader
        /// <see cref="IPlaylistHeader" />
        /// <remarks>Sets GroupIndex</remarks>
        public int GroupIndex { get; set; }
        /// <see cref="IPlaylistHeader" />
        /// <remarks>Sets IsCompilation</remarks>
        public bool IsCompilation { get; set; }
        /// <see cref="IPlaylistHeader" />
        public uint Track { get { return Index; } }
        /// <see cref="IPlaylistHeader" />
        public uint Position { get; set; }

        #endregion

        #region implementation of IPlaylistItem
        /// <see cref="IPlaylistItem" />
        public override bool Selected
        {
            get { return iChecked; }
            set
            {
                var lastState = iChecked;
                iChecked = value;
                // Only a change of value raises Selected, so repeated assignments from list
                // refreshes do not trigger redundant UI updates.
                if (lastState != value)
                {
                    RaisePropertyChanged(() => Selected);
                }
            }
        }

        /// <see cref="IPlaylistItem" />
        public bool IsFavourited { get { return iIsFavourited; } }

        /// <see cref="IPlaylistItem" />
        public ICommand CommandFavourite
        {
            get
            {
                // Built fresh on each get; the lambda captures this item, so the toggle applies to
                // the preset it wraps.
                return new MvxCommand(() => {
                    iIsFavourited = !iIsFavourited;
                    // The field is flipped at once, but IsFavourited is raised only when the
                    // manager calls back; if the call never completes, the view keeps the old
                    // value.
                    iPlaylistViewModel.MediaEndpointFavouritesManager.SetFavourited(Metadata, iIsFavourited, ()=>
                    {
                        var iMessenger = Mvx.Resolve<IMvxMessenger>();
                        iMessenger.Publish(new MessageNotification(this, EMessageNotificationType.Success, iIsFavourited ? EMessageNotification.FavouritedSingleSuccess : EMessageNotification.UnFavouritedSingleSuccess));
                        RaisePropertyChanged(() => IsFavourited);
                    });
                });
            }
        }

        /// <see cref="IPlaylistItem" />
        public bool CanFavourite { get { return iPlaylistViewModel.MediaEndpointFavouritesManager.CanFavourite(Metadata); } }
        #endregion
        private void OnFavouritesChanged(object sender, EventArgs e)
        {
            // Replaces the cached state from the manager, so favourites changed on another client
            // or view overwrite the local toggle.
            iIsFavourited = iPlaylistViewModel.MediaEndpointFavouritesManager.IsFavourited(Metadata);
            RaisePropertyChanged(() => IsFavourited);
            // Announced together with IsFavourited because CanFavourite is derived from the
            // manager on each read.
            RaisePropertyChanged(() => CanFavourite);
        }
    }
}
