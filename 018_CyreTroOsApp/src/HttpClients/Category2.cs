namespace CyreTro.Os.App.HttpClients
{
    /// <summary>
    /// The kind of device in a cloud devices path; Ds is a streamer ("ds").
    /// </summary>
    public enum Category2
    {
        Ds
    }
}
