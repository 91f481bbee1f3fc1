namespace CyreTro.LorvoNor.MediaEndpoint
{
    /// <summary>
    /// The texts the host app supplies for a session's locale. LorvoNor shows the service's own
    /// category and channel names, so it asks for none.
    /// </summary>
    public interface ILocalisation
    {
    }
}
