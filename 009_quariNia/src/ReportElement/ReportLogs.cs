/*
 * Holds the primary log text and any named extra logs; either may be null when CrashReport has no
 * delegate for it.
 */
using System.Collections.Generic;

namespace quariNia.ReportElement
{
    public class ReportLogs
    {
        internal ReportLogs() { }

        public ReportLogs(string aLog, IDictionary<string, string> aAdditionalLogs)
        {
            Log = aLog;
            AdditionalLogs = aAdditionalLogs;
        }

        public string Log { get; set; }
        public IDictionary<string, string> AdditionalLogs { get; set; }
    }
}
