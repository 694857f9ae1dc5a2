/*
 * Exercises App end to end on a live WinForms message loop, with real JSON-backed settings, the
 * form filler, a RegisterAPI aimed at a local forms server process and a shown MainForm, all
 * rooted in a fresh temp folder. Tests act as a user would: they open the tray menu through
 * reflection, click its items, and answer file and device dialogs from timers. Pump then runs the
 * message loop until an effect appears, such as a line in the forms server's received.jsonl, a
 * file in the iPad folder, a key in practice.json or a finished transfer. Devices are joined only
 * where a test needs them, through ConnectIPad (relay and message channel) or ConnectRpcIPad (RPC
 * host). Dispose stops everything, roughly in reverse order of creation, and deletes the folder.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using AlsaVia.Common;
using AlsaVia.Common.FileTransfer;
using AlsaVia.Common.GUI;
using AlsaVia.GUI.FileTransfers;
using AlsaVia.RPC;
using AlsaVia.Server;
using AlsaVia.Server.API;
using AlsaVia.Server.ExtractAndImport;
using AlsaVia.Server.GUI;
using AlsaVia.Server.Launcher.API;
using AlsaVia.Server.Program;
using AlsaVia.Server.RPC;
using AlsaVia.Server.Relay;
using AlsaVia.Server.Settings.Misc;
using Newtonsoft.Json.Linq;
using NLog;
using VelnoRa.Common;
using VelnoRa.Common.Account;
using VelnoRa.Common.AFF;
using VelnoRa.Common.AppService;
using VelnoRa.Common.ExtractAndImport;
using VelnoRa.Common.IO;
using VelnoRa.Common.Licence;
using VelnoRa.Common.Settings;
using VelnoRa.Relay.Client.Devices;
using VelnoRa.Relay.Client.Network;
using VelnoRa.Relay.Client.Network.Local;
using VelnoRa.Relay.Client.Network.Relay;
using VelnoRa.Relay.Client.Util;
using VelnoRa.Relay.Shared.Devices;
using Xunit;

namespace AlsaVia.Tests
{
    /// <summary>
    /// App as Program.OnMainFormShown joins it: the real MainForm, settings, form filler, transfer
    /// manager, patient importer and RegisterAPI, with the forms server, form filler and (where a
    /// device is needed) relay and iPad stand-ins. Runs on the UI thread of the test, pumping it.
    /// </summary>
    public sealed class AppTests : IDisposable
    {
        /// <summary>
        /// Used both as the licence account and as the message channel's identity, so LogIn and
        /// ConnectIPad refer to the same account.
        /// </summary>
        private const string EMail = "desk@practice.example";

        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own folder and nothing
        /// written there (settings, practice.json, patients, iPad files) carries over.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "alsavia-app-" + Guid.NewGuid());
        /// <summary>
        /// Received reads received.jsonl from this server's DataFolder to see what the app
        /// uploaded, and RegisterAPI is pointed at its Port.
        /// </summary>
        private readonly StubServer formsServer = new StubServer("stubs/forms-server/forms_server.py", "--data {data}");
        /// <summary>
        /// Shared by the form filler, MainForm, PatientImporter and App, so a SaveSettings call
        /// made by a test is what the app's handlers see.
        /// </summary>
        private readonly AggregatedSettingsManager settingsManager = new AggregatedSettingsManager();
        private readonly AutoFormFiller autoFormFiller;
        private readonly FileTransferManager fileTransferManager = new FileTransferManager(new FileSystem());
        private readonly RegisterAPI registerAPI;
        private readonly MainForm mainForm;
        private readonly App app;
        /// <summary>
        /// Set only by ConnectIPad or ConnectRpcIPad; Dispose therefore uses null-conditional calls
        /// on these fields.
        /// </summary>
        private StubServer relay;
        private MessageChannel messageChannel;
        private RelayIPad.RelayIPad iPad;
        private RPCHost rpcHost;
        private IPadProgram rpcIPad;

        public AppTests()
        {
            Directory.CreateDirectory(folder);
            // The environment variable is process-wide and is set before the form filler exists;
            // Practice reads the same path, and a child process started by a test inherits it.
            Environment.SetEnvironmentVariable("AFF_DATA", Path.Combine(folder, "practice.json"));
            var user = new JsonFileSettingsManager(Path.Combine(folder, "user", "settings.json"), new FileSystem(), LogManager.GetLogger("User"));
            var global = new JsonFileSettingsManager(Path.Combine(folder, "global", "settings.json"), new FileSystem(), LogManager.GetLogger("Global"));
            // Licence and miscellaneous settings go to the user file and the other two types go to
            // the global file; the settings-window test reads both files back under this split.
            settingsManager.AddSettingsType(typeof(LicenceSettings), user);
            settingsManager.AddSettingsType(typeof(MiscellaneousSettings), user);
            settingsManager.AddSettingsType(typeof(NetworkSettings), global);
            settingsManager.AddSettingsType(typeof(ServerExtractAndImportSettings), global);
            // Both values are saved before App is built, so the app starts with the form filler's
            // path and with a save folder that the patient tests inspect.
            var extract = settingsManager.GetSettings<ServerExtractAndImportSettings>();
            extract.ExtractorPath = FormFillerTests.FormFillerPath;
            var misc = settingsManager.GetSettings<MiscellaneousSettings>();
            misc.PreImportSaveFolder = Path.Combine(folder, "patients");
            settingsManager.SaveSettings(extract, misc);

            registerAPI = new RegisterAPI("http://127.0.0.1:" + formsServer.Port, LogManager.GetLogger("RegisterAPI"));
            autoFormFiller = new AutoFormFiller(settingsManager, new FileSystem(), LogManager.GetLogger("AutoFormFiller"));
            // MainForm receives the same four types that are registered with the manager above.
            mainForm = new MainForm(settingsManager, new[] { typeof(LicenceSettings), typeof(MiscellaneousSettings), typeof(NetworkSettings), typeof(ServerExtractAndImportSettings) }, fileTransferManager);
            // The form is shown before UseUIContext so the context is bound to a live form, and
            // that happens before PatientImporter and App are created.
            mainForm.Show();
            UseUIContext();
            var patientImporter = new PatientImporter(settingsManager, autoFormFiller, new FileSystem(), LogManager.GetLogger("PatientImporter"));
            app = new App(mainForm, settingsManager, autoFormFiller, fileTransferManager, patientImporter, registerAPI, new FileSystem());
        }

        public void Dispose()
        {
            // Other open forms (settings windows, dialogs, balloons, transfer windows) are
            // disposed first. ToList takes a copy because disposing a form changes OpenForms while
            // it is being enumerated.
            foreach (var form in Application.OpenForms.Cast<Form>().Where(f => f != mainForm).ToList())
                form.Dispose();
            iPad?.Dispose();
            rpcIPad?.Dispose();
            rpcHost?.Dispose();
            // Waiting for the close is bounded at 3000 ms, so a close that never completes cannot
            // stop the rest of the teardown.
            messageChannel?.CloseAsync(CancellationToken.None).Wait(3000);
            // App and the form go after the devices and the channel that feed them, and the server
            // processes go after the clients that talk to them.
            app.Dispose();
            mainForm.Dispose();
            relay?.Dispose();
            formsServer.Dispose();
            // Recursive delete comes last, once nothing still writes into the folder.
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Runs the UI thread's messages until the condition holds, then a second more, so the
        /// App's handlers finish (the test framework waits for them before it goes on).
        /// </summary>
        private static void Pump(Func<bool> until, int seconds = 20)
        {
            // Polls every 20 ms; DoEvents runs queued messages and timer ticks, which
            // AnswerFileDialog and the message-box timer rely on. On timeout it simply returns,
            // and the caller's assertion then reports the failure.
            var deadline = DateTime.UtcNow.AddSeconds(seconds);
            while (!until() && DateTime.UtcNow < deadline)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            // The one-second settle always runs, even if the condition held at once. With the
            // default of 20 seconds a call can take up to 21 seconds.
            for (var settle = DateTime.UtcNow.AddSeconds(1); DateTime.UtcNow < settle; Thread.Sleep(20))
                Application.DoEvents();
        }

        private void ImportPatient(string json)
        {
            // The GUID file name keeps repeated imports within one test from overwriting each
            // other.
            var path = Path.Combine(folder, Guid.NewGuid() + ".pat");
            File.WriteAllText(path, json);
            // Task.Run starts the import with no synchronization context. If it were awaited on
            // the UI context while Wait blocks the UI thread, its continuations could never run
            // and the wait would deadlock.
            Task.Run(() => autoFormFiller.ImportJsonAsync(path, CancellationToken.None)).Wait();
        }

        /// <summary>
        /// The form filler's data, or null while it is missing or being written.
        /// </summary>
        private JObject Practice
        {
            get
            {
                try
                {
                    // The file is re-read on every access because the form filler rewrites it.
                    // Callers index the result with ?. since it is null while the file is absent
                    // or half written.
                    return JObject.Parse(File.ReadAllText(Path.Combine(folder, "practice.json")));
                }
                catch (Exception ex) when (ex is IOException || ex is Newtonsoft.Json.JsonReaderException)
                {
                    return null;
                }
            }
        }

        private void LogIn()
        {
            // The token comes from a real login against the forms server. Saving it through the
            // shared manager is how App learns of it, which changes the tray menu.
            var licence = settingsManager.GetSettings<LicenceSettings>();
            licence.EMail = EMail;
            licence.AuthToken = Task.Run(() => registerAPI.LoginAsync(EMail, "secret", "PC")).Result.Token;
            settingsManager.SaveSettings(licence);
        }

        private ToolStripItemCollection OpenTrayMenu(bool isAdvanced)
        {
            // Set again because the menu handlers can start async work that must continue on the
            // UI thread.
            UseUIContext();
            // The private trayMenu is read and OnTrayMenuOpening is invoked directly, so the items
            // are rebuilt from the current state on every call, just as when the tray icon is
            // opened.
            var menu = (ContextMenuStrip)typeof(MainForm).GetField("trayMenu", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(mainForm);
            typeof(MainForm).GetMethod("OnTrayMenuOpening", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(mainForm, new object[] { menu, new CancelEventArgs() });
            // For the advanced menu the normal items are cleared and the private TrayMenuOpening
            // event is raised with true. The list then holds only what the App's handler adds for
            // that menu, as the tray-menu test expects.
            if (isAdvanced)
            {
                menu.Items.Clear();
                var opening = (EventHandler<TrayMenuOpeningEventArgs>)typeof(MainForm).GetField("TrayMenuOpening", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(mainForm);
                opening(mainForm, new TrayMenuOpeningEventArgs(true));
            }
            return menu.Items;
        }

        /// <summary>
        /// The App's handlers started from here continue on the UI thread, as under
        /// Application.Run, and not under the test framework's context, which would wait for them.
        /// </summary>
        private void UseUIContext()
        {
            SynchronizationContext.SetSynchronizationContext(new ControlContext(mainForm));
        }


        private void Click(string text, bool isAdvanced = false)
        {
            // Single throws if no item, or more than one item, has this text, so a renamed or
            // duplicated menu entry fails the test at the click.
            OpenTrayMenu(isAdvanced).Cast<ToolStripItem>().Single(i => i.Text == text).PerformClick();
        }

        private string Received(Func<string, bool> until, int seconds = 20)
        {
            // The forms server appends what it receives to this file.
            var path = Path.Combine(formsServer.DataFolder, "received.jsonl");
            Pump(() => File.Exists(path) && until(File.ReadAllText(path)), seconds);
            // Returns an empty string when the file was never created, which is how
            // AnUploadTheServerRefusesSendsNothing detects that nothing was sent.
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }

        /// <summary>
        /// The relay joined as Program.RefreshRelayServerConnectionAsync joins it, and an iPad.
        /// </summary>
        private void ConnectIPad()
        {
            // The relay process starts first, because both the PC's WebSocket connection and the
            // iPad connect to its port.
            relay = new StubServer("stubs/relay-server/relay_server.py", "");
            var relayConnection = new WebSocketPersistentConnection("127.0.0.1", relay.Port, false, LogManager.GetLogger("Relay Connection"));
            var localConnection = new LocalNetworkConnection(new DeviceID(Guid.NewGuid()), LogManager.GetLogger("Local Connection")) { Addresses = new[] { IPAddress.Loopback } };
            // The channel's user is EMail, the same account LogIn uses, with this instance's name
            // on the PC side.
            messageChannel = new MessageChannel(EMail, ApplicationInfo.InstanceName, "pc", "ipad", relayConnection, localConnection, LogManager.GetLogger("Message Channel")) { Password = "secret" };
            var office = new Office(messageChannel, new OutgoingFileTransferSettings(Data.EncodingAlgorithms[0], 512, 30, 5, false), new FileSystem(), LogManager.GetLogger("Office"));
            // The relay host is given to App before the channel opens, so messages that arrive on
            // opening already have a handler.
            app.SetRelayHost(new RelayHost(office, new FileSystem(), LogManager.GetLogger("Relay Host")));
            // Opened off the UI thread, as Program opens it after an awaited licence check: the
            // listeners' loops must not belong to the test's synchronization context.
            Task.Run(() => messageChannel.OpenAsync(CancellationToken.None)).Wait();
            // The iPad writes what it receives into folder/ipad, which WaitForIPadFile polls; it
            // is given an empty address list.
            iPad = new RelayIPad.RelayIPad(new Uri("ws://127.0.0.1:" + relay.Port), EMail, "iPad 1", Path.Combine(folder, "ipad"), new IPAddress[0]);
            Task.Run(() => iPad.StartAsync()).Wait();
            // Returns only when the iPad has found the PC and the tray menu lists it by name,
            // because tests click that item or expect it in the device dialog.
            Pump(() => iPad.PC != null && OpenTrayMenu(false).Cast<ToolStripItem>().Any(i => i.Text == "iPad 1"));
        }

        /// <summary>
        /// The RPC host joined as Program.ConfigureRpcHost joins it, and the legacy iPad stand-in
        /// in its network namespace, which finds the PC by its announce.
        /// </summary>
        private void ConnectRpcIPad()
        {
            rpcHost = new RPCHost("RemoteFormControl", 10000);
            // The server host is attached to App before rpcHost.Start, so the host is in place
            // when the host starts.
            app.SetServerHost(new ServerDeviceHost(rpcHost, new FileSystem(), LogManager.GetLogger("Server Host")));
            rpcHost.Start();
            // This iPad uses the same folder/ipad as the relay iPad, so WaitForIPadFile serves
            // both paths.
            rpcIPad = new IPadProgram("iPad 2", Path.Combine(folder, "ipad"));
            // Waits until the announce has been seen and the device appears in the tray menu as
            // "iPad 2".
            Pump(() => OpenTrayMenu(false).Cast<ToolStripItem>().Any(i => i.Text == "iPad 2"));
        }

        private static System.Collections.Generic.IEnumerable<Control> AllControls(Control parent)
        {
            // Depth-first and pre-order: each control is yielded before its descendants, at every
            // nesting level.
            foreach (Control control in parent.Controls)
            {
                yield return control;
                foreach (var child in AllControls(control))
                    yield return child;
            }
        }

        /// <summary>
        /// Answers the next file dialog as a user does: types the file names into it and presses
        /// its Open or Save button (Mono's dialog, shown modally by the App's handler).
        /// </summary>
        private static void AnswerFileDialog(string fileNames)
        {
            // The timer polls every 200 ms. Because a modal dialog runs its own message loop, the
            // tick still fires while the App's handler is blocked in the dialog.
            var timer = new System.Windows.Forms.Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                var dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "DialogForm");
                if (dialog == null)
                    return;
                // The timer disposes itself on its first hit, so it answers exactly one dialog.
                timer.Dispose();
                // The name goes into the first editable combo box of exactly the ComboBox type.
                // Several names can be passed quoted and space-separated, as the load-forms test
                // does.
                AllControls(dialog).OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle != ComboBoxStyle.DropDownList).Text = fileNames;
                AllControls(dialog).OfType<Button>().First(b => b.Text == "Open" || b.Text == "Save").PerformClick();
            };
            timer.Start();
        }

        private static SelectDeviceDialog WaitForDialog()
        {
            SelectDeviceDialog dialog = null;
            // Waits until the dialog exists and its list, the dialog's first control, holds at
            // least one device. On timeout it returns null and Choose then throws.
            Pump(() => (dialog = Application.OpenForms.OfType<SelectDeviceDialog>().FirstOrDefault()) != null && ((ListView)dialog.Controls[0]).Items.Count > 0);
            return dialog;
        }

        private static void Choose(SelectDeviceDialog dialog)
        {
            var list = (ListView)dialog.Controls[0];
            // The first listed device is selected, then the dialog's private action button is
            // clicked as a user would confirm the choice.
            list.Items[0].Selected = true;
            ((Button)typeof(SelectDeviceDialog).GetField("actionButton", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog)).PerformClick();
        }

        private string WaitForIPadFile(string pattern)
        {
            string path = null;
            // Waits for the iPad folder to exist and hold a file matching the pattern; returns the
            // first such path, or null on timeout.
            Pump(() => Directory.Exists(Path.Combine(folder, "ipad")) && (path = Directory.GetFiles(Path.Combine(folder, "ipad"), pattern).FirstOrDefault()) != null);
            return path;
        }

        /// <summary>
        /// Program's start as OnMainFormShown runs it once the form is shown, with this test's
        /// settings, form filler and RegisterAPI in Program's fields. The forms server refuses the
        /// licence, so the program warns and opens the Account page, at start and again when the
        /// account changes.
        /// </summary>
        [Fact]
        public void TheLicenceIsCheckedAtStartAndAfterTheAccountChanges()
        {
            // A password and no token is stored, so the start path must log in itself; the forms
            // server refuses that login.
            var licence = settingsManager.GetSettings<LicenceSettings>();
            licence.EMail = EMail;
            licence.Password = "secret";
            settingsManager.SaveSettings(licence);
            const BindingFlags Static = BindingFlags.NonPublic | BindingFlags.Static;
            // Program's private static fields receive this test's objects, so OnMainFormShown
            // works with them instead of creating its own.
            typeof(Program).GetField("settingsManager", Static).SetValue(null, settingsManager);
            typeof(Program).GetField("autoFormFiller", Static).SetValue(null, autoFormFiller);
            typeof(Program).GetField("fileTransferManager", Static).SetValue(null, fileTransferManager);
            typeof(Program).GetField("registerAPI", Static).SetValue(null, registerAPI);
            typeof(Program).GetField("mainForm", Static).SetValue(null, mainForm);
            var warnings = 0;
            // Counts each warning message box and closes it, so the modal warnings never block the
            // run.
            var timer = new System.Windows.Forms.Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                var box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm");
                if (box == null)
                    return;
                warnings++;
                box.Close();
            };
            timer.Start();
            try
            {
                UseUIContext();
                typeof(Program).GetMethod("OnMainFormShown", Static).Invoke(null, new object[] { mainForm, EventArgs.Empty });

                // Waits for the first warning and the settings window to appear. The fixed three
                // seconds that follow prove a second warning does not arrive on its own.
                Pump(() => warnings == 1 && Application.OpenForms.OfType<SettingsForm>().Any(), 30);
                Pump(() => false, 3);
                Assert.Equal(1, warnings);
                Assert.False(autoFormFiller.IsLicensed);
                // The first TabControl in the settings window must have the Account page selected.
                Assert.Equal("Account", AllControls(Application.OpenForms.OfType<SettingsForm>().Single()).OfType<TabControl>().First().SelectedTab.Name);

                licence = settingsManager.GetSettings<LicenceSettings>();
                // Only the e-mail changes. Saving it is what triggers the second licence check and
                // the second warning.
                licence.EMail = "front@practice.example";
                settingsManager.SaveSettings(licence);

                Pump(() => warnings == 2, 30);
                Assert.Equal(2, warnings);
            }
            finally
            {
                // The timer stops first, then the App and RPC host that Program created are
                // disposed, since this class's Dispose does not know about them.
                timer.Dispose();
                ((IDisposable)typeof(Program).GetField("app", Static).GetValue(null))?.Dispose();
                ((IDisposable)typeof(Program).GetField("rpcHost", Static).GetValue(null))?.Dispose();
            }
        }

        [Fact]
        public void TheTrayMenuOffersTheWebPortalOnlyWithAToken()
        {
            // Empty strings are separators. With no token the menu shows "Login Failed" and no
            // web-portal items, and the advanced menu holds only that entry and log collection.
            var texts = OpenTrayMenu(false).Cast<ToolStripItem>().Select(i => i.Text).ToList();
            Assert.Equal(new[] { "Transfers...", "", "Login Failed", "Load Forms onto iPads...", "", "Prior Forms...", "", "Settings...", "Exit" }, texts);
            Assert.Equal(new[] { "Login Failed", "Collect logs..." }, OpenTrayMenu(true).Cast<ToolStripItem>().Select(i => i.Text));

            LogIn();

            // After LogIn the web-portal items appear in both the normal and the advanced menu.
            Assert.Contains("Sync Document Types", OpenTrayMenu(false).Cast<ToolStripItem>().Select(i => i.Text));
            Assert.Equal(new[] { "Send Current Patient to Web Portal", "Collect logs..." }, OpenTrayMenu(true).Cast<ToolStripItem>().Select(i => i.Text));
        }

        [Fact]
        public void TheFourWebPortalItemsUploadWhatTheFormFillerExports()
        {
            // A single patient carries both a medical history and referrals, so each upload has
            // something to send.
            ImportPatient(@"{""patient_id"":""42"",""name"":""Ann Lee"",""medical_history"":{""allergies"":[""latex""]},""referrals"":[{""to"":""Dr. Who""}]}");
            LogIn();

            // Each click waits for its own upload before the next starts, and received.jsonl
            // accumulates, so the final read holds all four kinds.
            Click("Send Medical History to web-portal");
            Received(r => r.Contains("medical_history"));
            Click("Send Referrals to web-portal");
            Received(r => r.Contains("referrals"));
            Click("Sync Document Types");
            Received(r => r.Contains("settings"));
            Click("Send Current Patient to Web Portal", true);

            var received = Received(r => r.Contains("medical_data"));
            Assert.Contains("\"kind\": \"medical_history\"", received);
            Assert.Contains("latex", received);
            Assert.Contains("\"kind\": \"referrals\"", received);
            Assert.Contains("\"kind\": \"settings\"", received);
            Assert.Contains("\"kind\": \"medical_data\"", received);
            Assert.Contains("Ann Lee", received);
        }

        [Fact]
        public void AnUploadTheServerRefusesSendsNothing()
        {
            ImportPatient(@"{""patient_id"":""42"",""medical_history"":{}}");
            var licence = settingsManager.GetSettings<LicenceSettings>();
            // With a token the server refuses, the upload must not reach the received log.
            licence.AuthToken = "stale";
            settingsManager.SaveSettings(licence);

            Click("Send Medical History to web-portal");

            // The condition is never true, so this waits three seconds plus the settle time, then
            // requires that the file was never written.
            Assert.Equal("", Received(r => false, 3));
        }

        [Fact]
        public void PriorFormsImportTheOpenPatientsHistory()
        {
            ImportPatient(@"{""patient_id"":""42""}");

            // The history import is recorded by the form filler as history_imported on the open
            // patient; Practice is read with ?. because the file may be mid-write.
            Click("Prior Forms...");

            Pump(() => Practice?["patients"]["42"]["history_imported"] != null);
            Assert.Equal(1, (int)Practice["patients"]["42"]["history_imported"]);
        }

        [Fact]
        public void SettingsEditedOnEachPageAreSavedByTheSettingsWindow()
        {
            mainForm.ShowSettings();
            Pump(() => Application.OpenForms.OfType<SettingsForm>().Any());
            var window = Application.OpenForms.OfType<SettingsForm>().Single();
            // Finds a control anywhere in the window by its designer name; Single fails if the
            // name is missing or repeated.
            T Field<T>(string name) where T : Control => AllControls(window).OfType<T>().Single(c => c.Name == name);

            Field<TextBox>("emailTextBox").Text = "front@practice.example";
            Field<CheckBox>("shouldDeleteOldPATFilesCheckBox").Checked = false;
            Field<CheckBox>("useRelayConnectionsCheckBox").Checked = false;
            // The checkbox is toggled rather than set, so the assertion checks a real change
            // whatever the default is.
            Field<CheckBox>("lockMouseCheckBox").Checked = !Field<CheckBox>("lockMouseCheckBox").Checked;
            var lockMouse = Field<CheckBox>("lockMouseCheckBox").Checked;
            AllControls(window).OfType<Button>().Single(b => b.Text == "Save").PerformClick();

            // New managers read the files from disk, which proves the window wrote them instead of
            // only changing cached objects.
            var user = new JsonFileSettingsManager(Path.Combine(folder, "user", "settings.json"), new FileSystem(), LogManager.GetLogger("User"));
            var global = new JsonFileSettingsManager(Path.Combine(folder, "global", "settings.json"), new FileSystem(), LogManager.GetLogger("Global"));
            Assert.Equal("front@practice.example", user.GetSettings<LicenceSettings>().EMail);
            Assert.False(user.GetSettings<MiscellaneousSettings>().ShouldDeleteOldPatientFiles);
            Assert.False(global.GetSettings<NetworkSettings>().UseRelayConnections);
            Assert.Equal(lockMouse, global.GetSettings<ServerExtractAndImportSettings>().LockMouseDuringImport);
            // A successful save also closes and disposes the window.
            Assert.True(window.IsDisposed);
        }

        /// <summary>
        /// Each practice software has its own generator of the form filler's configuration.
        /// </summary>
        [Theory]
        [InlineData(PracticeSoftware.Dentrix, "dentrix")]
        [InlineData(PracticeSoftware.DentrixEnterprise, "dentrix_enterprise")]
        [InlineData(PracticeSoftware.Eaglesoft, "eaglesoft")]
        [InlineData(PracticeSoftware.OpenDental, "open_dental")]
        [InlineData(PracticeSoftware.PracticeWeb, "practice_web")]
        [InlineData(PracticeSoftware.EasyDental, "easy_dental")]
        [InlineData(PracticeSoftware.Other, "other")]
        public void ConfigYmlIsWrittenWhenTheAutomationPageChanges(PracticeSoftware practiceSoftware, string dentalSystemName)
        {
            // The file is deleted first, so its presence afterwards shows the save wrote it.
            var configPath = Path.Combine(ApplicationInfo.CommonDataDirectory, "config.yml");
            File.Delete(configPath);
            var extract = settingsManager.GetSettings<ServerExtractAndImportSettings>();
            extract.PracticeSoftware = practiceSoftware;
            // The timeout is also changed, so the saved settings differ from the stored ones even
            // when the practice software already had this value.
            extract.ImportTimeoutSeconds++;

            settingsManager.SaveSettings(extract);

            // Line endings are normalized so the check holds whether the generator writes CRLF or
            // LF.
            Assert.Contains("dental_system_name: " + dentalSystemName + "\n", File.ReadAllText(configPath).Replace("\r\n", "\n"));
        }

        [Fact]
        public void LoadPatientOnDoubleClickSendsTheOpenPatientToTheChosenIPad()
        {
            ImportPatient(@"{""patient_id"":""42"",""name"":""Ann Lee""}");
            ConnectIPad();

            UseUIContext();
            ((EventHandler)typeof(MainForm).GetField("TrayIconDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(mainForm))(mainForm, EventArgs.Empty);
            Choose(WaitForDialog());

            // Any file that appears in the iPad folder is taken as the sent patient, and its name
            // field must match the imported one.
            var received = WaitForIPadFile("*");
            Assert.Equal("Ann Lee", (string)JObject.Parse(File.ReadAllText(received))["name"]);
        }

        [Fact]
        public void SendCurrentPatientToAnIPadFromTheTrayMenu()
        {
            ImportPatient(@"{""patient_id"":""42"",""name"":""Ann Lee""}");
            ConnectIPad();

            // The menu item named after the device sends the current patient straight to it, with
            // no device dialog.
            Click("iPad 1");

            Assert.Equal("Ann Lee", (string)JObject.Parse(File.ReadAllText(WaitForIPadFile("*"))).Property("name").Value);
        }

        [Fact]
        public void SendCurrentPatientToAnIPadOverTheLegacyRpc()
        {
            ImportPatient(@"{""patient_id"":""42"",""name"":""Ann Lee""}");
            ConnectRpcIPad();

            Click("iPad 2");

            // The legacy RPC path stores the patient as patient-*.json in the iPad folder.
            Assert.Equal("Ann Lee", (string)JObject.Parse(File.ReadAllText(WaitForIPadFile("patient-*.json")))["name"]);
        }

        [Fact]
        public void LoadPatientWithNoPatientOpenWarnsAndOffersNoDevice()
        {
            // No patient is imported, so the load has nothing to send.
            ConnectIPad();

            UseUIContext();
            ((EventHandler)typeof(MainForm).GetField("TrayIconDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(mainForm))(mainForm, EventArgs.Empty);

            // Mono shows the tray icon's balloon as a window of its own.
            Func<bool> warned = () => Application.OpenForms.Cast<Form>().Any(f => f.GetType().Name == "BalloonWindow" && f.Text == "Failed to load patient.");
            Pump(warned);
            Assert.True(warned());
            // The warning comes before any device choice, so no device dialog is ever opened.
            Assert.Empty(Application.OpenForms.OfType<SelectDeviceDialog>());
        }

        [Fact]
        public void LoadFormsSendsTheChosenPdfsToTheChosenIPad()
        {
            ConnectIPad();
            // The two files differ in length, so the byte comparison below tells them apart.
            File.WriteAllBytes(Path.Combine(folder, "intake.pdf"), new byte[] { 37, 80, 68, 70 });
            File.WriteAllBytes(Path.Combine(folder, "consent.pdf"), new byte[] { 37, 80, 68, 70, 49 });

            Click("Load Forms onto iPads...");
            // Armed after the click: the timer keeps polling until the App's file dialog opens.
            AnswerFileDialog($"\"{Path.Combine(folder, "intake.pdf")}\" \"{Path.Combine(folder, "consent.pdf")}\"");
            Choose(WaitForDialog());

            // Both transfers must be listed as Finished and of type Document, and exactly one
            // transfers window must be open.
            Pump(() => fileTransferManager.Transfers.Count == 2 && fileTransferManager.Transfers.All(t => t.State == FileTransferState.Finished));
            Assert.All(fileTransferManager.Transfers, t => Assert.Equal(FileType.Document, t.FileType));
            Assert.Equal(new byte[] { 37, 80, 68, 70, 49 }, File.ReadAllBytes(Path.Combine(folder, "ipad", "consent.pdf")));
            Assert.True(File.Exists(Path.Combine(folder, "ipad", "intake.pdf")));
            Assert.Single(Application.OpenForms.OfType<FileTransfersForm>());
        }

        [Fact]
        public void CollectLogsArchivesTheProgramsLogs()
        {
            // A log file is placed in the program's user log folder; the archive must hold it
            // under AlsaVia/AlsaVia.log.
            var logs = Path.Combine(ApplicationInfo.UserDataDirectory, "logs");
            Directory.CreateDirectory(logs);
            File.WriteAllText(Path.Combine(logs, "AlsaVia.log"), "Application started.");
            var archive = Path.Combine(folder, "logs.zip");

            // Armed before the click here, so the timer is already polling when the save dialog
            // opens.
            AnswerFileDialog(archive);
            Click("Collect logs...", true);

            // Waits for a non-empty archive before opening it with ZipFile.
            Pump(() => File.Exists(archive) && new FileInfo(archive).Length > 0);
            using (var zip = ZipFile.OpenRead(archive))
            using (var reader = new StreamReader(zip.GetEntry("AlsaVia/AlsaVia.log").Open()))
                Assert.Equal("Application started.", reader.ReadToEnd());
        }

        [Fact]
        public void ExitClosesTheProgram()
        {
            var closed = false;
            // Exit counts as done once the main form raises FormClosed.
            mainForm.FormClosed += (s, e) => closed = true;

            Click("Exit");

            Pump(() => closed);
            Assert.True(closed);
        }

        /// <summary>
        /// Started with a patient file as its only argument, the program imports it through the
        /// form filler beside it and exits without a window.
        /// </summary>
        [Fact]
        public void TheProgramGivenAPatientFileImportsItAndExits()
        {
            // The form filler's files are copied into AutoFormFiller beside the built executable,
            // where the program looks for them.
            var formFiller = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AutoFormFiller");
            Directory.CreateDirectory(formFiller);
            foreach (var file in Directory.GetFiles(Path.GetDirectoryName(FormFillerTests.FormFillerPath)))
                File.Copy(file, Path.Combine(formFiller, Path.GetFileName(file)), true);
            var patient = Path.Combine(folder, "Ann Lee.pat");
            File.WriteAllText(patient, @"{""patient_id"":""42"",""name"":""Ann Lee""}");
            // The built executable runs under mono with the patient file as its only argument; the
            // child inherits AFF_DATA, so it writes the practice.json that Practice reads.
            var start = new ProcessStartInfo("mono", $"\"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AlsaVia.exe")}\" \"{patient}\"") { UseShellExecute = false };
            // MONO_IOMAP=all makes Mono resolve file paths case-insensitively.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";

            using (var program = Process.Start(start))
            {
                // The test allows 60 seconds and requires a clean exit code before checking the
                // imported data.
                Assert.True(program.WaitForExit(60000));
                Assert.Equal(0, program.ExitCode);
            }
            Assert.Equal("Ann Lee", (string)Practice["patients"]["42"]["name"]);
        }

        [Fact]
        public void ADocumentFromAnIPadIsDeletedOnceReceived()
        {
            ConnectIPad();
            var document = Path.Combine(folder, "consent.pdf");
            File.WriteAllBytes(document, new byte[] { 1, 2, 3 });
            string receivedPath = null;
            // App's private relayHost is read so the test can observe where the received document
            // was stored.
            var relayHost = (RelayHost)typeof(App).GetField("relayHost", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(app);
            relayHost.DocumentReceived += (s, e) => receivedPath = e.FilePath;

            Task.Run(() => iPad.SendToPCAsync(document, "document")).Wait();

            // Waits until the document has arrived and its stored copy is already gone.
            Pump(() => receivedPath != null && !File.Exists(receivedPath));
            Assert.NotNull(receivedPath);
            Assert.False(File.Exists(receivedPath));
        }

        [Fact]
        public void APdfPrintedIntoTheOutputFolderIsSentToTheChosenIPad()
        {
            ConnectIPad();
            // Writing a PDF into the printer output folder opens a device dialog titled "Print"
            // plus the file name without its extension.
            var output = Path.Combine(ApplicationInfo.PrinterDataDirectory, "Output");

            File.WriteAllBytes(Path.Combine(output, "consent.pdf"), new byte[] { 37, 80, 68, 70 });
            var dialog = WaitForDialog();
            Assert.Equal("Print consent", dialog.Text);
            Choose(dialog);

            Assert.Equal(new byte[] { 37, 80, 68, 70 }, File.ReadAllBytes(WaitForIPadFile("consent.pdf")));
            // The print is recorded as one finished transfer of type Print.
            Pump(() => fileTransferManager.Transfers.Count == 1 && fileTransferManager.Transfers[0].State == FileTransferState.Finished);
            Assert.Equal(FileType.Print, fileTransferManager.Transfers.Single().FileType);
        }

        [Fact]
        public void APdfWithNoDeviceChosenIsDeleted()
        {
            ConnectIPad();
            var pdf = Path.Combine(ApplicationInfo.PrinterDataDirectory, "Output", "consent.pdf");

            File.WriteAllBytes(pdf, new byte[] { 37, 80, 68, 70 });
            // Closing the device dialog without a choice must remove the printed file and start no
            // transfer.
            WaitForDialog().Close();

            Pump(() => !File.Exists(pdf));
            Assert.False(File.Exists(pdf));
            Assert.Empty(fileTransferManager.Transfers);
        }

        [Fact]
        public void PatientDataFromAnIPadIsImportedByTheFormFillerAndOldFilesAreCleaned()
        {
            ConnectIPad();
            var patient = Path.Combine(folder, "Bo Chan.json");
            File.WriteAllText(patient, @"{""patient_id"":""7"",""name"":""Bo Chan""}");
            Directory.CreateDirectory(Path.Combine(folder, "patients"));
            // The file name carries a date 20 days back in PatientImporter's format, so it counts
            // as an old file to clean.
            var old = Path.Combine(folder, "patients", "Ann Lee-" + DateTime.Now.AddDays(-20).ToString(PatientImporter.DateTimeFormat) + ".pat");
            File.WriteAllText(old, "{}");

            Task.Run(() => iPad.SendToPCAsync(patient, "patient")).Wait();

            // Waits until the form filler has the new patient and the old file is gone; afterwards
            // the save folder holds exactly one file, and it is not a .json.
            Pump(() => Practice?["patients"]?["7"] != null && !File.Exists(old));
            Assert.Equal("Bo Chan", (string)Practice["patients"]["7"]["name"]);
            Assert.Empty(Directory.GetFiles(Path.Combine(folder, "patients"), "*.json"));
            Assert.Single(Directory.GetFiles(Path.Combine(folder, "patients")));
        }

        [Fact]
        public void PatientDataTheFormFillerCannotImportIsKeptInTheSaveFolder()
        {
            ConnectIPad();
            // With the form filler unlicensed the import fails, so the received data must stay in
            // the save folder and practice.json is never created.
            autoFormFiller.IsLicensed = false;
            var patient = Path.Combine(folder, "Bo Chan.json");
            File.WriteAllText(patient, @"{""patient_id"":""7""}");

            Task.Run(() => iPad.SendToPCAsync(patient, "patient")).Wait();

            Pump(() => Directory.Exists(Path.Combine(folder, "patients")) && Directory.GetFiles(Path.Combine(folder, "patients")).Length == 1);
            Assert.Single(Directory.GetFiles(Path.Combine(folder, "patients")));
            Assert.False(File.Exists(Path.Combine(folder, "practice.json")));
        }

        [Fact]
        public void TheLocalServiceStartsTheLauncherFromACopyAndClosesTheProgram()
        {
            // The launcher is started through the service; the finder then polls until the
            // launcher's own service is found for the current user.
            var service = new AlsaViaAppService(mainForm, LogManager.GetLogger("AlsaViaAppService"));
            var closed = false;
            mainForm.FormClosed += (s, e) => closed = true;

            service.StartLauncher();
            var finder = new VelnoRaAppServiceFinder(LogManager.GetLogger("Finder"));
            VelnoRaAppServiceConsumer<IDrariNexAppService> launcher = null;
            StubServer.WaitFor(() => (launcher = finder.FindForCurrentUser<IDrariNexAppService>("DrariNex")) != null);
            // using disposes the consumer after it tells the launcher to close.
            using (launcher)
                launcher.Operations.Close();
            // Closing the service must close the main form; the launcher's .exe.config must exist
            // in the copy under the user data folder.
            service.Ping();
            service.Close();

            Assert.True(File.Exists(Path.Combine(ApplicationInfo.UserDataDirectory, "DrariNex", "DrariNex.exe.config")));
            Pump(() => closed);
            Assert.True(closed);
        }
    }
}
