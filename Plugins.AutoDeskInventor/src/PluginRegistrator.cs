/*
 * Registers one InventorRetriever instance as an IDocumentRetreiver with the service registry when
 * the plugin is constructed.
 */
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Finkit.ManicTime.Shared.Plugins;

namespace Plugins.AutoDeskInventor
{
    [Plugin]
    public class PluginRegistrator
    {
        public PluginRegistrator(IServiceRegistry serviceRegistry)
        {
            serviceRegistry.RegisterInstance<IDocumentRetreiver>(new InventorRetriever());
        }
    }
}
