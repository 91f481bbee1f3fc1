using System;

namespace CyreTro.Os.App
{
    /// <summary>
    /// A pin as a device stores it: a saved shortcut that plays when invoked.
    /// </summary>
    public interface IPin
    {
        uint Id { get; }
        string Mode { get; }
        string Type { get; }
        Uri Uri { get; }
        string Title { get; }
        string Description { get; }
        bool Shuffle { get; }
        Uri ArtworkUri { get; }
    }
}
