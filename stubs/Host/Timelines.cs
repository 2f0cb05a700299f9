// Stand-in for the desktop client's timeline API (the client itself is not in this repository):
// timelines that keep their properties by name, their entities, the registries that keep what the
// plug-ins register and the message client that saves timelines.
using System.Text.Json;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using Finkit.ManicTime.Client.ActivityTimelines;

namespace Finkit.ManicTime.Plugins.Timelines
{
    public class TimelineType
    {
        private readonly Func<string> _getDisplayName;

        public TimelineType(string spec, string typeName, Func<string> getDisplayName)
        {
            Spec = spec;
            TypeName = typeName;
            _getDisplayName = getDisplayName;
        }

        public string Spec { get; }
        public string TypeName { get; }
        public bool IsReadOnly { get; private set; }

        public TimelineType WithReadOnly(bool isReadOnly)
        {
            IsReadOnly = isReadOnly;
            return this;
        }

        public string GetDisplayName(Timeline timeline) => _getDisplayName();
    }

    /// <summary>The account a timeline's data comes from.</summary>
    public class TimelineSource
    {
        public TimelineOwner Owner { get; set; } = new();
    }

    public class TimelineOwner
    {
        public string DisplayName { get; set; }
    }

    /// <summary>
    /// A timeline keeps every setting in its property bag, by name; values read back are converted
    /// to the type asked for, so a value loaded from a file reads as the property's own type.
    /// </summary>
    public class Timeline
    {
        private static readonly JsonSerializerOptions ConversionOptions = new() { PropertyNameCaseInsensitive = true };
        private readonly Func<Timeline, string> _getDefaultDisplayName;

        public Timeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName)
        {
            TimelineType = timelineType;
            TypeName = typeName;
            GenericTypeName = genericTypeName;
            _getDefaultDisplayName = getDefaultDisplayName;
        }

        public TimelineType TimelineType { get; }
        public string TypeName { get; set; }
        public string GenericTypeName { get; }
        public string Id { get; set; } = Guid.NewGuid().ToString();
        public int Version { get; set; }
        public string TimelineName { get; set; }
        public string Description { get; set; }
        public TimeSpan UpdateInterval { get; set; }
        public TimelineSource Source { get; set; } = new();
        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();

        public string DisplayName => string.IsNullOrEmpty(TimelineName) ? _getDefaultDisplayName(this) : TimelineName;

        public object this[string name]
        {
            get => Properties.TryGetValue(name, out var value) ? value : null;
            set => Properties[name] = value;
        }

        protected T GetPropertyValueOrDefault<T>(string name)
        {
            if (!Properties.TryGetValue(name, out var value) || value == null)
                return default;
            if (value is T typed)
                return typed;
            return JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(value), ConversionOptions);
        }

        protected void SetPropertyValue(string name, object value) => Properties[name] = value;
    }

}

namespace Finkit.ManicTime.Common
{
    public interface ITimelineFactory
    {
        /// <summary>A new timeline of the registered type, under the given name.</summary>
        Timeline Create(string typeName, string timelineName);

        /// <summary>A new timeline of the registered type that is not shown until it is saved.</summary>
        Timeline CreateHiddenTimeline(string typeName, string key);
    }
}

namespace Finkit.ManicTime.Plugins
{
    public interface ITimelineEntityFactory
    {
        /// <summary>The entity registered for the timeline's type, or a plain T.</summary>
        T Create<T>(Timeline timeline) where T : class;
    }
}

namespace Finkit.ManicTime.Client.ActivityTimelines
{
    using Finkit.ManicTime.Common;
    using Finkit.ManicTime.Plugins;

    public interface ITimelineTypeRegistry
    {
        void RegisterTimelineType(TimelineType timelineType);

        void RegisterTimelineFactory<T>(string typeName, Func<T> factory) where T : Timeline;

        void RegisterTimelineEntityFactory<T>(string typeName, Func<T> factory) where T : class;
    }

    /// <summary>Keeps the timeline types and factories that the plug-ins register.</summary>
    public class TimelineTypeRegistry : ITimelineTypeRegistry, ITimelineFactory, ITimelineEntityFactory
    {
        public Dictionary<string, TimelineType> TimelineTypes { get; } = new();
        public Dictionary<string, Func<Timeline>> TimelineFactories { get; } = new();
        public Dictionary<string, List<(Type Type, Func<object> Factory)>> EntityFactories { get; } = new();

        public void RegisterTimelineType(TimelineType timelineType) => TimelineTypes[timelineType.TypeName] = timelineType;

        public void RegisterTimelineFactory<T>(string typeName, Func<T> factory) where T : Timeline => TimelineFactories[typeName] = factory;

        public void RegisterTimelineEntityFactory<T>(string typeName, Func<T> factory) where T : class
        {
            if (!EntityFactories.TryGetValue(typeName, out var factories))
                EntityFactories[typeName] = factories = new();
            factories.Add((typeof(T), factory));
        }

        public Timeline Create(string typeName, string timelineName)
        {
            if (!TimelineFactories.TryGetValue(typeName, out var factory))
                throw new KeyNotFoundException($"No timeline type '{typeName}' is registered.");
            var timeline = factory();
            timeline.TimelineName = timelineName;
            return timeline;
        }

        public Timeline CreateHiddenTimeline(string typeName, string key) => Create(typeName, null);

        public T Create<T>(Timeline timeline) where T : class
        {
            if (EntityFactories.TryGetValue(timeline.TypeName, out var factories))
                foreach (var entry in factories.Where(f => typeof(T).IsAssignableFrom(f.Type)))
                    return (T)entry.Factory();
            return Activator.CreateInstance<T>();
        }
    }
}

namespace Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager
{
    /// <summary>Keeps the source types and the per-type services that the plug-ins register.</summary>
    public interface ISourceTypeRegistry
    {
        void RegisterSourceType(SourceType sourceType);

        void RegisterActivityFetcher(string typeName, IActivityFetcher activityFetcher);

        void RegisterDayViewLoader(string typeName, IDayViewLoader dayViewLoader);

        void RegisterTimelineEditorWizard(string typeName, Func<WizardModel<TimelineEditorWizardState>> createWizard);
    }

    public class SourceTypeRegistry : ISourceTypeRegistry
    {
        public Dictionary<string, SourceType> SourceTypes { get; } = new();
        public Dictionary<string, IActivityFetcher> ActivityFetchers { get; } = new();
        public Dictionary<string, IDayViewLoader> DayViewLoaders { get; } = new();
        public Dictionary<string, Func<WizardModel<TimelineEditorWizardState>>> Wizards { get; } = new();

        public void RegisterSourceType(SourceType sourceType) => SourceTypes[sourceType.TypeName] = sourceType;

        public void RegisterActivityFetcher(string typeName, IActivityFetcher activityFetcher) => ActivityFetchers[typeName] = activityFetcher;

        public void RegisterDayViewLoader(string typeName, IDayViewLoader dayViewLoader) => DayViewLoaders[typeName] = dayViewLoader;

        public void RegisterTimelineEditorWizard(string typeName, Func<WizardModel<TimelineEditorWizardState>> createWizard) => Wizards[typeName] = createWizard;
    }

    /// <summary>A kind of source the user can add a timeline from.</summary>
    public class SourceType
    {
        public SourceType(string typeName, Func<string> getDisplayName, int order)
        {
            TypeName = typeName;
            GetDisplayName = getDisplayName;
            Order = order;
        }

        public string TypeName { get; }
        public Func<string> GetDisplayName { get; }
        public int Order { get; }
        public string HelpTopic { get; private set; }
        public string Icon { get; private set; }
        public Func<string> GetDescription { get; private set; }

        public SourceType WithHelpTopic(string helpTopic)
        {
            HelpTopic = helpTopic;
            return this;
        }

        public SourceType WithIcon(string icon)
        {
            Icon = icon;
            return this;
        }

        public SourceType WithDescription(Func<string> getDescription)
        {
            GetDescription = getDescription;
            return this;
        }
    }
}

namespace Finkit.ManicTime.Plugins.Activities
{
    public class Activity
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Tag { get; set; }
        public Group Group { get; set; }
        public DateTimeOffset StartTime { get; set; }
        public DateTimeOffset EndTime { get; set; }
        public bool IsRecovered { get; set; }
        public bool IsReadOnly { get; set; }
        public bool IsShareable { get; set; }
    }

    /// <summary>An activity that belongs to one group.</summary>
    public class SingleGroupActivity : Activity
    {
        public SingleGroupActivity(Group group = null)
        {
            Group = group;
        }
    }
}

namespace Finkit.ManicTime.Plugins.Groups
{
    public class Group
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public int Color { get; set; }
    }
}

namespace Finkit.ManicTime.Plugins.Folders
{
    public class Folder
    {
    }
}

namespace Finkit.ManicTime.Client.Views.DayView
{
    public interface IDayViewLoader
    {
        void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime, Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete);
    }

    public class DayViewLoadResult
    {
        public DayViewLoadResult(Activity[] groups, Folder[] folders, object timestamp)
        {
            Groups = groups;
            Folders = folders;
            Timestamp = timestamp;
        }

        /// <summary>The activities of the day, with the groups they belong to.</summary>
        public Activity[] Groups { get; }
        public Folder[] Folders { get; }
        public object Timestamp { get; }
    }
}

namespace Finkit.ManicTime.Client.Plugins
{
    /// <summary>Gives a timeline's activities for a search over a range of day numbers.</summary>
    public interface IActivityFetcher
    {
        IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, bool matchAdditionalData);
    }
}

namespace Finkit.ManicTime.Client.Timelines.Messaging
{
    /// <summary>Saves timelines: each save raises the timeline's version.</summary>
    public class TimelinesMessageClient
    {
        public Dictionary<string, Timeline> SavedTimelines { get; } = new();

        public Task<Timeline> SendEvent<TEvent>(Timeline timeline, TEvent timelineEvent)
        {
            lock (SavedTimelines)
            {
                timeline.Version++;
                SavedTimelines[timeline.Id] = timeline;
            }
            return Task.FromResult(timeline);
        }
    }
}

namespace Finkit.ManicTime.Common.Servers.Repositories
{
    /// <summary>Protects the passwords that timelines store.</summary>
    public interface IPE
    {
        string Decrypt(string encrypted);
    }
}
