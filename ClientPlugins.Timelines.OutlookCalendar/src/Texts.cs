namespace ClientPlugins.Timelines.OutlookCalendar
{
    /// <summary>The wizard's texts.</summary>
    public static class Texts
    {
        /// <summary>
        /// Used as the wizard's display name and as its initial title.
        /// </summary>
        public static string OutlookCalendarTimeline => "Outlook calendar timeline";

        /// <summary>
        /// Fallback used whenever the entered or stored title is blank.
        /// </summary>
        public static string DefaultTimelineName => "Outlook calendar";
    }
}
