namespace CyreTro.Os.App.HttpClients
{
    /// <summary>
    /// Names a setting that a registered IHttpClientConfigurator gives the clients it configures.
    /// </summary>
    public enum Configurators
    {
        NoCache,
        NoRedirect
    }
}
