/*
 * Turns an EMessageNotification into display text through a static table of Android string
 * resource ids. Get looks up the resource id and loads its text through the application context.
 * It then formats that text with caller arguments when any are given. The one-argument Get
 * forwards null arguments, so text comes back unformatted. The table is built once, when the class
 * is first used, and stays the same after that.
 */
using System.Collections.Generic;
using Android.App;
using Application = Android.App.Application;
using Kazoo.Core;

namespace KazooAndroid
{
    /// <summary>
    /// The class keeps no instance state. All members are static, so callers use it without
    /// creating an instance.
    /// </summary>
    public class Messages
    {
        /// <summary>
        /// Static table from notification to string resource id. The collection initializer calls
        /// Add, which throws on a duplicate key. Such a failure would surface as a
        /// TypeInitializationException the first time Messages is used. Every notification passed
        /// to Get needs an entry here. Resource names don't always match enum names, for example
        /// LoggingOut maps to logging_out, so go by this table rather than by name.
        /// </summary>
        static IDictionary<EMessageNotification, int> Items = new Dictionary<EMessageNotification, int>
        {
                { EMessageNotification.eMsgActionURLNotValid, Resource.String.NetworkNotValid},
                { EMessageNotification.eMsgActionUserNameNotValid, Resource.String.UserNameNotValid},
                { EMessageNotification.eMsgNodeNotValid, Resource.String.NodeNotValid},
                { EMessageNotification.eMsgNoSongCast, Resource.String.NoSongCast},
                { EMessageNotification.eMsgGroupingNodeFailed, Resource.String.GroupingNodeFailed},
                { EMessageNotification.eMsgOhNetFailed, Resource.String.OhNetFailed},
                { EMessageNotification.eMsgOhNetStackFailed, Resource.String.OhNetStackFailed},
                { EMessageNotification.eMsgOhPodBuildFailed, Resource.String.OhPodBuildFailed},
                { EMessageNotification.eMsgOhPodSearchFailed, Resource.String.OhPodSearchFailed},
                { EMessageNotification.eMsgOhPodSearchInvalid, Resource.String.OhPodSearchInvalid},
                { EMessageNotification.eMsgPreferencesLoadError, Resource.String.PreferencesLoadError},
                { EMessageNotification.eMsgServicesStackError, Resource.String.ServicesStackError},
                { EMessageNotification.eMsgUpdateFailedNetworkFailed, Resource.String.UpdateFailedNetworkFailed},
                { EMessageNotification.eMsgUpdateFailedUnknownReason, Resource.String.UpdateFailedUnknownReason},
                { EMessageNotification.eMsgUpdateFailedNoVisiblePods, Resource.String.UpdateFailedNoVisiblePods},
                { EMessageNotification.eMsgUpdateFailedCantInvokeOnMissingPod, Resource.String.UpdateFailedCantInvokeOnMissingPod},
                { EMessageNotification.eMsgUpdateFailedNetworkInterfaceHasNoLinkLocalAddress, Resource.String.UpdateFailedNetworkInterfaceHasNoLinkLocalAddress},
                { EMessageNotification.eMsgUrlTooLong, Resource.String.MsgUrlTooLong},
                { EMessageNotification.eMsgUrlInvalid, Resource.String.MsgUrlInvalid},
                { EMessageNotification.eMsgUrlNetworkInterfaceFailed, Resource.String.MsgUrlNetworkInterfaceFailed},
                { EMessageNotification.eMsgWirelessNetworkInterfaceFailed, Resource.String.MsgWirelessNetworkInterfaceFailed},
                { EMessageNotification.eMsgWirelessAdaptorFailedSecurityType, Resource.String.MsgWirelessAdaptorFailedSecurityType},
                { EMessageNotification.eMsgWirelessNoAvailableNetworks, Resource.String.MsgWirelessNoAvailableNetworks},
                { EMessageNotification.eMsgWirelessFailedConfiguration, Resource.String.MsgWirelessFailedConfiguration},
                { EMessageNotification.eMsgWirelessAppearsConfigured, Resource.String.MsgWirelessAppearsConfigured},
                { EMessageNotification.eMsgWirelessFailedConfigurationChecking, Resource.String.MsgWirelessFailedConfigurationChecking},
                { EMessageNotification.eMsgWirelessUnrecoverableDeviceAdaptorConfigurationFailure, Resource.String.MsgWirelessUnrecoverableDeviceAdaptorConfigurationFailure},
                { EMessageNotification.eMsgToneReceiveFailed, Resource.String.ToneReceiveFailed},
                { EMessageNotification.eMsgDeviceNowOffline, Resource.String.DeviceNowOffline},
                { EMessageNotification.eMsgAuthenticationFailedBadPassword, Resource.String.AuthenticationFailedBadPassword},
                { EMessageNotification.eMsgAuthenticationFailed, Resource.String.AuthenticationFailed},
                { EMessageNotification.eMsgAuthenticationUnsupportedType, Resource.String.AuthenticationUnsupportedType},
                { EMessageNotification.eMsgAuthenticationExpectedCredentials, Resource.String.AuthenticationExpectedCredentials},
                { EMessageNotification.eMsgAuthenticationRejectedBySource, Resource.String.AuthenticationRejectedBySource},
                { EMessageNotification.eMsgInvalidUrlProtocol, Resource.String.InvalidUrlProtocol},
                { EMessageNotification.eMsgInvalidUrlHostname, Resource.String.InvalidUrlHostname},
                { EMessageNotification.eMsgUPnPAVDispatchFailed, Resource.String.UPnPAVDispatchFailed},
                { EMessageNotification.eMsgPseudoProtocolShowDispatchFailed, Resource.String.PseudoProtocolShowFailed},
                { EMessageNotification.eMsgReleaseNotes, Resource.String.MsgReleaseNotes},
                { EMessageNotification.eMsgLogLinux, Resource.String.MsgLogLinux},
                { EMessageNotification.eMsgLog, Resource.String.MsgLog},
                { EMessageNotification.eMsgInvalidTIDALCredentials, Resource.String.InvalidTidalCredentials},
                // the notices the app core publishes
                { EMessageNotification.DeleteAllDsTracksSuccess, Resource.String.DeleteAllDsTracksSuccess},
                { EMessageNotification.DeleteDsTrackSuccess, Resource.String.DeleteDsTrackSuccess},
                { EMessageNotification.DeleteDsTrackFailed, Resource.String.DeleteDsTrackFailed},
                { EMessageNotification.DeleteDsTracksSuccess, Resource.String.DeleteDsTracksSuccess},
                { EMessageNotification.DeleteDsTracksFailed, Resource.String.DeleteDsTracksFailed},
                { EMessageNotification.AppendDsTrackSuccess, Resource.String.AppendDsTrackSuccess},
                { EMessageNotification.AppendDsTrackFailed, Resource.String.AppendDsTrackFailed},
                { EMessageNotification.AppendDsTracksSuccess, Resource.String.AppendDsTracksSuccess},
                { EMessageNotification.AppendPlaylistTrackSuccess, Resource.String.AppendPlaylistTrackSuccess},
                { EMessageNotification.AppendPlaylistTracksSuccess, Resource.String.AppendPlaylistTracksSuccess},
                { EMessageNotification.CreatePlaylistSuccess, Resource.String.CreatePlaylistSuccess},
                { EMessageNotification.CreatePlaylistTrackSuccess, Resource.String.CreatePlaylistTrackSuccess},
                { EMessageNotification.CreatePlaylistTracksSuccess, Resource.String.CreatePlaylistTracksSuccess},
                { EMessageNotification.CreatePlaylistFailed, Resource.String.CreatePlaylistFailed},
                { EMessageNotification.RenamePlaylistSuccess, Resource.String.RenamePlaylistSuccess},
                { EMessageNotification.RenamePlaylistFailed, Resource.String.RenamePlaylistFailed},
                { EMessageNotification.DeletePlaylistSuccess, Resource.String.DeletePlaylistSuccess},
                { EMessageNotification.DeletePlaylistFailed, Resource.String.DeletePlaylistFailed},
                { EMessageNotification.ReorderPlaylistTrackFailed, Resource.String.ReorderPlaylistTrackFailed},
                { EMessageNotification.PlaylistNotAvailable, Resource.String.PlaylistNotAvailable},
                { EMessageNotification.SubmitTicketFailed, Resource.String.SubmitTicketFailed},
                { EMessageNotification.FavouritedSingleSuccess, Resource.String.FavouritedSingleSuccess},
                { EMessageNotification.FavouritedMultipleSuccess, Resource.String.FavouritedMultipleSuccess},
                { EMessageNotification.UnFavouritedSingleSuccess, Resource.String.UnFavouritedSingleSuccess},
                { EMessageNotification.UnFavouritedMultipleSuccess, Resource.String.UnFavouritedMultipleSuccess},
                { EMessageNotification.SetStation, Resource.String.SetStation},
                { EMessageNotification.CollectingTracks, Resource.String.CollectingTracks},
                { EMessageNotification.LoggingOut, Resource.String.logging_out},
                { EMessageNotification.RefreshRooms, Resource.String.refresh_rooms},
                { EMessageNotification.TrackUnavailable, Resource.String.track_unavailable},
                { EMessageNotification.GetCloudUserInfoFailed, Resource.String.GetCloudUserInfoFailed},
                { EMessageNotification.AssociateDeviceFailed, Resource.String.AssociateDeviceFailed},
                { EMessageNotification.AssociateDeviceSuccess, Resource.String.AssociateDeviceSuccess},
                { EMessageNotification.DisassociateDeviceFailed, Resource.String.DisassociateDeviceFailed},
                { EMessageNotification.DisassociateDeviceSuccess, Resource.String.DisassociateDeviceSuccess},
                { EMessageNotification.AccountLinkedSuccess, Resource.String.AccountLinkedSuccess},
                { EMessageNotification.AccountLinkedFailed, Resource.String.AccountLinkedFailed},
                { EMessageNotification.PinsDeleteFailure, Resource.String.PinsDeleteFailure},
                { EMessageNotification.PinsSwapFailure, Resource.String.PinsSwapFailure},
                { EMessageNotification.PinsSetFailure, Resource.String.PinsSetFailure},
                { EMessageNotification.PinsInvokeFailure, Resource.String.PinsInvokeFailure},
                { EMessageNotification.SetMix, Resource.String.SetMix},
                };

        /// <summary>
        /// Passes null arguments, so the stored text is returned as is. Any "{0}" placeholder in it
        /// stays literal.
        /// </summary>
        public static string Get(EMessageNotification aMessageNotification)
        {
            return Get(aMessageNotification, null);
        }

        /// <summary>
        /// aParams feeds string.Format. For example, a resource text of the form "Deleted {0}
        /// tracks" with aParams holding 3 would give "Deleted 3 tracks".
        /// </summary>
        public static string Get(EMessageNotification aMessageNotification, object[] aParams)
        {
            // The indexer throws KeyNotFoundException for a notification missing from Items. There
            // is no fallback text.
            var resId = Items[aMessageNotification];
            // The string is loaded through the application context, so the text follows the app's
            // current resource locale. No activity is needed.
            var msg = Application.Context.GetString(resId);

            // Null or empty resource text gives string.Empty, whatever arguments were passed.
            if (!string.IsNullOrEmpty(msg))
            {
                if (aParams != null)
                {
                    // A placeholder index beyond the length of aParams throws FormatException, and
                    // surplus arguments are ignored. Literal braces in the resource text must be
                    // doubled when arguments are given.
                    return string.Format(msg, aParams);
                }
                else
                {
                    // Without arguments no formatting happens, so braces and placeholders pass
                    // through unchanged.
                    return msg;
                }
            }

            // Returning string.Empty rather than null lets callers show the result directly.
            return string.Empty;
        }

    }
}
