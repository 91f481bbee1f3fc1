using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// A pin as the network's pin cache holds it, under the pin's id.
    /// </summary>
    public class IdCacheEntryPin : IIdCacheEntry<IPin>
    {
        public IdCacheEntryPin(IPin aPin)
        {
            Entry = aPin;
        }

        public uint Id => Entry.Id;
        public IPin Entry { get; }
    }
}
