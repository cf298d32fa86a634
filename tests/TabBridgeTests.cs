/*
 * Tests TabBridge, a WebSocket server that passes typed JSON messages both ways. The constructor
 * finds a free loopback port and hands it to the bridge through an environment variable. It then
 * creates a bridge whose dispatcher records "type payload" into a blocking collection. Dispose
 * closes the bridge and clears the variable. Each test connects a WebSocketSharp client and waits
 * at most five seconds for each message, so a failure cannot hang the run.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using RenroRix.NorrelioInterface.Model;
using WebSocketSharp;
using Xunit;
using 뀄;

// One test at a time: Mono 6.8 can deadlock when the bridge's threads start beside another test's.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RenroRix.ZenlaNia.Tests
{
    public class TabBridgeTests : IDisposable
    {
        private readonly BlockingCollection<string> received = new BlockingCollection<string>();
        private readonly TabBridge bridge;
        private readonly string address;

        public TabBridgeTests()
        {
            // The port setting points the bridge at a free port of this machine.
            TcpListener oListener = new TcpListener(IPAddress.Loopback, 0);
            oListener.Start();
            int iPort = ((IPEndPoint)oListener.LocalEndpoint).Port;
            oListener.Stop();
            Environment.SetEnvironmentVariable(TabBridge.PortVariable, iPort.ToString());
            address = "ws://127.0.0.1:" + iPort + "/";
            // The dispatcher is called from the bridge's side, so a BlockingCollection lets the
            // test thread wait for it.
            bridge = new TabBridge((eType, oPayload) => received.Add(eType + " " + oPayload.GetRawText()));
        }

        public void Dispose()
        {
            bridge.Close();
            // Clearing the variable keeps this port from reaching bridges in later tests.
            Environment.SetEnvironmentVariable(TabBridge.PortVariable, null);
        }

        [Fact]
        public void RequestReachesDispatcherWithTypeAndPayload_UnknownTypeIgnored()
        {
            using (WebSocket oClient = new WebSocket(address))
            {
                oClient.Connect();
                // The unknown type is sent first. If the bridge dispatched it, TryTake would
                // return that message instead, so getting "HighlightComponents [4,7]" shows it was
                // dropped.
                oClient.Send("{\"Type\":\"NoSuchRequest\",\"Payload\":1}");
                oClient.Send("{\"Type\":\"HighlightComponents\",\"Payload\":[4,7]}");

                Assert.True(received.TryTake(out string sReceived, 5000));
                Assert.Equal("HighlightComponents [4,7]", sReceived);
            }
        }

        [Fact]
        public void SentMessagesReachTheClientNamedByType()
        {
            BlockingCollection<string> oClientReceived = new BlockingCollection<string>();
            using (WebSocket oClient = new WebSocket(address))
            {
                oClient.OnMessage += (sender, e) => oClientReceived.Add(e.Data);
                oClient.Connect();

                bridge.Send(new ExternalAppLicenseStatus() { LicenseKeyInvalid = true });
                // A null cast to the response type still names that type, and its payload is
                // written as JSON null.
                bridge.Send((RevitDuplicateFilledRegionsResponse)null);
                bridge.ExcelGenerated();

                Assert.Equal("{\"Type\":\"ExternalAppLicenseStatus\",\"Payload\":{\"LicenseKeyInvalid\":true}}", Take(oClientReceived));
                Assert.Equal("{\"Type\":\"RevitDuplicateFilledRegionsResponse\",\"Payload\":null}", Take(oClientReceived));
                // For ExcelGenerated only Type is checked, since the test does not pin down its
                // payload.
                Assert.Equal("ExcelGenerated", JsonDocument.Parse(Take(oClientReceived)).RootElement.GetProperty("Type").GetString());
            }
        }

        [Fact]
        public void ClosedBridgeRefusesClients()
        {
            // The bridge is closed before any client connects. Dispose then closes it a second
            // time.
            bridge.Close();
            using (WebSocket oClient = new WebSocket(address))
            {
                oClient.Connect();
                // The test reads ReadyState after Connect instead of expecting Connect to throw.
                Assert.NotEqual(WebSocketState.Open, oClient.ReadyState);
            }
        }

        private static string Take(BlockingCollection<string> oMessages)
        {
            // TryTake waits at most 5000 ms and returns false if no message comes, which fails the
            // assertion.
            Assert.True(oMessages.TryTake(out string sMessage, 5000));
            return sMessage;
        }
    }
}
