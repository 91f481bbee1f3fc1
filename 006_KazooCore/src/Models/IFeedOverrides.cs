/*
 * Versioned set of service settings. It gives endpoints for auto update, ticketing, newsfeed,
 * device submission, registration and the cloud APIs, plus a cloud client id and redirect URL, a
 * home page, and a flag on ticket submissions.
 */
namespace Kazoo.Core.Models
{
    public interface IFeedOverrides
    {
        int Version { get; }
        string AutoUpdateEndpoint { get; }
        string TicketingEndpoint { get; }
        bool TicketingAllowAnySubmissions { get; }
        string NewsfeedEndpoint { get; }
        string DeviceSubmissionEndpoint { get; }
        string RegistrationServiceEndpoint { get; }
        string RegistrationServiceRegisterEndpoint { get; }
        string CloudAuthenticationEndpoint { get; }
        string CloudAuthenticationRedirectUrl { get; }
        string CloudAssociationsEndpoint { get; }
        string CloudUserInfoEndpoint { get; }
        string CloudClientId { get; }
        string PeldevioLabsHomePage { get; }
        string CloudApiEndpointBase { get; }
    }
}
