namespace CyreTro.Os.App
{
    /// <summary>
    /// One result of a diagnostic test.
    /// </summary>
    public interface IDiagnosticsOutput
    {
    }
}
