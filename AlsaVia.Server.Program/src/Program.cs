/*
 * Starts the desktop server application and manages its lifetime. It builds the settings, form
 * filler and registration services, then either imports one file named on the command line and
 * exits, or runs the main form as a single instance per Windows user. Once the form is shown, an
 * App object is created, the legacy RPC host is configured and the licence is checked; the licence
 * result decides whether a relay message channel is opened. Each settings change reruns the RPC
 * host configuration and the licence check. All state sits in static fields shared by these
 * handlers, so app and mainForm must exist before any of the later handlers run.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using VelnoRa.Common;
using VelnoRa.Common.Account;
using VelnoRa.Common.AFF;
using VelnoRa.Common.ExtractAndImport;
using VelnoRa.Common.IO;
using VelnoRa.Common.Licence;
using VelnoRa.Common.Settings;
using VelnoRa.Common.Tasks;
using VelnoRa.Relay.Client.Devices;
using VelnoRa.Relay.Client.Network;
using VelnoRa.Relay.Client.Network.Local;
using VelnoRa.Relay.Client.Network.Relay;
using VelnoRa.Relay.Client.Util;
using VelnoRa.Relay.Shared.Devices;
using AlsaVia.Common;
using AlsaVia.Common.Account;
using AlsaVia.Common.FileTransfer;
using AlsaVia.Common.GUI;
using AlsaVia.Common.Remote;
using AlsaVia.GUI;
using AlsaVia.RPC;
using AlsaVia.Server.ExtractAndImport;
using AlsaVia.Server.RPC;
using AlsaVia.Server.Relay;
using AlsaVia.Server.Settings;
using AlsaVia.Server.Settings.Misc;
using NLog;

namespace AlsaVia.Server.Program
{
    /// <summary>
    /// Holds the application's services in static fields that are filled in stages. Main sets the
    /// settings, form filler and register API, OnMainFormShown sets app, and the licence and
    /// settings handlers replace messageChannel and rpcHost as conditions change.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Number of consecutive failed licence checks after which the form filler is marked
        /// unlicensed. With the two-minute retry delay, the fifth failure comes about eight minutes
        /// after the first, plus the time the checks themselves take.
        /// </summary>
        private const int MaxLicenceCheckAttempts = 5;

        /// <summary>
        /// One file system instance, passed to the settings managers, form filler, transfer manager
        /// and hosts.
        /// </summary>
        private static readonly FileSystem FileSystem = new FileSystem();
        /// <summary>
        /// Static initialisers run in textual order, so this must stay above Mutex, which reads it.
        /// </summary>
        private static readonly string UserName = WindowsIdentity.GetCurrent().Name;
        private static readonly Mutex Mutex = new Mutex(true, "{E126824D-1243-4DE0-B9D4-FACA243D4BB3}-" + UserName.Replace('\\', ':'));

        private static readonly ILogger Logger = LogManager.GetLogger("Program");

        /// <summary>
        /// The same file name is used in the per-user and the machine-wide data directories;
        /// CreateSettingsManager decides which file each settings type is read from.
        /// </summary>
        private static readonly string UserSettingsFilePath = Path.Combine(ApplicationInfo.UserDataDirectory, "settings.json");
        private static readonly string GlobalSettingsFilePath = Path.Combine(ApplicationInfo.CommonDataDirectory, "settings.json");

        /// <summary>
        /// Wait between a failed licence check and its automatic retry.
        /// </summary>
        private static readonly TimeSpan LicenceCheckRetryDelay = TimeSpan.FromMinutes(2);

        /// <summary>
        /// Replaced on every relay refresh and cleared by CloseMessageChannelAsync; null whenever
        /// no relay connection is wanted.
        /// </summary>
        private static MessageChannel messageChannel;
        /// <summary>
        /// Non-null only while legacy RPC connections are enabled; ConfigureRpcHost relies on this
        /// null check so it starts or stops the host only once.
        /// </summary>
        private static RPCHost rpcHost;
        /// <summary>
        /// Created in OnMainFormShown. ConfigureRpcHost and the relay refresh both call it, so
        /// neither may run before the form is shown.
        /// </summary>
        private static App app;
        private static MainForm mainForm;
        private static AggregatedSettingsManager settingsManager;
        private static IAutoFormFiller autoFormFiller;
        private static IFileTransferManager fileTransferManager;
        private static IRegisterAPI registerAPI;
        /// <summary>
        /// Account values from the last licence check, used to skip a new check when a settings
        /// change leaves e-mail, password and token unchanged.
        /// </summary>
        private static LicenceSettings lastLicenceSettings;
        /// <summary>
        /// Count of consecutive failed checks, reset on success and whenever the account values
        /// change.
        /// </summary>
        private static int currentLicenceCheckAttempts;

        /// <summary>
        /// Sets both the relay port and the secure flag passed to the relay connection.
        /// </summary>
        private static readonly bool UseSecureRelayConnections = true;

        [STAThread]
        private static void Main(string[] args)
        {
            // These three handlers only log; they cover exceptions from the UI thread, from other
            // threads, and from tasks whose faults were never observed.
            Application.ThreadException += OnApplicationThreadException;
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
            System.Threading.Tasks.TaskScheduler.UnobservedTaskException += OnTaskSchedulerUnobservedTaskException;

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            Logger.Info("Application starting. Version {0} ({1}).", Application.ProductVersion, ApplicationInfo.ReleaseType);

            // instantiate services
            registerAPI = new RegisterAPI();

            // prepare app settings manager
            CreateSettingsManager();

            // create appropriate form filler instance
            autoFormFiller = new AutoFormFiller(settingsManager, FileSystem, LogManager.GetLogger("AutoFormFiller"));

            // no mutex check in case we're just opening a file, for example selected via double click in explorer
            string openFileName = args.Length == 1 ? args[0] : null;

            // Exactly one argument switches to file-open mode. Zero arguments, or two or more,
            // start the normal UI; the argument is not validated beyond the existence check below.
            if (openFileName != null)
            {
                Logger.Info("Application was launched to open patient file \"{0}\".", openFileName);

                // just open the file and stop
                if (File.Exists(openFileName))
                {
                    Logger.Info("Starting auto form filler.");

                    try
                    {
                        // Blocks on the import because no message loop runs in this mode. Wait
                        // wraps a failure in an AggregateException, which the catch below logs.
                        autoFormFiller.ImportJsonAsync(openFileName, CancellationToken.None).Wait();
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex, "Auto form filler failed");
                        MessageBox.Show("Failed to start form filler.", ApplicationInfo.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                else
                {
                    // A missing file is only logged; no message box is shown before the process
                    // returns.
                    Logger.Error("File \"{0}\" does not exist.", openFileName);
                }

                Logger.Info("Application closing.", openFileName);
                // Returns before the mutex check, so a file can be imported while the main
                // instance is running.
                return;
            }

            // A zero timeout makes this a non-blocking test. A process that created the mutex
            // already owns it and re-acquires it, while a second process for the same user gets
            // false at once.
            if (Mutex.WaitOne(TimeSpan.Zero, true))
            {
                fileTransferManager = new FileTransferManager(FileSystem);
                // The form receives the types listed by SettingsTypes, which match the types
                // routed in CreateSettingsManager.
                mainForm = new MainForm(
                    settingsManager,
                    SettingsTypes.ToList(),
                    fileTransferManager);
                // Shown carries out the rest of startup; FormClosed tears everything down and ends
                // the process.
                mainForm.Shown += OnMainFormShown;
                mainForm.FormClosed += OnMainFormClosed;
                Application.Run(mainForm);
            }
            else
            {
                // this app is already running
                Logger.Info("Application is already running.");
                // A second instance for the same user only shows this notice and returns without
                // creating a form.
                MessageBox.Show(ApplicationInfo.ProductName + " application is already running.", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Opens the global and user JSON settings files, removes or moves sections that belong
        /// elsewhere, and then builds the aggregated manager that routes each settings type to one
        /// of the two files. It must run before anything reads settingsManager.
        /// </summary>
        private static void CreateSettingsManager()
        {
            if (!File.Exists(GlobalSettingsFilePath))
                Logger.Warn("Global settings file '{0}' not found, creating new", GlobalSettingsFilePath);
            JsonFileSettingsManager globalSettingsManager = new JsonFileSettingsManager(
                GlobalSettingsFilePath,
                FileSystem,
                LogManager.GetLogger("GlobalSettingsManager"));

            // ServerDocumentsSettings is dropped from both files and saved at once, so it is
            // removed from disk even if nothing else changes.
            if (globalSettingsManager.HasSettings<ServerDocumentsSettings>())
            {
                globalSettingsManager.RemoveSettings<ServerDocumentsSettings>();
                globalSettingsManager.SaveSettings();
            }

            if (!File.Exists(UserSettingsFilePath))
                Logger.Warn("User settings file '{0}' not found, creating new", UserSettingsFilePath);
            JsonFileSettingsManager userSettingsManager = new JsonFileSettingsManager(
                UserSettingsFilePath,
                FileSystem,
                LogManager.GetLogger("UserSettingsManager"));

            // BEGIN 1.2 migration
            ServerExtractAndImportSettings extractSettings;
            // Copies the three patient-file fields into MiscellaneousSettings, removes the old
            // user section and saves. The global file's section of the same type is not touched,
            // because that type is read from the global file below.
            if (userSettingsManager.TryGetSettings<ServerExtractAndImportSettings>(out extractSettings))
            {
                Logger.Debug("Moving user {0} settings to {1}", nameof(ServerExtractAndImportSettings), nameof(MiscellaneousSettings));
                MiscellaneousSettings settings = userSettingsManager.GetSettings<MiscellaneousSettings>();
                settings.PreImportSaveFolder = extractSettings.PreImportSaveFolder;
                settings.ShouldDeleteOldPatientFiles = extractSettings.ShouldDeleteOldPatientFiles;
                settings.DaysToKeepPatientFiles = extractSettings.DaysToKeepPatientFiles;
                userSettingsManager.RemoveSettings<ServerExtractAndImportSettings>();
                userSettingsManager.SaveSettings(settings);
            }

            // Network settings are routed to the global file below, so a copy in the user file is
            // removed to leave a single source.
            if (userSettingsManager.HasSettings<NetworkSettings>())
            {
                userSettingsManager.RemoveSettings<NetworkSettings>();
                userSettingsManager.SaveSettings();
            }

            if (userSettingsManager.HasSettings<ServerDocumentsSettings>())
            {
                userSettingsManager.RemoveSettings<ServerDocumentsSettings>();
                userSettingsManager.SaveSettings();
            }

            // if account settings are not found in user setting then look in global settings
            LicenceSettings globalLicenceSettings;
            // Licence values are copied from the global file only when the user file has none, so
            // an existing per-user account is never overwritten.
            if (!userSettingsManager.HasSettings<LicenceSettings>() && globalSettingsManager.TryGetSettings(out globalLicenceSettings))
            {
                // copy licence settings to user settings(they are not shared)
                Logger.Warn("Copying {0} from global settings.", nameof(LicenceSettings), GlobalSettingsFilePath);
                userSettingsManager.SaveSettings(globalLicenceSettings);
            }

            settingsManager = new AggregatedSettingsManager();

            // Licence and miscellaneous settings are per Windows user; network and
            // extract-and-import settings come from the machine-wide file.
            settingsManager.AddSettingsType(typeof(LicenceSettings), userSettingsManager);
            settingsManager.AddSettingsType(typeof(MiscellaneousSettings), userSettingsManager);

            settingsManager.AddSettingsType(typeof(NetworkSettings), globalSettingsManager);
            settingsManager.AddSettingsType(typeof(ServerExtractAndImportSettings), globalSettingsManager);
        }

        /// <summary>
        /// Yields the same four types registered in CreateSettingsManager; a new settings type must
        /// be added in both places.
        /// </summary>
        private static IEnumerable<Type> SettingsTypes
        {
            get
            {
                yield return typeof(LicenceSettings);
                yield return typeof(MiscellaneousSettings);
                yield return typeof(NetworkSettings);
                yield return typeof(ServerExtractAndImportSettings);
            }
        }

        /// <summary>
        /// Rebuilds the relay connection from scratch. Any existing channel is closed first, so an
        /// unlicensed result, missing credentials or relay use turned off all leave the application
        /// with no channel.
        /// </summary>
        private static async Task RefreshRelayServerConnectionAsync(bool isLicensed)
        {
            await CloseMessageChannelAsync().ConfigureAwait(false);

            if (!isLicensed)
            {
                Logger.Warn("Relay server usage is not licensed.");
                return;
            }

            LicenceSettings account = settingsManager.GetSettings<LicenceSettings>();
            // The null-conditional handles a missing licence section; both e-mail and password
            // must be non-empty before a connection is attempted.
            if (String.IsNullOrEmpty(account?.EMail) || String.IsNullOrEmpty(account.Password))
            {
                Logger.Warn("Account settings are not available, connection to relay server cannot be established.");
                return;
            }

            // Relay use can be switched off in the global network settings.
            if (!settingsManager.GetSettings<NetworkSettings>().UseRelayConnections)
            {
                Logger.Info("Application configured to NOT use relay connections.");
                return;
            }

            if (UseSecureRelayConnections)
            {
                Logger.Info("Using secure connection to the relay server.");
            }
            else
            {
                Logger.Warn("Using non-secure connection to the relay server.");
            }

            // The address depends on the release type and the port on the secure flag, which gives
            // 9001 here since the secure flag is set.
            IRelayConnection relayConnection = new WebSocketPersistentConnection(
                GetRelayServerAddress(),
                GetRelayServerPort(),
                UseSecureRelayConnections,
                LogManager.GetLogger("Relay Connection"));
            // A new random device ID is created on every refresh, so each reconnect gets a
            // different local device ID.
            ILocalConnection localConnection = new LocalNetworkConnection(new DeviceID(Guid.NewGuid()), LogManager.GetLogger("Local Connection"));
            // The auth token and password come from the same licence settings read above.
            messageChannel = new MessageChannel(account.EMail, ApplicationInfo.InstanceName, "pc", "ipad", relayConnection, localConnection, LogManager.GetLogger("Message Channel"))
            {
                AuthToken = account.AuthToken,
                Password = account.Password
            };
            // File transfer limits are read from application config each time the channel is
            // rebuilt.
            Office office = new Office(messageChannel, GetFileTransferSettings(), FileSystem, LogManager.GetLogger("Office"));

            // The relay host is given to app before the channel opens. app must already exist,
            // which holds because licence checks start only after OnMainFormShown creates it.
            app.SetRelayHost(new RelayHost(office, FileSystem, LogManager.GetLogger("Relay Host")));

            // Awaited with a non-cancellable token; a failure here propagates to CheckLicenceAsync
            // and then to its caller.
            await messageChannel.OpenAsync(CancellationToken.None).ConfigureAwait(false);
        }

        /// <summary>
        /// Starts or stops the legacy RPC host to match current settings and can be called
        /// repeatedly: a running host is left alone when it should run, and an absent one when it
        /// should not.
        /// </summary>
        private static void ConfigureRpcHost()
        {
            NetworkSettings networkSettings = settingsManager.GetSettings<NetworkSettings>();
            ServerExtractAndImportSettings extractSettings = settingsManager.GetSettings<ServerExtractAndImportSettings>();

            // If dentrix enterprise is selected ignore legacy
            if (networkSettings.UseLegacyConnections && extractSettings.PracticeSoftware != PracticeSoftware.DentrixEnterprise)
            {
                Logger.Info("Application configured to use legacy RPC connections");

                if (rpcHost != null)
                    return;

                Logger.Info("Starting RPC host");
                // Created under a fixed name with 10000 as the second argument; the multicast
                // values below are applied before Start.
                rpcHost = new RPCHost("RemoteFormControl", 10000);
                rpcHost.FirewallDetected += OnRPCHostFirewallDetected;
                int count;
                // A missing or non-integer config value skips the setter and leaves the host's own
                // value in place.
                if (Int32.TryParse(ConfigurationManager.AppSettings["MulticastTrasmissionsCount"], out count))
                    rpcHost.SetMulticastTransmissionsCount(count);
                int delaySeconds;
                if (Int32.TryParse(ConfigurationManager.AppSettings["MulticastDelaySeconds"], out delaySeconds))
                    rpcHost.SetMulticastDelay(delaySeconds);

                // app is given the server host before the host is started.
                app.SetServerHost(new ServerDeviceHost(rpcHost, FileSystem, LogManager.GetLogger("Server Host")));

                rpcHost.Start();
            }
            else
            {
                if (!networkSettings.UseLegacyConnections)
                    Logger.Info("Application configured to NOT use legacy RPC connections.");
                else
                    Logger.Warn("Application configured to use legacy RPC connections, but practice software is DentrixEnterprise, therefore legacy connections will NOT be used.");

                if (rpcHost == null)
                    return;

                Logger.Info("Shutting down RPC host");

                // Teardown runs in reverse order: detach from app, unsubscribe, dispose, then
                // clear the field so a later call can start a new host.
                app.SetServerHost(null);
                rpcHost.FirewallDetected -= OnRPCHostFirewallDetected;
                rpcHost.Dispose();
                rpcHost = null;
            }
        }

        private static void OnRPCHostFirewallDetected(object sender, EventArgs eventArgs)
        {
            // The message box goes through the form's BeginInvokeIfRequired instead of being shown
            // directly, because the event may be raised off the UI thread.
            mainForm.BeginInvokeIfRequired(new MethodInvoker(() =>
                MessageBox.Show(ApplicationInfo.ProductName + " application is blocked by a firewall. Please add an exception and restart the application.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error)
                ));
        }

        /// <summary>
        /// An async void event handler. Each step has its own try/catch, so a failure in RPC
        /// configuration still lets the licence check run, and no exception escapes the handler.
        /// </summary>
        private static async void OnSettingsChanged(object sender, SettingsChangedEventArgs eventArgs)
        {
            try
            {
                ConfigureRpcHost();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Unexpected error happened while configuring RPC host after settings changed.");
            }

            try
            {
                await CheckLicenceSettingsAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Unexpected error happened while checking licence after settings change.");
            }
        }

        /// <summary>
        /// Completes startup once the form is visible; app is created here because the RPC host and
        /// the licence check both use it. The three steps are caught separately so one failure does
        /// not stop the others. Settings changes are only handled after the first licence check has
        /// finished.
        /// </summary>
        private static async void OnMainFormShown(object sender, EventArgs e)
        {
            // initialize app
            IPatientImporter patientImporter = new PatientImporter(
                settingsManager,
                autoFormFiller,
                FileSystem,
                LogManager.GetLogger("PatientImporter"));
            app = new App(mainForm, settingsManager, autoFormFiller, fileTransferManager, patientImporter, registerAPI, FileSystem);

            try
            {
                app.StartServiceHost();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Unexpected error happened while starting service host.");
            }
            try
            {
                ConfigureRpcHost();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Unexpected error happened while configuring RPC host on application start.");
            }
            try
            {
                await CheckLicenceSettingsAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Unexpected error happened while checking licence on application start.");
            }
            // listen for settings changes
            settingsManager.SettingsChanged += OnSettingsChanged;

            Logger.Info("Application started.");
        }

        /// <summary>
        /// Shuts down in order: relay channel, RPC host, then app. After a five-second pause it
        /// logs the threads still alive, and the finally block calls Environment.Exit so the
        /// process ends even if a thread keeps running or an error occurred.
        /// </summary>
        private static async void OnMainFormClosed(object sender, FormClosedEventArgs e)
        {
            try
            {
                Logger.Info("Application closing.");

                await CloseMessageChannelAsync().ConfigureAwait(false);

                rpcHost?.Dispose();
                app?.Dispose();

                Logger.Info("Application closed.");

                // wait to see what might be running in background
                await Task.Delay(5000).ConfigureAwait(false);

                // if process did not exit, print out running threads
                StringBuilder runningThreadsInformation = new StringBuilder("Application is still running... List of threads:").AppendLine();
                foreach (ProcessThread processThread in Process.GetCurrentProcess().Threads)
                {
                    // Each entry gives the thread id, state and wait reason, logged at debug
                    // level.
                    runningThreadsInformation.AppendLine($"  Thread {processThread.Id}, {processThread.ThreadState} {processThread.WaitReason}");
                }
                Logger.Debug(runningThreadsInformation.ToString());

                Application.Exit();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error on application closing.");
            }
            finally
            {
                Logger.Info("Killing application process.");
                // make sure application exits, even if there is some thread that is still running
                Environment.Exit(0);
            }
        }

        private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject is typed as object, not always an Exception, so it is logged through
            // string concatenation.
            Logger.Error("Unhandled Exception - " + e.ExceptionObject);
        }

        private static void OnApplicationThreadException(object sender, ThreadExceptionEventArgs e)
        {
            Logger.Error(e.Exception, "Application Thread Exception");
        }

        private static void OnTaskSchedulerUnobservedTaskException(object sender, System.Threading.Tasks.UnobservedTaskExceptionEventArgs e)
        {
            Logger.Error(e.Exception, "Unobserved Task Exception");
        }

        /// <summary>
        /// Avoids repeated checks: when e-mail, password and auth token all equal the last checked
        /// values, it returns a completed task. Otherwise it records the new values, resets the
        /// failure count and runs a full check. It returns the task directly instead of being
        /// async.
        /// </summary>
        private static Task CheckLicenceSettingsAsync()
        {
            Logger.Info("Checking licence settings.");

            LicenceSettings account = settingsManager.GetSettings<LicenceSettings>();

            // check if account settings are different from the most recently used account
            if (lastLicenceSettings != null &&
                lastLicenceSettings.EMail == account.EMail &&
                lastLicenceSettings.Password == account.Password &&
                lastLicenceSettings.AuthToken == account.AuthToken)
            {
                Logger.Info("Licence settings are not changed.");
                return TaskEx.Completed;
            }
            else
            {
                lastLicenceSettings = account;
                currentLicenceCheckAttempts = 0;
                return CheckLicenceAsync();
            }
        }

        /// <summary>
        /// Runs one licence check and sets the form filler's licensed flag. A completed check
        /// (CheckAsync returns true) sets the flag from the result. A failed check keeps the filler
        /// licensed and schedules a retry until MaxLicenceCheckAttempts failures, then marks it
        /// unlicensed.
        /// </summary>
        private static async Task CheckLicenceAsync()
        {
            Logger.Info("Checking licence.");

            AccountChecker accountChecker = new AccountChecker(settingsManager, registerAPI, LogManager.GetLogger("AccountChecker"));
            if (await accountChecker.CheckAsync().ConfigureAwait(false))
            {
                currentLicenceCheckAttempts = 0;
                Logger.Info("Successfully checked licence, user is {0}licensed", accountChecker.IsLicensed ? "" : "not ");

                autoFormFiller.IsLicensed = accountChecker.IsLicensed;
            }
            else
            {
                currentLicenceCheckAttempts++;
                // Example: after the second failure the count is 2 and the log shows 3 remaining
                // attempts.
                Logger.Info("Failed to check licence, remaining attempts: {0}", MaxLicenceCheckAttempts - currentLicenceCheckAttempts);

                if (currentLicenceCheckAttempts < MaxLicenceCheckAttempts)
                {
                    // Not awaited; after the delay the retry calls this method again, forming a
                    // chain that ends on success or at the fifth failure.
                    ScheduleLicenceCheck();

                    // While retries remain, the filler stays licensed, so a temporary failure to
                    // reach the check does not disable it.
                    autoFormFiller.IsLicensed = true;
                }
                else
                {
                    autoFormFiller.IsLicensed = false;
                }
            }

            // Runs after every check, successful or not, and passes the checker's IsLicensed even
            // after a failed check, so the channel follows that value.
            await RefreshRelayServerConnectionAsync(accountChecker.IsLicensed).ConfigureAwait(false);

            // check if user is not licensed and display error message and open settings UI
            if (!autoFormFiller.IsLicensed)
            {
                // Shown through the form's invoke helper because this code runs after
                // ConfigureAwait(false) and may not be on the UI thread; it then opens the
                // settings page named Account.
                mainForm.BeginInvokeIfRequired(new MethodInvoker(() =>
                {
                    MessageBox.Show(
                        $"There was a problem verifying the licence. Please check your account settings.",
                        Application.ProductName,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);

                    mainForm.ShowSettings("Account");
                }));
            }
        }

        /// <summary>
        /// A fire-and-forget retry: it waits LicenceCheckRetryDelay, then runs CheckLicenceAsync,
        /// and logs any exception as a warning because no caller awaits it.
        /// </summary>
        private static async void ScheduleLicenceCheck()
        {
            Logger.Info("Next licence check is scheduled to run at {0}", DateTime.Now + LicenceCheckRetryDelay);

            try
            {
                await Task.Delay(LicenceCheckRetryDelay).ConfigureAwait(false);
                await CheckLicenceAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "Scheduled licence check failed");
            }
        }

        /// <summary>
        /// Does nothing when no channel exists, so it can be called before every refresh and on
        /// close.
        /// </summary>
        private static async Task CloseMessageChannelAsync()
        {
            if (messageChannel == null)
                return;

            // The close is cancelled after 3000 ms. Closed or not, the channel is disposed and the
            // field cleared, so a later close or reconnect does not meet it again.
            using (CancellationTokenSource timeoutCancellationTokenSource = new CancellationTokenSource(3000))
            {
                // The method's own token source tells the two cases apart: if it has fired, the
                // cancellation was the 3000 ms limit; otherwise the cancellation came from
                // elsewhere.
                try
                {
                    await messageChannel.CloseAsync(timeoutCancellationTokenSource.Token).ConfigureAwait(false);
                }
                catch (OperationCanceledException ex)
                {
                    // handle cancellation request - either timeout or an unexpected cancellation
                    if (timeoutCancellationTokenSource.IsCancellationRequested)
                        Logger.Warn("Failed to close message channel within timeout.");
                    else
                        Logger.Error(ex, "Unexpected operation timed out.");
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Unexpected error during message channel closing.");
                }
                finally
                {
                    messageChannel.Dispose();
                    messageChannel = null;
                }
            }
        }

        /// <summary>
        /// Builds outgoing file transfer settings from application config keys, each with a
        /// fallback. An unlisted encoding becomes the first entry of Data.EncodingAlgorithms; a
        /// missing or unparsable value gives 512 KB chunks, a 30 s chunk timeout, 5 failures and no
        /// compression.
        /// </summary>
        private static OutgoingFileTransferSettings GetFileTransferSettings()
        {
            // data encoding
            string dataEncoding = ConfigurationManager.AppSettings["FileTransferDataEncoding"];
            if (!Data.EncodingAlgorithms.Contains(dataEncoding))
            {
                Logger.Warn("\"{0}\" data encoding is not supported, using \"{1}\" instead.", dataEncoding, Data.EncodingAlgorithms[0]);
                dataEncoding = Data.EncodingAlgorithms[0];
            }

            // chunk size
            int maxChunkSizeKilobytes;
            // Example: "256" parses to 256, but "256KB" fails to parse and gives 512. Zero or
            // negative numbers are passed on unchanged.
            maxChunkSizeKilobytes = Int32.TryParse(ConfigurationManager.AppSettings["FileTransferChunkSizeKilobytes"], out maxChunkSizeKilobytes)
                ? maxChunkSizeKilobytes
                : 512;

            // chunk timeout
            int chunkTimeoutSeconds;
            chunkTimeoutSeconds = Int32.TryParse(ConfigurationManager.AppSettings["FileTransferChunkTimeoutSeconds"], out chunkTimeoutSeconds)
                ? chunkTimeoutSeconds
                : 30;

            // max failures
            int maxFailures;
            maxFailures = Int32.TryParse(ConfigurationManager.AppSettings["FileTransferMaxFailures"], out maxFailures)
                ? maxFailures
                : 5;

            // use compression
            bool useCompression;
            // Compression is on only when the value parses as true, such as "True" or "true"; a
            // missing key or "yes" gives false.
            useCompression = Boolean.TryParse(ConfigurationManager.AppSettings["FileTransferUseCompression"], out useCompression) && useCompression;

            return new OutgoingFileTransferSettings(dataEncoding, maxChunkSizeKilobytes, chunkTimeoutSeconds, maxFailures, useCompression);
        }

        /// <summary>
        /// Each release type and its Py3 counterpart share one relay host. Any other release type
        /// throws ConfigurationErrorsException, which ends the relay refresh and reaches the
        /// licence check's caller, where it is logged.
        /// </summary>
        private static string GetRelayServerAddress()
        {
            switch (ApplicationInfo.ReleaseType)
            {
                case ReleaseType.Dev:
                case ReleaseType.DevPy3:
                    return "relay.dev.example";
                case ReleaseType.Staging:
                case ReleaseType.StagingPy3:
                    return "relay.staging.example";
                case ReleaseType.RTM:
                case ReleaseType.RTMPy3:
                    return "relay2.production.example";
                default:
                    throw new ConfigurationErrorsException($"Unknown release type {ApplicationInfo.ReleaseType}.");
            }
        }

        /// <summary>
        /// The port follows the secure flag: 9001 for secure connections, 9000 otherwise.
        /// </summary>
        private static int GetRelayServerPort()
        {
            if (UseSecureRelayConnections)
                return 9001;
            else
                return 9000;
        }
    }
}
