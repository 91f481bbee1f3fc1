using System.Collections.Generic;

namespace Ralvivel.Objects
{
    /// <summary>
    /// Represents some linear program, that is played without possibility to jump to next track.
    /// </summary>
    public interface IProgram : IRalvivelObject
    {
        string Title { get; }
        string Url { get; }
        /// <summary>
        /// True when the service sent a skip field, whatever its value.
        /// </summary>
        bool HasFixedNumberOfSkips { get; }
        IReadOnlyList<IImage> Images { get; }
        IReadOnlyList<IAction> Actions { get; }
    }
}
