/*
 * Builds a UI Automation path from two Edit-control rules and uses it to read the URI shown in a
 * browser window, turning that URI into a DocumentInfo. TestRules lets a caller check once that
 * the path matches a window before relying on GetDocumentFromProcess.
 */
using System;
using Microsoft.Extensions.Logging;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;
using Plugins.Common;
using UIAComWrapper;
namespace ManicTime.Client.Plugins.Edge
{
	public class AutomationDocumentRetreiver : IAutomationDocumentRetreiver
	{
		private readonly AutomationUrlRetreiverHelper _helper;

		private readonly AutomationPath _path;

		private readonly ILogger<AutomationDocumentRetreiver> _logger;

		public AutomationDocumentRetreiver(ILoggerFactory loggerFactory)
		{
			this._helper = new AutomationUrlRetreiverHelper();
			this._logger = loggerFactory.CreateLogger<AutomationDocumentRetreiver>();
			// The array length and both slot indexes come from the constant table, and any slot
			// not assigned here stays null.
			AutomationNodeRule[] rules = new AutomationNodeRule[ConstantTable.GetInt32(3)];
			rules[ConstantTable.GetInt32(0)] = new AutomationNodeRule(ControlType.Edit, (Predicate<AutomationElement>)null);
			rules[ConstantTable.GetInt32(4)] = new AutomationNodeRule(ControlType.Edit, (Predicate<AutomationElement>)null);
			this._path = new AutomationPath(rules, this._logger, ConstantTable.GetInt32(4) != 0);
		}

		public DocumentInfo GetDocumentFromProcess(IntPtr windowHandle)
		{
			// A null URI means the path found no document, and the method then returns null rather
			// than an empty DocumentInfo.
			Uri uri = this._path.GetCurrentDocumentUri(windowHandle);
			if (uri != null)
			{
				// DisplayName keeps the whole URI while FullName keeps only its host, so two pages
				// on the same host share one FullName.
				return new DocumentInfo
				{
					DisplayName = uri.ToString(),
					FullName = uri.Host,
					DocumentType = ResourceStrings.GetString(17046)
				};
			}
			return null;
		}

		public bool TestRules(IntPtr windowHandle)
		{
			this._logger.Debug(ResourceStrings.GetString(17009), new object[0]);
			return this._path.TestRules(windowHandle);
		}
	}
}
