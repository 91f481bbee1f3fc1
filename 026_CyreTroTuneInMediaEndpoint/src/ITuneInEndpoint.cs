using System.Threading.Tasks;

namespace CyreTro.TuneIn.MediaEndpoint
{
    /// <summary>
    /// The TuneIn endpoint's account: presets belong to Username, and changing them needs the
    /// password, which the app asks for, verifies and then sets here.
    /// </summary>
    public interface ITuneInEndpoint
    {
        bool IsAuthenticated { get; }
        string Username { get; set; }
        string Password { set; }

        /// <summary>
        /// Checks aPassword for Username against the service without setting it.
        /// </summary>
        Task<bool> Verify(string aPassword);
    }
}
