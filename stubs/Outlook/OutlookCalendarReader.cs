// Stand-in for the client's desktop Outlook calendar reader: reads the appointments of the chosen
// calendars from an Outlook store file (JSON) instead of Outlook itself. Compiled into the Outlook
// calendar part. Store file shape:
// {"calendars": [{"id": "...", "name": "...", "appointments": [{"subject": "...", "body": "...",
//   "start": "2024-05-06T09:00:00", "end": "...", "categories": "First, Second"}]}],
//  "categories": {"First": "#RRGGBB"}}
using System.IO;
using System.Text.Json;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared.AppSettings;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public static class OutlookCalendarReader
    {
        /// <summary>
        /// The appointments of the calendars that overlap from..to, clipped to it, each in a group of
        /// its calendar (name and colour) or, with useCategories, of its first category.
        /// </summary>
        public static Activity[] ReadActivities(IEnumerable<OutlookCalendar> calendars, bool useCategories, Func<Group> createGroup,
            Func<Activity> createActivity, DateTime from, DateTime to, OutlookReaderSettings settings)
        {
            var store = OutlookStore.Load(settings);
            var groups = new Dictionary<string, Group>();
            Group GetGroup(string id, string name, int color)
            {
                if (!groups.TryGetValue(id, out var group))
                {
                    groups[id] = group = createGroup();
                    group.Id = id;
                    group.Name = name;
                    group.Color = color;
                }
                return group;
            }

            var activities = new List<Activity>();
            foreach (var calendar in calendars)
            {
                var folder = store.Calendars.FirstOrDefault(c => c.Id == calendar.OutlookCalendarId)
                             ?? throw new InvalidOperationException($"Calendar '{calendar.Name}' is not in the Outlook store.");
                foreach (var appointment in folder.Appointments.Where(a => a.Start < to && a.End > from))
                {
                    var category = appointment.Categories?.Split(',')[0].Trim();
                    var activity = createActivity();
                    activity.Name = appointment.Subject;
                    activity.Description = appointment.Body;
                    activity.StartTime = appointment.Start < from ? from : appointment.Start;
                    activity.EndTime = appointment.End > to ? to : appointment.End;
                    activity.Group = useCategories && !string.IsNullOrEmpty(category)
                        ? GetGroup("category:" + category, category, store.Categories.TryGetValue(category, out var color) ? Convert.ToInt32(color.TrimStart('#'), 16) : 0)
                        : GetGroup(calendar.OutlookCalendarId, calendar.Name, calendar.Color);
                    activities.Add(activity);
                }
            }
            return activities.OrderBy(a => a.StartTime).ToArray();
        }
    }

    internal class OutlookStore
    {
        public List<OutlookStoreCalendar> Calendars { get; set; } = new();
        public Dictionary<string, string> Categories { get; set; } = new();

        public static OutlookStore Load(OutlookReaderSettings settings) =>
            JsonSerializer.Deserialize<OutlookStore>(File.ReadAllText(settings.StoreFile), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
    }

    internal class OutlookStoreCalendar
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public List<OutlookAppointment> Appointments { get; set; } = new();
    }

    internal class OutlookAppointment
    {
        public string Subject { get; set; }
        public string Body { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public string Categories { get; set; }
    }
}
