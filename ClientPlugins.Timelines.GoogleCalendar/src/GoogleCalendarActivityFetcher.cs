/*
 * Lists a Google Calendar timeline's activities for a range of day numbers by asking the importer
 * for one day's events at a time, starting with the last day. Each day's window runs from that
 * day's start to the next day's start, using the time of day of the global day-start setting.
 * Events within a day are sorted latest start first. The method is lazy, so the importer is not
 * called until the caller enumerates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarActivityFetcher : IActivityFetcher
    {
        private readonly ITimelineEntityFactory timelineEntityFactory;
        private readonly GoogleCalendarImporter googleCalendarImporter;
        private readonly GlobalAppSettings globalAppSettings;




        public GoogleCalendarActivityFetcher(
            ITimelineEntityFactory timelineEntityFactory,
            GoogleCalendarImporter googleCalendarImporter,
            GlobalAppSettings globalAppSettings)
        {
            this.timelineEntityFactory = timelineEntityFactory;
            this.googleCalendarImporter = googleCalendarImporter;
            this.globalAppSettings = globalAppSettings;
        }




        public IEnumerable<Activity> Enumerate(
            Timeline timeline,
            int startDate,
            int endDate,
            string query,
            bool matchAdditionalData)
        {
            // This runs on the first MoveNext, not when Enumerate is called. Only the time of day
            // is kept, so a 04:00 day start makes each window run from 04:00 to 04:00 the next
            // day.
            TimeSpan dayStartOffset = this.globalAppSettings.GetDayStart(null, false).TimeOfDay;

            // Counting down puts the latest day first. If startDate is greater than endDate,
            // nothing is yielded.
            for (int day = endDate; day >= startDate; day--)
            {
                // Both casts throw if the timeline is not a GoogleCalendarTimeline. The factory
                // creates new groups and activities bound to this timeline.
                foreach (var activity in this.googleCalendarImporter.GetEvents(
                             timelineKey: ((GoogleCalendarTimeline)timeline).UserId,
                             createGroup: () => this.timelineEntityFactory.Create<Group>(timeline),
                             createActivity: () => this.timelineEntityFactory.Create<Activity>(timeline),
                             calendarIds: ((GoogleCalendarTimeline)timeline).CalendarsToShow,
                             from: DateTimeHelper.DayOffsetToDateTime(day, dayStartOffset),
                             to: DateTimeHelper.DayOffsetToDateTime(day + 1, dayStartOffset))
                             .OrderByDescending(x => x.StartTime))
                {
                    yield return activity;
                }
            }
        }
    }
}
