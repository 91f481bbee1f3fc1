using System;
using System.Linq;
using System.Net.Http;

namespace CyreTro.Os.App
{
    public static class SpecialUri
    {
        private const string kSpecialUriBase = "special://";
        private const string kSpecialFolder = "folder";

        public static string SpecialFolderUri => MakeSpecialUri(kSpecialFolder);

        /// <summary>
        /// Prefix test is culture-sensitive and throws on null.
        /// </summary>
        public static bool IsSpecialUri(this string imageUrl) {
            return imageUrl.StartsWith(kSpecialUriBase);
        }

        public static bool IsSpecialFolderUri(this string imageUrl) {
            return imageUrl == SpecialFolderUri;
        }

        public static string MakeSpecialUri(string aValue)
        {
            return string.Join("/", kSpecialUriBase, aValue);
        }
    }
}
