/*
 * An in-memory disc player that keeps a list of tracks and the id of the current one. Play, next,
 * previous and play-track move that id and set the transport state, each as an action passed to
 * Start. The Execute words change the disc itself: "track" adds a track and "eject" empties the
 * disc. A current id of 0 means no track has been chosen yet, and ejecting sets it back to 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// In-memory disc player. Play needs a disc in and starts at its first track; next and
    /// previous step through the tracks, wrapping round with repeat on and stopping at either end
    /// without. The position in a track is not kept, so seeks change nothing. Words: track
    /// &lt;title words&gt; (adds a track to the disc), eject.
    /// </summary>
    public class ServiceSdpMock : ServiceSdp
    {
        public ServiceSdpMock(IInjectorDevice aDevice, meldaTo.ILog aLog)
            : base(aDevice, aLog)
        {
        }

        /// <summary>
        /// Fails with "no disc" when the track list is empty. Otherwise it keeps the current id, or
        /// takes the first track's id when the id is 0, and then sets Playing.
        /// </summary>
        public override Task Play()
        {
            return Start(() =>
            {
                if (iTracks.Entries.Count == 0)
                {
                    throw new InvalidOperationException("no disc");
                }
                iId.Update(iId.Value == 0 ? iTracks.Entries[0].TrackId : iId.Value);
                iTransportState.Update("Playing");
            });
        }

        /// <summary>
        /// Seeking, repeat and shuffle only update the matching watchable or do nothing; none of
        /// them touches the current id.
        /// </summary>
        public override Task Pause() => Start(() => iTransportState.Update("Paused"));
        public override Task Stop() => Start(() => iTransportState.Update("Stopped"));
        public override Task Previous() => Step(-1);
        public override Task Next() => Step(1);
        public override Task SeekSecondAbsolute(uint aValue) => Start(() => { });
        public override Task SeekSecondRelative(int aValue) => Start(() => { });
        public override Task SetRepeat(bool aValue) => Start(() => iRepeat.Update(aValue));
        public override Task SetShuffle(bool aValue) => Start(() => iShuffle.Update(aValue));

        protected override Task PlayTrack(MediaPresetTrack aTrack)
        {
            return Start(() =>
            {
                iId.Update(aTrack.TrackId);
                iTransportState.Update("Playing");
            });
        }

        /// <summary>
        /// Moves the current id by aBy tracks, where Previous passes -1 and Next passes +1.
        /// </summary>
        private Task Step(int aBy)
        {
            return Start(() =>
            {
                int count = iTracks.Entries.Count;
                // FindIndex gives -1 when the current id is not on the disc, so from there Next
                // lands on index 0.
                int index = iTracks.Entries.ToList().FindIndex(t => t.TrackId == iId.Value) + aBy;
                // With three tracks and the last one current, Next gives index 3, which is out of
                // range. With repeat on, (3 + 3) % 3 = 0 wraps to the first track. Previous from
                // the first track gives -1, and (-1 + 3) % 3 = 2 wraps to the last. The count > 0
                // check keeps the modulo off an empty disc.
                if (index >= 0 && index < count || iRepeat.Value && count > 0)
                {
                    iId.Update(iTracks.Entries[(index + count) % count].TrackId);
                }
                else
                {
                    // Without repeat, stepping past either end leaves the id where it was and only
                    // stops playback.
                    iTransportState.Update("Stopped");
                }
            });
        }

        public override void Execute(IEnumerable<string> aValue)
        {
            // An empty word list throws at words[0]; any other first word, in any case, that is
            // not listed throws NotSupportedException.
            string[] words = aValue.ToArray();
            switch (words[0].ToLowerInvariant())
            {
                case "track":
                    var metadata = new MediaMetadata();
                    metadata.Add(Device.Network.TagManager.Audio.Title, string.Join(" ", words.Skip(1)));
                    // The new track's index is the old count, so indexes run 0, 1, 2… in the order
                    // tracks were added. The rest of the words, joined by single spaces, become
                    // its title.
                    uint index = (uint)iTracks.Entries.Count;
                    iTracks.Update(iTracks.Entries.Append(new MediaPresetTrack(index, index + 1, string.Empty, metadata, false, PlayTrack)));
                    break;
                case "eject":
                    iTracks.Update(new MediaPresetTrack[0]);
                    iId.Update(0);
                    iTransportState.Update("Stopped");
                    break;
                default:
                    throw new NotSupportedException();
            }
        }
    }
}
