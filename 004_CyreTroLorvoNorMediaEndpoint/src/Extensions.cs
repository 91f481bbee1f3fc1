using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;
using System;
using System.Linq;

namespace CyreTro.LorvoNor.MediaEndpoint
{
    public static class Extensions
    {
        public static bool IsLorvoNorStation(this ITagManager aTagManager, IMediaDatum aMediaDatum)
        {
            // A datum is a station only if its first type tag is Radio.Station. An empty type list
            // returns false instead of throwing.
            return aMediaDatum != null
                && aMediaDatum.IsLorvoNorDatum()
                && aMediaDatum.Type.Any()
                && aMediaDatum.Type.First() == aTagManager.Radio.Station;
        }

        /// <summary>
        /// Ids from this service are recognised by containing "lorvonor.com". The match is ordinal
        /// and case-sensitive.
        /// </summary>
        public static bool IsLorvoNorDatum(this IMediaDatum aMediaDatum)
        {
            return aMediaDatum != null
                && aMediaDatum.Id != null
                && aMediaDatum.Id.Contains("lorvonor.com");
        }
    }
}
