using System.Linq;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Collects tracks and episodes (data with no type, or of type episode, that have a URI) and
    /// browses into every other datum, up to aMaxTracks tracks.
    /// </summary>
    public class StandardTrackCollectorPolicy : ITrackCollectorPolicy
    {
        private readonly ITagManager iTagManager;

        public StandardTrackCollectorPolicy(ITagManager aTagManager, uint aMaxTracks)
        {
            iTagManager = aTagManager;
            MaxTracks = aMaxTracks;
        }

        public uint MaxTracks { get; }

        public bool CanExpand(IMediaDatum aDatum) => !IsTrack(aDatum);

        public bool CanPlay(IMediaDatum aDatum) => IsTrack(aDatum) && !string.IsNullOrEmpty(aDatum[iTagManager.Audio.Uri]?.Value);

        private bool IsTrack(IMediaDatum aDatum)
        {
            return !aDatum.Type.Any() || (aDatum.Type.Count() == 1 && aDatum.Type.First() == iTagManager.Audio.Episode);
        }
    }
}
