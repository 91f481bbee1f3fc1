namespace Ralvivel.Objects
{
    /// <summary>
    /// Message is an RalvivelObject which a LISTING contains an Message object. This element is rendered inside a list and
    /// was intented to bring information to the user without any input. This type of object is also used to render primitive
    /// text lists.
    /// </summary>
    public interface IMessage : IRalvivelObject
    {
        /// <summary>
        /// Plain text item. It takes no user input.
        /// </summary>
        string Title { get; }
        string Description { get; }
    }
}
