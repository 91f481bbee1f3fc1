/*
 * Base command contract: every command is identified by a Guid.
 */
using System;

namespace telreRen
{
    public interface ICommand
    {
        Guid Id { get; }
    }
}
