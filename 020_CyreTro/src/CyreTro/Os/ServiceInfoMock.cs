using System;
using System.Collections.Generic;
using System.Linq;
using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// In-memory Info service. Words: metadata [title words] (none disables it), metatext [text
    /// words] (likewise), details &lt;duration&gt; &lt;bitrate&gt; &lt;bitdepth&gt;
    /// &lt;samplerate&gt; &lt;lossless&gt; &lt;codec&gt;. The device's playlist and radio report here
    /// what they play.
    /// </summary>
    public class ServiceInfoMock : ServiceInfo
    {
        private readonly ServiceTimeMock iTime;

        public ServiceInfoMock(IInjectorDevice aDevice, meldaTo.ILog aLog, ServiceTimeMock aTime = null)
            : base(aDevice, aLog)
        {
            iTime = aTime;
        }

        /// <summary>
        /// Reports the item the device starts to play (null for none), as a player does: its
        /// metadata, no metatext, and for a track details with its length (its duration tag in
        /// seconds, 0 without one), for a stream none; the device's Time service, when given one,
        /// starts a track of that length.
        /// </summary>
        internal void Play(IMediaMetadata aMetadata, bool aTrack)
        {
            uint.TryParse(aTrack ? aMetadata[Device.Network.TagManager.Audio.Duration]?.Value : null, out uint duration);
            iMetadata.Update(new InfoMetadata(aMetadata));
            iMetatext.Update(new InfoMetatext(null));
            iDetails.Update(aTrack ? new InfoDetails(true, duration, 0, 0, 0, false, null) : InfoDetails.Disabled);
            iTime?.Track(duration);
        }

        public override void Execute(IEnumerable<string> aValue)
        {
            string[] words = aValue.ToArray();
            switch (words[0].ToLowerInvariant())
            {
                case "metadata":
                    iMetadata.Update(new InfoMetadata(Titled(words)));
                    break;
                case "metatext":
                    iMetatext.Update(new InfoMetatext(Titled(words)));
                    break;
                case "details":
                    iDetails.Update(new InfoDetails(true, uint.Parse(words[1]), uint.Parse(words[2]), uint.Parse(words[3]),
                        uint.Parse(words[4]), bool.Parse(words[5]), words[6]));
                    break;
                default:
                    throw new NotSupportedException();
            }
        }

        private IMediaMetadata Titled(string[] aWords)
        {
            if (aWords.Length < 2)
            {
                return null;
            }
            var metadata = new MediaMetadata();
            metadata.Add(Device.Network.TagManager.Audio.Title, string.Join(" ", aWords.Skip(1)));
            return metadata;
        }
    }
}
