namespace CyreTro.Os.Support
{
    /// <summary>
    /// The host's image scaling and decoding. The app offers none, so it has no members.
    /// </summary>
    public interface IImagingHelper
    {
    }
}
