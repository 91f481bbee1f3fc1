namespace Ralvivel.Objects
{
    /// <summary>
    /// RalvivelObject interface of the Place tag. Place represents geographical location on the world map
    /// </summary>
    public interface IPlace : IRalvivelObject, IBrowsableRalvivelObject, IGenericContainerItem
    {
        /// <summary>
        /// Raw place type string from the service.
        /// </summary>
        string PlaceType { get; }
    }
}
