/*
 * Read-only genre data used by IAlbum.Genre and IPlaylist.Genres; Path is a list of numbers and
 * Percent a fractional value.
 */
using System.Collections.Generic;
namespace CyreTro.Qobuz
{
    public interface IGenre
    {
        long Id { get; }
        double Percent { get; }
        string Color { get; }
        string Name { get; }
        string Slug { get; }
        List<long> Path { get; }
    }
}
