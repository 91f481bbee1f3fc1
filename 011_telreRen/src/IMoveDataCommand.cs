/*
 * A move command for ordered items, adding the target position To.
 */
namespace telreRen
{
    public interface IMoveDataCommand<T> : IDataCommand<T> where T : IOrderedStorageItem
    {
        uint To { get; }
    }
}
