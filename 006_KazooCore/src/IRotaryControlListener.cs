/*
 * Receives rotary-control events: a state change, plus single-step increments and decrements.
 */
namespace Kazoo.Core
{
    public interface IRotaryControlListener
    {
        void StateChanged(bool aState);
        void IncrementStep();
        void DecrementStep();
    }
}
