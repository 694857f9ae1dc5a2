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
        private static readonly string SetupPath = Path.Combine(StubServer.RepositoryRoot, "stubs", "ProductSetup", "bin", "Debug", "net48", "VelnoRa.Setup.exe");

        private readonly string www = Path.Combine(Path.GetTempPath(), "alsavia-updates-" + Guid.NewGuid());
        private readonly string downloads = Path.Combine(ApplicationInfo.CommonDataDirectory, "Downloads");
        private readonly Dictionary<string, Tuple<string, string>> knownProducts = (Dictionary<string, Tuple<string, string>>)typeof(ProductUpdater).GetField("KnownProducts", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        private readonly Tuple<string, string> productionAddress;
        private readonly int port = StubServer.FreePort();
        private Process server;

        public UpdaterTests()
        {
            productionAddress = knownProducts["VelnoRa Suite"];
            knownProducts["VelnoRa Suite"] = Tuple.Create($"http://127.0.0.1:{port}/release/", productionAddress.Item2);
            Directory.CreateDirectory(Path.Combine(www, "release", ApplicationInfo.ReleaseType.ToString()));
            if (Directory.Exists(downloads))
                Directory.Delete(downloads, true);
        }

        public void Dispose()
        {
            knownProducts["VelnoRa Suite"] = productionAddress;
            Registry.LocalMachine.DeleteSubKeyTree(UninstallKey, false);
            if (server != null && !server.HasExited)
                server.Kill();
            Directory.Delete(www, true);
        }

        private void Serve(string latestVersion)
        {
            var folder = Path.Combine(www, "release", ApplicationInfo.ReleaseType.ToString());
            File.WriteAllText(Path.Combine(folder, "latest_version.txt"), latestVersion + "\n");
            File.Copy(SetupPath, Path.Combine(folder, $"VelnoRa.Setup.x64.{latestVersion}.exe"), true);
            server = Process.Start(new ProcessStartInfo("/usr/bin/python3", $"-m http.server {port} --bind 127.0.0.1 --directory \"{www}\"") { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true });
            StubServer.WaitFor(() =>
            {
                try { new System.Net.Sockets.TcpClient("127.0.0.1", port).Close(); return true; } catch { return false; }
            });
        }

        private static void Install(string version)
        {
            using (var key = Registry.LocalMachine.CreateSubKey(UninstallKey))
            {
                key.SetValue("DisplayName", "VelnoRa Suite");
                key.SetValue("DisplayVersion", version);
            }
        }

        private static Task UpdateAsync()
        {
            var updater = new ProductUpdater(ApplicationInfo.ReleaseType, new FileSystem(), LogManager.GetLogger(nameof(ProductUpdater)));
            return (Task)typeof(ProductUpdater).GetMethod("UpdateAsync", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(updater, new object[] { CancellationToken.None });
        }

        [Fact]
        public async Task ANewerVersionIsDownloadedAndItsSetupRunSilentlyWithALog()
        {
            Install("1.0.0");
            Serve("1.1.0");
            var setupLogs = Path.Combine(ApplicationInfo.CommonDataDirectory, "Logs");
            if (Directory.Exists(setupLogs))
                Directory.Delete(setupLogs, true);

            await UpdateAsync();

            Assert.True(File.Exists(Path.Combine(downloads, "VelnoRa.Setup.x64.1.1.0.exe")));
            var setupLog = File.ReadAllText(Directory.GetFiles(setupLogs, "VelnoRa.Setup.x64.1.1.0 - *.log")[0]);
            Assert.Contains("-silent: Installed \"VelnoRa Suite\" 1.1.0.", setupLog);
        }

        [Fact]
        public async Task TheSameVersionIsNotDownloaded()
        {
            Install("1.1.0");
            Serve("1.1.0");

            await UpdateAsync();

            Assert.False(Directory.Exists(downloads) && Directory.GetFiles(downloads).Length > 0);
        }

        [Fact]
        public async Task AServerThatIsDownChangesNothing()
        {
            Install("1.0.0");

            await UpdateAsync();

            Assert.False(Directory.Exists(downloads) && Directory.GetFiles(downloads).Length > 0);
        }
    }
}
