namespace ClientPlugins.Timelines.GoogleCalendar;

/// <summary>
/// The time zone the client runs in. An all-day event's date carries no zone, and ToLocalTime
/// reads it as UTC, so the importer shifts its range by this same offset before comparing.
/// </summary>
public static class ManicTimeProjectTimeZoneMapping {
    public static TimeSpan ManicTimeRuntimeUtcOffset => TimeZoneInfo.Local.GetUtcOffset(DateTime.Now);
}
