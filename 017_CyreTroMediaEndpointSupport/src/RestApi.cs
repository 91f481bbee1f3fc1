/*
 * Sends REST requests built by RestRequest over a supplied HttpClient and turns the replies into
 * status-only, raw-stream or JSON-deserialized responses. Each of the three public Execute methods
 * goes through ExecuteTaskAsync. That method builds the URL, method, headers and body from the
 * request's typed parameters, links the caller's token with an instance-wide token source, sends
 * the request, logs it, and can map non-success status codes to exceptions. Execute<T> is layered
 * on ExecuteRaw and reads the whole body into a string before deserializing it. Disposing cancels
 * the instance token, disposes the HttpClient, and makes later calls return canceled tasks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using Newtonsoft.Json;
using meldaTo;

namespace CyreTro.MediaEndpoint.Support
{
    /// <summary>
    /// Parameter kind, name and value, with setters that are private to the class. RestRequest
    /// creates one for each added item, and RestApi routes each one by its Type.
    /// </summary>
    class RequestParameter : IRequestParameter
    {
        public RequestParameter(EParameterType type, string id, object value)
        {
            Type = type;
            Id = id;
            Value = value;
        }

        public string Id { get; private set; }
        public object Value { get; private set; }
        public EParameterType Type { get; private set; }
    }

    public sealed class RestApi : IRestApi, IDisposable
    {
        private readonly ILog log;
        private readonly string baseUrl;
        private readonly HttpClient client;
        private readonly string serviceName;
        private readonly JsonSerializer jsonSerializer;
        private readonly IEnumerable<string> obfuscatedParameterNames;
        private readonly CancellationTokenSource cancellationTokenSource;

        /// <summary>
        /// Uses a default mask list of "username", "password" and "token" for request logging.
        /// </summary>
        public RestApi(string baseUrl, ILog log, string serviceName, HttpClient httpClient)
            : this(baseUrl, log, serviceName, new[] {"username", "password", "token"}, httpClient)
        {
        }

        public RestApi(string baseUrl, ILog log, string serviceName, IEnumerable<string> obfuscatedParameterNames, HttpClient httpClient)
        {
            this.log = log;
            this.baseUrl = baseUrl;

            client = httpClient;

            this.serviceName = serviceName;

            this.obfuscatedParameterNames = obfuscatedParameterNames == null ? new string[0] : obfuscatedParameterNames.Select(p => p?.ToLowerInvariant()).ToArray();

            this.cancellationTokenSource = new CancellationTokenSource();
            // HttpClient throws if BaseAddress or Timeout is set after it has started sending, so
            // the client passed in must not have been used yet. It is also disposed together with
            // this object.
            this.client.BaseAddress = new Uri(this.baseUrl);
            // Every request times out after 20 seconds unless it is canceled earlier.
            this.client.Timeout = TimeSpan.FromMilliseconds(kDefaultRequestTimeoutMs);

            jsonSerializer = new JsonSerializer();
            // JSON nulls are not assigned to members during deserialization, so those members keep
            // their default or constructor values.
            jsonSerializer.NullValueHandling = NullValueHandling.Ignore;
            // Serializer errors are passed to OnJsonSerializerError, which only logs them and does
            // not mark them handled, so the exception still propagates.
            jsonSerializer.Error += OnJsonSerializerError;
        }

        public bool LoggingEnabled { get; set; }

        public void Log(string aMessage)
        {
            log.Write("{0}\n", aMessage);
        }

        /// <summary>
        /// NotOnCanceled means that if the send task is canceled, the returned task is canceled too
        /// and the mapping below does not run.
        /// </summary>
        public Task<IRestResponse> Execute(IRestRequest request, CancellationToken cancellationToken, bool checkResponseStatus = true)
        {
            // The HTTP response is disposed right away; only the status code and reason are kept.
            // A failed request faults with its own error (e.g. RestAuthenticationError).
            return ExecuteTaskAsync(request, cancellationToken, checkResponseStatus).ContinueWith(task =>
            {
                // Unwraps the AggregateException so the caller sees the original exception type.
                if (task.IsFaulted)
                {
                    throw task.Exception.InnerException;
                }
                using (var response = task.Result)
                {
                    return (IRestResponse)new RestResponse(response.StatusCode, response.ReasonPhrase);
                }
            },
            cancellationToken,
            TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnCanceled,
            TaskScheduler.Default);
        }

        /// <summary>
        /// The HttpResponseMessage is not disposed here; its content stream is handed to the caller
        /// inside RawRestResponse, so the caller owns Body and must dispose it. The async
        /// continuation yields a Task of a Task, which Unwrap flattens.
        /// </summary>
        public Task<IRawRestResponse> ExecuteRaw(IRestRequest request, CancellationToken cancellationToken, bool checkResponseStatus = true)
        {
            return ExecuteTaskAsync(request, cancellationToken, checkResponseStatus)
                    .ContinueWith(async t =>
                    {
                        if(t.IsFaulted)
                        {
                            // Unlike Execute, this rethrows the whole AggregateException, so the
                            // caller's exception is nested one level deeper.
                            throw t.Exception;
                        }

                        var response = t.Result;
                        // ExecuteTaskAsync yields null when the send task ended canceled but its
                        // continuation still ran, so that case surfaces here as a plain Exception.
                        if(response == null || response.Content == null)
                        {
                            Log(string.Format("{0} : RestApi returned response but the content was null.", this.serviceName));

                            response?.Dispose();

                            throw new Exception("RestApi response or response content was null: " + request.Url);
                        }

                        var responseStream = await response.Content.ReadAsStreamAsync();
                        return (IRawRestResponse)new RawRestResponse(response.StatusCode, response.ReasonPhrase, responseStream);
                    }, 
                    cancellationToken, 
                    TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnCanceled,
                    TaskScheduler.Default)
                    .Unwrap();
        }

        /// <summary>
        /// Reads the body stream to the end, so the full reply is held in memory as a string. That
        /// one string is used both for the optional log line and for deserialization.
        /// </summary>
        public Task<IRestResponse<T>> Execute<T>(IRestRequest request, CancellationToken cancellationToken, bool checkResponseStatus = true)
        {
            return ExecuteRaw(request, cancellationToken, checkResponseStatus).ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    throw t.Exception;
                }

                var response = t.Result;

                try
                {
                    // Disposing the body here closes the stream that ExecuteRaw handed over.
                    using (var responseStream = response.Body)
                    {
                        using (var reader = new StreamReader(responseStream))
                        {
                            var content = reader.ReadToEnd();

                            if (this.LoggingEnabled)
                            {
                                this.Log(
                                    string.Format(
                                        "{0} : {1} [{2}] response:\n{3}\n–",
                                        this.serviceName,
                                        request.Url,
                                        response.StatusCode,
                                        content));
                            }

                            using (var stringReader = new StringReader(content))
                            using (var jsonReader = new JsonTextReader(stringReader))
                            {
                                var data = this.jsonSerializer.Deserialize<T>(jsonReader);
                                return (IRestResponse<T>)new RestResponse<T>(response.StatusCode, response.ReasonPhrase, data);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Read and parse failures are logged whatever LoggingEnabled says, and then
                    // rethrown unchanged.
                    this.Log(string.Format("{0} : RestApi failed to read and/or deserialse the response. {1}", this.serviceName, e));
                    throw;
                }
            },
            cancellationToken,
            TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnCanceled,
            TaskScheduler.Default);
        }

        /// <summary>
        /// Once disposed, it returns a canceled task without touching the disposed HttpClient.
        /// Otherwise it builds the full URL (segments and query string), then the method, then the
        /// headers, then the body.
        /// </summary>
        private Task<HttpResponseMessage> ExecuteTaskAsync(IRestRequest request, CancellationToken cancellationToken, bool checkResponseStatus)
        {
            if (this.disposed)
            {
                return Task.FromCanceled<HttpResponseMessage>(cancellationToken);
            }

            var fullUrl = RestApi.BuildUrl(request);
            var httpRequest = this.GetHttpRequestMessage(request, fullUrl);

            this.AddHeaders(httpRequest, request.Parameters);
            httpRequest.Content = this.GetContentFromParameters(request);

            // The linked source lets either the caller's token or Dispose cancel the send. It is
            // disposed in the continuation once the send has finished.
            var requestCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(this.cancellationTokenSource.Token, cancellationToken);

            return this.client
                .SendAsync(httpRequest, requestCancellationTokenSource.Token)
                .ContinueWith(t =>
                {
                    requestCancellationTokenSource.Dispose();
                    // A canceled send is reported as a null result, and logged only when
                    // LoggingEnabled is set, rather than as a canceled task.
                    if (t.IsCanceled)
                    {
                        if (this.LoggingEnabled)
                        {
                            this.Log(string.Format("{0} : RestApi request was canceled: {1}\n", this.serviceName, this.FormatRequest(request)));
                        }
                        return null;
                    }

                    if (t.IsFaulted)
                    {
                        // GetBaseException strips the AggregateException wrapping, so callers see,
                        // for example, HttpRequestException directly. Faults are always logged,
                        // with masked parameter values through FormatRequest.
                        var exception = t.Exception.GetBaseException();
                        this.Log(string.Format("{0} : RestApi exception: {1}\n{2}\n", this.serviceName, this.FormatRequest(request), exception));
                        throw exception;
                    }

                    var response = t.Result;
                    this.LogResponse(response);

                    // When this is false, error statuses such as 404 pass through as ordinary
                    // responses.
                    if(checkResponseStatus)
                    {
                        this.CheckResponseStatusCode(response);
                    }

                    return response;
                },
                requestCancellationTokenSource.Token,
                TaskContinuationOptions.ExecuteSynchronously,
                TaskScheduler.Default);
        }

        private void LogResponse(HttpResponseMessage response)
        {
            if (this.LoggingEnabled)
            {
                // The log line shows -1 when the content length is unknown.
                var length = response.Content.Headers.ContentLength ?? -1;
                var uri = response.Content.Headers.ContentLocation?.AbsolutePath ?? "unknown";
                this.Log(string.Format("Response from {0} : {1}, {2}, {3}", uri, response.StatusCode, length, response));
            }
        }

        /// <summary>
        /// Only 200, 201, 204 and 304 pass. 401, 404 and 412 map to their own exceptions, and the
        /// 412 one carries the status and reason. Every other code becomes RestError, including
        /// other 2xx codes such as 202.
        /// </summary>
        private void CheckResponseStatusCode(HttpResponseMessage response)
        {
            switch (response.StatusCode)
            {
                case HttpStatusCode.OK:
                case HttpStatusCode.Created:
                case HttpStatusCode.NoContent:
                case HttpStatusCode.NotModified:
                    break;

                case HttpStatusCode.Unauthorized:
                    throw new RestAuthenticationError();
                
                case HttpStatusCode.NotFound:
                    throw new NotFoundError();

                case HttpStatusCode.PreconditionFailed:
                    throw new RestConcurrencyViolationError(new RestResponse(response.StatusCode, response.ReasonPhrase));

                default:
                    var message = string.Format("Error retrieving response.  Status code {0}", response.StatusCode);
                    throw new RestError(message, null);
            }
        }

        /// <summary>
        /// Form parameters take precedence: if any RequestBody parameter exists, all of them are
        /// form-encoded and any JSON parameters are ignored. Otherwise only the first
        /// RequestBodyJson value is serialized. With neither kind the request has no body, as for a
        /// GET.
        /// </summary>
        internal HttpContent GetContentFromParameters(IRestRequest request)
        {
            var formParameters = request.Parameters.Where(p => p.Type == EParameterType.RequestBody);
            var jsonParameters = request.Parameters.Where(p => p.Type == EParameterType.RequestBodyJson);

            if (formParameters.Any())
            {
                // Values are converted with ToString, so an int 5 is sent as "5".
                var parameters = from p in formParameters select new KeyValuePair<string, string>(p.Id, p.Value.ToString());
                return new FormUrlEncodedContent(parameters);
            }
            else if (jsonParameters.Any())
            {
                // Uses JsonConvert's default settings, so unlike the instance serializer it writes
                // null members.
                var data = JsonConvert.SerializeObject(jsonParameters.First().Value);
                return new StringContent(data, Encoding.UTF8, "application/json");
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Used for the log lines in this class, e.g. "svc request ~ POST /token
        /// [grant_type=refresh_token,password=********]".
        /// </summary>
        private string FormatRequest(IRestRequest request)
        {
            return string.Format("{0} request ~ {1} {2} [{3}]", this.serviceName, request.Method, request.Url, string.Join(",", request.Parameters.Select(p => this.FormatParameter(p))));
        }

        private string FormatParameter(IRequestParameter parameter)
        {
            return parameter == null ? "NULL" : string.Format("{0}={1}", parameter.Id, this.ObfuscateParameterValue(parameter));
        }

        private string ObfuscateParameterValue(IRequestParameter aParameter)
        {
            // Matching is done on the lowercased name, so "Password" and "PASSWORD" are both
            // masked. Values of all other parameters are printed as they are, and null values
            // print as "NULL".
            if (aParameter != null && aParameter.Id != null && this.obfuscatedParameterNames.Contains(aParameter.Id.ToLowerInvariant()))
            {
                return "********";
            }

            return (aParameter != null && aParameter.Value != null) ? aParameter.Value.ToString() : "NULL";
        }

        private void AddHeaders(HttpRequestMessage request, IEnumerable<IRequestParameter> parameters)
        {
            var header = parameters.Where(v => v.Type == EParameterType.Header);

            if (header.Any())
            {
                foreach(var h in header)
                {
                    // AddHeader always stores the value as IEnumerable<object>, so this cast
                    // yields a sequence, and each element's ToString becomes one value of the
                    // header.
                    var values = 
                        (h.Value as IEnumerable<object>)
                        .Select(v => v.ToString());

                    // HttpRequestHeaders.Add throws for content headers such as Content-Type, so
                    // those cannot be set through header parameters.
                    request.Headers.Add(h.Id, values);
                }
            }
        }

        /// <summary>
        /// Maps EMethod to HttpMethod, building PATCH from its name. Any other value throws
        /// InvalidOperationException.
        /// </summary>
        private HttpRequestMessage GetHttpRequestMessage(IRestRequest request, string resource)
        {
            switch (request.Method)
            {
                case EMethod.GET:
                    return new HttpRequestMessage(HttpMethod.Get, resource);
                case EMethod.POST:
                    return new HttpRequestMessage(HttpMethod.Post, resource);
                case EMethod.DELETE:
                    return new HttpRequestMessage(HttpMethod.Delete, resource);
                case EMethod.PUT:
                    return new HttpRequestMessage(HttpMethod.Put, resource);
                case EMethod.PATCH:
                    return new HttpRequestMessage(new HttpMethod("PATCH"), resource);
            }

            throw new InvalidOperationException("Attempting to perform request with invalid method.");
        }

        /// <summary>
        /// Puts each UrlSegment value into its "{id}" placeholder, then appends the query string.
        /// For example, Url "items/{id}" with segment id=7 and query q="a b" gives
        /// "items/7?q=a%20b". Any brace left over throws, including a literal brace in the URL or
        /// in a segment value.
        /// </summary>
        public static string BuildUrl(IRestRequest request)
        {
            var segments = request.Parameters.Where(v => v.Type == EParameterType.UrlSegment);
            var fullUrl = request.Url;

            foreach (var u in segments)
            {
                var replacement = "{" + u.Id + "}";
                // Segment values are inserted without escaping, unlike query values.
                fullUrl = fullUrl.Replace(replacement, u.Value.ToString());
            }

            if (fullUrl.Contains("{") || fullUrl.Contains("}"))
            {
                throw new InvalidOperationException("Failed to fill out all url segment parameters. Perhaps they weren't all provided?");
            }

            var queryString = GenerateQueryStringFromParams(request.Parameters);

            var combinedUri = string.IsNullOrEmpty(queryString)
                ? fullUrl
                : string.Format("{0}?{1}", fullUrl, queryString);

            return combinedUri;
        }

        /// <summary>
        /// Values are escaped with Uri.EscapeDataString but names are not. The pairs follow
        /// parameter order, and a list value gives repeated pairs, e.g. "id=1&amp;id=2".
        /// </summary>
        internal static string GenerateQueryStringFromParams(IEnumerable<IRequestParameter> parameters)
        {
            var queryParams = parameters.Where(v => v.Type == EParameterType.QueryString);
            List<string> queryFragments = new List<string>();

            foreach (var param in queryParams)
            {
                queryFragments.Add(param.Id + "=" + Uri.EscapeDataString(param.Value.ToString()));
            }

            return string.Join("&", queryFragments);
        }

        /// <summary>
        /// Only writes a log line; it does not mark the error as handled.
        /// </summary>
        private void OnJsonSerializerError(object sender, Newtonsoft.Json.Serialization.ErrorEventArgs e)
        {
            if(this.LoggingEnabled)
            {
                this.log.Write("JSON (de)serialisation error: {0}", e);
            }
        }

        private bool disposed = false;

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Set first so that ExecuteTaskAsync returns canceled tasks from this point on.
                this.disposed = true;
                this.jsonSerializer.Error -= this.OnJsonSerializerError;
                this.cancellationTokenSource.Cancel();
                this.cancellationTokenSource.Dispose();
                this.client.CancelPendingRequests();
                this.client.Dispose();
            }
        }

        private const int kDefaultRequestTimeoutMs = 20000;
    }
}
