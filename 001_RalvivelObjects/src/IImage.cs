namespace Ralvivel.Objects
{
    /// <summary>
    /// Description of the image resource. Width and height can not be zero. If width and height are equal to 300
    /// Then this image is 300x300 pixels large. All renders should be done with the aspect ratio honoured.
    /// </summary>
    public interface IImage
    {
        /// <summary>
        /// Width and height are in pixels. Parsed images can still hold 0 when the reply omits a
        /// size.
        /// </summary>
        string Url { get; } 
        uint Width { get; } 
        uint Height { get; }
    }
}
