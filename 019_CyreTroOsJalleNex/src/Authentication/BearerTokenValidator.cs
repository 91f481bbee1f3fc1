/*
 * Decodes the payload part of a JWT, the text between its first and second '.', as base64url JSON.
 * It accepts the token when every configured scope is among the granted ones and any exp claim is
 * still in the future. Any failure while reading the token is logged and gives false.
 */
using System;
using System.Linq;
using System.Text;
using meldaTo;
using Newtonsoft.Json.Linq;

namespace CyreTro.Os.JalleNex.Authentication
{
    /// <summary>
    /// Accepts a bearer token (a JWT) that has not expired and grants all the scopes given.
    /// </summary>
    public class BearerTokenValidator
    {
        readonly string[] iScopes;
        readonly ILog iLog;

        public BearerTokenValidator(string[] aScopes, ILog aLog)
        {
            iScopes = aScopes;
            iLog = aLog;
        }

        public bool IsValid(string aToken)
        {
            try
            {
                // Turns base64url into standard base64 by mapping '-' to '+' and '_' to '/'. A
                // token without a '.' fails on the index and is caught below.
                string payload = aToken.Split('.')[1].Replace('-', '+').Replace('_', '/');
                // Restores the padding that base64url drops. A 10-character payload gets (4 - 10 %
                // 4) % 4 = 2 '=' and becomes 12 long; a length already divisible by 4 gets (4 - 0)
                // % 4 = 0.
                payload = payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=');
                JObject claims = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(payload)));
                JToken scope = claims["scope"];
                // scope may be a JSON array or a space-separated string. A missing scope gives a
                // single empty entry.
                var granted = scope is JArray ? scope.Values<string>().ToArray() : ((string)scope ?? string.Empty).Split(' ');
                var exp = (long?)claims["exp"];
                // An empty scope list passes the first test. A token with no exp claim never
                // expires here.
                return iScopes.All(granted.Contains) && (exp == null || DateTimeOffset.FromUnixTimeSeconds(exp.Value) > DateTimeOffset.UtcNow);
            }
            catch (Exception e)
            {
                iLog.Write("BearerTokenValidator: unreadable token: {0}", e.Message);
                return false;
            }
        }
    }
}
