using System.Collections.Generic;
using System.Linq;
using Ralvivel.Objects;
using CyreTro.Os.App;
using CyreTro.Os.App.Pins;

namespace Ralvivel.MediaEndpoint
{
    internal static class MediaDatumExtensions
    {
        #region Image Url Support
        /// <summary>
        /// Artwork is added smallest first, so in the datum's artwork values a larger image always
        /// comes after a smaller one. An image must be larger than minSize in both height and
        /// width; an image exactly equal to minSize is skipped.
        /// </summary>
        public static void AddImageUrls(this MediaDatum datum,ITag artworkTag, IEnumerable<IImage> images, int minSize)
        {
            // sort ascending, from smallest to largest
            if (images == null)
                return;
                
            foreach (var image in images.OrderBy(x => x.Height))
            {
                // make sure it's at least bigger than minSize
                if (image.Height <= minSize || image.Width <= minSize)
                    continue;

                // ok, it's a big enough image
                datum.Add(artworkTag, image.Url);
            }
        }
        #endregion
        #region Favouriting Support
        /// <summary>
        /// Only the first favourite or unfavourite action counts. An unfavourite action means the
        /// item is already a favourite. If neither action is present, no tags are added.
        /// </summary>
        public static void AddFavouritingInformation(this MediaDatum datum, ITagManager tagManager, IEnumerable<IAction> actions)
        {
            var actionFound = false;
            var currentlyFavourited = false;
            var url = string.Empty;

            if (actions == null)
                return;

            // go through all the actions an object can have
            foreach (var action in actions)
            {
                // if we can favourite
                if (action.IsFavouriteAction())
                {
                    actionFound = true;
                    currentlyFavourited = false;
                    url = action.Url;
                    break;
                }
                if (action.IsUnfavouriteAction())
                {
                    actionFound = true;
                    currentlyFavourited = true;
                    url = action.Url;
                    break;
                }

            }

            // if we found a favourite or unfavourite action, add them to the datum
            if (actionFound)
            {
                // The value is written as a bool string, either "True" or "False".
                datum.Add(tagManager.Audio.Favourited, currentlyFavourited.ToString());
                datum.Add(tagManager.Browse.Favourites, url);
            }
        }
        #endregion
        #region Playlist Support
        /// <summary>
        /// An action is matched to add-to first, then remove-from, then delete, so each action adds
        /// at most one tag. Several actions of the same kind each add their own URL.
        /// </summary>
        public static void AddPlaylistManagementInformation(this MediaDatum datum, ITagManager tagManager, IEnumerable<IAction> actions)
        {
            // no actions of interest, bail
            if (actions == null)
                return;

            foreach (var action in actions)
            {
                // add to playlist logic
                if (action.CanAddToPlaylist())
                {
                    datum.Add(tagManager.Playlist.AddTo, action.Url);
                }
                // remove from playlist
                else if (action.CanRemoveFromPlaylist())
                {
                    datum.Add(tagManager.Playlist.RemoveFrom, action.Url);
                }
                else if (action.CanDeletePlaylist())
                {
                    datum.Add(tagManager.Playlist.Delete, action.Url);
                }
            }
        }
        #endregion

        /// <summary>
        /// Adds nothing unless a device id is present, along with either an item URL or a radio id.
        /// </summary>
        public static void AddPinInformation(this MediaDatum datum, ITagManager tagManager, EPinType pinType, string pinMode, string itemUrl, string deviceId, string radioId = null)
        {
            // radio or item url must be present
            if (string.IsNullOrEmpty(radioId) && string.IsNullOrEmpty(itemUrl))
                return;

            // device must be connected
            if (string.IsNullOrEmpty(deviceId))
                return;

            // build the pin dictionary, based on whats supplied
            var pinDict = new Dictionary<string, string>
            {
                {"deviceId", deviceId}
            };
            // Keys are only added when they have a value, so the pin URI carries only what was
            // supplied.
            if (!string.IsNullOrEmpty(radioId))
            {
                pinDict.Add("radioId", radioId);
            }
            if (!string.IsNullOrEmpty(itemUrl))
            {
                pinDict.Add("url", itemUrl);
            }

            // create a pin uri from the settings given
            var uri = PinHelpers.BuildPinUri(pinMode, pinType, pinDict);
            datum.Add(tagManager.Pins.Mode, pinMode);
            datum.Add(tagManager.Pins.Type, pinType.ToTypeString());
            datum.Add(tagManager.Pins.Uri, uri);
        }
    }
}
