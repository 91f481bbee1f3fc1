namespace CyreTro.Os.Support
{
    /// <summary>
    /// The adapter with the given address; made without one, no adapter is connected.
    /// </summary>
    public class HandlerAdapter : IAdapter
    {
        public HandlerAdapter()
        {
        }

        public HandlerAdapter(uint aAddress)
        {
            Address = aAddress;
        }

        public uint? Address { get; private set; }
    }
}
