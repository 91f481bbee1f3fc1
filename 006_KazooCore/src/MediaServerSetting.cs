/*
 * A media server entry whose Id and Name come from the base class, extended with flags for
 * selection, device status and list support. SupportsList is read from the endpoint once, at
 * construction. Equality is inherited and compares only Id and Name.
 */
using CyreTro.Os;
using CyreTro.Os.App;

namespace Kazoo.Core
{
    public class MediaServerSetting : SelectedMediaServerSetting
    {
        bool iSelected = false;
        bool iSupportsList = false;
        bool iIsDevice = false;

        public MediaServerSetting()
        {
        }

        /// <summary>
        /// The base constructor copies the endpoint's Id and Name. Here the two flags are stored
        /// and list support is asked of the endpoint.
        /// </summary>
        public MediaServerSetting(IProxyMediaEndpoint aEndpoint, bool aSelected, bool aDevice) : base(aEndpoint)
        {
            iSelected = aSelected;
            iIsDevice = aDevice;
            iSupportsList = aEndpoint.SupportsList();
        }

        /// <summary>
        /// Selected is not part of equality, so two entries that differ only in this flag are equal
        /// under the inherited Equals.
        /// </summary>
        public bool Selected
        {
            get
            {
                return iSelected;
            }
            set
            {
                iSelected = value;
            }
        }

        public bool SupportsList
        {
            get
            {
                return iSupportsList;
            }
            set
            {
                iSupportsList = value;
            }
        }

        public bool IsDevice
        {
            get
            {
                return iIsDevice;
            }
            set
            {
                iIsDevice = value;
            }
        }
    }
}
