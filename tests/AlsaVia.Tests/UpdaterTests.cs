/*
 * Tests the product updater against a local HTTP server that serves a version file and a setup
 * executable. Reflection points the updater's private static product address at that server and
 * runs its private UpdateAsync. The installed version is written to the registry beforehand, and
 * each test checks the shared Downloads and Logs folders afterwards. The constructor clears those
 * folders and the registry entries, because they are shared by all tests; Dispose puts the
 * original address back.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using NLog;
using VelnoRa.Common;
using VelnoRa.Common.IO;
using VelnoRa.Updater;
using Xunit;

namespace AlsaVia.Tests
{
    /// <summary>
    /// ProductUpdater as Service creates it, against a folder served by Python's http.server. The
    /// product's update address is pointed at that server, and "VelnoRa Suite" is recorded as
    /// installed where the setup stand-in records it.
    /// </summary>
    public sealed class UpdaterTests : IDisposable
    {
        private const string UninstallKey = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall\VelnoRa Suite";
        private const string NativeUninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\VelnoRa Suite";
        /// <summary>
        /// The built setup executable that Serve copies into the served folder by default.
        /// </summary>
        internal static readonly string SetupPath = Path.Combine(StubServer.RepositoryRoot, "stubs", "ProductSetup", "bin", "Debug", "net48", "VelnoRa.Setup.exe");

        private readonly string www = Path.Combine(Path.GetTempPath(), "alsavia-updates-" + Guid.NewGuid());
        /// <summary>
        /// Both paths lie under the common data directory, not a per-test folder, which is why the
        /// constructor deletes them first.
        /// </summary>
        private readonly string downloads = Path.Combine(ApplicationInfo.CommonDataDirectory, "Downloads");
        private readonly string setupLogs = Path.Combine(ApplicationInfo.CommonDataDirectory, "Logs");
        /// <summary>
        /// The dictionary is changed in place, so until Dispose restores it every ProductUpdater in
        /// the process uses the local address.
        /// </summary>
        private readonly Dictionary<string, Tuple<string, string>> knownProducts = (Dictionary<string, Tuple<string, string>>)typeof(ProductUpdater).GetField("KnownProducts", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        private readonly Tuple<string, string> productionAddress;
        private readonly int port = StubServer.FreePort();
        private Process server;

        public UpdaterTests()
        {
            productionAddress = knownProducts["VelnoRa Suite"];
            // Only the address (Item1) is replaced and Item2 is kept; the address ends in
            // release/, matching the folder created below.
            knownProducts["VelnoRa Suite"] = Tuple.Create($"http://127.0.0.1:{port}/release/", productionAddress.Item2);
            Directory.CreateDirectory(Path.Combine(www, "release", ApplicationInfo.ReleaseType.ToString()));
            if (Directory.Exists(downloads))
                Directory.Delete(downloads, true);
            if (Directory.Exists(setupLogs))
                Directory.Delete(setupLogs, true);
            RemoveProduct();
        }

        /// <summary>
        /// Also at the start: stubs/start-updater.sh leaves the product recorded in Mono's registry.
        /// </summary>
        private static void RemoveProduct()
        {
            // With false as the second argument, a key that is missing is not an error.
            Registry.LocalMachine.DeleteSubKeyTree(UninstallKey, false);
            Registry.LocalMachine.DeleteSubKeyTree(NativeUninstallKey, false);
        }

        public void Dispose()
        {
            knownProducts["VelnoRa Suite"] = productionAddress;
            RemoveProduct();
            // server is null when Serve was never called, as in the test where the server is down.
            if (server != null && !server.HasExited)
                server.Kill();
            Directory.Delete(www, true);
        }

        private void Serve(string latestVersion, string setupPath = null)
        {
            var folder = Path.Combine(www, "release", ApplicationInfo.ReleaseType.ToString());
            // For "1.1.0" the folder gets latest_version.txt holding "1.1.0\n" and a setup named
            // VelnoRa.Setup.x64.1.1.0.exe, overwritten if it already exists.
            File.WriteAllText(Path.Combine(folder, "latest_version.txt"), latestVersion + "\n");
            File.Copy(setupPath ?? SetupPath, Path.Combine(folder, $"VelnoRa.Setup.x64.{latestVersion}.exe"), true);
            // The server binds only to loopback on the free port, and its root is www, so its
            // addresses mirror the folder layout.
            server = Process.Start(new ProcessStartInfo("/usr/bin/python3", $"-m http.server {port} --bind 127.0.0.1 --directory \"{www}\"") { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true });
            StubServer.WaitFor(() =>
            {
                // The TcpClient constructor connects at once and throws until the server listens;
                // the wait ends on the first successful connection.
                try { new System.Net.Sockets.TcpClient("127.0.0.1", port).Close(); return true; } catch { return false; }
            });
        }

        private static void Install(string version, string uninstallKey = UninstallKey)
        {
            // DisplayName and DisplayVersion are the two values these tests use to record the
            // installed version.
            using (var key = Registry.LocalMachine.CreateSubKey(uninstallKey))
            {
                key.SetValue("DisplayName", "VelnoRa Suite");
                key.SetValue("DisplayVersion", version);
            }
        }

        private static Task UpdateAsync()
        {
            var updater = new ProductUpdater(ApplicationInfo.ReleaseType, new FileSystem(), LogManager.GetLogger(nameof(ProductUpdater)));
            // UpdateAsync is not public, so it is found and invoked by reflection and the returned
            // object is cast to Task for the test to await.
            return (Task)typeof(ProductUpdater).GetMethod("UpdateAsync", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(updater, new object[] { CancellationToken.None });
        }

        /// <summary>
        /// A 32-bit product registers under the WOW64 key of a 64-bit system, a 64-bit one under
        /// the native key.
        /// </summary>
        [Theory]
        [InlineData(UninstallKey)]
        [InlineData(NativeUninstallKey)]
        public async Task ANewerVersionIsDownloadedAndItsSetupRunSilentlyWithALog(string uninstallKey)
        {
            Install("1.0.0", uninstallKey);
            Serve("1.1.0");

            await UpdateAsync();

            Assert.True(File.Exists(Path.Combine(downloads, "VelnoRa.Setup.x64.1.1.0.exe")));
            // The log name is the setup's name followed by " - " and a variable part; [0] throws
            // if no log was written.
            var setupLog = File.ReadAllText(Directory.GetFiles(setupLogs, "VelnoRa.Setup.x64.1.1.0 - *.log")[0]);
            Assert.Contains("-silent: Installed \"VelnoRa Suite\" 1.1.0.", setupLog);
        }

        [Fact]
        public async Task ASetupWithoutTheProductsSignatureIsNotRun()
        {
            Install("1.0.0");
            // Serves a copy made by Signing.PublicSignedCopy; it must still be downloaded, but no
            // Logs folder may appear, meaning the setup never ran.
            Serve("1.1.0", Signing.PublicSignedCopy(SetupPath, www));

            await UpdateAsync();

            Assert.True(File.Exists(Path.Combine(downloads, "VelnoRa.Setup.x64.1.1.0.exe")));
            Assert.False(Directory.Exists(setupLogs));
        }

        [Fact]
        public async Task TheSameVersionIsNotDownloaded()
        {
            // The installed and served versions are equal, so nothing may be downloaded.
            Install("1.1.0");
            Serve("1.1.0");

            await UpdateAsync();

            // Passes when Downloads is either absent or empty.
            Assert.False(Directory.Exists(downloads) && Directory.GetFiles(downloads).Length > 0);
        }

        [Fact]
        public async Task AServerThatIsDownChangesNothing()
        {
            // Serve is not called, so nothing listens on the port and the update must leave
            // Downloads empty.
            Install("1.0.0");

            await UpdateAsync();

            Assert.False(Directory.Exists(downloads) && Directory.GetFiles(downloads).Length > 0);
        }
    }
}
