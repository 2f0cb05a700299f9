/*
 * Timeline subclass that keeps its chosen calendars and a category flag in the base class's keyed
 * property store, under each property's own name. When no value is found, both getters write a
 * default back into the store. A first read on an empty timeline therefore leaves an empty list or
 * false persisted there.
 */
using System;
using System.Collections.Generic;
using Finkit.ManicTime.Plugins.Timelines;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public class OutlookCalendarTimeline : Timeline
    {
        public List<OutlookCalendar> OutlookCalendars
        {
            get => GetPropertyValueOrDefault<List<OutlookCalendar>>(nameof(OutlookCalendars)) ?? (OutlookCalendars = new List<OutlookCalendar>());
            set => this[nameof(OutlookCalendars)] = value;
        }

        public bool UseCategories
        {
            get
            {
                bool? val = GetPropertyValueOrDefault<bool?>(nameof(UseCategories));

                if (val is not null) return (bool)val;

                this[nameof(UseCategories)] = false;
                return false;
            }
            set => this[nameof(UseCategories)] = value;
        }

        public OutlookCalendarTimeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName)
            : base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
        {
        }
    }
}
