// Stand-in for the client's list of desktop Outlook calendars: lists the calendar folders of the
// Outlook store file named by the OutlookStoreFile setting. Compiled into the Outlook calendar part.
using Finkit.ManicTime.Shared.AppSettings;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public static class OutlookCalendarCache
    {
        public static OutlookCalendarFolder[] Refresh() =>
            OutlookStore.Load(new GlobalAppSettings().GetOutlookSettings(null, false).ToReaderSettings())
                .Calendars.Select(c => new OutlookCalendarFolder { Name = c.Name, Id = c.Id }).ToArray();
    }
}
