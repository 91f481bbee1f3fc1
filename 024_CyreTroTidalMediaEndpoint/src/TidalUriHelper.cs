/*
 * Recognises Tidal track links in a media item's Uri tag and extracts the numeric track id from
 * them.
 */
using System;
using CyreTro.Os.App;

namespace CyreTro.Tidal.MediaEndpoint
{
    internal class TidalUriHelper
    {
        private readonly ITagManager iTagManager;

        public TidalUriHelper(ITagManager aTagManager)
        {
            iTagManager = aTagManager;
        }

        public bool IsTrack(IMediaDatum aMediaDatum)
        {
            // The null check runs first so an item with no Uri tag is simply not a track; the
            // prefix match is case-sensitive.
            return aMediaDatum[iTagManager.Audio.Uri] != null &&
                   aMediaDatum[iTagManager.Audio.Uri].Value.StartsWith("tidal://track?");
        }

        public uint GetTrackId(IMediaDatum aMediaDatum)
        {
            Do.Assert(IsTrack(aMediaDatum));

            var uri = aMediaDatum[iTagManager.Audio.Uri].Value;
            var query = uri.Substring("tidal://track?".Length);
            var dict = Lri.ParseQuery(query);
            return uint.Parse(dict["trackId"]);
        }
    }
}
