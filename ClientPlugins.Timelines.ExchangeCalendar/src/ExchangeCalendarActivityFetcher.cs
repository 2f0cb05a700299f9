/*
 * Turns calendar entries for a range of days on a timeline into plain activities. Enumerate builds
 * a fresh ExchangeCalendarDayViewLoader from the five dependencies held here and asks it for the
 * entries between the two day numbers. It orders them by start time and yields one Activity per
 * entry, copying start, end and title and giving each activity its own new Group. Unlike BeginLoad
 * in the day view loader, entries are neither merged nor shifted by the poll interval.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class ExchangeCalendarActivityFetcher : IActivityFetcher
    {
        private readonly ITimelineEntityFactory timelineEntityFactory;
        private readonly Office365Credentials credentials;
        private readonly Office365CalendarService office365CalendarService;
        private readonly IPE passwordProtection;
        private readonly GlobalAppSettings globalAppSettings;

        public ExchangeCalendarActivityFetcher(ITimelineEntityFactory timelineEntityFactory, Office365Credentials credentials, Office365CalendarService office365CalendarService, IPE passwordProtection, GlobalAppSettings globalAppSettings)
        {
            this.timelineEntityFactory = timelineEntityFactory;
            this.credentials = credentials;
            this.office365CalendarService = office365CalendarService;
            this.passwordProtection = passwordProtection;
            this.globalAppSettings = globalAppSettings;
        }

        /// <summary>
        /// Runs lazily: the loader call and the sort happen only when the caller starts
        /// enumerating, and each activity is built as it is requested. OrderBy keeps entries with
        /// equal start times in their loaded order.
        /// </summary>
        public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, bool matchAdditionalData)
        {
            var exchangeActivityList = new ExchangeCalendarDayViewLoader(timelineEntityFactory, credentials, office365CalendarService, passwordProtection, globalAppSettings).LoadActivitiesForDay(startDate, endDate, timeline).OrderBy(x => x.StartTime);


            foreach (var exchangeActivity in exchangeActivityList)
            {
                Func<Group> group = () => timelineEntityFactory.Create<Group>(timeline);
                Func<Activity> activityFactory = () => timelineEntityFactory.Create<Activity>(timeline);
                Activity activity = activityFactory();
                activity.StartTime = exchangeActivity.StartTime;
                activity.EndTime = exchangeActivity.EndTime;
                activity.Name = exchangeActivity.Title;
                activity.Group = group();

                yield return activity;
            }
        }
    }
}
