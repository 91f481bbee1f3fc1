using System.Collections.Generic;

namespace Ralvivel.Objects
{
    /// <summary>
    /// Interface of the RalvivelObject that contains collection of RalvivelObjects
    /// </summary>
    public interface IRalvivelObjectCollection
    {
        /// <summary>
        /// Items of the collection, with size or offset details and optional paging links.
        /// </summary>
        IReadOnlyList<IRalvivelObject> Entries { get; } 
        
        ICollectionDetails CollectionDetails { get; } 
        
        IPagination Pagination { get; }

        /// <summary>
        /// Whether more pages can be requested for this collection.
        /// </summary>
        bool CanPage { get; }                                                                               
    }
}
