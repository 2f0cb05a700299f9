/*
 * Wires the Exchange calendar timeline into the host while the plugin class is being constructed.
 * The constructor registers the Office 365 services, the timeline type with its timeline and
 * entity factories, and a source type. It then attaches the activity fetcher, editor wizard and
 * day view loader, each keyed by the shared type-name constant.
 */
using ClientPlugins.Timelines.ExchangeCalendar.Wizard;
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Ioc;
using Finkit.ManicTime.Shared.ObjectBuilding;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    [Plugin]
    public class ExchangeCalendarLoaderPlugin
    {
        const string NameTranslationKey = "ManicTime.Plugin.ExchangeCalendar.Name";
        readonly ITranslator translator;
        /// <summary>
        /// All work happens in the constructor. The Office 365 services are registered before
        /// objectBuilder builds the day view loader and the fetcher.
        /// </summary>
        public ExchangeCalendarLoaderPlugin(IServiceLocator serviceLocator, ITranslator translator, ITimelineTypeRegistry timelineTypeRegistry, ISourceTypeRegistry sourceTypeRegistry, IObjectBuilder objectBuilder, PluginContext pluginContext, IServiceRegistry serviceRegistry)
        {
            this.translator = translator;
            serviceRegistry.RegisterInstance<Office365Authentication>();
            serviceRegistry.RegisterInstance<Office365Credentials>();
            serviceRegistry.RegisterInstance<Office365CalendarService>();

            // Display names are passed as lambdas, so the translation is looked up each time a
            // name is requested rather than once here.
            var timelineType = new TimelineType(pluginContext.Spec, ExchangeCalendarLoaderPluginConstants.TimelineTypeName, () => translator.Translate(NameTranslationKey));
            timelineTypeRegistry.RegisterTimelineType(timelineType);
            // Each created timeline gets the type name as both its type name and its generic type
            // name. Its default display name ignores the timeline passed in.
            timelineTypeRegistry.RegisterTimelineFactory<ExchangeCalendarTimeline>(ExchangeCalendarLoaderPluginConstants.TimelineTypeName, () => new ExchangeCalendarTimeline(timelineType, ExchangeCalendarLoaderPluginConstants.TimelineTypeName, ExchangeCalendarLoaderPluginConstants.TimelineTypeName, _ => this.translator.Translate(NameTranslationKey)));
            // Entities of this timeline type are created as SingleGroupActivity with a null
            // argument, and the importer later sets each one's Group.
            timelineTypeRegistry.RegisterTimelineEntityFactory<SingleGroupActivity>(ExchangeCalendarLoaderPluginConstants.TimelineTypeName, () => new SingleGroupActivity(null));
            var dayViewLoader = objectBuilder.Build<ExchangeCalendarDayViewLoader>();
            var sourceType = new SourceType(ExchangeCalendarLoaderPluginConstants.SourceTypeName, () => translator.Translate(NameTranslationKey), 13)
                .WithHelpTopic(WebTopics.HelpAddExchangeTimeline)
                .WithDescription(() => translator.Translate("UI.ExchangeCalendar"));
            sourceTypeRegistry.RegisterSourceType(sourceType);
            sourceTypeRegistry.RegisterActivityFetcher(ExchangeCalendarLoaderPluginConstants.TimelineTypeName, objectBuilder.Build<ExchangeCalendarActivityFetcher>());
            // The locator method is passed as a delegate, so a wizard view model is fetched each
            // time the delegate is invoked, not once here.
            sourceTypeRegistry.RegisterTimelineEditorWizard(ExchangeCalendarLoaderPluginConstants.TimelineTypeName, serviceLocator.GetInstance<AddExchangeCalendarSourceTimelineViewModel>);
            sourceTypeRegistry.RegisterDayViewLoader(ExchangeCalendarLoaderPluginConstants.TimelineTypeName, dayViewLoader);
        }
    }

    public class ExchangeCalendarLoaderPluginConstants
    {
        /// <summary>
        /// Both constants hold the same string, and the registrations above use them as keys, so
        /// changing one changes which entries match.
        /// </summary>
        public const string SourceTypeName = "ManicTime/ExchangeCalendar";
        public const string TimelineTypeName = "ManicTime/ExchangeCalendar";
    }
}
