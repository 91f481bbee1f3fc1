/*
 * An ordered storage item that also exposes its media datum metadata.
 */
using CyreTro.Os.App;

namespace telreRen
{
    public interface IOrderedMetadataStorageItem : IOrderedStorageItem
    {
        IMediaDatum MediaDatum { get; }
    }
}
