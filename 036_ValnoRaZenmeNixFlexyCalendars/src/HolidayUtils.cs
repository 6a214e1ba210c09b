/*
 * Computes the Gregorian Easter Sunday of a year using only integer arithmetic.
 */
using System;

namespace ValnoRa.ZenmeNix.Flexy.Calendars
{
    internal class HolidayUtils
    {
        /// <summary>
        /// Result is always in March or April; Year must be valid for DateTime.
        /// </summary>
        public static DateTime GetEasterSunday(int Year) //returns easter sunday
        {
            //The algorithm (Anonymous Gregorian)
            int
              goldenNumber = Year % 19,
              century = Year / 100,
              yearOfCentury = Year % 100,
              leapCenturies = century / 4,
              centuryRemainder = century % 4,
              lunarCorrection = (century + 8) / 25,
              moonCorrection = (century - lunarCorrection + 1) / 3,
              epact = (19 * goldenNumber + century - leapCenturies - moonCorrection + 15) % 30,
              leapYears = yearOfCentury / 4,
              yearRemainder = yearOfCentury % 4,
              weekdayOffset = (32 + 2 * centuryRemainder + 2 * leapYears - epact - yearRemainder) % 7,
              adjustment = (goldenNumber + 11 * epact + 22 * weekdayOffset) / 451;

            // One sum gives both month and day. For 2024, epact 4, weekdayOffset 5 and adjustment
            // 0 give 123, so month = 123/31 = 3 and day = 123%31 + 1 = 31, which is 31 March.
            int month = (epact + weekdayOffset - 7 * adjustment + 114) / 31;
            int day = (epact + weekdayOffset - 7 * adjustment + 114) % 31 + 1;

            //return a date instance matching the year and
            //numbers of days and month calculated
            DateTime d = new DateTime(Year, month, day);
            return d;
        }
    }
}
