/*
 * Footer transport controls; their behaviour is entirely inherited from
 * TransportControlsViewModelBase.
 */
using CyreTro.Os.App;

namespace Kazoo.Core
{
    public class TransportControlsFooterViewModel : TransportControlsViewModelBase
    {
        public TransportControlsFooterViewModel(IModel aModel)
            : base(aModel)
        {
        }
    }
}
