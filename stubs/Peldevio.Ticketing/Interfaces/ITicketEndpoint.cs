// Stand-in for Peldevio.Ticketing.Interfaces.ITicketEndpoint of the maker's ticketing library.
using System;

namespace Peldevio.Ticketing.Interfaces
{
    /// <summary>Where tickets are submitted.</summary>
    public interface ITicketEndpoint
    {
        /// <summary>Submits in the background; the callback gets the outcome, on any thread.</summary>
        void Submit(Ticket aTicket, Action<ITicketSubmission> aCallback);
    }
}
