/*
 * Adds suspend and resume to an MvvmCross view model by intercepting property change
 * notifications. While suspended, each changed property name is recorded once and its event is
 * swallowed. On resume the recorded names are raised again in first-change order and the record is
 * cleared. Suspend and Resume act only on a real state change, so repeated calls do nothing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using MvvmCross.Core.ViewModels;

namespace Kazoo.Core.ViewModels.Types
{
    public abstract class SuspendableMvxViewModel : MvxViewModel, ISuspendableViewModel
    {
        protected bool iIsSuspended;
        private List<string> iInterceptedPropertyChangedEvents;

        public bool IsSuspended
        {
            get
            {
                return iIsSuspended;
            }
        }

        public SuspendableMvxViewModel()
        {
            // Starts suspended, so notifications raised during construction and setup are held
            // until the first Resume.
            iIsSuspended = true;
            iInterceptedPropertyChangedEvents = new List<string>();
        }

        public void Suspend()
        {
            if (!iIsSuspended)
            {
                iIsSuspended = true;
                OnSuspend();
            }
        }

        public void Resume()
        {
            if (iIsSuspended)
            {
                // The flag is cleared before replaying, so the replayed events pass through the
                // interceptor instead of being recorded again.
                iIsSuspended = false;
                OnResume();

                // raise any notify property events that were intercepted previously
                foreach (var propertyName in iInterceptedPropertyChangedEvents)
                {
                    RaisePropertyChanged(propertyName);
                }
                iInterceptedPropertyChangedEvents.Clear();
            }
        }

        protected virtual void OnSuspend()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected override MvxInpcInterceptionResult InterceptRaisePropertyChanged(PropertyChangedEventArgs changedArgs)
        {
            if (iIsSuspended)
            {
                if (!iInterceptedPropertyChangedEvents.Contains(changedArgs.PropertyName))
                {
                    iInterceptedPropertyChangedEvents.Add(changedArgs.PropertyName);
                }

                return MvxInpcInterceptionResult.DoNotRaisePropertyChanged;
            }

            return base.InterceptRaisePropertyChanged(changedArgs);
        }
    }
}
