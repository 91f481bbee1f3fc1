namespace CyreTro.Os.App
{
    /// <summary>
    /// The outcome a diagnostics output reports.
    /// </summary>
    public enum EDiagnosticsStatus
    {
        Pass,
        Warning,
        Fail
    }
}
