/*
 * Carries two index-and-pin pairs as immutable value types, where each PinSwapEntry binds a
 * position to an IMediaPreset and the payload constructor builds both entries from its four
 * arguments.
 */
using System;
using MvvmCross.Plugins.Messenger;
using CyreTro.Os.App;

namespace Kazoo.Core.Pins
{
    public struct PinSwapPayload
    {
        public PinSwapPayload(Int32 index1, IMediaPreset pin1, Int32 index2, IMediaPreset pin2)
        {
            Item1 = new PinSwapEntry(index1, pin1);
            Item2 = new PinSwapEntry(index2, pin2);

        }

        public PinSwapEntry Item1 { get; private set; }
        public PinSwapEntry Item2 { get; private set; }
    }

    public struct PinSwapEntry
    {
        public PinSwapEntry(Int32 index, IMediaPreset pin)
        {
            Index = index;
            Pin = pin;

        }
        public Int32 Index { get; private set; }
        public IMediaPreset Pin { get; private set; }
    }
}
