/*
 * Holds a media server's Id and Name, copied from an endpoint or set directly, and compares
 * entries by both values.
 */
using System;

using CyreTro.Os.App;

namespace Kazoo.Core
{
    public class SelectedMediaServerSetting : IEquatable<SelectedMediaServerSetting>
    {
        public SelectedMediaServerSetting()
        {
        }

        public SelectedMediaServerSetting(IProxyMediaEndpoint aEndpoint)
        {
            Id = aEndpoint.Id;
            Name = aEndpoint.Name;
        }

        public string Id { get; set; }
        public string Name { get; set; }

        public override string ToString()
        {
            return String.Format("Media Server - Id:{0}, Name:{1}", Id, Name);
        }

        public bool Equals(SelectedMediaServerSetting other)
        {
            // Returns false for null. Otherwise both strings must match exactly and
            // case-sensitively, so two entries whose Ids are both null compare equal.
            return other != null && other.Id == Id && other.Name == Name;
        }
    }
}
