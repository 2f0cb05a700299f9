/*
 * Turns events fetched by GoogleCalendarService into ManicTime activities for the range from to
 * to, with one Group per calendar that is shared by all of that calendar's activities. The fetch
 * is waited on synchronously through Result, so the caller blocks until it completes. Timed events
 * are clipped to the range. All-day events are kept only when they cover the whole range; they are
 * then stretched to fill it and made read-only.
 */
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared.AppSettings;

namespace ClientPlugins.Timelines.GoogleCalendar;

public class GoogleCalendarImporter {
    private readonly GoogleCalendarService googleCalendarService;
    private readonly GlobalAppSettings _globalAppSettings;

    public GoogleCalendarImporter(
        GoogleCalendarService googleCalendarService,
        GlobalAppSettings globalAppSettings
    ) {
        this.googleCalendarService = googleCalendarService;
        _globalAppSettings = globalAppSettings;
    }

    public Activity[] GetEvents(
        string timelineKey,
        Func<Group> createGroup,
        Func<Activity> createActivity,
        string[] calendarIds,
        DateTime from,
        DateTime to
    ) =>
        googleCalendarService
            .GetCalendarEvents(timelineKey, from, to, calendarIds)
            .Result
            .SelectMany(a => {
                Group group = createGroup();
                group.Color = a.Color;
                group.Id = a.Id;
                group.Name = a.Title;

                // && binds tighter than ||, so timed events always pass the filter. An all-day
                // event passes only when its local start is at or before from and its local end is
                // at or after to, with both bounds shifted by the runtime UTC offset.
                TimeSpan tzOffset = ManicTimeProjectTimeZoneMapping.ManicTimeRuntimeUtcOffset;
                return a.CalendarEvents
                    .Where(@event =>
                        @event.IsAllDay &&
                        @event.StartTime.ToLocalTime() <= from.Add(tzOffset) &&
                        @event.EndTime.ToLocalTime() >= to.Add(tzOffset) ||
                        !@event.IsAllDay
                    )
                    .Select(@event => {
                        Activity activity = createActivity();
                        activity.Group = group;
                        activity.Id = @event.Id;
                        activity.Description = @event.Description ?? "";
                        activity.Description += (@event.Location is not { Length: > 0 }
                            ? ""
                            : $"{Environment.NewLine}Location: {@event.Location}"
                                + Environment.NewLine);
                        activity.Name = @event.Summary;
                        // Clipping keeps each timed activity inside the range. For example, with
                        // from 09:00, to 17:00 and an event running 08:00–10:00, the activity runs
                        // 09:00–10:00.
                        activity.StartTime = @event.IsAllDay 
                            ? from
                            : (from > @event.StartTime ? from : @event.StartTime);
                        activity.EndTime = @event.IsAllDay
                            ? to
                            : (to < @event.EndTime ? to : @event.EndTime);
                        if (@event.IsAllDay)
                            activity.IsReadOnly = true;

                        return activity;
                    });
            })
            .ToArray();
}
