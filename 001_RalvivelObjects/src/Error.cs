/*
 * Wraps a server error as its Id plus a message string. The Id's item id is what
 * IsAuthenticationError uses to tell kinds of error apart.
 */
using Newtonsoft.Json.Linq;

namespace Ralvivel.Objects
{
    internal class Error : RalvivelObject, IError
    {
        public const string kTypeString = "error";

        private static class Fields
        {
            public const string Message = "message";
        }


        internal Error(Id id, string message)
            : base(id)
        {
            Message = message;
        }

        #region IError
        public string Message { get; }
        #endregion


        #region From
        public static IError FromJson(Id id, JToken json)
        {
            if (json == null)
                return null;

            // A missing message key leaves Message null; the error is still created.
            var message = json.Value<string>(Fields.Message);
            return new Error(id, message);
        }
        #endregion
    }
}
