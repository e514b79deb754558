/*
 * Runs CallaNor.exe end to end: a python3 version_server.py serves a release description and its
 * files on a free loopback port, each test writes svc_appsettings.json and sometimes
 * appsettings.json into its temp folder, and the asserts read the files the launcher leaves there.
 * Every process started through Start is recorded and killed in Dispose, even if a test fails.
 * Tests run one at a time because they spawn processes and one of them changes the process-wide
 * http_proxy variable.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CallaNor.Tests
{
    // Runs CallaNor.exe with mono as a user does, in a new folder, against the stand-in version server.
    public class LauncherTests : IDisposable
    {
        static readonly string Stubs = FindStubs();
        static readonly string SampleRelease = Path.Combine(Stubs, "release", "release.json");
        readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        /// <summary>
        /// Each test instance gets its own port for the server.
        /// </summary>
        readonly int port = FreePort();
        readonly List<Process> started = new List<Process>();

        public LauncherTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            foreach (var process in started)
            {
                // Kill throws for a process that has already exited; that is ignored so cleanup
                // goes on.
                try { process.Kill(); } catch { }
            }
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Walks up from the test binaries until a parent holds a stubs folder; if none does,
        /// Parent becomes null and the loop throws.
        /// </summary>
        static string FindStubs()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "stubs"))) dir = dir.Parent;
            return Path.Combine(dir.FullName, "stubs");
        }

        static int FreePort()
        {
            // Port 0 lets the system pick a free port; the listener is stopped so the server can
            // bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var free = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return free;
        }

        Process Start(string file, string arguments)
        {
            // The working folder is the test folder, so relative files used by the launcher and
            // the server resolve there.
            var process = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false, WorkingDirectory = folder });
            started.Add(process);
            return process;
        }

        Process StartServer(string releaseJson)
        {
            // Arguments: script path, port, release JSON path, and the folder of files to serve.
            var server = Start("python3", string.Format("\"{0}/version_server.py\" {1} \"{2}\" \"{0}/release/files\"", Stubs, port, releaseJson));
            // Tries a connection up to 100 times, 100 ms apart (about 10 s); the server is
            // returned even if it never answered, so the test fails on its own asserts.
            for (int i = 0; i < 100; i++)
            {
                try { new TcpClient("127.0.0.1", port).Close(); return server; }
                catch (SocketException) { Thread.Sleep(100); }
            }
            return server;
        }

        void Settings(string json)
        {
            File.WriteAllText(Path.Combine(folder, "svc_appsettings.json"), json);
        }

        int RunLauncher(string arguments = "")
        {
            // CallaNor.exe is expected next to the test binaries; extra arguments follow its path.
            var launcher = Start("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CallaNor.exe") + "\" " + arguments);
            // Waits at most 90 seconds; a launcher still running fails the test.
            Assert.True(launcher.WaitForExit(90000), "the launcher did not end");
            return launcher.ExitCode;
        }

        string ClientLog()
        {
            // The client logs into its own working folder, the app folder.
            var log = Path.Combine(folder, "app", "FenlaVelNetcore.log");
            // Waits up to 15 s for the log, then 200 ms more so the append can finish.
            for (int i = 0; i < 150 && !File.Exists(log); i++) Thread.Sleep(100);
            Thread.Sleep(200);
            return File.ReadAllText(log).Trim();
        }

        void AssertInstalled()
        {
            Assert.Equal(137, RunLauncher()); // the launcher ends itself with Kill after an install
            Assert.True(File.Exists(Path.Combine(folder, "app", "FenlaVelNetcore.exe")));
            Assert.Equal(File.ReadAllText(Path.Combine(Stubs, "release", "files", "datos", "notas.txt")), File.ReadAllText(Path.Combine(folder, "app", "datos", "notas.txt")));
            var settings = JObject.Parse(File.ReadAllText(Path.Combine(folder, "appsettings.json")));
            Assert.Equal("2.1.0", (string)settings["Version"]);
            Assert.Equal("2.1.0.7", (string)settings["Sys_Version"]);
            // The downloading folder must be left empty after the install.
            Assert.Empty(Directory.GetFiles(Path.Combine(folder, "vesselapps", "downloading")));
            // The client was started with no arguments, so the log line begins with the separator.
            Assert.Equal("|" + Path.Combine(folder, "app"), ClientLog());
        }

        Process StartRunningClient()
        {
            // Copies /bin/sleep under the client's name and runs it for 300 seconds, so a process
            // with that name is alive when the launcher starts.
            File.Copy("/bin/sleep", Path.Combine(folder, "FenlaVelNetcore"));
            return Start(Path.Combine(folder, "FenlaVelNetcore"), "300");
        }

        [Fact]
        public void FirstInstallEndsRunningClientsAndStartsTheNewOne()
        {
            StartServer(SampleRelease);
            Settings("{\"EndPoint\": \"http://127.0.0.1:" + port + "\"}");
            var runningClient = StartRunningClient();

            AssertInstalled();
            Assert.True(runningClient.HasExited);
        }

        [Theory]
        [InlineData(false)] // the server can't be reached, so there is no install info
        [InlineData(true)]  // the server goes away while a running client is ended, before the download
        public void FailedInstallShowsTheErrorAndEndsTheLauncher(bool serverGoesAway)
        {
            Settings("{\"EndPoint\": \"http://127.0.0.1:" + port + "\"}");
            if (serverGoesAway)
            {
                var server = StartServer(SampleRelease);
                var runningClient = StartRunningClient();
                // Waits on its own thread for the client to be ended, then stops the server so the
                // download fails.
                new Thread(() => { runningClient.WaitForExit(); try { server.Kill(); } catch { } }).Start(); // Dispose may have ended it first
            }
            Start("sh", "-c \"until xdotool search --sync --onlyvisible --name ^Error$ windowfocus --sync %1 key Return; do sleep 0.5; done\""); // answers the error box once it can take the focus

            Assert.Equal(137, RunLauncher());
            // A failed install writes no appsettings.json.
            Assert.False(File.Exists(Path.Combine(folder, "appsettings.json")));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)] // the system's proxy: under Mono, http_proxy
        public void InstallGoesThroughTheProxy(bool useDefault)
        {
            StartServer(SampleRelease);
            // With UseDefault false the local server itself is the proxy address; the EndPoint
            // host is unreachable, so installs can only work through the proxy.
            var address = useDefault ? "" : ", \"Direccion\": \"127.0.0.1\", \"Puerto\": " + port;
            Settings("{\"EndPoint\": \"http://valdevia.invalid\", \"Proxy\": {\"UseProxy\": true, \"UseDefault\": " + (useDefault ? "true" : "false") + address + "}}");
            // Installed version 2.0.0 is older than the release's 2.1.0, so an install happens.
            File.WriteAllText(Path.Combine(folder, "appsettings.json"), "{\"Version\": \"2.0.0\"}");

            var systemProxy = Environment.GetEnvironmentVariable("http_proxy");
            // The launcher inherits this variable; it is restored in finally so later tests see
            // the original value.
            Environment.SetEnvironmentVariable("http_proxy", useDefault ? "http://127.0.0.1:" + port : null);
            try { AssertInstalled(); }
            finally { Environment.SetEnvironmentVariable("http_proxy", systemProxy); }
        }

        [Theory]
        [InlineData("release")]
        [InlineData("")] // the server has no release: it answers an empty string
        [InlineData(null)] // the server can't be reached
        public void InstalledVersionStartsTheClientWithTheArguments(string release)
        {
            // An empty release file makes the server answer an empty string.
            if (release == "") File.WriteAllText(Path.Combine(folder, "release.json"), "");
            if (release != null) StartServer(release == "" ? Path.Combine(folder, "release.json") : SampleRelease);
            Settings("{\"EndPoint\": \"http://127.0.0.1:" + port + "\"}");
            // The installed version matches the release, so the launcher only starts the existing
            // client.
            File.WriteAllText(Path.Combine(folder, "appsettings.json"), "{\"Version\": \"2.1.0\"}");
            Directory.CreateDirectory(Path.Combine(folder, "app"));
            File.Copy(Path.Combine(Stubs, "release", "files", "FenlaVelNetcore.exe"), Path.Combine(folder, "app", "FenlaVelNetcore.exe"));

            // The arguments given to the launcher reach the client unchanged.
            Assert.Equal(0, RunLauncher("-perfil demo"));
            Assert.Equal("-perfil demo|" + Path.Combine(folder, "app"), ClientLog());
            // No install ran, so the vesselapps folder was never created.
            Assert.False(Directory.Exists(Path.Combine(folder, "vesselapps")));
        }

        [Fact]
        public void ReleaseWithoutFilesInstallsNothing()
        {
            var release = JObject.Parse(File.ReadAllText(SampleRelease));
            // Emptying files_scripts leaves the release with no files to install.
            release["files_scripts"] = "";
            File.WriteAllText(Path.Combine(folder, "release.json"), release.ToString());
            StartServer(Path.Combine(folder, "release.json"));
            Settings("{\"EndPoint\": \"http://127.0.0.1:" + port + "\"}");

            // The exit code is not checked; only the absence of installed files and settings
            // matters.
            RunLauncher();
            Assert.False(Directory.Exists(Path.Combine(folder, "app")));
            Assert.False(File.Exists(Path.Combine(folder, "appsettings.json")));
        }
    }
}
