/*
 * Fetches a request through an injected HTTP client and turns the returned bytes into a T with an
 * XmlSerializer built once per instance. Subclasses build the request text, call DoQuery from
 * their constructors and map the typed result onto their own watchable state.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Xml.Serialization;
using meldaTo;
using CyreTro.Os.App;

namespace Peldevio.Kazoo.Info
{
    public abstract class BaseQuery<T>
    {
        protected const HttpStatusCode kTooManyRequests = HttpStatusCode.TooManyRequests;
        protected readonly ILog iLog;
        private readonly IMockableHttpClient iHttpClient;
        private readonly XmlSerializer iSerializer = new XmlSerializer(typeof(T));
        protected readonly CancellationTokenSource iTokenSource = new CancellationTokenSource();

        protected BaseQuery(ILog aLog, IMockableHttpClient aHttpClient) 
        {
            iLog = aLog;
            iHttpClient = aHttpClient;
        }

        protected void DoQuery(IWatchableThread aThread, CancellationToken aToken, string aRequest, System.Action<T> aCallback)
        {
            // The callback is handed default(T) both when no bytes arrive and when deserialization
            // throws. For the response classes here that is null, so callers see one null case for
            // any failure.
            iHttpClient.Read(aRequest, aToken, (bytes) =>
            {
                T result = default(T);

                if (bytes == null)
                {
                    iLog.Write("Sending of request failed\n");
                }
                else
                {
                    using (var ms = new MemoryStream(bytes))
                    {
                        try
                        {
                            result = (T)iSerializer.Deserialize(ms);
                        }
                        catch (Exception e)
                        {
                            iLog.Write("Failed to deserialize Last.FM response", e);
                        }
                    }
                }
                aCallback.Invoke(result);
            });
        }
    }
}
