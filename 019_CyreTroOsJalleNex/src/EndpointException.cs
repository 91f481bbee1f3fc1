using System;
using System.Net.Http;

namespace CyreTro.Os.JalleNex
{
    /// <summary>
    /// A cloud endpoint answered with a failure status other than a refused token.
    /// </summary>
    public class EndpointException : Exception
    {
        public EndpointException(string message, HttpResponseMessage response)
            : base($"{message} {(int)response.StatusCode} {response.ReasonPhrase}")
        {
        }
    }
}
