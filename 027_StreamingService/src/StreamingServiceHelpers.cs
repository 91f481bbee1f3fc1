/*
 * Maps service ids to display names and supported firmware strings, builds logo URIs, and lists
 * the services that authenticate with OAuth. The Qobuz and Deezer entries read the constants from
 * their own classes, while the other services use inline literals.
 */
using System;
using System.Collections.Generic;
using CyreTro.Os.App;


namespace StreamingService
{
    public static class StreamingServiceHelpers
    {
        public static string GetServiceNameFromId(string serviceId)
        {
            // Matching is exact and case-sensitive; an unknown id, or null, falls to default and
            // throws.
            switch (serviceId)
            {
                case "lorvonor.com":
                    return "LorvoNor";
                case StreamingServiceQobuz.kServiceId:
                    return StreamingServiceQobuz.kServiceName;
                case "tidalhifi.com":
                    return "TIDAL";
                case "tunein.com":
                    return "TuneIn";
                case StreamingServiceDeezer.kServiceId:
                    return StreamingServiceDeezer.kServiceName;
                case "ralvivel.radio":
                    return "ralvivel Radio";
                default:
                    throw new Exception("No name could be found for the given serviceId: " + serviceId);
            }
        }

        public static string GetSupportedFirmwareForServiceId(string serviceId)
        {
            // Covers the same six ids as GetServiceNameFromId, so an id added to one switch needs
            // adding to the other.
            switch (serviceId)
            {
                case "lorvonor.com":
                    return "Davaar 58";
                case StreamingServiceQobuz.kServiceId:
                    return StreamingServiceQobuz.kSupportedFirmware;
                case "tidalhifi.com":
                    return "Davaar 80";
                case "tunein.com":
                    return "Davaar 33";
                case StreamingServiceDeezer.kServiceId:
                    return StreamingServiceDeezer.kSupportedFirmware;
                case "ralvivel.radio":
                    return "Davaar 87";
                default:
                    throw new Exception("The given ServiceId " + serviceId + " is unknown and therefore supported firmware can't be deduced");
            }
        }
        
        /// <summary>
        /// Appends a type query to the id before conversion, so "qobuz.com" is passed on as
        /// "qobuz.com?type=header"; the hint variant differs only in the query value.
        /// </summary>
        public static string GetLogoForServiceId(string serviceId) => SpecialUri.MakeSpecialUri(serviceId + "?type=header");
        public static string GetHintLogoForServiceId(string serviceId) => SpecialUri.MakeSpecialUri(serviceId + "?type=hint");


        /// <summary>
        /// A set of services that use OAuth to authenticate requests.
        /// </summary>
        public static readonly HashSet<string> kServicesSupportingOAuth = new HashSet<string>
        {
            "tidalhifi.com"
        };
    }
}
