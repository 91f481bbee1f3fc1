/*
 * Disposable pins controller. It checks what can be done with a media item (pin, shuffle, pin to
 * device or pin to account), sets a pin at an index with a shuffle flag, deletes pins, and checks
 * and then performs a swap.
 */
using System;
using System.Collections.Generic;
using CyreTro.Os.App;

namespace Kazoo.Core.Pins
{
    public interface IPinsController : IDisposable
    {
        bool CanPin(IMediaMetadata metadata);
        bool CanShuffle(IMediaMetadata metadata);
        bool CanPinToDevice(IMediaMetadata metadata);
        bool CanPinToAccount(IMediaMetadata metadata);
        void SetPin(uint index, IMediaMetadata metadata, bool shuffle);
        void DeletePins(IEnumerable<IMediaPreset> pinsToDelete);
        bool CanSwap(PinSwapPayload payload);
        void Swap(PinSwapPayload payload);
    }
}
