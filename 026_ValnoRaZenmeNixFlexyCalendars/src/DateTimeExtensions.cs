/*
 * Date helpers for holiday rules: they find the next given weekday after a date, or the nth given
 * weekday of a month. A week number past the month's end falls back to that weekday's last
 * occurrence. The month overloads build the first of the month, counting MonthOfYear from zero,
 * and pass it to the week-of-month search.
 */
using System;

namespace ValnoRa.ZenmeNix.Flexy.Calendars
{
    internal static class DateTimeExtensions
    {
        /// <summary>
        /// Always moves forward at least one day: from a Wednesday, Monday is +5 days and Friday
        /// +2, and the same weekday gives +7.
        /// </summary>
        public static DateTime Get(this DateTime value, DayOfWeek dayOfWeek)
        {
            int wantedDay = (int)dayOfWeek;
            int currentDay = (int)value.DayOfWeek;
            if (currentDay >= wantedDay)
                return value.AddDays(-(currentDay - wantedDay)).AddDays(7);
            return value.AddDays(wantedDay - currentDay);
        }

        /// <summary>
        /// Finds the first matching weekday in the month, adds (int)weekOfMonth weeks, and steps
        /// back a week if that leaves the month. Example: 1 September 2014 is a Monday. Looking for
        /// Sunday, the code backs up to 31 August, increments offset, and with (int)weekOfMonth 0
        /// lands on 7 September.
        /// </summary>
        public static DateTime Get(this DateTime value, WeekOfMonth weekOfMonth, DayOfWeek dayOfWeek)
        {
            var firstOfMonth = new DateTime(value.Year, value.Month, 1);
            var candidate = firstOfMonth;
            int offset = (int)weekOfMonth;
            if (candidate.DayOfWeek == dayOfWeek && weekOfMonth == WeekOfMonth.First)
                return candidate;

            if (candidate.DayOfWeek == dayOfWeek)
            {
                candidate = candidate.AddDays((int)weekOfMonth * 7);
                return candidate.Month == firstOfMonth.Month ? candidate : candidate.AddDays(-7);
            }

            var wantedDayOfWeek = (int)dayOfWeek;
            var existingDayOfWeek = (int)candidate.DayOfWeek;
            if (existingDayOfWeek < wantedDayOfWeek)
                candidate = candidate.AddDays(wantedDayOfWeek - existingDayOfWeek);
            else
            {
                candidate = candidate.AddDays(-existingDayOfWeek);
                if (candidate.Month != firstOfMonth.Month)
                    offset++;
                candidate = candidate.AddDays(wantedDayOfWeek);
            }
            candidate = candidate.AddDays(offset * 7);
            if (candidate.Month == firstOfMonth.Month)
                return candidate;
            return candidate.AddDays(-7);
        }
        public static DateTime Get(this DateTime value, MonthOfYear monthOfYear, WeekOfMonth weekOfMonth, DayOfWeek dayOfWeek)
        {
            // The month number is (int)monthOfYear + 1, so a value of 0 selects January.
            var firstOfMonth = new DateTime(value.Year, (int)monthOfYear + 1, 1);
            return Get(firstOfMonth, weekOfMonth, dayOfWeek);
        }
        public static DateTime Get(int year, MonthOfYear monthOfYear, WeekOfMonth weekOfMonth, DayOfWeek dayOfWeek)
        {
            var firstOfMonth = new DateTime(year, (int)monthOfYear + 1, 1);
            return Get(firstOfMonth, weekOfMonth, dayOfWeek);
        }
    }
}
