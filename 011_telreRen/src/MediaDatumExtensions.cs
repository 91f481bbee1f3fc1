/*
 * Reads a datum's value for a tag, giving an empty string instead of null when the tag is absent.
 */
using System;

using CyreTro.Os.App;

namespace telreRen
{
    static class MediaDatumExtensions
    {
        public static string TagValue(this IMediaDatum aDatum, ITag aTag)
        {
            if (aDatum[aTag] != null)
            {
                return aDatum[aTag].Value;
            }
            return String.Empty;
        }
    }
}
