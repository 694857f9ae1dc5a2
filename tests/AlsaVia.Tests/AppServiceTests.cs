/*
 * Two tests of the app-service channel through which programs find and command each other for the
 * current user. The first hosts the app service over a UI double. It calls Ping and Close through
 * a consumer found by program name, then checks that the service can no longer be found once its
 * host is disposed. The second copies the launcher into a new temporary folder and starts it under
 * mono. It asks the launcher to launch three programs and then close, and checks its log for which
 * launches it allowed or refused.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using AlsaVia.Common.GUI;
using AlsaVia.Server.API;
using AlsaVia.Server.Launcher.API;
using NLog;
using VelnoRa.Common;
using VelnoRa.Common.AppService;
using Xunit;

namespace AlsaVia.Tests
{
    public sealed class AppServiceTests
    {
        private static readonly VelnoRaAppServiceFinder Finder = new VelnoRaAppServiceFinder(LogManager.GetLogger("Finder"));

        /// <summary>
        /// UI double whose only behavior is recording Close and running invoked methods at once on
        /// the calling thread.
        /// </summary>
        private sealed class ClosingUI : IAppUI
        {
            public bool IsClosed;
            public event EventHandler<TrayMenuOpeningEventArgs> TrayMenuOpening = delegate { };
            public event EventHandler TrayIconDoubleClick = delegate { };
            public IWin32Window MainWindow => null;
            public void Notify(string message) { }
            public void Warn(string message) { }
            public ToolStripItem AddTrayMenuItem(string text) => null;
            public void AddTrayMenuItem(ToolStripItem value) { }
            public void BeginInvokeIfRequired(MethodInvoker method) => method();
            public void ShowFileTransfers() { }
            public void ShowSettings(string pageName = null) { }
            public void Close() => IsClosed = true;
        }

        [Fact]
        public void TheServiceAlsaViaHostsIsFoundByTheProgramsNameUntilItIsDisposed()
        {
            var ui = new ClosingUI();
            using (var host = VelnoRaAppServiceHost.Create<IAlsaViaAppService>(new AlsaViaAppService(ui, LogManager.GetLogger("AlsaViaAppService")), true, null))
            {
                host.Start();
                using (var consumer = Finder.FindForCurrentUser<IAlsaViaAppService>("AlsaVia"))
                {
                    consumer.Operations.Ping();
                    consumer.Operations.Close();
                }
                // Close sent through the consumer must have reached the service and called this
                // UI's Close.
                Assert.True(ui.IsClosed);
            }
            // Lookups give null once the host is disposed, and also for a name that no program
            // hosts.
            Assert.Null(Finder.FindForCurrentUser<IAlsaViaAppService>("AlsaVia"));
            Assert.Null(Finder.FindForCurrentUser<IDrariNexAppService>("Nothing"));
        }

        /// <summary>
        /// DrariNex runs from a folder that holds only DrariNex.exe and its .config, as
        /// AlsaViaAppService.StartLauncher copies it.
        /// </summary>
        [Fact]
        public void DrariNexLaunchesOnlyAppsSignedLikeItselfAndExitsOnClose()
        {
            var folder = Path.Combine(Path.GetTempPath(), "alsavia-drarinex-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            var bin = AppDomain.CurrentDomain.BaseDirectory;
            File.Copy(Path.Combine(bin, "DrariNex.exe"), Path.Combine(folder, "DrariNex.exe"));
            File.Copy(Path.Combine(bin, "DrariNex.exe.config"), Path.Combine(folder, "DrariNex.exe.config"));
            var logPath = Path.Combine(ApplicationInfo.UserDataDirectory, "logs", "DrariNex.log");
            // Made by Signing.PublicSignedCopy in the test folder; the asserts below expect the
            // launcher to refuse it.
            var unsigned = Signing.PublicSignedCopy(UpdaterTests.SetupPath, folder);
            var launcher = Process.Start(new ProcessStartInfo("mono", Path.Combine(folder, "DrariNex.exe")) { UseShellExecute = false });
            try
            {
                VelnoRaAppServiceConsumer<IDrariNexAppService> consumer = null;
                // The launcher needs time to start and publish its service, so the test polls
                // until the finder returns a consumer.
                StubServer.WaitFor(() => (consumer = Finder.FindForCurrentUser<IDrariNexAppService>("DrariNex")) != null);
                using (consumer)
                {
                    consumer.Operations.Ping();
                    // Three requests: a compiler from the mono install, the updater from the
                    // test's own build, and the copy made above; only the updater is expected to
                    // launch.
                    consumer.Operations.LaunchApp("/usr/lib/mono/4.5/mcs.exe");
                    consumer.Operations.LaunchApp(Path.Combine(bin, "VelnoRa.Updater.exe"));
                    consumer.Operations.LaunchApp(unsigned);
                    consumer.Operations.Close();
                }
                // Close must end the launcher process within 20 seconds, and only then is its log
                // read.
                Assert.True(launcher.WaitForExit(20000));
                var log = File.ReadAllText(logPath);
                Assert.Contains("App has invalid public key", log);
                Assert.DoesNotContain("Launched \"/usr/lib/mono/4.5/mcs.exe\"", log);
                Assert.Contains("Launched \"" + Path.Combine(bin, "VelnoRa.Updater.exe") + "\"", log);
                Assert.DoesNotContain("Launched \"" + unsigned + "\"", log);
            }
            finally
            {
                // Runs even when an assert fails, killing a launcher that is still running so the
                // folder can be deleted.
                if (!launcher.HasExited)
                    launcher.Kill();
                Directory.Delete(folder, true);
            }
        }
    }
}
