namespace Kazoo.Core
{
    /// <summary>
    /// Browses a container's tracks under a header with the container's play and pin actions; the view chooses the header.
    /// </summary>
    public class SimpleHeaderWithActionsTrackViewModel : MediaEndpointBrowseViewModel
    {
        public SimpleHeaderWithActionsTrackViewModel(IModel aModel)
            : base(aModel)
        {
        }
    }
}
