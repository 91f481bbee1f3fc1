using System;

namespace Kazoo.Core.Controllers
{
    /// <summary>
    /// A session controller that owns its session and frees it when disposed.
    /// </summary>
    public interface IDisposableSessionController : ISessionController, IDisposable
    {
    }
}
