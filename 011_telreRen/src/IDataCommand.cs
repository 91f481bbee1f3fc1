/*
 * A command that carries a data item plus the action to apply to it.
 */
namespace telreRen
{
    public interface IDataCommand<T> : ICommand
    {
        T Data { get; }
        EDataAction Action { get; }
    }
}
