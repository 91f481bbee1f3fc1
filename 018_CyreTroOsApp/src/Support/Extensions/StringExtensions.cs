/*
 * Capitalises the first character with culture-sensitive ToUpper and keeps the rest, so "zone"
 * gives "Zone". Null input throws ArgumentNullException and empty input throws ArgumentException.
 */
using System;
using System.Linq;

namespace CyreTro.Os.App.Support.Extensions
{
    public static class StringExtensions
    {
        public static string FirstCharToUpper(this string input)
        {
            switch (input)
            {
                case null:
                    throw new ArgumentNullException(nameof(input));

                case "":
                    throw new ArgumentException($"{nameof(input)} cannot be empty", nameof(input));

                default:
                    return input.First().ToString().ToUpper() + input.Substring(1);
            }
        }
    }
}
