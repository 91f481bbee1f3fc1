using System;
using System.Collections.Generic;
using System.Linq;
using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// In-memory Info service. Words: metadata [title words] (none disables it), metatext [text
    /// words] (likewise), details &lt;duration&gt; &lt;bitrate&gt; &lt;bitdepth&gt;
    /// &lt;samplerate&gt; &lt;lossless&gt; &lt;codec&gt;.
    /// </summary>
    public class ServiceInfoMock : ServiceInfo
    {
        public ServiceInfoMock(IInjectorDevice aDevice, meldaTo.ILog aLog)
            : base(aDevice, aLog)
        {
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
