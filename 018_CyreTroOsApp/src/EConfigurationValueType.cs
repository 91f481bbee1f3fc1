namespace CyreTro.Os.App
{
    /// <summary>
    /// The kind of value a configuration key holds.
    /// </summary>
    public enum EConfigurationValueType
    {
        NumericValue,
        StringValue,
        EnumValue,
        StringEnumValue
    }
}
