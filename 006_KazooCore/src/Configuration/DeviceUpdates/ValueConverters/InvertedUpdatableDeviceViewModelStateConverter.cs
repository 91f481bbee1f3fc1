/*
 * Maps an update state to true when it is outside a fixed set, so a binding can hide or disable a
 * view in the listed states. It mirrors UpdatableDeviceViewModelStateConverter with the result
 * negated.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Kazoo.Core.Configuration.DeviceUpdates.ViewModels;
using MvvmCross.Platform.Converters;

namespace Kazoo.Core.Configuration.DeviceUpdates.ValueConverters
{
    public class InvertedUpdatableDeviceViewModelStateConverter : MvxValueConverter<EUpdatableDeviceViewModelState, bool>
    {
        private readonly HashSet<EUpdatableDeviceViewModelState> expectedStates;
        
        public InvertedUpdatableDeviceViewModelStateConverter(EUpdatableDeviceViewModelState expectedState) 
            : this(new[] {expectedState})
        {
        }
        
        public InvertedUpdatableDeviceViewModelStateConverter(IEnumerable<EUpdatableDeviceViewModelState> expectedStates) 
        {
            // Duplicate states collapse in the set. An empty list makes every state convert to
            // true.
            this.expectedStates = new HashSet<EUpdatableDeviceViewModelState>(expectedStates);
        }
        
        protected override bool Convert(EUpdatableDeviceViewModelState value, Type targetType, object parameter, CultureInfo culture)
        {
            return !expectedStates.Contains(value);
        }
    }
}
