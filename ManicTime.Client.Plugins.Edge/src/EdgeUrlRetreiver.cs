/*
 * Supplies DocumentInfo for Edge windows by lazily creating one AutomationDocumentRetreiver,
 * checking its rules against the first window seen, and then delegating each later lookup to it.
 * Non-Edge processes get null before any UI Automation work happens.
 */
using System;
using ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;
using Microsoft.Extensions.Logging;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;namespace ManicTime.Client.Plugins.Edge
{
    [DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.Process)]
    public class EdgeUrlRetreiver : IDocumentRetreiver
	{
		private readonly ILoggerFactory _loggerFactory;

		private IAutomationDocumentRetreiver _automationDocumentRetreiver;

		private readonly ILogger<EdgeUrlRetreiver> _logger;

		public EdgeUrlRetreiver(ILoggerFactory loggerFactory)
		{
			this._loggerFactory = loggerFactory;
			this._logger = loggerFactory.CreateLogger<EdgeUrlRetreiver>();
		}

		/// <summary>
		/// Construction and the rule test share one try block, so an exception from either is
		/// logged and handled like a failed test: null is returned.
		/// </summary>
		private IAutomationDocumentRetreiver CreateAutomationDocumentRetreiver(IntPtr windowHandle)
		{
			try
			{
				AutomationDocumentRetreiver automationDocumentRetreiver = new AutomationDocumentRetreiver(this._loggerFactory);
				if (automationDocumentRetreiver.TestRules(windowHandle))
				{
					this._logger.Debug(ResourceStrings.GetString(17138), new object[0]);
					return automationDocumentRetreiver;
				}
				this._logger.Debug(ResourceStrings.GetString(17067), new object[0]);
			}
			catch (Exception exception)
			{
				this._logger.Error(exception, ResourceStrings.GetString(16973), new object[0]);
			}
			return null;
		}

		public DocumentInfo GetDocument(ApplicationInfo application)
		{
			if (!EdgeUrlRetreiver.IsEdgeProcess(application.ProcessName, (int?)application.ProcessId))
			{
				return null;
			}
			IntPtr windowHandle = (IntPtr)application.ProcessWindowHandle;
			// The field is set only after a successful rule test; after a failure it stays null,
			// so the next call builds and tests a fresh retriever. Once set, the same instance
			// serves every window handle that follows.
			if (this._automationDocumentRetreiver == null)
			{
				this._automationDocumentRetreiver = this.CreateAutomationDocumentRetreiver(windowHandle);
				if (this._automationDocumentRetreiver == null)
				{
					return null;
				}
			}
			return this._automationDocumentRetreiver.GetDocumentFromProcess(windowHandle);
		}

		private static bool IsEdgeProcess(string processName, int? processId)
		{
			return EdgeProcessMatcher.IsEdgeProcessName(processName);
		}
	}
}
