using Kazoo.Core.ViewModels.Types;

namespace KazooAndroid
{
    /// <summary>
    /// An activity or fragment that shows tabs: the presenter selects and removes tabs through it and
    /// shows fragments in the selected tab's fragment.
    /// </summary>
    public interface ITabsViewHost
    {
        void Select(string aTab);
        void Remove(ITabViewModel aViewModel);
        SuspendableFragment SelectedFragment { get; }
    }
}
