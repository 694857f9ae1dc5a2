/*
 * Runs AutoFormFiller against a built form-filler executable. The executable keeps its state in a
 * JSON file that the AFF_DATA variable points at, inside a per-test temporary folder. The
 * constructor saves ExtractorPath into the settings before AutoFormFiller is built, so every run
 * starts that executable. The tests then read the JSON file to see which commands ran and what was
 * stored. One test checks a full import and export round; the other checks that failed, cancelled,
 * timed-out, missing and unlicensed runs each surface as their own exception type.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using Newtonsoft.Json.Linq;
using VelnoRa.Common.AFF;
using VelnoRa.Common.ExtractAndImport;
using VelnoRa.Common.IO;
using VelnoRa.Common.Settings;
using Xunit;

namespace AlsaVia.Tests
{
    /// <summary>
    /// AutoFormFiller as Program creates it, running the form filler stand-in.
    /// </summary>
    public sealed class FormFillerTests : IDisposable
    {
        /// <summary>
        /// Built from the repository root. The executable must already be built under Debug for
        /// net48 before these tests run.
        /// </summary>
        public static readonly string FormFillerPath = Path.Combine(StubServer.RepositoryRoot, "stubs", "FormFiller", "bin", "Debug", "net48", "auto_form_filler.exe");

        /// <summary>
        /// The Guid in the folder name keeps concurrent or leftover runs apart.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "alsavia-aff-" + Guid.NewGuid());
        private readonly JsonFileSettingsManager settingsManager;
        private readonly AutoFormFiller autoFormFiller;

        public FormFillerTests()
        {
            Directory.CreateDirectory(folder);
            // Set for the whole test process. The executable started by AutoFormFiller inherits it
            // and keeps its data in practice.json inside this folder.
            Environment.SetEnvironmentVariable("AFF_DATA", Path.Combine(folder, "practice.json"));
            settingsManager = new JsonFileSettingsManager(Path.Combine(folder, "settings.json"), new FileSystem(), LogManager.GetLogger("Settings"));
            // The path is written to the settings file. The missing.exe case later shows the
            // setting is read again on each run, not only at construction.
            var settings = settingsManager.GetSettings<ServerExtractAndImportSettings>();
            settings.ExtractorPath = FormFillerPath;
            settingsManager.SaveSettings(settings);
            autoFormFiller = new AutoFormFiller(settingsManager, new FileSystem(), LogManager.GetLogger("AutoFormFiller"));
        }

        public void Dispose()
        {
            settingsManager.Dispose();
            // A cancelled run's stand-in is killed, but may not have ended yet.
            for (var attempt = 1; ; attempt++)
            {
                try
                {
                    Directory.Delete(folder, true);
                    return;
                }
                catch (IOException) when (attempt < 50)
                {
                    Thread.Sleep(100);
                }
            }
        }

        private string PatientFile(string json)
        {
            // A Guid name keeps every patient file in the folder unique.
            var path = Path.Combine(folder, Guid.NewGuid() + ".pat");
            File.WriteAllText(path, json);
            return path;
        }

        [Fact]
        public async Task AnImportedPatientIsExportedWithItsHistoryAndReferrals()
        {
            // After two imports, the second patient is the open one, which ExportJsonAsync without
            // an ID returns. Asking for ID "42" returns the first patient.
            await autoFormFiller.ImportJsonAsync(PatientFile(@"{""patient_id"":""42"",""name"":""Ann Lee"",""medical_history"":{""allergies"":[""latex""]},""referrals"":[{""to"":""Dr. Who""}]}"), CancellationToken.None);
            await autoFormFiller.ImportJsonAsync(PatientFile(@"{""patient_id"":""7"",""name"":""Bo Chan""}"), CancellationToken.None);

            Assert.Equal("Bo Chan", (string)JObject.Parse(await autoFormFiller.ExportJsonAsync(CancellationToken.None))["name"]);
            Assert.Equal("Ann Lee", (string)JObject.Parse(await autoFormFiller.ExportJsonAsync("42", CancellationToken.None))["name"]);
            // The open patient was imported without medical_history, so the export is an empty
            // object. Trim removes any surrounding whitespace first.
            Assert.Equal("{}", (await autoFormFiller.ExportMedicalHistoryAsync(CancellationToken.None)).Trim());
            Assert.Contains("Dr. Who", await autoFormFiller.ExportReferralsAsync(CancellationToken.None));
            Assert.Empty(await autoFormFiller.GetDocTypesAsync(CancellationToken.None));
            await autoFormFiller.ImportHistoryAsync(CancellationToken.None);

            // Each run is appended to the runs list in practice.json. The command order therefore
            // shows which method maps to which command, and that no extra run happened.
            var practice = JObject.Parse(File.ReadAllText(Path.Combine(folder, "practice.json")));
            Assert.Equal(1, (int)practice["patients"]["7"]["history_imported"]);
            Assert.Equal(new[] { "write", "write", "read_return", "read_return", "read_medical_return", "read_referrals_return", "read_doc_types_return", "history" },
                practice["runs"].Select(r => (string)r["command"]));
        }

        [Fact]
        public async Task FailuresOfTheRunAreReported()
        {
            // Nothing has been imported yet, so no patient is open. The tool's message is carried
            // in the exception's Error property.
            var error = await Assert.ThrowsAsync<AutoFormFillerException>(() => autoFormFiller.ExportJsonAsync(CancellationToken.None));
            Assert.Contains("No patient is open.", error.Error);

            using (var cancellation = new CancellationTokenSource())
            {
                // A token that is already cancelled still yields the timeout exception, not
                // OperationCanceledException.
                cancellation.Cancel();
                await Assert.ThrowsAsync<AutoFormFillerTimeoutException>(() => autoFormFiller.ExportJsonAsync(cancellation.Token));
            }

            // A run that times out while the tool waits for the practice's data stops the tool:
            // it imports nothing once the data is free.
            var practiceLock = Path.Combine(folder, "practice.json.lock");
            // An empty lock file beside practice.json makes the tool wait. The 2-second token then
            // ends the run while it is waiting.
            File.WriteAllText(practiceLock, "");
            using (var cancellation = new CancellationTokenSource(TimeSpan.FromSeconds(2)))
                await Assert.ThrowsAsync<AutoFormFillerTimeoutException>(() => autoFormFiller.ImportJsonAsync(PatientFile(@"{""patient_id"":""9""}"), cancellation.Token));
            File.Delete(practiceLock);
            // The one-second pause gives a tool that was not stopped time to write once the lock
            // is gone. practice.json must still not exist afterwards.
            Thread.Sleep(1000);
            Assert.False(File.Exists(Path.Combine(folder, "practice.json")));

            var settings = settingsManager.GetSettings<ServerExtractAndImportSettings>();
            // Points the settings at a file that does not exist, so starting the run fails with
            // AutoFormFillerRunFailedException.
            settings.ExtractorPath = Path.Combine(folder, "missing.exe");
            settingsManager.SaveSettings(settings);
            await Assert.ThrowsAsync<AutoFormFillerRunFailedException>(() => autoFormFiller.ExportJsonAsync(CancellationToken.None));

            // Unlicensed, the import is refused before any write: practice.json is either absent
            // or records no write command.
            autoFormFiller.IsLicensed = false;
            await Assert.ThrowsAsync<AutoFormFillerNotLicensedException>(() => autoFormFiller.ImportJsonAsync(PatientFile("{}"), CancellationToken.None));
            Assert.False(File.Exists(Path.Combine(folder, "practice.json")) && File.ReadAllText(Path.Combine(folder, "practice.json")).Contains("write"));
        }
    }
}
