/*
 * Places an IMvxAdapter of items inside the grid's header-and-footer adapter. It forwards binding
 * properties to the inner adapter and turns grid positions back into item positions.
 */
using System.Collections;
using System.Collections.Generic;

using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.Attributes;
using MvvmCross.Binding.Binders;
using MvvmCross.Binding.Droid.BindingContext;
using GridViewWithHeaderAndFooter = KazooAndroid.Controls.GridViewWithHeaderAndFooter;

namespace MvvmCross.Binding.Droid.Views
{
    public class MvxGridViewWithHeaderAdapter
        : GridViewWithHeaderAndFooter.HeaderViewGridAdapter
            , IMvxAdapter
    {
        readonly IMvxAdapter _adapter;
        /// <summary>
        /// Same as the full constructor, with an empty footer list.
        /// </summary>
        public MvxGridViewWithHeaderAdapter(IList<GridViewWithHeaderAndFooter.FixedViewInfo> headers, IMvxAdapter adapter, GridViewWithHeaderAndFooter gridView) : this(headers, new List<GridViewWithHeaderAndFooter.FixedViewInfo>(), adapter, gridView)
        {
        }

        public MvxGridViewWithHeaderAdapter(IList<GridViewWithHeaderAndFooter.FixedViewInfo> headers, IList<GridViewWithHeaderAndFooter.FixedViewInfo> footers, IMvxAdapter adapter, GridViewWithHeaderAndFooter gridView)
            : base(headers, footers, adapter, gridView)
        {
            _adapter = adapter;
        }

        /// <summary>
        /// Filled by MvxGridViewWithHeader.ItemsIndexList. This class only stores it.
        /// </summary>
        public uint[] IndexList { get; set; }

        public int DropDownItemTemplateId
        {
            get { return _adapter.DropDownItemTemplateId; }
            set { _adapter.DropDownItemTemplateId = value; }
        }

        public IEnumerable ItemsSource
        {
            get { return _adapter.ItemsSource; }
            set { _adapter.ItemsSource = value; }
        }

        public int ItemTemplateId
        {
            get { return _adapter.ItemTemplateId; }
            set { _adapter.ItemTemplateId = value; }
        }

        public override View GetDropDownView(int position, View convertView, ViewGroup parent)
        {
            // Drop-down views come from the inner adapter using the position as given, with no
            // header offset.
            return _adapter.GetDropDownView(position, convertView, parent);
        }

        public int GetPosition(object value)
        {
            return _adapter.GetPosition(value);
        }

        public object GetRawItem(int position)
        {
            // Each header takes up a full grid row of getNumColumns cells. With one header and 3
            // columns, grid position 5 becomes item 2.
            int headerOffset = (getHeadersCount() * getNumColumns());
            return _adapter.GetRawItem(position - headerOffset);
        }
    }
}
