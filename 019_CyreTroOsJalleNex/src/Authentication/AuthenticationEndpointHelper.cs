using System;
using System.Linq;
using System.Net;

namespace CyreTro.Os.JalleNex.Authentication
{
    /// <summary>
    /// Builds the address of the cloud's sign-in page and reads the access code from the address
    /// it redirects to. With aImplicit the page answers with a token in the fragment, else with a
    /// code in the query.
    /// </summary>
    public static class AuthenticationEndpointHelper
    {
        public static string CreateAuthEndpointUrl(string aEndpoint, string aCsrfToken, string aClientId, string aRedirectUrl, bool aImplicit, Guid aNonce, string[] aScopes)
        {
            return string.Format("{0}?response_type={1}&client_id={2}&redirect_uri={3}&scope={4}&state={5}&nonce={6:N}",
                aEndpoint, aImplicit ? "token" : "code", Uri.EscapeDataString(aClientId), Uri.EscapeDataString(aRedirectUrl),
                Uri.EscapeDataString(string.Join(" ", aScopes)), Uri.EscapeDataString(aCsrfToken), aNonce);
        }

        /// <summary>
        /// The access code of a redirect to aRedirectUrl whose state is aCsrfToken, else null.
        /// </summary>
        public static string ParseAuthRedirectForAccessCode(Uri aUri, string aCsrfToken, string aRedirectUrl, bool aImplicit)
        {
            if (aRedirectUrl == null || !aUri.GetLeftPart(UriPartial.Path).StartsWith(aRedirectUrl.TrimEnd('/'), StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            var values = (aImplicit ? aUri.Fragment : aUri.Query).TrimStart('#', '?').Split('&')
                .Select(p => p.Split(new[] { '=' }, 2)).Where(p => p.Length == 2)
                .ToDictionary(p => p[0], p => WebUtility.UrlDecode(p[1]));
            string code;
            string state;
            if (!values.TryGetValue(aImplicit ? "access_token" : "code", out code) || !values.TryGetValue("state", out state) || state != aCsrfToken)
            {
                return null;
            }
            return code;
        }
    }
}
