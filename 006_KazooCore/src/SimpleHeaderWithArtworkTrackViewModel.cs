namespace Kazoo.Core
{
    /// <summary>
    /// Browses a container's tracks under a header with the container's artwork; the view chooses the header.
    /// </summary>
    public class SimpleHeaderWithArtworkTrackViewModel : MediaEndpointBrowseViewModel
    {
        public SimpleHeaderWithArtworkTrackViewModel(IModel aModel)
            : base(aModel)
        {
        }
    }
}
