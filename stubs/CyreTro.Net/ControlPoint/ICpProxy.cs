// Stand-in for the maker's UPnP control point library (CyreTro.Net.ControlPoint): own code written
// from its callers in 020. See the README's "Stand-ins".
using System;

namespace CyreTro.Net.ControlPoint
{
    /// <summary>
    /// What every service proxy offers: subscribing to the service's events, and the callbacks for
    /// any change and for the initial event. Callbacks are set before Subscribe.
    /// </summary>
    public interface ICpProxy : IDisposable
    {
        void Subscribe();
        void Unsubscribe();
        void SetPropertyChanged(Action aPropertyChanged);
        void SetPropertyInitialEvent(Action aInitialEvent);
    }
}
