using System;

namespace Plugins.Socket
{
    ///<summary>
    ///Represents information about the window (tab) and the process hosting it.
    ///</summary>
    public class BrowserMessage
    {
        /// <summary>The name of the process hosting the window.</summary>
        public string ProcessName { get; set; }
        /// <summary>The identifier (PID) of the process.</summary>
        public int? ProcessId { get; set; }
        /// <summary>Returns the title of the window.</summary>
        public string Title { get; set; }
        /// <summary>Gets a value indicating whether the application was invoked by private browsing or in the
        /// incognito mode.</summary>
        public bool? IsPrivate { get; set; }
        /// <summary>For internet browsers only. URL of the page which is hosted in the window. Returns null for
        /// other applications.</summary>
        public string Url { get; set; }
        ///<summary>Type of the document. Null if the information is not available.</summary>
        public string DocumentType { get; set; }
        /// <summary>The document shown in the window. Null if the information is not available.</summary>
        public string Document { get; set; }
        /// <summary>
        /// Name of the document.
        /// </summary>
        public string DocumentName { get; set; }
        /// <summary>
        /// Gets the document group name.
        /// </summary>
        public string DocumentGroup { get; set; }
    }
}
