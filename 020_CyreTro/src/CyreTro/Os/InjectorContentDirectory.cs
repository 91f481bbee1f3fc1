using System;
using CyreTro.Net.ControlPoint;

namespace CyreTro.Os
{
    /// <summary>
    /// Finds the media servers (devices with the upnp.org ContentDirectory service). No service
    /// onto a ContentDirectory is written yet, so the devices it reports hold none.
    /// </summary>
    public class InjectorContentDirectory : Injector
    {
        public InjectorContentDirectory(Action<IInjectorDevice> aAdd, Action<IInjectorDevice> aRemove, meldaTo.ILog aLog)
            : base("upnp.org", "ContentDirectory", 1, aAdd, aRemove, aLog)
        {
        }

        protected override void AddServices(InjectorDevice aDevice, ICpDevice aCpDevice)
        {
        }
    }
}
