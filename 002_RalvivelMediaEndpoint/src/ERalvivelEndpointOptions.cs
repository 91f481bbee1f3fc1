using System;
namespace Ralvivel.MediaEndpoint
{
    /// <summary>
    /// Bit flags; values may be combined.
    /// </summary>
    [Flags]
    public enum ERalvivelEndpointOptions
    {
        None = 0,
        /// <summary>
        /// Implicitly 1, the first bit.
        /// </summary>
        DisableContainerPins,
        /// <summary>
        /// Asked for by the radio service. The endpoint writes no float values, so it changes nothing here.
        /// </summary>
        EmitNaNForFloatSerialisation
    }
}
