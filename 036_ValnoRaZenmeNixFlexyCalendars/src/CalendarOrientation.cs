/*
 * Chooses whether the month grid puts weekdays across columns (Horizontal) or down rows
 * (Vertical).
 */
namespace ValnoRa.ZenmeNix.Flexy.Calendars
{
    public enum CalendarOrientation
    {
        Horizontal,
        Vertical,
    }
}
