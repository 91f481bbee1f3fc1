namespace Ralvivel.Objects
{
    /// <summary>
    /// RalvivelObject interface of a filter: proposals for values the user can pick, browsed like a container
    /// </summary>
    public interface IFilter : IRalvivelObject, IBrowsableRalvivelObject, IGenericContainerItem
    {
    }
}
