/*
 * Extension helpers that find dates by weekday: the next given weekday strictly after a date, and
 * the first to fourth or the last given weekday of a month. The MonthOfYear overloads build the
 * first of the month from the zero-based enum and pass it to the WeekOfMonth overload. That
 * overload finds the month's first matching weekday, adds whole weeks, and steps back one week if
 * the result falls in the next month. Because of that step back, Last gives the final occurrence,
 * whether it is the fourth or the fifth.
 */
using System;

namespace ValnoRa.ZenmeNix.Flexy.Calendars
{
    internal static class DateTimeExtensions
    {
        /// <summary>
        /// An equal weekday moves a full week ahead. Wednesday asked for Monday goes back 2 days
        /// and then forward 7, so +5; Monday asked for Monday gives +7.
        /// </summary>
        public static DateTime Get(this DateTime value, DayOfWeek dayOfWeek)
        {
            int requestedDayOfWeek = (int)dayOfWeek;
            int valueDayOfWeek = (int)value.DayOfWeek;

            if (valueDayOfWeek >= requestedDayOfWeek)
                return value.AddDays(-(valueDayOfWeek - requestedDayOfWeek)).AddDays(7);
            else
                return value.AddDays(requestedDayOfWeek - valueDayOfWeek);
        }

        public static DateTime Get(this DateTime value, WeekOfMonth weekOfMonth, DayOfWeek dayOfWeek)
        {
            var firstMonthDate = new DateTime(value.Year, value.Month, 1);
            var returnDate = firstMonthDate;
            int requestedWeek = ((int)weekOfMonth);

            // When the 1st already is the requested weekday, the weeks are counted from the 1st
            // itself.
            if (returnDate.DayOfWeek == dayOfWeek && ((int)weekOfMonth) == 0)
                return returnDate;

            if (returnDate.DayOfWeek == dayOfWeek)
            {
                returnDate = returnDate.AddDays(((int)weekOfMonth) * 7);
                return returnDate.Month == firstMonthDate.Month ? returnDate : returnDate.AddDays(-7);
            }

            int requestedDayOfWeek = (int)dayOfWeek;
            int valueDayOfWeek = (int)returnDate.DayOfWeek;

            if (valueDayOfWeek < requestedDayOfWeek)
                returnDate = returnDate.AddDays(requestedDayOfWeek - valueDayOfWeek);
            else
            {
                // Reached only when the 1st falls later in the week than the requested day.
                // Stepping back to the Sunday before lands in the previous month, so one extra
                // week is counted. For March 2024 (starts Friday) and the second Monday: back 5 to
                // 25 Feb, requestedWeek becomes 2, then +1 gives 26 Feb, and +14 gives 11 March.
                returnDate = returnDate.AddDays(-valueDayOfWeek);
                if (returnDate.Month != firstMonthDate.Month)
                    ++requestedWeek;

                returnDate = returnDate.AddDays(requestedDayOfWeek);
            }

            returnDate = returnDate.AddDays(requestedWeek * 7);

            // Only Last (4) can overflow. For the last Monday of March 2024, 26 Feb + 35 is 1
            // April, which steps back to 25 March.
            if (returnDate.Month == firstMonthDate.Month)
                return returnDate;
            else
                return returnDate.AddDays(-7);
        }

        public static DateTime Get(this DateTime value, MonthOfYear monthOfYear, WeekOfMonth weekOfMonth, DayOfWeek dayOfWeek)
        {
            // MonthOfYear starts at 0 for January, hence the +1.
            var crDate = new DateTime(value.Year, (int)(monthOfYear + 1), 1);
            return Get(crDate, weekOfMonth, dayOfWeek);
        }

        public static DateTime Get(int year, MonthOfYear monthOfYear, WeekOfMonth weekOfMonth, DayOfWeek dayOfWeek)
        {
            var crDate = new DateTime(year, (int)(monthOfYear + 1), 1);
            return Get(crDate, weekOfMonth, dayOfWeek);
        }
    }
}
