/*
 * Parses the pages block of a pagination object into a base url, the current page number and the
 * list of available page numbers.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Ralvivel.Objects
{
    internal class PaginationDetails : IPaginationDetails
    {
        public static class Fields
        {
            public const string BaseUrl        = "url";
            public const string CurrentPage    = "current";
            public const string AvailablePages = "values";
        }

        private PaginationDetails(string baseUrl, uint currentPage, IReadOnlyList<uint> availablePages)
        {
            BaseUrl        = baseUrl;
            CurrentPage    = currentPage;
            AvailablePages = availablePages;
        }

        public string BaseUrl { get; }

        public uint CurrentPage { get; }

        public IReadOnlyList<uint> AvailablePages { get; }

        /// <summary>
        /// Returns null for a null token. The url, current and values keys fill BaseUrl,
        /// CurrentPage and AvailablePages; each element of the values array is converted by the
        /// lambda to uint, and a missing current key yields page 0.
        /// </summary>
        public static IPaginationDetails FromJson(JToken json)
        {
            if(json == null)
            { return null; }

            return new PaginationDetails(json.Value<string>(Fields.BaseUrl), json.Value<uint>(Fields.CurrentPage), json.ParseArrayOf(Fields.AvailablePages, x => x.Value<uint>()));
        }
    }
}
