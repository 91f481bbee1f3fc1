using System;
using System.Collections.Generic;
using System.Linq;

namespace CyreTro.Os
{
    /// <summary>
    /// In-memory Time service. Words: duration &lt;s&gt; (a new track: seconds go back to 0),
    /// seconds &lt;s&gt; (not past the duration of a track that has one).
    /// </summary>
    public class ServiceTimeMock : ServiceTime
    {
        public ServiceTimeMock(IInjectorDevice aDevice, meldaTo.ILog aLog)
            : base(aDevice, aLog)
        {
        }

        public override void Execute(IEnumerable<string> aValue)
        {
            string[] words = aValue.ToArray();
            switch (words[0].ToLowerInvariant())
            {
                case "duration":
                    Track(uint.Parse(words[1]));
                    break;
                case "seconds":
                    Seek(uint.Parse(words[1]));
                    break;
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// A new track of the given length: seconds go back to 0.
        /// </summary>
        internal void Track(uint aDuration)
        {
            iDuration.Update(aDuration);
            iSeconds.Update(0);
        }

        /// <summary>
        /// Moves the position, as the player's playing source does on a seek; not past the
        /// duration of a track that has one.
        /// </summary>
        internal void Seek(uint aSeconds)
        {
            if (iDuration.Value != 0 && aSeconds > iDuration.Value)
            {
                throw new ArgumentOutOfRangeException(nameof(aSeconds), "past the end of the track");
            }
            iSeconds.Update(aSeconds);
        }
    }
}
