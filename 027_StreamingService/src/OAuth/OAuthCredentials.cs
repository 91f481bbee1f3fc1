/*
 * An immutable snapshot of OAuth credential state whose Type is always eOAuth.
 */
using System.Text;

namespace StreamingService.OAuth
{
    class OAuthCredentials : IOAuthCredentials
    {
        /// <summary>
        /// Defaults to all flags false, token state TokenRefreshInProgress, and an empty user name
        /// and token id.
        /// </summary>
        public OAuthCredentials()
            : this(false, false, false, EOAuthTokenState.TokenRefreshInProgress, string.Empty, string.Empty) 
        { }

        /// <summary>
        /// Parameter names differ from the properties: linked sets Active, visible sets Enabled,
        /// and supported sets Available.
        /// </summary>
        public OAuthCredentials(bool linked, bool visible, bool supported, EOAuthTokenState tokenState, string username, string tokenId)
        {
            Active = linked;
            Enabled = visible;
            Available = supported;
            TokenState = tokenState;
            Username = username;
            TokenId = tokenId;
        }

        public EOAuthTokenState TokenState { get; }
        public CyreTro.Os.App.ECredentialsType Type => CyreTro.Os.App.ECredentialsType.eOAuth;
        public bool Active { get; }
        public bool Enabled { get; }
        public bool Available { get; }
        public string Username { get; }
        public string TokenId { get; }

        /// <summary>
        /// Equality covers the three flags, Username and TokenState. TokenId is left out, so two
        /// snapshots that differ only in token id compare equal. Anything that is not an
        /// OAuthCredentials is unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var credentials = obj as OAuthCredentials;

            if (credentials == null)
                return false;

            return Active == credentials.Active &&
                    Enabled == credentials.Enabled &&
                    Available == credentials.Available &&
                    Username == credentials.Username &&
                    TokenState == credentials.TokenState;
        }

        /// <summary>
        /// Hashes a string built from the same fields Equals compares, so equal objects get equal
        /// hashes. Active, not Enabled, Available, user "guest" and a state whose integer is 2 give
        /// "A-Aguest2".
        /// </summary>
        public override int GetHashCode()
        {
            var builder = new StringBuilder(256);

            builder.Append(Active ? 'A' : '-');
            builder.Append(Enabled ? 'E' : '-');
            builder.Append(Available ? 'A' : '-');
            builder.Append(Username);
            builder.Append((int)TokenState);

            return builder.ToString().GetHashCode();
        }
    }
}
