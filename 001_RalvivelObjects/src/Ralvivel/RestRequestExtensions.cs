using System.Linq;

using CyreTro.MediaEndpoint.Support;

namespace Ralvivel
{
    internal static class RestRequestExtensions
    {
        // Normally, we can just json the access token into the request, but we're
        // making a service-generic system, so we need to do it manually.
        public static void RemovePreviousSignature(this IRestRequest request)
        {
            // SingleOrDefault throws if more than one Authorization header is present. The id
            // match is case-sensitive.
            var signatureParam =
                request.Parameters
                       .Where(p => p.Type == EParameterType.Header &&
                                   p.Id == "Authorization")
                       .SingleOrDefault();

            // Having no earlier header is normal on the first signing, and the method then does
            // nothing.
            if (signatureParam != null)
                request.RemoveRequestParameter(signatureParam);
        }
    }
}
