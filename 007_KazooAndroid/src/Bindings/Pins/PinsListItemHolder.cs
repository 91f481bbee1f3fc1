/*
 * List row view that finds its child views from resource ids and shows either the artwork or the
 * placeholders, depending on whether the row is bound to an item. Setting an id property looks the
 * view up in Content when Content exists, and the matching view property stores it. The artwork,
 * placeholder image and placeholder text view setters set its visibility at once. The DataContext
 * override sets all three again on each rebind. The artwork is visible only with a data context,
 * and both placeholders only without one. The index text view is stored but its visibility is
 * never changed here.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.Droid.Views;

namespace KazooAndroid.Bindings.Pins
{
    public class PinsListItemHolder : MvxListItemView
    {
        ImageView artworkImageView;
        ImageView placeholderImageView;
        TextView indexTextView;
        TextView placeholderTextView;
        /// <summary>
        /// -1 marks an id that has not been set; because each setter returns early on an equal
        /// value, assigning -1 again does nothing.
        /// </summary>
        int artworkImageViewId = -1;
        int placeholderImageViewId = -1;
        int indexTextViewId = -1;
        int placeholderTextViewId = -1;

        public PinsListItemHolder(Context context, IMvxLayoutInflaterHolder layoutInflaterHolder, object dataContext, ViewGroup parent, int templateId) : base(context, layoutInflaterHolder, dataContext, parent, templateId)
        {
        }

        public int ArtworkImageViewId
        {
            get
            {
                return artworkImageViewId;
            }
            set
            {
                // Setting the same id again skips a repeat lookup and leaves the stored view as it
                // is.
                if (artworkImageViewId == value)
                {
                    return;
                }

                artworkImageViewId = value;

                // The view is looked up only at this point, so an id set while Content is null
                // leaves ArtworkImageView unset.
                if (Content != null)
                {
                    ArtworkImageView = Content.FindViewById<ImageView>(value);
                }
            }
        }

        public ImageView ArtworkImageView
        {
            get
            {
                return artworkImageView;
            }
            set
            {
                if (artworkImageView == value)
                {
                    return;
                }

                artworkImageView = value;
                // A row with no item, DataContext null, hides the artwork with Invisible, which
                // keeps its space in the layout.
                artworkImageView.Visibility = DataContext == null ? ViewStates.Invisible : ViewStates.Visible;
            }
        }

        public int IndexTextViewId
        {
            get
            {
                return indexTextViewId;
            }
            set
            {
                if (indexTextViewId == value)
                {
                    return;
                }

                indexTextViewId = value;

                if (Content != null)
                {
                    IndexTextView = Content.FindViewById<TextView>(value);
                }
            }
        }

        public TextView IndexTextView
        {
            get
            {
                return indexTextView;
            }
            set
            {
                if (indexTextView == value)
                {
                    return;
                }

                indexTextView = value;
            }
        }

        public int PlaceholderImageViewId
        {
            get
            {
                return placeholderImageViewId;
            }
            set
            {
                if (placeholderImageViewId == value)
                {
                    return;
                }

                placeholderImageViewId = value;

                if (Content != null)
                {
                    PlaceholderImageView = Content.FindViewById<ImageView>(value);
                }
            }
        }

        public ImageView PlaceholderImageView
        {
            get
            {
                return placeholderImageView;
            }
            set
            {
                if (placeholderImageView == value)
                {
                    return;
                }

                placeholderImageView = value;
                // The inverse of the artwork rule: the placeholder image is shown only while the
                // row has no item.
                placeholderImageView.Visibility = DataContext == null ? ViewStates.Visible : ViewStates.Invisible;
            }
        }

        public int PlaceholderTextViewId
        {
            get
            {
                return placeholderTextViewId;
            }
            set
            {
                if (placeholderTextViewId == value)
                {
                    return;
                }

                placeholderTextViewId = value;

                if (Content != null)
                {
                    PlaceholderTextView = Content.FindViewById<TextView>(value);
                }
            }
        }

        public TextView PlaceholderTextView
        {
            get
            {
                return placeholderTextView;
            }
            set
            {
                if (placeholderTextView == value)
                {
                    return;
                }

                placeholderTextView = value;
                placeholderTextView.Visibility = DataContext == null ? ViewStates.Visible : ViewStates.Invisible;
            }
        }

        /// <summary>
        /// Recycled rows move between empty and filled, so after the base class rebinds, the
        /// visibility of each cached view is set again from the new context.
        /// </summary>
        public override object DataContext { get => base.DataContext; set
            {
                base.DataContext = value;

                if (ArtworkImageView != null)
                {
                    ArtworkImageView.Visibility = DataContext == null ? ViewStates.Invisible : ViewStates.Visible;
                }

                if (PlaceholderImageView != null)
                {
                    PlaceholderImageView.Visibility = DataContext == null ? ViewStates.Visible : ViewStates.Invisible;
                }

                if (PlaceholderTextView != null)
                {
                    PlaceholderTextView.Visibility = DataContext == null ? ViewStates.Visible : ViewStates.Invisible;
                }
            }
        }
    }
}
