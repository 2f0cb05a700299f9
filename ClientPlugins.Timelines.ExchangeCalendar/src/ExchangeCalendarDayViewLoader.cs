/*
 * Loads calendar entries for the day view on a background task and folds runs of entries that
 * share a title into single activities. BeginLoad walks each requested timeline and fetches its
 * entries through LoadActivitiesForDay. It sorts them by start and merges them into an array with
 * one slot per entry. It then shifts every kept activity by the plugin poll interval and stores
 * the array in the result map. The callback receives either the full map or, if anything throws,
 * null with the exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ClientPlugins.Timelines.ExchangeCalendar;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;


namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public partial class ExchangeCalendarDayViewLoader : IDayViewLoader
    {
        private readonly ITimelineEntityFactory timelineEntityFactory;
        private readonly Office365Credentials credentials;
        private readonly Office365CalendarService office365CalendarService;
        private readonly IPE passwordProtection;
        private readonly GlobalAppSettings globalAppSettings;

        public ExchangeCalendarDayViewLoader(ITimelineEntityFactory timelineEntityFactory, Office365Credentials credentials, Office365CalendarService office365CalendarService, IPE passwordProtection, GlobalAppSettings globalAppSettings)
        {
            this.timelineEntityFactory = timelineEntityFactory;
            this.credentials = credentials;
            this.office365CalendarService = office365CalendarService;
            this.passwordProtection = passwordProtection;
            this.globalAppSettings = globalAppSettings;
        }

        /// <summary>
        /// Returns at once; all work and the callback run on a thread-pool task, so the callback is
        /// not called on the caller's thread.
        /// </summary>
        public void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime, Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
        {
            Task.Run(() =>
            {
                try
                {
                    // Every timeline starts mapped to null, so a timeline whose list is empty is
                    // still reported, with a null result.
                    var result = timelinesWithTimestamps.Keys.ToDictionary(t => t, t => (DayViewLoadResult)null);

                    foreach (var entry in timelinesWithTimestamps)
                    {
                        var timeline = entry.Key;

                        // The running end of the merged entries; it is first set at the first
                        // change of title, before anything reads it.
                        DateTimeOffset? endTime = null;

                        Func<Group> group = () => timelineEntityFactory.Create<Group>(timeline);
                        Func<Activity> activityFactory = () => timelineEntityFactory.Create<Activity>(timeline);
                        Activity activity = null;
                        
                        // The days asked for, as day numbers (whole days since 0001-01-01): from
                        // the day of fromLocalTime to the day that toLocalTime ends.
                        var exchangeActivityList = LoadActivitiesForDay(DateTimeHelper.DateTimeToDayOffset(fromLocalTime), DateTimeHelper.DateTimeToDayOffset(toLocalTime.AddTicks(-1)), timeline);

                        // Only an empty list skips the timeline.
                        if (exchangeActivityList.Count == 0)
                            continue;

                        // One slot per sorted entry; only slots that end a run or hold a lone
                        // entry get filled, and the rest stay null and are passed on as nulls. For
                        // titles A, A, B, B, C the array becomes [null, A, B, null, C].
                        var activities = new Activity[exchangeActivityList.Count];
                        // order exchange activity List
                        exchangeActivityList.Sort((x, y) => x.StartTime.CompareTo(y.StartTime));
                        string title = exchangeActivityList[0].Title;
                        // activityLength counts every entry whose title matched the running title,
                        // across the whole list, and is never reset; counter turns from 0 to 1
                        // once the first title change has been handled.
                        int activityLength = 0, counter = 0;
                        for (int i = 0; i < exchangeActivityList.Count; i++)
                        {
                            // combine remainders activities into one full activity
                            if (exchangeActivityList[i].Title == title)
                            {
                                // The first entry of the leading run is counted here, but an entry
                                // that changes the title is not; only its later equal followers
                                // are.
                                activityLength++;
                                // A later run of equal titles ends with its last entry's end, and
                                // endTime moves to that end.
                                if (counter == 1)
                                    endTime = activity.EndTime = exchangeActivityList[i].EndTime;
                            }
                            else
                            {
                                // Runs only at the first title change: the leading run of equal
                                // titles is emitted as one activity, from its first entry's start
                                // to its last entry's end, and endTime moves to that end.
                                if (counter == 0)
                                {
                                    // Worked example: A 9:00–9:30 and A 9:30–10:00, then B at i =
                                    // 2, gives one A activity 9:00–10:00 stored in slot 1.
                                    activity = activityFactory.Create(exchangeActivityList[0].StartTime,
                                        exchangeActivityList[i - 1].EndTime,
                                        exchangeActivityList[i - 1].Title, group);
                                    activities[i - 1] = activity;
                                    endTime = exchangeActivityList[i - 1].EndTime;
                                }

                                title = exchangeActivityList[i].Title;
                                if (i + 1 == exchangeActivityList.Count)
                                {
                                    // add last activity from array
                                    activity = activityFactory.Create(exchangeActivityList[i].StartTime,
                                        exchangeActivityList[i].EndTime, exchangeActivityList[i].Title, group);
                                    activity.IsRecovered = true;
                                    activities[activities.Length - 1] = activity;
                                    // Leaving here at the first change keeps counter at 0; the
                                    // title check after the loop then sees the new title and does
                                    // not overwrite the leading run, as with A, A, B.
                                    break;
                                }
                                else if (exchangeActivityList[i + 1].Title != title &&
                                         mergeActivityWithRemainders(exchangeActivityList[i].Title))
                                {
                                    // Stretched case, used when the next title also differs: the
                                    // entry runs from its own start to the previous end plus
                                    // activityLength minutes, and endTime moves there too. If a
                                    // one-entry leading run A ended at 10:00, a lone B followed by
                                    // C becomes B from its start to 10:01.
                                    activity = activityFactory.Create(exchangeActivityList[i].StartTime,
                                        endTime.Value.AddMinutes(activityLength), exchangeActivityList[i].Title, group);
                                    activity.IsRecovered = true;
                                    endTime = endTime.Value.AddMinutes(activityLength);
                                }
                                else
                                {
                                    // Otherwise the entry keeps its own end; if equal titles
                                    // follow, the equal-title branch extends this same object in
                                    // the array.
                                    activity = activityFactory.Create(exchangeActivityList[i].StartTime,
                                        exchangeActivityList[i].EndTime, exchangeActivityList[i].Title, group);
                                    endTime = exchangeActivityList[i].EndTime;
                                }

                                counter = 1;

                                activities[i] = activity;
                            }
                        }

                        // With no title change, every entry belongs to the leading run.
                        if (counter == 0 && title == exchangeActivityList[0].Title)
                            activities[activities.Length - 1] = activityFactory.Create(exchangeActivityList[0].StartTime,
                                exchangeActivityList[activities.Length - 1].EndTime, title, group);

                        // Every filled slot is moved later by PluginPollInterval seconds, both
                        // ends alike, so lengths are kept; with 60 an activity 9:00–10:00 becomes
                        // 9:01–10:01.
                        foreach (var value in activities)
                        {
                            if (value != null)
                            {
                                value.StartTime =
                                    value.StartTime.AddSeconds(Convert.ToDouble(globalAppSettings.PluginPollInterval));
                                value.EndTime =
                                    value.EndTime.AddSeconds(Convert.ToDouble(globalAppSettings.PluginPollInterval));
                            }
                        }


                        // The array goes out with its null slots, alongside an empty folder array
                        // and null as the third argument.
                        result[timeline] = new DayViewLoadResult(activities,
                                new Folder[0],
                                null);

                    }
                    // Called once, after every timeline has been processed, still on the
                    // background task.
                    onLoadComplete(result, null);
                }
                catch (Exception ex)
                {
                    // One failure anywhere drops the results of all timelines; the callback then
                    // gets null and the exception.
                    onLoadComplete(null, ex);
                }
            });
        }
    }
}
