using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// A source read from a product's source XML.
    /// </summary>
    public class ProductSource : IProductSource
    {
        public uint Index { get; private set; }
        public string Name { get; private set; }
        public string Type { get; private set; }
        public bool Visible { get; private set; }
        public string SystemName { get; private set; }

        /// <summary>
        /// Reads &lt;SourceList&gt;&lt;Source&gt;&lt;Name&gt;..&lt;/Name&gt;&lt;Type&gt;..&lt;/Type&gt;&lt;Visible&gt;true&lt;/Visible&gt;&lt;SystemName&gt;..&lt;/SystemName&gt;&lt;/Source&gt;...&lt;/SourceList&gt;.
        /// A missing element reads as empty, or as visible; text that is not XML throws.
        /// </summary>
        public static IEnumerable<IProductSource> Parse(string aXml)
        {
            return XDocument.Parse(aXml).Root.Elements("Source").Select((e, i) => new ProductSource
            {
                Index = (uint)i,
                Name = (string)e.Element("Name") ?? string.Empty,
                Type = (string)e.Element("Type") ?? string.Empty,
                Visible = (bool?)e.Element("Visible") ?? true,
                SystemName = (string)e.Element("SystemName") ?? string.Empty
            }).ToList();
        }
    }
}
