/*
 * Adds album-level commands to a media endpoint view model whose current item is iDatum. The three
 * play commands wrap that one datum in a list, pass it to the inherited PlayNow, PlayNext or
 * PlayLater, and then record a tracking event. The information command serializes the datum with
 * the tag manager and navigates to a container information view model. CreateSessionController
 * supplies a browse controller built around the same datum, so sessions created through the base
 * class start from it.
 */
using System.Collections.Generic;
using System.Windows.Input;

using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;

using CyreTro.Os.App;

using Kazoo.Core.Controllers;
using Kazoo.Core.Models;

namespace Kazoo.Core
{
    public class MediaEndpointBrowseViewModel : MediaEndpointViewModel<MediaEndpointNavigationParameters>
    {
        public MediaEndpointBrowseViewModel(IModel aModel)
            : base(aModel)
        {

        }

        public ICommand CommandAlbumPlayNow
        {
            get
            {
                return new MvxCommand(() =>
                {
                    // The play methods take a list, so the single album datum becomes a one-item
                    // list.
                    PlayNow(new List<IMediaDatum>() { iDatum });
                    Model.Track("TrackAction", new Dictionary<string, string> { { "Action", "AlbumPlayNow" } });
                });
            }
        }

        public ICommand CommandAlbumPlayNext
        {
            get
            {
                return new MvxCommand(() =>
                {
                    PlayNext(new List<IMediaDatum>() { iDatum });
                    Model.Track("TrackAction", new Dictionary<string, string> { { "Action", "AlbumPlayNext" } });
                });
            }
        }

        public ICommand CommandAlbumPlayLater
        {
            get
            {
                return new MvxCommand(() =>
                {
                    PlayLater(new List<IMediaDatum>() { iDatum });
                    Model.Track("TrackAction", new Dictionary<string, string> { { "Action", "AlbumPlayLater" } });
                });
            }
        }

        public ICommand CommandAlbumInformation
        {
            get
            {
                return new MvxCommand(() =>
                {
                    // The datum travels as JSON, together with the endpoint type and id, because
                    // the navigation parameters carry it as a string.
                    ShowViewModel<ContainerInformationViewModel, MediaEndpointNavigationParameters>(
                        new MediaEndpointNavigationParameters()
                        {
                            MediaEndpointType = Parameters.MediaEndpointType,
                            MediaEndpointId = iMediaEndpointId,
                            DatumJson = MediaDatumSerializationExtensions.SerializeDatum(Model.TagManager, iDatum)
                        });
                    Model.Track("TrackAction", new Dictionary<string, string> { { "Action", "AlbumInformation" } });
                });
            }
        }

        protected override SessionController CreateSessionController(IUpdateableSessionModel<IMediaDatum> aUpdatableSessionModel, IProxyMediaEndpoint aMediaEndpoint)
        {
            // The language of the resolved localised text provider is passed as a one-element
            // array, and SessionError is passed along with the datum.
            return new SessionBrowseController(iId, aUpdatableSessionModel, aMediaEndpoint, iDatum, new string[] { Mvx.Resolve<ILocalisedTextProvider>().Language }, SessionError);
        }
    }
}
