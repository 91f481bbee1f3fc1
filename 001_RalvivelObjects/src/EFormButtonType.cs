namespace Ralvivel.Objects
{
    /// <summary>
    /// Identifier of the type of the click event button
    /// </summary>
    public enum EFormButtonType : byte
    {
        /// <summary>
        /// Submit button should execute main action of the form and return many items in the form.
        /// </summary>
        Submit = 0,
        /// <summary>
        /// Cancel button should cancel the operation
        /// </summary>
        Cancel,
        /// <summary>
        /// Forward button is labeled as Next in the UI and should execute operation that requires the service to load new
        /// set of forms/messages/actions.
        /// </summary>
        Forward,
        /// <summary>
        /// Unknown is default value 
        /// </summary>
        Unknown
    }
}
