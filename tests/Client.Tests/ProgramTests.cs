using Xunit;

namespace RALNONO.Server.API.Client.IO.Console.Tests
{
    [Collection("port 10695")]
    public class ProgramTests
    {
        [Fact]
        public void WithNoServerTheFailedConnectIsPrintedAndEnterEnds()
        {
            using var client = new Proc(Proc.ClientDll);
            client.WaitFor("HubConnection result:Failed: ");
            client.WriteLine("");
            client.WaitForExit();
        }
    }
}
