/*
 * Receives JSON messages from browser connections, turns each into a BrowserMessage and stores it
 * in one of the two static caches owned by DocumentSocketServer, which later lookups read.
 */
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.Logging;
using Newtonsoft.Json;
using System;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace Plugins.Socket
{
    /// <summary>
    /// WebSocket handler for processing messages from the browsers.
    /// </summary>
    public class DocumentExtension : WebSocketBehavior
    {
        /// <summary>Initializes a new instance of the <see cref="DocumentExtension"/> class.</summary>
        public DocumentExtension()
        {
            // Makes the service ignore any extensions the client requests in the handshake, so
            // none are negotiated.
            IgnoreExtensions = true;
        }
        /// <summary>
        /// Receives messages and stores them in the local cache.
        /// </summary>
        /// <param name="e">The <see cref="MessageEventArgs"/> instance containing the event data.</param>
        protected override void OnMessage(MessageEventArgs e)
        {
            BrowserMessage data = JsonConvert.DeserializeObject<BrowserMessage>(e.Data);
            // A message without a PID can only be found by name, and the key is lowercased to
            // match lookups, which also lowercase; a newer message for the same key replaces the
            // older one.
            if (data.ProcessId == null) { 
                DocumentSocketServer.DocumentCacheByProcessName
                [data.ProcessName.ToLower()] = data;
                return;
            }
            DocumentSocketServer.DocumentCacheById[data.ProcessId.Value] = data;

        }
        /// <summary>Invoked when connection has been opened.</summary>
        protected override void OnOpen()
        {
        }
        /// <summary>Invoked when connection has been closed.</summary>
        protected override void OnClose(CloseEventArgs e)
        {
        }
        /// <summary>Invoked on error.</summary>
        protected override void OnError(ErrorEventArgs e)
        {
        }
    }
}
