/*
 * Drives an Android contextual action bar for one media item. OnCreateActionMode inflates the menu
 * from GetMenu, subscribes to the view model's property changes and sets which items are visible.
 * OnActionItemClicked sends the chosen command to the view model and ends the mode.
 * OnDestroyActionMode unsubscribes and runs the owner's finish callback. Subclasses change the
 * menu through GetMenu and the hidden actions through TopLevelActions, and they add their own
 * items by handling the ids for which the base returns false. The subscription lasts only from
 * create to destroy and is held in one handler field.
 */
using Android.App;
using Application = Android.App.Application;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using Kazoo.Core;
using Kazoo.Core.Playlists;
using Kazoo.Core.ViewModels.Types;
using KazooAndroid.Controls;
using MvvmCross.Droid.Views;
using CyreTro.Os.App;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using static Android.Views.View;

namespace KazooAndroid
{
    public class MediaEndpointActionMode : Java.Lang.Object, ActionMode.ICallback
    {
        protected IMediaEndpointViewModel iMediaEndpointViewModel;
        private Action iOnFinish;
        /// <summary>
        /// The single item the actions apply to. It may be null, and then visibility is judged from
        /// the view model's Metadata instead.
        /// </summary>
        private IMediaDatum iMediaDatum;
        /// <summary>
        /// Kept so that the same delegate instance can be removed in OnDestroyActionMode.
        /// </summary>
        private System.ComponentModel.PropertyChangedEventHandler iPropertyChangedHandler;

        public MediaEndpointActionMode(IMediaEndpointViewModel aMediaEndpointViewModel, IMediaDatum aMediaDatum, Action aOnFinish)
        {
            iMediaEndpointViewModel = aMediaEndpointViewModel;
            iMediaDatum = aMediaDatum;
            iOnFinish = aOnFinish;
        }

        public virtual bool OnActionItemClicked(ActionMode mode, IMenuItem menu)
        {
            // Each command that takes a list receives this one-element list, while Information and
            // Pin get the element itself.
            var data = new List<IMediaDatum>() { iMediaDatum };

            switch (menu.ItemId)
            {
                case Resource.Id.actionmode_playnow:
                    this.iMediaEndpointViewModel.CommandPlayNow.Execute(data);
                    mode.Finish();
                    return true;
                case Resource.Id.actionmode_playnext:
                    this.iMediaEndpointViewModel.CommandPlayNext.Execute(data);
                    mode.Finish();
                    return true;
                case Resource.Id.actionmode_playlater:
                    this.iMediaEndpointViewModel.CommandPlayLater.Execute(data);
                    mode.Finish();
                    return true;
                case Resource.Id.actionmode_addto:
                    this.iMediaEndpointViewModel.CommandAddto.Execute(data);
                    mode.Finish();
                    return true;
                case Resource.Id.actionmode_favourite:
                    this.iMediaEndpointViewModel.CommandFavourite.Execute(data);
                    mode.Finish();
                    return true;
                case Resource.Id.actionmode_unfavourite:
                    this.iMediaEndpointViewModel.CommandUnFavourite.Execute(data);
                    mode.Finish();
                    return true;
                case Resource.Id.actionmode_information:
                    this.iMediaEndpointViewModel.CommandInformation.Execute(data[0]);
                    mode.Finish();
                    return true;
                case Resource.Id.actionmode_pin:
                    this.iMediaEndpointViewModel.CommandPin.Execute(data[0]);
                    mode.Finish();
                    return true;
                // Returning false tells an overriding subclass that the id was none of these
                // eight.
                default:
                    return false;
            }
        }

        public virtual int GetMenu()
        {
            return Resource.Menu.actionmode_singlechoice;
        }

        public bool OnCreateActionMode(ActionMode mode, IMenu menu)
        {
            mode.MenuInflater.Inflate(GetMenu(), menu);
            // Any format placeholder in action_more is filled with an empty string.
            mode.Title = string.Format(Application.Context.Resources.GetString(Resource.String.action_more), string.Empty);

            // Visibility is rebuilt when insert availability changes while the mode is open; the
            // handler is removed when the mode ends.
            iPropertyChangedHandler = delegate (System.Object sender, System.ComponentModel.PropertyChangedEventArgs e)
            {
                if (e.PropertyName == "InsertAvailable")
                {
                    this.ShowAvailableActions(menu);
                }
            };
            iMediaEndpointViewModel.PropertyChanged += iPropertyChangedHandler;

            this.ShowAvailableActions(menu);

            return true;
        }

        public void OnDestroyActionMode(ActionMode mode)
        {
            iMediaEndpointViewModel.PropertyChanged -= iPropertyChangedHandler;
            // The owner's callback runs only after the handler has been detached.
            iOnFinish();
        }

        public bool OnPrepareActionMode(ActionMode mode, IMenu menu)
        {
            // Returning false reports that the menu was not changed here, because
            // ShowAvailableActions sets visibility directly.
            return false;
        }

        /// <summary>
        /// Actions listed here are removed from the available set before visibility is applied, so
        /// their menu items stay hidden even when they are available. By default Play Now and Play
        /// Later are hidden.
        /// </summary>
        protected virtual IList<EActions> TopLevelActions()
        {
            return new EActions[] { EActions.EA_PlayNow, EActions.EA_PlayLater };
        }

        private void ShowAvailableActions(IMenu menu)
        {
            // Availability is asked for iMediaDatum, or for the view model's own metadata when it is null.
            var available = iMediaEndpointViewModel.AvailableActions(new List<IMediaDatum> { iMediaDatum ?? iMediaEndpointViewModel.Metadata }).ToList();
            var top = TopLevelActions();

            // hide the stuff that goes on the top level first
            available.RemoveAll(i => top.Contains(i));

            // Example: if available is {PlayNow, PlayNext, Favourite}, the default top-level list
            // removes PlayNow, so only Play Next and Favourite are shown.
            menu.FindItem(Resource.Id.actionmode_playnow).SetVisible(available.Contains(EActions.EA_PlayNow));
            menu.FindItem(Resource.Id.actionmode_playnext).SetVisible(available.Contains(EActions.EA_PlayNext));
            menu.FindItem(Resource.Id.actionmode_playlater).SetVisible(available.Contains(EActions.EA_PlayLater));
            menu.FindItem(Resource.Id.actionmode_addto).SetVisible(available.Contains(EActions.EA_AddTo));
            menu.FindItem(Resource.Id.actionmode_favourite).SetVisible(available.Contains(EActions.EA_Favourite));
            menu.FindItem(Resource.Id.actionmode_unfavourite).SetVisible(available.Contains(EActions.EA_UnFavourite));
            menu.FindItem(Resource.Id.actionmode_pin).SetVisible(available.Contains(EActions.EA_PinItem));
            // One Information item covers container, album and playlist information.
            menu.FindItem(Resource.Id.actionmode_information).SetVisible(available.Contains(EActions.EA_ContainerInformation) || available.Contains(EActions.EA_AlbumInformation) || available.Contains(EActions.EA_PlaylistInformation));
        }
    }
}
