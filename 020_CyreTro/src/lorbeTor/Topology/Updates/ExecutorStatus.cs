/*
 * Holds the executor service's Url and Status. The factory deserializes non-blank JSON. For null,
 * empty or whitespace input it returns a new status marked Unknown, with Url left null.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

using CyreTro.Os.App;

namespace lorbeTor.Topology.Updates
{
  using EC = EExecutorStatus;

  /// <summary>
  ///   Contains information about the executor service
  /// </summary>
  public class ExecutorStatus : IExecutorStatus
  {
    public string Url { get; set; }

    public EC Status { get; set; }
  }

  public static class ExecutorStatusFactory
  {
    public static IExecutorStatus Create(string json)
    {
      return !string.IsNullOrWhiteSpace(json)
        ? JsonConvert.DeserializeObject<ExecutorStatus>(json)
        : new ExecutorStatus { Status = EExecutorStatus.Unknown };
    }
  }
}
