namespace CyreTro.Os.App
{
    /// <summary>
    /// The kind of content a media endpoint section holds (ContentCollectionInfo). No code names a
    /// member yet, so none are defined.
    /// </summary>
    public enum EEndpointSectionContentType
    {
    }
}
