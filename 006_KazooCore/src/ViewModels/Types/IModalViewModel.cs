namespace Kazoo.Core.ViewModels.Types
{
    /// <summary>
    /// A view model shown over the others, in a dialog, rather than in the main frame.
    /// </summary>
    public interface IModalViewModel
    {
    }
}
