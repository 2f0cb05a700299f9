using System;
using System.Collections.Generic;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;

namespace Plugins.AutoDeskInventor
{
    [DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.SecondBased)]
    public class InventorRetriever : DocumentRetreiverBase
    {
        private const uint _loRef = 2147549450;
        protected override bool CheckForProcess(ApplicationInfo application)
        {
            return application.ProcessName.Contains("Inventor", StringComparison.OrdinalIgnoreCase);
        }

        private readonly Dictionary<string, DocumentInfo> _documentCache = new Dictionary<string, DocumentInfo>();
    }
}
