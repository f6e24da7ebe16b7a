// Stand-in for ManicTime's SDK (ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking),
// written from the plug-in's calls.
using System;

namespace ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking
{
    /// <summary>The state of an application that the tracker records.</summary>
    public enum ApplicationStatus
    {
        /// <summary>The application is tracked as usual.</summary>
        Normal,
        /// <summary>The application shows something private.</summary>
        Private
    }

    /// <summary>The process of the active window, as the tracker sees it.</summary>
    public class ActiveProcess
    {
        /// <summary>Name of the process.</summary>
        public string ProcessName { get; set; }
        /// <summary>Identifier (PID) of the process.</summary>
        public int ProcessId { get; set; }
    }

    /// <summary>The application of the active window, as the tracker sees it.</summary>
    public class ApplicationInfo
    {
        /// <summary>Name of the process.</summary>
        public string ProcessName { get; set; }
        /// <summary>Identifier (PID) of the process.</summary>
        public int ProcessId { get; set; }
    }

    /// <summary>The document that an application shows.</summary>
    public class DocumentInfo
    {
        /// <summary>Name of the group the document belongs to.</summary>
        public string DocumentGroupName { get; set; }
        /// <summary>Name of the document.</summary>
        public string DocumentName { get; set; }
        /// <summary>Type of the document, such as "domain", "website" or "file".</summary>
        public string DocumentType { get; set; }
        /// <summary>Title of the window.</summary>
        public string Title { get; set; }
    }

    /// <summary>Tells the tracker which document an application shows.</summary>
    public interface IDocumentRetreiver
    {
        /// <summary>Returns the document of the application, or null when it is not known.</summary>
        DocumentInfo GetDocument(ApplicationInfo application);
    }

    /// <summary>Tells the tracker the status of an application.</summary>
    public interface IApplicationStatusProvider
    {
        /// <summary>Returns the status of the process, or null when it is not known.</summary>
        ApplicationStatus? GetApplicationStatus(ActiveProcess process, IntPtr windowHandle);
    }
}
