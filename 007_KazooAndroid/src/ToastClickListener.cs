/*
 * Java click listener that runs a .NET action, used for the close button and body taps of
 * notification popups.
 */
using Android.Views;
using Core.Common.Notifications;
using Java.Lang;

namespace KazooAndroid
{
    public class ToastClickListener : Object, View.IOnClickListener
    {
        private INotification notification;
        private readonly System.Action onClick;

        public ToastClickListener(System.Action onClick)
        {
            this.onClick = onClick;
        }

        public void OnClick(View v)
        {
            this.onClick();
        }
    }
}
