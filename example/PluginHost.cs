using System.Reflection;
using System.Text.Json;
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Client.Timelines.Messaging;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.ObjectBuilding;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.Logging;

namespace Example;

/// <summary>
/// The client's part: the services it hands to plug-ins, the loading of every [Plugin] class of
/// the parts, and the timelines it makes from what a timeline file holds.
/// </summary>
public class PluginHost
{
    /// <summary>
    /// LoadAll and the plugins command load the parts in this order.
    /// </summary>
    public static readonly string[] Parts =
    {
        "ClientPlugins.Timelines.ExchangeCalendar",
        "ClientPlugins.Timelines.GoogleCalendar",
        "ClientPlugins.Timelines.OutlookCalendar",
        "Plugins.Acrobat",
        "ManicTime.Client.Plugins.Edge",
        "Plugins.AutoDeskInventor",
        "Plugins.Visio",
    };

    public ObjectBuilder Builder { get; } = new();
    public TimelineTypeRegistry Timelines { get; } = new();
    public SourceTypeRegistry Sources { get; } = new();
    public GlobalAppSettings Settings { get; } = new();
    public TimelinesMessageClient Messages { get; } = new();
    public string DataDirectory { get; }

    public PluginHost(string dataDirectory)
    {
        DataDirectory = dataDirectory;
        // The builder is registered under three interfaces so a plug-in asking for any of them
        // gets this same container.
        Builder.RegisterInstance<IObjectBuilder>(Builder);
        Builder.RegisterInstance<Finkit.ManicTime.Shared.Ioc.IServiceLocator>(Builder);
        Builder.RegisterInstance<IServiceRegistry>(Builder);
        Builder.RegisterInstance<ITranslator>(new Translator());
        Builder.RegisterInstance<ITimelineTypeRegistry>(Timelines);
        Builder.RegisterInstance<ITimelineFactory>(Timelines);
        Builder.RegisterInstance<ITimelineEntityFactory>(Timelines);
        Builder.RegisterInstance<ISourceTypeRegistry>(Sources);
        Builder.RegisterInstance(Settings);
        Builder.RegisterInstance(Messages);
        Builder.RegisterInstance<ILoggerFactory>(new LoggerFactory());
    }

    /// <summary>Builds every [Plugin] class of one part; each one that throws is handed to onFailure.</summary>
    public void Load(string part, Action<Type> onLoaded, Action<Type, Exception> onFailure)
    {
        // A part that cannot be found throws here; LoadAll has no catch, so the later parts are
        // then not loaded.
        var assembly = Assembly.Load(part);
        foreach (var type in ObjectBuilder.LoadableTypes(assembly).Where(t => t.GetCustomAttribute<PluginAttribute>() != null))
        {
            // A fresh context is registered before each plug-in type, with one data folder per
            // part: DataDirectory "data" and part "Plugins.Visio" give data/Plugins.Visio, with
            // the platform's separator.
            Builder.RegisterInstance(new PluginContext(part, Path.Combine(DataDirectory, part)));
            try
            {
                // Build is generic, so it is called through reflection; Invoke wraps anything
                // Build throws in TargetInvocationException.
                typeof(ObjectBuilder).GetMethod(nameof(ObjectBuilder.Build))!.MakeGenericMethod(type).Invoke(Builder, null);
                onLoaded(type);
            }
            catch (TargetInvocationException exception)
            {
                // When the wrapped exception is itself a TargetInvocationException, one more level
                // is removed so onFailure gets the exception beneath it. Exceptions of other
                // types, including those from onLoaded, are not caught.
                onFailure(type, exception.InnerException is TargetInvocationException inner ? inner.InnerException! : exception.InnerException!);
            }
        }
    }

    public void LoadAll(Action<Type, Exception> onFailure)
    {
        foreach (var part in Parts)
            Load(part, _ => { }, onFailure);
    }

    /// <summary>
    /// A timeline from a file: {"type": registered type name, "name": title, "id": optional,
    /// "properties": {name: value}}, made through the registered factory.
    /// </summary>
    public Timeline ReadTimeline(string path)
    {
        using var document = JsonDocument.Parse(File.ReadAllText(path));
        var root = document.RootElement;
        // "type" is required, since GetProperty throws KeyNotFoundException without it; "name" may
        // be absent and then gives null.
        var timeline = Timelines.Create(root.GetProperty("type").GetString()!, root.TryGetProperty("name", out var name) ? name.GetString() : null);
        if (root.TryGetProperty("id", out var id))
            timeline.Id = id.GetString();
        if (root.TryGetProperty("properties", out var properties))
            foreach (var property in properties.EnumerateObject())
                timeline[property.Name] = PlainValue(property.Value);
        return timeline;
    }

    /// <summary>
    /// Whole numbers within Int64 become long, others double: 3 gives 3L, while 2.5 and 1e30 give
    /// double. Objects and arrays are cloned because the document is disposed when ReadTimeline
    /// returns.
    /// </summary>
    private static object PlainValue(JsonElement value) => value.ValueKind switch
    {
        JsonValueKind.String => value.GetString(),
        JsonValueKind.Number => value.TryGetInt64(out var whole) ? whole : value.GetDouble(),
        JsonValueKind.True => true,
        JsonValueKind.False => false,
        JsonValueKind.Null => null,
        _ => value.Clone(),
    };

    /// <summary>What the parts registered, one line a registration.</summary>
    public IEnumerable<string> Registrations()
    {
        // Program compares these strings before and after each part, so identical text from two
        // registrations counts once.
        foreach (var type in Timelines.TimelineTypes.Keys) yield return $"timeline type: {type}";
        foreach (var type in Timelines.TimelineFactories.Keys) yield return $"timeline factory: {type}";
        foreach (var type in Sources.SourceTypes.Keys) yield return $"source type: {type}";
        foreach (var entry in Sources.DayViewLoaders) yield return $"day view loader: {entry.Key} ({entry.Value.GetType().Name})";
        foreach (var entry in Sources.ActivityFetchers) yield return $"activity fetcher: {entry.Key} ({entry.Value.GetType().Name})";
        foreach (var type in Sources.Wizards.Keys) yield return $"wizard: {type}";
        foreach (var tracker in Builder.GetAllInstances<IDocumentRetreiver>()) yield return $"document tracker: {tracker.GetType().Name}";
        foreach (var provider in Builder.GetAllInstances<IApplicationStatusProvider>()) yield return $"status provider: {provider.GetType().Name}";
    }
}
