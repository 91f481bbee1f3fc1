namespace Ralvivel
{
    /// <summary>
    /// Defines notification types that are send to service backend when some events occur.
    /// </summary>
    internal enum ERalvivelNotificationType
    {
        /// <summary>
        /// Order matters: the values are numbered from 0, so adding an entry before
        /// ServiceLoggedOut renumbers it.
        /// </summary>
        ServiceLoggedIn = 0,
        ServiceLoggedOut,
    }
}
