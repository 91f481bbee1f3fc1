/*
 * Describes an HTTP request as a URL, a method and a list of typed parameters. Each builder method
 * returns IRestRequest, so calls can be chained, and RemoveRequestParameter takes a parameter out
 * of Parameters again.
 */
using System.Collections.Generic;

namespace CyreTro.MediaEndpoint.Support
{
    /// <summary>
    /// The five HTTP verbs a request may use.
    /// </summary>
    public enum EMethod
    {
        GET,
        POST,
        PUT,
        DELETE,
        PATCH
    }

    public interface IRequestParameter
    {
        string Id { get; }
        object Value { get; }
        EParameterType Type { get; }
    }

    public interface IRestRequestBuilder
    {
        IRestRequest WithUrl(string url);
        IRestRequest AddUrlSegment(string id, object value);
        IRestRequest AddQueryString(string key, object value);
        IRestRequest AddToRequestBody(string key, object value);
        IRestRequest AddToRequestBodyJson(object value);
        IRestRequest AddHeader(string header, object value);
        /// <summary>
        /// Overload for a header that carries several values.
        /// </summary>
        IRestRequest AddHeader(string header, IEnumerable<object> values);
        IRestRequest RemoveRequestParameter(IRequestParameter parameter);
    }

    public interface IRestRequest : IRestRequestBuilder
    {
        string Url { get; }
        EMethod Method { get; }
        IEnumerable<IRequestParameter> Parameters { get; }
        
    }
}
