namespace CyreTro.Os
{
    /// <summary>
    /// The streaming media a group forwards as a stream master (ITopology4Group.Sender). No caller
    /// reads a member of it yet.
    /// </summary>
    public interface ITopologySender
    {
    }
}
