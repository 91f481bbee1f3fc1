using System.Runtime.InteropServices;

namespace CyreTro.Xen
{
    /// <summary>
    /// IFrameworkRuntime of the running .NET, for example ".NET 10.0.0".
    /// </summary>
    public class FrameworkRuntime : IFrameworkRuntime
    {
        public string VersionString
        {
            get { return RuntimeInformation.FrameworkDescription; }
        }
    }
}
