// Stand-in for the maker's support ticket endpoint, which Peldevio.Ticketing posts to (stubs/Peldevio.Ticketing).
using System.Collections.Generic;
using System.IO;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace WebServices
{
    /// <summary>
    /// POST ticket-requests takes a ticket as multipart form data (field "ticket": its details as JSON;
    /// each file: an attachment), stores it and answers <c>{"Id","Title"}</c>, the title being its product and type.
    /// </summary>
    public sealed class Ticketing : IWebService
    {
        public string Prefix => "tickets";

        /// <summary>The tickets received, in order; a ticket's id is its position from 1.</summary>
        public List<PostedTicket> Tickets { get; } = new List<PostedTicket>();

        public void Map(IEndpointRouteBuilder aRoutes)
        {
            aRoutes.MapPost("/ticket-requests", async (HttpRequest aRequest) =>
            {
                var form = await aRequest.ReadFormAsync();
                var ticket = new PostedTicket { Details = JsonNode.Parse(form["ticket"].ToString()).AsObject() };
                foreach (var file in form.Files)
                {
                    using (var reader = new StreamReader(file.OpenReadStream()))
                    {
                        ticket.Attachments[file.Name] = await reader.ReadToEndAsync();
                    }
                }
                lock (Tickets)
                {
                    Tickets.Add(ticket);
                    ticket.Id = Tickets.Count.ToString();
                }
                var reply = new JsonObject { ["Id"] = ticket.Id, ["Title"] = ticket.Details["Product"] + " " + ticket.Details["Type"] };
                return Results.Text(reply.ToJsonString(), "application/json");
            });
        }

        public sealed class PostedTicket
        {
            public string Id { get; set; }
            public JsonObject Details { get; set; }
            public Dictionary<string, string> Attachments { get; } = new Dictionary<string, string>();
        }
    }
}
