namespace CyreTro.Os.App
{
    /// <summary>
    /// Names a cookie and where it applies, with its Secure and HttpOnly flags.
    /// </summary>
    public interface ICookie
    {
        string Name { get; }
        string Domain { get; }
        string Path { get; }
        bool Secure { get; }
        bool HttpOnly { get; }
    }
}
