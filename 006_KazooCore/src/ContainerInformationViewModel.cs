/*
 * Information view model that adds nothing to its base class.
 */
namespace Kazoo.Core
{
    public class ContainerInformationViewModel : InformationViewModel
    {
        public ContainerInformationViewModel(IModel aModel) : base(aModel)
        {
        }
    }
}
