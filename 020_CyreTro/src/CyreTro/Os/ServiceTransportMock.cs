/*
 * A one-track Transport mock. It keeps the track length and the position in two private fields and
 * exposes the rest through the base watchables. The Execute words set up the track and what it
 * allows, and the actions then check those permissions before acting. A failed check throws inside
 * the action passed to Start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CyreTro.Os
{
    /// <summary>
    /// In-memory Transport service over one track. A track with a length can be paused and
    /// sought within it; a seek past either end fails and leaves the position as it was. Words:
    /// track &lt;duration&gt; (a new track from its start; 0 for a stream), skip &lt;bool&gt;
    /// (whether next and previous are offered), transportstate &lt;state&gt;.
    /// </summary>
    public class ServiceTransportMock : ServiceTransport
    {
        /// <summary>
        /// The length of the current track in seconds; 0 means a stream.
        /// </summary>
        private uint iDuration;
        /// <summary>
        /// The position in the track in seconds, always kept between 0 and iDuration.
        /// </summary>
        private uint iSeconds;

        public ServiceTransportMock(IInjectorDevice aDevice, meldaTo.ILog aLog)
            : base(aDevice, aLog)
        {
        }

        public override Task Play() => Start(() => iTransportState.Update("Playing"));
        /// <summary>
        /// When pausing is not allowed, the throw expression fails the action and the state is not
        /// changed.
        /// </summary>
        public override Task Pause() => Start(() => iTransportState.Update(iCanPause.Value ? "Paused" : throw new InvalidOperationException("cannot pause")));
        /// <summary>
        /// Stopping also rewinds the position to 0.
        /// </summary>
        public override Task Stop() => Start(() => { iSeconds = 0; iTransportState.Update("Stopped"); });
        /// <summary>
        /// The permission is read when Previous or Next is called, not when the action later runs.
        /// </summary>
        public override Task Previous() => Skip(iCanPrev.Value);
        public override Task Next() => Skip(iCanNext.Value);
        public override Task SeekSecondAbsolute(uint aValue) => Seek(aValue);
        /// <summary>
        /// iSeconds is read at call time and widened to long, so it cannot wrap. For example, at 5
        /// s a move of -10 gives -5, which Seek rejects instead of treating it as a huge uint.
        /// </summary>
        public override Task SeekSecondRelative(int aValue) => Seek((long)iSeconds + aValue);
        public override Task SetRepeat(bool aValue) => Start(() => iRepeat.Update(aValue));
        public override Task SetShuffle(bool aValue) => Start(() => iShuffle.Update(aValue));

        /// <summary>
        /// Skipping never changes the track; it only restarts the position at 0 and plays.
        /// </summary>
        private Task Skip(bool aAllowed)
        {
            return Start(() =>
            {
                if (!aAllowed)
                {
                    throw new InvalidOperationException("cannot skip");
                }
                iSeconds = 0;
                iTransportState.Update("Playing");
            });
        }

        private Task Seek(long aSeconds)
        {
            return Start(() =>
            {
                // The range is inclusive. With iDuration 300, a seek to 300 is accepted and 301
                // fails. When seeking is not allowed, every value fails, and a failed seek leaves
                // iSeconds unchanged.
                if (!iCanSeek.Value || aSeconds < 0 || aSeconds > iDuration)
                {
                    throw new ArgumentOutOfRangeException(nameof(aSeconds), aSeconds, "not within the track");
                }
                iSeconds = (uint)aSeconds;
            });
        }

        public override void Execute(IEnumerable<string> aValue)
        {
            // An empty word list throws at words[0], and any other first word throws
            // NotSupportedException. uint.Parse and bool.Parse throw on a missing or malformed
            // argument.
            string[] words = aValue.ToArray();
            switch (words[0].ToLowerInvariant())
            {
                case "track":
                    // A track of length 0 disables pause and seek; any length above 0 enables
                    // both.
                    iDuration = uint.Parse(words[1]);
                    iSeconds = 0;
                    iCanPause.Update(iDuration != 0);
                    iCanSeek.Update(iDuration != 0);
                    break;
                case "skip":
                    // The "skip" word enables or disables next and previous together.
                    iCanNext.Update(bool.Parse(words[1]));
                    iCanPrev.Update(bool.Parse(words[1]));
                    break;
                case "transportstate":
                    // Any string is accepted as the state, not only the ones the actions use.
                    iTransportState.Update(words[1]);
                    break;
                default:
                    throw new NotSupportedException();
            }
        }
    }
}
