/*
 * Gathers the log files of four related applications and writes them into one zip archive. Each
 * application's folder is searched for its current log and its rotated logs, and every file is
 * stored under an entry folder named after the application. Any existing file at the archive path
 * is removed first, because ZipFile.Open in Create mode fails when the file already exists.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using VelnoRa.Common;
using VelnoRa.Common.IO;
using NLog;

namespace AlsaVia.Server.Logging
{
    internal class LogCollector
    {
        private static readonly ILogger Log = LogManager.GetLogger(nameof(LogCollector));

        private readonly IFileSystem fileSystem;

        public LogCollector(IFileSystem fileSystem)
        {
            this.fileSystem = fileSystem ?? throw new System.ArgumentNullException(nameof(fileSystem));
        }

        public async Task ArchiveAsync(string archiveFilePath)
        {
            Log.Info("Archiving logs to {0}", archiveFilePath);

            // The result is ignored, since having no earlier archive is the normal case.
            _ = this.fileSystem.TryDeleteFile(archiveFilePath);

            using (var zipArchive = ZipFile.Open(archiveFilePath, ZipArchiveMode.Create))
            {
                // The lists are already materialized, so the counts logged next match the files
                // copied below.
                var appsLogs = GetAppsLogs();

                Log.Debug(
                    "Found {0} log files: {1}",
                    appsLogs.Count,
                    string.Join(", ", appsLogs.Select(e => $"{e.AppName} [{e.LogsPaths.Count}]")));

                foreach (var appLogs in appsLogs)
                {
                    foreach (var logPath in appLogs.LogsPaths)
                    {
                        var logFileName = Path.GetFileName(logPath);
                        // Entries are grouped in a folder per application, e.g.
                        // "AlsaVia/AlsaVia.log"; the same file name under two apps cannot
                        // collide.
                        var logEntry = zipArchive.CreateEntry(appLogs.AppName + "/" + logFileName, CompressionLevel.Optimal);

                        using (var logFileStream = File.OpenRead(logPath))
                        using (var logEntryStream = logEntry.Open())
                        {
                            // Each file is streamed into its entry, so a whole log is never held
                            // in memory at once.
                            await logFileStream.CopyToAsync(logEntryStream).ConfigureAwait(false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fixed order, which is also the order in which the application folders are written to the
        /// archive.
        /// </summary>
        private static IReadOnlyCollection<AppLogs> GetAppsLogs()
        {
            return new List<AppLogs>
            {
                GetAlsaViaLogs(),
                GetDrariNexLogs(),
                GetAlnevexPrinterLogs(),
                GetVelnoRaUpdaterLogs()
            };
        }

        private static AppLogs GetAlsaViaLogs()
        {
            // This app and DrariNex log into the same user "logs" folder; the name filter in
            // EnumerateAppLogs keeps their files apart.
            var logs = EnumerateAppLogs(Path.Combine(ApplicationInfo.UserDataDirectory, "logs"), "AlsaVia")
                .ToList();

            return new AppLogs("AlsaVia", logs);
        }

        private static AppLogs GetDrariNexLogs()
        {
            var logs = EnumerateAppLogs(Path.Combine(ApplicationInfo.UserDataDirectory, "logs"), "DrariNex")
                .ToList();

            return new AppLogs("DrariNex", logs);
        }

        private static AppLogs GetAlnevexPrinterLogs()
        {
            // Printer logs come from a separate data directory, in a folder named "Logs" with a
            // capital L.
            var logs = EnumerateAppLogs(Path.Combine(ApplicationInfo.PrinterDataDirectory, "Logs"), "PrintToiPad")
                .ToList();

            return new AppLogs("PrintToiPad", logs);
        }

        private static AppLogs GetVelnoRaUpdaterLogs()
        {
            // Updater logs live beside the installed application, under "Updates\Logs".
            var logs = EnumerateAppLogs(Path.Combine(ApplicationInfo.Directory, "Updates", "Logs"), "VelnoRaUpdater")
                .ToList();

            return new AppLogs("VelnoRaUpdater", logs);
        }

        /// <summary>
        /// Yields the current log first, then rotated ones matching "&lt;app&gt;.*.log", e.g.
        /// "AlsaVia.1.log"; a missing folder yields nothing rather than throwing.
        /// </summary>
        private static IEnumerable<string> EnumerateAppLogs(string folder, string appName)
        {
            if (!Directory.Exists(folder))
            {
                yield break;
            }

            var mainFile = Path.Combine(folder, appName + ".log");
            // A missing current log is skipped, while any rotated logs are still listed.
            if (File.Exists(mainFile))
            {
                yield return mainFile;
            }

            // The pattern needs a dot after the app name, so "DrariNex.log" is never
            // picked up as a rotated "AlsaVia" log.
            foreach (var file in Directory.EnumerateFiles(folder, appName + ".*.log"))
            {
                yield return file;
            }
        }

        /// <summary>
        /// Pairs an application name, used as the archive folder, with the log paths found for it.
        /// </summary>
        private sealed class AppLogs
        {
            public AppLogs(string appName, IReadOnlyCollection<string> logsPaths)
            {
                this.AppName = appName;
                this.LogsPaths = logsPaths;
            }

            public string AppName { get; }

            public IReadOnlyCollection<string> LogsPaths { get; }
        }
    }
}
