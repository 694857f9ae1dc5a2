/*
 * Tests saving and loading the program's settings. An aggregated manager routes each settings type
 * to one of two JSON files, a per-user one and a global one. The tests cover a save and reload
 * with passwords kept out of the plain text, defaults for keys an older file lacks, reloading
 * after an edit on disk, conversion of an XML file and the Automation editor page. Every test
 * instance gets its own temporary folder, which Dispose deletes.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using AlsaVia.Common;
using NLog;
using VelnoRa.Common;
using VelnoRa.Common.ExtractAndImport;
using VelnoRa.Common.IO;
using VelnoRa.Common.Licence;
using VelnoRa.Common.Settings;
using Xunit;

namespace AlsaVia.Tests
{
    public sealed class SettingsTests : IDisposable
    {
        /// <summary>
        /// A new GUID for each instance, and xUnit makes a new instance for every test, so no two
        /// tests share files; nothing under this folder exists until a save or a test writes it.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "alsavia-settings-" + Guid.NewGuid());
        private readonly string userFile;
        private readonly string globalFile;

        public SettingsTests()
        {
            // The user and global files sit in separate subfolders, so a test can check which file
            // a type was written to.
            userFile = Path.Combine(folder, "user", "settings.json");
            globalFile = Path.Combine(folder, "global", "settings.json");
        }

        public void Dispose()
        {
            // Guarded because some tests, such as the editor one, never create the folder, and
            // Directory.Delete would throw on a missing path.
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }

        /// <summary>
        /// Joined as Program.CreateSettingsManager joins them.
        /// </summary>
        private AggregatedSettingsManager CreateManager()
        {
            // Licence settings go to the user file, network and extract settings to the global
            // file; the tests read userFile and globalFile on that basis.
            var fileSystem = new FileSystem();
            var user = new JsonFileSettingsManager(userFile, fileSystem, LogManager.GetLogger("User"));
            var global = new JsonFileSettingsManager(globalFile, fileSystem, LogManager.GetLogger("Global"));
            var manager = new AggregatedSettingsManager();
            manager.AddSettingsType(typeof(LicenceSettings), user);
            manager.AddSettingsType(typeof(NetworkSettings), global);
            manager.AddSettingsType(typeof(ServerExtractAndImportSettings), global);
            return manager;
        }

        [Fact]
        public void EverySettingsTypeIsSavedAndReadBackWithThePasswordsEncrypted()
        {
            using (var manager = CreateManager())
            {
                var licence = manager.GetSettings<LicenceSettings>();
                licence.EMail = "desk@practice.example";
                licence.Password = "s3cret";
                licence.AuthToken = "token";
                var network = manager.GetSettings<NetworkSettings>();
                network.UseLegacyConnections = true;
                network.UseRelayConnections = false;
                var extract = manager.GetSettings<ServerExtractAndImportSettings>();
                extract.PracticeSoftware = PracticeSoftware.OpenDental;
                extract.OpenDentalPassword = "db-pass";
                extract.DaysToKeepPatientFiles = 7;
                // A single call saves all three, and each is written to whichever file its type is
                // routed to.
                manager.SaveSettings(licence, network, extract);
            }

            // The files are read only after the first manager has been disposed, so the second
            // manager below starts from nothing but what reached the disk.
            var userJson = File.ReadAllText(userFile);
            var globalJson = File.ReadAllText(globalFile);
            Assert.Contains("desk@practice.example", userJson);
            // The e-mail is plain text but the password must not appear, so a match on the e-mail
            // and no match on the passwords means only the passwords were encrypted.
            Assert.DoesNotContain("s3cret", userJson);
            Assert.DoesNotContain("db-pass", globalJson);

            // A fresh manager proves the values, including the decrypted passwords, come back from
            // the files and not from memory.
            using (var manager = CreateManager())
            {
                var licence = manager.GetSettings<LicenceSettings>();
                Assert.Equal("s3cret", licence.Password);
                Assert.Equal("token", licence.AuthToken);
                var network = manager.GetSettings<NetworkSettings>();
                Assert.True(network.UseLegacyConnections);
                Assert.False(network.UseRelayConnections);
                var extract = manager.GetSettings<ServerExtractAndImportSettings>();
                Assert.Equal(PracticeSoftware.OpenDental, extract.PracticeSoftware);
                Assert.Equal("db-pass", extract.OpenDentalPassword);
                Assert.Equal(7, extract.DaysToKeepPatientFiles);

                // Settings that differ only in a value of the patient files' cleanup are not equal.
                var kept = manager.GetSettings<ServerExtractAndImportSettings>();
                // This relies on GetSettings handing out a separate object on each call; if it
                // returned the same instance, extract would also become 8 and Equals would be
                // true.
                kept.DaysToKeepPatientFiles = 8;
                Assert.False(extract.Equals(kept));
            }
        }

        /// <summary>
        /// The Automation page as the settings window joins it: it shows a stored import timeout
        /// above the control's default range, and once closed its settings' later changes no
        /// longer reach it.
        /// </summary>
        [Fact]
        public void TheAutomationPageShowsALongTimeoutAndLetsGoOfItsSettingsWhenClosed()
        {
            // 600 lies above the default NumericUpDown Maximum of 100, and setting Value beyond
            // Maximum throws, so the editor has to widen the range before it shows the value.
            var settings = new ServerExtractAndImportSettings { ImportTimeoutSeconds = 600 };
            var editor = new ExtractAndImportSettingsEditor();
            // Creates the control and its children before the settings are bound, so the Find
            // below has controls to search.
            editor.CreateControl();
            editor.SetSettings(settings);
            // The true argument makes Find search all nested child controls by name.
            Assert.Equal(600, editor.Controls.Find("importTimeoutNumericUpDown", true).OfType<System.Windows.Forms.NumericUpDown>().Single().Value);

            editor.Dispose();
            // No assertion follows: the test passes as long as changing the settings after the
            // editor is disposed raises no exception.
            settings.ImportTimeoutSeconds = 900;
        }

        [Fact]
        public void AStoredFileWithoutTheNewerKeysLoadsWithTheirDefaults()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(globalFile));
            // The file holds only the older keys; DentrixUseDatabase, DaysToKeepPatientFiles and
            // OpenDentalPassword are missing from it.
            File.WriteAllText(globalFile, @"{ ""ServerExtractAndImportSettings"": {
                ""ExtractorPath"": ""C:\\AFF\\auto_form_filler.exe"", ""PracticeSoftware"": ""Dentrix"",
                ""LockMouseDuringImport"": true, ""ImportTimeoutSeconds"": 90, ""DentrixVersion"": 0,
                ""DentrixImportDocsViaClipboard"": false, ""DentrixIsScannerConnected"": false,
                ""DentrixSystemPath"": ""C:\\Dentrix"", ""EaglesoftVersion"": 0,
                ""EaglesoftDatabaseServer"": """", ""EaglesoftDatabasePort"": ""2638"", ""EaglesoftSystemPath"": """" } }");

            using (var manager = CreateManager())
            {
                var extract = manager.GetSettings<ServerExtractAndImportSettings>();
                // Keys that are present load as stored, and the enum is read from its name string.
                Assert.Equal(90, extract.ImportTimeoutSeconds);
                Assert.Equal(PracticeSoftware.Dentrix, extract.PracticeSoftware);
                // Missing keys take their defaults: false for the bool, 0 for the int, and an
                // empty string rather than null for the password.
                Assert.False(extract.DentrixUseDatabase);
                Assert.Equal(0, extract.DaysToKeepPatientFiles);
                Assert.Equal("", extract.OpenDentalPassword);
            }
        }

        [Fact]
        public void TheFileIsReloadedWhenItChangesOnDisk()
        {
            // The file is there before the program starts: under Mono the watcher can still report
            // the manager's own save after it, and that reload races with a write right behind it.
            Directory.CreateDirectory(Path.GetDirectoryName(globalFile));
            // Starts with UseLegacyConnections false, so a true value after the edit can only come
            // from a reload.
            File.WriteAllText(globalFile, @"{ ""NetworkSettings"": { ""UseLegacyConnections"": false, ""UseRelayConnections"": true } }");
            using (var manager = CreateManager())
            {
                // The event may be raised on another thread, so the test waits on an event object
                // instead of checking a flag once.
                var changed = new ManualResetEventSlim();
                manager.SettingsChanged += (sender, e) => changed.Set();

                // Written in place at the same length (the space keeps it): File.WriteAllText empties
                // the file first, and a reload that reads it then finds no settings and writes the
                // manager's own values back over the edit.
                var edited = Encoding.UTF8.GetBytes(File.ReadAllText(globalFile).Replace("\"UseLegacyConnections\": false", "\"UseLegacyConnections\": true "));
                using (var stream = new FileStream(globalFile, FileMode.Open, FileAccess.Write))
                    stream.Write(edited, 0, edited.Length);

                // Wait returns false after 20 seconds without a reload, which fails the test.
                Assert.True(changed.Wait(TimeSpan.FromSeconds(20)));
                Assert.True(manager.GetSettings<NetworkSettings>().UseLegacyConnections);
            }
        }

        [Fact]
        public void AnOldXmlSettingsFileIsConvertedToTheJsonLayout()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(userFile));
            var xmlFile = Path.Combine(folder, "settings.xml");
            // Categories are told apart by xsi:type; the one typed Empty carries no values and
            // must add nothing to the JSON.
            File.WriteAllText(xmlFile, @"<Settings xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"">
                <Category xsi:type=""NetworkSettings""><UseLegacyConnections>true</UseLegacyConnections><UseRelayConnections>false</UseRelayConnections></Category>
                <Category xsi:type=""Empty"" /></Settings>");

            // TryConvert reports success and writes the JSON layout to userFile.
            Assert.True(OldSettingsConverter.TryConvert(xmlFile, userFile, LogManager.GetLogger("Converter")));

            // Read back through a plain JsonFileSettingsManager, so the check covers the file's
            // layout alone, without the aggregated routing.
            using (var manager = new JsonFileSettingsManager(userFile, new FileSystem(), LogManager.GetLogger("User")))
            {
                var network = manager.GetSettings<NetworkSettings>();
                Assert.True(network.UseLegacyConnections);
                Assert.False(network.UseRelayConnections);
                // The XML had no licence category, so no LicenceSettings entry may exist.
                Assert.False(manager.TryGetSettings(typeof(LicenceSettings), out _));
            }
        }
    }
}
