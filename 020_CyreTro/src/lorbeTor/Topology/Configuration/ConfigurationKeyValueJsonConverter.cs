/*
 * Reads one configuration key description from a JSON object into a ConfigurationKeyValue; writing
 * is not supported. ReadJson loads the object and pulls out the key, type, reboot and meta fields.
 * It then switches on the lower-cased type and calls one of four builders, each of which starts
 * from the defaults in Metadata.cs and overrides only the fields that are present. For example,
 * {"key":"volume","type":"Numeric","meta":{"max":100}} yields a numeric value with MinValue 0,
 * DefaultValue 0, MaxValue 100 and RequiresReboot false. A missing key, type or meta, or an
 * unrecognised type, throws an Exception.
 */
using System;
using System.Linq;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace lorbeTor.Topology.Configuration
{
  /// <summary>
  ///   JSON converter for the ConfigurationKeyValue class
  /// </summary>
  internal class ConfigurationKeyValueJsonConverter : JsonConverter<ConfigurationKeyValue>
  {
    /// <summary>
    /// Top-level property names in each key's JSON object.
    /// </summary>
    internal const string kKeyField = "key";
    internal const string kTypeField = "type";
    internal const string kRebootField = "reboot";
    internal const string kMetaField = "meta";

    /// <summary>
    /// Accepted values of the type field, compared after lower-casing.
    /// </summary>
    internal const string kEnumType = "enum";
    internal const string kStringType = "string";
    internal const string kNumericType = "numeric";
    internal const string kStringEnumType = "string-enum";

    /// <summary>
    /// Property names inside the meta object. vals is shared by the enum and string-enum kinds.
    /// </summary>
    internal const string kMinLengthField = "min_len";
    internal const string kMaxLengthField = "max_len";
    internal const string kMinValueField = "min";
    internal const string kMaxValueField = "max";
    internal const string kDefaultValueField = "default";
    internal const string kEnumValuesField = "vals";
    public override bool CanRead => true;
    /// <summary>
    /// Because CanWrite is false, Json.NET never routes serialization through this converter.
    /// WriteJson throws only if something calls it directly.
    /// </summary>
    public override bool CanWrite => false;

    public override void WriteJson(JsonWriter writer, ConfigurationKeyValue value, JsonSerializer serializer)
    {
      throw new NotSupportedException();
    }

    public override ConfigurationKeyValue ReadJson(JsonReader reader, Type objectType, ConfigurationKeyValue existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
      JObject jObject = JObject.Load(reader);

      string key = ParseKeyField(jObject);
      string type = ParseTypeField(jObject);
      bool requiresReboot = ParseRebootField(jObject);
      JObject metadata = ParseMetadataField(jObject);

      // The type string was lower-cased in ParseTypeField, so "Enum" and "ENUM" both match
      // kEnumType here.
      switch (type)
      {
        case kEnumType:
          return ParseEnumValue(key, requiresReboot, metadata);
        case kStringType:
          return ParseStringValue(key, requiresReboot, metadata);
        case kNumericType:
          return ParseNumericValue(key, requiresReboot, metadata);
        case kStringEnumType:
          return ParseStringEnumValue(key, requiresReboot, metadata);
        default:
          throw new Exception($"Failed to parse ConfigAppJson. The key of type '{type}' was unrecognized.");
      }
    }

    private string ParseKeyField(JObject jObject)
    {
      // An absent key fails the whole read instead of producing a value with no name.
      if (jObject[kKeyField] == null)
      {
        throw new Exception("Failed to parse ConfigAppService json. A value existed without a 'key' value set!");
      }

      return jObject[kKeyField].Value<string>();
    }

    private string ParseTypeField(JObject jObject)
    {
      if (jObject[kTypeField] == null)
      {
        throw new Exception("Failed to parse ConfigAppService json. A value existed without a 'type' value set!");
      }

      // Lower-casing here makes type matching case-insensitive.
      return jObject[kTypeField].Value<string>().ToLowerInvariant();
    }

    private bool ParseRebootField(JObject jObject)
    {
      if (jObject[kRebootField] == null)
      {
        // Reboot is optional; an absent field means no reboot is needed.
        return false;
      }

      return jObject[kRebootField].Value<bool>();
    }

    private JObject ParseMetadataField(JObject jObject)
    {
      if (jObject[kMetaField] == null)
      {
        throw new Exception("Failed to parse ConfigAppService json. A value existed without a 'meta' value set!");
      }

      // Meta is round-tripped through its text. If meta is not a JSON object, for example a number
      // or an array, JObject.Parse throws.
      string rawMetadata = jObject[kMetaField].ToString();
      return JObject.Parse(rawMetadata);
    }

    private ConfigurationKeyValue ParseStringValue(string key, bool requiresReboot, JObject metadata)
    {
      var stringMetadata = new StringValueMetadata();

      // Each limit is optional. An absent limit keeps its default: 0 for the minimum and
      // int.MaxValue for the maximum.
      if (metadata[kMinLengthField] != null)
      {
        stringMetadata.MinLength = metadata[kMinLengthField].Value<int>();
      }

      if (metadata[kMaxLengthField] != null)
      {
        stringMetadata.MaxLength = metadata[kMaxLengthField].Value<int>();
      }

      return new ConfigurationKeyValue(key, requiresReboot, stringMetadata);
    }

    private ConfigurationKeyValue ParseNumericValue(string key, bool requiresReboot, JObject metadata)
    {
      var numericMetadata = new NumericValueMetadata();

      if (metadata[kMinValueField] != null)
      {
        // All three numeric fields are read as int, so a fractional or out-of-range JSON number
        // fails the conversion here.
        numericMetadata.MinValue = metadata[kMinValueField].Value<int>();
      }

      if (metadata[kDefaultValueField] != null)
      {
        numericMetadata.DefaultValue = metadata[kDefaultValueField].Value<int>();
      }

      if (metadata[kMaxValueField] != null)
      {
        numericMetadata.MaxValue = metadata[kMaxValueField].Value<int>();
      }

      return new ConfigurationKeyValue(key, requiresReboot, numericMetadata);
    }

    private ConfigurationKeyValue ParseEnumValue(string key, bool requiresReboot, JObject metadata)
    {
      var stringMetadata = new EnumValueMetadata();

      if (metadata[kEnumValuesField] != null)
      {
        // The vals array is read as ints. If vals is absent, Values stays the empty array set in
        // EnumValueMetadata.
        stringMetadata.Values = metadata[kEnumValuesField].Values<int>().ToList();
      }

      return new ConfigurationKeyValue(key, requiresReboot, stringMetadata);
    }

    private ConfigurationKeyValue ParseStringEnumValue(string key, bool requiresReboot, JObject metadata)
    {
      var stringMetadata = new StringEnumValueMetadata();

      if (metadata[kEnumValuesField] != null)
      {
        // Same as the enum case, but the vals entries are read as strings.
        stringMetadata.Values = metadata[kEnumValuesField].Values<string>().ToList();
      }

      return new ConfigurationKeyValue(key, requiresReboot, stringMetadata);
    }
  }
}
