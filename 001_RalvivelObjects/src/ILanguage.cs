namespace Ralvivel.Objects
{
    /// <summary>
    /// RalvivelObject interface of the language tag
    /// </summary>
    public interface ILanguage : IRalvivelObject, IBrowsableRalvivelObject, IGenericContainerItem
    {
        /// <summary>
        /// Language code as sent by the service.
        /// </summary>
        string ISOCode { get; }
    }
}
