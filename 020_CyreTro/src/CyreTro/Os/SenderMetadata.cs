/*
 * An immutable pair of name and uri, set once in the constructor without checks, so either can be
 * null.
 */
using CyreTro.Os.App;

namespace CyreTro.Os
{
    public class SenderMetadata : ISenderMetadata
    {
        public SenderMetadata(string aName, string aUri)
        {
            Name = aName;
            Uri = aUri;
        }

        public string Name { get; }
        public string Uri { get; }
    }
}
