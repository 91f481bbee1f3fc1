/*
 * Creates a ticket submission from a request and hands it back through a callback.
 */
using System;
using Peldevio.Ticketing.Interfaces;

namespace Kazoo.Core
{
    public interface ITicketFactory : IDisposable
    {
        void Create(TicketRequest aTicketRequest, Action<ITicketSubmission> aCallback);
    }
}
