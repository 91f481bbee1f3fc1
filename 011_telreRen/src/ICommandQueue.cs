/*
 * A disposable queue that accepts a batch of commands and returns a sequence of tasks.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace telreRen
{ 

    public interface ICommandQueue : IDisposable
    {
        IEnumerable<Task> Send(IEnumerable<ICommand> aCommands);
    }
}
