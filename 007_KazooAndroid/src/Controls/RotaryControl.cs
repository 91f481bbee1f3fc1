/*
 * A RelativeLayout that works as a dial: touch gestures and two step buttons turn a child "hand"
 * view and report steps and a state toggle to a listener. Raw touches go through OnTouchEvent to a
 * GestureDetector that calls back into this class. OnDown starts the RotaryTracker at the touch
 * point, and each later OnScroll asks it for the angle to set on the hand. The up and down buttons
 * use the same tracker, so drags and button presses move one shared angle. The tracker is rebuilt
 * whenever the view's size changes.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidApp;
using Kazoo.Core;
using System;

namespace KazooAndroid.Controls
{
    public class RotaryControl : RelativeLayout, GestureDetector.IOnGestureListener, IJavaObject, IDisposable, Java.Interop.IJavaPeerable
    {
        private GestureDetector iGestureDetector;
        private float iDownX;
        private float iDownY;

        private IRotaryControlListener iListener;

        private const int kHandleSizeMultipler = 3;

        /// <summary>
        /// Initialise creates this before layout, when width and height are still 0. OnSizeChanged
        /// replaces it with one built from the real size.
        /// </summary>
        private RotaryTracker iTracker;
        private Context iContext;
        private int iWidth;
        private int iHeight;
        private bool iState;
        private int iInnerRadius;

        public RotaryControl(Android.Content.Context aContext)
          : base(aContext)
        {
            iContext = aContext;
            Initialise();
        }

        public RotaryControl(Android.Content.Context aContext, Android.Util.IAttributeSet aAttrs)
          : base(aContext, aAttrs)
        {
            iContext = aContext;
            Initialise();
        }

        public RotaryControl(Android.Content.Context aContext, Android.Util.IAttributeSet aAttrs, int aDefStyle)
          : base(aContext, aAttrs, aDefStyle)
        {
            iContext = aContext;
            Initialise();
        }

        protected override void OnFinishInflate()
        {
            base.OnFinishInflate();

            Button up = FindViewById<Button>(Resource.Id.rotary_up);
            Button down = FindViewById<Button>(Resource.Id.rotary_down);

            // The tracker advances one step and returns the new angle, which is set on the hand.
            // The listener is then told about the step. The null checks let the buttons turn the
            // hand even before SetListener is called.
            up.Click += (s, e) =>
            {
                var hand = base.FindViewById(Resource.Id.rotary_control_hand);
                hand.Rotation = (float)iTracker.StepUp();
                if (iListener != null)
                {
                    iListener.IncrementStep();
                }
            };

            down.Click += (s, e) =>
            {
                var hand = base.FindViewById(Resource.Id.rotary_control_hand);
                hand.Rotation = (float)iTracker.StepDown();
                if (iListener != null)
                {
                    iListener.DecrementStep();
                }
            };
        }

        public void SetListener(IRotaryControlListener aListener)
        {
            iListener = aListener;
        }

        /// <summary>
        /// The setter only forwards the value to the bar and ball children through TogglePressed.
        /// It does not set the base view's pressed state here.
        /// </summary>
        public override bool Pressed
        {
            set
            {
                TogglePressed(value);
            }
        }

        public override bool Enabled
        {
            set
            {
                ToggleEnabled(value);
            }
        }

        /// <summary>
        /// Setting State to true disables the bar and the value text, because Enabled becomes
        /// false. Setting it to false enables them again.
        /// </summary>
        public bool State
        {
            get
            {
                return iState;
            }
            set
            {
                iState = value;
                Enabled = !value;
            }
        }

        public UInt32 Value
        {
            get;
            set;
        }
        public UInt32 MaxValue
        {
            get;
            set;
        }


        /// <summary>
        /// A release is handled before the gesture detector sees the event. This clears the pressed
        /// look on every Up, even when the detector consumes the event.
        /// </summary>
        public override Boolean OnTouchEvent(MotionEvent e)
        {
            if (e.Action == MotionEventActions.Up)
            {
                OnUp(e);
            }
            if (iGestureDetector.OnTouchEvent(e))
            {
                return true;
            }

            return base.OnTouchEvent(e);
        }

        private void TogglePressed(bool aPressed)
        {
            ProgressBar bar = FindViewById(Resource.Id.rotary_control_bar) as ProgressBar;
            bar.Pressed = aPressed;

            View ball = FindViewById(Resource.Id.rotary_control_ball);
            ball.Pressed = aPressed;
        }

        private void ToggleEnabled(bool aEnabled)
        {
            ProgressBar bar = FindViewById(Resource.Id.rotary_control_bar) as ProgressBar;
            bar.Enabled = aEnabled;

            TextView val = FindViewById(Resource.Id.rotary_control_value) as TextView;
            val.Enabled = aEnabled;
        }

        private void OnUp(MotionEvent aE)
        {
            Pressed = false;
        }

        /// <summary>
        /// Returning true tells the GestureDetector to keep delivering the rest of this gesture,
        /// including scrolls and single taps. The down point becomes the tracker's starting
        /// position.
        /// </summary>
        public bool OnDown(MotionEvent e)
        {
            iDownX = e.GetX();
            iDownY = e.GetY();

            Pressed = true;

            iTracker.Start(iDownX, iDownY);

            return true;
        }

        public bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
        {
            return false;
        }

        public void OnLongPress(MotionEvent e)
        {

        }

        /// <summary>
        /// Only the latest point (e2) is passed to the tracker, together with the listener, and the
        /// returned angle is applied to the hand. The scroll distances are ignored.
        /// </summary>
        public bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
        {
            double value = iTracker.TrackMove(e2.GetX(), e2.GetY(), iListener);
            var hand = base.FindViewById(Resource.Id.rotary_control_hand);
            hand.Rotation = (float)value;
            return true;
        }

        public void OnShowPress(MotionEvent e)
        {
            //nothing to do
        }

        /// <summary>
        /// The state flips only when a listener is set and the tap falls within iInnerRadius of the
        /// tracker's centre. Unlike the State setter, this path does not change Enabled.
        /// </summary>
        public bool OnSingleTapUp(MotionEvent e)
        {
            if (iTracker.IsWithinRadius(e.GetX(), e.GetY(), iInnerRadius))
            {
                if (iListener != null)
                {
                    iState = !iState;
                    iListener.StateChanged(iState);
                }
            }

            return true;
        }

        /// <summary>
        /// Building a new tracker here drops any tracking that was in progress under the old size.
        /// </summary>
        protected override void OnSizeChanged(int aWidth, int aHeight, int aOldWidth, int aOldHeight)
        {
            base.OnSizeChanged(aWidth, aHeight, aOldWidth, aOldHeight);
            iWidth = aWidth;
            iHeight = aHeight;
            iTracker = new RotaryTracker(iWidth, iHeight);
        }

        private void SetTextValue(String aText)
        {
            TextView text = (TextView)FindViewById(Resource.Id.rotary_control_value);
            text.SetText(aText, TextView.BufferType.Normal);
        }

        private void Initialise()
        {
            // The detector calls back into this instance through its IOnGestureListener methods.
            iGestureDetector = new GestureDetector(Context, this);
            iTracker = new RotaryTracker(iWidth, iHeight);
            // A ViewGroup skips its own drawing by default, and clearing this flag lets the layout
            // take part in the draw pass.
            SetWillNotDraw(false);
        }
    }
}
