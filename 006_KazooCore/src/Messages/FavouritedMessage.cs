/*
 * Messenger message naming the favourited item; the constructor casts its argument to
 * IPlaylistItem, so a non-null item of another type throws.
 */
using System;
using MvvmCross.Plugins.Messenger;
using Kazoo.Core.ViewModels;
using Kazoo.Core.Playlists;

namespace Kazoo.Core.Messages
{
    public class FavouritedMessage : MvxMessage
    {
        public FavouritedMessage(Object sender, object item) : base(sender)
        {
            PlaylistItem = (IPlaylistItem) item;
        }

        public IPlaylistItem PlaylistItem { get; set; }
    }
}
