/*
 * Runs a built program under dotnet as a child process for the tests. Its standard output is
 * gathered line by line in the background, so a test can write to its input, poll the output for
 * an expected text, and kill it on dispose. StartServer finds the EventsServer build beside the
 * test build and returns only after the server reports that it is listening.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

namespace RALNONO.Server.API.Client.IO.Console.Tests
{
    /// <summary>
    /// A built program started with dotnet from its own folder, its input and output redirected.
    /// </summary>
    sealed class Proc : IDisposable
    {
        public static readonly string ClientDll = Path.Combine(AppContext.BaseDirectory, "Client.dll");

        /// <summary>
        /// The stand-in events server from its own output folder, once it listens on its address.
        /// </summary>
        public static Proc StartServer(string args = "")
        {
            // This works only when the output path contains tests/Client.Tests. For example,
            // .../tests/Client.Tests/bin/Debug/... becomes .../stubs/EventsServer/bin/Debug/...
            var folder = AppContext.BaseDirectory.Replace(Path.Combine("tests", "Client.Tests"), Path.Combine("stubs", "EventsServer"));
            var server = new Proc(Path.Combine(folder, "EventsServer.dll"), args);
            server.WaitFor("Now listening on");
            return server;
        }

        private readonly Process _process;
        private readonly StringBuilder _output = new StringBuilder();

        public Proc(string dll, string args = "")
        {
            _process = Process.Start(new ProcessStartInfo("dotnet", "\"" + dll + "\" " + args)
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                WorkingDirectory = Path.GetDirectoryName(dll)
            });
            // Output events arrive on another thread while Output reads, hence the lock. A null
            // e.Data at end of stream adds an empty line.
            _process.OutputDataReceived += (s, e) => { lock (_output) _output.AppendLine(e.Data); };
            _process.BeginOutputReadLine();
        }

        public string Output { get { lock (_output) return _output.ToString(); } }

        public void WriteLine(string line) => _process.StandardInput.WriteLine(line);

        public void WaitFor(string text, int seconds = 30)
        {
            var until = DateTime.Now.AddSeconds(seconds);
            // Polls every 100 ms until the limit, then asserts once more, so a timeout fails with
            // all output gathered so far.
            while (!Output.Contains(text) && DateTime.Now < until)
                Thread.Sleep(100);
            Assert.True(Output.Contains(text), "no \"" + text + "\" in:\n" + Output);
        }

        public void WaitForExit() => Assert.True(_process.WaitForExit(10000), "still running:\n" + Output);

        public void Dispose()
        {
            if (!_process.HasExited)
            {
                // The true argument also kills child processes, so no stray process is left
                // running.
                _process.Kill(true);
                _process.WaitForExit(10000);
            }
            _process.Dispose();
        }
    }
}
