/*
 * Runs a WebSocket server on the loopback address and turns each text message from the tab into a
 * call of the dispatcher given at construction, passing the parsed request type and payload.
 * Messages to the tab are broadcast to every open session, so all connected tabs receive them. The
 * server starts in the constructor and runs until Close. Its port comes from an environment
 * variable, or is 8765 when that variable is unset.
 */
using System;
using System.Net;
using System.Text.Json;
using WebSocketSharp;
using WebSocketSharp.Server;
using 뀄;

namespace RenroRix.ZenlaNia
{
    /// <summary>
    /// The WebSocket server on this machine that the tab connects to. Every message, both ways,
    /// is JSON text {"Type": ..., "Payload": ...}; the tab's types are RevitRequestType names.
    /// </summary>
    public class TabBridge
    {
        public const string PortVariable = "ZENLANIA_TAB_PORT";
        public const int DefaultPort = 8765;
        private const string ServicePath = "/";

        private readonly WebSocketServer server;

        public TabBridge(Action<RevitRequestType, JsonElement> dispatcher)
        {
            // An unset or empty variable gives DefaultPort; a value that is not a number makes
            // int.Parse throw, so no bridge is created.
            string sPort = Environment.GetEnvironmentVariable(PortVariable);
            server = new WebSocketServer(IPAddress.Loopback, string.IsNullOrEmpty(sPort) ? DefaultPort : int.Parse(sPort));
            // The initializer runs for each new connection, so every session calls the same
            // dispatcher.
            server.AddWebSocketService<TabSession>(ServicePath, oSession => oSession.Dispatcher = dispatcher);
            server.Start();
        }

        /// <summary>
        /// Sends the message under the name of its type, also when the message is null.
        /// </summary>
        public void Send<T>(T message)
        {
            // typeof(T) is the static type: Send(x) with x typed object goes out as Object, and a
            // generic type such as List<int> goes out as List`1.
            Broadcast(typeof(T).Name, message);
        }

        public void ExcelGenerated()
        {
            // These notices carry a null payload, for example
            // {"Type":"ExcelGenerated","Payload":null}.
            Broadcast(nameof(ExcelGenerated), null);
        }

        public void LevelsGenerated()
        {
            Broadcast(nameof(LevelsGenerated), null);
        }

        public void MassingGenerated()
        {
            Broadcast(nameof(MassingGenerated), null);
        }

        public void ArchitectureIdPlaced()
        {
            Broadcast(nameof(ArchitectureIdPlaced), null);
        }

        public void TopographyGenerated()
        {
            Broadcast(nameof(TopographyGenerated), null);
        }

        public void Cleanup()
        {
            Broadcast(nameof(Cleanup), null);
        }

        public void Close()
        {
            server.Stop();
        }

        private void Broadcast(string sType, object oPayload)
        {
            // The payload is typed object, so it is serialised by its runtime type, with default
            // options.
            server.WebSocketServices[ServicePath].Sessions.Broadcast(JsonSerializer.Serialize(new { Type = sType, Payload = oPayload }));
        }

        private class TabSession : WebSocketBehavior
        {
            public Action<RevitRequestType, JsonElement> Dispatcher { get; set; }

            protected override void OnMessage(MessageEventArgs e)
            {
                using (JsonDocument oMessage = JsonDocument.Parse(e.Data))
                {
                    // Type names must match RevitRequestType in case; Enum.TryParse also accepts a
                    // numeric string, even one that no member has.
                    JsonElement oRoot = oMessage.RootElement;
                    // A type that names no request is ignored.
                    if (Enum.TryParse(oRoot.GetProperty("Type").GetString(), out RevitRequestType eRequestType))
                    {
                        // Clone copies the payload out of the document, which is disposed when
                        // this using ends; a missing Payload gives a default JsonElement, whose
                        // ValueKind is Undefined.
                        Dispatcher(eRequestType, oRoot.TryGetProperty("Payload", out JsonElement oPayload) ? oPayload.Clone() : default);
                    }
                }
            }
        }
    }
}
