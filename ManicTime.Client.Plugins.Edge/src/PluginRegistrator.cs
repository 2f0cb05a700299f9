using Finkit.ManicTime.Shared.Plugins;
using Microsoft.Extensions.Logging;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;namespace ManicTime.Client.Plugins.Edge { [Plugin] public class PluginRegistrator { public PluginRegistrator(IServiceRegistry serviceRegistry, ILoggerFactory loggerFactory) { serviceRegistry.RegisterInstance<IDocumentRetreiver>(new EdgeUrlRetreiver(loggerFactory)); serviceRegistry.RegisterInstance<IApplicationStatusProvider>(new EdgeApplicationStatusProvider()); } } }
