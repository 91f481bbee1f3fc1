/*
 * Joins strings with commas and no spaces, so {"a","b"} gives "a,b".
 */
using System.Linq;

namespace CyreTro.Os.App.Support.Extensions
{
    public static class StringArrayExtensions
    {
        public static string ToCommaSeparatedValues(this string[] values) => string.Join(",", values);
    }
}
