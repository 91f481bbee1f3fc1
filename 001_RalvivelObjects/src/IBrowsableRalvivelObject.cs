namespace Ralvivel.Objects
{
    /// <summary>
    /// Interface of the RalvivelObject that contains indirect reference to collection of RalvivelObjects called
    /// Browsable. If is applied to the RalvivelObject that can contain another RalvivelObjects as children of the tree
    /// </summary>
    public interface IBrowsableRalvivelObject
    {
        /// <summary>
        /// Child collection shown when the user opens the item. It may be null when the reply had
        /// no content.
        /// </summary>
        IRalvivelObjectCollection BrowseContent { get; }
    }
}
