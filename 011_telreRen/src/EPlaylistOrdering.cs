/*
 * Playlist ordering choices; LastModified is the only value declared.
 */
namespace telreRen
{
    public enum EPlaylistOrdering
    {
        LastModified
    }
}
