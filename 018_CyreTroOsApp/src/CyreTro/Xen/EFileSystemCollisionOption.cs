namespace CyreTro.Xen
{
    /// <summary>
    /// What creating a file or folder does when one of that name is already there.
    /// </summary>
    public enum EFileSystemCollisionOption
    {
        /// <summary>
        /// Gives the existing one, or creates it when there is none.
        /// </summary>
        OpenIfExists,
        /// <summary>
        /// Deletes the existing one and creates it anew.
        /// </summary>
        ReplaceExisting,
        /// <summary>
        /// Throws an IOException.
        /// </summary>
        FailIfExists
    }
}
