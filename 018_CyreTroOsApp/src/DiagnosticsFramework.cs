/*
 * Collects diagnostics tests by Id and runs them as one composite test with Id "all", merging
 * every test's outputs into a single list. One lock guards the dictionary for adding, removing,
 * listing, lookup and starting runs.
 */
using System.Collections.Generic;
using System.Linq;

using System.Threading.Tasks;
using System.Threading;

namespace CyreTro.Os.App
{
    public class DiagnosticsFramework : IDiagnosticsFramework, IDiagnostics
    {
        private readonly IDictionary<string, IDiagnostics> iTests;
        private readonly string iId;
        private readonly string iName;

        public DiagnosticsFramework()
        {
            iTests = new Dictionary<string, IDiagnostics>();
            iId = "all";
            iName = "Diagnostics Summary";
        }

        public string Id
        {
            get { return iId; }
        }

        public string Name
        {
            get { return iName; }
        }

        public Task<IEnumerable<IDiagnosticsOutput>> Run(CancellationToken aCancellationToken)
        {
            lock (iTests)
            {
                // Each test's Run is called while the lock is held, so Add or Remove wait until
                // every run has been started.
                Task<IEnumerable<IDiagnosticsOutput>>[] tasks = iTests.Values.Select(t => t.Run(aCancellationToken)).ToArray();

                // ContinueWhenAll rejects an empty task array, so the no-tests case returns a
                // completed empty result directly.
                if (tasks.Length == 0)
                {
                    TaskCompletionSource<IEnumerable<IDiagnosticsOutput>> empty = new TaskCompletionSource<IEnumerable<IDiagnosticsOutput>>();
                    empty.SetResult(new List<IDiagnosticsOutput>());
                    return empty.Task;
                }

                return Task.Factory.ContinueWhenAll<IEnumerable<IDiagnosticsOutput>, IEnumerable<IDiagnosticsOutput>>(tasks, (antecedants) => {
                    List<IDiagnosticsOutput> list = new List<IDiagnosticsOutput>();
                    foreach (Task<IEnumerable<IDiagnosticsOutput>> antecedant in antecedants)
                    {
                        // Reading Result of a faulted or cancelled test throws; the catch drops
                        // that test's outputs so the other tests' outputs still appear.
                        try
                        {
                            foreach (IDiagnosticsOutput output in antecedant.Result)
                            {
                                list.Add(output);
                            }
                        }
                        catch
                        {
                        }
                    }
                    return list;
                });
            }
        }

        // IDiagnosticsFramework
        public IEnumerable<IDiagnostics> Tests
        {
            get
            {
                lock (iTests)
                {
                    // Returns a copy so callers can enumerate it without holding the lock.
                    return iTests.Values.ToArray();
                }
            }
        }

        public void Add(IDiagnostics aTest)
        {
            lock (iTests)
            {
                // A second test with the same Id throws ArgumentException.
                iTests.Add(aTest.Id, aTest);
            }
        }

        public void Remove(IDiagnostics aTest)
        {
            lock (iTests)
            {
                iTests.Remove(aTest.Id);
            }
        }

        public IDiagnostics Find(string aId)
        {
            lock (iTests)
            {
                // The framework's own Id "all" is checked first, so it wins even if a test shares
                // that Id; unknown Ids give null.
                if (aId == Id)
                {
                    return this;
                }
                if ( iTests.ContainsKey(aId) )
                {
                    return iTests[aId];
                }
                return null;
            }
        }
    }
}
