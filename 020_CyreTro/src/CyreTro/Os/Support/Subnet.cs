/*
 * Describes one network adapter's subnet as the settings list it. Select marks this instance
 * selected and passes its adapter to the action given at construction.
 */
using System;
using CyreTro.Net.Core;

namespace CyreTro.Os.Support
{
    /// <summary>
    /// A subnet of one network adapter; Select hands the adapter to the action given.
    /// </summary>
    public class Subnet : ISubnet
    {
        readonly Action<NetworkAdapter> iSelect;
        readonly NetworkAdapter iAdapter;

        public Subnet(Action<NetworkAdapter> aSelect, NetworkAdapter aAdapter, string aName, bool aSelected, bool aConnected)
        {
            iSelect = aSelect;
            iAdapter = aAdapter;
            Name = aName;
            Selected = aSelected;
            Connected = aConnected;
        }

        public string Name { get; private set; }
        public bool Connected { get; private set; }
        public bool Selected { get; private set; }

        public void Select()
        {
            // Selected is set before the action runs, so anything the action reads from this
            // subnet already sees it as chosen.
            Selected = true;
            iSelect(iAdapter);
        }
    }
}
