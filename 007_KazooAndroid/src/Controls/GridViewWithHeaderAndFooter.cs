using System;
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace KazooAndroid.Controls
{
    /// <summary>
    /// Grid with header and footer views that each take a whole row. The header and footer views
    /// are shown through a HeaderViewGridAdapter, which puts each of them in the first cell of its
    /// own row and leaves the other cells of that row empty.
    /// </summary>
    public class GridViewWithHeaderAndFooter : GridView
    {
        private readonly List<FixedViewInfo> iHeaders = new List<FixedViewInfo>();
        private readonly List<FixedViewInfo> iFooters = new List<FixedViewInfo>();

        public GridViewWithHeaderAndFooter(Context aContext, IAttributeSet aAttrs)
            : base(aContext, aAttrs)
        {
        }

        public GridViewWithHeaderAndFooter(IntPtr aHandle, JniHandleOwnership aTransfer)
            : base(aHandle, aTransfer)
        {
        }

        public void AddHeaderView(View aView)
        {
            Add(iHeaders, aView);
        }

        public void AddFooterView(View aView)
        {
            Add(iFooters, aView);
        }

        /// <summary>
        /// A plain adapter is wrapped with this grid's header and footer views, if it has any; a
        /// HeaderViewGridAdapter is set as it is.
        /// </summary>
        public override IListAdapter Adapter
        {
            get { return base.Adapter; }
            set
            {
                var wrap = iHeaders.Count + iFooters.Count > 0 && value != null && !(value is HeaderViewGridAdapter);
                base.Adapter = wrap ? new HeaderViewGridAdapter(iHeaders, iFooters, value, this) : value;
            }
        }

        private void Add(List<FixedViewInfo> aInfos, View aView)
        {
            var container = new FullWidthFixedViewLayout(Context, this);
            container.AddView(aView);
            aInfos.Add(new FixedViewInfo { view = aView, viewContainer = container, isSelectable = true });
            (Adapter as HeaderViewGridAdapter)?.notifyDataSetChanged();
        }

        /// <summary>
        /// A header or footer view, the container it is shown in, and the data it stands for.
        /// </summary>
        public class FixedViewInfo
        {
            public View view;
            public ViewGroup viewContainer;
            public Java.Lang.Object data;
            public bool isSelectable;
        }

        /// <summary>
        /// The container of a header or footer view; it spans the grid's width.
        /// </summary>
        public class FullWidthFixedViewLayout : FrameLayout
        {
            public FullWidthFixedViewLayout(Context aContext, GridView aGrid)
                : base(aContext)
            {
                Grid = aGrid;
            }

            public GridView Grid { get; }
        }

        /// <summary>
        /// Shows the header rows, then the wrapped adapter's items, then the footer rows. A header or
        /// footer is the first cell of its row; the other cells of that row, and the cells after the
        /// last item up to the end of its row, are empty.
        /// </summary>
        public class HeaderViewGridAdapter : BaseAdapter, IWrapperListAdapter
        {
            private readonly IList<FixedViewInfo> iHeaders;
            private readonly IList<FixedViewInfo> iFooters;
            private readonly GridView iGrid;

            public HeaderViewGridAdapter(IList<FixedViewInfo> aHeaders, IList<FixedViewInfo> aFooters, IListAdapter aAdapter, GridView aGrid)
            {
                iHeaders = aHeaders ?? new List<FixedViewInfo>();
                iFooters = aFooters ?? new List<FixedViewInfo>();
                WrappedAdapter = aAdapter;
                iGrid = aGrid;
            }

            public IListAdapter WrappedAdapter { get; }

            public int getHeadersCount()
            {
                return iHeaders.Count;
            }

            public int getNumColumns()
            {
                return Math.Max(1, iGrid.NumColumns);
            }

            public void notifyDataSetChanged()
            {
                NotifyDataSetChanged();
            }

            private int ItemCount
            {
                get { return WrappedAdapter?.Count ?? 0; }
            }

            /// <summary>
            /// The item cells, padded to whole rows when footers follow them.
            /// </summary>
            private int ItemCells
            {
                get
                {
                    var columns = getNumColumns();
                    return iFooters.Count == 0 ? ItemCount : (ItemCount + columns - 1) / columns * columns;
                }
            }

            public override int Count
            {
                get { return (iHeaders.Count + iFooters.Count) * getNumColumns() + ItemCells; }
            }

            public override Java.Lang.Object GetItem(int aPosition)
            {
                return At(aPosition, aInfo => aInfo?.data, aItem => WrappedAdapter.GetItem(aItem));
            }

            public override long GetItemId(int aPosition)
            {
                return At(aPosition, aInfo => -1L, aItem => WrappedAdapter.GetItemId(aItem));
            }

            /// <summary>
            /// An empty cell is an invisible view, so its row keeps its height.
            /// </summary>
            public override View GetView(int aPosition, View aConvertView, ViewGroup aParent)
            {
                return At(aPosition, aInfo => aInfo?.viewContainer ?? new View(aParent?.Context ?? iGrid.Context) { Visibility = ViewStates.Invisible },
                    aItem => WrappedAdapter.GetView(aItem, aConvertView, aParent));
            }

            /// <summary>
            /// Gives aFixed the header or footer of a cell (null for an empty cell), or aItem the
            /// wrapped adapter's position.
            /// </summary>
            private T At<T>(int aPosition, Func<FixedViewInfo, T> aFixed, Func<int, T> aItem)
            {
                var columns = getNumColumns();
                var headerCells = iHeaders.Count * columns;
                if (aPosition < headerCells)
                {
                    return aFixed(aPosition % columns == 0 ? iHeaders[aPosition / columns] : null);
                }
                var position = aPosition - headerCells;
                if (position < ItemCount)
                {
                    return aItem(position);
                }
                if (position < ItemCells)
                {
                    return aFixed(null);
                }
                position -= ItemCells;
                return aFixed(position % columns == 0 ? iFooters[position / columns] : null);
            }
        }
    }
}
