/*
 * Parses a message object, plain text shown to the user, from JSON with a title and a description.
 */
using Newtonsoft.Json.Linq;

namespace Ralvivel.Objects
{
    internal class Message : RalvivelObject,
                             IMessage
    {
        private static class Fields
        {
            public const string Title       = "title";
            public const string Description = "description";
        }
        
        public const string kTypeString = "message";

        internal Message(Id id, string title, string description) : base(id)
        {
            Title       = title;
            Description = description;
        }

        public string Title { get; }

        public string Description { get; }

        /// <summary>
        /// Returns null for a null token. An absent title or description key leaves the matching
        /// property null instead of failing.
        /// </summary>
        public static IMessage FromJson(Id id, JToken json)
        {
            if(json == null)
            { return null; }

            return new Message(id,
                               json.Value<string>(Fields.Title),
                               json.Value<string>(Fields.Description));
        }
    }
}
