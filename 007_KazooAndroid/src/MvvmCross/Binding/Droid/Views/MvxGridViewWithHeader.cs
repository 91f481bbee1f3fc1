/*
 * A grid view with an optional header and footer, each inflated through MvvmCross binding from the
 * layout_header and layout_footer ids in the GridView styleable. It offers ItemsSource,
 * ItemTemplateId, ItemClick and ItemLongClick as bindable properties. The layout constructor reads
 * the attributes and builds the header and footer FixedViewInfo lists. It then installs an
 * MvxGridViewWithHeaderAdapter that wraps an MvxAdapter for the items and shares those lists. Item
 * commands receive items from the wrapper's GetRawItem, which removes the header cells from the
 * grid position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

using Android.Content;
using Android.Content.Res;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using KazooAndroid.Controls;
using GridViewWithHeaderAndFooter = KazooAndroid.Controls.GridViewWithHeaderAndFooter;

using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.Attributes;

namespace MvvmCross.Binding.Droid.Views
{
    /// <summary>
    /// Register makes the class known to Java under this name, so layout XML can use it.
    /// </summary>
    [Register("MvxGridViewWithHeader")]
    public class MvxGridViewWithHeader
        : GridViewWithHeaderAndFooter
    {
        /// <summary>
        /// Means "no header or footer layout". GetResourceId returns it when the attribute is
        /// missing, and GetBoundView returns null for it.
        /// </summary>
        const int DEFAULT_HEADER_ID = -1;

        int _footerId;
        int _headerId;

        /// <summary>
        /// Built once in the layout constructor and handed to the wrapper adapter. An empty list
        /// means no header or footer.
        /// </summary>
        IList<GridViewWithHeaderAndFooter.FixedViewInfo> _headerViewInfos;
        IList<GridViewWithHeaderAndFooter.FixedViewInfo> _footerViewInfos;

        /// <summary>
        /// The wrapper that is installed as Adapter. ItemsIndexList casts it back to
        /// MvxGridViewWithHeaderAdapter.
        /// </summary>
        IMvxAdapter iHeaderAdapter;
        View iHeaderView;
        MvxAdapter adapter;

        public MvxGridViewWithHeader(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            adapter = new MvxAdapter(context);
            // Must run before GetHeaders and GetFooters, because they read _headerId and
            // _footerId.
            ApplyAttributes(context, attrs);
            int itemTemplateId = MvxAttributeHelpers.ReadListItemTemplateId(context, attrs);
            adapter.ItemTemplateId = itemTemplateId;
            _headerViewInfos = GetHeaders();
            _footerViewInfos = GetFooters();

            iHeaderAdapter = new MvxGridViewWithHeaderAdapter(_headerViewInfos, _footerViewInfos, adapter, this);
            // Assigns through the new Adapter setter, which copies ItemsSource and ItemTemplateId
            // only when an earlier adapter exists.
            this.Adapter = iHeaderAdapter;
        }

        /// <summary>
        /// Used when the runtime wraps an existing Java object. Adapters, ids and header lists stay
        /// unset here.
        /// </summary>
        public MvxGridViewWithHeader(IntPtr handle, global::Android.Runtime.JniHandleOwnership jni)
            : base(handle, jni)
        {
        }

        /// <summary>
        /// Inflates the header and footer ids only when the constructor did not already build them
        /// into _headerViewInfos and _footerViewInfos.
        /// </summary>
        protected override void OnFinishInflate()
        {
            base.OnFinishInflate();

            View header = _headerViewInfos == null ? GetBoundView(_headerId) : null;
            if (header != null)
            {
                AddHeaderView(header);
            }

            View footer = _footerViewInfos == null ? GetBoundView(_footerId) : null;
            if (footer != null)
            {
                AddFooterView(footer);
            }
        }

        /// <summary>
        /// Null when no header layout was given.
        /// </summary>
        public View HeaderView { get { return iHeaderView; } }

        public IEnumerable<uint> ItemsIndexList
        {
            set
            {
                // This property can only be set. Null is ignored; otherwise the sequence is copied
                // into an array on the wrapper adapter.
                if (value != null)
                    (iHeaderAdapter as MvxGridViewWithHeaderAdapter).IndexList = value.ToArray();
            }
        }

        void ApplyAttributes(Context c, IAttributeSet attrs)
        {
            // If the attribute is missing, each id keeps DEFAULT_HEADER_ID. The using block
            // disposes the TypedArray.
            _headerId = DEFAULT_HEADER_ID;
            _footerId = DEFAULT_HEADER_ID;

            using (var a = c.ObtainStyledAttributes(attrs, KazooAndroid.Resource.Styleable.GridView))
            {
                _headerId = a.GetResourceId(KazooAndroid.Resource.Styleable.GridView_layout_header, DEFAULT_HEADER_ID);

                _footerId = a.GetResourceId(KazooAndroid.Resource.Styleable.GridView_layout_footer, DEFAULT_HEADER_ID);
            }
        }

        /// <summary>
        /// Gives either an empty list or a single entry: the bound view placed inside a full-width
        /// container frame.
        /// </summary>
        IList<GridViewWithHeaderAndFooter.FixedViewInfo> GetFixedViewInfos(int id)
        {
            var viewInfos = new List<GridViewWithHeaderAndFooter.FixedViewInfo>();
            View view = GetBoundView(id);
            if (view != null)
            {
                var layoutParams = view.LayoutParameters;
                if (layoutParams == null)
                {
                    // A view without layout params fills its parent in both directions.
                    layoutParams = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
                }

                FrameLayout container = new GridViewWithHeaderAndFooter.FullWidthFixedViewLayout(Context, this);
                if (layoutParams != null)
                {
                    // The view gets FrameLayout params inside its container. The container gets
                    // AbsListView params of the same size, because it becomes a child of the grid.
                    view.LayoutParameters = new FrameLayout.LayoutParams(layoutParams.Width, layoutParams.Height);
                    container.LayoutParameters = new AbsListView.LayoutParams(layoutParams.Width, layoutParams.Height);
                }

                container.AddView(view);
                GridViewWithHeaderAndFooter.FixedViewInfo headerInfo = new GridViewWithHeaderAndFooter.FixedViewInfo()
                {
                    view = view,
                    viewContainer = container,
                    data = null,
                    isSelectable = true
                };

                // Set only by the header build, so HeaderView returns the header view.
                if (id == _headerId)
                {
                    // If the header and footer use the same layout id, building the footer also
                    // passes this test, and iHeaderView ends up as the footer's view.
                    iHeaderView = view;
                }

                viewInfos.Add(headerInfo);
            }
            return viewInfos;
        }

        IList<GridViewWithHeaderAndFooter.FixedViewInfo> GetHeaders()
        {
            return GetFixedViewInfos(_headerId);
        }

        IList<GridViewWithHeaderAndFooter.FixedViewInfo> GetFooters()
        {
            return GetFixedViewInfos(_footerId);
        }

        View GetBoundView(int id)
        {
            if (id == DEFAULT_HEADER_ID)
            {
                return null;
            }

            // Inflates through the current MvvmCross binding context, so bindings in the header or
            // footer layout are created as part of inflation.
            return MvxAndroidBindingContextHelpers.Current().BindingInflate(id, null);
        }

        public new IMvxAdapter Adapter
        {
            // Returns null when the base adapter is not an IMvxAdapter.
            get { return base.Adapter as IMvxAdapter; }
            set
            {
                var adapter = Adapter;
                // Setting the same instance again does nothing.
                if (adapter == value)
                    return;

                if (adapter != null && value != null)
                {
                    // When one adapter replaces another, the bound items and template move over to
                    // the new one.
                    value.ItemsSource = adapter.ItemsSource;
                    value.ItemTemplateId = adapter.ItemTemplateId;
                }

                base.Adapter = value;
            }
        }

        [MvxSetToNullAfterBinding]
        public IEnumerable ItemsSource
        {
            // Both properties pass through Adapter, so an adapter must be present before they are
            // used.
            get { return Adapter.ItemsSource; }
            set { Adapter.ItemsSource = value; }
        }

        public int ItemTemplateId
        {
            get { return Adapter.ItemTemplateId; }
            set { Adapter.ItemTemplateId = value; }
        }

        ICommand _itemClick;
        public new ICommand ItemClick
        {
            // The click handler reads this property when a click happens, so the most recently set
            // command is the one that runs.
            get { return _itemClick; }
            set
            {
                _itemClick = value;
                if (_itemClick != null)
                    EnsureItemClickOverloaded();
            }
        }

        bool _itemClickOverloaded;
        void EnsureItemClickOverloaded()
        {
            // The flag stops the base event handler from being added twice when the command is
            // reassigned. Setting null leaves the handler in place, and ExecuteCommandOnItem then
            // ignores the null command.
            if (_itemClickOverloaded)
                return;

            _itemClickOverloaded = true;
            base.ItemClick += (sender, args) => ExecuteCommandOnItem(ItemClick, args.Position);
        }

        ICommand _itemLongClick;
        public new ICommand ItemLongClick
        {
            get { return _itemLongClick; }
            set
            {
                _itemLongClick = value;
                if (_itemLongClick != null)
                    EnsureItemLongClickOverloaded();
            }
        }

        bool _itemLongClickOverloaded;
        void EnsureItemLongClickOverloaded()
        {
            // Same once-only hookup as EnsureItemClickOverloaded, but for long clicks.
            if (_itemLongClickOverloaded)
                return;

            _itemLongClickOverloaded = true;
            base.ItemLongClick += (sender, args) => ExecuteCommandOnItem(ItemLongClick, args.Position);
        }

        protected virtual void ExecuteCommandOnItem(ICommand command, int position)
        {
            if (command == null)
                return;

            // The grid position is turned into an item through the wrapper's header offset. A null
            // item or a false CanExecute stops before Execute.
            var item = Adapter.GetRawItem(position);
            if (item == null)
                return;
            if (!command.CanExecute(item))
                return;

            command.Execute(item);
        }
    }
}
