namespace CyreTro.Os.App
{
    /// <summary>
    /// The kind of sign-in a streaming service's credentials use.
    /// </summary>
    public enum ECredentialsType
    {
        eNone,
        eUsernamePassword,
        eOAuth
    }
}
