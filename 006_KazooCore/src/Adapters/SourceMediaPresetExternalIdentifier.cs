/*
 * Builds a preset id once at construction by joining the device UDN, source index, name and type
 * with slashes.
 */
using CyreTro.Os.App;

namespace Kazoo.Core.Adapters
{
    internal class SourceMediaPresetExternalIdentifier : IMediaPresetIdentifier
    {
        public SourceMediaPresetExternalIdentifier(ITopologySource source)
        {
            this.Id = $"{source.Device.Udn}/{source.Index}/{source.Name}/{source.Type}";
        }

        public string Id { get; private set; }
    }
}
