namespace CyreTro.Xen
{
    /// <summary>
    /// IHttpUtility over .NET.
    /// </summary>
    public class HttpUtility : IHttpUtility
    {
    }
}
