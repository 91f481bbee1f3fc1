/*
 * Fluent builder that collects a URL, an HTTP method and a list of typed parameters for RestApi to
 * turn into an HttpRequestMessage. Because the constructor is internal, instances come from the
 * static Get, Post, Put, Delete and Patch factories. Each Add method checks its input, appends a
 * RequestParameter and returns the same object for chaining. Body parameters are refused on GET
 * and DELETE.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace CyreTro.MediaEndpoint.Support
{
    public class RestRequest : IRestRequest, IRestRequestBuilder
    {
        private List<IRequestParameter> parameters;

        internal RestRequest(EMethod method)
        {
            this.Method = method;
            this.parameters = new List<IRequestParameter>();
        }

        public string Url { get; private set; }
        public EMethod Method { get; private set; }
        /// <summary>
        /// Exposes the live list. Parameters keep the order they were added in, which sets the
        /// order of query pairs and form fields.
        /// </summary>
        public IEnumerable<IRequestParameter> Parameters { get { return this.parameters; } }

        public IRestRequest WithUrl(string url)
        {
            this.Url = url;
            return this;
        }

        public IRestRequest AddUrlSegment(string id, object value)
        {
            EnsureArguements(id, value);
            this.parameters.Add(new RequestParameter(EParameterType.UrlSegment, id, value));
            return this;
        }

        public IRestRequest AddQueryString(string id, object value)
        {
            this.EnsureArguements(id, value);

            // Arrays and lists are expanded into one parameter per element with the same id, so
            // id=[1,2] gives two QueryString entries. Other values, including strings, are added
            // as a single parameter.
            if (value is Array || value is IList)
            {
                var enumerable = value as IEnumerable;
                foreach (var v in enumerable)
                {
                    this.parameters.Add(new RequestParameter(EParameterType.QueryString, id, v));
                }
            }
            else
            {
                this.parameters.Add(new RequestParameter(EParameterType.QueryString, id, value));
            }

            return this;
        }

        public IRestRequest AddToRequestBody(string id, object value)
        {
            this.EnsureArguements(id, value);

            if (this.Method == EMethod.GET || this.Method == EMethod.DELETE)
            {
                throw new InvalidOperationException("Request of type: " + this.Method.ToString() + " doesn't support request body parameters");
            }

            this.parameters.Add(new RequestParameter(EParameterType.RequestBody, id, value));
            return this;
        }

        /// <summary>
        /// Stored with an empty id. RestApi sends only the first such value, and only when there
        /// are no form body parameters.
        /// </summary>
        public IRestRequest AddToRequestBodyJson(object value)
        {
            if (value == null)
            {
                throw new ArgumentException("Value of paramater can't be null");
            }

            if (this.Method == EMethod.GET || this.Method == EMethod.DELETE)
            {
                throw new InvalidOperationException("Request of type: " + this.Method.ToString() + " doesn't support request body parameters");
            }

            this.parameters.Add(new RequestParameter(EParameterType.RequestBodyJson, string.Empty, value));
            return this;
        }

        /// <summary>
        /// RequestParameter does not override Equals, so this removes only the very instance taken
        /// from Parameters.
        /// </summary>
        public IRestRequest RemoveRequestParameter(IRequestParameter parameter)
        {
            this.parameters.Remove(parameter);
            return this;
        }

        /// <summary>
        /// A single value is wrapped in an array so that every header has the
        /// IEnumerable&lt;object&gt; shape RestApi expects.
        /// </summary>
        public IRestRequest AddHeader(string header, object value)
        {
           return this.AddHeader(header, new[] { value });
        }

        public IRestRequest AddHeader(string header, IEnumerable<object> value)
        {
            this.EnsureArguements(header, value);

            // Checked here so that a null element cannot fail later inside RestApi's ToString
            // call.
            if (value.Any(v => v == null))
            {
                throw new ArgumentException("Header value contents a 'null' value.");
            }

            this.parameters.Add(new RequestParameter(EParameterType.Header, header, value));
            return this;
        }

        /// <summary>
        /// Only a null value, or a null or empty id, fails here; empty-string values are accepted.
        /// </summary>
        private void EnsureArguements(string id, object value)
        {
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentException("Parameter can't have null or empty id value.");
            }

            if (value == null)
            {
                throw new ArgumentException("Value of paramater can't be null");
            }
        }

        public static IRestRequest Get()
        {
            return new RestRequest(EMethod.GET);
        }

        public static IRestRequest Post()
        {
            return new RestRequest(EMethod.POST);
        }

        public static IRestRequest Put()
        {
            return new RestRequest(EMethod.PUT);
        }

        public static IRestRequest Delete()
        {
            return new RestRequest(EMethod.DELETE);
        }

        public static IRestRequest Patch()
        {
            return new RestRequest(EMethod.PATCH);
        }
    }
}
