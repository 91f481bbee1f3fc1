namespace Ralvivel.Objects
{
    /// <summary>
    /// Form button description entity
    /// </summary>
    public interface IFormButton
    {
        string Title {get; }
        /// <summary>
        /// Type decides how the button behaves, and Unknown is the fallback value.
        /// </summary>
        EFormButtonType Type { get; }
        string Url { get; }
    }
}
