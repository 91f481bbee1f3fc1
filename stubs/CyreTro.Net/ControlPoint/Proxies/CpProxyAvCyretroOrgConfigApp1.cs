// Stand-in for the maker's UPnP control point library (CyreTro.Net.ControlPoint.Proxies): the
// proxy of the av.cyretro.org ConfigApp version 1 service, own code written from its callers in 020. See the README's
// "Stand-ins".
namespace CyreTro.Net.ControlPoint.Proxies
{
    public interface ICpProxyAvCyretroOrgConfigApp1 : ICpProxy
    {
        /// <summary>
        /// The keys as a JSON array, each with key, type, reboot and meta fields.
        /// </summary>
        void SyncGetKeys(out string aKeys);
        void SyncGetValue(string aKey, out string aValue);
        void SyncSetValue(string aKey, string aValue);
        void SyncResetAll();
    }

    public class CpProxyAvCyretroOrgConfigApp1 : CpProxy, ICpProxyAvCyretroOrgConfigApp1
    {
        public CpProxyAvCyretroOrgConfigApp1(ICpDevice aDevice)
            : base(aDevice)
        {
        }

        public void SyncGetKeys(out string aKeys) => aKeys = (string)SyncAction("GetKeys")[0];
        public void SyncGetValue(string aKey, out string aValue) => aValue = (string)SyncAction("GetValue", aKey)[0];
        public void SyncSetValue(string aKey, string aValue) => SyncAction("SetValue", aKey, aValue);
        public void SyncResetAll() => SyncAction("ResetAll");
    }
}
