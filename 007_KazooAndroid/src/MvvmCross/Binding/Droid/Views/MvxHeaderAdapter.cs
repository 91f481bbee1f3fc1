/*
 * Places an IMvxAdapter inside Android's HeaderViewListAdapter for list views with headers and
 * forwards binding properties to the inner adapter. It also implements ISectionIndexer for fast
 * scrolling, with fixed section labels and positions taken from an index list. Setting IndexList
 * keeps the start position of each section and expands the list, through
 * CoreHelper.ExplodeIndexList over Count, into a table from position to section. Both lookups
 * return 0 when no list is set. When an index is out of range they also log a warning through the
 * IModel resolved from MvvmCross.
 */
using System;
using System.Linq;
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


namespace MvvmCross.Binding.Droid.Views
{
    public class MvxHeaderAdapter
        : HeaderViewListAdapter
            , IMvxAdapter
            , ISectionIndexer
    {
        readonly IMvxAdapter _adapter;
        /// <summary>
        /// Same as the full constructor, with an empty footer list.
        /// </summary>
        public MvxHeaderAdapter(IList<ListView.FixedViewInfo> headers, IMvxAdapter adapter) : this(headers, new List<ListView.FixedViewInfo>(), adapter)
        {
        }

        public MvxHeaderAdapter(IList<ListView.FixedViewInfo> headers, IList<ListView.FixedViewInfo> footers, IMvxAdapter adapter)
            : base(headers, footers, adapter)
        {
            _adapter = adapter;
        }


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

        public View GetDropDownView(int position, View convertView, ViewGroup parent)
        {
            return _adapter.GetDropDownView(position, convertView, parent);
        }

        public int GetPosition(object value)
        {
            return _adapter.GetPosition(value);
        }

        public object GetRawItem(int position)
        {
            // Assumes one header row, so list position 1 is item 0.
            return _adapter.GetRawItem(position - 1);
        }

        /// <summary>
        /// Start position of each section, indexed by section.
        /// </summary>
        uint[] iIndexList;
        /// <summary>
        /// Section of each position, indexed by position.
        /// </summary>
        uint[] iIndexListByIndex;
        public uint[] IndexList
        {
            set
            {
                iIndexList = value;
                // Count is read when the list is assigned, so the table covers only the items
                // present then. It is not rebuilt if the items change later.
                iIndexListByIndex = Kazoo.Core.CoreHelper.ExplodeIndexList(Count, value).ToArray();
            }
        }


        // ISectionIndexer
        public int GetPositionForSection(int sectionIndex)
        {
            // Section i returns iIndexList[i]; with {0, 4, 9}, section 2 gives position 9.
            if (iIndexList != null && sectionIndex >= 0 && sectionIndex < iIndexList.Count())
            {
                return (int)iIndexList[sectionIndex];
            }
            else if (iIndexList != null)
            {
                if (sectionIndex >= iIndexList.Count() || sectionIndex < 0)
                {
                    string msg = string.Format("Warning: MvxHeaderAdapter.GetPositionForSection - invalid index {0} for list {1}", sectionIndex, iIndexList.Count());
                    MvvmCross.Platform.Mvx.Resolve<Kazoo.Core.IModel>().Log.Write(msg);
                }
            }
            return 0;
        }

        // ISectionIndexer
        public int GetSectionForPosition(int position)
        {
            // Looks up the position in the expanded table. With a table of length 12, position 12
            // is out of range, so a warning is logged and 0 returned.
            if (iIndexListByIndex != null && position >= 0 && position < iIndexListByIndex.Count())
            {
                return (int)iIndexListByIndex[position];
            }
            else if (iIndexListByIndex != null)
            {
                if (position >= iIndexListByIndex.Count() || position < 0)
                {
                    string msg = string.Format("Warning: MvxHeaderAdapter.GetSectionForPosition - invalid index {0} for list {1}", position, iIndexListByIndex.Count());
                    MvvmCross.Platform.Mvx.Resolve<Kazoo.Core.IModel>().Log.Write(msg);
                }
            }
            return 0;
        }

        // ISectionIndexer
        public Java.Lang.Object[] GetSections()
        {
            // Entry i of IndexList belongs to label i, which makes 28 labels: "#", A to Z, then
            // "+". Without an index list there are no sections.
            if (iIndexList != null)
            {
                return new Java.Lang.Object[] {
            new Java.Lang.String("#"),
            new Java.Lang.String("A"),
            new Java.Lang.String("B"),
            new Java.Lang.String("C"),
            new Java.Lang.String("D"),
            new Java.Lang.String("E"),
            new Java.Lang.String("F"),
            new Java.Lang.String("G"),
            new Java.Lang.String("H"),
            new Java.Lang.String("I"),
            new Java.Lang.String("J"),
            new Java.Lang.String("K"),
            new Java.Lang.String("L"),
            new Java.Lang.String("M"),
            new Java.Lang.String("N"),
            new Java.Lang.String("O"),
            new Java.Lang.String("P"),
            new Java.Lang.String("Q"),
            new Java.Lang.String("R"),
            new Java.Lang.String("S"),
            new Java.Lang.String("T"),
            new Java.Lang.String("U"),
            new Java.Lang.String("V"),
            new Java.Lang.String("W"),
            new Java.Lang.String("X"),
            new Java.Lang.String("Y"),
            new Java.Lang.String("Z"),
            new Java.Lang.String("+")};
            }
            else
            {
                return new Java.Lang.Object[] { };
            }
        }
    }
}
