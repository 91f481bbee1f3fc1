namespace CyreTro.Os.App
{
    /// <summary>
    /// The registry of diagnostic tests.
    /// </summary>
    public interface IDiagnosticsFramework
    {
    }
}
