/*
 * Builds the headers for the two kinds of outgoing request: a JSON registration query and a
 * form-encoded post. Accept and User-Agent entries are added to the client's
 * DefaultRequestHeaders, so they apply to every later request from that client. Content types are
 * set on the passed content object. The callers in this document create a fresh HttpClient per
 * request, so the entries do not pile up.
 */
using System.Net.Http;
using System.Net.Http.Headers;

namespace garviZo
{
    internal static class HttpHelper
    {
        internal static readonly string kServiceContentType = "application/vnd.peldevio.api.product-registration-query+json";
        internal static readonly string kServiceAcceptV1 = "application/vnd.peldevio.product-registration-result+json";
        internal static readonly string kServiceAccept = "application/vnd.peldevio.api.product-registration-result+json";
        internal static readonly string kFormContentType = "application/x-www-form-urlencoded";
        internal static readonly string kFormAccept = "text/html";

        internal static void AppendUserAgentHeaders(HttpClient aClient, string aProduct, string aVersion, string aComment)
        {
            if (!string.IsNullOrWhiteSpace(aProduct) &&
                !string.IsNullOrWhiteSpace(aVersion))
            {
                // The product token is added only when both product and version are non-blank;
                // with either one missing, only the comment, if any, is sent.
                var productHeader = new ProductInfoHeaderValue(aProduct, aVersion);
                aClient.DefaultRequestHeaders.UserAgent.Add(productHeader);
            }

            if (!string.IsNullOrWhiteSpace(aComment))
            {
                // The parentheses make this single-argument form a User-Agent comment; for example
                // a platform of "abc" becomes "(abc)".
                var commentHeader = new ProductInfoHeaderValue(string.Format("({0})", aComment));
                aClient.DefaultRequestHeaders.UserAgent.Add(commentHeader);
            }
        }

        internal static void AppendServiceHeaders(HttpClient aClient, ByteArrayContent aContent)
        {
            // Request.
            // Version 1.
            var acceptHeaderV1 = new MediaTypeWithQualityHeaderValue(kServiceAcceptV1);
            // Two Accept entries are sent with no quality values, so neither is preferred; this
            // one carries a version=1 parameter and the next one has none.
            acceptHeaderV1.Parameters.Add(new NameValueHeaderValue("version", "1"));
            aClient.DefaultRequestHeaders.Accept.Add(acceptHeaderV1);

            // Version 2.
            aClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(kServiceAccept));

            // Content.
            var mediaType = new MediaTypeHeaderValue(kServiceContentType);
            mediaType.Parameters.Add(new NameValueHeaderValue("version", "1"));
            aContent.Headers.ContentType = mediaType;
        }

        internal static void AppendFormHeaders(HttpClient aClient, ByteArrayContent aContent)
        {
            // Request.
            aClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(kFormAccept));

            // Content.
            aContent.Headers.ContentType = new MediaTypeHeaderValue(kFormContentType);
        }
    }
}
