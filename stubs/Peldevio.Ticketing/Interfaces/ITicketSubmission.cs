// Stand-in for Peldevio.Ticketing.Interfaces.ITicketSubmission of the maker's ticketing library.
using System;

namespace Peldevio.Ticketing.Interfaces
{
    /// <summary>The outcome of submitting a ticket: its id, or the error.</summary>
    public interface ITicketSubmission
    {
        bool Succeeded { get; }
        string TicketId { get; }
        Exception Error { get; }
        /// <summary>What went wrong, for the user; null after success.</summary>
        string Message { get; }
    }
}
