using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CyreTro.Os
{
    /// <summary>
    /// In-memory Volume service: steps stay within 0 and the limit. Made on the network thread.
    /// Words: volume &lt;n&gt;, mute &lt;bool&gt;, volumelimit &lt;n&gt; (a limit below the
    /// volume brings the volume down to it).
    /// </summary>
    public class ServiceVolumeMock : ServiceVolume
    {
        public ServiceVolumeMock(IInjectorDevice aDevice, meldaTo.ILog aLog)
            : base(aDevice, aLog)
        {
            iVolumeLimit.Update(100);
        }

        public override Task SetMute(bool aValue) => Start(() => iMute.Update(aValue));
        public override Task VolumeInc() => Start(() => iVolume.Update(Math.Min(iVolume.Value + 1, iVolumeLimit.Value)));
        public override Task VolumeDec() => Start(() => iVolume.Update(iVolume.Value == 0 ? 0 : iVolume.Value - 1));

        public override void Execute(IEnumerable<string> aValue)
        {
            string[] words = aValue.ToArray();
            switch (words[0].ToLowerInvariant())
            {
                case "volume":
                    iVolume.Update(Math.Min(uint.Parse(words[1]), iVolumeLimit.Value));
                    break;
                case "mute":
                    iMute.Update(bool.Parse(words[1]));
                    break;
                case "volumelimit":
                    iVolumeLimit.Update(uint.Parse(words[1]));
                    iVolume.Update(Math.Min(iVolume.Value, iVolumeLimit.Value));
                    break;
                default:
                    throw new NotSupportedException();
            }
        }
    }
}
