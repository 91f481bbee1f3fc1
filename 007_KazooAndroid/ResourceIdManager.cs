// Stands in for Mono.Android's Android.Runtime.ResourceIdManager until the Android stand-in
// (stubs/Mono.Android) is built; the project drops this file then.
namespace Android.Runtime
{
    /// <summary>
    /// Lets the runtime rewrite resource ids; here the generated values are final.
    /// </summary>
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}
