/*
 * A page of tracks: Offset and Limit give the window and Total the overall count, so TrackList may
 * hold fewer than Total.
 */
using System.Collections.Generic;
namespace CyreTro.Qobuz
{
    public interface ITracks
    {
        long Offset { get;}
        long Limit { get;}
        long Total { get; }
        List<ITrack> TrackList { get; }
    }
}
