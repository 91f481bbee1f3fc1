/*
 * Immutable record of a content collection's title, content type and tag, each set once through
 * the constructor.
 */
namespace CyreTro.Os.App
{
    public class ContentCollectionInfo
    {
        public ContentCollectionInfo(
			string title,
			EEndpointSectionContentType contentType,
			ITag tag)
        {
            Title = title;
            ContentType = contentType;
            Tag = tag;
        }

        public string Title { get; }
        public EEndpointSectionContentType ContentType { get; }
        public ITag Tag { get; }
    }
}
