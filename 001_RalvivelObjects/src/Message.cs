using Newtonsoft.Json.Linq;

namespace Ralvivel.Objects
{
    /// <summary>
    /// Message text is reachable only through the IMessage interface, because the property is
    /// implemented explicitly.
    /// </summary>
    internal class Message : RalvivelObject, IMessage
    {
        public const string kTypeString = "message";

        private static class Fields
        {
            public const string Message = "message";
        }


        private readonly string _message;

        internal Message(Id id, string message)
            : base(id)
        {
            _message = message;
        }


        #region IMessage
        string IMessage.Message => _message;
        #endregion


        #region From
        /// <summary>
        /// Null input gives null; a missing "message" key gives a null message text.
        /// </summary>
        public static IMessage FromJson(Id id, JToken json)
        {
            if (json == null)
                return null;

            var message = json.Value<string>(Fields.Message);
            return new Message(id, message);
        }
        #endregion
    }
}
