/*
 * Immutable result of starting a device-authorization login, with all values fixed in the
 * constructor: the device code to poll with, the code the user enters, the verification links, the
 * lifetime and the suggested poll interval.
 */
using CyreTro.MediaEndpoint.Support;

namespace CyreTro.Tidal
{
    public class TidalLimitedInputFlowResponse : ILimitedInputFlowResponse
    {
        public TidalLimitedInputFlowResponse(string deviceCode, string userAuthCode, string verificationUrl, string verificationUrlWithAutoComplete, uint expiresIn, uint suggestedPollFrequency)
        {
            DeviceCode = deviceCode;
            UserAuthCode = userAuthCode;
            VerificationUrl = "https://" + verificationUrlWithAutoComplete;
            VerificationUrlWithAutoComplete = verificationUrlWithAutoComplete;
            ExpiresIn = expiresIn;
            SuggestedPollFrequency = suggestedPollFrequency;
        }

        public string DeviceCode { get; }
        public string UserAuthCode { get; }
        public string VerificationUrl { get; }
        public string VerificationUrlWithAutoComplete { get; }
        /// <summary>
        /// ExpiresIn and SuggestedPollFrequency take the response's expiresIn and interval values
        /// unchanged.
        /// </summary>
        public uint ExpiresIn { get; }
        public uint SuggestedPollFrequency { get; }
    }
}
