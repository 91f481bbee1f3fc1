using System;
using Kazoo.Core;

namespace KazooAndroid.Controls
{
    /// <summary>
    /// Knob geometry of a RotaryControl of the given size, turning about its centre. Angles are in
    /// degrees, clockwise, as View.Rotation takes them. A drag turns the hand with the finger and
    /// reports a step up for each kStepAngle turned clockwise, a step down for each turned back.
    /// The dial is the circle that fits the size; its ring (the bar and the ball) takes
    /// the outer kRingShare of the radius.
    /// </summary>
    public class RotaryTracker
    {
        private const double kStepAngle = 10;
        private const float kRingShare = 0.2f;

        private readonly float iCentreX;
        private readonly float iCentreY;
        private readonly float iInnerRadius;
        private double iLastAngle;
        private double iUnreported;
        private double iRotation;

        public RotaryTracker(int aWidth, int aHeight)
        {
            iCentreX = aWidth / 2f;
            iCentreY = aHeight / 2f;
            iInnerRadius = Math.Min(iCentreX, iCentreY) * (1 - kRingShare);
        }

        /// <summary>
        /// Starts a drag at the given point.
        /// </summary>
        public void Start(float aX, float aY)
        {
            iLastAngle = AngleOf(aX, aY);
            iUnreported = 0;
        }

        /// <summary>
        /// Moves the drag to the given point; gives the hand's new rotation.
        /// </summary>
        public double TrackMove(float aX, float aY, IRotaryControlListener aListener)
        {
            var angle = AngleOf(aX, aY);
            // the turn since the last point, the short way round
            var turn = Math.IEEERemainder(angle - iLastAngle, 360);
            iLastAngle = angle;
            iRotation += turn;
            iUnreported += turn;
            for (; iUnreported >= kStepAngle; iUnreported -= kStepAngle)
            {
                aListener?.IncrementStep();
            }
            for (; iUnreported <= -kStepAngle; iUnreported += kStepAngle)
            {
                aListener?.DecrementStep();
            }
            return iRotation;
        }

        public double StepUp()
        {
            return iRotation += kStepAngle;
        }

        public double StepDown()
        {
            return iRotation -= kStepAngle;
        }

        /// <summary>
        /// Whether the point is inside the dial's inner circle (within its ring), widened by aRadius.
        /// </summary>
        public bool IsWithinRadius(float aX, float aY, int aRadius)
        {
            var dx = aX - iCentreX;
            var dy = aY - iCentreY;
            var radius = (double)iInnerRadius + aRadius;
            return dx * dx + dy * dy <= radius * radius;
        }

        private double AngleOf(float aX, float aY)
        {
            return Math.Atan2(aY - iCentreY, aX - iCentreX) * 180 / Math.PI;
        }
    }
}
