/*
 * Image view that loads a URL with no placeholder or error image and clears itself when the URL is
 * empty.
 */
using Android.Content;
using Android.Util;
using Squareup.Picasso;

namespace KazooAndroid.Controls
{
    public class StaticPicassoImageView : PicassoImageView
    {
        public StaticPicassoImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public StaticPicassoImageView(Context context) : base(context)
        {
        }
        
        /// <summary>
        /// Overrides the base loading entirely, so DefaultImage and ErrorImage, which throw, are
        /// never read by this class, and special-folder URIs are loaded like any other URL.
        /// </summary>
        protected override void SetImageUrl(string aValue)
        {
            Picasso.With(Context).CancelRequest(this);
            if (!string.IsNullOrEmpty(aValue))
            {
                Picasso.With(Context).Load(aValue).Tag(Context).Into(this);
                return;
            }
            SetImageDrawable(null);
        }

        protected override int DefaultImage 
        {
            get 
            {
                throw new System.NotSupportedException();
            }
        }

       protected override int ErrorImage 
       {
           get 
           {
               throw new System.NotSupportedException();
           }
       }
    }
}
