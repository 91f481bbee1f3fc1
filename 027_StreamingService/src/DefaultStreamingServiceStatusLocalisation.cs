/*
 * Supplies the status texts shown to the user for a streaming service. Each method asks the
 * optional text provider for a key prefixed "StreamingService.", passing the English wording as
 * the default, and returns that same wording when there is no provider or the lookup yields null.
 * Four methods take a value and fill a looked-up template through string.Format. A translated
 * template may use {0}, but any higher index throws FormatException because only one argument is
 * passed.
 */
using CyreTro.Os.App;

namespace StreamingService
{
    public class DefaultStreamingServiceStatusLocalisation : IStreamingServiceStatusLocalisation
    {
        /// <summary>
        /// May be null; every method guards it with ?. and falls back to the built-in English text.
        /// </summary>
        private readonly ILocalisedTextProvider textProvider;

        /// <summary>
        /// Leaving the provider out gives English-only texts.
        /// </summary>
        public DefaultStreamingServiceStatusLocalisation(ILocalisedTextProvider textProvider = null)
        {
            this.textProvider = textProvider;
        }

        /// <summary>
        /// Each default appears twice, once as the provider default and once after ??. Change both
        /// together, or the wording shown without a provider will differ.
        /// </summary>
        public string FindingService()
        {
            return textProvider?.Text("StreamingService.FindingService", "Finding service") ?? "Finding service";
        }

        public string Subscribing()
        {
            return textProvider?.Text("StreamingService.Subscribing", "Subscribing") ?? "Subscribing";
        }        
        
        /// <summary>
        /// The key is SubscriptionNotEnabled, not the method name, so translations must be stored
        /// under that key.
        /// </summary>
        public string SubscriptionDisabled()
        {
            return textProvider?.Text("StreamingService.SubscriptionNotEnabled", "Subscription not enabled") ?? "Subscription not enabled";
        }

        /// <summary>
        /// aCredentials must not be null, because its Status is read without a check. string.Format
        /// renders Status through its string form into {0}.
        /// </summary>
        public string AwaitingToken(IPasswordCredentials aCredentials)
        {
            var template = textProvider?.Text("StreamingService.AwaitingToken", "Awaiting user token: {0}") ?? "Awaiting user token: {0}";
            return string.Format(template, aCredentials.Status);
        }

        public string InvalidLogin()
        {
            return textProvider?.Text("StreamingService.InvalidLogin", "Invalid username and password combination") ?? "Invalid username and password combination";
        }
        
        public string LoggingIn()
        {
            return textProvider?.Text("StreamingService.LoggingIn", "Logging in") ?? "Logging in";
        }

        /// <summary>
        /// A null aMessage is formatted as an empty string; "refused" gives "Login error: refused"
        /// with the default template.
        /// </summary>
        public string LoginError(string aMessage)
        {
            var template = textProvider?.Text("StreamingService.LoginError", "Login error: {0}") ?? "Login error: {0}";
            return string.Format(template, aMessage);
        }

        /// <summary>
        /// Same shape as LoginError but with its own key and a retry suffix, for example "Login
        /// error: refused, retry scheduled."
        /// </summary>
        public string LoginErrorWithRetry(string aMessage)
        {
            var template = textProvider?.Text("StreamingService.LoginErrorWithRetry", "Login error: {0}, retry scheduled.") ?? "Login error: {0}, retry scheduled.";
            return string.Format(template, aMessage);
        }
        
        public string LoginTimeout()
        {
            return textProvider?.Text("StreamingService.LoginTimeout", "Login timed out") ?? "Login timed out";
        }
        
        public string NoCredentials()
        {
            return textProvider?.Text("StreamingService.NoCredentials", "Username or password not provided") ?? "Username or password not provided";
        }
        
        public string CredentialsDisabled()
        {
            return textProvider?.Text("StreamingService.CredentialsDisabled", "Credentials service not enabled") ?? "Credentials service not enabled";
        }
        
        public string CredentialsUnavailable()
        {
            return textProvider?.Text("StreamingService.CredentialsUnavailable", "Credentials service unavailable") ?? "Credentials service unavailable";
        }
        
        public string AwaitingCredentials()
        {
            return textProvider?.Text("StreamingService.AwaitingCredentials", "Loading credentials service") ?? "Loading credentials service";
        }        

        public string Disposed()
        {
            return textProvider?.Text("StreamingService.Disposed", "Disposed") ?? "Disposed";
        }

        /// <summary>
        /// The user name fills {0}: "guest" gives "Logged in as guest" with the default template.
        /// </summary>
        public string Authenticated(string aUser)
        {
            var template = textProvider?.Text("StreamingService.Authenticated", "Logged in as {0}") ?? "Logged in as {0}";            
            return string.Format(template, aUser);
        }

        public string AnonymousBrowsing(string aUser)
        {
            return textProvider?.Text("StreamingService.AnonymousBrowsing", "Anonymous browsing - favourites not available") ?? "Anonymous browsing - favourites not available";
        }

        public string PlaylistSourceUnavailable()
        {
            return textProvider?.Text("StreamingService.PlaylistSourceUnavailable", "Playlist source is not available on this system") ?? "Playlist source is not available on this system";
        }

        public string Available()
        {
            return textProvider?.Text("StreamingService.Available", "Available") ?? "Available";
        }

        public string OAuthNotLoggedIn()
        {
            return textProvider?.Text("StreamingService.OAuthNotLoggedIn", "Requires login") ?? "Requires login";
        }

        /// <summary>
        /// Reuses OAuthNotLoggedIn, so an expired token shows the text stored under the
        /// OAuthNotLoggedIn key; there is no separate key for it.
        /// </summary>
        public string OAuthTokenExpired() => OAuthNotLoggedIn();

        /// <summary>
        /// Has the same English default as LoggingIn but its own key, so the two can be translated
        /// differently.
        /// </summary>
        public string RefreshingOAuthToken()
        {
            return textProvider?.Text("StreamingService.RefreshingOAuthToken", "Logging in") ?? "Logging in";
        }
        
        public string Unsupported()
        {
            return textProvider?.Text("StreamingService.Unsupported", "Service unsupported") ?? "Service unsupported";
        }
        
        /// <summary>
        /// Shares the English default with OAuthNotLoggedIn but is looked up under a separate key.
        /// </summary>
        public string NotLoggedIn()
        {
            return textProvider?.Text("StreamingService.NotLoggedIn", "Requires login") ?? "Requires login";
        }
        
        public string ServiceDisabled()
        {
            return textProvider?.Text("StreamingService.ServiceDisabled", "Service disabled") ?? "Service disabled";
        }
        
        public string WaitingForRoom()
        {
            return textProvider?.Text("StreamingService.WaitingForRoom", "Waiting for room") ?? "Waiting for room";
        }

        public string InternalError()
        {
            return textProvider?.Text("StreamingService.InternalError", "Something went wrong. Please try again. If you repeatedly see this issue then please contact our Helpline.") ?? "Something went wrong. Please try again. If you repeatedly see this issue then please contact our Helpline.";
        }

        public string NotAssociated()
        {
            return textProvider?.Text("StreamingService.NotAssociated", "System not assoicated to Peldevio account") ?? "System not assoicated to Peldevio account";
        }
    }
}
