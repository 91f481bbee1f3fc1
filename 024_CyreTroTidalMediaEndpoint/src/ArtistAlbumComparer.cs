/*
 * Orders an artist's albums by their audio Type tag, following the declaration order of the
 * private enum. EP and SINGLE compare as equal. A pair also compares equal when either type is
 * missing or is not an enum name, so such items keep no defined position relative to the others.
 */
using System;
using System.Collections.Generic;
using CyreTro.Os.App;

namespace CyreTro.Tidal.MediaEndpoint
{
    internal class ArtistAlbumComparer : IComparer<IMediaDatum>
    {
        /// <summary>
        /// Declaration order is the sort order: ALBUM(0), EP(1), SINGLE(2), COMPILATION(3).
        /// Enum.TryParse is case-sensitive here, so a tag value must match a name exactly, such as
        /// "ALBUM".
        /// </summary>
        private enum EAlbumTypeFilterInternal
        {
            ALBUM,
            EP,
            SINGLE,
            COMPILATION
        }

        private readonly ITagManager iTagManager;

        public ArtistAlbumComparer(ITagManager aTagManager)
        {
            iTagManager = aTagManager;
        }

        public int Compare(IMediaDatum x, IMediaDatum y)
        {
            string xTagValue = GetTagValue(x, iTagManager.Audio.Type);
            string yTagValue = GetTagValue(y, iTagManager.Audio.Type);

            if (xTagValue.CompareTo(yTagValue) != 0)     // If compares are same, can just return 0. If not same, need to do special rules.
            {
                EAlbumTypeFilterInternal xAlbumType;
                EAlbumTypeFilterInternal yAlbumType;

                // If x fails to parse, y is never parsed and the comparison falls through to
                // return 0.
                if (Enum.TryParse(xTagValue, out xAlbumType) &&
                    Enum.TryParse(yTagValue, out yAlbumType))
                {
                    // Deal with any special cases - EP and SINGLE should be considered same
                    if ((xAlbumType == EAlbumTypeFilterInternal.EP && yAlbumType == EAlbumTypeFilterInternal.SINGLE) ||
                        (xAlbumType == EAlbumTypeFilterInternal.SINGLE && yAlbumType == EAlbumTypeFilterInternal.EP))
                    {
                        return 0;
                    }
                    else      // Otherwise use Enum ordering to sort
                    {
                        // Compares the underlying values, so ALBUM against COMPILATION gives 0 vs
                        // 3, a negative result, and the album sorts first.
                        return xAlbumType.CompareTo(yAlbumType);
                    }
                }
            }

            // Reached when the type strings are identical or when either one is not an enum name.
            return 0;

        }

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
