using System.Collections.Generic;

namespace CyreTro.Os.App
{
    /// <summary>
    /// What a device's OAuth service holds: for each streaming service it knows, its tokens.
    /// UpdateId rises with every change, so an older status can be told from a newer one.
    /// </summary>
    public interface IServiceStatus
    {
        uint UpdateId { get; }
        IEnumerable<IOAuthServiceStatus> Services { get; }
    }

    /// <summary>
    /// One streaming service in an IServiceStatus.
    /// </summary>
    public interface IOAuthServiceStatus
    {
        string Id { get; }
        bool Visible { get; }
        IEnumerable<IOAuthTokenStatus> Tokens { get; }
    }

    /// <summary>
    /// One token a device holds for a streaming service.
    /// </summary>
    public interface IOAuthTokenStatus
    {
        string Id { get; }
        bool IsLongLived { get; }
    }
}
