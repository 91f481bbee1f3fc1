/*
 * Update status values: idle, updating, shut down and error.
 */
namespace Kazoo.Core
{
    public enum UpdateStatus
    {
        Idle,
        Updating,
        Shutdown,
        Error
    }
}
