using System;
using System.Collections.Generic;
using System.Linq;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Parses the query and path parts of URIs, unescaping each key, value and segment.
    /// </summary>
    public static class Lri
    {
        /// <summary>
        /// "a=1&amp;b=x%20y" gives {a: "1", b: "x y"}, in order; the query must not start with
        /// '?'. A pair without '=' gets an empty value, and a repeated key keeps its last value.
        /// </summary>
        public static IDictionary<string, string> ParseQuery(string aQuery)
        {
            var result = new Dictionary<string, string>();
            foreach (var pair in aQuery.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int equals = pair.IndexOf('=');
                string key = equals < 0 ? pair : pair.Substring(0, equals);
                string value = equals < 0 ? string.Empty : pair.Substring(equals + 1);
                result[Uri.UnescapeDataString(key)] = Uri.UnescapeDataString(value);
            }
            return result;
        }

        /// <summary>
        /// "/root/Key/a%20b" gives ["root", "Key", "a b"]; empty segments are skipped.
        /// </summary>
        public static IEnumerable<string> ParsePath(string aPath)
        {
            return aPath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToList();
        }
    }
}
