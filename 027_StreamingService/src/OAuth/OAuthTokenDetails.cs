/*
 * Plain settable record of a token's service id, token id, refresh token and username, which the
 * token constructor copies; it carries no access token.
 */
using CyreTro.MediaEndpoint.Support;
namespace StreamingService.OAuth
{
    public class OAuthTokenDetails
    {
        public OAuthTokenDetails()
        {
        }

        public OAuthTokenDetails(IOAuthToken token)
        {
            ServiceId = token.ServiceId;
            TokenId = token.TokenId;
            RefreshToken = token.RefreshToken;
            Username = token.Username;
        }

        public string ServiceId { get; set; }
        public string TokenId { get; set; }
        public string RefreshToken { get; set; }
        public string Username { get; set; }
    }
}
