/*
 * Base tile contract with identity, type, settings id, and a watchable title and subtitle; it
 * raises MvvmCross property-change notifications.
 */
using MvvmCross.Core.ViewModels;
using CyreTro.Os.App;

namespace Kazoo.Core
{
    public interface ITile : IMvxNotifyPropertyChanged
    {
        string Id { get; }
        ETileType Type { get; }
        string SettingsId { get; }
        IWatchable<string> SubTitle { get; }
        IWatchable<string> Title { get; }
    }
}
