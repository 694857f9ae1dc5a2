/*
 * Ties the server's tray application together by connecting several event sources to the
 * file-transfer manager, the patient importer, the form filler and the web-portal API. The event
 * sources are tray-menu and tray-icon events from the app UI, remote-device host events, settings
 * changes and a watcher on printed PDFs. Incoming transfers from either remote host go to the
 * transfer manager, and received patient data goes to the importer. Printed files and exported
 * patient JSON are offered to a device picked in a select-device dialog, whose list merges
 * relay-host devices with server-host devices and drops server entries whose ID is already
 * present. Hosts are attached after construction through their setters, and Dispose detaches them,
 * stops the watcher and clears PDFs from the printer folder.
 */
using AlsaVia.Common;
using AlsaVia.Common.FileTransfer;
using AlsaVia.Common.GUI;
using AlsaVia.Common.Remote;
using AlsaVia.Server.API;
using AlsaVia.Server.ExtractAndImport;
using AlsaVia.Server.GUI;
using AlsaVia.Server.Logging;
using AlsaVia.Server.Properties;
using VelnoRa.Common;
using VelnoRa.Common.AFF;
using VelnoRa.Common.Account;
using VelnoRa.Common.AppService;
using VelnoRa.Common.ExtractAndImport;
using VelnoRa.Common.IO;
using VelnoRa.Common.Licence;
using VelnoRa.Common.Settings;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Application = System.Windows.Forms.Application;

namespace AlsaVia.Server
{
    public sealed partial class App : IDisposable
    {
        #region Fields

        /// <summary>
        /// A single logger named "App" is shared by all instances, and the trace output of device
        /// lists is guarded by its IsTraceEnabled check.
        /// </summary>
        private static readonly NLog.ILogger Log = NLog.LogManager.GetLogger("App");
        /// <summary>
        /// Cancellation deadline for form-filler calls: both the export helper and the
        /// document-type sync create a token source that cancels after 30 seconds.
        /// </summary>
        private static readonly TimeSpan AutoFormFillerTimeout = TimeSpan.FromSeconds(30);
        /// <summary>
        /// Shared empty array returned when a host is unset or its GetDevices yields null, so the
        /// device lookups never hand null to callers.
        /// </summary>
        private static readonly IRemoteDevice[] NoRemoteDevices = new IRemoteDevice[0];

        private readonly IAppUI appUI;
        private readonly ISettingsManager settingsManager;
        private readonly IAutoFormFiller autoFormFiller;
        private readonly IPatientImporter patientImporter;
        private readonly IFileTransferManager fileTransferManager;
        private readonly IRegisterAPI registerAPI;
        private readonly IFileSystem fileSystem;
        /// <summary>
        /// Watches the printer output folder for new PDFs. StartPrinterMonitor configures and
        /// enables it, and Dispose disposes it.
        /// </summary>
        private readonly FileSystemWatcher fileSystemWatcher;
        /// <summary>
        /// Builds the zip archive of log files offered by the advanced tray menu, working through
        /// the same injected file system.
        /// </summary>
        private readonly LogCollector logCollector;

        /// <summary>
        /// Set by StartPrinterMonitor during construction; Dispose clears PDFs from this folder
        /// again.
        /// </summary>
        private string printerOutputFolder;
        /// <summary>
        /// Non-null only while a load-patient dialog is open. A second tray double-click activates
        /// that dialog instead of exporting again, and its Closed handler resets the field.
        /// </summary>
        private SelectDeviceDialog loadPatientDialog;
        /// <summary>
        /// Last seen extract-and-import settings, compared by OnSettingsChanged so that config.yml
        /// is only rewritten when they differ.
        /// </summary>
        private ServerExtractAndImportSettings currentGlobalSettings;

        /// <summary>
        /// Either host may be null. Each is swapped through its setter so that event subscriptions
        /// always follow the current instance.
        /// </summary>
        private IRemoteDeviceHost relayHost;
        private IRemoteDeviceHost serverHost;
        /// <summary>
        /// Assigned on a background thread by StartServiceHost, so it can still be null when
        /// Dispose runs; hence the null-conditional dispose.
        /// </summary>
        private VelnoRaAppServiceHost serviceHost;

        #endregion

        #region Constructors

        /// <summary>
        /// Rejects any null dependency with ArgumentNullException, then hooks the tray events,
        /// starts watching the printer folder and takes a settings snapshot. Because the printer
        /// monitor starts here, the output folder is created and emptied of PDFs as soon as the
        /// object exists.
        /// </summary>
        public App(
            IAppUI appUI,
            ISettingsManager settingsManager,
            IAutoFormFiller autoFormFiller,
            IFileTransferManager fileTransferManager,
            IPatientImporter patientImporter,
            IRegisterAPI registerAPI,
            IFileSystem fileSystem)
        {
            this.appUI = appUI ?? throw new ArgumentNullException(nameof(appUI));
            this.settingsManager = settingsManager ?? throw new ArgumentNullException(nameof(settingsManager));
            this.autoFormFiller = autoFormFiller ?? throw new ArgumentNullException(nameof(autoFormFiller));
            this.fileTransferManager = fileTransferManager ?? throw new ArgumentNullException(nameof(fileTransferManager));
            this.patientImporter = patientImporter ?? throw new ArgumentNullException(nameof(patientImporter));
            this.registerAPI = registerAPI ?? throw new ArgumentNullException(nameof(registerAPI));
            this.fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            this.fileSystemWatcher = new FileSystemWatcher();
            this.logCollector = new LogCollector(fileSystem);

            // tray menu
            this.appUI.TrayMenuOpening += this.OnTrayMenuOpening;
            this.appUI.TrayIconDoubleClick += this.OnTrayIconDoubleClick;

            // Must run after fileSystemWatcher is created above, since it configures that watcher
            // and attaches the Created handler.
            this.StartPrinterMonitor();

            // settings
            this.currentGlobalSettings = settingsManager.GetSettings<ServerExtractAndImportSettings>();
            // The settings read just above are the baseline the first change event is compared
            // against; after that, OnSettingsChanged keeps the field current.
            settingsManager.SettingsChanged += this.OnSettingsChanged;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Guards Dispose so that a second call returns early instead of detaching handlers and
        /// cleaning the folder twice.
        /// </summary>
        private bool IsDisposed { get; set; }

        #endregion

        #region Public methods

        /// <summary>
        /// Replaces the relay host. The old host loses this object's handlers before the new one
        /// gains them, so a host is never subscribed twice. Passing null only detaches, which
        /// Dispose relies on.
        /// </summary>
        public void SetRelayHost(IRemoteDeviceHost value)
        {
            if (this.relayHost != null)
                this.UnsubscribeToRemoteDeviceHost(this.relayHost);

            this.relayHost = value;

            if (this.relayHost != null)
                this.SubscribeToRemoteDeviceHost(this.relayHost);
        }

        /// <summary>
        /// Same swap as SetRelayHost, for the server host. Its devices appear in device lists only
        /// when no relay device has the same ID.
        /// </summary>
        public void SetServerHost(IRemoteDeviceHost value)
        {
            if (this.serverHost != null)
                this.UnsubscribeToRemoteDeviceHost(this.serverHost);

            this.serverHost = value;

            if (this.serverHost != null)
                this.SubscribeToRemoteDeviceHost(this.serverHost);
        }

        /// <summary>
        /// Returns at once, because the app service is created and started on a separate thread.
        /// Callers therefore cannot rely on serviceHost being set when this method returns.
        /// IsBackground keeps that thread from holding the process open.
        /// </summary>
        public void StartServiceHost()
        {
            var thread = new Thread(InitAppService)
            {
                IsBackground = true
            };
            thread.Start();

            // ReSharper disable once ImplicitlyCapturedClosure
            void InitAppService()
            {
                // The service receives the app UI and its own named logger.
                var appService = new AlsaViaAppService(this.appUI, NLog.LogManager.GetLogger("AlsaViaAppService"));
                this.serviceHost = VelnoRaAppServiceHost.Create<IAlsaViaAppService>(appService, true, null);
                this.serviceHost.Start();
            }
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Idempotent teardown. It marks the object disposed and stops the service host if one was
        /// created. It then detaches every subscription made in the constructor and setters, stops
        /// the watcher, and tries to remove leftover PDFs, logging a warning if that fails.
        /// </summary>
        public void Dispose()
        {
            if (this.IsDisposed)
                return;

            this.IsDisposed = true;
            this.serviceHost?.Dispose();
            this.appUI.TrayMenuOpening -= this.OnTrayMenuOpening;
            this.appUI.TrayIconDoubleClick -= this.OnTrayIconDoubleClick;
            this.settingsManager.SettingsChanged -= this.OnSettingsChanged;
            // Passing null reuses the setter logic to unsubscribe from the current host.
            this.SetRelayHost(null);
            this.SetServerHost(null);
            // The watcher is disposed before the folder is cleaned, so no further Created events
            // are handled once teardown reaches this point.
            this.fileSystemWatcher.Dispose();
            if (!this.fileSystem.TryDeleteAllFiles(this.printerOutputFolder, "*.pdf"))
                Log.Warn("Failed to clean printer folder on dispose.");
        }

        #endregion

        #region Methods

        /// <summary>
        /// Attaches the three host handlers. UnsubscribeToRemoteDeviceHost detaches the same three
        /// in reverse order, and both must stay in step when a handler is added.
        /// </summary>
        private void SubscribeToRemoteDeviceHost(IRemoteDeviceHost remoteDeviceHost)
        {
            remoteDeviceHost.TransferRequest += this.OnRemoteDeviceHostTransferRequest;
            remoteDeviceHost.DocumentReceived += this.OnRemoteDeviceHostDocumentReceived;
            remoteDeviceHost.PatientDataReceived += this.OnRemoteDeviceHostPatientDataReceived;
        }

        private void UnsubscribeToRemoteDeviceHost(IRemoteDeviceHost remoteDeviceHost)
        {
            remoteDeviceHost.PatientDataReceived -= this.OnRemoteDeviceHostPatientDataReceived;
            remoteDeviceHost.DocumentReceived -= this.OnRemoteDeviceHostDocumentReceived;
            remoteDeviceHost.TransferRequest -= this.OnRemoteDeviceHostTransferRequest;
        }

        /// <summary>
        /// Builds the device list used by dialogs and the tray menu: relay devices first, then
        /// server devices whose ID is not among them. Example: relay [A, B] and server [B, C] give
        /// [A, B, C], with B taken from the relay host.
        /// </summary>
        private IReadOnlyCollection<IRemoteDevice> GetDevices()
        {
            var onlineIPads = this.GetOnlineIPads();
            var liveServers = this.GetLiveServers();

            if (Log.IsTraceEnabled)
            {
                // The doubled braces in the format string produce literal braces around each name
                // list.
                Log.Trace("Online iPads [{0}] {{{1}}}, Live Servers [{2}] {{{3}}}",
                    onlineIPads.Count, string.Join(", ", onlineIPads.Select(iPad => $"{iPad.Name} [{iPad.ID}]")),
                    liveServers.Count, string.Join(", ", liveServers.Select(s => $"{s.Name} [{s.ID}]")));
            }

            // The All check runs once per server device, comparing it against every relay device.
            // ToList materialises the result, so callers get a fixed snapshot.
            return onlineIPads.Concat(liveServers.Where(s => onlineIPads.All(iPad => iPad.ID != s.ID))).ToList();
        }

        /// <summary>
        /// The null-coalescing covers both an unset host and a host whose GetDevices returns null.
        /// </summary>
        private IReadOnlyCollection<IRemoteDevice> GetOnlineIPads()
        {
            return this.relayHost?.GetDevices()
                ?? NoRemoteDevices;
        }

        private IReadOnlyCollection<IRemoteDevice> GetLiveServers()
        {
            return this.serverHost?.GetDevices()
                ?? NoRemoteDevices;
        }

        /// <summary>
        /// Hands each incoming transfer request to the transfer manager, together with the callback
        /// that receives the file.
        /// </summary>
        private void OnRemoteDeviceHostTransferRequest(object sender, TransferRequestEventArgs e)
        {
            this.fileTransferManager.AcceptTransfer(e.Device, e.FileName, e.FileType, e.ReceiveFileAsync);
        }

        /// <summary>
        /// An async void event handler, so every exception must be caught here because nothing
        /// awaits it. An import failure is logged and shown to the user, and old-file cleanup still
        /// runs afterwards whether or not the import succeeded.
        /// </summary>
        private async void OnRemoteDeviceHostPatientDataReceived(object sender, PatientEventArgs e)
        {
            try
            {
                await this.patientImporter.ImportPatientAsync(e.PatientName, e.FilePath).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to process patient data");
                this.appUI.Warn(ex.Message);
            }
            
            // Cleanup failures are only logged, never shown, so they do not hide the outcome of
            // the import.
            try
            {
                this.patientImporter.CleanUpOldFiles();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to clean up old files after processing patient data");
            }
        }

        /// <summary>
        /// The deprecated document event is not processed: the received file is logged and then
        /// removed.
        /// </summary>
        private void OnRemoteDeviceHostDocumentReceived(object sender, DocumentEventArgs e)
        {
            Log.Warn("Deprecated method {0} called with DocumentName = '{1}', FilePath = '{2}'. Deleting file.", nameof(IRemoteDeviceHost.DocumentReceived), e.DocumentName, e.FilePath);
            this.fileSystem.TryDeleteFile(e.FilePath);
        }

        /// <summary>
        /// Regenerates config.yml in the common data directory only when the new extract-and-import
        /// settings differ by Equals from the cached copy. The cache is replaced before writing, so
        /// a later event with the same settings will not retry a failed write. A write failure is
        /// not caught here and reaches whoever raised SettingsChanged.
        /// </summary>
        private void OnSettingsChanged(object sender, EventArgs eventArgs)
        {
            var newGlobalSettings = this.settingsManager.GetSettings<ServerExtractAndImportSettings>();
            if (this.currentGlobalSettings.Equals(newGlobalSettings))
            {
                Log.Debug("No changes in {0}, no need to generate default config.yml.", nameof(ServerExtractAndImportSettings));
                return;
            }

            this.currentGlobalSettings = newGlobalSettings;

            var fileName = Path.Combine(ApplicationInfo.CommonDataDirectory, "config.yml");
            Log.Debug("Generating '{0}'.", fileName);
            var configContent = newGlobalSettings.GenerateFormFillerConfigFileContent();
            File.WriteAllText(fileName, configContent);
        }

        /// <summary>
        /// Handles each PDF created in the printer output folder. It waits up to 60 seconds for the
        /// file to unlock, then opens a Print dialog on the UI thread. Choosing a device schedules
        /// the file as a Print transfer, while closing without one deletes it. Ten minutes after
        /// the dialog is queued, the file is deleted again, with a warning if that fails.
        /// </summary>
        private async void OnFileSystemWatcherCreated(object sender, FileSystemEventArgs e)
        {
            // Declared outside the try so that the catch block can log the path.
            string filePath = null;
            try
            {
                filePath = e.FullPath;
                Log.Debug("Detected new printed file \"{0}\".", filePath);

                // Created can fire while the file is still being written. The 60 passed here
                // matches the seconds quoted in the warning below.
                if (!await this.fileSystem.WaitForFileUnlock(filePath, 60).ConfigureAwait(false))
                {
                    Log.Warn("File \"{0}\" is still locked after {1} seconds and will not be printed to iPad.", filePath, 60);
                    return;
                }

                // Watcher events arrive on a thread-pool thread, so the dialog is built and shown
                // through the UI's invoke helper.
                this.appUI.BeginInvokeIfRequired(() =>
                {
                    // The dialog receives GetDevices as a delegate, so it can query the merged
                    // device list itself.
                    var dlg = new SelectDeviceDialog("Print", this.GetDevices)
                    {
                        Text = "Print " + Path.GetFileNameWithoutExtension(filePath),
                    };
                    // Closed decides the file's fate. A selected device gets a Print transfer and
                    // the transfers window is shown; no selection deletes the file at once.
                    dlg.Closed += (s, args) =>
                    {
                        var device = dlg.SelectedDevice;
                        if (device != null)
                        {
                            this.fileTransferManager.ScheduleTransfer(device, filePath, FileType.Print, false);
                            this.appUI.ShowFileTransfers();
                        }
                        else
                        {
                            Log.Debug("No device selected for printing, deleting file \"{0}\".", filePath);
                            this.fileSystem.TryDeleteFile(filePath);
                        }
                    };

                    dlg.Show();
                    dlg.Activate();
                });

                // The delay is counted from queuing the dialog, not from its closing. Afterwards
                // TryDeleteFile removes the file, and a false result is only logged.
                var delay = TimeSpan.FromMinutes(10);
                await Task.Delay(delay).ConfigureAwait(false);
                if (!this.fileSystem.TryDeleteFile(filePath))
                    Log.Warn("Failed to delete file \"{0}\" after {1} delay.", filePath, delay);
            }
            catch (Exception exception)
            {
                Log.Error(exception, "Unexpected error processing new printed file \"{0}\".", filePath);
            }
        }

        /// <summary>
        /// Starts the load-patient flow from the tray icon. If a dialog is already open, it is
        /// brought to the front. Otherwise the current patient is exported to JSON, and only if
        /// that succeeds a Load dialog opens; its Closed handler schedules a Patient transfer to
        /// the chosen device and then clears the field.
        /// </summary>
        private async void OnTrayIconDoubleClick(object sender, EventArgs eventArgs)
        {
            try
            {
                Log.Debug("Tray icon double click.");

                if (this.loadPatientDialog != null)
                {
                    Log.Debug("Activating load patient dialog.");
                    this.loadPatientDialog.Activate();
                    return;
                }

                Log.Debug("Exporting patient json.");
                // ConfigureAwait(true) keeps the continuation on the UI thread, where the dialog
                // below is created and shown.
                var jsonFilePath = await this.ExportJsonToFileAsync().ConfigureAwait(true);
                // A null path means the export failed. The user sees a warning and no dialog
                // opens, so loadPatientDialog stays null.
                if (jsonFilePath == null)
                {
                    Log.Warn("Failed to load patient.");
                    this.appUI.Warn("Failed to load patient.");
                    return;
                }

                Log.Debug("Patient json loaded successfully to '{0}'.", jsonFilePath);
                // The field is set before Show, so a double-click arriving while the dialog is
                // open takes the early-return path above.
                this.loadPatientDialog = new SelectDeviceDialog("Load", this.GetDevices)
                {
                    Text = "Load Patient",
                };
                // The finally block resets the field even if scheduling throws, so a later
                // double-click can open a fresh dialog.
                this.loadPatientDialog.Closed += (e, s) =>
                {
                    try
                    {
                        var device = this.loadPatientDialog.SelectedDevice;
                        if (device != null)
                        {
                            // The last argument is true for patient JSON sends, both here and in
                            // the per-device menu items, and false for printed files and forms.
                            this.fileTransferManager.ScheduleTransfer(device, jsonFilePath, FileType.Patient, true);
                        }
                        else
                        {
                            Log.Debug("No device selected for sending patient json.");
                        }
                    }
                    finally
                    {
                        this.loadPatientDialog = null;
                    }
                };

                this.loadPatientDialog.Show();
                this.loadPatientDialog.Activate();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Unexpected error processing tray icon double click.");
                this.appUI.Warn("Failed to load patient.");
            }
        }

        /// <summary>
        /// Rebuilds the tray items each time the menu opens, and both modes read the licence auth
        /// token. A null or empty token replaces the web-portal actions with a Login Failed item.
        /// The advanced menu holds only that slot plus Collect logs. The normal menu lists
        /// transfers, portal actions, Load Forms, current devices under a disabled heading, and
        /// Prior Forms.
        /// </summary>
        private void OnTrayMenuOpening(object sender, TrayMenuOpeningEventArgs eventArgs)
        {
            var licenceSettings = this.settingsManager.GetSettings<LicenceSettings>();
            var authToken = licenceSettings.AuthToken;

            if (eventArgs.IsAdvanced)
            {
                Log.Debug("Populating advanced tray menu items.");

                // In advanced mode the only portal action is sending the current patient, instead
                // of the referrals, history and document-type actions of the normal menu.
                var menuItem = string.IsNullOrEmpty(authToken)
                    ? this.CreateLoginFailedMenuItem(licenceSettings.Name)
                    : this.CreateSendCurrentPatientToWebPortalMenuItem(authToken);
                this.appUI.AddTrayMenuItem(menuItem);

                this.appUI.AddTrayMenuItem(this.CreateCollectLogsMenuItem());
            }
            else
            {
                Log.Debug("Populating normal tray menu items.");

                this.CreateTransfersMenuItems();

                if (string.IsNullOrEmpty(authToken))
                {
                    this.appUI.AddTrayMenuItem(this.CreateLoginFailedMenuItem(licenceSettings.Name));
                }
                else
                {
                    this.appUI.AddTrayMenuItem(this.CreateSendReferralsToWebPortalMenuItem(authToken));
                    this.appUI.AddTrayMenuItem(this.CreateSendMedicalHistoryToWebPortalMenuItem(authToken));
                    this.appUI.AddTrayMenuItem(this.CreateSyncDocumentTypesMenuItem(authToken));
                }

                this.appUI.AddTrayMenuItem(this.CreateLoadFormsMenuItem());

                this.appUI.AddTrayMenuItem("-");

                // Materialised with ToList so the device query runs once. The count then decides
                // whether the heading and trailing separator appear; with no devices the whole
                // section is skipped.
                var deviceMenuItems = this.CreateDevicesMenuItems().ToList();
                if (deviceMenuItems.Count > 0)
                {
                    // The heading is disabled, so it cannot be clicked and only labels the device
                    // items that follow.
                    this.appUI.AddTrayMenuItem("Send Current Patient to:").Enabled = false;
                    foreach (var menuItem in deviceMenuItems)
                        this.appUI.AddTrayMenuItem(menuItem);

                    this.appUI.AddTrayMenuItem("-");
                }

                this.appUI.AddTrayMenuItem(this.CreatePriorFormsMenuItem());
            }
        }

        /// <summary>
        /// Adds a Transfers entry and one live item per running transfer; finished or pending
        /// transfers get no item. Each item follows its transfer's ProgressChanged to refresh its
        /// text, for example "Sending to "Desk": 40%" for an outgoing transfer at 40 percent.
        /// </summary>
        private void CreateTransfersMenuItems()
        {
            this.appUI.AddTrayMenuItem(new ToolStripMenuItem("Transfers...",
                null, (e, s) => this.appUI.ShowFileTransfers()));

            foreach (var runningFileTransfer in this.fileTransferManager.Transfers
                .Where(e => e.State == FileTransferState.Running))
            {
                // The local function captures the transfer, so each call reads its current
                // direction, device name and progress.
                string GetMenuItemText()
                    => (runningFileTransfer.TransferType == TransferType.Incoming ? "Receiving from" : "Sending to")
                        + " " + $"\"{runningFileTransfer.DeviceName}\": {runningFileTransfer.Progress}%";

                var fileDirectionImage = runningFileTransfer.TransferType == TransferType.Incoming ? Resources.download : Resources.upload;
                var menuItem = new ToolStripMenuItem(GetMenuItemText(),
                    fileDirectionImage, (e, s) => this.appUI.ShowFileTransfers());
                // Declared as null first so the lambda can refer to itself when it unsubscribes.
                EventHandler<int> onProgressChanged = null;
                onProgressChanged = (e, s) =>
                {
                    // Progress can be reported from any thread, so the text change is marshalled
                    // to the UI thread. Once the menu is rebuilt, this item has left it and stops
                    // following the transfer.
                    this.appUI.BeginInvokeIfRequired(() =>
                    {
                        // Detaching happens lazily, on the first progress report after the item
                        // leaves its menu. A transfer that reports no further progress keeps the
                        // handler attached.
                        if (menuItem.Owner == null)
                            runningFileTransfer.ProgressChanged -= onProgressChanged;
                        else
                            menuItem.Text = GetMenuItemText();
                    });
                };
                runningFileTransfer.ProgressChanged += onProgressChanged;
                this.appUI.AddTrayMenuItem(menuItem);
            }

            this.appUI.AddTrayMenuItem("-");
        }

        /// <summary>
        /// Lazily yields one send-patient item per device from GetDevices; the caller's ToList
        /// forces the single device query.
        /// </summary>
        private IEnumerable<ToolStripMenuItem> CreateDevicesMenuItems()
        {
            foreach (var device in this.GetDevices())
                yield return this.CreateSendCurrentPatientToIPadMenuItem(device);
        }

        /// <summary>
        /// A dark red item whose click opens the settings page named by the licence settings' Name.
        /// </summary>
        private ToolStripMenuItem CreateLoginFailedMenuItem(string settingsPageName)
        {
            return new ToolStripMenuItem("Login Failed", null, (e, s) =>
            {
                Log.Debug("[{0}] menu item clicked.", "Login Failed");
                this.appUI.ShowSettings(settingsPageName);
            })
            {
                ForeColor = System.Drawing.Color.DarkRed,
            };
        }

        /// <summary>
        /// On click, exports the medical history to a temp file, reads it back, and uploads it with
        /// the auth token captured when the menu was built. The finally block deletes the temp file
        /// whether reading or uploading succeeds. Any exception ends in a logged error and a user
        /// warning.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "VSTHRD200:Use \"Async\" suffix for async methods", Justification = "Event handler")]
        private ToolStripMenuItem CreateSendMedicalHistoryToWebPortalMenuItem(string authToken)
        {
            return new ToolStripMenuItem("Send Medical History to web-portal", null, async (e, s) =>
            {
                try
                {
                    Log.Debug("[{0}] menu item clicked.", "Send Medical History to web-portal");

                    var medicalHistoryFilePath = await this.ExportMedicalHistoryToFileAsync().ConfigureAwait(true);
                    if (medicalHistoryFilePath == null)
                    {
                        Log.Warn("Medical history not exported to temp file.");
                        this.appUI.Warn("Failed to upload medical history to web-portal");
                        return;
                    }

                    Log.Debug("Medical history exported to temp file \"{0}\"", medicalHistoryFilePath);
                    try
                    {
                        // A null result counts as a failed read. The return inside the try still
                        // runs the finally block, which deletes the temp file.
                        var medicalHistoryJson = this.fileSystem.TryReadAllText(medicalHistoryFilePath, 1);
                        if (medicalHistoryJson == null)
                        {
                            Log.Warn("Medical history not loaded.");
                            this.appUI.Warn("Failed to upload medical history to web-portal");
                            return;
                        }

                        Log.Debug("Medical history loaded successfully.");
                        await this.registerAPI.SendMedicalHistoryAsync(
                            authToken,
                            medicalHistoryJson).ConfigureAwait(true);
                        Log.Debug("Medical history successfully uploaded to web-portal");
                        this.appUI.Notify("Medical history successfully uploaded to web-portal");
                    }
                    finally
                    {
                        this.fileSystem.TryDeleteFile(medicalHistoryFilePath);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed to upload medical history to web-portal");
                    this.appUI.Warn("Failed to upload medical history to web-portal");
                }
            });
        }

        /// <summary>
        /// The form filler returns referrals directly as a string, with no timeout
        /// (CancellationToken.None), and they are posted with the captured token. Success shows a
        /// notification and any failure shows a warning.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "VSTHRD200:Use \"Async\" suffix for async methods", Justification = "Event handler")]
        private ToolStripMenuItem CreateSendReferralsToWebPortalMenuItem(string authToken)
        {
            return new ToolStripMenuItem("Send Referrals to web-portal", null, async (e, s) =>
            {
                try
                {
                    Log.Debug("[{0}] menu item clicked.", "Send Referrals to web-portal");

                    var referralsJson = await this.autoFormFiller.ExportReferralsAsync(CancellationToken.None).ConfigureAwait(false);
                    await this.registerAPI.SendReferralsAsync(authToken, referralsJson).ConfigureAwait(false);

                    Log.Debug("Referrals successfully uploaded to web-portal");
                    this.appUI.Notify("Referrals successfully uploaded to web-portal");
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed to upload referrals to web-portal");
                    this.appUI.Warn("Failed to upload referrals to web-portal");
                }
            });
        }

        /// <summary>
        /// Fetches document types from the form filler within the 30-second timeout and maps each
        /// to an account DocType with the same Id, Name and OfficeID. It then sends an
        /// AccountSettings holding only that list, naming DocTypesField in the call.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "VSTHRD200:Use \"Async\" suffix for async methods", Justification = "Event handler")]
        private ToolStripMenuItem CreateSyncDocumentTypesMenuItem(string authToken)
        {
            return new ToolStripMenuItem("Sync Document Types", null, async (e, s) =>
            {
                try
                {
                    Log.Debug("[{0}] menu item clicked.", "Sync Document Types");
                    IEnumerable<VelnoRa.Common.AFF.DocType> docTypes;
                    // The token source is disposed as soon as the fetch completes; the mapping
                    // below does not use it.
                    using (var cancellation = new CancellationTokenSource(AutoFormFillerTimeout))
                        docTypes = await this.autoFormFiller.GetDocTypesAsync(cancellation.Token).ConfigureAwait(false);

                    var dbDocTypes = docTypes.Select(t => new VelnoRa.Common.Account.DocType
                        {
                            Id = t.Id,
                            Name = t.Name,
                            OfficeID = t.OfficeID
                        })
                        .ToList()
                        .AsReadOnly();
                    var accountSettings = new AccountSettings
                    {
                        DocTypes = dbDocTypes
                    };
                    await this.registerAPI.UpdateAccountSettingsAsync(authToken, accountSettings, AccountSettings.DocTypesField).ConfigureAwait(false);

                    Log.Debug("Document types successfully uploaded to web-portal");
                    this.appUI.Notify("Document types successfully uploaded to web-portal");
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed to send document types to web-portal");
                    this.appUI.Warn("Failed to send document types to web-portal");
                }
            });
        }

        /// <summary>
        /// A two-step flow: pick a device first, then choose PDFs after that dialog closes. Each
        /// chosen file becomes a separate Document transfer to the same device, and the transfers
        /// window is shown. Cancelling either step only writes a debug log.
        /// </summary>
        private ToolStripMenuItem CreateLoadFormsMenuItem()
        {
            return new ToolStripMenuItem("Load Forms onto iPads...", null, (e, s) =>
            {
                Log.Debug("[{0}] menu item clicked.", "Load Forms onto iPads...");

                // load forms onto iPads dialog
                var loadFormsDialog = new SelectDeviceDialog("Load Forms", this.GetDevices)
                {
                    Text = "Load Forms",
                };
                loadFormsDialog.Closed += (t, args) =>
                {
                    var selectedDevice = loadFormsDialog.SelectedDevice;

                    if (selectedDevice == null)
                    {
                        Log.Debug("No device selected for loading forms.");
                        return;
                    }

                    Log.Debug("Opening file selection dialog.");
                    // let user select multiple PDF files
                    using (var openFileDialog = new OpenFileDialog())
                    {
                        openFileDialog.Filter = "Document files (*.pdf)|*.pdf";
                        openFileDialog.Multiselect = true;
                        // ShowDialog blocks inside the Closed handler until the file picker
                        // closes, and the using block disposes the picker afterwards.
                        var dialogResult = openFileDialog.ShowDialog();

                        if (dialogResult == DialogResult.OK)
                        {
                            Log.Debug("{0} files selected for sending.", openFileDialog.FileNames.Length);
                            foreach (var path in openFileDialog.FileNames)
                            {
                                this.fileTransferManager.ScheduleTransfer(selectedDevice, path, FileType.Document, false);
                            }

                            this.appUI.ShowFileTransfers();
                        }
                        else
                        {
                            Log.Debug("Loading forms cancelled.");
                        }
                    }
                };

                loadFormsDialog.Show();
                loadFormsDialog.Activate();
            });
        }

        /// <summary>
        /// The click delegates to TrySendCurrentPatientToWebPortalAsync, which never throws, and
        /// reports success or failure to the user from its Boolean result.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "VSTHRD200:Use \"Async\" suffix for async methods", Justification = "Event handler")]
        private ToolStripMenuItem CreateSendCurrentPatientToWebPortalMenuItem(string authToken)
        {
            return new ToolStripMenuItem("Send Current Patient to Web Portal", Resources.available, async (e, s) =>
            {
                Log.Debug("[{0}] (send current patient) menu item clicked.", "Send Current Patient to Web Portal");
                if (await this.TrySendCurrentPatientToWebPortalAsync(authToken).ConfigureAwait(true))
                {
                    this.appUI.Notify("Patient data successfully uploaded to Web Portal");
                }
                else
                {
                    this.appUI.Warn("Failed to load patient data to Web Portal.");
                }
            });
        }

        /// <summary>
        /// Never throws: a failed export, a null read or any exception returns false. The finally
        /// block deletes the temp JSON whenever an export path was obtained, including after a
        /// successful upload.
        /// </summary>
        private async Task<bool> TrySendCurrentPatientToWebPortalAsync(string authToken)
        {
            string jsonFilePath = null;
            try
            {
                Log.Debug("Exporting patient json to file.");
                jsonFilePath = await this.ExportJsonToFileAsync().ConfigureAwait(false);
                if (jsonFilePath == null)
                {
                    Log.Warn("Patient json export failed.");
                    return false;
                }

                Log.Debug("Reading patient json.");
                var jsonContent = this.fileSystem.TryReadAllText(jsonFilePath, 1);
                if (jsonContent == null)
                {
                    Log.Warn("Patient json read failed.");
                    return false;
                }

                Log.Debug("Sending patient json to web portal.");
                await this.registerAPI.SendMedicalDataAsync(authToken, jsonContent).ConfigureAwait(false);

                Log.Debug("Patient json sent successfully.");
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to send current patient to web portal.");
                return false;
            }
            finally
            {
                // jsonFilePath stays null when the export failed, and then there is no file to
                // delete.
                if (jsonFilePath != null)
                    this.fileSystem.TryDeleteFile(jsonFilePath);
            }
        }

        /// <summary>
        /// Builds one menu item per device, whose icon reflects IsAvailable. On click, the patient
        /// JSON is exported and scheduled as a Patient transfer; the temp file goes to the transfer
        /// manager and is not deleted here. If the export fails, a service-notification message box
        /// is shown.
        /// </summary>
        private ToolStripMenuItem CreateSendCurrentPatientToIPadMenuItem(IRemoteDevice device)
        {
            return new ToolStripMenuItem(device.Name,
                device.IsAvailable ? Resources.available : Resources.busy,
                async (e, s) =>
                {
                    Log.Debug("[{0}] (send current patient) menu item clicked.", device.Name);
                    var jsonFilePath = await this.ExportJsonToFileAsync().ConfigureAwait(true);
                    if (jsonFilePath != null)
                    {
                        Log.Debug("Sending patient json to {0}.", device.Name);
                        this.fileTransferManager.ScheduleTransfer(device, jsonFilePath, FileType.Patient, true);
                    }
                    else
                    {
                        Log.Debug("Failed to load patient.");
                        MessageBox.Show("Failed to load patient.",
                            Application.ProductName,
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Warning,
                            MessageBoxDefaultButton.Button1,
                            MessageBoxOptions.ServiceNotification);
                    }
                });
        }

        /// <summary>
        /// Runs the form filler's history import without a timeout. A licensing exception gets its
        /// own message and any other exception a generic one, both shown as service-notification
        /// boxes.
        /// </summary>
        private ToolStripMenuItem CreatePriorFormsMenuItem()
        {
            return new ToolStripMenuItem("Prior Forms...", null, async (e, s) =>
            {
                Log.Debug("[{0}] menu item clicked.", "Prior Forms...");
                try
                {
                    await this.autoFormFiller.ImportHistoryAsync(CancellationToken.None);
                }
                catch (AutoFormFillerNotLicensedException ex)
                {
                    Log.Error(ex, "Application is not licensed.");
                    MessageBox.Show("There was a problem verifying the licence for this account. Please call 800-555-0100.",
                        Application.ProductName,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning,
                        MessageBoxDefaultButton.Button1,
                        MessageBoxOptions.ServiceNotification);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed to import history.");
                    MessageBox.Show("Failed to import history.",
                        ApplicationInfo.ProductName,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning,
                        MessageBoxDefaultButton.Button1,
                        MessageBoxOptions.ServiceNotification);
                }
            });
        }

        /// <summary>
        /// Suggests a file name built from the current user and the local time to the second,
        /// passed through FixFileName. If the user confirms, the log collector writes the zip to
        /// the chosen path. Errors are logged with that path, which is still null if the failure
        /// came before confirmation, and are not shown to the user.
        /// </summary>
        private ToolStripMenuItem CreateCollectLogsMenuItem()
        {
            return new ToolStripMenuItem("Collect logs...", null, async (e, s) =>
            {
                Log.Debug("[{0}] menu item clicked.", "Collect logs...");
                string logsArchivePath = null;
                try
                {
                    using (var dlg = new SaveFileDialog())
                    {
                        dlg.Title = "Save logs to...";
                        dlg.FileName = this
                            .fileSystem
                            .FixFileName($"AlsaViaLogs_{ApplicationInfo.CurrentUserName}_{DateTime.Now:yyyy_MM_dd_HH_mm_ss}.zip");
                        dlg.Filter = "ZIP files (*.zip)|*.zip";
                        if (dlg.ShowDialog() == DialogResult.OK)
                        {
                            logsArchivePath = dlg.FileName;

                            Log.Info("User selected file {0} for archiving logs", logsArchivePath);

                            // ConfigureAwait(true) brings the continuation back to the UI thread
                            // before the using block disposes the dialog.
                            await this.logCollector.ArchiveAsync(logsArchivePath).ConfigureAwait(true);
                        }
                        else
                        {
                            Log.Info("User cancelled archiving logs");
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed to archive logs to {0}", logsArchivePath);
                }
            });
        }

        /// <summary>
        /// Called from the constructor. Creates the Output folder under the printer data directory
        /// if it does not exist and clears any PDFs already there. It then points the watcher at
        /// the folder for created *.pdf files.
        /// </summary>
        private void StartPrinterMonitor()
        {
            this.printerOutputFolder = Path.Combine(ApplicationInfo.PrinterDataDirectory, "Output");
            Log.Debug("Starting to monitor printer folder '{0}'", this.printerOutputFolder);
            Directory.CreateDirectory(this.printerOutputFolder);

            if (!this.fileSystem.TryDeleteAllFiles(this.printerOutputFolder, "*.pdf"))
                Log.Warn("Failed to clean printer folder on start.");

            this.fileSystemWatcher.Path = this.printerOutputFolder;
            this.fileSystemWatcher.Filter = "*.pdf";
            this.fileSystemWatcher.Created += this.OnFileSystemWatcherCreated;
            // Raising starts only after Path, Filter and the handler are set, so the first Created
            // event already reaches OnFileSystemWatcherCreated.
            this.fileSystemWatcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Shared export helper. It creates a temp file, runs the supplied export with a 30-second
        /// cancellation token, and writes the returned text to the file. It returns the path only
        /// if the file is non-empty; otherwise the temp file is deleted and null is returned, so a
        /// caller gets either a non-empty file it then owns or null.
        /// </summary>
        private async Task<string> ExportToFileAsync(Func<CancellationToken, Task<string>> exportProcessStarter)
        {
            var tempFilePath = this.fileSystem.GetTempFileName();
            try
            {
                using (var cancellation = new CancellationTokenSource(AutoFormFillerTimeout))
                {
                    var content = await exportProcessStarter(cancellation.Token).ConfigureAwait(false);
                    // Append mode keeps the temp file created above. FileShare.None blocks other
                    // access during the write, and the last argument enables asynchronous I/O with
                    // a 4096-byte buffer.
                    using (var stream = new FileStream(tempFilePath, FileMode.Append, FileAccess.Write, FileShare.None, 4096, true))
                    using (var writer = new StreamWriter(stream))
                    {
                        await writer.WriteAsync(content).ConfigureAwait(false);
                    }
                }

                // An export that returns an empty string leaves the file at zero bytes, which is
                // treated as a failure.
                if (this.fileSystem.GetFileSize(tempFilePath) > 0)
                {
                    return tempFilePath;
                }

                Log.Warn("File \"{0}\" is empty after form filler process exit", tempFilePath);
                this.fileSystem.TryDeleteFile(tempFilePath);
            }
            catch (AutoFormFillerNotLicensedException ex)
            {
                // A licensing failure is the only case that shows a message box here; the other
                // catches only log, and every catch deletes the temp file.
                Log.Error(ex, "Application is not licensed.");
                MessageBox.Show("There was a problem verifying the licence for this account. Please call 800-555-0100.",
                    Application.ProductName,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                this.fileSystem.TryDeleteFile(tempFilePath);
            }
            catch (AutoFormFillerException ex)
            {
                Log.Error(ex, "Export to file failed");
                this.fileSystem.TryDeleteFile(tempFilePath);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Unexpected error during file export");
                this.fileSystem.TryDeleteFile(tempFilePath);
            }

            // Reached after every caught exception and after the empty-file case.
            return null;
        }

        #endregion
    }
}
