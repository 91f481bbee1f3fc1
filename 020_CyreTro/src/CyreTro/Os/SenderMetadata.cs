using CyreTro.Os.App;

namespace CyreTro.Os
{
    public class SenderMetadata : ISenderMetadata
    {
        public SenderMetadata(string aName)
        {
            Name = aName;
        }

        public string Name { get; }
    }
}
