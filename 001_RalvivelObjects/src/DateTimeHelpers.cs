using System;
using System.Globalization;

namespace Ralvivel.Objects
{
    /// <summary>
    /// Reads the dates the service sends, e.g. "2019-05-17" or "2019-05-17T10:00:00Z".
    /// </summary>
    internal static class DateTimeHelpers
    {
        /// <summary>
        /// Null for a missing or unreadable value.
        /// </summary>
        public static DateTime? ParseApiDateTime(string value)
        {
            DateTime result;
            return DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out result)
                ? result
                : (DateTime?)null;
        }
    }
}
