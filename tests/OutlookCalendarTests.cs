using ClientPlugins.Timelines.OutlookCalendar;
using ClientPlugins.Timelines.OutlookCalendar.Wizard;
using Example;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Xunit;
using OutlookCalendarItem = ClientPlugins.Timelines.OutlookCalendar.OutlookCalendar;

namespace Tests;

/// <summary>The Outlook calendar part, loaded as the example loads it, over tests/data/outlook/store.json.</summary>
public class OutlookCalendarTests
{
    private const string Type = OutlookCalendarLoaderPlugin.TimelineTypeName;
    private readonly PluginHost _host = new(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()));
    private readonly OutlookCalendarTimeline _timeline;

    public OutlookCalendarTests()
    {
        // Resolved against the current directory, not AppContext.BaseDirectory. The test must run
        // with the output folder as its working directory, as the timeline path below also
        // assumes.
        Environment.SetEnvironmentVariable("OutlookStoreFile", Path.GetFullPath(Path.Combine("data", "outlook", "store.json")));
        _host.Load("ClientPlugins.Timelines.OutlookCalendar", _ => { }, (_, e) => throw e);
        _timeline = (OutlookCalendarTimeline)_host.ReadTimeline(Path.Combine("data", "outlook", "timeline.json"));
    }

    private string[] Day(string date)
    {
        var day = DateTime.Parse(date);
        var done = new TaskCompletionSource<DayViewLoadResult>();
        _host.Sources.DayViewLoaders[Type].BeginLoad(new Dictionary<Timeline, object> { [_timeline] = null }, day, day.AddDays(1),
            (results, error) => { if (error != null) done.SetException(error); else done.SetResult(results[_timeline]); });
        return done.Task.Result.Groups.Select(Line).ToArray();
    }

    private static string Line(Activity a) => $"{a.StartTime:dd HH:mm}-{a.EndTime:HH:mm} {a.Name} [{a.Group.Name} {a.Group.Color:X6}]";

    [Fact]
    public void DayViewShowsTheDaysAppointmentsOfTheChosenCalendars()
    {
        Assert.Equal(new[]
        {
            "06 00:00-00:30 Night deploy [Work FF0000]",
            "06 09:00-09:30 Standup [Work FF0000]",
            "06 10:00-12:00 Focus block [Work FF0000]",
            "06 13:00-15:00 Review [Work FF0000]",
        }, Day("2024-05-06"));
    }

    [Fact]
    public void SearchGivesNewestDayFirstAndLatestEndFirst()
    {
        var found = _host.Sources.ActivityFetchers[Type].Enumerate(_timeline,
            DateTimeHelper.DateTimeToDayOffset(new DateTime(2024, 5, 5)), DateTimeHelper.DateTimeToDayOffset(new DateTime(2024, 5, 7)), "", false);
        // An appointment that crosses midnight is found once for each day it touches, so "Night
        // deploy" appears twice.
        Assert.Equal(new[] { "06 Review", "06 Focus block", "06 Standup", "06 Night deploy", "05 Night deploy" },
            found.Select(a => $"{a.StartTime:dd} {a.Name}"));
    }

    [Fact]
    public void WizardListsTheCalendarsAndMarksThoseOfTheEditedTimeline()
    {
        var wizard = (AddOutlookCalendarSourceTimelineViewModel)_host.Sources.Wizards[Type]();
        wizard.WizardState = new TimelineEditorWizardState { Timeline = _timeline };
        wizard.OnViewLoaded(false);

        // Every calendar in the store is listed, and only those already in the edited timeline are
        // checked.
        Assert.Equal(new[] { "work Work True", "home Home False" },
            wizard.OutlookCalendars.Select(c => $"{c.OutlookCalendarFolder.Id} {c.OutlookCalendarFolder.Name} {c.IsChecked}"));
        Assert.Equal("My calendar", wizard.Title);
    }

    [Theory]
    [InlineData(false, "Work FF0000,Work FF0000,Work FF0000,Work FF0000")]
    [InlineData(true, "Work FF0000,Meeting 3366FF,Focus 22AA44,Meeting 3366FF")]
    public void GroupsByCategoryOrByCalendar(bool useCategories, string groups)
    {
        // This changes the shared timeline. xUnit builds a new test-class instance for each test,
        // so the change does not carry over.
        _timeline.UseCategories = useCategories;
        Assert.Equal(groups, string.Join(",", Day("2024-05-06").Select(l => l[(l.IndexOf('[') + 1)..^1])));
    }

    [Theory]
    [InlineData("work", "2024-05-05", "05 23:30-00:00 Night deploy [Work FF0000]")]
    [InlineData("work", "2024-05-09", "")]
    [InlineData("home", "2024-05-06", "06 18:00-19:00 Dentist [Home 00FF00]")]
    public void ReadsOnlyChosenCalendarsWithinTheDay(string calendar, string date, string expected)
    {
        // Name and Color come from this timeline entry, not from the store. So "home" shows as
        // "Home 00FF00".
        _timeline.OutlookCalendars = new() { new OutlookCalendarItem { OutlookCalendarId = calendar, Name = calendar == "work" ? "Work" : "Home", Color = calendar == "work" ? 0xFF0000 : 0x00FF00 } };
        Assert.Equal(expected, string.Join("|", Day(date)));
    }
}
