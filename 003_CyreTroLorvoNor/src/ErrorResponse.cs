/*
 * Declares an error reply type that is a plain string-to-string dictionary with no added members.
 */
using System.Collections.Generic;

namespace CyreTro.LorvoNor
{
    class ErrorResponse : Dictionary<string, string>
    {
    }
}
