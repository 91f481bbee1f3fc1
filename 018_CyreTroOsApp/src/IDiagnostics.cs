using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace CyreTro.Os.App
{
    /// <summary>
    /// A diagnostic test; running it gives one output for each thing it checked.
    /// </summary>
    public interface IDiagnostics
    {
        string Id { get; }
        string Name { get; }
        Task<IEnumerable<IDiagnosticsOutput>> Run(CancellationToken aCancellationToken);
    }
}
