/*
 * Orders media items for an album track listing: by disc number, then track number, then title.
 * Each value is read through the tag manager's audio tags, and a missing or empty tag becomes an
 * empty string, so the comparisons below never see null.
 */
using System;
using System.Collections.Generic;
using CyreTro.Os.App;

namespace CyreTro.Tidal.MediaEndpoint
{
    internal class AlbumTrackComparer : IComparer<IMediaDatum>
    {
        private readonly ITagManager iTagManager;

        public AlbumTrackComparer(ITagManager aTagManager)
        {
            iTagManager = aTagManager;
        }

        public int Compare(IMediaDatum x, IMediaDatum y)
        {
            string xDiscTag = GetTagValue(x, iTagManager.Audio.Disc);
            string yDiscTag = GetTagValue(y, iTagManager.Audio.Disc);

            string xTrackTag = GetTagValue(x, iTagManager.Audio.Track);
            string yTrackTag = GetTagValue(y, iTagManager.Audio.Track);

            string xTitleTag = GetTagValue(x, iTagManager.Audio.Title);
            string yTitleTag = GetTagValue(y, iTagManager.Audio.Title);
            
            // The string comparison only decides whether the tags differ; the order itself is
            // numeric. If a tag fails to parse, TryParse leaves 0, so a missing disc sorts before
            // disc 1. For example, "2" against "10" differs as strings, then 2 < 10 gives a
            // negative result.
            if (xDiscTag.CompareTo(yDiscTag) != 0)           // Disc tags are different
            {
                uint xDiscNumber;
                uint yDiscNumber;

                uint.TryParse(xDiscTag, out xDiscNumber);
                uint.TryParse(yDiscTag, out yDiscNumber);

                return xDiscNumber.CompareTo(yDiscNumber);   // Compare disc number of each
            }
            else if (xTrackTag.CompareTo(yTrackTag) != 0)    // Track tags are different
            {
                uint xTrackNumber;
                uint yTrackNumber;

                uint.TryParse(xTrackTag, out xTrackNumber);
                uint.TryParse(yTrackTag, out yTrackNumber);

                return xTrackNumber.CompareTo(yTrackNumber);
            }
            else
            {
                // Title order is a culture-sensitive string comparison. It is reached only when
                // both the disc and the track strings match exactly.
                return xTitleTag.CompareTo(yTitleTag);
            }
        }

        /// <summary>
        /// Returns the tag's value, or an empty string when the datum has no such tag or its value
        /// is null or empty.
        /// </summary>
        private string GetTagValue(IMediaDatum aMediaDatum, ITag aTag)
        {
            if (aMediaDatum[aTag] != null &&
                    !string.IsNullOrEmpty(aMediaDatum[aTag].Value))
            {
                return aMediaDatum[aTag].Value;
            }

            return string.Empty;
        }
    }
}
