namespace CyreTro.Os.App
{
    /// <summary>
    /// The range and default of a numeric configuration value.
    /// </summary>
    public interface INumericValueMetadata
    {
        int MinValue { get; }
        int MaxValue { get; }
        int DefaultValue { get; }
    }
}
