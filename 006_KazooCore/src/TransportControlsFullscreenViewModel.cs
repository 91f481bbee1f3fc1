/*
 * Fullscreen transport controls, with behaviour identical to the footer ones through
 * TransportControlsViewModelBase.
 */
using CyreTro.Os.App;

namespace Kazoo.Core
{
    public class TransportControlsFullscreenViewModel : TransportControlsViewModelBase
    {
        public TransportControlsFullscreenViewModel(IModel aModel)
            : base(aModel)
        {
        }
    }
}
