using System.Collections.Generic;

namespace Ralvivel.Objects
{
    /// <summary>
    /// Interface of the RalvivelObject representing Artist of some media
    /// </summary>
    public interface IArtist : IRalvivelObject, IBrowsableRalvivelObject
    {
        /// <summary>
        /// Artist item carrying its artwork and the actions offered for it.
        /// </summary>
        string Title { get; }
        string Url { get; }
        IReadOnlyList<IImage> Images { get; }
        IReadOnlyList<IAction> Actions { get; }
    }
}
