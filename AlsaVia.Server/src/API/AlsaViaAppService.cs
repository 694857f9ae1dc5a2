/*
 * Lets a caller check that the service answers, close the application's UI, or restart the
 * companion launcher. StartLauncher first asks any launcher already running for the current user
 * to close. It then copies the launcher executable and its .config file into a folder under the
 * user data directory and starts that copy. Failures while closing are only logged, so a launch
 * still follows; failures while copying or starting reach the caller.
 */
using System;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using System.IO;
using VelnoRa.Common;
using VelnoRa.Common.AppService;
using VelnoRa.Common.IO;
using AlsaVia.Common.GUI;
using AlsaVia.Server.Launcher.API;
using NLog;

namespace AlsaVia.Server.API
{
    internal sealed class AlsaViaAppService : IAlsaViaAppService
    {
		private const string DrariNexAppName = "DrariNex";
		
        private readonly IAppUI appUI;

        private readonly ILogger log;

        public AlsaViaAppService(IAppUI appUI, ILogger log)
        {
            this.appUI = appUI ?? throw new ArgumentNullException(nameof(appUI));
            this.log = log ?? throw new ArgumentNullException(nameof(log));
        }

        /// <summary>
        /// Does nothing but log, so a call succeeds whenever the service can be reached.
        /// </summary>
        public void Ping()
        {
            this.LogMethodCall();
        }

        public void StartLauncher()
        {
            this.LogMethodCall();

            this.CloseLauncher();

            var launcherPath = this.CopyLauncherToTempFolder();

            this.log.Info("Staring launcher \"{0}\"", launcherPath);
            // Disposing the Process object only frees its handle; the started launcher keeps
            // running after this method returns.
            using (var process = new Process() { StartInfo = new ProcessStartInfo(launcherPath) })
            {
                process.Start();

                this.log.Info("Launcher started");
            }
        }

        public void Close()
        {
            this.LogMethodCall();
            this.appUI.Close();
        }

        private void CloseLauncher()
        {
            try
            {
                // Looks up the launcher's service for the current user by its app name; the
                // consumer is disposed when the block ends.
                using (var launcherServiceConsumer = new VelnoRaAppServiceFinder(LogManager.GetLogger(nameof(VelnoRaAppServiceFinder)))
                    .FindForCurrentUser<IDrariNexAppService>(DrariNexAppName))
                {
                    // A null result means no launcher is running, so there is nothing to close.
                    if (launcherServiceConsumer == null)
                    {
                        return;
                    }

                    this.log.Info("Closing running launcher");
                    launcherServiceConsumer.Operations.Close();
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed so StartLauncher still goes on to copy and start
                // a new launcher.
                this.log.Error(ex, "Failed to close launcher");
            }
        }

        /// <summary>
        /// CallerMemberName fills in the caller's name, so a call from StartLauncher logs
        /// "StartLauncher method called".
        /// </summary>
        private void LogMethodCall([CallerMemberName] string methodName = null)
        {
            this.log.Debug("{0} method called", methodName);
        }

        private string CopyLauncherToTempFolder()
        {
            // The installed executable is "DrariNex.exe" in the application directory, and its
            // config sits beside it as "DrariNex.exe.config".
            var launcherPath = Path.Combine(ApplicationInfo.Directory, Path.ChangeExtension(DrariNexAppName, "exe"));
            var launcherConfigPath = launcherPath + ".config";

            var tempLauncherFolder = Path.Combine(ApplicationInfo.UserDataDirectory, DrariNexAppName);
            var tempLauncherPath = Path.Combine(tempLauncherFolder, Path.GetFileName(launcherPath));
            var tempLauncherConfigPath = Path.Combine(tempLauncherFolder, Path.GetFileName(launcherConfigPath));

            Directory.CreateDirectory(tempLauncherFolder);
            // A launcher asked to close may still be running from the copy; it can be overwritten
            // once that launcher has exited.
            if (File.Exists(tempLauncherPath))
                new FileSystem().WaitForFileUnlock(tempLauncherPath, 10).Wait();
            this.log.Info("Copy \"{0}\" to \"{1}\"", launcherPath, tempLauncherPath);
            // Both copies overwrite any earlier ones, so each launch runs the currently installed
            // files.
            File.Copy(launcherPath, tempLauncherPath, true);

            this.log.Info("Copy \"{0}\" to \"{1}\"", launcherConfigPath, tempLauncherConfigPath);
            File.Copy(launcherConfigPath, tempLauncherConfigPath, true);

            return tempLauncherPath;
        }
    }
}
