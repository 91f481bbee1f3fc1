/*
 * Recycler view that passes each touch to the base RecyclerView handling but then reports it as
 * not consumed, so the parent gets to handle the touch too.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using MvvmCross.Droid.Support.V7.RecyclerView;

namespace KazooAndroid.Controls
{
    public class ReadOnlyListViewRecycler : MvxRecyclerView
    {
        public ReadOnlyListViewRecycler(Context aContext, IAttributeSet aAttrs)
            :base(aContext, aAttrs)
        {            
        }
        
        public override bool OnTouchEvent(MotionEvent e)
        {
            base.OnTouchEvent(e);
            return false;
        }
    }
}
