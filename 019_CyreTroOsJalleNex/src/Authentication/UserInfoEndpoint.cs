using System;
using CyreTro.Os.App.HttpClients;
using meldaTo;

namespace CyreTro.Os.JalleNex.Authentication
{
    /// <summary>
    /// The cloud's OpenID user info endpoint, which tells the signed-in user's email and id.
    /// Nothing in the app asks it yet.
    /// </summary>
    public class UserInfoEndpoint
    {
        public UserInfoEndpoint(Uri aUri, IHttpClientFactory aHttpClientFactory, ILog aLog)
        {
            Uri = aUri;
        }

        public Uri Uri { get; private set; }
    }
}
