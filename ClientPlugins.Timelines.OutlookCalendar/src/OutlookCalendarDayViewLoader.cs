/*
 * Loads Outlook calendar activities for the day view on a thread-pool task and reports them
 * through a callback, one timeline per call. Each timeline is read over the same local time range,
 * using factories bound to it and the current Outlook reader settings. The timestamp values passed
 * in are not used. A failure for one timeline is reported with a null result and that exception,
 * and the loop moves on to the next timeline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Client.Views.DayView;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public class OutlookCalendarDayViewLoader : IDayViewLoader
    {
        private readonly ITimelineEntityFactory _timelineEntityFactory;
        private readonly GlobalAppSettings _globalAppSettings;

        public OutlookCalendarDayViewLoader(ITimelineEntityFactory timelineEntityFactory, GlobalAppSettings globalAppSettings)
        {
            _timelineEntityFactory = timelineEntityFactory;
            _globalAppSettings = globalAppSettings;
        }

        /// <summary>
        /// Returns at once. onLoadComplete runs later on a background thread, once for each
        /// timeline, whether that timeline succeeded or failed.
        /// </summary>
        public void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime, Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
        {
            System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    foreach (Timeline timeline in timelinesWithTimestamps.Keys)
                    {
                        try
                        {
                            OutlookCalendarTimeline outlookCalendarTimeline = (OutlookCalendarTimeline)timeline;

                            // Each result carries the read activities, an empty folder array and
                            // null as its third argument.
                            onLoadComplete(new Dictionary<Timeline, DayViewLoadResult>
                            {
                                { timeline, new DayViewLoadResult(OutlookCalendarReader.ReadActivities(outlookCalendarTimeline.OutlookCalendars, outlookCalendarTimeline.UseCategories, () => _timelineEntityFactory.Create<Group>(outlookCalendarTimeline), () => _timelineEntityFactory.Create<Activity>(outlookCalendarTimeline), fromLocalTime, toLocalTime, _globalAppSettings.GetOutlookSettings(null, false).ToReaderSettings()), new Folder[0], null) }
                            }, null);
                        }
                        catch (Exception timelineException)
                        {
                            onLoadComplete(new Dictionary<Timeline, DayViewLoadResult>
                            {
                                { timeline, null },
                            }, timelineException);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Reached when the loop itself throws, or when the callback made from the
                    // inner catch throws. Every timeline is then reported as null with that
                    // exception, so a timeline already reported can be reported again.
                    onLoadComplete(timelinesWithTimestamps.Keys.ToDictionary(_ => _, _ => (DayViewLoadResult)null), ex);
                }
            });
        }
    }
}
