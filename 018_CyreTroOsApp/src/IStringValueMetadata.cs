namespace CyreTro.Os.App
{
    /// <summary>
    /// The lengths a string configuration value may have.
    /// </summary>
    public interface IStringValueMetadata
    {
        int MinLength { get; }
        int MaxLength { get; }
    }
}
