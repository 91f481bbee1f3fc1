/*
 * A frame layout that collapses or expands a scrolling content area when the layout, its text view
 * or its toggle icon is clicked. XML attributes supply the collapsed height (in dp, converted to
 * pixels) and the starting state. OnFinishInflate then finds the child views by id, wires their
 * clicks and sets the arrow icon. Each toggle flips the state, swaps the icon, resizes the scroll
 * container and raises Toggled. After each container layout change, the toggle is shown only when
 * the content is taller than the collapsed height plus the toggle.
 */
using System;
using Android.Content;
using Android.Content.Res;
using Android.Views;
using Android.Widget;
using Android.Util;

namespace KazooAndroid.Controls
{
    public class ExpandableLayout : FrameLayout
    {
        TextView iTextView;
        ImageView iToggle;
        ScrollView iContainer;
        int iCollapsedHeight;
        bool iIsCollapsed;

        public event EventHandler<EventArgs> Toggled;

        public ExpandableLayout(Context context) : base(context)
        {
            Init();
        }

        public ExpandableLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init();
            InitAttr(context, attrs);
        }

        public ExpandableLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Init();
            InitAttr(context, attrs);
        }

        void Init()
        {
            Clickable = true;
            Click += (s, e) => ToggleTextViewExpansion();
        }

        void InitAttr(Context aContext, IAttributeSet aAttrs)
        {
            TypedArray a = aContext.ObtainStyledAttributes(aAttrs, Resource.Styleable.ExpandableTextView);
            // The default of 0 keeps the toggle invisible, because ToggleVisibility requires a
            // positive collapsed height.
            iCollapsedHeight = Helper.DpToPx(a.GetInteger(Resource.Styleable.ExpandableTextView_collapsedHeight, 0));
            iIsCollapsed = a.GetBoolean(Resource.Styleable.ExpandableTextView_isCollapsed, false);
        }

        public bool IsCollaspsed
        {
            get { return iIsCollapsed; }
        }

        protected override void OnFinishInflate()
        {
            base.OnFinishInflate();
            iTextView = FindViewById<TextView>(Resource.Id.expandable_text);
            iTextView.Click += (s, e) => ToggleTextViewExpansion();
            iToggle = FindViewById<ImageView>(Resource.Id.expandable_toggle);
            iToggle.Click += (s, e) => ToggleTextViewExpansion();
            iContainer = FindViewById<ScrollView>(Resource.Id.scroll_container);
            iContainer.LayoutChange += (s, e) => ToggleVisibility();
            UpdateToggleIcon();
        }

        void ToggleVisibility()
        {
            var toggleHeight = FindViewById(Resource.Id.expandable_toggle).Height;
            var childHeight = iContainer.GetChildAt(0).Height;
            // Example: collapsed 100 px and toggle 24 px with 150 px of content gives 124 < 150,
            // so the toggle shows; 120 px of content hides it. Invisible still reserves the
            // toggle's space.
            if (childHeight > 0 && iCollapsedHeight > 0 && iCollapsedHeight + toggleHeight < childHeight)
            { iToggle.Visibility = ViewStates.Visible; }
            else
            { iToggle.Visibility = ViewStates.Invisible; }
        }

        void UpdateToggleIcon()
        {
            if (iIsCollapsed) { iToggle.SetImageDrawable(Resources.GetDrawable(Resource.Drawable.ic_arrow_drop_down_button)); }
            else { iToggle.SetImageDrawable(Resources.GetDrawable(Resource.Drawable.ic_arrow_drop_up_button)); }
        }

        void ToggleTextViewExpansion()
        {
            // The container is null until inflation finishes, so earlier clicks change nothing.
            if (iContainer != null)
            {
                iIsCollapsed = !iIsCollapsed;
                UpdateToggleIcon();
                // Expanding uses the scroll child's current height, so all content fits without
                // scrolling.
                int height = iIsCollapsed ? iCollapsedHeight : iContainer.GetChildAt(0).Height;
                // The new parameters replace the container's existing layout parameters and use
                // this layout's own width.
                iContainer.LayoutParameters = new FrameLayout.LayoutParams(Width, height);
                if (Toggled != null) { Toggled(this, new EventArgs()); }
            }
        }
    }
}
