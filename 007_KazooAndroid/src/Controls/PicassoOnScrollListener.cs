/*
 * Pauses Picasso requests tagged with its Context while a list flings and resumes them when the
 * list stops or is dragged by touch, so images for rows flung past are not loaded.
 */
using Android.Widget;
using Android.Content;
using Android.Runtime;
using Java.Lang;

namespace KazooAndroid.Controls
{
    public class PicassoOnScrollListener : Java.Lang.Object, AbsListView.IOnScrollListener
    {
        private readonly Context iContext;
        public PicassoOnScrollListener(Context aContext)
        {
            iContext = aContext;
        }

        public void OnScroll(AbsListView view, int firstVisibleItem, int visibleItemCount, int totalItemCount)
        {
        }

        public void OnScrollStateChanged(AbsListView view, ScrollState scrollState)
        {
            var lPicasso = Squareup.Picasso.Picasso.With(iContext);
            // Any other state, that is a fling, pauses.
            if (scrollState == ScrollState.Idle || scrollState == ScrollState.TouchScroll)
            {
                lPicasso.ResumeTag(iContext);
            }
            else
            {
                lPicasso.PauseTag(iContext);
            }
        }
    }
}
