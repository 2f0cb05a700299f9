/*
 * Plain data record pairing a calendar's display name, integer color and identifier.
 */
namespace ClientPlugins.Timelines.OutlookCalendar
{
    public class OutlookCalendar
    {
        public string Name { get; set; }

        public int Color { get; set; }

        public string OutlookCalendarId { get; set; }
    }
}
