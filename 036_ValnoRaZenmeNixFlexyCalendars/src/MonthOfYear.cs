/*
 * Zero-based months; callers add one to get DateTime's 1–12 month number.
 */
namespace ValnoRa.ZenmeNix.Flexy.Calendars
{
    internal enum MonthOfYear
    {
        January,
        February,
        March,
        April,
        May,
        June,
        July,
        August,
        September,
        October,
        November,
        December
    }
}
