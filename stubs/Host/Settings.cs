// Stand-in for the desktop client's settings and helpers (the client itself is not in this
// repository): settings with their defaults, each overridable by an environment variable of the
// same name, and the day-number and date helpers the plug-ins call.
namespace Finkit.ManicTime.Shared.AppSettings
{
    public interface IAppSettings
    {
        /// <summary>How often local data sources are read, in hours.</summary>
        double LocalDataSourcesPollInterval { get; }
    }

    public class GlobalAppSettings : IAppSettings
    {
        /// <summary>How far plug-in timelines are shifted, in seconds.</summary>
        public int PluginPollInterval { get; set; } = int.Parse(Get(nameof(PluginPollInterval), "0"));

        public double LocalDataSourcesPollInterval { get; set; } = double.Parse(Get(nameof(LocalDataSourcesPollInterval), "0"), System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>The time of day the user's day starts at, on today's date.</summary>
        public DateTime GetDayStart(string userId, bool useServerSettings) =>
            DateTime.Today.Add(TimeSpan.Parse(Get("DayStart", "00:00"), System.Globalization.CultureInfo.InvariantCulture));

        /// <summary>A setting by name: the environment variable of that name, or the default.</summary>
        public static string Get(string name, string defaultValue) =>
            Environment.GetEnvironmentVariable(name) is { Length: > 0 } value ? value : defaultValue;
    }
}

namespace Finkit.ManicTime.Shared
{
    public static class DateTimeUtilities
    {
        public static TimeSpan ToTimeSpanFromHours(double hours) => TimeSpan.FromHours(hours);
    }
}

namespace Finkit.ManicTime.Shared.Helpers
{
    public static class EnumerableExtensions
    {
        public static void Each<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
                action(item);
        }
    }
}

namespace Finkit.ManicTime.Client.Plugins
{
    /// <summary>Day numbers, as the client passes them: whole days since 0001-01-01.</summary>
    public static class DateTimeHelper
    {
        public static DateTime DayOffsetToDateTime(int day, TimeSpan dayStart) =>
            DateTime.SpecifyKind(DateTime.MinValue.AddDays(day).Add(dayStart), DateTimeKind.Local);

        /// <summary>The day number of the day a time falls on.</summary>
        public static int DateTimeToDayOffset(DateTime time) => (time.Date - DateTime.MinValue).Days;
    }
}

namespace Finkit.ManicTime.Utilities
{
    public static class DateTimeConversions
    {
        /// <summary>A UTC time as local time; other times are taken as they are.</summary>
        public static DateTime ToLocal(this DateTime time) => time.Kind == DateTimeKind.Utc ? time.ToLocalTime() : time;
    }
}
