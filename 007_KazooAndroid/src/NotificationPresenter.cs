/*
 * Shows one notification at a time as a popup window at the bottom of the current activity. Show,
 * Update and Dismiss only post work to the main looper. So current and popupWindow are read and
 * written only in those posted actions, which run one at a time in posting order on the UI thread.
 * A notification is dismissed only when its Id equals the Id of the current one. Each popup sets
 * up its own close and tap handlers and an expiry timer, and all three end by going through the
 * same Id check.
 */
using MvvmCross.Platform;
using CyreTro.Os.App;
using System;
using Core.Common.Notifications;
using Android.Support.V4.Content;
using Android.Graphics;
using Android.Widget;
using Android.Views;
using Android.OS;
using Android.App;
using Java.Lang;
using Kazoo.Core.Presentation;

namespace KazooAndroid
{
    public class NotificationPresenter : INotificationPresenter
    {
        /// <summary>
        /// Called when the popup is built, not in the constructor, so the popup attaches to
        /// whatever activity is current at that moment.
        /// </summary>
        private readonly Func<Activity> currentActivity;
        private INotification current;
        private PopupWindow popupWindow;

        public NotificationPresenter(Func<Activity> currentActivity)
        {
            this.currentActivity = currentActivity;
        }

        public void Show(INotification notification)
        {
            // Passes the value of current at call time; the posted check compares Ids later, when
            // it runs.
            DismissIfCurrent(current);
            ShowNotification(notification);
        }

        public void Update(INotification oldNotification, INotification newNotification)
        {
            DismissIfCurrent(oldNotification);
            ShowNotification(newNotification);
        }

        public void Dismiss(INotification notification)
        {
            DismissIfCurrent(notification);
        }

        private void DismissIfCurrent(INotification notification)
        {
            new Handler(Looper.MainLooper).Post(() =>
            {
                // Ids are compared, not references, so an updated notification with the same Id
                // still matches; when both sides are null, the check also passes and clears the
                // already empty state.
                if (current?.Id == notification?.Id)
                {
                    current = null;
                    popupWindow?.Dismiss();
                    popupWindow = null;
                }
            });
        }

        private void ShowNotification(INotification notification)
        {
            new Handler(Looper.MainLooper).Post(new Action(() =>
            {
                var activity = currentActivity();

                var layoutInflater = activity?.LayoutInflater;
                var rootView = GetRootView(activity) as ViewGroup;

                // With no activity, no root view or a finishing activity, nothing is shown, no
                // callbacks are wired and current stays as it was.
                if (rootView != null && layoutInflater != null && !activity.IsFinishing)
                {
                    var popup = layoutInflater.Inflate(Resource.Layout.layout_notification, rootView, false);

                    popup.FindViewById<TextView>(Resource.Id.notificationText).Text = notification.Message;

                    // Full width and wrap-content height; the last argument makes the popup
                    // focusable.
                    var popupWindow = new PopupWindow(popup, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent, true);

                    popupWindow.ContentView.SetBackgroundColor(new Color(ContextCompat.GetColor(currentActivity(), Resource.Color.ocean_700)));

                    System.Console.WriteLine("show popup window");
                    // Anchored to bottom centre, 50 pixels up from the bottom edge.
                    popupWindow.ShowAtLocation(rootView, GravityFlags.Bottom | GravityFlags.CenterHorizontal, 0, 50);

                    var closeButton = popup.FindViewById(Resource.Id.closeButton);

                    // Without the Cancellable flag, the close button is removed from the layout
                    // with Gone, not just hidden.
                    if (notification.Options.HasFlag(ENotificationOptions.Cancellable))
                    {
                        closeButton.SetOnClickListener(new ToastClickListener(() =>
                        {
                            notification.OnCancelled?.Invoke(notification);
                            DismissIfCurrent(notification);
                        }));
                    }
                    else
                    {
                        closeButton.Visibility = ViewStates.Gone;
                    }

                    // With Interactable, a tap anywhere on the popup body runs OnInteraction and
                    // then dismisses it.
                    if (notification.Options.HasFlag(ENotificationOptions.Interactable))
                    {
                        popup.SetOnClickListener(new ToastClickListener(() =>
                        {
                            notification.OnInteraction?.Invoke(notification);
                            DismissIfCurrent(notification);
                        }));
                    }

                    // Current state is recorded only after a successful show, so a later
                    // DismissIfCurrent can find this popup; one still showing is replaced, as Show
                    // may have read current before the earlier show recorded it.
                    this.popupWindow?.Dismiss();
                    this.popupWindow = popupWindow;
                    this.current = notification;

                    // The timer runs Expiry in milliseconds, for example 5 seconds gives 5000.
                    // OnExpired fires even if the notification was closed or replaced first; the
                    // dismiss after it acts only if the Id still matches.
                    new Handler(Looper.MainLooper).PostDelayed(() =>
                    {
                        Console.WriteLine("hide popup window");
                        notification.OnExpired?.Invoke(notification);
                        DismissIfCurrent(notification);
                    }, (long)notification.Expiry.TotalMilliseconds);
                }

            }));
        }

        private View GetRootView(Activity activity)
        {
            // Uses the root of the activity's content view first, and the decor view's root if
            // that lookup gives null.
            return activity?.FindViewById(Android.Resource.Id.Content)?.RootView
                ?? activity?.Window?.DecorView?.RootView;
        }
    }
}
