/*
 * Holds the endpoint settings for a service session. The constructor picks the API and auth base
 * URIs for the chosen environment, and stores the client key and token id alongside a fixed image
 * base URI. The two lookup methods map each ETidalApi value to its pair of constants. The enums
 * name the environment choices and the kinds of credential a session can carry.
 */
using System;

using CyreTro.MediaEndpoint.Support;

namespace CyreTro.Tidal
{
    public class TidalSessionOptions
    {
        public static string kDefaultBaseUri = "https://api.tidalhifi.com/v1/";
        public static string kDefaultStagingBaseUri = "https://api.stage.tidal.com/v1/";
        public static string kDefaultAuthBaseUri = "https://auth.tidal.com/v1/";
        public static string kDefaultStagingAuthBaseUri = "https://auth.stage.tidal.com/v1/";
        public static string kImageResourcesBaseUri = "https://resources.tidal.com/images";

        /// <summary>
        /// The static URI fields are read only here, so changing them later affects only options
        /// built afterwards. An ETidalApi value outside Production and Staging throws before any
        /// property is set.
        /// </summary>
        public TidalSessionOptions(ETidalApi apiToUse, string uniqueKey, string tokenId)
        {
            BaseUri = GetBaseUri(apiToUse);
            AuthBaseUri = GetAuthBaseUri(apiToUse);
            ImageResourcesBaseUri = kImageResourcesBaseUri;
            ClientUniqueKey = uniqueKey;
            TokenId = tokenId;
        }

        public string BaseUri { get; }
        public string AuthBaseUri { get; }
        public string ImageResourcesBaseUri { get; }
        public string ClientUniqueKey { get; }
        public string TokenId { get; }

        private string GetBaseUri(ETidalApi apiToUse)
        {
            switch (apiToUse)
            {
                case ETidalApi.Production:
                    return kDefaultBaseUri;
                case ETidalApi.Staging:
                    return kDefaultStagingBaseUri;
                default:
                    throw new Exception("Unknown API option");
            }
        }

        private string GetAuthBaseUri(ETidalApi apiToUse)
        {
            switch (apiToUse)
            {
                case ETidalApi.Production:
                    return kDefaultAuthBaseUri;
                case ETidalApi.Staging:
                    return kDefaultStagingAuthBaseUri;
                default:
                    throw new Exception("Unknown API option");
            }
        }
    }

    public enum ETidalApi
    {
        Production,
        Staging
    }

    public enum ETidalCredentialType
    {
        SessionId,
        OAuthToken
    }
}
