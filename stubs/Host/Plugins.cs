// Stand-in for the desktop client's plug-in API (the client itself is not in this repository):
// the [Plugin] marker, the plug-in context, the translator and the object builder that builds
// plug-ins and their services by constructor injection.
using System.Reflection;
using Finkit.ManicTime.Shared.Ioc;
using Finkit.ManicTime.Shared.ObjectBuilding;

namespace Finkit.ManicTime.Shared.Plugins
{
    /// <summary>Marks the class the client builds when it loads a plug-in assembly.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginAttribute : Attribute
    {
    }

    /// <summary>What the client tells a plug-in about itself.</summary>
    public class PluginContext
    {
        public PluginContext(string spec, string dataDirectory)
        {
            Spec = spec;
            DataDirectory = dataDirectory;
        }

        public string Spec { get; }

        /// <summary>The plug-in's own data folder.</summary>
        public string DataDirectory { get; }
    }

    public interface IServiceRegistry
    {
        /// <summary>Registers one shared instance of T, built on first use.</summary>
        void RegisterInstance<T>() where T : class;

        void RegisterInstance<T>(T instance) where T : class;
    }
}

namespace Finkit.ManicTime.Shared.Ioc
{
    public interface IServiceLocator
    {
        T GetInstance<T>() where T : class;
    }
}

namespace Finkit.ManicTime.Shared.ObjectBuilding
{
    using Finkit.ManicTime.Shared.Plugins;

    public interface IObjectBuilder
    {
        T Build<T>() where T : class;
    }

    /// <summary>
    /// Builds classes through their widest public constructor, resolving each parameter from the
    /// registered instances. An interface with no registered instance is served by the one class of
    /// its own assembly that implements it, built once and shared.
    /// </summary>
    public class ObjectBuilder : IObjectBuilder, IServiceLocator, IServiceRegistry
    {
        private readonly List<(Type Type, object Instance)> _instances = new();
        private readonly HashSet<Type> _shared = new();

        public void RegisterInstance<T>() where T : class => _shared.Add(typeof(T));

        public void RegisterInstance<T>(T instance) where T : class => _instances.Add((typeof(T), instance));

        public T GetInstance<T>() where T : class => (T)Resolve(typeof(T));

        public T Build<T>() where T : class => (T)Build(typeof(T));

        /// <summary>Every instance registered under T, in the order of registration.</summary>
        public IEnumerable<T> GetAllInstances<T>() where T : class =>
            _instances.Where(i => i.Type == typeof(T)).Select(i => (T)i.Instance).ToList();

        private object Resolve(Type type)
        {
            var registered = _instances.LastOrDefault(i => i.Type == type).Instance
                             ?? _instances.LastOrDefault(i => type.IsInstanceOfType(i.Instance)).Instance;
            if (registered != null)
                return registered;
            if (!type.IsAbstract && !_shared.Contains(type))
                return Build(type);
            var implementation = type.IsAbstract
                ? LoadableTypes(type.Assembly).Single(t => !t.IsAbstract && type.IsAssignableFrom(t))
                : type;
            var instance = Build(implementation);
            _instances.Add((type, instance));
            return instance;
        }

        /// <summary>The types of an assembly that load here; on Linux its WPF types do not.</summary>
        public static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException exception)
            {
                return exception.Types.Where(t => t != null);
            }
        }

        private object Build(Type type)
        {
            // The widest constructor that takes only services (no values, strings or arrays, which
            // nothing registers), as the client's container picks it.
            var constructor = type.GetConstructors()
                .OrderByDescending(c => c.GetParameters().All(p => !p.ParameterType.IsValueType && !p.ParameterType.IsArray && p.ParameterType != typeof(string)))
                .ThenByDescending(c => c.GetParameters().Length).First();
            return constructor.Invoke(constructor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray());
        }
    }
}

namespace Finkit.ManicTime.Common
{
    public interface ITranslator
    {
        string Translate(string key, string name = null);
    }

    /// <summary>Holds no translations: every text is its key.</summary>
    public class Translator : ITranslator
    {
        public string Translate(string key, string name = null) => name == null ? key : key + "." + name;
    }

    /// <summary>Help pages that a source type or a wizard links to.</summary>
    public static class WebTopics
    {
        public const string HelpAddExchangeTimeline = "help/timelines/exchange-calendar";
        public const string HelpAddGoogleTimeline = "help/timelines/google-calendar";
        public const string HelpAddOutlookTimeline = "help/timelines/outlook-calendar";
    }

    public static class Clock
    {
        public static DateTimeOffset Now() => DateTimeOffset.Now;
    }
}
