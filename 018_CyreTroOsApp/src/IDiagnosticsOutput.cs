using System;

namespace CyreTro.Os.App
{
    /// <summary>
    /// One result of a diagnostic test.
    /// </summary>
    public interface IDiagnosticsOutput
    {
        IDiagnostics Diagnostics { get; }
        EDiagnosticsStatus Status { get; }
        string Summary { get; }
        string Details { get; }

        /// <summary>
        /// The fault behind a failure, if any.
        /// </summary>
        Exception Exception { get; }

        /// <summary>
        /// Whether Summary and Details are to be HTML-escaped when shown.
        /// </summary>
        bool ShouldEscapeHtml { get; }
    }
}
