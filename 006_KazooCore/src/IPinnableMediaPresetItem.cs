namespace Kazoo.Core
{
    /// <summary>
    /// A preset entry that can be pinned.
    /// </summary>
    public interface IPinnableMediaPresetItem : IMediaPresetItem
    {
    }
}
