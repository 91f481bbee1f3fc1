using System.Collections.Generic;

namespace Ralvivel.Objects
{
    /// <summary>
    /// Interface of the RalvivelObject which represents some Genre of the media
    /// </summary>
    public interface IGenre : IRalvivelObject, IBrowsableRalvivelObject
    {
        /// <summary>
        /// Genre item that carries images and actions besides browsable content.
        /// </summary>
        string Title { get; }
        string Url { get; }
        IReadOnlyList<IImage> Images { get; }
        IReadOnlyList<IAction> Actions { get; }
    }
}
