/*
 * Keeps three timeline settings, a group colour, the calendars to show and a user id, in the base
 * Timeline's named property store instead of fields. Each getter and setter uses the same string
 * key, so renaming one key alone would lose the stored value.
 */
using System;
using Finkit.ManicTime.Plugins.Timelines;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarTimeline : Timeline
    {
        public int GroupColor
        {
            get => GetPropertyValueOrDefault<int>("GroupColor");
            set => SetPropertyValue("GroupColor", value);
        }

        public string[] CalendarsToShow
        {
            get => GetPropertyValueOrDefault<string[]>("CalendarsToShow");
            set => SetPropertyValue("CalendarsToShow", value);
        }

        public string UserId
        {
            get => GetPropertyValueOrDefault<string>("UserId");
            set => SetPropertyValue("UserId", value);
        }

        /// <summary>
        /// Passes every argument unchanged to the base Timeline and adds no state of its own.
        /// </summary>
        public GoogleCalendarTimeline(TimelineType timelineType, string typeName, string genericTypeName,
            Func<Timeline, string> getDefaultDisplayName)
            : base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
        {
        }
    }
}
