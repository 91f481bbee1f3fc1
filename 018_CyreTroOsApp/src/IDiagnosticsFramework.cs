using System.Collections.Generic;

namespace CyreTro.Os.App
{
    /// <summary>
    /// The registry of diagnostic tests, found by Id.
    /// </summary>
    public interface IDiagnosticsFramework
    {
        IEnumerable<IDiagnostics> Tests { get; }
        void Add(IDiagnostics aTest);
        void Remove(IDiagnostics aTest);

        /// <summary>
        /// Gives null when no test has aId.
        /// </summary>
        IDiagnostics Find(string aId);
    }
}
