/*
 * Plain data holders for calendars and their events, with a conversion from a Google Calendar API
 * event.
 */
using System.Globalization;

namespace ClientPlugins.Timelines.GoogleCalendar;

public class CalendarGroup {
    public string? Id { get; set; }
    public string? Title { get; set; }
    public int Color { get; set; }
    public CalendarEvent[]? CalendarEvents { get; set; }
}

public class CalendarEvent {
    public string? Id { get; set; }
    public DateTime StartTime { get; set; }
    public DateTime EndTime { get; set; }
    public string? Summary { get; set; }
    public string? Description { get; set; }
    public string? Location { get; set; }
    public bool IsAllDay { get; set; }

    /// <summary>
    /// An event counts as all-day when its start has no DateTime. Its date strings are then parsed
    /// as yyyy-MM-dd with the invariant culture, which gives midnight times, and a missing date
    /// makes ParseExact throw. The end is read the same way, but independently of IsAllDay.
    /// </summary>
    public static CalendarEvent FromGoogleEvent(Google.Apis.Calendar.v3.Data.Event googleEvent) =>
        new() {
            Id = googleEvent.Id,
            Summary = googleEvent.Summary,
            Description = googleEvent.Description,
            Location = googleEvent.Location,
            IsAllDay = !googleEvent.Start.DateTime.HasValue,
            StartTime = googleEvent.Start.DateTime ??
                        DateTime.ParseExact(googleEvent.Start.Date, "yyyy-MM-dd", CultureInfo.InvariantCulture),
            EndTime = googleEvent.End.DateTime ??
                      DateTime.ParseExact(googleEvent.End.Date, "yyyy-MM-dd", CultureInfo.InvariantCulture)
        };
}
