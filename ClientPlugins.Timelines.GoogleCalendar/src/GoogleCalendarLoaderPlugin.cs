/*
 * Registers the Google Calendar source with the host. The constructor creates the calendar service
 * and registers it together with the importer. It then registers a read-only timeline type, its
 * timeline and activity factories, a day-view loader, an editor wizard, the source type and an
 * activity fetcher. Every one of these registrations is keyed by the same resource string, which
 * ties them to one source type. All of this work happens inside the constructor.
 */
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Ioc;
using Finkit.ManicTime.Shared.ObjectBuilding;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;

namespace ClientPlugins.Timelines.GoogleCalendar;

[Plugin]
public class GoogleCalendarLoaderPlugin {
    public const string SourceTypeName = "ManicTime/GoogleCalendar";
    public const string TimelineTypeName = "ManicTime/GoogleCalendar";

    private const string TranslationKeyName = "ManicTime.Plugin.GoogleCalendar.Name";

    public GoogleCalendarLoaderPlugin(
        IServiceLocator serviceLocator,
        ITranslator translator,
        ITimelineTypeRegistry timelineTypeRegistry,
        ISourceTypeRegistry sourceTypeRegistry,
        IObjectBuilder objectBuilder,
        PluginContext pluginContext,
        IServiceRegistry serviceRegistry
    ) {
        // A single service instance, which stores its data under the plugin's data directory, is
        // registered so that everything resolved from the registry shares it. It is registered
        // before the loader and fetcher are built.
        GoogleCalendarService googleCalendarService = new GoogleCalendarService(pluginContext.DataDirectory);
        serviceRegistry.RegisterInstance<GoogleCalendarService>(googleCalendarService);
        serviceRegistry.RegisterInstance<GoogleCalendarImporter>();
        GoogleCalendarDayViewLoader dayViewLoader = objectBuilder.Build<GoogleCalendarDayViewLoader>();

        // The name is passed as a lambda, so it is translated each time it is requested rather
        // than once at registration. WithReadOnly marks timelines of this type as not editable,
        // which matches the read-only all-day activities made by the importer.
        TimelineType timelineType = new TimelineType(
                pluginContext.Spec,
                ResourceStrings.GetString(9754),
                () => translator.Translate(ResourceStrings.GetString(9783)))
            .WithReadOnly(true);
        timelineTypeRegistry.RegisterTimelineType(timelineType);
        // Each call to this factory creates a new timeline over the read-only type. The timeline's
        // display name comes from the owner of its source.
        timelineTypeRegistry.RegisterTimelineFactory<GoogleCalendarTimeline>(
            ResourceStrings.GetString(9754),
            () => new GoogleCalendarTimeline(
                timelineType,
                ResourceStrings.GetString(9948),
                ResourceStrings.GetString(9847),
                timeline => timeline.Source.Owner.DisplayName));
        timelineTypeRegistry.RegisterTimelineEntityFactory<SingleGroupActivity>(
            ResourceStrings.GetString(9754),
            () => new SingleGroupActivity(null));

        sourceTypeRegistry.RegisterDayViewLoader(ResourceStrings.GetString(9754), dayViewLoader);
        // Passing the method group means a view model is requested from the service locator each
        // time the registry invokes it, not once here.
        sourceTypeRegistry.RegisterTimelineEditorWizard(
            ResourceStrings.GetString(9754),
            serviceLocator.GetInstance<AddGoogleCalendarTimelineViewModel>);
        sourceTypeRegistry.RegisterSourceType(
            new SourceType(ResourceStrings.GetString(9754), () => translator.Translate(ResourceStrings.GetString(10127)), 12)
                .WithHelpTopic(WebTopics.HelpAddGoogleTimeline)
                .WithIcon(ResourceStrings.GetString(9839))
                .WithDescription(() => translator.Translate(ResourceStrings.GetString(10038))));
        sourceTypeRegistry.RegisterActivityFetcher(
            ResourceStrings.GetString(9754),
            objectBuilder.Build<GoogleCalendarActivityFetcher>());
    }
}
