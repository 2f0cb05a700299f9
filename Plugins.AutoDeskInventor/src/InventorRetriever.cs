/*
 * Reports which file the active Inventor document has open. It does this only for processes whose
 * name contains "Inventor", by getting the Inventor.Application object from the running object
 * table and reading the active document's FullFileName. Each result is stored by process path, and
 * that stored result is returned when Inventor says it is busy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Finkit.ManicTime.Common.Win32.COM;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;

namespace Plugins.AutoDeskInventor
{
    [DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.SecondBased)]
    public class InventorRetriever : DocumentRetreiverBase
    {
        /// <summary>
        /// COM returns this HRESULT when the server is busy and the caller should retry later, and
        /// it switches to the cache fallback below.
        /// </summary>
        private const uint RPC_E_SERVERCALL_RETRYLATER = 0x8001010A;
        protected override bool CheckForProcess(ApplicationInfo application)
        {
            return application.ProcessName.Contains("Inventor", StringComparison.OrdinalIgnoreCase);
        }

        private readonly Dictionary<string, DocumentInfo> _documentCache = new Dictionary<string, DocumentInfo>();

        protected override DocumentInfo GetDocumentInfo(ApplicationInfo application)
        {
            dynamic inventor = null;
            try
            {
                inventor = GetRunningObjectTable("Inventor.Application");
                dynamic document = ReflectionDynamicWrapperExtension.Wrap(inventor).ActiveDocument;
                string fullName = document == null ? null : ReflectionDynamicWrapperExtension.Wrap(document).FullFileName;
                // A null document or empty path gives null, which is cached too, so a later busy
                // call returns null rather than an older document.
                DocumentInfo documentInfo = string.IsNullOrEmpty(fullName) ? null : new DocumentInfo
                {
                    DisplayName = Path.GetFileName(fullName),
                    FullName = fullName,
                    DocumentType = "Inventor"
                };
                _documentCache[application.ApplicationProcessPath] = documentInfo;
                return documentInfo;
            }
            catch (COMException e) when ((uint)e.HResult == RPC_E_SERVERCALL_RETRYLATER)
            {
                // Inventor is busy: keep the last answer for this process path.
                return _documentCache.GetValueOrDefault(application.ApplicationProcessPath);
            }
            finally
            {
                if (inventor != null)
                {
                    // This runs in finally, so the COM reference is released on success, on the
                    // busy path and when other exceptions propagate.
                    Marshal.ReleaseComObject(inventor);
                }
            }
        }
    }
}
