/*
 * Turns calendar events for a date range into activities that share one new group, for an Exchange
 * calendar timeline. GetEvents picks a source. Stored Password and Service values go to the legacy
 * Exchange service, otherwise a timeline access token goes to the Office 365 service, and with
 * neither it throws. Both sources are asked for the range moved forward by dayStartShift. The
 * matching MakeManicTimeActivities overload then drops cancelled and non-overlapping items, builds
 * each activity's text and clips its times to that same shifted range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Exchange365WS;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Utilities;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public static class ExchangeCalendarImporter
    {
        /// <summary>
        /// Password and Service are checked first, so a timeline that has both of them and an
        /// access token uses the legacy service. The element type of each fetch's result selects
        /// the MakeManicTimeActivities overload.
        /// </summary>
        public static Activity[] GetEvents(ExchangeCalendarTimeline timeline, Func<Group> getNewGroup, Func<Activity> getNewActivity, DateTime from, DateTime to, Office365CalendarService office365CalendarService, Func<string, string> decryptPassword, TimeSpan dayStartShift)
        {
            // Check the credentials configuration
            if (timeline.Properties.TryGetValue("Password", out var password) && timeline.Properties.TryGetValue("Service", out var service))
            {
                // The stored password is decrypted only here, just before the call. Both property
                // values are cast to string, so a value of another type throws
                // InvalidCastException.
                var calendarItems = LegacyApi.ExchangeCalendarService.GetCalendarItems((string)service, decryptPassword((string)password), from.Add(dayStartShift), to.Add(dayStartShift));
                return MakeManicTimeActivities(getNewActivity, getNewGroup, calendarItems.ToArray(), from, to, dayStartShift);
            }

            // Use the office 365 stuff
            if (timeline.AccessToken != null)
            {
                // Only a non-null AccessToken is tested, so an empty token still takes this path.
                var calendarItems = office365CalendarService.GetTimelineDataForPeriod(from.Add(dayStartShift), to.Add(dayStartShift), timeline);
                return MakeManicTimeActivities(getNewActivity, getNewGroup, calendarItems.ToArray(), from, to, dayStartShift);
            }

            // Nothing is configured
            throw new InvalidOperationException("missing_credentials");
        }

        private static Activity[] MakeManicTimeActivities(Func<Activity> getNewActivity, Func<Group> getNewGroup, Office365CalendarItem[] calendarItems, DateTime from, DateTime to, TimeSpan dayStartShift)
        {
            var list = new List<Activity>();
            // One group is created per call, even when no item passes the filter, and every kept
            // activity shares it.
            var group = getNewGroup();
            for (var i = 0; i < calendarItems.Length; i++)
            {
                // The day starts at dayStartShift: the range fetched, the overlap test and the
                // clipping below all shift from and to by it.
                if (calendarItems[i].IsCancelled || calendarItems[i].End <= from.Add(dayStartShift) || calendarItems[i].Start >= to.Add(dayStartShift))
                {
                    continue;
                }

                var activity = getNewActivity();
                activity.Name = calendarItems[i].Subject;
                activity.Tag = calendarItems[i].Subject;
                // The text is the item's description, then a "Location: ..." line when the
                // location has non-whitespace text, then a comma-joined attendee line when the
                // list is non-empty. A null description becomes empty, and nothing separates it
                // from the location line.
                activity.Description = (calendarItems[i].Description ?? "") + (!string.IsNullOrWhiteSpace(calendarItems[i].Location) ? "Location: " + calendarItems[i].Location + "\n" : "") + (calendarItems[i].RequiredAttendee != null && calendarItems[i].RequiredAttendee.Length > 0 ? "Required Attendees: " + string.Join(", ", calendarItems[i].RequiredAttendee) + "\n" : "");
                activity.Group = group;
                // Clips the event to the shifted range, e.g. an event 08:00-10:00 with from
                // 09:00 gives 09:00-10:00.
                activity.StartTime = from.Add(dayStartShift) <= calendarItems[i].Start ? calendarItems[i].Start : from.Add(dayStartShift);
                // An event running past the shifted end is cut there. With zero shift, a to of
                // 17:00 and an event from 16:00 to 18:00 give 16:00-17:00.
                activity.EndTime = to.Add(dayStartShift) >= calendarItems[i].End ? calendarItems[i].End : to.Add(dayStartShift);
                list.Add(activity);
            }

            return list.ToArray();
        }

        private static Activity[] MakeManicTimeActivities(Func<Activity> getNewActivity, Func<Group> getNewGroup, CalendarItemType[] calendarItems, DateTime from, DateTime to, TimeSpan dayStartShift)
        {
            var list = new List<Activity>();
            var group = getNewGroup();
            for (var i = 0; i < calendarItems.Length; i++)
            {
                // The overlap test is half-open. With a shifted range of 09:00-17:00, an event
                // ending exactly at 09:00 or starting exactly at 17:00 is dropped.
                if (calendarItems[i].IsCancelled || calendarItems[i].End <= from.Add(dayStartShift) || calendarItems[i].Start >= to.Add(dayStartShift))
                {
                    continue;
                }

                var activity = getNewActivity();
                activity.Name = calendarItems[i].Subject;
                activity.Tag = calendarItems[i].Subject;
                activity.IsShareable = calendarItems[i].Sensitivity != CalendarItemSensitivityType.Normal;
                // This uses the same text layout as the Office 365 overload, but lists attendees
                // by their mailbox email addresses.
                activity.Description = (calendarItems[i].TextBody ?? "") + (!string.IsNullOrWhiteSpace(calendarItems[i].Location) ? "Location: " + calendarItems[i].Location + "\n" : "") + (calendarItems[i].RequiredAttendees != null && calendarItems[i].RequiredAttendees.Length > 0 ? "Required Attendees: " + string.Join(", ", calendarItems[i].RequiredAttendees.Select(r => r.Mailbox.EmailAddress)) + "\n" : "");
                activity.Group = group;
                // ToLocal applies only when the event's own time is kept; a clipped bound uses
                // the shifted from or to as it is.
                activity.StartTime = from.Add(dayStartShift) <= calendarItems[i].Start ? calendarItems[i].Start.ToLocal() : from.Add(dayStartShift);
                activity.EndTime = to.Add(dayStartShift) >= calendarItems[i].End ? calendarItems[i].End.ToLocal() : to.Add(dayStartShift);
                list.Add(activity);
            }

            return list.ToArray();
        }
    }
}
