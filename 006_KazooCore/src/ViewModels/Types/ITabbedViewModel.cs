/*
 * Defines the item action kinds and a tabbed view model contract. The EActions values name the
 * play, add, favourite, information and pin actions, and ITabbedViewModel exposes its tabs, a
 * loading flag, and selection of one tab.
 */
using System.Collections.Generic;
using MvvmCross.Core.ViewModels;

namespace Kazoo.Core.ViewModels.Types
{
    /// <summary>
    /// EA_PlayNow is zero, so it is the default EActions value.
    /// </summary>
    public enum EActions
    {
        EA_PlayNow,
        EA_PlayNext,
        EA_PlayLater,
        EA_AddTo,
        EA_Favourite,
        EA_UnFavourite,
        EA_ContainerInformation,
        EA_AlbumInformation,
        EA_PlaylistInformation,
        EA_ShowInformation,
        EA_TrackInformation,
        EA_RadioInformation,
        EA_PinItem,
    }

    public interface ITabbedViewModel : INavigableViewModel, System.ComponentModel.INotifyPropertyChanged
    {
        IEnumerable<ITabViewModel> Tabs { get; }
        bool Loading { get; }
        void Select(ITabViewModel aTab);
    }
}
