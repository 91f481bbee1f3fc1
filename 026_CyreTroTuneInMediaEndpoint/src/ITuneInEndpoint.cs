using CyreTro.MediaEndpoint.Support;

namespace CyreTro.TuneIn.MediaEndpoint
{
    /// <summary>
    /// The TuneIn endpoint's account: presets belong to Username, and changing them needs the
    /// password, which the app asks for, verifies and then sets here.
    /// </summary>
    public interface ITuneInEndpoint : IFavouritingRequiresAuthenticationEndpoint
    {
    }
}
