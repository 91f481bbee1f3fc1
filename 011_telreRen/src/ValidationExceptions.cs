/*
 * A generic exception base that keeps the offending item in Item. The subclasses add nothing
 * beyond their type, so callers tell the cases apart by which type they catch.
 * CommandNotFoundException fixes T to ICommand.
 */
using System;

namespace telreRen
{
    public abstract class ValidationException<T> : Exception
    {
        public ValidationException(T aItem)
        {
            Item = aItem;
        }

        public T Item { get; private set; }
    }

    public class ItemNullException<T> : ValidationException<T>
    {
        /// <summary>
        /// No item is given, so Item is default(T): null for reference types.
        /// </summary>
        public ItemNullException()
            : base(default(T))
        {
        }
    }

    public class ItemIndexOutOfRangeException<T> : ValidationException<T>
    {
        public ItemIndexOutOfRangeException(T aItem)
            : base(aItem)
        {
        }
    }

    public class ItemAlreadyExistsException<T> : ValidationException<T>
    {
        public ItemAlreadyExistsException(T aItem)
            : base(aItem)
        {
        }
    }

    public class ItemNotFoundException<T> : ValidationException<T>
    {
        public ItemNotFoundException(T aItem)
            : base(aItem)
        {
        }
    }

    public class CommandNotFoundException : ValidationException<ICommand>
    {
        public CommandNotFoundException(ICommand aCommand)
            : base(aCommand)
        {
        }
    }

    public class InvalidItemException<T> : ValidationException<T>
    {
        public InvalidItemException(T aItem)
            : base(aItem)
        {
        }
    }
}
