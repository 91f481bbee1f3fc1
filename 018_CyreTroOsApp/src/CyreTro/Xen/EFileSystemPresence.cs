namespace CyreTro.Xen
{
    /// <summary>
    /// What IFolder.CheckExistsAsync found at a path.
    /// </summary>
    public enum EFileSystemPresence
    {
        NotFound,
        FileExists,
        FolderExists
    }
}
