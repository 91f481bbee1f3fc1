namespace Ralvivel.Objects
{
    /// <summary>
    /// Identifier of the type of the form RalvivelObject
    /// </summary>
    public enum EFormFieldType : byte
    {
        /// <summary>
        /// Text field which optionally can be labeled as some type
        /// </summary>
        Text = 0,
        /// <summary>
        /// Password field which is rendered as text field but with special hidden UI and is intended to receive password
        /// </summary>
        Password,
        /// <summary>
        /// Text field that is not shown to the user
        /// </summary>
        Hidden,
        /// <summary>
        /// List of options
        /// </summary>
        Select,
        /// <summary>
        /// Unknown type is default value. Obsolete and should be not be used
        /// </summary>
        Unknown
    }
}
