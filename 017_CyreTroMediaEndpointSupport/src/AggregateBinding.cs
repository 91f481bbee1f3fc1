/*
 * Creates one Binding per watchable, each calling the shared update action when its watchable
 * reports a change. A null or empty sequence instead runs the action once during construction.
 * Dispose disposes every binding and empties the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyreTro.Os.App;

namespace CyreTro.MediaEndpoint.Support
{
    public class AggregateBinding<T> : IDisposable
    {
        private readonly List<Binding<T>> iBindings;
        private readonly Action iUpdated;

        public AggregateBinding(IEnumerable<IWatchable<T>> aWatchables, Action aUpdated)
        {
            iUpdated = aUpdated;
            iBindings = new List<Binding<T>>();
            if (aWatchables != null && aWatchables.Count() > 0)
            {
                foreach (var w in aWatchables)
                {
                    // The reported value is ignored. A change in any watchable fires the same
                    // action, so the action must re-read whatever values it needs.
                    iBindings.Add(new Binding<T>(w, (v) => { iUpdated(); }));
                }
            }
            else
            {
                // If no bindings, call the updated action.
                iUpdated();
            }
        }
        
        public void Dispose()
        {
            foreach (var b in iBindings)
            {
                b.Dispose();
            }
            iBindings.Clear();
        }
    }
}
