/*
 * Navigable tab with a title, a settable selected flag, and an observable that signals when the
 * tab has loaded.
 */
using System;
using MvvmCross.Core.ViewModels;

namespace Kazoo.Core.ViewModels.Types
{
    public interface ITabViewModel : INavigableViewModel
    {
        string Title { get; }
        IObservable<bool> TabLoaded { get; }
        bool TabSelected { get; set; }
    }
}
