/*
 * Delegate type for favourites-change handlers; each receives one ITag argument.
 */
using CyreTro.Os.App;

namespace CyreTro.Qobuz.MediaEndpoint
{
    public delegate void FavouritesChangedEventHandler(ITag favouritesChanged);
}
