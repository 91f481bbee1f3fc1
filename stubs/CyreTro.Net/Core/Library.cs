// Stand-in for the maker's UPnP control point library (CyreTro.Net.Core): own code written from
// its callers (006 SupportMediaNetwork). See the README's "Stand-ins".
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using CyreTro.Net.ControlPoint;

namespace CyreTro.Net.Core
{
    /// <summary>
    /// The UPnP stack, built once from its InitParams. StartCp starts the control point on a
    /// subnet; with no players on this machine's network, discovery finds only the stand-in players
    /// of the file that the environment variable KAZOO_STANDIN_PLAYERS names (see
    /// StandInPlayer.Read), which StartCp announces and Dispose withdraws. The subnet list
    /// listener runs when the machine's addresses change and on resume, since the network may have
    /// changed while suspended. Dispose stops the stack.
    /// </summary>
    public class Library : IDisposable
    {
        public enum DebugLevel : ulong
        {
            None = 0
        }

        public enum DebugSeverity : uint
        {
            None = 0
        }

        /// <summary>
        /// The environment variable naming the stand-in players file.
        /// </summary>
        public const string kStandInPlayers = "KAZOO_STANDIN_PLAYERS";

        internal static bool IncludeLoopback;
        static DebugLevel iDebugLevel;
        static DebugSeverity iDebugSeverity;

        readonly InitParams iParams;
        readonly object iLock = new object();
        bool iSuspended;
        bool iDisposed;
        uint iSubnet;
        IList<StandInPlayer> iPlayers;

        Library(InitParams aParams)
        {
            iParams = aParams;
            IncludeLoopback = aParams.IncludeLoopbackNetworkAdapter;
            NetworkChange.NetworkAddressChanged += AddressChanged;
        }

        /// <summary>
        /// Sets which parts of the stack log; takes effect for libraries created after it.
        /// </summary>
        public static void SetDebugLevel(DebugLevel aLevel)
        {
            iDebugLevel = aLevel;
        }

        public static void SetDebugSeverity(DebugSeverity aSeverity)
        {
            iDebugSeverity = aSeverity;
        }

        public static Library Create(InitParams aParams)
        {
            return new Library(aParams);
        }

        /// <summary>
        /// Starts the control point on the subnet given (0 for none chosen yet).
        /// </summary>
        public void StartCp(uint aSubnet)
        {
            iSubnet = aSubnet;
            Log(string.Format("Control point started on subnet {0:X8}", aSubnet));
            string players = Environment.GetEnvironmentVariable(kStandInPlayers);
            if (iPlayers == null && !string.IsNullOrEmpty(players))
            {
                iPlayers = StandInPlayer.Read(players);
                foreach (StandInPlayer player in iPlayers)
                {
                    player.Announce();
                }
            }
        }

        public void SetCurrentSubnet(NetworkAdapter aAdapter)
        {
            iSubnet = aAdapter.Subnet();
            Log(string.Format("Current subnet set to {0:X8}", iSubnet));
        }

        public void NotifySuspended()
        {
            lock (iLock)
            {
                iSuspended = true;
            }
        }

        public void NotifyResumed()
        {
            lock (iLock)
            {
                iSuspended = false;
            }
            AddressChanged(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            NetworkChange.NetworkAddressChanged -= AddressChanged;
            lock (iLock)
            {
                iDisposed = true;
            }
            foreach (StandInPlayer player in iPlayers ?? new StandInPlayer[0])
            {
                player.Withdraw();
            }
        }

        void AddressChanged(object aSender, EventArgs aArgs)
        {
            lock (iLock)
            {
                if (iSuspended || iDisposed || iParams.SubnetListChangedListener == null)
                {
                    return;
                }
            }
            iParams.SubnetListChangedListener.Changed();
        }

        void Log(string aMessage)
        {
            if (iDebugLevel != DebugLevel.None && iParams.LogOutput != null)
            {
                iParams.LogOutput.Message(aMessage);
            }
        }
    }
}
