// Stand-in for the Google Calendar API client library (Google.Apis.Calendar.v3), which is not
// served here; only the members the calendar timeline calls. Instead of the calendar servers it
// answers from a data file: the setting GoogleCalendarDataFile (an environment variable, default
// google-calendar.json in the working folder) names it. Its shape, names in any case:
// {"colors": {"calendar": {"<color id>": {"background": "#a4bdfc"}}},
//  "calendarList": {"items": [{"id", "summary", "description", "colorId", "backgroundColor"}]},
//  "events": {"<calendar id>": {"items": [{"id", "summary", "description", "location",
//      "start": {"dateTime": "2024-05-06T09:00:00"} or {"date": "2024-05-06"}, "end": {...}}]}}}
// Times without an offset are local. Events are served when they overlap TimeMin..TimeMax.
using System.Text.Json;
using Google.Apis.Services;

namespace Google.Apis.Calendar.v3
{
    public class CalendarService : IDisposable
    {
        public static class Scope
        {
            public const string CalendarReadonly = "https://www.googleapis.com/auth/calendar.readonly";
        }

        public CalendarService(BaseClientService.Initializer initializer)
        {
            var path = Environment.GetEnvironmentVariable("GoogleCalendarDataFile") is { Length: > 0 } file ? file : "google-calendar.json";
            var data = JsonSerializer.Deserialize<CalendarData>(File.ReadAllText(path), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
            Colors = new ColorsResource(data.Colors);
            CalendarList = new CalendarListResource(data.CalendarList);
            Events = new EventsResource(data.Events ?? new());
        }

        public ColorsResource Colors { get; }
        public CalendarListResource CalendarList { get; }
        public EventsResource Events { get; }

        // The data is read when the service is made, so there is no client to release.
        public void Dispose()
        {
        }

        private class CalendarData
        {
            public Data.Colors Colors { get; set; }
            public Data.CalendarList CalendarList { get; set; }
            public Dictionary<string, Data.Events> Events { get; set; }
        }
    }

    public class Request<T>(Func<T> execute)
    {
        public Task<T> ExecuteAsync() => Task.FromResult(execute());
    }

    public class ColorsResource(Data.Colors colors)
    {
        public Request<Data.Colors> Get() => new(() => colors);
    }

    public class CalendarListResource(Data.CalendarList calendarList)
    {
        public Request<Data.CalendarList> List() => new(() => calendarList);
    }

    public class EventsResource(Dictionary<string, Data.Events> events)
    {
        public ListRequest List(string calendarId) => new(events.GetValueOrDefault(calendarId)?.Items ?? new List<Data.Event>());

        public class ListRequest(IList<Data.Event> items)
        {
            public DateTime? TimeMin { get; set; }
            public DateTime? TimeMax { get; set; }

            /// <summary>Recurring events as single occurrences; the data file holds single events only.</summary>
            public bool? SingleEvents { get; set; }

            public Task<Data.Events> ExecuteAsync() => Task.FromResult(new Data.Events
            {
                Items = items.Where(e => (TimeMax == null || Time(e.Start) < TimeMax) && (TimeMin == null || Time(e.End) > TimeMin)).ToList(),
            });

            private static DateTime Time(Data.EventDateTime time) =>
                time.DateTime ?? DateTime.Parse(time.Date, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}

namespace Google.Apis.Calendar.v3.Data
{
    public class Colors
    {
        public IDictionary<string, ColorDefinition> Calendar { get; set; }
    }

    public class ColorDefinition
    {
        public string Background { get; set; }
    }

    public class CalendarList
    {
        public IList<CalendarListEntry> Items { get; set; }
    }

    public class CalendarListEntry
    {
        public string Id { get; set; }
        public string Summary { get; set; }
        public string Description { get; set; }
        public string ColorId { get; set; }
        public string BackgroundColor { get; set; }
    }

    public class Events
    {
        public IList<Event> Items { get; set; }
    }

    public class Event
    {
        public string Id { get; set; }
        public string Summary { get; set; }
        public string Description { get; set; }
        public string Location { get; set; }
        public EventDateTime Start { get; set; }
        public EventDateTime End { get; set; }
    }

    public class EventDateTime
    {
        public DateTime? DateTime { get; set; }
        public string Date { get; set; }
    }
}
