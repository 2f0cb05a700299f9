using System;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
namespace ManicTime.Client.Plugins.Edge
{
	public interface IAutomationDocumentRetreiver
	{
		/// <summary>
		/// The implementation in this plugin returns null when no URI is found.
		/// </summary>
		DocumentInfo GetDocumentFromProcess(IntPtr windowHandle);

		/// <summary>
		/// Checked once before an instance is kept for later lookups.
		/// </summary>
		bool TestRules(IntPtr windowHandle);
	}
}
