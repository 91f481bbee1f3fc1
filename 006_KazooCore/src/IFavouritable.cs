/*
 * Contract for an item whose favourite state can be read, set, and watched through EventChanged.
 */
using System;

namespace Kazoo.Core
{
    public interface IFavouritable
    {
        bool IsFavourited { get; }
        void SetFavourited(bool aState);
        event EventHandler EventChanged;
    }
}
