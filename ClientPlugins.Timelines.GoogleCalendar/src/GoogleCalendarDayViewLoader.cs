/*
 * Loads Google Calendar events for a day view on a thread-pool task, so BeginLoad returns at once.
 * Each timeline's events are fetched for the whole requested range. Each timeline is reported
 * through its own onLoadComplete call with a one-entry dictionary, so the callback runs once per
 * timeline and off the calling thread. A failure for one timeline is reported with a null result
 * and the exception, and the loop then moves on to the remaining timelines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarDayViewLoader : IDayViewLoader
    {
        private readonly ITimelineEntityFactory timelineEntityFactory;
        private readonly GoogleCalendarImporter googleCalendarImporter;




        public GoogleCalendarDayViewLoader(
            ITimelineEntityFactory timelineEntityFactory,
            GoogleCalendarImporter googleCalendarImporter)
        {
            this.timelineEntityFactory = timelineEntityFactory;
            this.googleCalendarImporter = googleCalendarImporter;
        }




        public void BeginLoad(
            Dictionary<Timeline, object> timelinesWithTimestamps,
            DateTime fromLocalTime,
            DateTime toLocalTime,
            Action<Dictionary<Timeline, DayViewLoadResult>, Exception?> onLoadComplete)
        {
            Task.Run(() =>
            {
                try
                {
                    foreach (var timeline in timelinesWithTimestamps.Keys)
                    {
                        try
                        {
                            // The imported events become the result's groups, with an empty folder
                            // array and a null timestamp. Only the keys of timelinesWithTimestamps
                            // are read.
                            var result = new DayViewLoadResult(
                                groups: this.googleCalendarImporter.GetEvents(
                                    timelineKey: ((GoogleCalendarTimeline)timeline).UserId,
                                    createGroup: () => this.timelineEntityFactory.Create<Group>(timeline),
                                    createActivity: () => this.timelineEntityFactory.Create<Activity>(timeline),
                                    calendarIds: ((GoogleCalendarTimeline)timeline).CalendarsToShow,
                                    from: fromLocalTime,
                                    to: toLocalTime),
                                folders: new Folder[]{ },
                                timestamp: null);

                            onLoadComplete(
                                new Dictionary<Timeline, DayViewLoadResult> { [timeline] = result },
                                null);
                        }
                        catch (Exception exception)
                        {
                            // This catches an exception from the import or from the success
                            // callback itself. That timeline is reported with a null result, and
                            // the loop continues with the next timeline.
                            onLoadComplete(
                                new Dictionary<Timeline, DayViewLoadResult>
                                {
                                    [timeline] = null,
                                },
                                exception);
                        }
                    }
                }
                catch (Exception exception)
                {
                    // This is reached only when something outside the per-timeline handler throws,
                    // such as the callback inside the inner catch. Every timeline is then reported
                    // with a null result in one call, including timelines already reported.
                    onLoadComplete(
                        timelinesWithTimestamps.Keys.ToDictionary(
                            x => x,
                            x => (DayViewLoadResult)null),
                        exception);
                }
            });
        }
    }
}
