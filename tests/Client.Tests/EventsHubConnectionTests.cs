/*
 * Drives EventsHubConnection directly against the EventsServer program. One test signs in with a
 * token and expects a pushed AccessEventArrived to reach the AccessEventArrived event. The other
 * connects, lets the server stop, and expects HubDisconnected with an error text, then
 * HubConnected once a new server is up.
 */
using System;
using System.Threading.Tasks;
using RALNONO.Server.API.Interface.Dto.Journal;
using Xunit;

namespace RALNONO.Server.API.Client.IO.Console.Tests
{
    /// <summary>
    /// The collection name is shared with ProgramTests, so xUnit never runs these tests in parallel
    /// with them.
    /// </summary>
    [Collection("port 10695")]
    public class EventsHubConnectionTests
    {
        [Fact]
        public async Task TokenSignInConnectsAndHearsEvents()
        {
            using var server = Proc.StartServer();
            var connection = new EventsHubConnection(useToken: true);
            var heard = new TaskCompletionSource<API_AccessEventLog>();
            connection.AccessEventArrived += (s, e) => heard.TrySetResult(e);

            Assert.Equal("Success", await connection.ConnectToHub());
            server.WriteLine("AccessEventArrived {\"id\":5,\"description\":\"Door 5 opened\"}");
            // The test relies on the camel-case JSON names binding to API_AccessEventLog's
            // properties.
            Assert.Equal("Door 5 opened", (await heard.Task.WaitAsync(TimeSpan.FromSeconds(20))).Description);
        }

        [Fact]
        public async Task ClosedConnectionIsReportedAndOpenedAgain()
        {
            var connection = new EventsHubConnection(retryLimit: 60);
            var closed = new TaskCompletionSource<string>();
            var reconnected = new TaskCompletionSource<string>();
            connection.HubDisconnected += (s, message) => closed.TrySetResult(message);
            // Leaving this using block kills the server right after the connect succeeds, which is
            // what closes the connection.
            using (Proc.StartServer())
                Assert.Equal("Success", await connection.ConnectToHub());
            // HubConnected is subscribed only after the first connect, so reconnected completes
            // only from the later reconnection.
            connection.HubConnected += (s, message) => reconnected.TrySetResult(message);

            // The client's built-in reconnect gives up after about 42 s before Closed is raised.
            Assert.StartsWith("Error in connection: ", await closed.Task.WaitAsync(TimeSpan.FromSeconds(90)));
            using (Proc.StartServer())
                Assert.Equal("HubConnected", await reconnected.Task.WaitAsync(TimeSpan.FromSeconds(30)));
        }
    }
}
