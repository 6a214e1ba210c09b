/*
 * Computes Easter Sunday in the Gregorian calendar with integer arithmetic only. For 2024 the sum
 * H8 + h11 − 7·h12 + 114 is 123, giving month 123/31 = 3 and day 123%31 + 1 = 31, so March 31.
 */
using System;

namespace ValnoRa.ZenmeNix.Flexy.Calendars
{
    internal class HolidayUtils
    {
        public static DateTime GetEasterSunday(int Year)
        {

            int H1 = Year % 19;
            int H2 = Year / 100;
            int H3 = Year % 100;
            int H4 = H2 / 4;
            int H5 = H2 % 4;
            int H6 = (H2 + 8) / 25;
            int H7 = (H2 - H6 + 1) / 3;
            int H8 = ((19 * H1) + H2 - H4 - H7 + 15) % 30;
            int H9 = H3 / 4;
            int H10 = H3 % 4;
            int h11 = (32 + 2 * (H5) + 2 * (H9) - H8 - H10) % 7;
            int h12 = (H1 + 11 * H8 + 22 * h11) / 451;
            int Month = (H8 + h11 - 7 * h12 + 114) / 31;
            int Day = ((H8 + h11 - 7 * h12 + 114) % 31) + 1;

            return new DateTime(Year, Month, Day);
        }


    }

}
