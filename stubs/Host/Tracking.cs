// Stand-in for the desktop client's application tracking API (the client itself is not in this
// repository): what the client knows of the application in front, and the document trackers and
// status providers that plug-ins register for it.
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking
{
    /// <summary>The application in front, as the client sees it.</summary>
    public class ApplicationInfo
    {
        public string ProcessName { get; set; }
        public int ProcessId { get; set; }
        public long ProcessWindowHandle { get; set; }
        public string ClassName { get; set; }
        public string ApplicationProcessPath { get; set; }
        public string WindowTitle { get; set; }
    }

    public class ActiveProcess
    {
        public string ProcessName { get; set; }
    }

    /// <summary>The document an application shows.</summary>
    public class DocumentInfo
    {
        public string DisplayName { get; set; }
        public string FullName { get; set; }
        public string DocumentType { get; set; }
    }

    public interface IDocumentRetreiver
    {
        DocumentInfo GetDocument(ApplicationInfo application);
    }

    public enum ApplicationStatus
    {
        Normal = 0,
        Private = 1,
    }

    public interface IApplicationStatusProvider
    {
        ApplicationStatus? GetApplicationStatus(ActiveProcess process, IntPtr windowHandle);
    }
}

namespace ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking
{
    public enum DocumentCacheOption
    {
        DoNotCache,
        SecondBased,
        ByApplicationProcessPath,
        Process,
    }

    /// <summary>Tells the client how long it may keep a tracker's answer.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DocumentRetreiverAttribute : Attribute
    {
        public DocumentCacheOption DocumentCacheOption { get; set; }
    }

    /// <summary>A tracker that reads the document only for the application it is written for.</summary>
    public abstract partial class DocumentRetreiverBase : IDocumentRetreiver
    {
        public DocumentInfo GetDocument(ApplicationInfo application) =>
            CheckForProcess(application) ? GetDocumentInfo(application) : null;

        protected abstract bool CheckForProcess(ApplicationInfo application);

        protected abstract DocumentInfo GetDocumentInfo(ApplicationInfo application);
    }

    public static class TitleBarMonitor
    {
        /// <summary>The title bar text of the application's window.</summary>
        public static string GetTitle(ApplicationInfo application) => application.WindowTitle;
    }
}
