using ClientPlugins.Timelines.GoogleCalendar;
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using Example;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Util.Store;
using Xunit;

namespace Tests;

public class GoogleCalendarTests
{
    private readonly PluginHost _host = new(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()));
    private readonly GoogleCalendarTimeline _timeline;

    public GoogleCalendarTests()
    {
        Environment.SetEnvironmentVariable("GoogleCalendarDataFile", Path.Combine(AppContext.BaseDirectory, "data/google/calendars.json"));
        Exception failure = null;
        // The load failure is recorded rather than thrown, and the test goes on with what the
        // builder registered. HostTests also expects this part as the only failing one.
        _host.Load("ClientPlugins.Timelines.GoogleCalendar", _ => { }, (_, exception) => failure = exception);
        Assert.IsType<NotSupportedException>(failure.GetBaseException());
        // A still-valid token stored under the user id, as the wizard's sign-in leaves it.
        new FileDataStore(Path.Combine(_host.DataDirectory, "ClientPlugins.Timelines.GoogleCalendar"), true)
            .StoreAsync("user-1", new TokenResponse { AccessToken = "token", ExpiresInSeconds = 3600, IssuedUtc = DateTime.UtcNow }).Wait();
        var type = GoogleCalendarLoaderPlugin.TimelineTypeName;
        _timeline = new GoogleCalendarTimeline(new TimelineType("spec", type, () => type), type, type, _ => "")
        {
            UserId = "user-1",
            CalendarsToShow = new[] { "work", "home" },
        };
    }

    private static string Line(Activity a) =>
        $"{a.StartTime:dd HH:mm}-{a.EndTime:dd HH:mm} {a.Name} [{a.Group.Name} {a.Group.Color:X6}] {a.Description?.Replace(Environment.NewLine, "|")}";

    [Fact]
    public async Task DayViewLoaderGivesTheChosenCalendarsEventsOfTheDay()
    {
        var loader = _host.Builder.GetInstance<GoogleCalendarDayViewLoader>();
        var done = new TaskCompletionSource<(DayViewLoadResult, Exception)>();
        loader.BeginLoad(new Dictionary<Timeline, object> { [_timeline] = null }, new DateTime(2024, 5, 6), new DateTime(2024, 5, 7),
            (results, error) => done.SetResult((results[_timeline], error)));
        var (result, failure) = await done.Task;

        Assert.Null(failure);
        // The order is not by start time. "Workshop" at 08:00 follows "Standup" at 09:00, and the
        // home calendar comes after work. The all-day "Offsite" spans the whole day, 06 00:00 to
        // 07 00:00.
        Assert.Equal(new[]
        {
            "06 09:00-06 09:30 Standup [Work A4BDFC] Daily|Location: Room 1|",
            "06 08:00-06 18:00 Workshop [Work A4BDFC] ",
            "06 00:00-07 00:00 Offsite [Work A4BDFC] ",
            "06 19:00-06 20:00 Dinner [Home 7AE7BF] ",
        }, result.Groups.Select(Line));
        // Only the all-day event is read-only.
        Assert.Equal(new[] { "Offsite" }, result.Groups.Where(a => a.IsReadOnly).Select(a => a.Name));
    }

    [Fact]
    public async Task WizardShowsAFailedSignInOnceAndStartsNoOther()
    {
        var wizard = _host.Builder.GetInstance<AddGoogleCalendarTimelineViewModel>();
        wizard.WizardState = new TimelineEditorWizardState();
        var errors = 0;
        var listShown = new TaskCompletionSource();
        wizard.PropertyChanged += (_, e) =>
        {
            // Counts every Error change notification. A failed sign-in must give exactly one.
            errors += e.PropertyName == "Error" ? 1 : 0;
            if (e.PropertyName == "CalendarListVisible")
                listShown.SetResult();
        };

        // A new user has no stored token, and no browser can be opened here: the sign-in fails.
        wizard.AuthorizeCommand.Execute(null);
        // The list becoming visible marks the end of the sign-in attempt. The timeout makes a hang
        // fail the test instead of blocking it.
        await listShown.Task.WaitAsync(TimeSpan.FromSeconds(30));

        Assert.Equal(1, errors);
        Assert.Null(wizard.CalendarList);
    }

    [Theory]
    // An all-day event is kept only when it covers the whole range, and then takes the range.
    [InlineData("2024-05-06 09:00", "2024-05-06 17:00", "06 09:00-06 09:30 Standup,06 09:00-06 17:00 Workshop,06 09:00-06 17:00 Offsite")]
    [InlineData("2024-05-06 00:00", "2024-05-09 00:00", "06 09:00-06 09:30 Standup,06 08:00-06 18:00 Workshop,08 10:00-08 11:00 Review,06 19:00-06 20:00 Dinner")]
    [InlineData("2024-05-07 00:00", "2024-05-08 00:00", "")]
    public void ImporterClipsToTheRangeAndKeepsAllDayEventsCoveringIt(string from, string to, string expected)
    {
        var activities = _host.Builder.GetInstance<GoogleCalendarImporter>().GetEvents(
            _timeline.UserId, () => new Finkit.ManicTime.Plugins.Groups.Group(), () => new SingleGroupActivity(),
            _timeline.CalendarsToShow, DateTime.Parse(from), DateTime.Parse(to));

        Assert.Equal(expected, string.Join(",", activities.Select(a => $"{a.StartTime:dd HH:mm}-{a.EndTime:dd HH:mm} {a.Name}")));
    }
}
