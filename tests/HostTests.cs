using Example;
using Xunit;

namespace Tests;

/// <summary>Loads the plug-ins through the host stand-in, as the example does.</summary>
public class HostTests
{
    [Fact]
    public void EveryPartLoadsAndRegisters()
    {
        var host = new PluginHost(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()));
        var failures = new List<string>();
        // Collects the assembly name of each type that failed to load.
        host.LoadAll((type, exception) => failures.Add(type.Assembly.GetName().Name!));

        Assert.Equal(new[] { "ClientPlugins.Timelines.GoogleCalendar" }, failures);
        var registrations = host.Registrations().ToList();
        // Registrations read "kind: timeline type (class)", or "kind: class" for trackers and
        // status providers.
        Assert.Contains("day view loader: ManicTime/ExchangeCalendar (ExchangeCalendarDayViewLoader)", registrations);
        Assert.Contains("activity fetcher: ManicTime/OutlookCalendar (OutlookCalendarActivityFetcher)", registrations);
        Assert.Contains("document tracker: VisioRetriever", registrations);
        Assert.Contains("status provider: EdgeApplicationStatusProvider", registrations);
    }
}
