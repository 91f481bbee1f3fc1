/*
 * Button that clicks once when pressed and keeps clicking while held: Init, run by every
 * constructor, attaches a RepeatListener that repeats first after 500 ms and then every 200 ms,
 * and sets StartDelay and RepeatDelay to those same values.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace KazooAndroid.Controls
{
    public class HoldButton : Android.Widget.Button
    {
        public HoldButton(Context context) : base(context)
        {
            Init();
        }

        public HoldButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init();
        }

        public HoldButton(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Init();
        }

        void Init()
        {
            StartDelay = 500;
            RepeatDelay = 200;
            SetOnTouchListener(new RepeatListener(500, 200));
        }

        public int StartDelay { get; set; }

        public int RepeatDelay { get; set; }
    }
}
