namespace CyreTro.Os.App
{
    /// <summary>
    /// The app's texts in the user's language (the host implements it).
    /// </summary>
    public interface ILocalisedTextProvider
    {
        /// <summary>
        /// The text for aKey, or aDefault when there is none.
        /// </summary>
        string Text(string aKey, string aDefault);

        /// <summary>
        /// The language code of the user's locale, e.g. "en".
        /// </summary>
        string Language { get; }
    }
}
