namespace Kazoo.Core.ViewModels.Types
{
    /// <summary>
    /// A tab of the settings view model.
    /// </summary>
    public interface ISettingsTabViewModel : ITabViewModel
    {
    }
}
