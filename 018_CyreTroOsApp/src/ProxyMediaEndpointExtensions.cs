using System.Linq;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Reads what an endpoint supports off its Attributes.
    /// </summary>
    public static class ProxyMediaEndpointExtensions
    {
        public const string kAttributeDevice = "Device";
        public const string kAttributeItunes = "iTunes";
        public const string kAttributeList = "List";
        public const string kAttributeSearch = "Search";
        public const string kAttributeTabs = "Tabs";

        public static bool IsDevice(this IProxyMediaEndpoint aEndpoint)
        {
            return aEndpoint.Attributes.Contains(kAttributeDevice);
        }

        public static bool IsItunes(this IProxyMediaEndpoint aEndpoint)
        {
            return aEndpoint.Attributes.Contains(kAttributeItunes);
        }

        /// <summary>
        /// The endpoint lists its content by tag (IMediaEndpointSession.List).
        /// </summary>
        public static bool SupportsList(this IProxyMediaEndpoint aEndpoint)
        {
            return aEndpoint.Attributes.Contains(kAttributeList);
        }

        public static bool SupportsSearch(this IProxyMediaEndpoint aEndpoint)
        {
            return aEndpoint.Attributes.Contains(kAttributeSearch);
        }

        public static bool SupportsTabs(this IProxyMediaEndpoint aEndpoint)
        {
            return aEndpoint.Attributes.Contains(kAttributeTabs);
        }

        /// <summary>
        /// A session that is created again, up to aRetries times, when it fails.
        /// </summary>
        public static RecoverableSession CreateRecoverableSession(this IProxyMediaEndpoint aEndpoint, string aId, string[] aLocale, uint aRetries)
        {
            return new RecoverableSession(aEndpoint, aId, aLocale, aRetries);
        }
    }
}
