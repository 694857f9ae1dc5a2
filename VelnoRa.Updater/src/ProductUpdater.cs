/*
 * Periodically checks which known products are installed on the machine and updates any that are
 * out of date. After an initial delay, each pass reads installed versions from the registry
 * uninstall entries and fetches each product's latest version from a text file on its server. When
 * the server version is newer, it downloads the setup into the common data Downloads folder,
 * checks its strong-name signature against this assembly's public key, and runs it silently with a
 * time limit. Passes repeat until the token is cancelled. One HttpClient, owned by this instance,
 * serves every request and is released by Dispose.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using VelnoRa.Common;
using VelnoRa.Common.IO;
using VelnoRa.Common.Security;
using Microsoft.Win32;
using NLog;

namespace VelnoRa.Updater
{
    internal sealed class ProductUpdater : IDisposable
    {
        /// <summary>
        /// The delay starts when a pass ends, so passes begin 24 hours plus the length of one pass
        /// apart.
        /// </summary>
        private static readonly TimeSpan UpdatesFrequency = TimeSpan.FromHours(24);
        /// <summary>
        /// Wait after RunUpdatesAsync is called before the first pass begins.
        /// </summary>
        private static readonly TimeSpan InitialDelay = TimeSpan.FromSeconds(30);
        /// <summary>
        /// Time limit given to WaitForExit in RunSetup, which is 300000 milliseconds.
        /// </summary>
        private static readonly TimeSpan MaxSetupRunTime = TimeSpan.FromMinutes(5);
        /// <summary>
        /// Each key must equal the registry DisplayName of an installed product; the match ignores
        /// case. Item1 is the base address, to which the release-type folder is added. Item2 is the
        /// start of the setup file name built in DownloadSetupAsync.
        /// </summary>
        private static readonly Dictionary<string, Tuple<string, string>> KnownProducts = new Dictionary<string, Tuple<string, string>>
        {
            {"VelnoRa Suite", Tuple.Create("http://updates.product.example:881/release/", "VelnoRa.Setup")},
            {"VelnoRa Sync", Tuple.Create("http://updates.product.example:881/sync/", "VelnoRa.Sync.Setup")},
        };

        /// <summary>
        /// Read from each product's release-type folder. After trimming whitespace it must parse as
        /// a Version, such as 2.3.1.
        /// </summary>
        private const string VersionFileName = "latest_version.txt";

        private readonly ReleaseType releaseType;
        private readonly IFileSystem fileSystem;
        private readonly ILogger log;
        private readonly HttpClient client;

        /// <summary>
        /// The HttpClient is created here and belongs to this instance until Dispose is called.
        /// </summary>
        public ProductUpdater(ReleaseType releaseType, IFileSystem fileSystem, ILogger log)
        {
            this.releaseType = releaseType;
            this.fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            this.log = log ?? throw new ArgumentNullException(nameof(log));
            client = new HttpClient();
        }

        public async Task RunUpdatesAsync(CancellationToken cancellationToken)
        {
            log.Info("Starting updates in {0}", InitialDelay);
            // A cancel during either delay makes Task.Delay throw, so the method ends with that
            // exception rather than through the loop test. UpdateAsync catches its own failures,
            // so nothing else stops the loop.
            await Task.Delay(InitialDelay, cancellationToken).ConfigureAwait(false);

            while (!cancellationToken.IsCancellationRequested)
            {
                await UpdateAsync(cancellationToken).ConfigureAwait(false);
                await Task.Delay(UpdatesFrequency, cancellationToken).ConfigureAwait(false);
            }
        }

        public void Dispose()
        {
            client.Dispose();
        }

        /// <summary>
        /// Runs one pass over all installed products. Failures are caught per product, so an error
        /// in one product does not stop the others. The outer handler covers failures outside the
        /// loop, such as reading the registry.
        /// </summary>
        private async Task UpdateAsync(CancellationToken cancellationToken)
        {
            try
            {
                log.Info("Checking for updates");
                var installedProducts = GetInstalledProducts();

                foreach (var installedProduct in installedProducts)
                {
                    var productName = installedProduct.Item1;
                    var productVersion = installedProduct.Item2;
                    var productUri = installedProduct.Item3;
                    var productSetupFilePrefix = installedProduct.Item4;

                    try
                    {
                        log.Info("Checking \"{0}\" updates", productName);
                        // Any failure returns version 0.0. That value is never greater than a
                        // parsed installed version, so the product is treated as up to date.
                        var serverVersion = await GetLatestVersionAsync(productUri, cancellationToken).ConfigureAwait(false);

                        // Version compares one component at a time, so 1.10.0 is newer than 1.9.5.
                        // Also 1.2 is older than 1.2.0, because a missing component ranks lower.
                        if (serverVersion <= productVersion)
                        {
                            log.Info("\"{0}\" update is not required: current version is {1}, server version is {2}", productName, productVersion, serverVersion);
                        }
                        else
                        {
                            log.Info("\"{0}\" update required: current version is {1}, server version is {2}", productName, productVersion, serverVersion);
                            var downloadsDirectory = Path.Combine(ApplicationInfo.CommonDataDirectory, "Downloads");
                            // If the directory cannot be created, only this product is skipped and
                            // the loop goes on to the next.
                            if (!fileSystem.TryCreateDirectory(downloadsDirectory, out _))
                            {
                                log.Warn("Could not create a directory to download setup file");
                            }
                            else
                            {
                                var setupPath = await DownloadSetupAsync(productUri, productSetupFilePrefix, serverVersion, downloadsDirectory, cancellationToken).ConfigureAwait(false);

                                // A cancel during the copy throws and is caught by the per-product
                                // handler. This check covers a cancel that comes just after the
                                // copy. The return ends the whole pass, so later products are not
                                // checked.
                                if (cancellationToken.IsCancellationRequested)
                                {
                                    log.Warn("Update cancelled, \"{0}\" setup will not run", productName);
                                    return;
                                }
                                else
                                {
                                    RunSetup(setupPath);
                                    log.Info("\"{0}\" update finished", productName);
                                }
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        log.Error(exc, "\"{0}\" update failed", productName);
                    }
                }
            }
            catch (Exception exc)
            {
                log.Error(exc, "Update process failed");
            }
            finally
            {
                log.Info("All updates finished");
            }
        }

        /// <summary>
        /// Returns one tuple for each known product found in the registry: name, installed version,
        /// address with the release-type folder added, and setup prefix. The trailing slash after
        /// the release type makes later relative URIs resolve inside that folder. Without it, a
        /// file name such as latest_version.txt would replace the release-type segment instead of
        /// being added below it.
        /// </summary>
        private IReadOnlyCollection<Tuple<string, Version, Uri, string>> GetInstalledProducts()
        {
            var result = new List<Tuple<string, Version, Uri, string>>();
            foreach (var pair in KnownProducts)
            {
                var productName = pair.Key;
                var productUri = pair.Value.Item1;
                var productSetupFilePrefix = pair.Value.Item2;

                if (TryGetInstalledVersion(productName, out var version))
                {
                    result.Add(Tuple.Create(productName, version, new Uri(new Uri(productUri), releaseType + "/"), productSetupFilePrefix));
                }
            }

            return result;
        }

        /// <summary>
        /// Scans every subkey of each uninstall key for a DisplayName equal to the product name.
        /// The first match whose DisplayVersion parses is returned. A match with a version that
        /// cannot be parsed is logged and the search goes on. A key that cannot be opened is
        /// skipped.
        /// </summary>
        private bool TryGetInstalledVersion(string productName, out Version version)
        {
            const string DisplayNameKey = "DisplayName";
            const string DisplayVersionKey = "DisplayVersion";
            const string UninstallKey32 = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
            const string UninstallKey64 = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall";
            // On a 64-bit OS, 32-bit products register under the WOW64 key and 64-bit ones under
            // the native key.
            var uninstallKeys = Environment.Is64BitOperatingSystem ? new[] { UninstallKey64, UninstallKey32 } : new[] { UninstallKey32 };
            foreach (var uninstallKey in uninstallKeys)
            {
                using var key = Registry.LocalMachine.OpenSubKey(uninstallKey);
                if (key == null)
                {
                    log.Error("Could not open registry key \"{0}\"", uninstallKey);
                    continue;
                }

                foreach (var subKeyName in key.GetSubKeyNames())
                {
                    using var subKey = key.OpenSubKey(subKeyName);
                    if (subKey == null)
                    {
                        log.Warn("Could not open registry key \"{0}\"", subKeyName);
                        continue;
                    }

                    if (!(subKey.GetValue(DisplayNameKey) is string displayName) || !productName.Equals(displayName, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    var versionString = subKey.GetValue(DisplayVersionKey).ToString();
                    if (Version.TryParse(versionString, out version))
                    {
                        log.Info("Found \"{0}\" version \"{1}\" installed", productName, version);
                        return true;
                    }

                    log.Warn("Could not parse version \"{0}\"", versionString);
                }
            }

            log.Debug("Could not find \"{0}\" installed", productName);
            version = null;
            return false;
        }

        /// <summary>
        /// GetAsync does not throw on an error status. An error page's body therefore fails to
        /// parse and is logged, and like any thrown exception the method returns 0.0.
        /// </summary>
        private async Task<Version> GetLatestVersionAsync(Uri uri, CancellationToken cancellationToken)
        {
            try
            {
                var versionUri = new Uri(uri, VersionFileName);
                using var response = await client.GetAsync(versionUri, cancellationToken).ConfigureAwait(false);
                var versionString = (await response.Content.ReadAsStringAsync().ConfigureAwait(false)).Trim();
                if (Version.TryParse(versionString, out var version))
                {
                    return version;
                }

                log.Error("Failed to parse version \"{0}\"", versionString);
            }
            catch (HttpRequestException httpExc)
            {
                log.Error(httpExc, "Failed to get latest version from server");
            }
            catch (Exception exc)
            {
                log.Error(exc, "Unexpected error");
            }

            return new Version();
        }

        /// <summary>
        /// The file name holds the prefix, the architecture and the version. For example, prefix
        /// VelnoRa.Setup on a 64-bit OS with version 2.3.1 gives VelnoRa.Setup.x64.2.3.1.exe. The
        /// file is fetched from the product folder and saved locally under the same name;
        /// File.Create truncates any earlier copy.
        /// </summary>
        private async Task<string> DownloadSetupAsync(Uri uri, string setupFilePrefix, Version version, string downloadsDirectory, CancellationToken cancellationToken)
        {
            var arch = Environment.Is64BitOperatingSystem ? "64" : "86";
            var setupFileName = $"{setupFilePrefix}.x{arch}.{version}.exe";
            var remoteSetupUri = new Uri(uri, setupFileName);
            var setupLocalPath = Path.Combine(downloadsDirectory, setupFileName);

            log.Info("Downloading \"{0}\" to \"{1}\"", remoteSetupUri, setupLocalPath);
            using (var remoteSetupStream = await client.GetStreamAsync(remoteSetupUri).ConfigureAwait(false))
            {
                using (var localSetupStream = File.Create(setupLocalPath))
                {
                    // 81920 is the copy buffer size in bytes. The token is checked while copying,
                    // so a cancel throws OperationCanceledException to the caller.
                    await remoteSetupStream.CopyToAsync(localSetupStream, 81920, cancellationToken).ConfigureAwait(false);
                }
            }

            log.Info("Download of \"{0}\" completed", setupLocalPath);

            return setupLocalPath;
        }

        /// <summary>
        /// Runs the downloaded setup silently with its own log file and waits up to
        /// MaxSetupRunTime. If the file is missing or the signature check fails, nothing is
        /// started.
        /// </summary>
        private void RunSetup(string setupFilePath)
        {
            if (!File.Exists(setupFilePath))
            {
                log.Warn("Setup not found at \"{0}\"", setupFilePath);
                return;
            }

            // The setup runs with the service's rights, so only one signed with the product's key,
            // the key this service is signed with, is run.
            if (!StrongNameSignature.Verify(setupFilePath, Assembly.GetExecutingAssembly().GetName().GetPublicKey()))
            {
                log.Error("Setup \"{0}\" is not signed with the product's key", setupFilePath);
                return;
            }

            var startInfo = new ProcessStartInfo
            {
                FileName = setupFilePath,
                Arguments = "-l \"" + GetSetupLogFilePath(setupFilePath) + "\" -silent",
            };

            using (var process = new Process { StartInfo = startInfo })
            {
                try
                {
                    log.Info("Running setup '{0} {1}'", startInfo.FileName, startInfo.Arguments);
                    process.Start();

                    // On timeout only a warning is logged and the method returns; the setup
                    // process itself is not stopped.
                    if (process.WaitForExit((int)MaxSetupRunTime.TotalMilliseconds))
                    {
                        log.Info("Setup finished");
                    }
                    else
                    {
                        log.Warn("Setup has not finished within {0}", MaxSetupRunTime);
                    }
                }
                catch (Exception exc)
                {
                    log.Error(exc, "Setup failed");
                }
            }
        }

        private static string GetSetupLogFilePath(string setupFilePath)
        {
            var setupFileName = Path.GetFileNameWithoutExtension(setupFilePath);
            return Path.Combine(ApplicationInfo.CommonDataDirectory, "Logs", $"{setupFileName} - {DateTime.Now:yy-MM-dd-HH-mm-ss}.log");
        }
    }
}
