/*
 * Turns an update state into true when it is one of a set fixed at construction, so a binding can
 * show a view only in those states. The single-state constructor wraps its argument in a
 * one-element array.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Kazoo.Core.Configuration.DeviceUpdates.ViewModels;
using MvvmCross.Platform.Converters;

namespace Kazoo.Core.Configuration.DeviceUpdates.ValueConverters
{
    public class UpdatableDeviceViewModelStateConverter : MvxValueConverter<EUpdatableDeviceViewModelState, bool>
    {
        private readonly HashSet<EUpdatableDeviceViewModelState> expectedStates;
        
        public UpdatableDeviceViewModelStateConverter(EUpdatableDeviceViewModelState expectedState) 
            : this(new[] {expectedState})
        {
        }
        
        public UpdatableDeviceViewModelStateConverter(IEnumerable<EUpdatableDeviceViewModelState> expectedStates) 
        {
            this.expectedStates = new HashSet<EUpdatableDeviceViewModelState>(expectedStates);
        }
        
        protected override bool Convert(EUpdatableDeviceViewModelState value, Type targetType, object parameter, CultureInfo culture)
        {
            // An empty set gives false for every state; listing a state twice changes nothing.
            return expectedStates.Contains(value);
        }
    }
}
