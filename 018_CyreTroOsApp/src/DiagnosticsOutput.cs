/*
 * Mutable result record for one diagnostics check; HTML escaping is on by default and the other
 * properties start at their type defaults.
 */
using System;

namespace CyreTro.Os.App
{
    public class DiagnosticsOutput : IDiagnosticsOutput
    {
        public DiagnosticsOutput()
        {
            ShouldEscapeHtml = true;
        }

        public IDiagnostics Diagnostics { get; set; }
        public EDiagnosticsStatus Status { get; set; }
        public string Summary { get; set; }
        public string Details { get; set; }
        public Exception Exception { get; set; }
        public bool ShouldEscapeHtml { get; set; }
    }
}
