/*
 * Chooses at most one news item to publish through a Watchable: the first active, unacknowledged
 * campaign from a NewsfeedChecker, and in it the first advert that matches the current targets.
 * Update runs on new campaign results, target changes and acknowledgements, but does nothing until
 * the model is enabled, either at once or when a startup delay timer fires. Each endpoint change
 * disposes the running checker and starts a new one for that endpoint. NewsfeedStorage keeps
 * acknowledged campaign IDs in app settings, and the model checks them both when choosing a
 * campaign and when marking an item.
 */
using meldaTo;
using System;
using System.Collections.Generic;
using System.Linq;
using CyreTro.Os.App;
using cyneLix;

namespace Kazoo.Core.Models.Newsfeed
{
    public class ModelNewsfeed : IModelNewsfeed
    {
        NewsfeedChecker iChecker;
        readonly Watchable<INullableValue<IModelNewsItem>> iWatchableCurrentItem;
        readonly IDisposable iTargetsWatcher;
        readonly INewsfeedStorage iStorage;
        readonly WatchableTimer iStartupDelayTimer;
        readonly IDisposable endpointWatcher;
        /// <summary>
        /// Passed to every checker as the newsfeed format version.
        /// </summary>
        static uint kCurrentVersion = 1;

        Campaign iCurrentCampaign;
        IEnumerable<string> iCurrentTargets;
        bool iEnabled;
        bool disposed;

        public ModelNewsfeed(IWatchableThread aWatchableThread, INewsfeedTargets aTargets, IWatchable<INewsfeedEndpoint> endpoint, INewsfeedStorage aStorage, TimeSpan aUpdateInterval, TimeSpan aStartupDelay, ILog aLog)
        {
            iStorage = aStorage;

            // TimeSpan.MinValue means no delay: the model is enabled at once and no timer is
            // created.
            if (aStartupDelay != TimeSpan.MinValue)
            {
                iStartupDelayTimer = new WatchableTimer(aWatchableThread, () =>
                {
                    iEnabled = true;
                    // Catches up on campaign and target inputs that arrived while Update was still
                    // disabled.
                    Update();
                });
                iStartupDelayTimer.FireIn(aStartupDelay);
            }
            else
            {
                iEnabled = true;
            }

            iWatchableCurrentItem = new Watchable<INullableValue<IModelNewsItem>>(aWatchableThread, "WatchableCurrentItem", new NullableValue<IModelNewsItem>());

            endpointWatcher = endpoint.CreateWatcher((INewsfeedEndpoint ep) =>
            {
                if (!disposed)
                {
                    if (iChecker != null)
                    {
                        // Stops polling the old endpoint before the new checker starts.
                        iChecker.Dispose();
                    }
                    iChecker = new NewsfeedChecker(aWatchableThread, ep, aUpdateInterval, kCurrentVersion, aLog, (IEnumerable<Campaign> campaigns) =>
                    {
                        // Recomputed on every checker result, which drops any campaign
                        // acknowledged since; null when none qualifies, which makes Update publish
                        // an empty item.
                        iCurrentCampaign = (from c in campaigns where c.Active && !iStorage.IsAcknowledged(c.CampaignId) select c).FirstOrDefault();
                        Update();
                    });
                    iChecker.Start();
                }
            });

            iTargetsWatcher = aTargets.Current.CreateWatcher((IEnumerable<string> targets) =>
            {
                iCurrentTargets = targets;
                Update();
            });
        }

        ///////////////////////////////////////////////////////////////////
        // Test Hooks
        ///////////////////////////////////////////////////////////////////

        internal bool Test_TimerWasFired
        {
            // True only when a delay timer exists and has already enabled the model.
            get { return iStartupDelayTimer != null && iEnabled; }
        }

        ///////////////////////////////////////////////////////////////////
        // IModelNewsfeed
        ///////////////////////////////////////////////////////////////////

        public void Acknowledge(IModelNewsItem aNewsItem)
        {
            // Does not reset iCurrentCampaign, so the same campaign stays current, now with
            // IsAcknowledged true, until the next checker result filters it out.
            iStorage.Acknowledge(aNewsItem.CampaignId);
            Update();
        }

        public IWatchable<INullableValue<IModelNewsItem>> Current { get { return iWatchableCurrentItem; } }

        private void Update()
        {
            if (!iEnabled)
            {
                return;
            }

            // Stays empty until both a campaign and a target list have arrived.
            if (iCurrentCampaign != null && iCurrentTargets != null)
            {
                // Matches decides per advert; the first one accepted wins, and no match publishes
                // an empty item.
                var advert = (from ad in iCurrentCampaign.Adverts where ad.Matches(iCurrentTargets) select ad).FirstOrDefault();

                if (advert != null)
                {
                    iWatchableCurrentItem.Update(new NullableValue<IModelNewsItem>(new ModelNewsItem(iCurrentCampaign, advert, iStorage.IsAcknowledged(iCurrentCampaign.CampaignId))));
                }
                else
                {
                    iWatchableCurrentItem.Update(new NullableValue<IModelNewsItem>());
                }
            }
            else
            {
                iWatchableCurrentItem.Update(new NullableValue<IModelNewsItem>());
            }
        }

        public void Dispose()
        {
            // Stops a late endpoint notification from creating a new checker after disposal.
            disposed = true;

            if (iStartupDelayTimer != null)
            {
                iStartupDelayTimer.Cancel();
                iStartupDelayTimer.Dispose();
            }

            iTargetsWatcher.Dispose();

            if (iChecker != null)
            {
                iChecker.Dispose();
                iChecker = null;
            }

            endpointWatcher.Dispose();
            iWatchableCurrentItem.Dispose();
        }
    }

    class ModelNewsItem : IModelNewsItem
    {
        public ModelNewsItem()
        {
        }

        public ModelNewsItem(Campaign aCampaign, Advert aAdvert, bool aIsAcknowledged)
        {
            LocalisedMessage = aCampaign.GetLocalisedMessage(aAdvert);
            Uri = aAdvert.Uri;
            CampaignId = aCampaign.CampaignId;
            IsAcknowledged = aIsAcknowledged;
        }

        public string LocalisedMessage { get; set; }
        public string Uri { get; set; }
        public uint CampaignId { get; set; }
        public bool IsAcknowledged { get; set; }
    }

    public class NewsfeedStorage : INewsfeedStorage
    {
        private readonly AppSettings iSettings;
        private readonly List<uint> iAcknowledged;

        public NewsfeedStorage(AppSettings aSettings)
        {
            iSettings = aSettings;
            // Works on the list taken from settings. Acknowledge changes it and writes it back
            // through the setter.
            iAcknowledged = iSettings.AcknowledgedNewsCampaigns;
        }

        public void Acknowledge(uint aCampaignId)
        {
            // A campaign ID that is already stored is not added again and causes no settings
            // write.
            if (!iAcknowledged.Contains(aCampaignId))
            {
                iAcknowledged.Add(aCampaignId);
                iSettings.AcknowledgedNewsCampaigns = iAcknowledged;
            }
        }

        public bool IsAcknowledged(uint aCampaignId)
        {
            return iAcknowledged.Contains(aCampaignId);
        }
    }

}
