using System;

namespace CyreTro.TuneIn.MediaEndpoint.Utils
{
    /// <summary>
    /// Escapes values that go into a datum id's query string.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Escapes every reserved character, so a link keeps its own '?', '&amp;' and '=' inside one
        /// query value; DatumBrowseHints reads it back unescaped.
        /// </summary>
        public static string Encode(this string aValue)
        {
            return Uri.EscapeDataString(aValue);
        }
    }
}
