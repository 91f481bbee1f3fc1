using System;
using System.Collections.Generic;
using System.Linq;

namespace CyreTro.Os.App.Pins
{
    /// <summary>
    /// Builds pin uris of the form "mode://type?version=1&amp;key=value...", in the style of the
    /// services' track uris. Values go in as given: a value that holds uri characters, such as a
    /// request path, is passed through EncodeUrl first.
    /// </summary>
    public static class PinHelpers
    {
        private const string kIdKey = "id";
        private const string kTokenKey = "token";

        public static string BuildPinUri(string aMode, EPinType aType, IDictionary<string, string> aQuery)
        {
            return Build(aMode, aType, 1, aQuery);
        }

        /// <summary>
        /// A pin of one item, named by its id ("id=...").
        /// </summary>
        public static string BuildPinUri(string aMode, EPinType aType, string aId)
        {
            return BuildPinUri(aMode, aType, aId, null);
        }

        /// <summary>
        /// The id comes first, then the other parameters.
        /// </summary>
        public static string BuildPinUri(string aMode, EPinType aType, string aId, IDictionary<string, string> aQuery)
        {
            return Build(aMode, aType, 1, Join(new[] { Pair(kIdKey, aId) }, aQuery));
        }

        /// <summary>
        /// Version 2 adds the token that the device uses to reach the service account.
        /// </summary>
        public static string BuildPinUriV2(string aMode, EPinType aType, string aId, string aToken)
        {
            return Build(aMode, aType, 2, new[] { Pair(kIdKey, aId), Pair(kTokenKey, aToken) });
        }

        public static string BuildPinUriV2(string aMode, EPinType aType, string aToken, IDictionary<string, string> aQuery)
        {
            return Build(aMode, aType, 2, Join(aQuery, new[] { Pair(kTokenKey, aToken) }));
        }

        /// <summary>
        /// Escapes a url so that it can stand as one query value.
        /// </summary>
        public static string EncodeUrl(string aUrl)
        {
            return Uri.EscapeDataString(aUrl);
        }

        private static KeyValuePair<string, string> Pair(string aKey, string aValue)
        {
            return new KeyValuePair<string, string>(aKey, aValue);
        }

        private static IEnumerable<KeyValuePair<string, string>> Join(IEnumerable<KeyValuePair<string, string>> aFirst, IEnumerable<KeyValuePair<string, string>> aSecond)
        {
            return (aFirst ?? Enumerable.Empty<KeyValuePair<string, string>>()).Concat(aSecond ?? Enumerable.Empty<KeyValuePair<string, string>>());
        }

        private static string Build(string aMode, EPinType aType, uint aVersion, IEnumerable<KeyValuePair<string, string>> aQuery)
        {
            var query = new[] { "version=" + aVersion }.Concat(aQuery.Select(p => p.Key + "=" + p.Value));
            return aMode + "://" + aType.ToTypeString() + "?" + string.Join("&", query);
        }
    }
}
