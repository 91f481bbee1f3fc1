/*
 * A progress bar whose AnimatingProgress setter slides the bar from the last target to the new one
 * over 500 ms at linear speed instead of jumping. Each set cancels any running animation and
 * starts a new one. Detaching from the window cancels the animation in flight.
 */
using Android.Animation;
using Android.Content;
using Android.Util;
using Android.Views.Animations;
using Android.Widget;

using Java.Lang;

namespace KazooAndroid.Controls
{
    public class AnimatingProgressBar : ProgressBar
    {

        /// <summary>
        /// Holds the last target given to the setter, not the shown progress, so a new animation
        /// starts from there even if the previous one was cancelled midway.
        /// </summary>
        private int iCurrentValue;
        private ObjectAnimator iAnimator;

        public AnimatingProgressBar(Context context) : base(context)
        {
            Init();
        }

        public AnimatingProgressBar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init();
        }

        public AnimatingProgressBar(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Init();
        }

        void Init()
        {
        }

        /// <summary>
        /// Set this to animate the progress
        /// </summary>
        public int AnimatingProgress
        {
            get { return this.Progress; }
            set
            {
                if (iAnimator != null)
                    iAnimator.Cancel();

                iAnimator = ObjectAnimator.OfInt(Id, "progress", iCurrentValue, value);
                iAnimator.SetDuration(500);
                iAnimator.SetInterpolator(new LinearInterpolator());
                iAnimator.Update += (s, e) => { this.Progress = (int)iAnimator.GetAnimatedValue("progress"); };
                // When the animation ends, the bar is set to exactly this call's target value.
                iAnimator.AnimationEnd += (s, e) => { this.Progress = value; };
                iCurrentValue = value;
                iAnimator.Start();
            }
        }

        protected override void OnDetachedFromWindow()
        {
            base.OnDetachedFromWindow();
            if (iAnimator != null)
                iAnimator.Cancel();
        }
    }
}
