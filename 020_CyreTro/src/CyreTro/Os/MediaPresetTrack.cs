using System;
using System.Threading.Tasks;
using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// An entry of a device's list (a playlist track, a radio preset, a disc track) as a preset.
    /// It is its own identifier: the device's id of the entry as a string. Playing it asks the
    /// service to play it.
    /// </summary>
    public class MediaPresetTrack : MediaPreset, IMediaPresetIdentifier
    {
        private readonly Func<MediaPresetTrack, Task> iPlay;

        public MediaPresetTrack(uint aIndex, uint aTrackId, string aUri, IMediaMetadata aMetadata, bool aPlaying, Func<MediaPresetTrack, Task> aPlay)
            : base(aMetadata)
        {
            Index = aIndex;
            TrackId = aTrackId;
            Uri = aUri;
            Playing = aPlaying;
            Selected = aPlaying;
            iPlay = aPlay;
        }

        public uint TrackId { get; }
        public string Uri { get; }
        public string Id => TrackId.ToString();

        /// <summary>
        /// The same entry at another place in the list, playing or not.
        /// </summary>
        public MediaPresetTrack At(uint aIndex, bool aPlaying)
        {
            return new MediaPresetTrack(aIndex, TrackId, Uri, this, aPlaying, iPlay);
        }

        public override Task Play()
        {
            return iPlay(this);
        }

        public override IMediaPresetIdentifier CreateIdentifier()
        {
            return this;
        }
    }
}
