namespace CyreTro.Os.App.Support.Types
{
    /// <summary>
    /// The kind of a streaming service playlist. The member name, as ToString gives it, is the
    /// value of the playlist type tag.
    /// </summary>
    public enum PlaylistType
    {
        UserPlaylist,
        StaffPicks,
        Autoplay
    }
}
