namespace CyreTro.Xen
{
    /// <summary>
    /// How IFile.OpenAsync opens a file.
    /// </summary>
    public enum EFileAccessMode
    {
        Read,
        ReadWrite
    }
}
