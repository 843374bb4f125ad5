/*
 * Sorts a timestamp into a named history bucket relative to a fixed "now" given at construction.
 * Checks run from the newest bucket to the oldest, and the first match wins. Buckets are based on
 * calendar days, Monday-based week numbers and calendar months.
 */
using System;

namespace ZalriLio.SQLQueryKeeper
{
    internal sealed class HistoricDateTimeBucketer
    {
        public const string Today = "Today";
        public const string Yesterday = "Yesterday";
        public const string ThisWeek = "This Week";
        public const string LastWeek = "Last Week";
        public const string TwoWeeksAgo = "Two Weeks Ago";
        public const string ThisMonth = "This Month";
        public const string LastMonth = "Last Month";
        public const string Older = "Older";

        private readonly DateTime _now;

        public HistoricDateTimeBucketer(DateTime now)
        {
            _now = now;
        }

        public string CalculateBucket(DateTime dateTime)
        {
            // Comparing dates, not times, makes late last night and early this morning exactly one
            // day apart.
            var difference = _now.Date - dateTime.Date;

            if (dateTime.Date == _now.Date)
            {
                return Today;
            }

            if (difference == TimeSpan.FromDays(1))
            {
                return Yesterday;
            }

            var nowWeek = GetWeekNumber(_now);
            var dateWeek = GetWeekNumber(dateTime);

            // If now is a Wednesday, the Monday two days earlier shares its week number and gives
            // This Week. The Sunday three days earlier is one week number lower and gives Last
            // Week. A future date has a negative difference, so it lands in This Week or This
            // Month when the week or month number matches, and otherwise in Older.
            if (nowWeek == dateWeek && difference < TimeSpan.FromDays(7))
            {
                return ThisWeek;
            }

            if (nowWeek - dateWeek == 1 && difference < TimeSpan.FromDays(14))
            {
                return LastWeek;
            }

            if (nowWeek - dateWeek == 2 && difference < TimeSpan.FromDays(21))
            {
                return TwoWeeksAgo;
            }

            // Only the month number is compared here; the 31-day limit keeps the same month of an
            // earlier year out of this bucket.
            if (_now.Month == dateTime.Month && difference < TimeSpan.FromDays(31))
            {
                return ThisMonth;
            }

            if (GetMonthDifference(_now, dateTime) == 1 && difference < TimeSpan.FromDays(62))
            {
                return LastMonth;
            }

            return Older;
        }

        private static int GetWeekNumber(DateTime date)
        {
            // Weeks start on Monday; DateTime.MinValue is a Monday, so the count runs on across years.
            return (date.Date - DateTime.MinValue).Days / 7;
        }

        private static int GetMonthDifference(DateTime date1, DateTime date2)
        {
            // Counts calendar months across years. For a January now and a December date, (1) * 12
            // + 1 - 12 = 1, which is Last Month.
            return (date1.Year - date2.Year) * 12 + date1.Month - date2.Month;
        }
    }
}
