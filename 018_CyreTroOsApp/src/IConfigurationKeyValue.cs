namespace CyreTro.Os.App
{
    /// <summary>
    /// One configuration key of a device with the metadata of its value; only the metadata that
    /// matches Type is set.
    /// </summary>
    public interface IConfigurationKeyValue
    {
        string Key { get; }
        /// <summary>
        /// True when a new value takes effect only after the device reboots.
        /// </summary>
        bool RequiresReboot { get; }
        EConfigurationValueType Type { get; }
        IEnumValueMetadata EnumValueMetadata { get; }
        IStringValueMetadata StringValueMetadata { get; }
        INumericValueMetadata NumericValueMetadata { get; }
        IStringEnumValueMetadata StringEnumValueMetadata { get; }
    }
}
