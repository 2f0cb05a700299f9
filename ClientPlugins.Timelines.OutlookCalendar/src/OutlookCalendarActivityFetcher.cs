/*
 * Streams Outlook calendar activities for one timeline, reading one day at a time from the last
 * requested day back to the first. Each day is read through OutlookCalendarReader with group and
 * activity factories bound to the timeline and the current Outlook reader settings. Each day's
 * results are yielded with the latest end time first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public class OutlookCalendarActivityFetcher : IActivityFetcher
    {
        private readonly ITimelineEntityFactory _timelineEntityFactory;
        private readonly GlobalAppSettings _globalAppSettings;

        public OutlookCalendarActivityFetcher(ITimelineEntityFactory timelineEntityFactory, GlobalAppSettings globalAppSettings)
        {
            _timelineEntityFactory = timelineEntityFactory;
            _globalAppSettings = globalAppSettings;
        }

        /// <summary>
        /// Runs lazily: nothing is read until enumeration starts, and stopping early skips the
        /// older days. With startDate 10 and endDate 12 it reads days 12, 11 and 10. If startDate
        /// exceeds endDate, nothing is read.
        /// </summary>
        public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, bool matchAdditionalData)
        {
            // The interval is read once per enumeration, not once per day, so a settings change
            // during enumeration does not affect later days.
            TimeSpan pollInterval = DateTimeUtilities.ToTimeSpanFromHours(((IAppSettings)_globalAppSettings).LocalDataSourcesPollInterval);

            for (int day = endDate; day >= startDate; day--)
            {
                // Throws InvalidCastException on the first loop pass for any other timeline type.
                OutlookCalendarTimeline outlookCalendarTimeline = (OutlookCalendarTimeline)timeline;
                Activity[] activities = OutlookCalendarReader.ReadActivities(
                    outlookCalendarTimeline.OutlookCalendars,
                    outlookCalendarTimeline.UseCategories,
                    () => _timelineEntityFactory.Create<Group>(outlookCalendarTimeline),
                    () => _timelineEntityFactory.Create<Activity>(outlookCalendarTimeline),
                    DateTimeHelper.DayOffsetToDateTime(day, pollInterval),
                    DateTimeHelper.DayOffsetToDateTime(day + 1, pollInterval),
                    _globalAppSettings.GetOutlookSettings(null, false).ToReaderSettings());

                foreach (Activity outlookCalendarActivity in activities.OrderByDescending(a => a.EndTime))
                {
                    yield return outlookCalendarActivity;
                }
            }
        }
    }
}
