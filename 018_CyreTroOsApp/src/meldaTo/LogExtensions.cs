/*
 * Shorthand Write overloads for ILog that forward to its LogPrepender with an empty property list.
 */
using System.Collections.Generic;
using System.Linq;

namespace meldaTo
{
    public static class LogExtensions
    {
        public static void Write(this ILog aLog, string aFormat, params object[] aArgs)
        {
            // In this overload the empty properties come before the format arguments; the other
            // two overloads pass them last.
            aLog.LogPrepender.Write(aFormat, Enumerable.Empty<ILogProperty>(), aArgs);
        }

        public static void Write(this ILog aLog, string aValue, IDictionary<string, object> aParams)
        {
            aLog.LogPrepender.Write(aValue, aParams, Enumerable.Empty<ILogProperty>());
        }

        public static void Write(this ILog aLog, string aValue, System.Exception aException)
        {
            aLog.LogPrepender.Write(aValue, aException, Enumerable.Empty<ILogProperty>());
        }
        
    }
}
