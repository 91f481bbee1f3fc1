/*
 * Adapts a playlist view model's items to a list with three row layouts (playlist track, single
 * track, album group), fast-scroll sections, selection tracking and drag reordering. Items holds
 * the rows in display order, and SetItemsSource replaces it with a copy of each new list. After
 * the copy, selection is reapplied from Selected, which keeps track values across list
 * replacements. Section lookups read the view model's IndexByGroup and GroupByIndex tables and
 * fall back to 0 when an index is out of range. During a drag, SwapItems exchanges two rows and
 * records the target in DragPosition, and GetView hides the row at that position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using KazooAndroid.Controls;
using Kazoo.Core;
using Kazoo.Core.Playlists;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.Droid.Views;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Platform;
using Java.Lang;
using String = Java.Lang.String;

namespace KazooAndroid
{
    public class AlbumGroupListAdapter : MvxAdapter, ISectionIndexer, IDraggableListAdapter
    {
        /// <summary>
        /// Source of the section tables and group headers used by the ISectionIndexer members.
        /// </summary>
        private readonly IPlaylistViewModel iPlaylistViewModel;

        public AlbumGroupListAdapter(Context context, IPlaylistViewModel aPlaylistViewModel, IMvxAndroidBindingContext bindingContext)
            : base(context, bindingContext)
        {
            iPlaylistViewModel = aPlaylistViewModel;

            // int.MinValue matches no row position, so GetView hides no row until a swap sets a
            // real position.
            DragPosition = int.MinValue;

            Items = new List<object>();
            Selected = new List<uint>();
        }

        /// <summary>
        /// Forwards to the base adapter's refresh, which makes the list ask for its views again,
        /// for example after SwapItems has reordered Items.
        /// </summary>
        public void NotifyDataSetChanged()
        {
            base.NotifyDataSetChanged();
        }

        /// <summary>
        /// Ids are reported as stable, and GetItemId supplies the row position as the id.
        /// </summary>
        public override bool HasStableIds
        {
            get { return true; }
        }

        /// <summary>
        /// A non-null aList must be an IList&lt;IPlaylistItem&gt;; any other type makes the as-cast
        /// yield null and ToList throw. On null, Items keeps its previous rows and those are bound
        /// again.
        /// </summary>
        protected override void SetItemsSource(IEnumerable aList)
        {
            if (aList != null)
            {
                // The copy lets SwapItems reorder rows without touching the caller's list.
                Items = (aList as IList<IPlaylistItem>).ToList<object>();
                // Each row whose track value is in the stored selection is marked selected.
                foreach (IPlaylistItem item in Items.Cast<IPlaylistItem>().Where(x => Selected.Contains(x.Track)))
                {
                    item.Selected = true;
                }
            }
            // The base is bound to Items itself, so GetView, Count and SwapItems all work on the
            // same list.
            base.SetItemsSource(Items);
        }

        public override Java.Lang.Object GetItem(int position)
        {
            // Each row must derive from Java.Lang.Object, or this cast throws.
            return (Java.Lang.Object)Items[position];
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        /// <summary>
        /// Maps a section to its first row through IndexByGroup; for example, with IndexByGroup [0,
        /// 5, 9], section 1 gives 5, while section 3 logs a warning and gives 0. A null table gives
        /// 0 without logging.
        /// </summary>
        public int GetPositionForSection(int sectionIndex)
        {
            if (iPlaylistViewModel.IndexByGroup != null && sectionIndex >= 0 && sectionIndex < iPlaylistViewModel.IndexByGroup.Count())
            {
                return iPlaylistViewModel.IndexByGroup[sectionIndex];
            }

            else if (iPlaylistViewModel.IndexByGroup != null)
            {
                if (sectionIndex >= iPlaylistViewModel.IndexByGroup.Count() || sectionIndex < 0)
                {
                    string log = string.Format("Warning: PlaylistView.GetPositionForSection - invalid index {0} for list {1}", sectionIndex, iPlaylistViewModel.IndexByGroup.Count());
                    Mvx.Resolve<IModel>().Log.Write(log);
                }
            }

            return 0;
        }

        /// <summary>
        /// The reverse lookup through GroupByIndex: for a row position it returns the section
        /// number stored at that index, and an out-of-range position logs a warning and gives 0.
        /// </summary>
        public int GetSectionForPosition(int position)
        {
            if (iPlaylistViewModel.GroupByIndex != null && position >= 0 && position < iPlaylistViewModel.GroupByIndex.Count())
            {
                return iPlaylistViewModel.GroupByIndex[position];
            }

            else if (iPlaylistViewModel.GroupByIndex != null)
            {
                if (position >= iPlaylistViewModel.GroupByIndex.Count() || position < 0)
                {
                    string log = string.Format("Warning: PlaylistView.GetSectionForPosition - invalid index {0} for list {1}", position, iPlaylistViewModel.GroupByIndex.Count());
                    Mvx.Resolve<IModel>().Log.Write(log);
                }
            }

            return 0;
        }

        /// <summary>
        /// Builds the fast-scroll labels, one per group header, in header order; GroupHeaders must
        /// be non-null and each header castable to Java.Lang.Object.
        /// </summary>
        public Java.Lang.Object[] GetSections()
        {
            Java.Lang.Object[] sections = new Java.Lang.Object[iPlaylistViewModel.GroupHeaders.Count];
            for (int i = 0; i < iPlaylistViewModel.GroupHeaders.Count; i++)
            {
                sections[i] = (Java.Lang.Object)iPlaylistViewModel.GroupHeaders[i];
            }
            return sections;
        }

        /// <summary>
        /// Wraps each string in a Java string so the array can cross to Java; a null list gives
        /// null rather than an empty array.
        /// </summary>
        static Java.Lang.Object[] CreateJavaStringArray(List<string> inputList)
        {
            if (inputList == null)
            {
                return null;
            }

            var outputList = new Java.Lang.Object[inputList.Count];
            for (int i = 0; i < inputList.Count; i++)
            {
                outputList[i] = new String(inputList[i]);
            }

            return outputList;
        }

        /// <summary>
        /// Type numbers 0, 1 and 2 match ViewTypeCount and the layouts chosen in GetBindableView.
        /// The track test runs first, so an item that is both kinds counts as a track.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            object rawItem = GetRawItem(position);

            if (rawItem is IPlaylistTrack)
            {
                return 0;
            }
            else if (rawItem is IPlaylistSingleTrack)
            {
                return 1;
            }
            else
            {
                return 2;
            }
        }

        /// <summary>
        /// Rows in the order shown, including any reordering from drags.
        /// </summary>
        public List<object> Items { get; set; }
        /// <summary>
        /// Track values of the selected rows; because selection is kept by track value, rows
        /// sharing one value are marked together on the next SetItemsSource.
        /// </summary>
        public List<uint> Selected { get; set; }

        /// <summary>
        /// Sets the row's own flag and keeps Selected free of duplicates, so selecting twice or
        /// clearing an unselected row leaves it unchanged.
        /// </summary>
        public void SetSelected(int aIndex, bool aSelected)
        {
            IPlaylistItem item = (IPlaylistItem)Items[aIndex];
            item.Selected = aSelected;

            if (aSelected)
            {
                if (!Selected.Contains(item.Track))
                {
                    Selected.Add(item.Track);
                }
            }
            else
            {
                if (Selected.Contains(item.Track))
                {
                    Selected.Remove(item.Track);
                }
            }
        }

        public override int ViewTypeCount
        {
            get { return 3; }
        }

        public int DragPosition { get; set; }

        public override View GetView(int aPosition, View aConvertView, ViewGroup aParent)
        {
            // The hidden row at DragPosition leaves a gap where the dragged row will land.
            // TranslationY is reset to 0 so a recycled view shows at its natural place.
            View v = base.GetView(aPosition, aConvertView, aParent);
            if (v != null)
            {
                v.Visibility = DragPosition == aPosition ? ViewStates.Invisible : ViewStates.Visible;
                v.TranslationY = 0;
            }

            return v;
        }

        public override int Count
        {
            get
            {
                // The count comes from Items rather than the base source, so it includes the
                // current reordering.
                return Items.Count();
            }
        }

        /// <summary>
        /// For example, dragging row 2 onto row 3 swaps them and sets DragPosition to 3, so the
        /// dragged row stays hidden at its new place. No change notification is raised here.
        /// </summary>
        public void SwapItems(int indexOne, int indexTwo)
        {
            object swapItem = Items[indexOne];
            Items[indexOne] = Items[indexTwo];
            Items[indexTwo] = swapItem;

            DragPosition = indexTwo;
        }

        /// <summary>
        /// templateId is ignored: the layout is picked by item type in the same order as
        /// GetItemViewType, so each view type always gets the same layout.
        /// </summary>
        protected override View GetBindableView(View convertView, object dataContext, ViewGroup parent, int templateId)
        {
            if(dataContext is IPlaylistTrack)
            {
                return base.GetBindableView(convertView, dataContext, parent, Resource.Layout.browse_ohplaylisttrackitem);
            }
            else if (dataContext is IPlaylistSingleTrack)
            {
                return base.GetBindableView(convertView, dataContext, parent, Resource.Layout.browse_ohplaylistsingletrackitem);
            }
            return base.GetBindableView(convertView, dataContext, parent, Resource.Layout.browse_ohplaylistalbumgroupitem);
        }
    }
}
