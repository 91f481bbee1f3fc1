using System.Collections.Generic;

namespace Ralvivel.Objects
{
    /// <summary>
    /// Interface of the RalvivelObject which represents different Service Sub-service or Engine Service
    /// e.g. Podcast service or TUNE-IN service. Used by Root browse tree
    /// </summary>
    public interface IDirectory : IRalvivelObject
    {
        /// <summary>
        /// Top-level entry pointing to a sub-service.
        /// </summary>
        string Title { get; }
        string Url { get; }
        IReadOnlyList<IImage> Images { get; }
    }
}
