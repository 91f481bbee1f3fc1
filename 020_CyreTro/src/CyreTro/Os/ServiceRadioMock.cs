using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// In-memory Radio service with a fixed number of preset slots; a preset's id is its slot
    /// plus one. Play needs a preset chosen; a stream has no position, so seeks change nothing. A
    /// channel set or a preset played is reported by the device's Info service, when given one.
    /// Words: preset &lt;slot&gt; &lt;uri&gt; &lt;title words&gt; (a slot past the last fails),
    /// transportstate &lt;state&gt;.
    /// </summary>
    public class ServiceRadioMock : ServiceRadio
    {
        public const uint kChannelsMax = 100;

        private readonly ServiceInfoMock iInfo;
        private string iChannel;

        public ServiceRadioMock(IInjectorDevice aDevice, meldaTo.ILog aLog, ServiceInfoMock aInfo = null)
            : base(aDevice, aLog)
        {
            iInfo = aInfo;
        }

        public override Task Play() => Start(() => iTransportState.Update(iId.Value != 0 || iChannel != null ? "Playing" : throw new InvalidOperationException("no preset chosen")));
        public override Task Pause() => Start(() => iTransportState.Update("Paused"));
        public override Task Stop() => Start(() => iTransportState.Update("Stopped"));
        public override Task SeekSecondAbsolute(uint aValue) => Start(() => { });
        public override Task SeekSecondRelative(int aValue) => Start(() => { });

        public override Task SetChannel(string aUri, IMediaMetadata aMetadata) => Start(() =>
        {
            iId.Update(0);
            iChannel = aUri;
            iInfo?.Play(aMetadata, false);
        });

        protected override Task PlayPreset(MediaPresetTrack aPreset)
        {
            return Start(() =>
            {
                iId.Update(aPreset.TrackId);
                iTransportState.Update("Playing");
                iInfo?.Play(aPreset, false);
            });
        }

        public override void Execute(IEnumerable<string> aValue)
        {
            string[] words = aValue.ToArray();
            switch (words[0].ToLowerInvariant())
            {
                case "preset":
                    uint slot = uint.Parse(words[1]);
                    if (slot >= kChannelsMax)
                    {
                        throw new ArgumentOutOfRangeException(nameof(aValue), slot, "no such preset slot");
                    }
                    var metadata = new MediaMetadata();
                    metadata.Add(Device.Network.TagManager.Audio.Title, string.Join(" ", words.Skip(3)));
                    var preset = new MediaPresetTrack(slot, slot + 1, words[2], metadata, false, PlayPreset);
                    iPresets.Update(iPresets.Entries.Where(p => p.Index != slot).Append(preset).OrderBy(p => p.Index));
                    break;
                case "transportstate":
                    iTransportState.Update(words[1]);
                    break;
                default:
                    throw new NotSupportedException();
            }
        }
    }
}
