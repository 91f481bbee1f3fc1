/*
 * Command objects that pair one data item with the storage action to apply to it. Each instance
 * gets its own Guid when built, and each sealed subclass fixes the action to Create, Update,
 * Delete or Move; a Move command also carries a target position.
 */
using System;
using CyreTro.Os.App;

namespace telreRen
{
    public abstract class DataCommand<T> : IDataCommand<T>
    {
        public DataCommand(T aData, EDataAction aAction)
        {
            // A fresh Guid for every instance, so two commands built for the same data still have
            // different ids.
            Id = Guid.NewGuid();
            Data = aData;
            Action = aAction;
        }

        public Guid Id { get; private set; }
        public T Data { get; private set; }
        public EDataAction Action { get; private set; }
    }

    public sealed class CommandCreate<T> : DataCommand<T>
    {
        public CommandCreate(T aData)
            : base(aData, EDataAction.Create)
        { }
    }

    public sealed class CommandUpdate<T> : DataCommand<T>
    {
        public CommandUpdate(T aData)
            : base(aData, EDataAction.Update)
        { }
    }

    public sealed class CommandDelete<T> : DataCommand<T>
    {
        public CommandDelete(T aData)
            : base(aData, EDataAction.Delete)
        { }
    }

    public sealed class CommandMove<T> : DataCommand<T>, IMoveDataCommand<T> where T : IOrderedStorageItem
    {
        public CommandMove(T aData, uint aTo)
            : base(aData, EDataAction.Move)
        {
            To = aTo;
        }

        public uint To { get; private set; }
    }
}
