/*
 * Extends the favourites manager with disposal and the favourite ids that the session checks each
 * channel against.
 */
using System;
using System.Collections.Generic;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;

namespace CyreTro.LorvoNor.MediaEndpoint
{
    internal interface ILorvoNorFavouritesManager : IFavouritesManager, IDisposable
    {
        IEnumerable<string> FavouriteIds { get; }
    }
}
