using System;
using System.Threading.Tasks;
using CyreTro.MediaEndpoint.Support;

namespace StreamingService
{
    /// <summary>
    /// Added this so we can fix our construction parameters.
    /// 
    /// Do not remove the abstract nature of this class.
    /// </summary>
    public abstract class StreamingServiceConstructionParams2
    {
        readonly string serviceId;
        readonly IStreamingServiceStatusLocalisation statusLocalisation;

        public StreamingServiceConstructionParams2(string serviceId, IStreamingServiceStatusLocalisation statusLocalisation)
        {
            this.serviceId = serviceId;
            this.statusLocalisation = statusLocalisation;
        }

        public string ServiceId => serviceId;
        public IStreamingServiceStatusLocalisation StatusLocalisation => statusLocalisation;
        public Func<string, Task> OnSuccessfulLogin { get; set; } = kDefaultOnLoginAction;
        public Func<string, Task> OnSuccessfulLogout { get; set; } = kDefaultOnLogoutAction;

        private static readonly Func<string, Task> kDefaultOnLoginAction = _ => Task.CompletedTask;
        private static readonly Func<string, Task> kDefaultOnLogoutAction = _ => Task.CompletedTask;
    }

    /// <summary>
    /// The parameters needed to construct an streaming service that is backed by
    /// a username password and exposes a credentials server.
    /// 
    /// Credentials data can be obfuscated at the widget level with DSCredentialDataObfuscator.
    /// 
    /// We had to add CredentialsVerifierFactory because we couldn't guarantee that the subscription had
    /// been finalised before we asked Firmware what features it supported. This allows us
    /// to delay the construction of the verifier.
    /// </summary>
    public class UsernamePasswordBackedStreamingServiceConstructionParams : StreamingServiceConstructionParams2
    {
        public UsernamePasswordBackedStreamingServiceConstructionParams(string serviceId, IStreamingServiceStatusLocalisation statusLocalisation)
            : base(serviceId, statusLocalisation)
        {

        }

        public UsernamePasswordBackedEndpointFactory EndpointFactory { get; set; }
        /// <summary>
        /// Stays null unless set; the username/password service calls it while it is being
        /// constructed, so it must be set first.
        /// </summary>
        public Func<ICredentialsVerifier> CredentialsVerifierFactory { get; set; } = null;

        /// <summary>
        /// Applied to credential data; by default it returns the string unchanged.
        /// </summary>
        public Func<string, string> DSCredentialDataObfuscator { get; set; } = kDefaultCredentialDataObfuscator;

        static readonly Func<string, string> kDefaultCredentialDataObfuscator = (s) => s;
    }

    /// <summary>
    /// The parameters needed to construct an streaming service that is backed by
    /// an OAuth token.
    /// </summary>
    public class OAuthBackedStreamingServiceConstructionParams : StreamingServiceConstructionParams2
    {
        public OAuthBackedStreamingServiceConstructionParams(string serviceId, IStreamingServiceStatusLocalisation statusLocalisation)
            : base(serviceId, statusLocalisation)
        {
        }
        public OAuthBackedEndpointFactory EndpointFactory { get; set; }
    }
}
