// Stand-in for Peldevio.Ticketing.TicketSubmission of the maker's ticketing library.
using System;
using Peldevio.Ticketing.Interfaces;

namespace Peldevio.Ticketing
{
    public class TicketSubmission : ITicketSubmission
    {
        /// <summary>A ticket the endpoint accepted, with the id and title it gave it.</summary>
        public TicketSubmission(string aTicketId, string aTitle)
        {
            TicketId = aTicketId;
            Title = aTitle;
        }

        /// <summary>A ticket that was not accepted.</summary>
        public TicketSubmission(Exception aError)
        {
            Error = aError;
        }

        public bool Succeeded => Error == null;
        public string TicketId { get; }
        public string Title { get; }
        public Exception Error { get; }
        public string Message => Error?.Message;
    }
}
