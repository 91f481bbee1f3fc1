/*
 * Image view that loads its picture only once it has a layout size, asking for a URL sized to the
 * larger of its content width and height but at least 200 px. A URL set before layout, including
 * one from XML in the base constructor, is stored and then loaded from OnLayout; later URL changes
 * load at once.
 */
using System;

using Android.Content;
using Android.Util;
using Kazoo.Core;
using MvvmCross.Platform.Core;
using MvvmCross.Platform.Converters;
using Squareup.Picasso;

namespace KazooAndroid.Controls
{
    public class HeaderPicassoImageView : PicassoImageView
    {
        private const int kDefaultSize = 200;

        /// <summary>
        /// Reloads only when the layout bounds changed, so repeated layout passes at the same size
        /// do not restart the request.
        /// </summary>
        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            base.OnLayout(changed, left, top, right, bottom);
            if (!changed)
            {
                return;
            }
            LoadImage(ImageUrl);
        }

        /// <summary>
        /// Replaces the base loading, so no special-folder check is made; before layout the size is
        /// unknown and the stored ImageUrl is left for OnLayout.
        /// </summary>
        protected override void SetImageUrl(string aValue)
        {
            if (IsLaidOut)
            {
                LoadImage(aValue);
            }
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

        private void LoadImage(string rawUrl)
        {
            int width = Width - (PaddingLeft + PaddingRight);
            int height = Height - (PaddingTop + PaddingBottom);
            
            // Content of 150 by 300 px gives 300; content of 100 by 80 px gives the 200 floor.
            int size = Math.Max(kDefaultSize, Math.Max(width,height));

            string formattedUrl = string.IsNullOrEmpty(rawUrl) ? null : rawUrl;
            // if original doesn't contain size, add it
            if (CoreHelper.GetSize(rawUrl) == null)
            {
                formattedUrl = CoreHelper.AppendSize(formattedUrl, (uint)size, false);
            }
            Picasso.With(Context).CancelRequest(this);
            Picasso.With(Context).Load(formattedUrl)
                                .Placeholder(DefaultImage)
                                .Error(ErrorImage)
                                .Tag(Context)
                                .Into(this);
        }

        public HeaderPicassoImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public HeaderPicassoImageView(Context context) : base(context)
        {
        }
    }
}
