using System.Collections.Generic;

namespace Ralvivel.Objects
{
    /// <summary>
    /// Interface of the generic RalvivelObject that can be placed in another RalvivelObjects or Listing (browsable).
    /// In addition, the object has artwork on the UI browser and can be placed in several UI locations. (Grid browser)
    /// </summary>
    public interface IGenericContainerItemWithArtwork : IGenericContainerItem
    {
        /// <summary>
        /// Adds artwork so the item can appear in grid views.
        /// </summary>
        IReadOnlyList<IImage> Images { get; }
    }
}
