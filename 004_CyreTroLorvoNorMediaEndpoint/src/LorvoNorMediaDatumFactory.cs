/*
 * Builds browse-tree datums for categories and channels, with title and artwork written under both
 * the container and the audio tags. Containers and categories carry a path key and value chosen by
 * the caller. Channels are radio-station datums keyed by channel id, marked with their favourite
 * state and given the stream that fits the user's subscription. Artwork paths are resolved against
 * the artwork server URI given at construction.
 */
using System;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;

namespace CyreTro.LorvoNor.MediaEndpoint
{
    /// <summary>
    /// Turns categories and channels into media datums in the browse tree. A channel plays its
    /// premium stream for a paying member and its free stream otherwise.
    /// </summary>
    internal class LorvoNorMediaDatumFactory
    {
        private const string kPremiumStream = "premium";
        private const string kFreeStream = "free";

        private readonly ITagManager iTagManager;
        private readonly IBrowseTreeSupport iBrowseTreeSupport;
        private readonly Uri iArtworkServer;

        public LorvoNorMediaDatumFactory(ITagManager aTagManager, IBrowseTreeSupport aBrowseTreeSupport, string aArtworkServer)
        {
            iTagManager = aTagManager;
            iBrowseTreeSupport = aBrowseTreeSupport;
            // new Uri(string) throws for a malformed or relative address, so a bad artwork server
            // fails here rather than on the first image.
            iArtworkServer = new Uri(aArtworkServer);
        }

        public IMediaDatum CreateContainer(IMediaDatum aParent, string aPathKey, string aPathValue, string aTitle, string aImage, params ITag[] aType)
        {
            var datum = iBrowseTreeSupport.CreateContainer(aParent, aPathKey, aPathValue, aType);
            AddTitleAndArtwork(datum, aTitle, aImage);
            return datum;
        }

        public IMediaDatum CreateCategory(IMediaDatum aParent, string aPathKey, string aPathValue, ICategory aCategory)
        {
            // A category is always typed by the container title tag, whatever its content.
            return CreateContainer(aParent, aPathKey, aPathValue, aCategory.Name, aCategory.Image, iTagManager.Container.Title);
        }

        public IMediaDatum CreateChannel(IMediaDatum aParent, IChannel aChannel, bool aIsFavourite, bool aIsUserSubscribed)
        {
            var datum = iBrowseTreeSupport.CreateRadioStation(aParent, aChannel.Id);
            AddTitleAndArtwork(datum, aChannel.Title, aChannel.Image);
            if (!string.IsNullOrEmpty(aChannel.Description))
            {
                datum.Add(iTagManager.Audio.Description, aChannel.Description);
            }
            // Always written, as "True" or "False" from bool.ToString.
            datum.Add(iTagManager.Audio.Favourited, aIsFavourite.ToString());

            string stream = null;
            // Only the one stream name is tried: a subscriber's channel with just a "free" stream,
            // or any channel with no Streams at all, gets no Uri tag.
            if (aChannel.Streams != null && aChannel.Streams.TryGetValue(aIsUserSubscribed ? kPremiumStream : kFreeStream, out stream))
            {
                datum.Add(iTagManager.Audio.Uri, stream);
            }
            return datum;
        }

        /// <summary>
        /// Image paths are relative to the artwork server; an empty title or image adds nothing.
        /// </summary>
        private void AddTitleAndArtwork(MediaDatum aDatum, string aTitle, string aImage)
        {
            if (!string.IsNullOrEmpty(aTitle))
            {
                aDatum.Add(iTagManager.Container.Title, aTitle);
                // The title goes under both tags so the datum reads the same whether it is treated
                // as a container or as an audio item.
                aDatum.Add(iTagManager.Audio.Title, aTitle);
            }
            if (!string.IsNullOrEmpty(aImage))
            {
                // Standard Uri joining: with a server path of "/art/", the image "a.png" becomes
                // "/art/a.png"; with "/art" it becomes "/a.png"; an absolute image URI replaces
                // the server entirely.
                var artwork = new Uri(iArtworkServer, aImage).ToString();
                aDatum.Add(iTagManager.Container.Artwork, artwork);
                aDatum.Add(iTagManager.Audio.Artwork, artwork);
            }
        }
    }
}
