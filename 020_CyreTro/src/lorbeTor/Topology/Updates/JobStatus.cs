/*
 * Holds a list of job entries parsed from JSON, each with an id, status, outcome and the close
 * message read from "close_msg". For null, empty or whitespace input, the factory returns a
 * JobStatus with an empty job list.
 */
using Newtonsoft.Json;

using CyreTro.Os.App;

namespace lorbeTor.Topology.Updates
{
  /// <summary>
  ///   Contains information about the job service
  /// </summary>
  public class JobStatus : IJobStatus
  {
    /// <summary>
    ///   Instantiates the default object.
    /// </summary>
    public JobStatus()
    {
      // Jobs starts as an empty array, so it stays non-null when the JSON has no jobs property or
      // when the factory skips parsing.
      Jobs = new JobStatusDetails[0];
    }

    public JobStatusDetails[] Jobs { get; set; }
  }

  public class JobStatusDetails
  {
    public uint Id { get; set; }

    public EJobStatus Status { get; set; }

    public EJobOutcome Outcome { get; set; }

    [JsonProperty("close_msg")]
    public string CloseMessage { get; set; }
  }

  public static class JobStatusFactory
  {
    public static IJobStatus Create(string json)
    {
      return string.IsNullOrWhiteSpace(json)
        ? new JobStatus()
        : JsonConvert.DeserializeObject<JobStatus>(json);
    }
  }
}
