namespace CyreTro.Os.App
{
    /// <summary>
    /// What every media endpoint has had from the first version: its id and its name.
    /// </summary>
    public interface IProxyMediaEndpointV1
    {
        string Id { get; }
        string Name { get; }
    }
}
