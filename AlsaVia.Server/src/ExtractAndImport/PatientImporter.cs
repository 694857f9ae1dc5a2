/*
 * Imports patient data that arrives as a file. The file is renamed with the patient name and a
 * timestamp, moved into the pre-import folder resolved from settings, then handed to the auto form
 * filler. Every failure reaches the caller as a PatientImportException whose message names the
 * patient, and it is logged once. CleanUpOldFiles deletes ".pat" files in the configured folder
 * whose embedded timestamp is older than the configured number of days, so GetPatientFileName and
 * the cleanup pattern must stay in step.
 */
using VelnoRa.Common.AFF;
using VelnoRa.Common.IO;
using VelnoRa.Common.Settings;
using AlsaVia.Server.Settings.Misc;
using NLog;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Text.RegularExpressions;

namespace AlsaVia.Server.ExtractAndImport
{
    public sealed class PatientImporter : IPatientImporter
    {
        /// <summary>
        /// Twelve-hour clock with an AM/PM marker, so a file name looks like
        /// "name-yyyy-MM-dd__hh-mm-ss-AM.pat".
        /// </summary>
        public const string DateTimeFormat = "yyyy-MM-dd__hh-mm-ss-tt";

        private readonly ISettingsManager settingsManager;
        private readonly IAutoFormFiller autoFormFiller;
        private readonly IFileSystem fileSystem;
        private readonly ILogger log;

        public PatientImporter(ISettingsManager settingsManager, IAutoFormFiller autoFormFiller, IFileSystem fileSystem, ILogger log)
        {
            this.settingsManager = settingsManager ?? throw new ArgumentNullException(nameof(settingsManager));
            this.autoFormFiller = autoFormFiller ?? throw new ArgumentNullException(nameof(autoFormFiller));
            this.fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            this.log = log ?? throw new ArgumentNullException(nameof(log));
        }

        public async Task ImportPatientAsync(string patientName, string filePath)
        {
            this.log.Info("Importing \"{0}\" data from \"{1}\".", patientName, filePath);

            try
            {
                var settings = this.settingsManager.GetSettings<MiscellaneousSettings>();
                if (settings == null)
                {
                    throw new PatientImportException(GetErrorMessage("could not get settings for import"));
                }

                if (!this.TryGetPreImportSaveFolder(settings, out var outputFolder))
                {
                    throw new PatientImportException(GetErrorMessage("could not find a writable directory to save a temporary patient file to, please specify one in settings"));
                }

                var newFilePath = Path.Combine(outputFolder, GetPatientFileName(patientName));

                // Ensure file operations are successful
                if (!this.fileSystem.TryMoveFile(filePath, newFilePath))
                {
                    throw new PatientImportException(GetErrorMessage($"could not move patient file to '{newFilePath}'"));
                }

                // The file has been moved, not copied, so from here on it exists only at
                // newFilePath, also when the form filler fails.
                try
                {
                    // No cancellation is possible here; ConfigureAwait(false) lets the rest of the
                    // method run without the captured context.
                    await this.autoFormFiller.ImportJsonAsync(newFilePath, System.Threading.CancellationToken.None)
                              .ConfigureAwait(continueOnCapturedContext: false);
                }
                catch (AutoFormFillerNotLicensedException ex)
                {
                    // The licence case is caught before the general form filler error so it gets
                    // its own message; either way the original exception is kept as the inner one.
                    throw new PatientImportException(GetErrorMessage("data was received from an iPad but there was a problem verifying the licence for this account. Please call 800-555-0100"), ex);
                }
                catch (AutoFormFillerException ex)
                {
                    throw new PatientImportException(GetErrorMessage("form filler error"), ex);
                }

                this.log.Info("Importing \"{0}\" data finished successfully.", patientName);
            }
            catch (PatientImportException ex)
            {
                // Import errors raised above already carry a user-facing message, so they are
                // logged and rethrown unchanged; this catch must stay before the general one or
                // they would be wrapped twice.
                this.log.Error(ex, "Patient import failed");
                throw;
            }
            catch (Exception ex)
            {
                this.log.Error(ex, "Unexpected error during patient import");
                // Anything else, such as a settings or file system exception, is wrapped with a
                // generic message.
                throw new PatientImportException(GetErrorMessage("unexpected error, please contact support"), ex);
            }

            // Local function that captures patientName, e.g. giving "Importing "X" data failed:
            // form filler error."
            string GetErrorMessage(string details) => $"Importing \"{patientName}\" data failed: {details}.";
        }

        /// <summary>
        /// Resolving the folder may change the settings object; when it reports a change, the
        /// settings are saved so the change persists for later calls.
        /// </summary>
        private bool TryGetPreImportSaveFolder(MiscellaneousSettings settings, out string preImportSaveFolder)
        {
            var result = settings.TryGetPreImportSaveFolder(this.fileSystem, this.log, out preImportSaveFolder);

            if (settings.IsChanged)
            {
                this.settingsManager.SaveSettings(settings);
            }

            return result;
        }

        public void CleanUpOldFiles()
        {
            var settings = this.settingsManager.GetSettings<MiscellaneousSettings>();
            if (settings == null)
            {
                this.log.Warn("Could not get settings for cleaning old patient files.");
                return;
            }

            if (!settings.ShouldDeleteOldPatientFiles)
            {
                this.log.Info("Not cleaning old patient files.");
                return;
            }

            this.log.Info("Cleaning patient files older than {0} days in \"{1}\".", settings.DaysToKeepPatientFiles, settings.PreImportSaveFolder);

            try
            {
                List<string> filesToDelete = new List<string>();

                // A folder that cannot be enumerated yields nothing to delete and ends in the "No
                // old patient files found" message.
                if (this.fileSystem.TryEnumerateFiles(settings.PreImportSaveFolder, "*.pat", out var files))
                {
                    foreach (var file in files)
                    {
                        // The pattern is not anchored at the start, so the patient-name prefix is
                        // skipped and only the trailing timestamp and ".pat" must match; files
                        // without a parseable timestamp are kept.
                        var match = Regex.Match(file.Name, @"(?<time>\d\d\d\d-\d\d-\d\d__\d\d-\d\d-\d\d-(AM|PM))\.pat");
                        if (match.Success
                            && DateTime.TryParseExact(match.Groups["time"].Value, DateTimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out var fileDateCreated))
                        {
                            // Example: with 30 days to keep, a file stamped 31 days before now is
                            // deleted and one stamped 29 days ago is kept; both sides are local
                            // time, as the name was written.
                            if (fileDateCreated < DateTime.Now.AddDays(-settings.DaysToKeepPatientFiles))
                            {
                                filesToDelete.Add(file.FullName);
                            }
                        }
                    }
                }

                if (filesToDelete.Count > 0)
                {
                    this.log.Info("Deleting {0} old patient files.", filesToDelete.Count);

                    foreach (var file in filesToDelete)
                    {
                        this.log.Debug("Deleting \"{0}\"", file);

                        // A failed delete is ignored so the remaining files are still tried.
                        _ = this.fileSystem.TryDeleteFile(file);
                    }
                }
                else
                {
                    this.log.Info("No old patient files found.");
                }
            }
            catch (Exception ex)
            {
                // Cleanup failures are only logged and never thrown to the caller.
                this.log.Error(ex, "Cleaning old patient files failed.");
            }
        }

        private static string GetPatientFileName(string patientName)
        {
            // The invariant culture writes AM or PM, as the cleanup's pattern expects.
            string name = patientName + "-" + DateTime.Now.ToString(DateTimeFormat, CultureInfo.InvariantCulture) + ".pat";
            // Every character not allowed in file names becomes '_', e.g. a patient name "A/B"
            // gives a file starting "A_B-".
            return Path.GetInvalidFileNameChars().Aggregate(name, (current, invalidFileNameChar) => current.Replace(invalidFileNameChar, '_'));
        }
    }
}
