/*
 * Exception types for REST failures. Each has a fixed Message except RestError, which takes a
 * message and inner exception. The concurrency violation errors keep the response, and the generic
 * form adds the typed response and names its type.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;

namespace CyreTro.MediaEndpoint.Support
{
    public class RestAuthenticationError : Exception
    {
        public RestAuthenticationError()
        {
        }

        /// <summary>
        /// The message is fixed whatever the base constructor received.
        /// </summary>
        public override string Message
        {
            get { return "Rest Authentication Error"; }
        }
    }

    public class NotFoundError : Exception
    {
        public NotFoundError()
        {
        }

        public override string Message
        {
            get { return "Content not found (404)"; }
        }
    }

    public class RestError : Exception
    {
        public RestError()
        {
        }

        public RestError(string aMessage, Exception innerException)
            : base(aMessage, innerException)
        {
        }
    }

    public class RestConcurrencyViolationError : Exception
    {
        public RestConcurrencyViolationError(IRestResponse response)
        {
            Response = response;
        }

        /// <summary>
        /// The untyped response, which the generic subclass also sets through the base constructor.
        /// </summary>
        public IRestResponse Response { get; private set; }

        public override string Message
        {
            get { return "Concurrency Violation error occured with untyped IRestResponse"; }
        }
    }

    public class RestConcurrencyViolationError<T> : RestConcurrencyViolationError
    {
        public RestConcurrencyViolationError(IRestResponse<T> response):base(response)
        {
            TypedResponse = response;
        }

        public IRestResponse<T> TypedResponse { get; private set; }

        /// <summary>
        /// The message names T's full type name; for T = string it ends "of type: System.String".
        /// </summary>
        public override string Message
        {
            get { return "Concurrency Violation error occured with IRestResponse of type: " + typeof(T).FullName; }
        }
    }
}
