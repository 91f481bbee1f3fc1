/*
 * Pins manager with dense and sparse watchable snapshots of presets and a watchable pins state.
 * Its operations invoke, delete, swap and set pins, with SetPin taking the pin's fields as
 * separate strings, and it offers an edit-mode switch.
 */
using CyreTro.Os.App;

namespace Kazoo.Core.Pins
{
    public interface IPinsManager
    {
        IWatchable<IWatchableSnapshot<IMediaPreset>> Snapshot { get; }
        IWatchable<IWatchableSnapshot<IMediaPreset>> SnapshotSparse { get; }
        bool CanPin(IMediaMetadata metadata);
        void InvokePin(IMediaPreset pin);
        void DeletePin(uint id);
        /// <summary>
        /// A swap names each pin by both its index and its id.
        /// </summary>
        void SwapPins(uint index1, uint id1, uint index2, uint id2);
        void SetPin(uint index, string mode, string type, string uri, string title, string description, bool shuffle, string artworkUri);
        void SetEditMode(bool editMode);
        IWatchable<PinsState> State { get; }
    }
}
