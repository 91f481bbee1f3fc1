/*
 * Track information screen; all its behaviour comes from InformationViewModel.
 */
namespace Kazoo.Core
{
    public class TrackInformationViewModel : InformationViewModel
    {
        public TrackInformationViewModel(IModel aModel) : base(aModel) {}
    }
}
