using System;

using CyreTro.Os.App;

namespace Kazoo.Core
{
    public class SelectedMediaServerSetting : IEquatable<SelectedMediaServerSetting>
    {
        public SelectedMediaServerSetting()
        {
        }

        /// <summary>
        /// The endpoint must also implement IProxyMediaEndpointV1, otherwise the cast throws
        /// InvalidCastException.
        /// </summary>
        public SelectedMediaServerSetting(IProxyMediaEndpoint aEndpoint)
        {
            Id = ((IProxyMediaEndpointV1)aEndpoint).Id;
            Name = ((IProxyMediaEndpointV1)aEndpoint).Name;
        }

        public string Id { get; set; }
        public string Name { get; set; }

        public override string ToString()
        {
            return String.Format("Media Server - Id:{0}, Name:{1}", Id, Name);
        }

        /// <summary>
        /// Equal only when both Id and Name match; GetHashCode is not overridden, so hashed
        /// collections will not use this equality.
        /// </summary>
        public bool Equals(SelectedMediaServerSetting other)
        {
            return other != null && other.Id == Id && other.Name == Name;
        }
    }
}
