namespace CyreTro.Xen
{
    /// <summary>
    /// The platform's web helpers, handed to the updater with the other platform services. No
    /// file in the build calls a member of it yet; members come with the code that calls them.
    /// </summary>
    public interface IHttpUtility
    {
    }
}
