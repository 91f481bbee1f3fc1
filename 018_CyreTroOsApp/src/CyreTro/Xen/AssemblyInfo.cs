using System;
using System.Reflection;

namespace CyreTro.Xen
{
    /// <summary>
    /// Reads product, version and release quality from an assembly's attributes. The quality is the
    /// pre-release label of the informational version ("1.2.3-beta" gives eBeta); a version without
    /// a known label is ePublic.
    /// </summary>
    public class AssemblyInfo : IAssemblyInfo
    {
        public AssemblyInfo(Assembly aAssembly)
        {
            AssemblyName name = aAssembly.GetName();
            AssemblyProductAttribute product = aAssembly.GetCustomAttribute<AssemblyProductAttribute>();
            Product = (product != null && !string.IsNullOrEmpty(product.Product)) ? product.Product : name.Name;
            Version = name.Version;
            ReleaseQuality = EReleaseQuality.ePublic;

            AssemblyInformationalVersionAttribute informational = aAssembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>();
            if (informational != null)
            {
                // "1.2.3-beta.4+commit": the label is what lies between '-' and the next '.' or '+'.
                string text = informational.InformationalVersion.Split('+')[0];
                int dash = text.IndexOf('-');
                EReleaseQuality quality;
                if (dash >= 0 && Enum.TryParse("e" + text.Substring(dash + 1).Split('.')[0], true, out quality))
                {
                    ReleaseQuality = quality;
                }
            }
        }

        public string Product { get; private set; }
        public Version Version { get; private set; }
        public EReleaseQuality ReleaseQuality { get; private set; }
    }
}
