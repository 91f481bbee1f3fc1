/*
 * Supplies Android fast-scroll section lookups for an MvvmCross-bound alternating list, using
 * index data from the media endpoint view model. Each time the items source is set, it rebuilds
 * two tables from the view model: section to start position, and position to section. When the
 * view model has no index list, both tables are cleared and no sections are offered. Out-of-range
 * lookups are logged and answered with 0.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Platform;
using Kazoo.Core;
using Kazoo.Core.ValueConverters;
using System;
using System.Collections.Generic;
using System.Linq;
using Kazoo.Core.ViewModels.Types;
using CyreTro.Os.App;
using KazooAndroid.Controls;

namespace KazooAndroid
{
    public class IndexListAdapter : AlternatingListAdapter, ISectionIndexer
    {
        /// <summary>
        /// Each entry is read as the list position where that section starts. It is null when the
        /// view model has no index list.
        /// </summary>
        private IList<uint> iIndexList;
        /// <summary>
        /// Read as a position-to-section table. It is built with the snapshot's item count, so it
        /// has one slot per list row.
        /// </summary>
        private IList<uint> iIndexListByIndex;
        private Context iContext;

        private readonly IMediaEndpointViewModel iMediaEndpointViewModel;

        public IndexListAdapter(Context aContext, IMvxAndroidBindingContext aBindingContext, IMediaEndpointViewModel aMediaEndpointViewModel)
            : base(aContext, aBindingContext)
        {
            iContext = aContext;
            iMediaEndpointViewModel = aMediaEndpointViewModel;
        }

        protected override void SetItemsSource(System.Collections.IEnumerable value)
        {
            if (iMediaEndpointViewModel.HasIndexList == true)
            {
                var ilist = iMediaEndpointViewModel.IndexList;
                // ToList copies the entries, so later lookups don't enumerate the view model's
                // collection again.
                iIndexList = ilist.ToList();

                iIndexListByIndex = CoreHelper.ExplodeIndexList(iMediaEndpointViewModel.Snapshot.Count, ilist.ToArray());
            }
            else
            {
                iIndexList = null;
                iIndexListByIndex = null;
            }

            // The base call comes after the tables are rebuilt, so they already match the new
            // items when the base adapter takes them.
            base.SetItemsSource(value);
        }


        public int GetPositionForSection(int sectionIndex)
        {
            // For example, with 28 sections, index 2 returns the stored start position. Index 28
            // or -1 falls through to the warning below.
            if (iIndexList != null && sectionIndex >= 0 && sectionIndex < iIndexList.Count())
            {
                return (int)iIndexList[sectionIndex];
            }

            if (iIndexList != null)
            {
                if (sectionIndex >= iIndexList.Count() || sectionIndex < 0)
                {
                    var lString = string.Format("Warning: IndexedListAdapter.GetPositionForSection - invalid index {0} for list {1}", sectionIndex, iIndexList.Count());
                    Mvx.Resolve<IModel>().Log.Write(lString);
                }
            }

            // Also reached without logging when there is no index list, so the scroller stays at
            // the top.
            return 0;
        }

        public int GetSectionForPosition(int position)
        {
            if (iIndexListByIndex != null && position >= 0 && position < iIndexListByIndex.Count())
            {
                return (int)iIndexListByIndex[position];
            }

            if (iIndexListByIndex != null)
            {
                if (position >= iIndexListByIndex.Count() || position < 0)
                {
                    var lString = string.Format("Warning: IndexedListAdapter.GetSectionForPosition - invalid index {0} for list {1}", position, iIndexListByIndex.Count());
                    Mvx.Resolve<IModel>().Log.Write(lString);
                }
            }

            return 0;
        }

        public Java.Lang.Object[] GetSections()
        {
            if (iIndexList != null)
            {
                // These are 28 labels: "#", A to Z, then "+". The section indexes passed to
                // GetPositionForSection are positions in this array.
                return new Java.Lang.Object[] { "#", "A", "B", "C", "D", "E", "F", "G", "H", "I", "J", "K", "L", "M", "N", "O", "P", "Q", "R", "S", "T", "U", "V", "W", "X", "Y", "Z", "+" };
            }
            else
            {
                // An empty array offers no sections when the view model has no index list.
                return new Java.Lang.Object[0];
            }
        }
    }
}
