// Stand-in web services: the host that serves every IWebService of this assembly on loopback.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace WebServices
{
    /// <summary>
    /// Serves the stand-in web services on 127.0.0.1. Each service answers under BaseUri + its prefix + "/".
    /// Tests start it in-process on a free port (port 0).
    /// </summary>
    public sealed class WebServicesHost : IAsyncDisposable, IDisposable
    {
        private readonly WebApplication iApp;
        private readonly Dictionary<Type, IWebService> iServices;

        private WebServicesHost(WebApplication aApp, Dictionary<Type, IWebService> aServices)
        {
            iApp = aApp;
            iServices = aServices;
            var address = iApp.Services.GetRequiredService<Microsoft.AspNetCore.Hosting.Server.IServer>()
                .Features.Get<IServerAddressesFeature>().Addresses.First();
            BaseUri = new Uri(address.TrimEnd('/') + "/");
        }

        /// <summary>http://127.0.0.1:port/</summary>
        public Uri BaseUri { get; }

        /// <summary>The address a service answers at: BaseUri + prefix + "/".</summary>
        public Uri UriOf(string aPrefix)
        {
            return new Uri(BaseUri, aPrefix + "/");
        }

        /// <summary>The running instance of a service, for a test to look at or change its state.</summary>
        public T Service<T>() where T : IWebService
        {
            return (T)iServices[typeof(T)];
        }

        /// <summary>Starts every service on 127.0.0.1 at the port given (0: a free one).</summary>
        public static WebServicesHost Start(int aPort = 0, string aDataFolder = null)
        {
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseKestrel(o => o.Listen(IPAddress.Loopback, aPort));
            var app = builder.Build();
            app.UseWebSockets();
            var data = new WebServicesData(aDataFolder);
            var services = new Dictionary<Type, IWebService>();
            foreach (var type in typeof(WebServicesHost).Assembly.GetTypes()
                .Where(t => typeof(IWebService).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface))
            {
                var service = type.GetConstructor(new[] { typeof(WebServicesData) }) != null
                    ? (IWebService)Activator.CreateInstance(type, data)
                    : (IWebService)Activator.CreateInstance(type);
                service.Map(app.MapGroup("/" + service.Prefix));
                services.Add(type, service);
            }
            app.StartAsync().GetAwaiter().GetResult();
            return new WebServicesHost(app, services);
        }

        public void Dispose()
        {
            DisposeAsync().AsTask().GetAwaiter().GetResult();
        }

        public async ValueTask DisposeAsync()
        {
            await iApp.StopAsync();
            await iApp.DisposeAsync();
        }
    }
}
