using System;

namespace StreamingService
{
    /// <summary>
    /// A streaming service together with the right to dispose it, as its factory hands it out.
    /// </summary>
    public interface IOwnedStreamingService : IStreamingService, IDisposable
    {
    }
}
