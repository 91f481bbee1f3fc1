/*
 * Presents one topology source as a media preset: the constructor sets the title, an artwork URI
 * and pin metadata from the source, Play selects the source, and CreateIdentifier builds an id
 * from it. Selected and Playing are fixed when the adapter is built, so a change of state needs a
 * new adapter.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CyreTro.Os.App;
using CyreTro.Os.App.Pins;

namespace Kazoo.Core.Adapters
{
    internal class SourceMediaPresetAdapter : MediaPreset
    {
        private readonly ITopologySource source;

        public SourceMediaPresetAdapter(ITopologySource source, bool selected, bool playing)
        {
            this.source = source;
            Selected = selected;
            Playing = playing;
            var tagManager = new TagManager();
            Add(tagManager.Audio.Title, new MediaValue(source.Name));
            Add(tagManager.Audio.Artwork, new MediaValue($"external://source?type={source.Type}&systemName={source.SystemName}"));
            Dictionary<string, string> additionalParams = new Dictionary<string, string>()
            {
                { "udn", source.Device.Udn }
            };
            Add(tagManager.Pins.Uri, PinHelpers.BuildPinUri(EPinMode.CyreTroSource.ToModeString(), EPinType.CyreTroSource, source.SystemName, additionalParams));
            Add(tagManager.Pins.Mode, EPinMode.CyreTroSource.ToModeString());
            Add(tagManager.Pins.Type, EPinType.CyreTroSource.ToTypeString());
        }

        public override Task Play()
        {
            source.Select();
            // Select is called synchronously and an already completed task is returned.
            return Task.FromResult(true);
        }

        public override IMediaPresetIdentifier CreateIdentifier()
        {
            return new SourceMediaPresetExternalIdentifier(source);
        }
    }
}
