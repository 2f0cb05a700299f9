using Finkit.ManicTime.Shared.Plugins;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.Acrobat
{
	[Plugin]
	public class PluginRegistrator
	{
		/// <summary>
		/// Registers one shared retriever instance, so its cached title and disabled state persist
		/// across calls.
		/// </summary>
		public PluginRegistrator( IServiceRegistry serviceRegistry )
		{
			serviceRegistry.RegisterInstance<IDocumentRetreiver>( new AcrobatRetreiver() );
		}
	}
}
