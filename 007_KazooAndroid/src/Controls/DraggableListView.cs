using Android.Animation;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Support.V4.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

using Kazoo.Core.Playlists;

using MvvmCross.Binding.Droid.Views;

using Java.Lang;

using GingerbreadGestureDetector = Android.Views.GestureDetector;
using ICommand = System.Windows.Input.ICommand;

using Color = Android.Graphics.Color;

namespace KazooAndroid.Controls
{
    /// <summary>
    /// List whose rows can be long-pressed and dragged to a new place; the drop raises a reorder
    /// command.
    /// </summary>
    public class DraggableListView : MvxListView, ITypeEvaluator, GingerbreadGestureDetector.IOnGestureListener
    {
        private System.Windows.Input.ICommand iItemReorder;

        private const int SMOOTH_SCROLL_AMOUNT_AT_EDGE = 15;
        private const int MOVE_DURATION = 150;
        private const int LINE_THICKNESS = 6;

        private int iTotalOffset;

        private bool iCellIsDrag;
        private bool iIsDragScrolling;
        private int iSmoothScrollAmountAtEdge;
        /// <summary>
        /// All item ids and coordinates use -1 to mean unset.
        /// </summary>
        private int iLastEventY = kInvalidId;
        private int iDownY = kInvalidId;
        private int iDownX = kInvalidId;
        private long iAboveItemId = kInvalidId;
        private long iDragItemId = kInvalidId;
        private long iInitDragItemId = kInvalidId;
        private long iBelowItemId = kInvalidId;
        private const int kInvalidId = -1;
        private BitmapDrawable iHoverCell;
        private Rect iHoverCellCurrentBounds;
        private Rect iHoverCellOriginalBounds;
        private int iActivePointerId = kInvalidPointerId;
        private const int kInvalidPointerId = -1;

        private bool iIsWaitingForScrollFinish = false;
        private ScrollState iScrollState;

        private View iDragView;
        private GingerbreadGestureDetector iDetector;

        private Context iContext;
        private delegate void ItemReorderHandler(object sender, System.EventArgs e);
        private event ItemReorderHandler OnItemReorder;

        public DraggableListView(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs)
        {
            init(aContext);
        }

        public void init(Context aContext)
        {
            iContext = aContext;
            iDetector = new GingerbreadGestureDetector(Context, this);

            DisplayMetrics metrics = aContext.Resources.DisplayMetrics;
            // The edge scroll step is divided by the screen density, so on a density 2 screen it
            // is 7 pixels.
            iSmoothScrollAmountAtEdge = (int)(SMOOTH_SCROLL_AMOUNT_AT_EDGE / metrics.Density);
        }

        private void HandleItemLongClick(object sender, AdapterView.ItemLongClickEventArgs e)
        {
        }
        private void HandleHoverAnimatorUpdate(object sender, ValueAnimator.AnimatorUpdateEventArgs e)
        {
            Invalidate();
        }
        private void HandleHoverAnimationStart(object sender, System.EventArgs e)
        {
            Enabled = false;
        }
        /// <summary>
        /// Runs when the hover cell has settled; the reorder is raised before the ids it reads are
        /// reset.
        /// </summary>
        private void HandleHoverAnimationEnd(object sender, System.EventArgs e)
        {
            OnItemReorder(this, new System.EventArgs());
            iAboveItemId = kInvalidId;
            iDragItemId = kInvalidId;
            iBelowItemId = kInvalidId;
            iHoverCell = null;
            Enabled = true;

            Invalidate();

            if (iDragView != null)
            {
                iDragView.Visibility = ViewStates.Visible;
            }
        }
        public bool OnDown(MotionEvent e)
        {
            return true;
        }

        public bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
        {
            return false;
        }

        public bool OnSingleTapUp(MotionEvent e)
        {
            return false;
        }

        /// <summary>
        /// The drag starts from the last down position, since the long-press event itself is not
        /// used for location.
        /// </summary>
        public void OnLongPress(MotionEvent e)
        {
            iTotalOffset = 0;
            int itemNum = PointToPosition(iDownX, iDownY);
            // Make sure the long click is on an item
            if (itemNum > -1)
            {
                // Get the position of the item in the List
                int position = itemNum - FirstVisiblePosition;
                ((IDraggableListAdapter)Adapter).DragPosition = itemNum;

                // Get the reference of the view at the touch position
                View selectedView = GetChildAt(position);
                // Get the id of the item in that view
                iDragItemId = Adapter.GetItemId(itemNum);
                // Save the drag item id
                iInitDragItemId = iDragItemId;

                // Remove the view from the list
                selectedView.Visibility = ViewStates.Invisible;

                // Make a "hover cell" to mimic the drag action
                iHoverCell = GetAndAddHoverView(selectedView);
                // Set cell is dragging to true
                iCellIsDrag = true;

                // Set the various id's to the correct values
                UpdateNeighborViewsForID(iDragItemId);
            }
        }

        public bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
        {
            return false;
        }
        public void OnShowPress(MotionEvent e)
        {

        }

        /// <summary>
        /// Creates the hover cell with the appropriate bitmap of and with proper bounds. Also adds a shadow around the hover cell.
        /// </summary>
        /// <returns>The add hover view.</returns>
        /// <param name="v">V.</param>
        private BitmapDrawable GetAndAddHoverView(View v)
        {
            // The hover cell starts exactly over the row it copies, in list coordinates.
            int width = v.Width;
            int height = v.Height;
            int top = v.Top;
            int left = v.Left;
            // Get the bitmap of the view with a border
            Bitmap b = GetBitmapWithBorder(v);
            BitmapDrawable drawable = new BitmapDrawable(Resources, b);

            // Set the initial bounds the same as that of the view
            iHoverCellOriginalBounds = new Rect(left, top, left + width, top + height);

            // Set the current hover cell initial bounds the same as that of the hover cell's
            iHoverCellCurrentBounds = new Rect(iHoverCellOriginalBounds);

            // Set the hover cell to the view's location
            drawable.SetBounds(left, top, left + width, top + height);

            return drawable;
        }

        /// <summary>
        /// Gets the bitmap of the view with a border.
        /// </summary>
        /// <returns>The bitmap with a border.</returns>
        /// <param name="v">V.</param>
        private Bitmap GetBitmapWithBorder(View v)
        {
            // Get a bitmap of the view
            Bitmap bitmap = GetBitmapFromView(v);
            // Pass the bitmap to a constructor for a blank canvas to be draw on
            Canvas can = new Canvas(bitmap);

            // Make a border
            Rect borderRect = new Rect(0, 0, bitmap.Width, bitmap.Height);

            // Set the paint colour and style
            Paint borderPaint = new Paint();
            // The stroke is drawn over the row's own bitmap, so the border sits inside its edges.
            borderPaint.SetStyle(Paint.Style.Stroke);
            borderPaint.StrokeWidth = LINE_THICKNESS;
            // Take the resource ID (color) from the app
            int idToColor = ContextCompat.GetColor(iContext, Resource.Color.mediabarOutlines);
            Color borderColor = new Color(idToColor);
            borderPaint.Color = borderColor;

            borderPaint.SetShadowLayer(10f, 2f, 2f, Color.Black);

            // Draw the bitmap to the canvas
            can.DrawBitmap(bitmap, 0, 0, null);
            // Draw the border on the canvas
            can.DrawRect(borderRect, borderPaint);

            return bitmap;
        }

        /// <summary>
        /// Gets the bitmap from view (draws a view to a canvas, that has been made from the passed view).
        /// </summary>
        /// <returns>The bitmap from view.</returns>
        /// <param name="v">V.</param>
        private static Bitmap GetBitmapFromView(View v)
        {
            // Bitmap creation can fail for zero-sized views or low memory; the error is logged and
            // null is returned.
            try
            {
                // Create an empty bitmap with the same dimensions as the passed view (v)
                Bitmap bitmap = Bitmap.CreateBitmap(v.Width, v.Height, Bitmap.Config.Argb8888);
                // Make an empty canvas with that empty bitmap
                Canvas can = new Canvas(bitmap);

                // Draw the user view to the canvas
                v.Draw(can);

                return bitmap;
            }
            catch (System.Exception e)
            {
                System.Console.WriteLine(e.Message);
            }

            return null;
        }

        /// <summary>
        /// Updates the neighbour views (above and below) for a particular view's passed ID.
        /// </summary>
        /// <param name="itemID">Item I.</param>
        private void UpdateNeighborViewsForID(long itemID)
        {
            // Neighbour ids are the adapter ids at positions one above and one below the drag row.
            int pos = GetPositionForID(itemID);

            iAboveItemId = Adapter.GetItemId(pos - 1);
            iBelowItemId = Adapter.GetItemId(pos + 1);
        }

        /// <summary>
        /// Gets the view from an ID
        /// </summary>
        /// <returns>View from I.</returns>
        /// <param name="itemID">Item I.</param>
        public View GetViewForID(long itemID)
        {
            // Only visible rows are searched, so an id scrolled off screen gives null.
            int firstVisiblePosition = FirstVisiblePosition;
            for (int i = 0; i < ChildCount; i++)
            {
                View v = GetChildAt(i);
                int position = firstVisiblePosition + i;
                if (Adapter.GetItemId(position) == itemID)
                {
                    return v;
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the position using an ID.
        /// </summary>
        /// <returns>Position for I.</returns>
        /// <param name="itemID">Item I.</param>
        public int GetPositionForID(long itemID)
        {
            View v = GetViewForID(itemID);
            if (v == null)
            {
                return kInvalidId;
            }
            else
            {
                return GetPositionForView(v);
            }
        }

        /// <summary>
        /// The hover cell is drawn after the children so it floats above the list.
        /// </summary>
        protected override void DispatchDraw(Canvas canvas)
        {
            base.DispatchDraw(canvas);
            if (iHoverCell != null)
            {
                iHoverCell.Draw(canvas);
            }
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            try
            {
                // The gesture detector sees every event first so it can detect the long press.
                iDetector.OnTouchEvent(e);

                switch (e.Action)
                {
                    case MotionEventActions.Down:

                        iDownX = (int)e.GetX();
                        iDownY = (int)e.GetY();
                        iActivePointerId = e.GetPointerId(0);
                        break;

                    case MotionEventActions.Move:
                        if (iActivePointerId != kInvalidPointerId)
                        {
                            int pointerIndex = e.FindPointerIndex(iActivePointerId);

                            // The Y of the active pointer is used so the hover cell tracks the
                            // finger that started.
                            iLastEventY = (int)e.GetY(pointerIndex);
                            int deltaY = iLastEventY - iDownY;

                            if (iCellIsDrag)
                            {
                                // Set the location of the bitmap drawable in the drawable object

                                iHoverCellCurrentBounds.OffsetTo(iHoverCellOriginalBounds.Left, iHoverCellOriginalBounds.Top + deltaY + iTotalOffset);

                                iHoverCell.SetBounds(iHoverCellCurrentBounds.Left, iHoverCellCurrentBounds.Top, iHoverCellCurrentBounds.Right, iHoverCellCurrentBounds.Bottom);

                                Invalidate();

                                HandleCellSwitch();

                                iIsDragScrolling = false;

                                HandleDragCellScroll();
                                // Returning false while dragging stops the base list from
                                // scrolling with the finger.
                                return false;
                            }
                        }
                        break;

                    case MotionEventActions.Up:
                        TouchEventsEnded();
                        break;
                    case MotionEventActions.Cancel:
                        TouchEventsCancelled();
                        break;
                }

            }
            catch (System.Exception ee)
            {
                System.Console.WriteLine("Error Processing OnTouchEvent in DynamicListView.cs - Message: {0}", ee.Message);
                System.Console.WriteLine("Error Processing OnTouchEvent in DynamicListView.cs - Stacktrace: {0}", ee.StackTrace);
            }

            // Non-drag events still reach the base list for normal scrolling and taps.
            return base.OnTouchEvent(e);
        }

        private void HandleDragCellScroll()
        {
            iIsDragScrolling = HandleDragCellScroll(iHoverCellCurrentBounds);
        }

        public ICommand ItemReorder
        {
            get { return iItemReorder; }
            // The reorder handler is attached only on the first set, so later sets swap the
            // command without adding handlers.
            set
            {
                if (iItemReorder == null)
                {
                    OnItemReorder += (s, e) =>
                    {
                        // Nothing runs when the item was dropped right below its original upper
                        // neighbour.
                        if (iInitDragItemId != iAboveItemId + 1)
                        {
                            object targetInsertAfter = null;

                            // Without an item above, a null target is passed in the reorder map.
                            if (iAboveItemId > kInvalidId)
                            {
                                targetInsertAfter = Adapter.GetRawItem((int)iAboveItemId);
                            }

                            System.Collections.Generic.List<uint> selected = ((IDraggableListAdapter)Adapter).Selected;
                            ItemReorder.Execute(new ReorderMap(targetInsertAfter, selected));
                            ClearSelected();
                        }
                    };
                }
                iItemReorder = value;
            }
        }

        /// <summary>
        /// Given a particular (x, y) boundary of a view, scrolls the view either up or down depending on if the view is reaching close to the top or bottom of the list by "iSmoothScrollAmountAtEdge".
        /// </summary>
        /// <returns><c>true</c>, if drag cell scroll was handled, <c>false</c> otherwise.</returns>
        /// <param name="r">The hover cell bounds.</param>
        public bool HandleDragCellScroll(Rect r)
        {
            int offset = ComputeVerticalScrollOffset();
            int height = Height;
            int extent = ComputeVerticalScrollExtent();
            int range = ComputeVerticalScrollRange();
            int hoverViewTop = r.Top;
            int hoverHeight = r.Height();

            // Scroll up only if the cell is at or above the top and the list is not already at its
            // start.
            if (hoverViewTop <= 0 && offset > 0)
            {
                // Scrolls the view up to show what is above the current top of the ListView
                SmoothScrollBy(-iSmoothScrollAmountAtEdge, 0);
                return true;
            }

            // Scroll down only if the cell reaches the bottom and the visible extent has not hit
            // the end of the range.
            if (hoverViewTop + hoverHeight >= height && (offset + extent) < range)
            {
                // Scrolls the ListView down to show what is below the current bottom of the ListView
                SmoothScrollBy(iSmoothScrollAmountAtEdge, 0);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Swaps the dragged row with a neighbour once the hover cell's top crosses that
        /// neighbour's top.
        /// </summary>
        private void HandleCellSwitch()
        {
            try
            {
                int deltaY = iLastEventY - iDownY;
                int hoverViewTop = iHoverCellOriginalBounds.Top + iTotalOffset + deltaY;

                View belowView = GetViewForID(iBelowItemId);
                View dragView = GetViewForID(iDragItemId);
                View aboveView = GetViewForID(iAboveItemId);

                bool isBelow = (belowView != null && hoverViewTop > belowView.Top);
                bool isAbove = (aboveView != null && hoverViewTop < aboveView.Top);

                bool switchPositions = (isBelow || isAbove);

                if (switchPositions)
                {

                    View swapView = isBelow ? belowView : aboveView;
                    int deltaYTranslate = GetViewForID(iDragItemId).Top - swapView.Top;

                    // The neighbour slides into the dragged row's old place over 100 ms.
                    ObjectAnimator animator = ObjectAnimator.OfFloat(swapView, "TranslationY", swapView.TranslationY, swapView.TranslationY + deltaYTranslate);
                    animator.SetDuration(100);

                    iDragItemId = GetPositionForView(swapView);
                    UpdateNeighborViewsForID(iDragItemId);


                    int dragItemPos = GetPositionForView(dragView);
                    int swapPos = GetPositionForView(swapView);

                    bool itemHasBeenSelected = IsListItemChecked(dragItemPos);
                    bool itemToSwapIsSelected = IsListItemChecked(swapPos);

                    // The adapter is refreshed only after the slide so rows do not jump
                    // mid-animation.
                    animator.AnimationEnd += (object sender, System.EventArgs e) =>
                    {
                        ((IDraggableListAdapter)Adapter).NotifyDataSetChanged();
                    };

                    ((IDraggableListAdapter)Adapter).SwapItems(dragItemPos, swapPos);

                    if (itemToSwapIsSelected != itemHasBeenSelected)
                    {
                        System.Console.WriteLine("Check");
                    }

                    animator.Start();
                }

            }
            catch (System.Exception e)
            {
                System.Console.WriteLine("Error Switching Cells in DynamicListView.cs - Message: {0}", e.Message);
                System.Console.WriteLine("Error Switching Cells in DynamicListView.cs - Stacktrace: {0}", e.StackTrace);
            }
        }

        private bool IsListItemChecked(int aPosition)
        {
            System.Collections.Generic.List<int> lChecked = new System.Collections.Generic.List<int>();
            SparseBooleanArray sp = CheckedItemPositions;
            // Scans the checked positions for a checked entry at this position.
            for (int i = 0; i < sp.Size(); i++)
            {
                if (sp.ValueAt(i) && aPosition == sp.KeyAt(i))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Unchecks every checked row after a reorder has been raised.
        /// </summary>
        private void ClearSelected()
        {
            System.Collections.Generic.List<int> lChecked = new System.Collections.Generic.List<int>();
            SparseBooleanArray sp = CheckedItemPositions;
            for (int i = 0; i < sp.Size(); i++)
            {
                if (sp.ValueAt(i))
                {
                    // Item is checked
                    SetItemChecked(sp.KeyAt(i), false);
                }
            }
        }

        /// <summary>
        /// Ends a drag by animating the hover cell into the dragged row's final place.
        /// </summary>
        private void TouchEventsEnded()
        {
            iDragView = GetViewForID(iDragItemId);
            if (iCellIsDrag || iIsWaitingForScrollFinish)
            {
                iCellIsDrag = false;
                iIsWaitingForScrollFinish = false;
                iIsDragScrolling = false;
                iActivePointerId = kInvalidPointerId;

                // Need to clean up the hover cell in the case where the drag scrolling motion receives a cancel
                // event before performing the next (below) handling of ending the movement.
                // This is caused by a conflict between low-level event handling here and the higher level gestures
                // recognition used by the parent ScrollView.
                // http://stackoverflow.com/q/29881208/693927
                if (iScrollState != ScrollState.Idle)
                {
                    // Treat this data as stale and unusable.
                    iIsWaitingForScrollFinish = true;
                    return;
                }

                ((IDraggableListAdapter)Adapter).DragPosition = int.MinValue;

                // The target is the dragged row's top, keeping the original left.
                iHoverCellCurrentBounds.OffsetTo(iHoverCellOriginalBounds.Left, iDragView.Top);

                // This list acts as the evaluator, so the bounds animate between the two
                // rectangles.
                ObjectAnimator hoverViewAnimator = ObjectAnimator.OfObject(iHoverCell, "Bounds", this, iHoverCellCurrentBounds);
                hoverViewAnimator.Update += HandleHoverAnimatorUpdate;
                hoverViewAnimator.AnimationStart += HandleHoverAnimationStart;
                hoverViewAnimator.AnimationEnd += HandleHoverAnimationEnd;
                hoverViewAnimator.Start();
            }
            else
            {
                TouchEventsCancelled();
            }
        }

        /// <summary>
        /// Interpolates each rectangle edge separately; at fraction 0.5 the tops 0 and 100 give 50.
        /// </summary>
        public Java.Lang.Object Evaluate(float fraction, Java.Lang.Object startValue, Java.Lang.Object endValue)
        {
            Rect startRect = startValue as Rect;
            Rect endRect = endValue as Rect;
            return new Rect(Interpolate(startRect.Left, endRect.Left, fraction), Interpolate(startRect.Top, endRect.Top, fraction), Interpolate(startRect.Right, endRect.Right, fraction), Interpolate(startRect.Bottom, endRect.Bottom, fraction));
        }

        public int Interpolate(int start, int end, float fraction)
        {
            return (int)(start + fraction * (end - start));
        }

        /// <summary>
        /// Drops the drag without animation and shows the hidden row again.
        /// </summary>
        private void TouchEventsCancelled()
        {
            iDragView = GetViewForID(iDragItemId);
            if (iCellIsDrag)
            {
                // Reset Values
                iAboveItemId = kInvalidId;
                iDragItemId = kInvalidId;
                iBelowItemId = kInvalidId;
                iHoverCell = null;

                Invalidate();
            }

            if (iDragView != null)
            {
                iDragView.Visibility = ViewStates.Visible;
            }

            // Re-enabled here because the hover animation start disables the list.
            Enabled = true;
            iCellIsDrag = false;
            iActivePointerId = kInvalidPointerId;
        }
    }
}
