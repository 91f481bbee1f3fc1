/*
 * Holds the size, limit and offset that describe one page of a collection, read from a JSON token.
 */
using Newtonsoft.Json.Linq;

namespace Ralvivel.Objects
{
    internal class CollectionDetails : ICollectionDetails
    {
        private static class Fields
        {
            public const string Size = "size";
            public const string Limit = "limit";
            public const string Offset = "offset";
        }


        private CollectionDetails(uint size, uint limit, uint offset)
        {
            Size = size;
            Limit = limit;
            Offset = offset;
        }


        #region ICollectionDetails
        public uint Size { get; }
        public uint Limit { get; }
        public uint Offset { get; }
        #endregion


        #region From
        public static ICollectionDetails FromJson(JToken json)
        {

            if (json == null)
                return null;

            // Value<uint> returns 0 for a missing key, so absent numbers read as zero instead of
            // failing. An empty object gives size 0, limit 0 and offset 0.
            var size = json.Value<uint>(Fields.Size);
            var limit = json.Value<uint>(Fields.Limit);
            var offset = json.Value<uint>(Fields.Offset);

            return new CollectionDetails(size, limit, offset);
        }
        #endregion
    }
}
