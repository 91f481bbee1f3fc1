namespace CyreTro.Os.App
{
    /// <summary>
    /// A cookie, by name and where it applies.
    /// </summary>
    public interface ICookie
    {
    }
}
