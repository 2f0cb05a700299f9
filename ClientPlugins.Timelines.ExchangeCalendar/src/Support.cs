using System;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    /// <summary>The event a timeline is saved with after its token was renewed.</summary>
    public class ExchangeCalendarEvent
    {
    }

    public static class LogHelper
    {
        public static void LogException(Exception exception) => Console.Error.WriteLine(exception);
    }

    public static class Strings
    {
        public const string AddExchangeTimelineHeader = "Add Exchange calendar timeline";
    }

    public static class Shared
    {
        public const string TimelineName = "Exchange calendar";
    }
}
