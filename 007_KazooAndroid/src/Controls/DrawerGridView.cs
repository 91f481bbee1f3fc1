/*
 * Grid view that centres its columns horizontally by setting a left padding each time it is
 * measured, so the width left over after whole columns and their gaps is split evenly on both
 * sides.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.Droid.Views;

namespace KazooAndroid.Controls
{
    public class DrawerGridView : MvxGridView
    {
        private Context iContext;
        private IAttributeSet iAttrs;
        
        public DrawerGridView(Context aContext, IAttributeSet aAttrs)
            :base(aContext, aAttrs)
        {
            iContext = aContext;
            iAttrs = aAttrs;            
        }

        /// <summary>
        /// Fits as many fixed-width columns as the offered width allows and pads half the remainder
        /// on the left; for example 1080 px offered, 300 px columns and a 10 dp spacing of 30 px
        /// give 3 columns using 960 px, so the left padding is 60. Padding is set before
        /// base.OnMeasure so the grid lays out with it.
        /// </summary>
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            int individualWidth = Resources.GetDimensionPixelSize(Resource.Dimension.drawer_thumbnail_column_width);
            int spacing = Helper.DpToPx(10);
            int totalScreenWidth = View.MeasureSpec.GetSize(widthMeasureSpec);
            int numOfColumns = totalScreenWidth / individualWidth;
            int totalWidthUsed = numOfColumns * individualWidth + (numOfColumns - 1) * spacing;
            int paddingWidth = (totalScreenWidth - totalWidthUsed)/2;
            SetPadding(paddingWidth,0,0,0);
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
        }

    }
}
