/*
 * Parses a page of objects: the entries list, with each entry dispatched by its type, plus
 * optional collection details and pagination read from sibling keys.
 */
using System.Collections.Generic;

using Newtonsoft.Json.Linq;

namespace Ralvivel.Objects
{
    internal class RalvivelObjectCollection : IRalvivelObjectCollection
    {
        private static class Fields
        {
            public const string Entries = "entries";
            public const string CollectionDetails = "collection";
            public const string Pagination = "pagination";
        }


        internal RalvivelObjectCollection(
            IReadOnlyList<IRalvivelObject> entries,
            ICollectionDetails details,
            IPagination pagination)
        {
            Entries = entries;
            CollectionDetails = details;
            Pagination = pagination;
        }


        #region IRalvivelObjectCollection
        public IReadOnlyList<IRalvivelObject> Entries { get; }
        public ICollectionDetails CollectionDetails { get; }
        public IPagination Pagination { get; }
        /// <summary>
        /// Paging needs all three parts, so a missing collection or pagination key leaves CanPage
        /// false even when entries are present.
        /// </summary>
        public bool CanPage => Entries != null && CollectionDetails != null && Pagination != null;
        #endregion


        #region From
        public static IRalvivelObjectCollection FromJson(JToken json)
        {
            if (json == null)
                return null;

            // A missing entries key gives an empty list. Any entry that loads as null, such as one
            // with an unrecognised id type, makes entries null and so the whole collection null.
            var entries = json.ParseArrayOfRalvivelObjects(Fields.Entries);

            if (entries == null)
                return null;

            var details = Ralvivel.Objects.CollectionDetails.FromJson(json[Fields.CollectionDetails]);
            var pagination = Ralvivel.Objects.Pagination.FromJson(json[Fields.Pagination]);

            return new RalvivelObjectCollection(entries, details, pagination);
        }
        #endregion
    }
}
