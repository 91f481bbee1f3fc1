using CyreTro.Os.App;

namespace Kazoo.Core.Pins
{
    /// <summary>
    /// Describes a payload used to toggle the shuffle state of the given pin on the given index.
    /// This is done by recalling the pin using the new shuffle state. 
    /// Only supported on versions with SupportedModes.Current, otherwise restore the original value back 
    /// and inform the user to upgrade. After toggling back on a restored device with a contemporary
    /// firmware version, the shuffle state should be retrieved from the store.
    /// </summary>
    public class PinShuffleTogglePayload
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PinShuffleTogglePayload"/> class.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="pin">The pin.</param>
        /// <param name="newShuffleState">State of the new shuffle.</param>
        public PinShuffleTogglePayload(uint index, IMediaPreset pin, bool newShuffleState)
        {
            // The pin is stored as given, and null is not rejected here.
            this.Index = index;
            this.Pin = pin;
            this.NewShuffleState = newShuffleState;
        }

        /// <summary>
        /// Gets the index.
        /// </summary>
        public uint Index { get; private set; }

        /// <summary>
        /// Gets the pin.
        /// </summary>
        public IMediaPreset Pin { get; private set; }

        /// <summary>
        /// Gets the new shuffle state.
        /// </summary>
        public bool NewShuffleState { get; private set; }
    }
}
