/*
 * Runs the built program as a separate dotnet process against a local HttpListener that serves
 * whatever `page` and `status` currently hold, so a test changes the next response by assigning
 * these fields. The constructor picks a free loopback port, starts the listener loop, copies the
 * build output into a temporary app folder and rewrites its config so url2test points at the
 * listener and waitTimeInSeconds is 1. Each test starts a Run, then waits for and counts lines of
 * its output. Dispose stops the listener and deletes the whole temporary folder, including the
 * test's home.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Xunit;

namespace CheckPageChanged.Tests
{
    public class ProgramTests : IDisposable
    {
        string page = "<html>first</html>";
        int status = 200;
        readonly HttpListener listener = new HttpListener();
        readonly string url;
        readonly string folder = Directory.CreateTempSubdirectory("CheckPageChanged").FullName;

        public ProgramTests()
        {
            // Binding to port 0 makes the system choose a free port, which is released at once so
            // the HttpListener can take it.
            var freePort = new TcpListener(IPAddress.Loopback, 0);
            freePort.Start();
            int port = ((IPEndPoint)freePort.LocalEndpoint).Port;
            freePort.Stop();
            url = "http://127.0.0.1:" + port + "/page.html";
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Task.Run(() =>
            {
                // GetContext blocks until a request arrives, so each poll of the program gets the
                // current status and page.
                while (listener.IsListening)
                {
                    var context = listener.GetContext();
                    context.Response.StatusCode = status;
                    var body = Encoding.UTF8.GetBytes(page);
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            });

            string app = Directory.CreateDirectory(Path.Combine(folder, "app")).FullName;
            // The program runs from its own copy, so rewriting the config leaves the test build
            // output untouched.
            foreach (var file in Directory.GetFiles(AppContext.BaseDirectory))
                File.Copy(file, Path.Combine(app, Path.GetFileName(file)));
            string configPath = Path.Combine(app, "CheckPageChanged.dll.config");
            var config = XDocument.Load(configPath);
            foreach (var setting in config.Descendants("setting"))
            {
                if ((string)setting.Attribute("name") == "url2test")
                    setting.Element("value").Value = url;
                if ((string)setting.Attribute("name") == "waitTimeInSeconds")
                    setting.Element("value").Value = "1";
            }
            config.Save(configPath);
            // These folders match the per-user config and data locations under the HOME that Run
            // sets.
            Directory.CreateDirectory(Path.Combine(folder, "home", ".config"));
            Directory.CreateDirectory(Path.Combine(folder, "home", ".local", "share"));
        }

        public void Dispose()
        {
            listener.Stop();
            Directory.Delete(folder, true);
        }

        [Fact]
        public void ReportsAChangedPageOnce()
        {
            using var run = new Run(folder);
            // The first check must finish before the page changes, or the baseline could already
            // be the second page.
            run.WaitFor("Now waiting", 1);
            Assert.Contains("Checking: " + url, run.Output);
            Assert.DoesNotContain("Page changed", run.Output);

            page = "<html>second</html>";
            run.WaitFor("Page changed!!!!", 1);
            run.WaitFor("opening " + url, 1);
            // Waiting for two more rounds after the current count (for example, from 2 to 4) gives
            // the program time to report the same change again, which the next assertion rules
            // out.
            run.WaitFor("Now waiting", run.Count("Now waiting") + 2);
            Assert.Equal(1, run.Count("Page changed"));
        }

        [Fact]
        public void KeepsTheBaselineAcrossARestart()
        {
            // The first run is killed after storing its baseline, so the second run's single
            // download can only detect a change if that baseline was kept.
            using (var first = new Run(folder))
                first.WaitFor("Now waiting", 1);

            page = "<html>second</html>";
            using var second = new Run(folder);
            second.WaitFor("Page changed!!!!", 1);
            Assert.Equal(1, second.Count("Download started"));
        }

        [Fact]
        public void GoesOnPollingAfterAFailedDownload()
        {
            // A 404 makes every download fail, so the test needs the error, the wait and then a
            // second download attempt.
            status = 404;
            using var run = new Run(folder);
            run.WaitFor("Error ocured", 1);
            run.WaitFor("Now waiting", 1);
            run.WaitFor("Download started", 2);
        }

        /// <summary>
        /// The built program started as a user starts it, with stubs/ first on PATH and a HOME of
        /// the test's own; every "press enter" prompt is answered.
        /// </summary>
        sealed class Run : IDisposable
        {
            readonly Process process;
            readonly StringBuilder output = new StringBuilder();

            public Run(string folder)
            {
                var root = new DirectoryInfo(AppContext.BaseDirectory);
                // If no ancestor contains stubs, root becomes null and the loop throws.
                while (!Directory.Exists(Path.Combine(root.FullName, "stubs")))
                    root = root.Parent;
                var start = new ProcessStartInfo("dotnet", "CheckPageChanged.dll")
                {
                    WorkingDirectory = Path.Combine(folder, "app"),
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                };
                // The colon separator is the Unix PATH format.
                start.Environment["PATH"] = Path.Combine(root.FullName, "stubs") + ":" + start.Environment["PATH"];
                start.Environment["HOME"] = Path.Combine(folder, "home");
                // Without the XDG variables, per-user paths fall back to the HOME set above.
                start.Environment.Remove("XDG_CONFIG_HOME");
                start.Environment.Remove("XDG_DATA_HOME");
                process = Process.Start(start);
                process.OutputDataReceived += (sender, e) =>
                {
                    lock (output)
                        output.AppendLine(e.Data);
                    // e.Data is null at the end of the stream; answering each prompt keeps the
                    // program from blocking on its input.
                    if (e.Data != null && e.Data.Contains("Please press enter to continue..."))
                        process.StandardInput.WriteLine();
                };
                process.BeginOutputReadLine();
            }

            public string Output
            {
                get
                {
                    lock (output)
                        return output.ToString();
                }
            }

            public int Count(string text)
            {
                // Splitting on the text yields one more part than there are matches: "a x a" split
                // on "a" gives 3 parts, so 2.
                return Output.Split(text).Length - 1;
            }

            public void WaitFor(string text, int count)
            {
                // After 30 seconds the assertion fails and shows the full output so far.
                var limit = DateTime.Now.AddSeconds(30);
                while (Count(text) < count)
                {
                    Assert.True(DateTime.Now < limit, "Waited for \"" + text + "\" in:\n" + Output);
                    Thread.Sleep(100);
                }
            }

            public void Dispose()
            {
                // Waiting for exit lets the process end before the test's Dispose deletes its
                // folder.
                process.Kill();
                process.WaitForExit();
            }
        }
    }
}
