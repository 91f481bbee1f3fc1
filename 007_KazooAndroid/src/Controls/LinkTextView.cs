/*
 * Text view drawn underlined, as a link would be.
 */
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Widget;

namespace KazooAndroid.Controls
{
    class LinkTextView : TextView
    {
        public LinkTextView(Context context) : base(context)
        {
            Init();
        }

        public LinkTextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init();
        }

        public LinkTextView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Init();
        }

        void Init()
        {
            // ORing in the flag keeps any paint flags already set instead of replacing them.
            PaintFlags = PaintFlags | PaintFlags.UnderlineText; 
        }
    }
}
