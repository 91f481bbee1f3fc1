/*
 * Image view that sizes each image request to the smaller side of its last measure spec, falling
 * back to 200 px before any measure. URLs the core helper finds a size in are rewritten to that
 * size; others are downscaled by Picasso to fit a square of that size.
 */
using System;

using Android.Content;
using Android.Util;
using Android.Views;
using Kazoo.Core;
using MvvmCross.Platform.Converters;
using MvvmCross.Platform.Core;
using Squareup.Picasso;

namespace KazooAndroid.Controls
{
    public class MediaPicassoImageView : PicassoImageView
    {
        private const int kDefaultSize = 200;
        private int iWidth;
        private int iHeight;

        public MediaPicassoImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public MediaPicassoImageView(Context context) : base(context)
        {
        }

        /// <summary>
        /// Spec sizes are recorded rather than the final measured size; an unspecified spec can
        /// report 0, which SetImageUrl treats as unknown.
        /// </summary>
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
            iWidth = MeasureSpec.GetSize(widthMeasureSpec);
            iHeight = MeasureSpec.GetSize(heightMeasureSpec);
        }

        protected override void SetImageUrl(string aValue)
        {
            Picasso.With(Context).CancelRequest(this);
            // A 300 by 200 spec gives 200; a URL set from XML arrives in the base constructor
            // before any measure, so both sides are 0 and 200 is used.
            int size = Math.Min(iWidth,iHeight);
            if (size == 0)
            {
                size = kDefaultSize;
            }
            if (!string.IsNullOrEmpty(aValue))
            {
                // see if there is a size to use
                if (CoreHelper.GetSize(aValue) != null)
                {
                    aValue = CoreHelper.AppendSize(aValue, (uint)size, false);
                    Picasso.With(Context)
                        .Load(aValue)
                        .Placeholder(DefaultImage)
                        .Error(ErrorImage)
                        .Tag(Context)
                        .Into(this);
                    return;
                }
                // Resize will adjust input image based on size
                Picasso.With(Context).Load(aValue)
                    .Resize(size,size)
                    .CenterInside()
                    .Placeholder(DefaultImage)
                    .Error(ErrorImage)
                    .Tag(Context)
                    .Into(this);
                return;
            }

            // An empty or null URL shows the default drawable directly, with no placeholder or
            // error image.
            Picasso.With(Context).Load(DefaultImage).Tag(Context).Into(this);
        }
        
        protected override int DefaultImage 
        {
            get 
            {
                return Resource.Drawable.activity_home_none;
            }
        }

        protected override int ErrorImage 
        {
            get 
            {
                return Resource.Drawable.NoPhotoAvailableMedium;
            }
        }
    }
}
