namespace Kazoo.Core.Pins
{
    /// <summary>
    /// Describes the number of pins in a free-range sparse array form.
    /// </summary>
    public class PinCountState
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PinCountState"/> class.
        /// The total number of indices is in effect Sparse + Max. The Sparse value denotes the maximum
        /// number of sparsely rendered pins - the remaining Max value is the indices reprented only by the
        /// number of pins.
        /// </summary>
        /// <param name="deviceMax">Represents the current maximum number of indices in the contiguous region.</param>
        /// <param name="deviceSparse">Represents the currentsparse rendering cap in the local device region.</param>
        /// <param name="accountMax">Represents the current maximum number of indices in the contiguous account region.</param>
        /// <param name="accountSparse">Represents the currentsparse rendering cap in the account region.</param>
        public PinCountState(uint deviceMax, uint deviceSparse, uint accountMax, uint accountSparse)
        {
            // The total number of indices in the device region is effectively DeviceSparse plus
            // DeviceMax, for example 3 sparse plus 6 max makes 9.
            DeviceMax = deviceMax;
            DeviceSparse = deviceSparse;

            // The account region follows the same rule: AccountSparse plus AccountMax gives the
            // total number of indices.
            AccountMax = accountMax;
            AccountSparse = accountSparse;
        }

        /// <summary>
        /// Gets the size of the contiguous region - represents the current maximum number of indices in the contiguous local device region.
        /// </summary>
        /// <value>
        /// The maximum indices in the device region.
        /// </value>
        public uint DeviceMax { get; private set; }

        /// <summary>
        /// Gets the region sparse value - indicating the number of indices represented by pins only in the local device
        /// region. 
        /// </summary>
        /// <value>
        /// The device sparse value.
        /// </value>
        public uint DeviceSparse { get; private set; }

        /// <summary>
        /// Gets the size of the contiguous region - represents the current maximum number of indices in the account region.
        /// </summary>
        /// <value>
        /// The maximum indices in the account region.
        /// </value>
        public uint AccountMax { get; private set; }

        /// <summary>
        /// Gets the region sparse value - indicating the number of indices represented by pins only in the 
        /// account region. 
        /// </summary>
        /// <value>
        /// The account sparse value.
        /// </value>
        public uint AccountSparse { get; private set; }
    }
}
