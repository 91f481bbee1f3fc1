/*
 * Turns a playlist's last-modified tag into a localised relative phrase such as "3 hours ago". It
 * also exposes FormatMoment to converters that already hold a start time. Thresholds step from
 * seconds through minutes, hours, days, months and years, inserting rounded-up counts into the
 * localised format strings.
 */
using System;
using System.Globalization;
using CyreTro.Os.App;
using MvvmCross.Platform;

namespace Kazoo.Core.ValueConverters
{
    public class MomentValueConverter : MvvmCross.Platform.Converters.MvxValueConverter<IMediaDatum, string>
    {
        /// <summary>
        /// Filled lazily by TextProvider and then reused for every phrase.
        /// </summary>
        ILocalisedTextProvider iTextProvider;
        const string kSecondAgo = "moment_seconds_ago";
        const string kMinuteAgo = "moment_a_minute_ago";
        const string kMinutesAgo = "moment_minutes_ago";
        const string kHourAgo = "moment_an_hour_ago";
        const string kHoursAgo = "moment_hours_ago";
        const string kDayAgo = "moment_a_day_ago";
        const string kDaysAgo = "moment_days_ago";
        const string kMonthAgo = "moment_a_month_ago";
        const string kMonthsAgo = "moment_months_ago";
        const string kYearAgo = "moment_a_year_ago";
        const string kYearsAgo = "moment_years_ago";

        protected override string Convert(IMediaDatum value, Type targetType, object parameter, CultureInfo culture)
        {
            // Items without an id, or without a last-modified tag, produce empty text.
            if (value == null || value.Id == null)
            {
                return string.Empty;
            }

            var model = Mvx.Resolve<IModel>();
            var modifiedValue = value[model.TagManager.Playlist.LastModified];
            if (modifiedValue != null)
            {
                // The tag is parsed with DateTime.Parse under the current culture and compared
                // with local DateTime.Now.
                return FormatMoment(DateTime.Now, DateTime.Parse(modifiedValue.Value)) ?? string.Empty;
            }
            return string.Empty;
        }

        private ILocalisedTextProvider TextProvider 
        {
            get
            {
                iTextProvider = iTextProvider ?? Mvx.Resolve<ILocalisedTextProvider>();
                return iTextProvider;
            }
        }

        internal string FormatMoment(DateTime aNow, DateTime aModified)
        {

            // The difference is truncated to whole seconds and whole days. A time in the future
            // gives negative values, which fall into "seconds ago".
            var timeDiff = aNow - aModified;
            int days = (int)timeDiff.TotalDays;
            int seconds = (int)timeDiff.TotalSeconds;

            if (seconds < 129600)
            {
                if (seconds < 45)
                {
                    return TextProvider.Text(kSecondAgo, "seconds ago");
                }

                if (seconds < 90)
                {
                    return TextProvider.Text(kMinuteAgo, "a minute ago");
                }

                // For example, 2000 seconds gives ceil(33.3) = 34, substituted at placeholder {0}
                // of the localised text.
                if (seconds < 2700)
                {
                    return string.Format(TextProvider.Text(kMinutesAgo, "minutes ago"), Math.Ceiling(seconds / 60d));
                }

                if (seconds < 5400)
                {
                    return TextProvider.Text(kHourAgo, "hour ago");
                }

                // This covers 90 minutes up to 22 hours. For example, 36000 seconds formats
                // ceil(10) = 10.
                if (seconds < 79200)
                {
                    return string.Format(TextProvider.Text(kHoursAgo, "hours ago"), Math.Ceiling(seconds / 3600d));
                }

                // Up to 36 hours reads as a single day; beyond that, days are counted.
                if (seconds < 129600)
                {
                    return TextProvider.Text(kDayAgo, "day ago");
                }
            }

            // Days here are at least 1. For example, 40 hours truncates to 1.
            if (days < 25)
            {
                return string.Format(TextProvider.Text(kDaysAgo, "days ago"), days);
            }

            if (days < 45)
            {
                return TextProvider.Text(kMonthAgo, "a month ago");
            }

            // For example, 100 days gives ceil(3.33) = 4 months.
            if (days < 345)
            {
                return string.Format(TextProvider.Text(kMonthsAgo, "months ago"), Math.Ceiling(days / 30.0));
            }

            // 345 to 546 days reads as a single year. After that, 800 days gives ceil(2.19) = 3
            // years.
            if (days < 547)
            {
                return TextProvider.Text(kYearAgo, "a year ago");
            }

            return string.Format(TextProvider.Text(kYearsAgo, "years ago"), Math.Ceiling(days / 365.0));
        }
    }
}
