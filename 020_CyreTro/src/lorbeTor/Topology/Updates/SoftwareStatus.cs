/*
 * JSON model of the device's software state: the current version, a status, and update info
 * holding legal links, a release-notes URI, regular updates and Exakt updates. Only
 * "current_software" and "update_info" are mapped explicitly. The other properties use Json.NET's
 * default, case-insensitive name matching.
 */
using Newtonsoft.Json;
using CyreTro.Os.App;
using System;
namespace lorbeTor.Topology.Updates
{
  /// <summary>
  ///   Contains version and update information about various software domains
  /// </summary>
  public class SoftwareStatus : ISoftwareStatus
  {
    [JsonProperty("current_software")]
    public SoftwareVersion CurrentSoftware { get; set; }

    public ESoftwareStatus Status { get; set; }

    [JsonProperty("update_info")]
    public SoftwareUpdateInfo UpdateInfo { get; set; }
  }

  public class SoftwareVersion
  {
    public string Channel { get; set; }

    public string Topic { get; set; }

    public string Version { get; set; }
  }


  public class SoftwareUpdateVersion : SoftwareVersion
  {
    public string Date { get; set; }

    public string Description { get; set; }

    public string Manifest { get; set; }

    public string Variant { get; set; }

    public uint ExaktLink { get; set; }
  }
  /// <summary>
  /// Shares Channel, Topic and Version with SoftwareVersion, and adds its own update type, device
  /// id and description.
  /// </summary>
  public class ExaktUpdateVersion : SoftwareVersion
  {
    public string UpdateType { get; set; }
    public string DeviceId { get; set; }
    public string Description { get; set; }
  }

  public class Legal
  {
    public string LicenseUri { get; set; }

    public string PrivacyUri { get; set; }

    public uint PrivacyVersion { get; set; }
  }

  public class SoftwareUpdateInfo
  {
    public Legal Legal { get; set; }

    public string ReleaseNotesUri { get; set; }

    public SoftwareUpdateVersion[] Updates { get; set; }

    public ExaktUpdateVersion[] ExaktUpdates { get; set; }
  }

  public static class SoftwareStatusFactory
  {
    public static ISoftwareStatus Create(string json)
    {
      // For null, empty or whitespace input, CurrentSoftware and UpdateInfo stay null and only
      // Status is set, to Unknown.
      return !string.IsNullOrWhiteSpace(json)
        ? JsonConvert.DeserializeObject<SoftwareStatus>(json)
        : new SoftwareStatus { Status = ESoftwareStatus.Unknown };
    }
  }

}
