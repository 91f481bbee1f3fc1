namespace Kazoo.Core
{
    /// <summary>
    /// Browses a container's tracks under a plain header; the view chooses the header.
    /// </summary>
    public class SimpleHeaderTrackViewModel : MediaEndpointBrowseViewModel
    {
        public SimpleHeaderTrackViewModel(IModel aModel)
            : base(aModel)
        {
        }
    }
}
