/*
 * Parses the paging block of a collection: the next and prev keys give the urls of the
 * neighbouring pages, and the pages key is handed to PaginationDetails.FromJson.
 */
using Newtonsoft.Json.Linq;

namespace Ralvivel.Objects
{
    internal class Pagination : IPagination
    {
        public static class Fields
        {
            public const string NextUrl = "next";
            public const string PrevUrl = "prev";
            public const string Details = "pages";
        }

        private Pagination(string next, string prev, IPaginationDetails details)
        {
            NextUrl = next;
            PrevUrl = prev;
            Details = details;
        } 
        
        public string NextUrl { get; }

        public string PrevUrl { get; }

        public IPaginationDetails Details { get; }

        /// <summary>
        /// Returns null for a null token. A missing pages key gives null Details, because
        /// PaginationDetails.FromJson returns null for a null token. Absent next or prev keys leave
        /// those urls null.
        /// </summary>
        public static IPagination FromJson(JToken json)
        {
            if(json == null)
            { return null; }

            return new Pagination(json.Value<string>(Fields.NextUrl),
                                  json.Value<string>(Fields.PrevUrl),
                                  PaginationDetails.FromJson(json[Fields.Details]));
        }
    }
}
