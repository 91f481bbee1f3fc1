using System.Collections.Generic;

namespace KazooAndroid.Controls
{
    /// <summary>
    /// The adapter of a DraggableListView: the row being dragged (int.MinValue when none), the
    /// selected items, and swapping two rows while a row is dragged over another.
    /// </summary>
    public interface IDraggableListAdapter
    {
        int DragPosition { get; set; }
        List<uint> Selected { get; }
        void NotifyDataSetChanged();
        void SwapItems(int aIndexOne, int aIndexTwo);
    }
}
