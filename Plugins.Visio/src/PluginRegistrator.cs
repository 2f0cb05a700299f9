/*
 * Reports which document is open in a running Visio process, and registers that retriever with the
 * plugin service registry. It first matches the process by its executable path. It then gets the
 * Visio application object, reads its active document's full path, and builds a DocumentInfo from
 * that path. The answer is stored for each process path. When Visio rejects a call as busy, the
 * stored answer is returned instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Finkit.ManicTime.Common.Win32.COM;
using Finkit.ManicTime.Shared.Plugins;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;

namespace Plugins.Visio
{
    [Plugin]
    public class PluginRegistrator
    {
        public PluginRegistrator(IServiceRegistry serviceRegistry)
        {
            serviceRegistry.RegisterInstance<IDocumentRetreiver>(new VisioRetriever());
        }
    }

    [DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.ByApplicationProcessPath)]
    public class VisioRetriever : DocumentRetreiverBase
    {
        /// <summary>
        /// This is the HRESULT a busy COM server returns to ask the caller to retry later;
        /// GetDocumentInfo filters its catch on this value.
        /// </summary>
        const uint RPC_E_SERVERCALL_RETRYLATER = 0x8001010A;
        readonly Dictionary<string, DocumentInfo> LruApplicationProcessPathToManicTimeDocument = new();

        protected override bool CheckForProcess(ApplicationInfo application)
        {
            // The match is a case-insensitive suffix test, so a path ending in "VISIO.EXE" also
            // matches.
            return application.ApplicationProcessPath.EndsWith("visio.exe", StringComparison.OrdinalIgnoreCase);
        }

        protected override DocumentInfo GetDocumentInfo(ApplicationInfo application)
        {
            try
            {
                var documentInfo = GetFromRunningObjects();
                // A null result is stored too. A busy call that follows a null answer for this
                // path also returns null.
                LruApplicationProcessPathToManicTimeDocument[application.ApplicationProcessPath] = documentInfo;
                return documentInfo;
            }
            catch (COMException e) when ((uint)e.HResult == RPC_E_SERVERCALL_RETRYLATER)
            {
                // Visio is busy: keep the last answer for this process path.
                return LruApplicationProcessPathToManicTimeDocument.GetValueOrDefault(application.ApplicationProcessPath);
            }
        }

        private DocumentInfo? GetFromRunningObjects()
        {
            DocumentInfo? documentInfo;
            dynamic? visioApplication = null;
            dynamic? activeDocument = null;
            try
            {
                visioApplication = GetRunningObjectTable("Visio.Application");
                activeDocument = ReflectionDynamicWrapperExtension.Wrap(visioApplication).ActiveDocument;
                dynamic fullName = ReflectionDynamicWrapperExtension.Wrap(activeDocument).FullName;
                // A null or empty path yields no document, rather than a DocumentInfo with an
                // empty name.
                if (string.IsNullOrEmpty(fullName))
                {
                    documentInfo = null;
                }
                else
                {
                    // DisplayName keeps the extension, so the path "C:\Plans\Floor.vsdx" gives the
                    // display name "Floor.vsdx".
                    documentInfo = new DocumentInfo
                    {
                        DisplayName = Path.GetFileName(fullName),
                        FullName = fullName,
                        DocumentType = "Visio"
                    };
                }
            }
            finally
            {
                // Release only what the lookups returned, the document before its application; if
                // a lookup threw, nothing was obtained from it and nothing needs releasing.
                if (activeDocument != null)
                {
                    Marshal.ReleaseComObject(activeDocument);
                }
                if (visioApplication != null)
                {
                    Marshal.ReleaseComObject(visioApplication);
                }
            }

            return documentInfo;
        }
    }
}
