// The client's part, and no more: loads every [Plugin] class of the parts through the host
// stand-in, then calls what they registered.
using System.Globalization;
using Example;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

const string Usage = """
    usage: example plugins
           example day <timeline file> <yyyy-MM-dd>
           example search <timeline file> <from yyyy-MM-dd> <to yyyy-MM-dd>
           example document <process name> <window class> <process path> [<window title>]
    """;

var host = new PluginHost(GlobalDataDirectory());
var command = args.FirstOrDefault();
// Minimum argument counts include the command: plugins 1, day 3, search 4, and document 4 from the
// default arm; a document title is optional.
if (command is not ("plugins" or "day" or "search" or "document")
    || args.Length < command switch { "plugins" => 1, "day" => 3, "search" => 4, _ => 4 })
{
    Console.Error.WriteLine(Usage);
    // Exit code 2 marks a usage error, 1 a failed run.
    return 2;
}

if (command == "plugins")
{
    foreach (var part in PluginHost.Parts)
    {
        // A snapshot before each part, so only registrations new with this part are listed; text
        // identical to an earlier line is not shown again.
        var before = host.Registrations().ToHashSet();
        host.Load(part,
            type => Console.WriteLine($"{part}: {type.FullName} loaded"),
            (type, exception) => Console.WriteLine($"{part}: {type.FullName} failed: {Cause(exception)}"));
        foreach (var registration in host.Registrations().Where(r => !before.Contains(r)))
            Console.WriteLine($"  {registration}");
    }
    return 0;
}

// A plug-in that fails to load is reported and skipped; the command still runs with the rest.
host.LoadAll((type, exception) => Console.Error.WriteLine($"{type.FullName} failed to load: {Cause(exception)}"));

if (command == "document")
{
    var application = new ApplicationInfo
    {
        ProcessName = args[1],
        ClassName = args[2],
        ApplicationProcessPath = args[3],
        WindowTitle = args.Length > 4 ? args[4] : "",
    };
    foreach (var tracker in host.Builder.GetAllInstances<IDocumentRetreiver>())
        Console.WriteLine($"{tracker.GetType().Name}: {Answer(() => Describe(tracker.GetDocument(application)))}");
    foreach (var provider in host.Builder.GetAllInstances<IApplicationStatusProvider>())
        Console.WriteLine($"{provider.GetType().Name}: {Answer(() => provider.GetApplicationStatus(new ActiveProcess { ProcessName = application.ProcessName }, IntPtr.Zero)?.ToString() ?? "none")}");
    return 0;
}

var timeline = host.ReadTimeline(args[1]);
// ParseExact throws FormatException for any other date layout; nothing here catches it.
var from = DateTime.ParseExact(args[2], "yyyy-MM-dd", CultureInfo.InvariantCulture);
if (command == "day")
{
    if (!host.Sources.DayViewLoaders.TryGetValue(timeline.TypeName, out var loader))
    {
        Console.Error.WriteLine($"No day view loader is registered for {timeline.TypeName}.");
        return 1;
    }
    var done = new TaskCompletionSource<(DayViewLoadResult Result, Exception Error)>();
    // Loads exactly one day, from midnight of the given date to the next midnight.
    loader.BeginLoad(new Dictionary<Timeline, object> { [timeline] = null }, from, from.AddDays(1),
        (results, error) => done.TrySetResult((results?.GetValueOrDefault(timeline), error)));
    // Blocks until the loader calls back; a loader that never calls back leaves this waiting.
    var (result, failure) = done.Task.Result;
    if (failure != null)
    {
        Console.Error.WriteLine(Cause(failure));
        return 1;
    }
    // A timeline missing from the results prints nothing; null entries in Groups are skipped.
    foreach (var activity in result?.Groups.Where(a => a != null) ?? Enumerable.Empty<Activity>())
        Console.WriteLine(Format(activity));
    return 0;
}

if (!host.Sources.ActivityFetchers.TryGetValue(timeline.TypeName, out var fetcher))
{
    Console.Error.WriteLine($"No activity fetcher is registered for {timeline.TypeName}.");
    return 1;
}
var to = DateTime.ParseExact(args[3], "yyyy-MM-dd", CultureInfo.InvariantCulture);
try
{
    foreach (var activity in fetcher.Enumerate(timeline, DateTimeHelper.DateTimeToDayOffset(from), DateTimeHelper.DateTimeToDayOffset(to), "", false))
        Console.WriteLine(Format(activity));
}
catch (Exception exception)
{
    Console.Error.WriteLine(Cause(exception));
    return 1;
}
return 0;

static string GlobalDataDirectory() =>
    Environment.GetEnvironmentVariable("PLUGIN_DATA") is { Length: > 0 } folder ? folder : Path.Combine(Directory.GetCurrentDirectory(), "plugin-data");

static string Format(Activity activity) =>
    $"{activity.StartTime:yyyy-MM-dd HH:mm} - {activity.EndTime:HH:mm}  {activity.Name}" +
    (activity.Group?.Name is { Length: > 0 } group ? $"  [{group}, #{activity.Group.Color:X6}]" : "");

static string Describe(DocumentInfo document) =>
    document == null ? "none" : $"{document.DisplayName} | {document.FullName} | {document.DocumentType}";

static string Answer(Func<string> ask)
{
    try
    {
        return ask();
    }
    catch (Exception exception)
    {
        return Cause(exception);
    }
}

static string Cause(Exception exception) =>
    $"{exception.GetBaseException().GetType().Name}: {exception.GetBaseException().Message}";
