/*
 * Holds a session id and a user id, both as strings.
 */
namespace CyreTro.Qobuz
{
    public class Session
    {
        public string SessionId { get; set; }
        public string UserId { get; set; }
    }
}
