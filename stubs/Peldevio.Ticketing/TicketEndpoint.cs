// Stand-in for Peldevio.Ticketing.TicketEndpoint of the maker's ticketing library, which no registry serves.
// Own code written from its callers in 006.
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using CyreTro.Xen;
using Newtonsoft.Json.Linq;
using Peldevio.Ticketing.Interfaces;

namespace Peldevio.Ticketing
{
    /// <summary>
    /// POSTs a ticket to the ticketing address as multipart form data: the field "ticket" holds its
    /// details as JSON and each attachment is a text file named after it. The reply is <c>{"Id","Title"}</c>.
    /// </summary>
    public class TicketEndpoint : ITicketEndpoint
    {
        private static readonly HttpClient kClient = new HttpClient();
        private readonly string iUri;

        /// <summary>The runtime information is the host's; the endpoint does not need it.</summary>
        public TicketEndpoint(IFrameworkRuntime aFrameworkRuntime, string aUri)
        {
            iUri = aUri;
        }

        public void Submit(Ticket aTicket, Action<ITicketSubmission> aCallback)
        {
            Task.Run(async () =>
            {
                try
                {
                    using (var content = new MultipartFormDataContent())
                    {
                        content.Add(new StringContent(aTicket.Details.ToString(), Encoding.UTF8, "application/json"), "ticket");
                        foreach (var attachment in aTicket.Attachments)
                        {
                            content.Add(new StringContent(attachment.Value, Encoding.UTF8), attachment.Key, attachment.Key + ".txt");
                        }
                        using (var response = await kClient.PostAsync(iUri, content))
                        {
                            response.EnsureSuccessStatusCode();
                            var reply = JObject.Parse(await response.Content.ReadAsStringAsync());
                            return new TicketSubmission((string)reply["Id"], (string)reply["Title"]);
                        }
                    }
                }
                catch (Exception e)
                {
                    return new TicketSubmission(e);
                }
            }).ContinueWith(t => aCallback(t.Result));
        }
    }
}
