/*
 * Names the nine top-level browse sections as enum values in lowercase-first camel case.
 */
namespace CyreTro.Qobuz.MediaEndpoint
{
    public enum EQobuzBrowseRoot
    {
        featured,
        genres,
        myQobuz,
        newReleases,
        qobuzPlaylists,
        mostStreamed,
        bestSellers,
        qobuzPicks,
        pressAwards
    }
}
