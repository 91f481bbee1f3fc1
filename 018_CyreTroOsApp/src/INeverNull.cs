namespace CyreTro.Os.App
{
    /// <summary>
    /// A holder that is itself never null, so a watchable of it always has a value, while the Value
    /// it holds may be null.
    /// </summary>
    public interface INeverNull<T>
    {
        T Value { get; }
    }
}
