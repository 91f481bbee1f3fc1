/*
 * Lists the login methods a streaming service can prefer, including none.
 */
namespace StreamingService
{
    public enum EPreferredLoginMethod
    {
        None,
        OAuth,
        UsernamePassword
    }
}
