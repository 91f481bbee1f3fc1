using System;

namespace CyreTro.Os.JalleNex.Authentication
{
    /// <summary>
    /// The cloud refused the bearer token (401 or 403), or there was none to send.
    /// </summary>
    public class InvalidTokenException : Exception
    {
        public InvalidTokenException()
            : base("Invalid bearer token")
        {
        }
    }
}
