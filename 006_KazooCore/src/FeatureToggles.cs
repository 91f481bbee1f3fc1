/*
 * Four settable flags, two on and two off by default, and two getter-only flags that are always
 * false.
 */
namespace Kazoo.Core
{
    public class FeatureToggles
    {
        internal bool AllowAnyPinModes { get { return false; } }
        
        public bool PeldevioLabs { get; set; } = true;
        public bool Pins { get; set; } = true;
        public bool AccountPins { get; set; } = false;
        public bool UseCyreTroFetchTabs { get; set; } = false;
        public bool EnableRalvivel { get { return false; } }
    }
}
