/*
 * Exchange calendar timeline whose settings live in the base Timeline property bag. Each property
 * reads and writes that bag under its own name through nameof. Renaming a property therefore
 * changes its stored key, and values saved under the old name are no longer read.
 */
using System;
using Finkit.ManicTime.Plugins.Timelines;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class ExchangeCalendarTimeline : Timeline
    {
        public ExchangeCalendarTimeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName)
            : base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
        {
        }

        public int Color
        {
            get => GetPropertyValueOrDefault<int>(nameof(Color));
            set => SetPropertyValue(nameof(Color), value);
        }

#region Office 365 stuff
        /// <summary>
        /// The importer takes the Office 365 path when this is non-null and the Password and
        /// Service properties are not both set.
        /// </summary>
        public string AccessToken
        {
            get => GetPropertyValueOrDefault<string>(nameof(AccessToken));
            set => SetPropertyValue(nameof(AccessToken), value);
        }

        /// <summary>
        /// The token cache is held as an int array in the same bag, so it is saved along with the
        /// timeline's other settings.
        /// </summary>
        public int[] SerializedTokenCache
        {
            get => GetPropertyValueOrDefault<int[]>(nameof(SerializedTokenCache));
            set => SetPropertyValue(nameof(SerializedTokenCache), value);
        }

        public string ValidUntilUtc
        {
            get => GetPropertyValueOrDefault<string>(nameof(ValidUntilUtc));
            set => SetPropertyValue(nameof(ValidUntilUtc), value);
        }

        public string SerializedTokenCacheFormat
        {
            get => GetPropertyValueOrDefault<string>(nameof(SerializedTokenCacheFormat));
            set => SetPropertyValue(nameof(SerializedTokenCacheFormat), value);
        }
#endregion

        public string ExchangeCalendarId
        {
            get => GetPropertyValueOrDefault<string>(nameof(ExchangeCalendarId));
            set => SetPropertyValue(nameof(ExchangeCalendarId), value);
        }
    }
}
