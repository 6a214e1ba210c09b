/*
 * Ordinal week in a month; Last (4) resolves to the final occurrence, whether fourth or fifth.
 */
namespace ValnoRa.ZenmeNix.Flexy.Calendars
{
    internal enum WeekOfMonth
    {
        First,
        Second,
        Third,
        Fourth,
        Last
    }
}
