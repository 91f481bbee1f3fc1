/*
 * Holds an immutable snapshot of the pins service status, which PinsManager replaces wholesale on
 * every change. The parameterless constructor gives a neutral default state: not subscribing,
 * unavailable, zero counts, no modes and an empty UDN. The attributed constructor is the one
 * Newtonsoft.Json uses to rebuild the private-set properties.
 */
using System;
using System.Collections.Generic;

namespace Kazoo.Core.Pins
{
    //https://stackoverflow.com/questions/15350938/why-does-jsonnet-require-parameterless-constructor
    public class PinsState
    {
        public PinsState()
        {
            Subscribing = false;
            Available = false;
            EditMode = false;
            CountState = new PinCountState(0,0,0,0);
            AccountPinsAvailable = false;
            CloudConnected = false;
            SupportedModes = new string[0];
            SubscribedUdn = string.Empty;
        }

        [Newtonsoft.Json.JsonConstructor]
        public PinsState(Boolean subscribing, Boolean available, Boolean editMode, PinCountState countState, Boolean accountPinsAvailable, Boolean cloudConnected, IEnumerable<String> supportedModes, String subscribedUdn)
        {
            Subscribing = subscribing;
            Available = available;
            EditMode = editMode;
            CountState = countState;
            AccountPinsAvailable = accountPinsAvailable;
            CloudConnected = cloudConnected;
            SupportedModes = supportedModes;
            SubscribedUdn = subscribedUdn;
        }

        /// <summary>
        /// True while the room's pins subscription has not yet become active, and also when there
        /// is no room or the feature is off.
        /// </summary>
        public Boolean Subscribing { get; private set; }

        public Boolean Available { get; private set; }

        public Boolean EditMode { get; private set; }

        public PinCountState CountState { get; private set; }

        public Boolean AccountPinsAvailable { get; private set; }

        public Boolean CloudConnected { get; private set; } 

        public IEnumerable<String> SupportedModes { get; private set; }

        public String SubscribedUdn { get; private set; }
    }
}
