using Kazoo.Core.ViewModels.Types;
using ohAutoUpdate;

namespace Kazoo.Core
{
    /// <summary>
    /// The app update prompt: the available update, which the host's view offers from the app
    /// store.
    /// </summary>
    public class ShowUpdateViewModel : SuspendableMvxViewModel, IModalViewModel
    {
        readonly IModel iModel;

        public ShowUpdateViewModel(IModel aModel)
        {
            iModel = aModel;
        }

        public AutoUpdateInfo Update => iModel.AutoUpdate?.AvailableUpdateDetails;
    }
}
