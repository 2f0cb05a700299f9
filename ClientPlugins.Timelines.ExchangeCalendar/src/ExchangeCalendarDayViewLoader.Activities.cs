using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public partial class ExchangeCalendarDayViewLoader
    {
        /// <summary>
        /// The calendar entries from the start of day startDate to the end of day endDate (day
        /// numbers, both included), each day starting at the configured day start.
        /// </summary>
        public List<ExchangeActivity> LoadActivitiesForDay(int startDate, int endDate, Timeline timeline)
        {
            var activities = ExchangeCalendarImporter.GetEvents((ExchangeCalendarTimeline)timeline,
                () => timelineEntityFactory.Create<Group>(timeline), () => timelineEntityFactory.Create<Activity>(timeline),
                DateTimeHelper.DayOffsetToDateTime(startDate, TimeSpan.Zero), DateTimeHelper.DayOffsetToDateTime(endDate + 1, TimeSpan.Zero),
                office365CalendarService, passwordProtection.Decrypt, globalAppSettings.GetDayStart(null, false).TimeOfDay);
            return activities.Select(a => new ExchangeActivity { Title = a.Name, StartTime = a.StartTime, EndTime = a.EndTime }).ToList();
        }

        /// <summary>An entry without a title of its own is a remainder of its neighbours.</summary>
        private static bool mergeActivityWithRemainders(string title) => string.IsNullOrWhiteSpace(title);
    }

    /// <summary>One calendar entry as the day view merges it.</summary>
    public class ExchangeActivity
    {
        public string Title { get; set; }
        public DateTimeOffset StartTime { get; set; }
        public DateTimeOffset EndTime { get; set; }
    }

    public static class ActivityFactoryExtensions
    {
        public static Activity Create(this Func<Activity> activityFactory, DateTimeOffset start, DateTimeOffset end, string title, Func<Group> group)
        {
            var activity = activityFactory();
            activity.StartTime = start;
            activity.EndTime = end;
            activity.Name = title;
            activity.Group = group();
            return activity;
        }
    }
}
