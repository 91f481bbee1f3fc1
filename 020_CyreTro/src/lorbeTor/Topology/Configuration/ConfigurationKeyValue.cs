/*
 * Describes one configuration key: its name, whether changing it needs a reboot, and one kind of
 * metadata. Each internal constructor chains to the private one to set the matching type tag, then
 * fills only the metadata field for that kind, so the other three stay null. Each metadata
 * accessor calls Do.Assert to check that Type matches before it returns its field, so callers
 * should switch on Type first and read only the matching accessor.
 */
using System;

using CyreTro.Os.App;

namespace lorbeTor.Topology.Configuration
{
  public class ConfigurationKeyValue : IConfigurationKeyValue
  {
    /// <summary>
    /// Exactly one of these four fields is set, and it is the one that matches Type. The others
    /// remain null for the life of the object.
    /// </summary>
    private readonly IEnumValueMetadata enumValueMetadata;
    private readonly IStringValueMetadata stringValueMetadata;
    private readonly INumericValueMetadata numericValueMetadata;
    private readonly IStringEnumValueMetadata stringEnumValueMetadata;

    internal ConfigurationKeyValue(string key, bool requiresReboot, INumericValueMetadata metadata) : this(key, requiresReboot, EConfigurationValueType.NumericValue)
    {
      this.numericValueMetadata = metadata;
    }

    internal ConfigurationKeyValue(string key, bool requiresReboot, IStringValueMetadata metadata) : this(key, requiresReboot, EConfigurationValueType.StringValue)
    {
      this.stringValueMetadata = metadata;
    }

    internal ConfigurationKeyValue(string key, bool requiresReboot, IEnumValueMetadata metadata) : this(key, requiresReboot, EConfigurationValueType.EnumValue)
    {
      this.enumValueMetadata = metadata;
    }

    internal ConfigurationKeyValue(string key, bool requiresReboot, IStringEnumValueMetadata metadata) : this(key, requiresReboot, EConfigurationValueType.StringEnumValue)
    {
      this.stringEnumValueMetadata = metadata;
    }

    /// <summary>
    /// All four public paths go through here, so Key, RequiresReboot and Type are set in one place
    /// and never change afterwards.
    /// </summary>
    private ConfigurationKeyValue(string key, bool requiresReboot, EConfigurationValueType type)
    {
      Key = key;
      RequiresReboot = requiresReboot;
      Type = type;
    }

    public string Key { get; }

    public bool RequiresReboot { get; }

    public EConfigurationValueType Type { get; }

    /// <summary>
    /// Valid only when Type is EnumValue. With any other tag the assertion fails and the backing
    /// field is null.
    /// </summary>
    public IEnumValueMetadata EnumValueMetadata
    {
      get
      {
        Do.Assert(Type == EConfigurationValueType.EnumValue, "Attempting to view the wrong metadata type for this value.");
        return enumValueMetadata;
      }
    }

    public IStringValueMetadata StringValueMetadata
    {
      get
      {
        Do.Assert(Type == EConfigurationValueType.StringValue, "Attempting to view the wrong metadata type for this value.");
        return stringValueMetadata;
      }
    }

    public INumericValueMetadata NumericValueMetadata
    {
      get
      {
        Do.Assert(Type == EConfigurationValueType.NumericValue, "Attempting to view the wrong metadata type for this value.");
        return numericValueMetadata;
      }
    }

    public IStringEnumValueMetadata StringEnumValueMetadata
    {
      get
      {
        Do.Assert(Type == EConfigurationValueType.StringEnumValue, "Attempting to view the wrong metadata type for this value.");
        return stringEnumValueMetadata;
      }
    }
  }
}
