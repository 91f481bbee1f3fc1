/*
 * Declares contracts and enums shared across the core: wrappers for media data and presets, the
 * playlist writer, volume, busy and message notification states, tile types, analytics, the
 * top-level model, browsable tiles, media endpoint view models and the media endpoint registry.
 * EBusyState is a flags enum so one value can carry several states at once; the other enums are
 * plain and numbered from zero in declaration order.
 */
using System;
using System.Collections.Generic;
using System.Linq;


using telreRen;

using MvvmCross.Core.ViewModels;
using StreamingService;
using Kazoo.Core.Controllers;
using meldaTo;
using CyreTro.Os.App;
using ICommand = System.Windows.Input.ICommand;
using MvvmCross.Platform;
using garviZo;
using Core.Common.Notifications;
using Kazoo.Core.Models;
using Kazoo.Core.Models.Newsfeed;
using Kazoo.Core.Pins;
using Kazoo.Core.Playlists;
using CyreTro.Os.Support;
using Kazoo.Core.ViewModels.Types;
using Peldevio;

namespace Kazoo.Core
{
    /// <summary>
    /// A media datum paired with its metadata and its position in a list; holders dispose it when
    /// done. ToggleFavourite reports its outcome as a bool.
    /// </summary>
    public interface IMediaDatumItem : IDisposable
    {
        IMediaMetadata Metadata { get; }

        IMediaDatum MediaDatum { get; }

        uint Index { get; }

        bool ToggleFavourite();
    }

    /// <summary>
    /// A preset as listed for the user, with Playing and Buffering flags and a Play action.
    /// </summary>
    public interface IMediaPresetItem : IDisposable
    {
        IMediaMetadata Metadata { get; }

        IMediaPreset MediaPreset { get; }
        
        uint Index { get; }
        
        bool Playing { get; }

        bool Buffering { get; }
        
        void Play();
    }

    /// <summary>
    /// Adds a watchable InsertAvailable flag and disposal to the standard playlist writer.
    /// </summary>
    public interface IKazooPlaylistWriter : IStandardPlaylistWriter, IDisposable
    {
        IWatchable<bool> InsertAvailable { get; }
    }

    /// <summary>
    /// EVS_Available is 0 and so the default of an unset EVolumeState.
    /// </summary>
    public enum EVolumeState { EVS_Available, EVS_Unavailable, EVS_Muted }

    /// <summary>
    /// Each member except None is a distinct power of two, so states combine with | and are tested
    /// with &amp; or HasFlag; Loading | Syncing is 1 + 16384 = 16385, and None (0) means no state
    /// is set.
    /// </summary>
    [Flags]
    public enum EBusyState
    {
        None = 0,
        Loading = 1,
        NoRoomsFound = 2,
        SelectedRoomUnavailable = 4,
        MultiroomUnavailable = 8,
        PlaylistSourceUnavailable = 16,
        RadioSourceUnavailable = 32,
        SingleSourceUnavailable = 64,
        NoExternalInputs = 128,
        MediaServerUnavailable = 256,
        StreamingServiceUnavailable = 512,
        LocalPlaylistsUnavailable = 1024,
        NoTilesAvailable = 2048,
        NoTileSelected = 4096,
        // the Android app shows a text for each of these
        Removing = 8192,
        Syncing = 16384,
        Aborting = 32768,
        Exporting = 65536,
        Preparing = 131072,
        Restoring = 262144,
        Adding = 524288,
        Resending = 1048576,
        RebuildingDatabase = 2097152,
        Refreshing = 4194304,
        /// <summary>
        /// Downloading is 2 to the 23rd, the highest bit used; the values stay well inside the int
        /// range.
        /// </summary>
        Downloading = 8388608,
    }

    /// <summary>
    /// Members have implicit values from 0 in declaration order, so inserting one in the middle
    /// changes the number of every member after it.
    /// </summary>
    public enum EMessageNotification
    {
        DeleteAllDsTracksSuccess,
        DeleteDsTrackSuccess,
        DeleteDsTrackFailed,
        DeleteDsTracksSuccess,
        DeleteDsTracksFailed,
        AppendDsTrackSuccess,
        AppendDsTrackFailed,
        AppendDsTracksSuccess,
        AppendPlaylistTrackSuccess,
        AppendPlaylistTracksSuccess,
        CreatePlaylistSuccess,
        CreatePlaylistTrackSuccess,
        CreatePlaylistTracksSuccess,
        CreatePlaylistFailed,
        RenamePlaylistSuccess,
        RenamePlaylistFailed,
        DeletePlaylistSuccess,
        DeletePlaylistFailed,
        ReorderPlaylistTrackFailed,
        PlaylistNotAvailable,
        SubmitTicketFailed,
        FavouritedSingleSuccess,
        FavouritedMultipleSuccess,
        UnFavouritedSingleSuccess,
        UnFavouritedMultipleSuccess,
        SetStation,
        CollectingTracks,
        LoggingOut,
        RefreshRooms,
        TrackUnavailable,
        GetCloudUserInfoFailed,
        AssociateDeviceFailed,
        AssociateDeviceSuccess,
        DisassociateDeviceFailed,
        DisassociateDeviceSuccess,
        AccountLinkedSuccess,
        AccountLinkedFailed,
        PinsDeleteFailure,
        PinsSwapFailure,
        PinsSetFailure,
        PinsInvokeFailure,
        Custom,
        SetMix,
        // the Android app maps each of these to a text
        eMsgActionURLNotValid,
        eMsgActionUserNameNotValid,
        eMsgNodeNotValid,
        eMsgNoSongCast,
        eMsgGroupingNodeFailed,
        eMsgOhNetFailed,
        eMsgOhNetStackFailed,
        eMsgOhPodBuildFailed,
        eMsgOhPodSearchFailed,
        eMsgOhPodSearchInvalid,
        eMsgPreferencesLoadError,
        eMsgServicesStackError,
        eMsgUpdateFailedNetworkFailed,
        eMsgUpdateFailedUnknownReason,
        eMsgUpdateFailedNoVisiblePods,
        eMsgUpdateFailedCantInvokeOnMissingPod,
        eMsgUpdateFailedNetworkInterfaceHasNoLinkLocalAddress,
        eMsgUrlTooLong,
        eMsgUrlInvalid,
        eMsgUrlNetworkInterfaceFailed,
        eMsgWirelessNetworkInterfaceFailed,
        eMsgWirelessAdaptorFailedSecurityType,
        eMsgWirelessNoAvailableNetworks,
        eMsgWirelessFailedConfiguration,
        eMsgWirelessAppearsConfigured,
        eMsgWirelessFailedConfigurationChecking,
        eMsgWirelessUnrecoverableDeviceAdaptorConfigurationFailure,
        eMsgToneReceiveFailed,
        eMsgDeviceNowOffline,
        eMsgAuthenticationFailedBadPassword,
        eMsgAuthenticationFailed,
        eMsgAuthenticationUnsupportedType,
        eMsgAuthenticationExpectedCredentials,
        eMsgAuthenticationRejectedBySource,
        eMsgInvalidUrlProtocol,
        eMsgInvalidUrlHostname,
        eMsgUPnPAVDispatchFailed,
        eMsgPseudoProtocolShowDispatchFailed,
        eMsgReleaseNotes,
        eMsgLogLinux,
        eMsgLog,
        eMsgInvalidTIDALCredentials,
    }

    /// <summary>
    /// Success has value 0, so it is the default of an unset EMessageNotificationType.
    /// </summary>
    public enum EMessageNotificationType
    {
        Success,
        Error,
        Info,
        Warning,
    }

    /// <summary>
    /// Tile kinds; EMyMusic, value 0, is the default.
    /// </summary>
    public enum ETileType
    {
        EMyMusic,
        ERadio,
        EStreamingService,
        EMyPlaylists,
        EInputs,
        EInput,
        ESpotify,
        EPins,
    }

    /// <summary>
    /// Initialise takes the install id, Enabled and SendCrashes are read/write flags,
    /// ReportException sends an exception with extra key/value data, and Track records a keyed
    /// event with data.
    /// </summary>
    public interface IAnalyticsSupport
    {
        void Initialise(string installId);

        bool Enabled { get; set; }

        bool SendCrashes { get; set; }

        void ReportException(Exception ex, IDictionary<string, string> additionalInfo);

        void Track(string key, IDictionary<string, string> data);
    }

    /// <summary>
    /// Top-level model giving access to subnets, search, tiles, the current room, house, media,
    /// endpoints, playlists, streaming services, logging, registration, settings, pins, navigation
    /// and feed overrides. Subnets, Room and FeedOverrides are watchable, and Media is the only
    /// member with a setter.
    /// </summary>
    public interface IModel
    {
        IWatchable<IEnumerable<ISubnet>> Subnets { get; }

        IModelSearch Search { get; }

        IStandardTiles Tiles { get; }
        
        IWatchable<IModelRoom> Room { get; }

        IStandardHouse House { get; }

        IStandardMedia StandardMedia { get; }

        IModelStandardMedia Media { get; set; }

        IMediaEndpointManager MediaEndpointManager { get; }

        IPlaylistManager PlaylistManager { get; }

        IStreamingService Tidal { get; }

        IStreamingService Qobuz { get; }

        IStreamingService TuneIn { get; }

        IStreamingService LorvoNor { get; }

        IStreamingService Deezer { get; }

        IStreamingService RalvivelRadio { get; }
        
        ITagManager TagManager { get; }

        ILog Log { get; }

        IWatchableThread WatchableThread { get; }

        IRegistration Registration { get; }

        IRegistrationEndpoint RegistrationEndpoint { get; }

        AppSettings Settings { get; }

        IPlaylistWriterManager PlaylistWriterManager { get; }
        
        IMediaEndpointFavouritesManager FavouritesManager { get; }

        /// <summary>
        /// Two Track overloads: one takes a dictionary of data, the other a single key and value.
        /// </summary>
        void Track(string aId, IDictionary<string, string> aData);

        void Track(string aId, string aKey, string aValue);

        /// <summary>
        /// Report takes a concrete Dictionary rather than the IDictionary used by Track.
        /// </summary>
        void Report(Exception aException, System.Collections.Generic.Dictionary<string, string> aData);

        void Refresh();

        ITicketFactory TicketFactory { get; }

        IModelAutoUpdate AutoUpdate { get; }

        IModelNewsfeed Newsfeed { get; }

        IModelJalleNex JalleNex { get; }

        IPinsManager PinsManager { get; }

        INavigationController NavigationController { get; }

        IWatchable<IFeedOverrides> FeedOverrides { get; }
    }

    /// <summary>
    /// Finish takes a Uri and reports its result as a bool; Url is both readable and settable.
    /// </summary>
    public interface ICloudAuthViewModel
    {
        string Url { get; set; }
        
        bool Finish(Uri uri);
    }

    /// <summary>
    /// The core behaviour for all tiles
    /// </summary>
    public interface IBrowsableTile : ITile
    {
        /// <summary>
        /// gets if the tile is currently the selected media source
        /// </summary>
        IWatchable<bool> Selected {
            get;
        }

        /// <summary>
        /// gets if the tile is selectable or not
        /// </summary>
        IWatchable<bool> Enabled { get; }

        /// <summary>
        /// gets the current busy state of tile
        /// </summary>
        IWatchable<EBusyState> BusyState { get; }

        /// <summary>
        /// gets if this tile has the function to logout
        /// </summary>
        IWatchable<bool> HasLogout { get; }

        /// <summary>
        /// gets if the tile can logout
        /// </summary>
        IWatchable<bool> LogoutEnabled { get; }

        /// <summary>
        /// Get the search profile for this tile
        /// </summary>
        IWatchable<ISearchProfile> SearchProfile {
            get;
        }

        /// <summary>
        /// Logout from the service
        /// </summary>
        void Logout();
    }

    /// <summary>
    /// A browsable tile backed by a proxy media endpoint, together with that endpoint's type.
    /// </summary>
    public interface IMediaEndpointTile : IBrowsableTile
    {
        IProxyMediaEndpoint Endpoint {
            get;
        }

        MediaEndpointType MediaEndpointType {
            get;
        }
    }

    /// <summary>
    /// View model for browsing a media endpoint: it navigates, exposes a snapshot of media datums
    /// and can be suspended. AvailableActions maps a selection of datums to the actions allowed on
    /// it, and ExecuteCommand runs one action on given datums; the ICommand properties expose play,
    /// favourite, add, information, set and pin commands for binding.
    /// </summary>
    public interface IMediaEndpointViewModel : INavigableViewModel, ISnapshotViewModel<IMediaDatum>, ISuspendableViewModel
    {
        IMediaDatum Metadata { get; }
        
        int SelectedIndex { get; }
        
        IList<EActions> AvailableActions(IList<IMediaDatum> aMediaDatums);
        
        ICommand CommandPlayNow { get; }
        ICommand CommandPlayNext { get; }
        ICommand CommandPlayLater { get; }
        ICommand CommandFavourite { get; }
        ICommand CommandUnFavourite { get; }
        ICommand CommandAddto { get; }
        ICommand CommandInformation { get; }
        ICommand CommandSet { get; }
        ICommand CommandAutoSet { get; }
        ICommand CommandPin { get; }

        /// <summary>
        /// The result is delivered through the callback as a bool rather than returned.
        /// </summary>
        void NavigateDownOnFirstItem(Action<bool> aCallback);

        bool HideHeader { get; }
        
        bool HasError { get; }

        ICommand CommandRetry { get; }

        void ExecuteCommand(EActions action, IEnumerable<IMediaDatum> datums);

        /// <summary>
        /// PinsAvailable and InsertAvailable are plain bools here, unlike the watchable
        /// InsertAvailable of IKazooPlaylistWriter.
        /// </summary>
        bool PinsAvailable { get; }

        bool InsertAvailable { get; }
    }

    /// <summary>
    /// Registry of proxy media endpoints keyed by string id. MediaEndpoint returns a watchable for
    /// an id whose value is wrapped in INeverNull; Register and UnRegister take the same id.
    /// </summary>
    public interface IMediaEndpointManager
    {
        IWatchable<INeverNull<IProxyMediaEndpoint>> MediaEndpoint(string aId);

        void Register(string aId, IProxyMediaEndpoint aMediaEndpoint);
        
        void UnRegister(string aId);
    }
}
