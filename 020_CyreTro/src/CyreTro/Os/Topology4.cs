using System;
using System.Collections.Generic;

using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// Group service version 4.
    /// Changes from version 3:
    /// Added SourceIndex.
    /// </summary>
    public interface ITopology4Group
    {
        /// <summary>
        /// Identifier of this group.
        /// </summary>
        string Id { get; }
        /// <summary>
        /// List of attributes associated with this group.
        /// Standard values (but others allowed):
        ///     Active - this group is currently playing some audio.
        ///     Buffering - this group is buffering audio.
        ///     Active - this group has a track loaded (but may not be playing audio).
        ///     Playlist - the current source is a playlist.
        ///     Radio - the current source is a radio.
        ///     BlockWhenStandby - commands to this group are redundant whilst its room is in standby.
        /// </summary>
        IEnumerable<string> Attributes { get; }
        /// <summary>
        /// Human-readable image of the product model of a main speaker in the group.
        /// </summary>
        string ModelName { get; }
        /// <summary>
        /// Human-readable image of the product manufacturer's name.
        /// </summary>
        string ManufacturerName { get; }
        /// <summary>
        /// Identifier of the main speaker model in the group.
        /// </summary>
        string ProductId { get; }
        /// <summary>
        /// Avatar (a 256x256 image of the product or its packaging).
        /// </summary>
        string ProductImageUri { get; }

        /// <summary>
        /// (Internal use only). Which device this group belongs to.
        /// </summary>
        IDevice Device { get; }

        /// <summary>
        /// Name of the room containing this group.
        /// </summary>
        IWatchable<string> Room { get; }
        /// <summary>
        /// Friendly name associated with this group.
        /// </summary>
        IWatchable<string> Name { get; }
        /// <summary>
        /// Query standby state of the room containing this group.
        /// Also change the standby mode of the room containing this group.
        /// </summary>
        IWatchable<bool> Standby { get; }
        /// <summary>
        /// Index, in the Sources collection, of the source service that is current in this group.
        /// </summary>
        IWatchable<uint> SourceIndex { get; }
        /// <summary>
        /// Services which are available in this group.
        /// </summary>
        IWatchable<IEnumerable<IWatchable<ITopology4Source>>> Sources { get; }
        /// <summary>
        /// Streaming media forwarded by this group.
        /// (If this group is not an audio stream master, this value will be null).
        /// </summary>
        IWatchable<ITopologySender> Sender { get; }

        /// <summary>
        /// Switch the room containing this group to or from standby.
        /// </summary>
        void SetStandby(bool aValue);
        /// <summary>
        /// Change the current source service to the service in Sources which matches this index on success.
        /// Changes to SourceIndex reflect the change made.
        /// </summary>
        void SetSourceIndex(uint aValue);

        /// <summary>
        /// Tells if an OAuth service for these channels exists on the device.
        /// </summary>
        bool HasOAuthService { get; }

        /// <summary>
        /// Tells if a service for credentials for these channels exists on the device.
        /// </summary>
        bool HasCredentialsService { get; }

        /// <summary>
        /// Returns the OAuth service for these channels.
        /// </summary>
        IProxyOAuth OAuthService { get; }

        /// <summary>
        /// Returns a credentials service for these channels on the device.
        /// </summary>
        IProxyCredentials CredentialsService { get; }

    }

    /// <summary>
    /// A source as listed in a group's Sources collection; its Index is the value SetSourceIndex
    /// takes and SourceIndex reports, so a source is picked by position rather than by name.
    /// </summary>
    public interface ITopology4Source
    {
        /// <summary>
        /// Index of this source in the Sources collection.
        /// </summary>
        uint Index { get; }
        /// <summary>
        /// Friendly name of this source. (e.g. Playlist).
        /// </summary>
        string Name { get; }
        /// <summary>
        /// Unique name of this source. (e.g. Receiver).
        /// </summary>
        string SystemName { get; }
        /// <summary>
        /// Standard source type names or a system name external to this service.
        /// These standard names are designed to be independent of the person using the system and can be used by control code.
        /// E.g. don't check for Process, but check for a source type that has Process functionality as part of its name eg. CustomAvOh
        /// </summary>
        string Type { get; }
        /// <summary>
        /// Flag indicating whether this source should appear in lists of available sources.
        /// </summary>
        bool Visible { get; }

        /// <summary>
        /// True if this source has an OAuth service.
        /// </summary>
        bool HasOAuthService { get; }

        /// <summary>
        /// True if this source has a Credentials service.
        /// </summary>
        bool HasCredentialsService { get; }

        /// <summary>
        /// Returns the OAuth service for this source.
        /// </summary>
        IProxyOAuth OAuthService { get; }

        /// <summary>
        /// Return a credentials service for this source.
        /// </summary>
        IProxyCredentials CredentialsService { get; }

        /// <summary>
        /// Called with an identifier and a callback that receives the resulting
        /// ICredentialsSubscription, so the result arrives through the callback and not as a return
        /// value.
        /// </summary>
        void Create(string aId, Action<ICredentialsSubscription> aCallback);
    }
}
