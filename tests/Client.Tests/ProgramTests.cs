/*
 * Runs the Client.dll console program and checks its printed lines. With no server, the failed
 * connect is printed. With the EventsServer running, each pushed IO or journal event is printed
 * once, its JSON re-serialized with Pascal-case names. Enter ends the program. When the server's
 * ApiKey or Password is overridden, the connect fails with a 401.
 */
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace RALNONO.Server.API.Client.IO.Console.Tests
{
    [Collection("port 10695")]
    public class ProgramTests
    {
        [Fact]
        public void WithNoServerTheFailedConnectIsPrintedAndEnterEnds()
        {
            // No server is started, so the connect has to fail. The empty line written next must
            // still end the program.
            using var client = new Proc(Proc.ClientDll);
            client.WaitFor("HubConnection result:Failed: ");
            client.WriteLine("");
            client.WaitForExit();
        }

        [Fact]
        public void ConnectsPrintsEachPushedEventAndEnterEnds()
        {
            using var server = Proc.StartServer();
            using var client = new Proc(Proc.ClientDll);
            client.WaitFor("HubConnected");
            client.WaitFor("HubConnection result:Success");

            // StatusUpdate is not expected to print an event line; the count of seven below checks
            // that.
            server.WriteLine("StatusUpdate {\"id\":99}");
            server.WriteLine("IOEventArrived {\"id\":1,\"name\":\"Relay 1\",\"state\":true}");
            // Each pair holds the hub method prefix and the label the client prints; Technical
            // events print as Tech.
            var journal = new[] { ("Access", "Access"), ("Alarm", "Alarm"), ("Audit", "Audit"), ("Comm", "Comm"), ("Technical", "Tech"), ("General", "General") };
            foreach (var (kind, _) in journal)
                server.WriteLine(kind + "EventArrived {\"id\":2,\"time\":\"2026-12-13T10:00:00\",\"description\":\"" + kind + " 2\"}");

            client.WaitFor("IO event: {\"Id\":1,\"Name\":\"Relay 1\",\"State\":true}");
            foreach (var (kind, label) in journal)
                client.WaitFor(label + " event: {\"Id\":2,\"Time\":\"2026-12-13T10:00:00\",\"Description\":\"" + kind + " 2\"}");
            // One IO line plus six journal lines gives 7; an extra line, for example from
            // StatusUpdate, makes this fail.
            Assert.Equal(7, client.Output.Split('\n').Count(line => line.Contains(" event: ")));

            client.WriteLine("");
            client.WaitForExit();
        }

        [Fact]
        public async Task RefusedKeyOrPasswordFailsTheConnect()
        {
            // The overridden ApiKey makes the client's Basic sign-in fail with 401.
            using (Proc.StartServer("--Account:ApiKey=00000000-0000-0000-0000-000000000002"))
            using (var client = new Proc(Proc.ClientDll))
            {
                client.WaitFor("HubConnection result:Failed: ");
                Assert.Matches("HubConnection result:Failed: .*401", client.Output);
            }

            using (Proc.StartServer("--Account:Password=other"))
            {
                // With a token sign-in, the server's api/Token answers 401 for the wrong password,
                // and the returned text must include that status.
                Assert.Matches("^Failed: .*401", await new EventsHubConnection(useToken: true).ConnectToHub());
                // An error status with an empty body (404 here) also leaves the token empty.
                Assert.Matches("^Failed: .*404", await new EventsHubConnection("http://localhost:10695/none/", useToken: true).ConnectToHub());
            }
        }
    }
}
