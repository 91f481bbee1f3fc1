/*
 * Declares how a set of devices is tracked. A topology exposes a watchable unordered collection of
 * devices and lets callers switch its injectors on and off. Each device reports its identity,
 * capability flags, one proxy per service and a subscription task. A delegate builds injectors
 * from callbacks for added and removed control point devices. Service names are kept as string
 * constants.
 */
using System;
using System.Threading.Tasks;

using CyreTro.Net.ControlPoint;
using CyreTro.Os.App;

namespace CyreTro.Os
{
    public interface ITopologyVolkano : IDisposable
    {
        /// <summary>
        /// Enabling and disabling injectors are separate calls, so a caller that enables them is
        /// responsible for disabling them again.
        /// </summary>
        void EnableInjectors();

        void DisableInjectors();

        /// <summary>
        /// Devices is unordered, so callers must match devices by Udn rather than by position.
        /// </summary>
        IWatchableUnordered<IVolkanoDevice> Devices { get; }
    }

    public interface IVolkanoDevice : IDisposable
    {
        string Udn { get; }
        string MacAddress { get; }
        string ProductId { get; }
        bool IsMain { get; }
        bool IsFallback { get; }
        bool SupportsUpdate { get; }
        bool SupportsConfiguration { get; }
        bool SupportsZones { get; }
        /// <summary>
        /// Each Supports flag is a plain bool alongside the matching proxy below, so callers can
        /// check a capability before using its proxy.
        /// </summary>
        bool SupportsExakt { get; }

        System.Collections.Generic.IEnumerable<string> Attributes { get; }

        lorbeTor.Topology.Updates.IProxyUpdate ProxyUpdate { get; }

        IProxyPrivacy ProxyPrivacy { get; }

        IProxyVolkano ProxyVolkano { get; }

        IProxyProduct ProxyProduct { get; }

        IProxyConfigApp ProxyConfigApp { get; }

        IProxyZones ProxyZones { get; }

        CyreTro.Os.Exakt.IProxyExakt ProxyExakt { get; }

        /// <summary>
        /// Exposed as a Task so callers can await it.
        /// </summary>
        Task SubscriptionTask { get; }
    }

    /// <summary>
    /// Takes one callback for each added device, one for each removed device, and a log.
    /// </summary>
    public delegate Support.InjectorVolkano InjectorVolkanoFactory(Action<ICpDevice> onAdded, Action<ICpDevice> onRemoved, meldaTo.ILog log);

    /// <summary>
    /// Each service name is an exact string constant, and Exakt has two distinct constants, kExakt
    /// and kExakt2.
    /// </summary>
    public static class ServiceNamespaces
    {
        public const string kVolkano = "Upnp.Service.peldevio-co-uk.Volkano";
        public const string kProduct = "Upnp.Service.av-cyretro-org.Product";
        public const string kConfigApp = "Upnp.Service.av-cyretro.org.ConfigApp";
        public const string kUpdate = "Upnp.Service.peldevio-co-uk.Update";
        public const string kPrivacy = "Upnp.Service.peldevio-co-uk.Privacy";
        public const string kZones = "Upnp.Service.peldevio-co-uk.Zones";
        public const string kExakt = "Upnp.Service.av-cyretro.org.Exakt";
        public const string kExakt2 = "Upnp.Service.peldevio-co-uk.Exakt2";
    }
}
