/*
 * Registers a calendar timeline kind with the host while the plugin is constructed: the timeline
 * type, factories for its timelines and entities, an activity fetcher, a day view loader, a source
 * type for adding new timelines, and an editor wizard. All of these are keyed by one type name.
 * User-facing text is resolved through the translator only when the host asks for it.
 */
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Ioc;
using Finkit.ManicTime.Shared.ObjectBuilding;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using Finkit.ManicTime.Client;
using ClientPlugins.Timelines.OutlookCalendar.Wizard;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    [Plugin]
    public class OutlookCalendarLoaderPlugin
    {
        /// <summary>
        /// Stored because the translation lambdas below run after the constructor has returned.
        /// </summary>
        private readonly ITranslator _translator;

        private const string TimelineTranslationSet = "ManicTime.Plugin.OutlookCalendar.Name";

        /// <summary>
        /// Both constants hold the same string, and the constructor keys every registration on
        /// TimelineTypeName.
        /// </summary>
        public const string SourceTypeName = "ManicTime/OutlookCalendar";
        public const string TimelineTypeName = "ManicTime/OutlookCalendar";

        public OutlookCalendarLoaderPlugin(

            IServiceLocator serviceLocator,
            ITranslator translator,
            ITimelineTypeRegistry timelineTypeRegistry,
            ISourceTypeRegistry sourceTypeRegistry,
            IObjectBuilder objectBuilder,
            PluginContext pluginContext)
        {
            _translator = translator;

            // Built before the factory because the factory's closure captures it, both for each
            // timeline it creates and for that timeline's default display name.
            var timelineType = new TimelineType(pluginContext.Spec, TimelineTypeName,
                () => _translator.Translate(TimelineTranslationSet, "TimelineTypeName"));

            timelineTypeRegistry.RegisterTimelineType(timelineType);

            timelineTypeRegistry.RegisterTimelineFactory<OutlookCalendarTimeline>(TimelineTypeName, () =>
                new OutlookCalendarTimeline(
                    timelineType,
                    TimelineTypeName,
                    "OutlookCalendarTimeline",
                    timeline => $"{timelineType.GetDisplayName(timeline)}"));

            timelineTypeRegistry.RegisterTimelineEntityFactory<SingleGroupActivity>(TimelineTypeName, () => new SingleGroupActivity());

            sourceTypeRegistry.RegisterActivityFetcher(TimelineTypeName, objectBuilder.Build<OutlookCalendarActivityFetcher>());

            var outlookCalendarViewLoader = objectBuilder.Build<OutlookCalendarDayViewLoader>();

            sourceTypeRegistry.RegisterDayViewLoader(TimelineTypeName, outlookCalendarViewLoader);

            var sourceType = new SourceType(TimelineTypeName,
                () => _translator.Translate(TimelineTranslationSet, "Name"),
                14).WithHelpTopic(WebTopics.HelpAddOutlookTimeline)
                .WithDescription(() => _translator.Translate(TimelineTranslationSet, "Name.Instance"));

            sourceTypeRegistry.RegisterSourceType(sourceType);

            // Passes the resolver method itself, not an instance, so the view model is requested
            // from the service locator each time the host invokes it rather than once here.
            sourceTypeRegistry.RegisterTimelineEditorWizard(TimelineTypeName, serviceLocator.GetInstance<AddOutlookCalendarSourceTimelineViewModel>);
        }
    }
}
