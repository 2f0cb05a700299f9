using System.Net;
using System.Net.Sockets;
using Example;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Office365Calendar;
using Xunit;

namespace Tests;

/// <summary>The Exchange / Office 365 calendar timeline, loaded as the example loads it, against the calendar stand-ins.</summary>
public class ExchangeCalendarTests : IDisposable
{
    private const string Type = "ManicTime/ExchangeCalendar";
    private static readonly string Data = Path.Combine(AppContext.BaseDirectory, "data", "exchange");
    private static readonly DateTime Day = new(2024, 3, 4);
    private readonly Office365CalendarServer _server;
    private readonly PluginHost _host = new(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()));

    public ExchangeCalendarTests()
    {
        var free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        var port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        _server = new Office365CalendarServer(port, Path.Combine(Data, "events.json"), "token-1");
        Environment.SetEnvironmentVariable("Office365ApiUrl", $"http://127.0.0.1:{port}/api/v1.0/");
        Environment.SetEnvironmentVariable("Exchange365MailboxFile", Path.Combine(Data, "mailboxes.json"));
        // Load failures are rethrown, so a part that fails to load fails the constructor instead
        // of later tests.
        _host.Load("ClientPlugins.Timelines.ExchangeCalendar", _ => { }, (_, e) => throw e);
    }

    public void Dispose() => _server.Dispose();

    [Fact]
    public void Office365DayViewShowsTheDayClippedWithoutCancelledEvents()
    {
        var activities = DayView(_host.ReadTimeline(Path.Combine(Data, "office365.timeline.json")));

        Assert.Equal(new[] { "Standup", "Review", "Night shift" }, activities.Select(a => a.Name));
        // "Night shift" is clipped to the day view's end: 23:00 to 00:00 of the next day. Search
        // (below) keeps its real end at 01:00.
        Assert.Equal((Day.AddHours(23), Day.AddDays(1)), (activities[2].StartTime.DateTime, activities[2].EndTime.DateTime));
    }

    [Fact]
    public void LegacyDayViewReadsTheMailboxWithTheDecryptedPassword()
    {
        var timeline = _host.ReadTimeline(Path.Combine(Data, "exchange.timeline.json"));
        var activities = DayView(timeline);

        Assert.Equal(new[] { "Budget", "Demo" }, activities.Select(a => a.Name));

        // A day that starts at noon runs to noon of the next day.
        Environment.SetEnvironmentVariable("DayStart", "12:00");
        try
        {
            Assert.Equal("Demo 04 15:00-16:00,Retro 05 10:00-11:00", string.Join(",", DayView(timeline)
                .Select(a => $"{a.Name} {a.StartTime:dd HH:mm}-{a.EndTime:HH:mm}")));
        }
        finally
        {
            // Cleared in finally, so the other tests get the default day start even when the
            // assert fails.
            Environment.SetEnvironmentVariable("DayStart", null);
        }
    }

    [Fact]
    public void SearchGivesTheRangeInChronologicalOrder()
    {
        var activities = Search(_host.ReadTimeline(Path.Combine(Data, "office365.timeline.json")), Day, Day.AddDays(1));

        Assert.Equal(new[] { "Standup", "Review", "Night shift", "Planning" }, activities.Select(a => a.Name));
        Assert.Equal(Day.AddDays(1).AddHours(1), activities[2].EndTime.DateTime);
    }

    [Theory]
    [InlineData("ann@contoso.test", "bad-token", "Budget,Demo,Retro")]
    [InlineData(null, "token-1", "Standup,Review,Night shift,Planning")]
    public void PasswordIsPreferredOverToken(string? service, string? token, string expected)
    {
        Assert.Equal(expected, string.Join(",", Search(Timeline(service, token), Day, Day.AddDays(1)).Select(a => a.Name)));
    }

    [Theory]
    [InlineData(null, "missing_credentials")]
    [InlineData("bad-token", "Code: Unauthorized. Reason: The access token is missing or not valid.")]
    public void FailuresAreReportedWithTheirText(string? token, string expected)
    {
        Assert.EndsWith(expected, Assert.ThrowsAny<Exception>(() => Search(Timeline(null, token), Day, Day)).Message);
    }

    [Theory]
    [InlineData("team@contoso.test", null, 4, "Sprint 09:00-11:00,Wrap-up 11:00-12:00")]
    [InlineData("ann@contoso.test", null, 5, "Retro 10:00-11:00")]
    [InlineData(null, "token-1", 6, "Standup 09:00-09:15,Lunch talk 12:00-12:50,Review 13:00-14:30,Close 15:00-15:30")]
    public void DayViewMergesEntriesWithEqualTitles(string? service, string? token, int day, string expected)
    {
        Assert.Equal(expected, string.Join(",", DayView(Timeline(service, token), new DateTime(2024, 3, day)).Select(a => $"{a.Name} {a.StartTime:HH:mm}-{a.EndTime:HH:mm}")));
    }

    private Timeline Timeline(string? service, string? token)
    {
        var timeline = _host.Timelines.Create(Type, "test");
        if (service != null)
            (timeline["Service"], timeline["Password"]) = (service, "FWhzPbrZWE/9cXntOjkkIS==");
        if (token != null)
            (timeline["AccessToken"], timeline["ValidUntilUtc"], timeline["SerializedTokenCache"]) = (token, "2099-01-01T00:00:00Z", new int[0]);
        return timeline;
    }

    private List<Activity> DayView(Timeline timeline, DateTime? day = null)
    {
        var done = new TaskCompletionSource<Activity[]>();
        // BeginLoad reports through a callback. The TaskCompletionSource turns it into a result or
        // an exception, and .Result blocks until it arrives.
        _host.Sources.DayViewLoaders[Type].BeginLoad(new Dictionary<Timeline, object> { [timeline] = null }, day ?? Day, (day ?? Day).AddDays(1),
            (results, error) => { if (error != null) done.SetException(error); else done.SetResult(results[timeline].Groups); });
        // Null entries in Groups are dropped before comparing.
        return done.Task.Result.Where(a => a != null).ToList();
    }

    private List<Activity> Search(Timeline timeline, DateTime from, DateTime to) =>
        _host.Sources.ActivityFetchers[Type].Enumerate(timeline, DateTimeHelper.DateTimeToDayOffset(from), DateTimeHelper.DateTimeToDayOffset(to), "", false).ToList();
}
