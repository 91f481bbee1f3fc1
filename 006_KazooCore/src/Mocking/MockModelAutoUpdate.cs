using System;
using System.Collections.Generic;
using System.Linq;
using ohAutoUpdate;
using CyreTro.Os.App;
using CyreTro.Xen;

namespace Kazoo.Core.Mocking
{
    public class MockModelAutoUpdate : IModelAutoUpdate, IMockable
    {
        private readonly IWatchableThread iThread;
        private readonly Watchable<bool> iWatchableAvailable;
        private readonly MockWatchableSetting<bool> iBetaSetting;

        private AutoUpdateInfo iInfo;
        private bool iCanApplyUpdate;
        private bool iShouldSucceed;
        private EReleaseQuality iCurrentApplicationQuality;

        /// <summary>
        /// Starts with no update available, beta updates false and quality ePublic.
        /// </summary>
        public MockModelAutoUpdate( IWatchableThread aThread)
        {
            iThread = aThread;
            iWatchableAvailable = new Watchable<bool>(aThread, "MockModelAutoUpdate.Available", false);
            iBetaSetting = new MockWatchableSetting<bool>(aThread);
            iCurrentApplicationQuality = EReleaseQuality.ePublic;
        }

        public void Execute(IEnumerable<string> aValue)
        {
            iThread.Execute(() =>
            {
                // The first token is the command, matched ignoring case; arguments follow by
                // position, and a missing required one makes Single throw.
                var command = aValue.First().ToLowerInvariant();

                if (command == "available")
                {
                    var isAvailable = bool.Parse(aValue.Skip(1).Take(1).Single());

                    if (isAvailable)
                    {
                        // Positions 2 to 5 default to "Kazoo", "0.0.0", ePublic and false, so
                        // "available true Kazoo 1.2.3" keeps the last two defaults; the quality
                        // name here is matched case-sensitively.
                        iInfo = new AutoUpdateInfo(GetValue(aValue, 2, "Kazoo"), GetValue(aValue, 3, "0.0.0"), new Uri("http://localhost"), new Uri("http://localhost"), (EReleaseQuality) Enum.Parse(typeof(EReleaseQuality), GetValue(aValue, 4, EReleaseQuality.ePublic.ToString())), bool.Parse(GetValue(aValue, 5, "false")), new string[] { "Note 1", "Note2" } );
                    }
                    else
                    {
                        iInfo = null;
                    }

                    // Info is set before the watchable fires so watchers can already read it from
                    // AvailableUpdateDetails.
                    iWatchableAvailable.Update(isAvailable);
                }
                else if (command == "canapply")
                {
                    iCanApplyUpdate = bool.Parse(aValue.Skip(1).Take(1).Single());
                }
                else if (command == "shouldsucceed")
                {
                    iShouldSucceed = bool.Parse(aValue.Skip(1).Take(1).Single());
                }
                else if (command == "beta")
                {
                    iBetaSetting.Set(bool.Parse(aValue.Skip(1).Take(1).Single()));
                }
                else if (command == "currentapplicationquality")
                {
                    // Matches the quality name ignoring case; an unknown name fails the assertion.
                    Do.Assert(Enum.TryParse(aValue.Skip(1).Take(1).Single(), true, out iCurrentApplicationQuality));
                }
                else
                {
                    throw new NotSupportedException();
                }
            });
        }

        public void SetCurrentApplicationQuality(EReleaseQuality aQuality)
        {
            iCurrentApplicationQuality = aQuality;
        }

        /// <summary>
        /// With two tokens, position 2 returns the default because Count 2 is not greater than 2.
        /// </summary>
        private string GetValue(IEnumerable<string> aValue, int aPosition, string aDefault)
        {
            return aValue.Count() <= aPosition
                ? aDefault
                : aValue.Skip(aPosition).Take(1).Single();
        }


        public EReleaseQuality CurrentApplicationQuality { get { return iCurrentApplicationQuality; } }
        public IWatchableSetting<bool> BetaUpdates { get { return iBetaSetting; } }

        /// <summary>
        /// The callback runs later on the watchable thread with the info current then, null when
        /// nothing is available.
        /// </summary>
        public void CheckForUpdates(Action<AutoUpdateInfo> aCallback)
        {
            iThread.Schedule(() =>
            {
                aCallback(iInfo);
            });
        }

        public IWatchable<bool> UpdateAvailable { get { return iWatchableAvailable; } }
        public AutoUpdateInfo AvailableUpdateDetails { get { return iInfo; } }

        public bool CanApplyUpdate(AutoUpdateInfo aUpdateInfo)
        {
            return iCanApplyUpdate;
        }

        /// <summary>
        /// Runs synchronously: reports progress 10 through 100, then completes with the last
        /// "shouldsucceed" value, asserting "canapply" was true.
        /// </summary>
        public void ApplyUpdate(AutoUpdateInfo aUpdateInfo, Action<uint> aProgress, Action<bool> aCallback)
        {
            Do.Assert(iCanApplyUpdate);

            aProgress(10);
            aProgress(20);
            aProgress(30);
            aProgress(50);
            aProgress(100);

            aCallback(iShouldSucceed);
        }
    }
}
