/*
 * Abstract image view that loads a URL into itself with Picasso whenever ImageUrl is set, leaving
 * subclasses to pick the placeholder and error drawables or to override the loading. Setting
 * ImageUrl stores the value and then calls the virtual SetImageUrl. Every request is tagged with
 * the Context so the scroll listener can pause and resume them together.
 */
using Android.Content;
using Android.Util;
using Android.Widget;
using MvvmCross.Platform.Core;
using CyreTro.Os.App;
using Squareup.Picasso;
using LinkedHashMap = Java.Util.LinkedHashMap;

namespace KazooAndroid.Controls
{
    public abstract class PicassoImageView : ImageView
    {
        private string iImageUrl;

        // Picasso
        protected abstract int DefaultImage { get; }
        protected abstract int ErrorImage { get; }

        protected PicassoImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            // Reads the MvvmCross image-view styleable group so a source binding written as an XML
            // attribute becomes the initial ImageUrl; this runs the subclass's SetImageUrl before
            // the subclass constructor body.
            var attributes = context.ObtainStyledAttributes(attrs, MvxSingleton<MvvmCross.Binding.Droid.ResourceHelpers.IMvxAndroidBindingResource>.Instance.ImageViewStylableGroupId);
            var n = attributes.IndexCount;
            for (var i = 0; i < n; ++i)
            {
                var attr = attributes.GetIndex(i);
                if (attr == MvxSingleton<MvvmCross.Binding.Droid.ResourceHelpers.IMvxAndroidBindingResource>.Instance.SourceBindId)
                {
                    ImageUrl = attributes.GetString(attr);
                }
            }
            attributes.Recycle();
        }

        protected PicassoImageView(Context context) : base(context)
        {
        }

        public string ImageUrl
        {
            get
            {
                return iImageUrl;
            }

            set
            {
                iImageUrl = value;
                SetImageUrl(value);
            }
        }

        protected virtual void SetImageUrl(string aValue)
        {
            // Cancelling first stops an older request from finishing later and overwriting the new
            // image.
            Picasso.With(Context).CancelRequest(this);
            if (SpecialUri.IsSpecialFolderUri(aValue))
            {
                Picasso.With(Context).Load(SpecialFolderImage).Tag(Context).Into(this);
                return;
            }

            if (!string.IsNullOrEmpty(aValue))
            {
                Picasso.With(Context).Load(aValue)
                    .Placeholder(DefaultImage)
                    .Error(ErrorImage)
                    .Tag(Context)
                    .Into(this);
                return;
            }

            Picasso.With(Context).Load(DefaultImage).Tag(Context).Into(this);
        }

        protected int SpecialFolderImage 
        {
            get 
            {
                return Resource.Drawable.artwork_folder;
            }
        }

    }
}
