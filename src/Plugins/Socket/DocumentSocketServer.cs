/*
 * Hosts a local WebSocket server whose DocumentExtension handlers fill two static caches, one
 * keyed by PID and one by lowercased process name, with the latest browser message for each key.
 * Callers ask by process name and PID. The PID cache is tried first, then the name cache after
 * some browser names are mapped, and the message found is turned into a DocumentInfo with a name,
 * group and type. The constructor must run before any lookup or incoming message, because it
 * creates both caches; it then starts the server and a timer that retries startup.
 */
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Timers;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace Plugins.Socket
{
    /// <summary>
    /// Server class that uses WebSockets to obtain browser information about the open window.
    /// </summary>
    public class DocumentSocketServer
    {

        /// <summary>
        /// List of the registered browser applications.
        /// </summary>
        public static Dictionary<string, string> _mapProcessNames = new Dictionary<string, string>()
        {
            { "chrome", "googlechrome" },
            { "brave", "googlechrome" }
        };
        /// <summary>
        /// Cache for looking up previously found documents. 
        /// Indexed by process identifiers.
        /// </summary>
        public static LruCache<int, BrowserMessage> DocumentCacheById { get; private set; }
        /// <summary>
        /// Cache for looking up previously found documents.
        /// Indexed by process name.
        /// </summary>
        public static LruCache<string, BrowserMessage> DocumentCacheByProcessName { get; private set; }
        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentSocketServer"/> server.
        /// </summary>
        public DocumentSocketServer()
        {
            _basePortNo = 9010;
            // Both caches are assigned here, before the socket is opened, so incoming messages
            // never find them unassigned.
            DocumentCacheByProcessName = new LruCache<string, BrowserMessage>(
                null, 
                TimeSpan.FromMinutes(10), 
                null,
                null
                );
            DocumentCacheById = new LruCache<int, BrowserMessage>(
                null, 
                TimeSpan.FromMinutes(10),
                null,
                null
            );

            // Every 300000 ms, which is five minutes, TimerTick calls CreateSocket again; the call
            // returns at once when a server is already running.
            Timer timer = new Timer() 
            { 
                AutoReset = true, 
                Interval = 300000 
            };
            timer.Elapsed += TimerTick;
            timer.Start();
            CreateSocket();

        }
        /// <summary>
        /// Returns document (web page) information for the specified process.
        /// </summary>
        /// <param name="processName">Name of the process to look up the document at.</param>
        /// <param name="processId">PID of the process to look up the document at.</param>
        /// <returns>Returns null if the process cannot be found.</returns>
        public static DocumentInfo GetDocument(string processName, int processId)
        {
            BrowserMessage currentInfo = GetCurrentBrowserState(processName, processId);
            if (currentInfo == null)
                return null;

            return ConvertToDocumentInfo(currentInfo);

        }
        /// <summary>
        /// Converts the browser document to <see cref="DocumentInfo"/>.
        /// </summary>
        /// <param name="document">Browser document to convert.</param>
        private static DocumentInfo ConvertToDocumentInfo(BrowserMessage document)
        {
            // A message without a type falls back to its URL, which is treated as a "domain"
            // document.
            if (document.DocumentType == null) 
                return ConvertUrlToDocumentInfo(document);

            string documentType = document.DocumentType;
            // A name sent by the browser wins; otherwise it is derived from the document text, and
            // a "domain" document whose URL cannot be parsed yields no name and so no
            // DocumentInfo.
            string name = document.DocumentName ?? ExtractDocumentName(document.Document, documentType);
            if (name == null) 
                return null;

            // Likewise a group sent by the browser wins over one derived from the name, such as a
            // host for web types or a file name for "file".
            string group = document.DocumentGroup ?? ExtractDocumentGroup(name, documentType);
            return new DocumentInfo()
            {
                DocumentGroupName = group,
                DocumentName = name,
                DocumentType = documentType,
                Title = document.Title
            };
        }
        /// <summary>
        /// Uses the URL of the browser document as its document and converts it to <see cref="DocumentInfo"/>.
        /// </summary>
        /// <param name="document">Browser document to convert.</param>
        private static DocumentInfo ConvertUrlToDocumentInfo(BrowserMessage document)
        {
            // This overwrites fields of the passed message itself, and because the type is now
            // non-null, the recursive call takes the typed path and never comes back here.
            document.Document = document.Url;
            document.DocumentType = "domain";
            return ConvertToDocumentInfo(document);
        }
        /// <summary>
        /// Returns the document name derived from the document, based on the document type.
        /// </summary>
        private static string ExtractDocumentName(string document, string documentType)
        {
            if (documentType != null && documentType == "domain")
            {
                // For "domain" the document must be a URL that UrlHelper can parse; its string
                // form becomes the name, and otherwise null is returned.
                var url = UrlHelper.ExtractUrl(document);
                if (url != null)
                    return url.ToString();
                return null;
            }
            return document;
        }
        /// <summary>
        /// Returns the document group name derived from the document name, based on the document type.
        /// </summary>
        private static string ExtractDocumentGroup(string documentName, string documentType)
        {
            if (documentType != null)
            {
                if (documentType == "website" || documentType == "domain")
                {
                    // For web types the group is the Host of the parsed URL, so pages that share a
                    // host share a group; a name that cannot be parsed gives a null group.
                    var result = UrlHelper.ExtractUrl(documentName);
                    if (result != null)
                        return result.Host;
                    return null;
                }
                // For a path such as C:\docs\report.pdf, Path.GetFileName gives report.pdf as the
                // group.
                if (documentType == "file")
                    return Path.GetFileName(documentName);
            }
            // Other types, or no type at all, use the name itself as the group.
            return documentName;
        }
        /// <summary>
        /// Returns true if the information about the specified browser process is private.
        /// </summary>
        /// <param name="processName">Name of the process to test.</param>
        /// <param name="processId">Identifier of the process to test.</param>
        public static bool IsPrivate(string processName, int processId)
        {
            BrowserMessage currentInfo = GetCurrentBrowserState(processName, processId);

            // A process with no cached message, or with a message that lacks the flag, counts as
            // not private.
            return currentInfo?.IsPrivate 
                ?? false;
        }
        /// <summary>
        /// Gets the information about the browser instance with the specified process name and identifier.
        /// </summary>
        /// <param name="processName">Name of the process.</param>
        /// <param name="candidatePid">The expected PID of the instance. If the instance is not found, the name
        /// will be used instead.</param>
        private static BrowserMessage GetCurrentBrowserState(string processName, int candidatePid)
        {
            // The PID cache is tried first, because messages that carried a PID are stored only
            // there.
            BrowserMessage currentInfo = DocumentCacheById.GetValueOrDefault(candidatePid);
            
            // Falls back to the name cache. For example, "Brave" is lowercased to "brave" and
            // mapped to "googlechrome", while an unmapped "Firefox" is looked up as "firefox", so
            // keys must match the lowercased ProcessName that browsers send.
            if (currentInfo == null)
                currentInfo = DocumentCacheByProcessName.GetValueOrDefault(
                    _mapProcessNames
                        .GetValueOrDefault(processName.ToLower())?.ToLower() ?? processName.ToLower()
                );
            return currentInfo;
        }
        /// <summary>
        /// Retries creating the socket if it is not running.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ElapsedEventArgs"/> instance containing the event data.</param>
        private void TimerTick(object sender, ElapsedEventArgs e)
        {
            CreateSocket();
        }
        /// <summary>
        /// Creates a WebSocket for receiving requests.
        /// </summary>
        private void CreateSocket()
        {
            // One running server is enough, so later calls, including timer ticks, do nothing once
            // a start has succeeded.
            if (_server != null)
                return;
            // Tries ports 9010 to 9013 in turn and keeps the first one on which the server starts.
            for (int i = 0; i < 4; i++)
            {
                try
                {
                    // Start WebSocket server on e.g. ws://localhost:9010/manictime/
                    _server = new WebSocketServer("ws://localhost:" + (_basePortNo + i).ToString());
                    _server.Log.Level = LogLevel.Warn;
                    // Every library log entry at Warn level or above is written to the application
                    // log as an error.
                    _server.Log.Output = (args, str) => {
                        ApplicationLog.WriteError(new Exception(args.ToString()));
                    };
                    _server.AddWebSocketService<DocumentExtension>("/manictime");
                    _server.Start();
                    ApplicationLog.WriteInfo("Starting websocket server on: " + "ws://localhost:" + (_basePortNo + i).ToString());
                }
                catch (Exception ex)
                {
                    ApplicationLog.WriteError(ex);
                    // Clearing the field lets the next port be tried, and if all four ports fail,
                    // the next timer tick runs CreateSocket again.
                    _server = null;
                    continue;
                }
                break;
            }

        }
        /// <summary>
        /// Base port number of the server.
        /// </summary>
        private int _basePortNo;
        /// <summary>
        /// Reference the WebSocket server.
        /// </summary>
        private WebSocketServer _server;
    }
}
