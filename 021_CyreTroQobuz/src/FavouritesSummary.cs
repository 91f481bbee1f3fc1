/*
 * Keeps three sequences of string values, for albums, artists and tracks, which the constructor
 * stores and read-only properties return as given.
 */
using System.Collections.Generic;
namespace CyreTro.Qobuz
{
    internal class FavouritesSummary : IFavouritesSummary
    {
        /// <summary>
        /// The sequences are stored by reference, so later changes to a passed list show through
        /// the properties.
        /// </summary>
        public FavouritesSummary(IEnumerable<string> albums, IEnumerable<string> artists, IEnumerable<string> tracks)
        {
            Albums = albums;
            Artists = artists;
            Tracks = tracks;
        }

        public IEnumerable<string> Albums { get; }
        public IEnumerable<string> Artists { get; }
        public IEnumerable<string> Tracks { get; }
    }
}
