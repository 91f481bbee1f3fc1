/*
 * Defines the newsfeed JSON model and its matching helpers. NewsFeedComparitor decides whether a
 * downloaded feed differs from the previous one. Advert.Matches tests an advert against a list of
 * target strings, and Campaign.GetLocalisedMessage picks an advert's message for the current
 * culture.
 */
namespace cyneLix
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    internal class NewsFeedComparitor : IEqualityComparer<NewsFeed>
    {
        /// <summary>
        /// Two feeds are equal when both are null, or when they share a Version and both have
        /// non-null Campaigns with the same set of CampaignIds. Order and duplicates are ignored,
        /// so ids [1,2,2] equal [2,1]. Feeds whose Campaigns are both null count as different.
        /// </summary>
        public bool Equals(NewsFeed x, NewsFeed y)
        {
            if (x == null && y == null) return true;

            if ((x != null && y == null) || x == null && y != null) return false;

            if (x.Version == y.Version)
            {
                if (x.Campaigns != null && y.Campaigns != null)
                {
                    var left = new HashSet<uint>(x.Campaigns.Select(c => c.CampaignId));
                    var right = new HashSet<uint>(y.Campaigns.Select(c => c.CampaignId));
                    left.SymmetricExceptWith(right);
                    return left.Count == 0;
                }
            }

            return false;
        }

        public int GetHashCode(NewsFeed obj)
        {
            // A constant hash stays consistent with Equals, which compares id sets rather than
            // references.
            return 0;
        }
    }

    public class Advert
    {
        public string Name { get; set; }

        public Dictionary<string, string> LocalisedMessage { get; set; }

        public string Uri { get; set; }

        public List<string> Targets { get; set; }

        public bool Matches(IEnumerable<string> aTargets)
        {
            if (Targets == null || aTargets == null)
                return false;

            // Both sides are trimmed and lowercased, so a target " Anyone " matches "anyone"; the
            // result is true once any one target is shared.
            return Targets.Select(t => t.ToLowerInvariant().Trim()).Intersect(aTargets.Select(t => t.ToLowerInvariant().Trim())).Any();
        }
    }

    public class NewsFeed
    {
        public uint Version { get; set; }

        public IEnumerable<Campaign> Campaigns { get; set; }
    }

    public class Campaign
    {
        public uint Version { get; set; }

        public uint CampaignId { get; set; }

        public string Name { get; set; }

        public bool Active { get; set; }

        public DateTime Date { get; set; }

        public string DefaultLocale { get; set; }

        public Advert[] Adverts { get; set; }

        /// <summary>
        /// Tries the exact current culture name, such as "fr-FR", then DefaultLocale, then the
        /// first value the dictionary yields, which is null when the dictionary is empty.
        /// </summary>
        public string GetLocalisedMessage(Advert aAdvert)
        {
            var currentLocale = CultureInfo.CurrentCulture.Name;

            if (aAdvert.LocalisedMessage.ContainsKey(currentLocale))
            {
                return aAdvert.LocalisedMessage[currentLocale];
            }

            if (DefaultLocale != null && aAdvert.LocalisedMessage.ContainsKey(DefaultLocale))
            {
                return aAdvert.LocalisedMessage[DefaultLocale];
            }

            return aAdvert.LocalisedMessage.Values.FirstOrDefault();
        }
    }
}
